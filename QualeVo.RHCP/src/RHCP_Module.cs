using UnityEngine;

namespace QualeVo.RHCP
{
    /// <summary>
    /// Base of every helicopter module (engine, rotor, input, damage, audio, VFX, ...).
    /// The hub finds modules under itself, calls <see cref="Initialize"/> once at registration and
    /// then dispatches the three tick hooks in <see cref="TickOrder"/>.
    /// </summary>
    public abstract class RHCP_Module : MonoBehaviour
    {
        /// <summary>The hub this module was registered with (set by Initialize).</summary>
        protected RHCP_Helicopter Helicopter { get; private set; }

        /// <summary>Pipeline stage; see <see cref="RHCP_TickOrder"/>. Lower ticks first.</summary>
        public abstract int TickOrder { get; }

        /// <summary>Called by the hub when the module is registered.</summary>
        public virtual void Initialize(RHCP_Helicopter helicopter)
        {
            Helicopter = helicopter;
        }

        /// <summary>Fixed-step work (forces, state machines).</summary>
        public virtual void OnFixedTick(float fixedDt) { }

        /// <summary>Per-frame work (input, visuals, audio).</summary>
        public virtual void OnFrameTick(float dt) { }

        /// <summary>Late per-frame work.</summary>
        public virtual void OnLateTick(float dt) { }

        protected virtual void OnDestroy()
        {
            // A destroyed module leaves the hub's tick list, so the hub never calls into it again.
            if (Helicopter != null) Helicopter.UnregisterModule(this);
        }
    }
}
