using UnityEngine;

namespace QualeVo.RHCP
{
    /// <summary>
    /// Continuous + impulse procedural 6-axis shake. Pure: the manager evaluates this,
    /// limits positional offsets by the resolved collision clearance (so a large
    /// positional shake cannot push the camera through a wall), and applies the result.
    /// Never writes the camera or rig.
    /// </summary>
    public sealed class RHCP_CameraShake
    {
        /// <summary>
        /// Distinct seeds give each axis its own noise row; equal seeds would move the axes in
        /// lockstep.
        /// </summary>
        const float SeedPx = 0.137f;
        const float SeedPy = 4.71f;
        const float SeedPz = 9.23f;
        const float SeedRx = 2.11f;
        const float SeedRy = 6.83f;
        const float SeedRz = 11.57f;

        /// <summary>
        /// Stays non-negative; decays toward zero every Evaluate.
        /// </summary>
        float impulseAmp;

        /// <summary>Register an impulse — the crash hook adds its decaying magnitude here.</summary>
        public void AddImpulse(float amplitude)
        {
            // Take the larger so impacts don't compound across a frame.
            if (amplitude > impulseAmp) impulseAmp = amplitude;
        }

        /// <summary>
        /// Continuous shake is stateless, so only the impulse needs clearing.
        /// </summary>
        public void Reset() => impulseAmp = 0f;

        /// <summary>
        /// One frame of shake: a local positional offset and Euler rotation offset.
        /// </summary>
        public void Evaluate(RHCP_CameraConfig cfg, float continuousAmp, float dt, float time,
                             out Vector3 positionOffset, out Vector3 rotationEuler)
        {
            // Decayed before use so an impulse added this frame starts shrinking at once.
            impulseAmp = RHCP_Damp.ExpStep(impulseAmp, 0f, cfg.ImpulseDecayRate, dt);

            float amp = Mathf.Max(0f, continuousAmp) + impulseAmp;
            // At zero amplitude no noise is sampled and the offsets are exactly zero.
            if (amp <= 0f)
            {
                positionOffset = Vector3.zero;
                rotationEuler = Vector3.zero;
                return;
            }

            float freq = cfg.Frequency;
            float t = time * freq;
            float posMag = amp * cfg.PosAmpScale;
            float rotMag = amp * cfg.RotAmpScale;

            // Per-axis seeds decorrelate the noise on each axis.
            positionOffset = new Vector3(
                Signed(SeedPx, t),
                Signed(SeedPy, t),
                Signed(SeedPz, t)) * posMag;

            rotationEuler = new Vector3(
                Signed(SeedRx, t),
                Signed(SeedRy, t),
                Signed(SeedRz, t)) * rotMag;
        }

        /// <summary>
        /// Maps Perlin output from about 0..1 to about -1..1 so shake centres on the rest pose.
        /// </summary>
        static float Signed(float seed, float t) => Mathf.PerlinNoise(seed, t) * 2f - 1f;
    }
}
