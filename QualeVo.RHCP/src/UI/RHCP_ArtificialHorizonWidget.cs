using QualeVo.RHCP;
using UnityEngine;

namespace QualeVo.RHCP.UI
{
    /// <summary>
    /// Artificial horizon: the card is translated vertically by pitch and rotated by roll.
    /// Parent the card under an ancestor with <c>RectMask2D</c> / <c>Mask</c> — this widget never
    /// adds a Mask component itself.
    /// </summary>
    [AddComponentMenu("BoneCracker Games/RHCP/UI/Artificial Horizon Widget")]
    public sealed class RHCP_ArtificialHorizonWidget : RHCP_HUDWidget
    {
        [Header("References (assigned in the HUD prefab)")]
        [Tooltip("The horizon card RectTransform (translated by pitch, rotated by roll). " +
                 "Parent it under a masked viewport.")]
        [SerializeField] private RectTransform horizonCard;

        [Header("Tuning")]
        [Tooltip("Vertical card travel per degree of pitch, in reference pixels.")]
        [SerializeField] private float pixelsPerPitchDegree = 4f;
        [Tooltip("Maximum card travel (reference pixels) so extreme pitch doesn't slide the " +
                 "card out of the mask.")]
        [SerializeField, Min(0f)] private float maxPitchOffset = 200f;

        protected override void Tick(float dt)
        {
            // Without a card there is nothing to move, so the tick is skipped.
            if (horizonCard == null)
                return;

            float pitch = Heli.PitchAngle;
            float roll = Heli.RollAngle;

            // Nose-up pitch lowers the card (horizon moves down as you climb). The roll angle
            // is applied to the card unchanged.
            float offset = Mathf.Clamp(-pitch * pixelsPerPitchDegree, -maxPitchOffset, maxPitchOffset);

            // Only y is overwritten, so the card's authored x position is kept.
            Vector2 anchored = horizonCard.anchoredPosition;
            anchored.y = offset;
            horizonCard.anchoredPosition = anchored;

            // Rotation is set absolutely each tick rather than added, so roll never accumulates
            // drift.
            horizonCard.localRotation = Quaternion.Euler(0f, 0f, roll);
        }
    }
}
