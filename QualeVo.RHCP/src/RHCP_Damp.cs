using UnityEngine;

namespace QualeVo.RHCP
{
    // ═════════════════════════════════════════════════════════════════════════
    //  RHCP_Damp — frame-rate-independent first-order damping.
    //
    //  A plain `Lerp(a, b, speed * delta)` is only correct at one reference
    //  rate: at lower framerates values lag harder, and once the blend FACTOR
    //  exceeds 1 it EXTRAPOLATES past the target and makes values oscillate.
    //
    //  These helpers use the exact first-order form: an error that decays as
    //  exp(-rate·dt) per frame. rate = 8 means roughly "reach 95% in 0.37 s",
    //  and the behavior is identical at any dt. A non-positive rate snaps to
    //  the target; a non-positive dt leaves the value unchanged.
    // ═════════════════════════════════════════════════════════════════════════
    public static class RHCP_Damp
    {
        public static float ExpStep(float current, float target, float rate, float dt)
        {
            // A rate of zero or below snaps to the target, and a dt of zero or below returns the
            // current value unchanged.
            if (rate <= 0f || dt <= 0f) return rate <= 0f ? target : current;
            // With rate 8 and dt 0.016, blend = 1 - e^-0.128 ≈ 0.12. Two 0.008 steps leave the
            // same remaining error as one 0.016 step.
            float blend = 1f - Mathf.Exp(-rate * dt); // in [0, 1) — never overshoots
            return current + (target - current) * blend;
        }

        public static Vector3 ExpStep(Vector3 current, Vector3 target, float rate, float dt)
        {
            if (rate <= 0f || dt <= 0f) return rate <= 0f ? target : current;
            float blend = 1f - Mathf.Exp(-rate * dt);
            return current + (target - current) * blend;
        }

        public static Quaternion ExpStep(Quaternion current, Quaternion target, float rate, float dt)
        {
            if (rate <= 0f || dt <= 0f) return rate <= 0f ? target : current;
            float blend = 1f - Mathf.Exp(-rate * dt);
            // Slerp takes the same blend, so the rotation converges at the same rate as the scalar
            // and vector overloads.
            return Quaternion.Slerp(current, target, blend);
        }
    }
}
