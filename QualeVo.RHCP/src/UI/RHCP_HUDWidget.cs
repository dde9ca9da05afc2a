using UnityEngine;

namespace QualeVo.RHCP.UI
{
    /// <summary>
    /// HUD widget base. Derived widgets own only their display role — every
    /// simulation value is read from <see cref="RHCP_Helicopter"/>.
    /// </summary>
    public abstract class RHCP_HUDWidget : MonoBehaviour
    {
        [Header("HUD widget")]
        [Tooltip("Visibility group this widget belongs to — the camera system can show/hide groups per camera.")]
        [SerializeField] private RHCP_HUDVisibilityGroup group = RHCP_HUDVisibilityGroup.Flight;

        [Tooltip("Tick every Nth manager frame (1 = every frame). Change-detection still gates writes; this only thins reads for cheap widgets.")]
        [Min(1)]
        [SerializeField] private int updateDivisor = 1;

        /// <summary>Bound helicopter; null when this widget has no target (editor / unbound state).</summary>
        protected RHCP_Helicopter Heli { get; private set; }

        /// <summary>Owning manager (style config, units, time base).</summary>
        protected RHCP_HUDManager Manager { get; private set; }

        /// <summary>Visibility bit the manager tests.</summary>
        public RHCP_HUDVisibilityGroup Group => group;

        private int tickCounter;

        internal void Bind(RHCP_HUDManager manager, RHCP_Helicopter heli)
        {
            // The manager is updated even when the helicopter is unchanged, so Rescan can move a
            // widget to a new manager.
            Manager = manager;
            // Rebinding the same helicopter does not repeat the unbind and bind hooks, so
            // subscriptions are not doubled.
            if (Heli == heli) return;

            // The old target is released before the new one is stored, so OnUnbind sees the
            // outgoing helicopter.
            if (Heli != null) OnUnbind(Heli);
            Heli = heli;
            // The divisor counter restarts so a newly bound widget follows its own tick spacing
            // from the start.
            tickCounter = 0;
            if (Heli != null) OnBind(Heli);
        }

        internal void DriveTick(float dt)
        {
            if (Heli == null) return;
            // With divisor 3, Tick runs on every third call; the dt passed is the last frame's
            // only, not the sum.
            if (updateDivisor > 1 && ++tickCounter < updateDivisor) return;
            tickCounter = 0;
            Tick(dt);
        }

        /// <summary>Called when a helicopter is bound; subscribe here if event-driven.</summary>
        protected virtual void OnBind(RHCP_Helicopter heli) { }

        /// <summary>Called before the target is swapped; unsubscribe here.</summary>
        protected virtual void OnUnbind(RHCP_Helicopter heli) { }

        /// <summary>Per-frame display work; never per-FixedUpdate. Skipped while no helicopter is bound.</summary>
        protected virtual void Tick(float dt) { }

        /// <summary>Unit system to render in.</summary>
        protected RHCP_UnitSystem Units => Manager != null ? Manager.Units : RHCP_UnitSystem.Aviation;

        /// <summary>Smooths toward target with a constant needle speed (units per second). Speed 0 snaps.</summary>
        protected static float SmoothToward(float shown, float target, float speed, float dt)
        {
            // MoveTowards never passes the target. Example: speed 100 at dt 0.02 moves at most 2
            // units per frame.
            return speed > 0f ? Mathf.MoveTowards(shown, target, speed * dt) : target;
        }
    }
}
