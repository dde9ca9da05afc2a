using UnityEngine;
using UnityEngine.EventSystems;

namespace QualeVo.RHCP.UI
{
    /// <summary>
    /// Cheap press-feedback scale-bounce: lerps the root's local scale toward
    /// <see cref="pressedScale"/> on pointer-down and back to identity on pointer-up, every frame.
    /// Assign to the same GameObject as the pressed UI element.
    /// </summary>
    [AddComponentMenu("BoneCracker Games/RHCP/UI/Touch Bounce")]
    [DisallowMultipleComponent]
    public sealed class RHCP_TouchBounce : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [Tooltip("Target scale when the button is pressed.")]
        [SerializeField] private Vector3 pressedScale = new Vector3(0.9f, 0.9f, 1f);
        [Tooltip("Interpolation speed for the scale transition.")]
        [SerializeField] private float speed = 15f;

        private Vector3 targetScale = Vector3.one;

        private void OnEnable()
        {
            // Resets scale so a press that ended while disabled doesn't leave the button shrunk.
            transform.localScale = Vector3.one;
            targetScale = Vector3.one;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            targetScale = pressedScale;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            targetScale = Vector3.one;
        }

        private void Update()
        {
            // An exponential approach that never quite lands; speed times deltaTime above 1
            // overshoots, since Lerp clamps t only to 1.
            transform.localScale = Vector3.Lerp(transform.localScale, targetScale, Time.deltaTime * speed);
        }
    }
}
