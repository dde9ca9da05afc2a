using UnityEngine;

namespace QualeVo.RHCP
{
    /// <summary>
    /// VFX responsibility: enables the configured one-shot / looping effects off
    /// the helicopter's telemetry — exhaust while the rotor is turning, ground
    /// dust when also low over the ground, and a crash explosion on the
    /// <see cref="RHCP_Helicopter.OnCrashed"/> event. They present the same
    /// telemetry the hub already computes (rotor RPM, AGL, crash event).
    ///
    /// VFX has no simulation role. Runs at tick order 350.
    /// </summary>
    [AddComponentMenu("BoneCracker Games/RHCP/RHCP VFX")]
    public class RHCP_VFX : RHCP_Module
    {
        [SerializeField, Tooltip("Exhaust particle systems (one per mount). Emit while the rotor is turning. Each is gated independently.")]
        private ParticleSystem[] exhaust = new ParticleSystem[0];

        [SerializeField, Tooltip("Ground-dust particle system. Emits when low over the ground under power.")]
        private ParticleSystem groundDust;

        [SerializeField, Tooltip("Crash explosion prefab, instantiated at the helicopter on crash. Optional.")]
        private ParticleSystem crashExplosionPrefab;

        [SerializeField, Tooltip("Rotor RPM (normalized) above which exhaust emits."), Range(0f, 0.5f)]
        private float exhaustRpmThreshold = 0.05f;

        [SerializeField, Tooltip("AGL altitude (m) below which ground dust emits (under power)."), Min(0f)]
        private float dustAltitude = 6f;

        /// <inheritdoc />
        public override int TickOrder => RHCP_TickOrder.Extras;

        /// <inheritdoc />
        public override void Initialize(RHCP_Helicopter helicopter)
        {
            base.Initialize(helicopter);
            // Subscribes once here; OnDestroy removes this handler from the same hub.
            helicopter.OnCrashed += HandleCrashed;
        }

        /// <inheritdoc />
        public override void OnFrameTick(float dt)
        {
            // Exhaust tracks the rotor: on whenever the blades are turning.
            float rpm = Helicopter.RotorRPMNormalized;
            // The threshold is strict, so a rotor exactly at the threshold does not emit.
            bool exhaustOn = rpm > exhaustRpmThreshold;
            for (int i = 0; i < exhaust.Length; i++) SetEmission(exhaust[i], exhaustOn);

            // Ground dust only near the ground while actually powered.
            bool dustOn = exhaustOn && Helicopter.AltitudeAGL < dustAltitude;
            SetEmission(groundDust, dustOn);
        }

        private void HandleCrashed(float magnitude)
        {
            if (crashExplosionPrefab == null) return;

            // The explosion is not parented, so it stays where the crash happened after a respawn.
            ParticleSystem boom = Object.Instantiate(crashExplosionPrefab,
                Helicopter.transform.position, Quaternion.identity);
            boom.Play();

            // Self-clean the instance after its own lifetime.
            float life = boom.main.duration + boom.main.startLifetime.constantMax;
            Object.Destroy(boom.gameObject, life);
        }

        private static void SetEmission(ParticleSystem system, bool on)
        {
            if (system == null) return;
            ParticleSystem.EmissionModule em = system.emission;
            // Writes only on a change, so emission is not rewritten every frame.
            if (em.enabled != on) em.enabled = on;
        }

        /// <inheritdoc />
        protected override void OnDestroy()
        {
            if (Helicopter != null) Helicopter.OnCrashed -= HandleCrashed;
            base.OnDestroy();
        }
    }
}
