using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

namespace QualeVo.RHCP.Demo
{
    /// <summary>
    /// Modifies a text label color on pointer hover or pointer down. <para/>
    /// Handles the pointer events directly, so the TMP_Text child of a button is tinted
    /// independently of the button's own transition.
    /// </summary>
    [AddComponentMenu("ValvoLor Games/RHCP/Demo/Hover Button Text")]
    public sealed class RHCP_HoverButtonText : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
    {
        [Tooltip("Color when button is in normal state.")]
        [SerializeField] Color normalColor = new Color32(255, 194, 77, 255);

        [Tooltip("Color when button is hovered.")]
        [SerializeField] Color hoverColor = new Color32(21, 17, 10, 255);

        [Tooltip("The text component to tint. If null, searches children.")]
        [SerializeField] TMP_Text textComponent;

        bool isHovered;
        bool isPressed;

        void Awake()
        {
            if (textComponent == null)
            {
                // Only the first TMP_Text found in children is tinted.
                textComponent = GetComponentInChildren<TMP_Text>();
            }
        }

        void OnEnable()
        {
            // Clears hover or press flags left from a disable during interaction, since no exit or
            // up event arrives then.
            ResetVisuals();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            isHovered = true;
            UpdateVisuals();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            isHovered = false;
            UpdateVisuals();
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            isPressed = true;
            UpdateVisuals();
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            isPressed = false;
            UpdateVisuals();
        }

        void UpdateVisuals()
        {
            if (textComponent == null) return;
            // Pressed alone also tints, so a press that drags off the label stays highlighted
            // until release.
            textComponent.color = (isHovered || isPressed) ? hoverColor : normalColor;
        }

        /// <summary>
        /// Resets state (e.g., when panel opens/closes to prevent sticky hover state).
        /// </summary>
        public void ResetVisuals()
        {
            isHovered = false;
            isPressed = false;
            if (textComponent != null)
            {
                textComponent.color = normalColor;
            }
        }
    }
}
