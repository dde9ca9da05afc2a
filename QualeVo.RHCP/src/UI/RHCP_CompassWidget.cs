/*
 * Scrolls a heading strip and prints a three-digit heading from the helicopter's Heading on each
 * Tick. The strip offset is wrapped into one period centered on zero. The readout is normalised to
 * 0–359 and rewritten only when that integer changes.
 */
using QualeVo.RHCP;
using TMPro;
using UnityEngine;

namespace QualeVo.RHCP.UI
{
    /// <summary>
    /// Horizontal heading strip that wraps seamlessly at 360° via <see cref="Mathf.Repeat(float,float)"/>
    /// (never modulo, which misbehaves for negative offsets) plus a center lubber line and a
    /// digital heading readout.
    /// </summary>
    [AddComponentMenu("BoneCracker Games/RHCP/UI/Compass Widget")]
    public sealed class RHCP_CompassWidget : RHCP_HUDWidget
    {
        [Header("References (assigned in the HUD prefab)")]
        [Tooltip("The horizontal heading strip, scrolled by anchoredPosition.x.")]
        [SerializeField] private RectTransform tape;
        [Tooltip("Digital heading readout in the center lubber box.")]
        [SerializeField] private TMP_Text digits;

        [Header("Tuning")]
        [Tooltip("Strip travel representing a full 360°, in reference pixels (one tiling period).")]
        [SerializeField, Min(0f)] private float pixelsPer360 = 1080f;

        private int lastHeading = int.MinValue;

        protected override void Tick(float dt)
        {
            float heading = Heli.Heading;

            if (tape != null && pixelsPer360 > 0f)
            {
                float half = pixelsPer360 * 0.5f;
                float offset = -(heading / 360f) * pixelsPer360;
                Vector2 anchored = tape.anchoredPosition;
                // Shifting by half before Repeat and back after keeps x in [-half, half): heading
                // 350 with 1080 px gives offset -1050, Repeat(-510, 1080) = 570, and x = 30.
                anchored.x = Mathf.Repeat(offset + half, pixelsPer360) - half;
                tape.anchoredPosition = anchored;
            }

            // Rounding can yield 360, so 359.6 becomes 360 and then 0. A negative heading stays
            // negative under %, so -10 needs the fix below to become 350.
            int headingInt = Mathf.RoundToInt(heading) % 360;
            if (headingInt < 0)
                headingInt += 360;

            if (headingInt != lastHeading)
            {
                lastHeading = headingInt;
                if (digits != null)
                    digits.SetText("{0:000}", headingInt);
            }
        }
    }
}
