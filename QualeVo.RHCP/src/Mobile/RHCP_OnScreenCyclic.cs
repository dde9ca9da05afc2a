using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Layouts;
using UnityEngine.InputSystem.OnScreen;

namespace QualeVo.RHCP.Mobile
{
    /// <summary>
    /// Right-side large-zone cyclic for the RHCP Demo mobile Kit, a direct <see cref="OnScreenControl"/>
    /// drop-in that feeds a Vector2 control (by default the virtual gamepad's right stick).
    /// Drag displaces the thumb one-to-one and clamps at <see cref="movementRange"/>; normalized
    /// deflection = displacement / movementRange, spring-returning to center on release.
    /// </summary>
    [AddComponentMenu("ValvoLor Games/RHCP/Mobile/On-Screen Cyclic")]
    [RequireComponent(typeof(RectTransform))]
    public sealed class RHCP_OnScreenCyclic : OnScreenControl, IPointerDownHandler, IDragHandler, IPointerUpHandler
    {
        [Header("References")]
        [Tooltip("The stick base/ring (repositioned to the thumb when dynamic origin is on).")]
        [SerializeField] RectTransform stickBase;
        [Tooltip("The draggable knob (offset from the base by the deflection).")]
        [SerializeField] RectTransform knob;

        [Header("Ergonomics")]
        [Tooltip("Max thumb travel from the origin, in this control's local units (reference px), for full deflection.")]
        [SerializeField][Min(1f)] float movementRange = 90f;
        [Tooltip("Stick base appears where the thumb first lands inside the zone.")]
        [SerializeField] bool dynamicOrigin = true;
        [Tooltip("Spring-return rate to center after release.")]
        [SerializeField][Min(0f)] float returnRate = 14f;

        [InputControl(layout = "Vector2")]
        [Tooltip("Virtual gamepad control this on-screen cyclic feeds (cyclic → right stick).")]
        [SerializeField] string controlPath = "<Gamepad>/rightStick";

        RectTransform self;
        Vector2 origin, value;
        bool held;

        protected override string controlPathInternal { get => controlPath; set => controlPath = value; }

        void Awake()
        {
            self = (RectTransform) transform;
            // Default origin is the base's resting position, or the zone centre when no base is
            // assigned; dynamic origin overrides it per press.
            origin = stickBase != null
                ? RHCP_OnScreenGeometry.LocalOf(stickBase, self)
                : self.rect.center;
        }

        // Press re-centres the origin under the thumb (dynamic origin); drag holds the deflection.
        public void OnPointerDown(PointerEventData e)
        {
            held = true;
            if (dynamicOrigin &&
                RectTransformUtility.ScreenPointToLocalPointInRectangle(self, e.position, e.pressEventCamera, out var local))
            {
                origin = local;
                if (stickBase != null) RHCP_OnScreenGeometry.PlaceAtLocal(stickBase, self, origin);
            }
            // Feed the press point through the drag path so a tap registers at once; with a
            // dynamic origin this yields zero deflection.
            OnDrag(e);
        }

        public void OnDrag(PointerEventData e)
        {
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    self, e.position, e.pressEventCamera, out var local)) return;
            var d = local - origin;
            // Clamp by squared length to skip a square root; beyond the ring the direction is kept
            // and the length capped, so value never exceeds magnitude 1.
            if (d.sqrMagnitude > movementRange * movementRange) d = d.normalized * movementRange;
            // Example: with movementRange 90, a drag of (45, 0) gives value (0.5, 0).
            value = d / movementRange;
            ApplyVisual(d);
            SendValueToControl(value);
        }

        public void OnPointerUp(PointerEventData e)
        {
            held = false;
            // value eases to zero in Update (framerate-independent spring).
        }

        void Update()
        {
            // While held, the value only changes through drag events, so no easing runs.
            if (held) return;
            if (value == Vector2.zero) return;
            // 1 - exp(-rate*dt) makes the decay depend on elapsed time, not frame count; with rate
            // 14 about 75% of the remaining value is gone after 0.1 s. Unscaled time keeps the
            // stick returning while Time.timeScale is 0.
            value = Vector2.Lerp(value, Vector2.zero, 1f - Mathf.Exp(-returnRate * Time.unscaledDeltaTime));
            // Snap to exact zero so the early return above stops the easing and the control stops
            // receiving tiny values.
            if (value.sqrMagnitude < 0.0001f) value = Vector2.zero;
            ApplyVisual(value * movementRange);
            SendValueToControl(value);
        }

        void ApplyVisual(Vector2 delta)
        {
            if (knob != null) RHCP_OnScreenGeometry.PlaceAtLocal(knob, self, origin + delta);
        }

        protected override void OnDisable()
        {
            // Resetting after base.OnDisable leaves the knob centred and the next enable starts
            // from zero.
            base.OnDisable();
            held = false;
            value = Vector2.zero;
            if (knob != null && self != null)
                RHCP_OnScreenGeometry.PlaceAtLocal(knob, self, origin);
        }
    }

    /// <summary>
    /// Anchor geometry helpers shared by the on-screen controls' drag mapping and visual
    /// placement. <see cref="LocalOf"/> gives the child's position in the parent's local
    /// space from its anchor midpoint and anchored position; <see cref="PlaceAtLocal"/> moves it
    /// there, inverting the anchor contribution.
    /// </summary>
    static class RHCP_OnScreenGeometry
    {
        /// <summary>The child anchor-midpoint's position in the parent's local space.</summary>
        internal static Vector2 AnchorPointLocal(RectTransform child, RectTransform parent)
        {
            var parentRect = parent.rect;
            var anchorMid = (child.anchorMin + child.anchorMax) * 0.5f;
            // Anchor fractions are mapped across the parent rect, so this is valid for any parent
            // pivot; e.g. anchors at 0.5 in a 200-wide rect whose xMin is -100 give x 0.
            return new Vector2(parentRect.xMin + anchorMid.x * parentRect.width, parentRect.yMin + anchorMid.y * parentRect.height);
        }

        internal static Vector2 LocalOf(RectTransform child, RectTransform parent)
        {
            return AnchorPointLocal(child, parent) + child.anchoredPosition;
        }

        internal static void PlaceAtLocal(RectTransform child, RectTransform parent, Vector2 local)
        {
            // Inverse of LocalOf: the result places the child so LocalOf returns the requested
            // local point.
            child.anchoredPosition = local - AnchorPointLocal(child, parent);
        }
    }

    /// <summary>
    /// Rudder pedal bar for the RHCP Demo mobile Kit — a direct <see cref="OnScreenControl"/> drop-in
    /// feeding an Axis control, symmetric about the bar centre. Drag moves the handle and the
    /// normalized value = clamp(displacement / travel, -1..1), spring-returning to center on release.
    /// By default it feeds yaw → <c>&lt;Gamepad&gt;/leftStick/x</c>.
    /// </summary>
    [AddComponentMenu("ValvoLor Games/RHCP/Mobile/On-Screen Pedals")]
    [RequireComponent(typeof(RectTransform))]
    public sealed class RHCP_OnScreenPedals : OnScreenControl, IPointerDownHandler, IPointerUpHandler, IDragHandler
    {
        [Header("References")]
        [Tooltip("The draggable handle (moved horizontally by the pedal value).")]
        [SerializeField] RectTransform handle;

        [Header("Ergonomics")]
        [Tooltip("Half-width of travel from center, in local units (reference px), for full deflection.")]
        [SerializeField][Min(1f)] float travel = 120f;
        [Tooltip("Spring-return rate to center after release.")]
        [SerializeField][Min(0f)] float returnRate = 14f;

        [InputControl(layout = "Axis")]
        [Tooltip("Virtual gamepad control these on-screen pedals feed (yaw → left stick X).")]
        [SerializeField] string controlPath = "<Gamepad>/leftStick/x";

        RectTransform self;
        float value;
        bool held;

        protected override string controlPathInternal { get => controlPath; set => controlPath = value; }

        void Awake() => self = (RectTransform) transform;

        public void OnPointerDown(PointerEventData e) { held = true; OnDrag(e); }
        public void OnPointerUp(PointerEventData e) => held = false;

        public void OnDrag(PointerEventData e)
        {
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    self, e.position, e.pressEventCamera, out var local)) return;
            // Offset is measured from the bar centre, not the press point, so touching off-centre
            // jumps to that value; e.g. 60 units right with travel 120 gives 0.5.
            value = Mathf.Clamp((local.x - self.rect.center.x) / travel, -1f, 1f);
            ApplyVisual();
            SendValueToControl(value);
        }

        void Update()
        {
            if (held || value == 0f) return;
            // Same time-based spring as the cyclic; the 0.001 floor below ends the easing.
            value = Mathf.Lerp(value, 0f, 1f - Mathf.Exp(-returnRate * Time.unscaledDeltaTime));
            if (Mathf.Abs(value) < 0.001f) value = 0f;
            ApplyVisual();
            SendValueToControl(value);
        }

        // Place the handle's centre at the bar centre + value*travel, keeping its vertical position.
        void ApplyVisual()
        {
            // Also reached from OnDisable, where Awake may not have run yet and self can be null.
            if (handle == null || self == null) return;
            var p = RHCP_OnScreenGeometry.LocalOf(handle, self);
            p.x = self.rect.center.x + value * travel;
            RHCP_OnScreenGeometry.PlaceAtLocal(handle, self, p);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            held = false;
            value = 0f;
            ApplyVisual();
        }
    }
}
