using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Layouts;
using UnityEngine.InputSystem.OnScreen;

namespace QualeVo.RHCP.Mobile
{
    /// <summary>
    /// Vertical on-screen input for <c>&lt;Gamepad&gt;/leftStick/y</c> (collective) — a tall bar
    /// control driven by finger position (up is +1, matching <see cref="RHCP_InputState.collective"/>),
    /// optionally resending the held value every frame so the lever stays where the finger left it.
    /// The input target path is exposed through <see cref="controlPathInternal"/>.
    /// </summary>
    [AddComponentMenu("ValvoLor Games/RHCP/Mobile/On-Screen Collective")]
    [RequireComponent(typeof(RectTransform))]
    public sealed class RHCP_OnScreenCollective : OnScreenControl, IPointerDownHandler, IDragHandler
    {
        [Header("References")]
        [Tooltip("The draggable handle (moved vertically along the track).")]
        [SerializeField] private RectTransform handle;
        [Tooltip("Virtual gamepad control this on-screen collective feeds (collective → left stick Y).")]
        [SerializeField, InputControl(layout = "Axis")] private string controlPath = "<Gamepad>/leftStick/y";
        [Header("Ergonomics")]
        [Tooltip("Half-height of travel from center, in local units (reference px), for full deflection (−1…+1).")]
        [SerializeField, Min(1f)] private float travel = 130f;
        [Tooltip("Relative Drag (default): dragging nudges the lever from where it is — a stray tap " +
                 "can't slam the collective, and the thumb can re-grip anywhere in the zone. " +
                 "Absolute: the lever jumps to the touched position.")]
        [SerializeField] private RHCP_CollectiveTouchMode touchMode = RHCP_CollectiveTouchMode.RelativeDrag;
        [Tooltip("Drag gain in Relative Drag mode — thumb travel is multiplied by this before " +
                 "moving the lever. Below 1 = finer control.")]
        [SerializeField, Min(0.1f)] private float relativeGain = 1f;
        [Tooltip("Resend the held value every frame so the latched lever position keeps driving the axis.")]
        [SerializeField] private bool holdValue = true;

        private RectTransform self;
        private float value;
        private float lastLocalY;

        protected override string controlPathInternal { get => controlPath; set => controlPath = value; }

        private void Awake() => self = (RectTransform)transform;

        public void OnPointerDown(PointerEventData e)
        {
            // In relative mode, pressing only records the thumb position, so a tap never moves the
            // lever.
            if (touchMode == RHCP_CollectiveTouchMode.RelativeDrag)
            {
                // Anchor the gesture: don't jump, record the thumb.
                if (RectTransformUtility.ScreenPointToLocalPointInRectangle(self, e.position, e.pressEventCamera, out Vector2 anchor))
                    lastLocalY = anchor.y;
            }
            else OnDrag(e);
        }

        public void OnDrag(PointerEventData e)
        {
            // If the point cannot be mapped into the rect, the event is dropped and the value is
            // not sent.
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(self, e.position, e.pressEventCamera, out Vector2 local)) return;
            if (touchMode == RHCP_CollectiveTouchMode.RelativeDrag)
            {
                // Delta in gain-scaled normalized-travel units; clamped so the lever stays on the
                // track (finger dragging past the edge just pins it at ±1).
                value = Mathf.Clamp(value + (local.y - lastLocalY) * relativeGain / travel, -1f, 1f);
                lastLocalY = local.y;
            }
            else
            {
                // Absolute mode measures from the rect centre, so the centre of the track reads 0.
                value = Mathf.Clamp((local.y - self.rect.center.y) / travel, -1f, 1f);
            }
            ApplyVisual();
            SendValueToControl(value);
        }

        private void Update()
        {
            // Latch: hold the lever position (no auto-spring) so collective stays where the finger left it.
            if (holdValue && value != 0f) SendValueToControl(value);
        }

        private void ApplyVisual()
        {
            if (handle == null || self == null) return;
            // Keep X; Y follows the lever deflection.
            Vector2 pos = RHCP_OnScreenGeometry.LocalOf(handle, self);
            pos.y = self.rect.center.y + value * travel;
            RHCP_OnScreenGeometry.PlaceAtLocal(handle, self, pos);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // The handle is redrawn on enable so it matches the kept value after re-activation.
            ApplyVisual();
        }
    }
}
