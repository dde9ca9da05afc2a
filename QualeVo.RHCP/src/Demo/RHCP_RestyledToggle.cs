/*
 * Keeps a switch-style graphic in step with a Toggle. The knob's anchored X snaps to offX or onX
 * and the knob is tinted for the state. The on-state track is shown only while the toggle is on.
 * The visuals are applied on enable, on each value change while enabled, and in the editor
 * whenever inspector values change.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QualeVo.RHCP.Demo
{
    /// <summary>
    /// Restyles a standard Unity Toggle to look like a clean modern hardware switch. <para/>
    /// Listens to the toggle's OnValueChanged event to move the knob, tint it and show or hide
    /// the on-state track.
    /// </summary>
    [AddComponentMenu("ValvoLor Games/RHCP/Demo/Restyled Toggle")]
    [RequireComponent(typeof(Toggle))]
    public sealed class RHCP_RestyledToggle : MonoBehaviour
    {
        [Header("Settings")]
        [Tooltip("Local X position of knob when toggle is Off.")]
        [SerializeField] float offX = 3f;

        [Tooltip("Local X position of knob when toggle is On.")]
        [SerializeField] float onX = 29f;

        static readonly Color ColorOff = new Color32(227, 231, 234, 255);
        
        static readonly Color ColorOn = new Color32(21, 17, 10, 255);

        [Header("Components")]
        [Tooltip("The knob handle RectTransform that slides.")]
        [SerializeField] RectTransform knobTransform;
        
        [Tooltip("The knob handle image to tint.")]
        [SerializeField] Image knobImage;
        
        [Tooltip("The on-state track image to fade/enable (optional).")]
        [SerializeField] Image activeTrackImage;

        Toggle toggle;

        void Awake()
        {
            toggle = GetComponent<Toggle>();
        }

        void OnEnable()
        {
            if (toggle != null)
            {
                toggle.onValueChanged.AddListener(HandleValueChanged);
                // The listener is removed while disabled, so a change made then is never heard;
                // syncing here catches the graphic up with the toggle's current state.
                UpdateVisuals(toggle.isOn, false);
            }
        }

        void OnDisable()
        {
            if (toggle != null)
            {
                toggle.onValueChanged.RemoveListener(HandleValueChanged);
            }
        }

        void HandleValueChanged(bool isOn)
        {
            UpdateVisuals(isOn, true);
        }

        void UpdateVisuals(bool isOn, bool animate)
        {
            if (knobTransform != null)
            {
                // Only X is set; Y keeps its current value. With the defaults, off puts the knob
                // at x = 3 and on at x = 29, a jump with no tween in between.
                float targetX = isOn ? onX : offX;
                Vector2 pos = knobTransform.anchoredPosition;
                pos.x = targetX;
                knobTransform.anchoredPosition = pos;
            }

            if (knobImage != null)
            {
                knobImage.color = isOn ? ColorOn : ColorOff;
            }

            if (activeTrackImage != null)
            {
                // The track is shown or hidden by activating its GameObject, so anything parented
                // under it appears and disappears with it.
                activeTrackImage.gameObject.SetActive(isOn);
            }
        }

        void OnValidate()
        {
            // OnValidate can run in the editor before Awake, so the Toggle is fetched here if
            // missing. Edits to offX or onX then show at once.
            if (toggle == null) toggle = GetComponent<Toggle>();
            if (toggle != null)
            {
                UpdateVisuals(toggle.isOn, false);
            }
        }
    }
}
