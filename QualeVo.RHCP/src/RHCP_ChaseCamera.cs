using UnityEngine;

// RHCP chase camera. A spring-arm that trails behind and looks at the
// helicopter from its current flight direction, with velocity lead, airspeed-driven FOV
// widening, and an optional slow orbit when FreeLook is held. All damping is framerate-
// independent via RHCP_Damp.ExpStep.
//
// Orbit contract: while the target's freeLookHeld is true, look input accumulates a yaw/pitch
// offset that's applied to the anchor offset (rotating where the camera sits around the craft).
// When freeLook is released, the offset damps back to zero even if the helicopter has drifted
// to a new heading — subsequent Evaluate calls compute trail from the NEW heading, so once the
// offset reaches zero the camera is back trailing the craft directly.

namespace QualeVo.RHCP
{
    /// <summary>
    /// Orbit accumulation only runs when Config enables orbiting; otherwise anchorOffset is used
    /// as-is and the orbit fields are ignored.
    /// </summary>
    [AddComponentMenu("ValvoLor Games/RHCP/Cameras/RHCP Chase Camera")]
    public class RHCP_ChaseCamera : RHCP_CameraMode
    {
        // ---- Follow ---------------------------------------------------------------------
        [Header("Follow")]
        [SerializeField, Tooltip("Camera position relative to the helicopter (local space). The Z value is your chase DISTANCE — more negative = further behind (zoom out), e.g. -10 → -16; Y is height above. This is the chase camera's distance control. (The Camera Config's Min/Max Distance fields are orbit-mode only and do not affect this.)")]
        private Vector3 anchorOffset = new Vector3(0f, 4f, -10f);
        [SerializeField, Range(0.5f, 20f), Tooltip("Position follow rate, 1/s. Higher = tighter, snappier follow.")]
        private float positionRate = 4f;
        [SerializeField, Range(0.5f, 20f), Tooltip("Look rotation rate, 1/s.")]
        private float rotationRate = 6f;
        [SerializeField, Min(0f), Tooltip("How far ahead of the helicopter to look, in seconds of velocity (gives a lead at speed).")]
        private float lookAheadByVelocity = 0.3f;

        // ---- FOV ------------------------------------------------------------------------
        [Header("FOV")]
        [SerializeField, Range(20f, 120f), Tooltip("Base field of view at low speed.")]
        private float baseFov = 60f;
        [SerializeField, Range(20f, 140f), Tooltip("Maximum field of view reached at the top of the airspeed envelope.")]
        private float maxFov = 75f;
        [SerializeField, Min(0f), Tooltip("Airspeed (m/s) at which the FOV begins to widen.")]
        private float fovAirspeedMin = 10f;
        [SerializeField, Min(0f), Tooltip("Airspeed (m/s) at which the FOV reaches its maximum.")]
        private float fovAirspeedMax = 60f;
        [SerializeField, Range(0.5f, 10f), Tooltip("FOV change rate, 1/s.")]
        private float fovRate = 2f;

        /// <summary>
        /// Smoothing rate for the velocity lead, 1/s. It is kept well above positionRate so the
        /// lead tracks real speed changes while still filtering frame-to-frame jitter.
        /// </summary>
        private const float LeadVelocitySmoothRate = 12f;

        // ---- State ----------------------------------------------------------------------
        private Vector3 curPos;
        private Quaternion curRot = Quaternion.identity;
        private float curFov;
        private Vector3 leadVelocity;
        private bool seeded;
        /// <summary>
        /// Orbit offsets in degrees, applied on top of anchorOffset. Pitch is clamped to
        /// Config.PitchClampOrbit; yaw is unbounded and may wind past 360.
        /// </summary>
        private float orbitYaw;
        private float orbitPitch;
        /// <summary>
        /// Seconds since freeLook was last held. Recentering starts only once this reaches
        /// Config.RecenterDelay.
        /// </summary>
        private float orbitIdleTimer;

        // ---- RHCP_CameraMode ------------------------------------------------------------
        public override void Activate()
        {
            // Unseeded: the next Evaluate call seeds the pose at the target so the camera
            // doesn't visibly sweep into position after a mode switch.
            seeded = false;
            // Clearing the orbit here means a mode switch always starts trailing straight behind,
            // not at a stale angle.
            orbitYaw = 0f;
            orbitPitch = 0f;
            orbitIdleTimer = 0f;
        }

        public override RHCP_CameraPose Evaluate(float dt)
        {
            // Resolve the orbit offset first so it participates in this frame's position lerp.
            Vector3 effectiveOffset = anchorOffset;
            if (Config != null && Config.OrbitEnabled)
            {
                if (Input != null)
                {
                    RHCP_InputState st = Input.CurrentState;
                    if (st.freeLookHeld)
                    {
                        // Look input is a per-frame delta, so it is not scaled by dt. Subtracting
                        // look.y makes upward input lower the pitch angle.
                        orbitYaw += st.look.x * Config.OrbitSensitivity;
                        orbitPitch = Mathf.Clamp(orbitPitch - st.look.y * Config.OrbitSensitivity,
                            -Config.PitchClampOrbit, Config.PitchClampOrbit);
                        orbitIdleTimer = 0f;
                    }
                    else
                    {
                        // With Input null, neither branch runs, so the orbit holds its last offset
                        // and never recenters.
                        orbitIdleTimer += dt;
                        if (orbitIdleTimer >= Config.RecenterDelay)
                        {
                            orbitYaw = RHCP_Damp.ExpStep(Mathf.DeltaAngle(0f, orbitYaw), 0f, Config.RecenterRate, dt);
                            orbitPitch = RHCP_Damp.ExpStep(orbitPitch, 0f, Config.RecenterRate, dt);
                        }
                    }
                }
                // Rotating the offset in the helicopter's local frame means yaw swings the camera
                // around the craft's own up axis. Pitch tilts around its local right axis.
                effectiveOffset = Quaternion.Euler(orbitPitch, orbitYaw, 0f) * anchorOffset;
            }

            // Anchor follows the helicopter — position AND yaw (TransformPoint is full rotation).
            Vector3 anchor = Target.transform.TransformPoint(effectiveOffset);

            // Position damping. On first evaluate (or after Activate), snap to the anchor so
            // the camera doesn't visibly grind into place from the mode's last unseeded state.
            curPos = seeded
                ? RHCP_Damp.ExpStep(curPos, anchor, positionRate, dt)
                : anchor;

            // Velocity lead — smooth the rigidbody velocity before applying so micro-jitter
            // in the rigidbody integrator doesn't reach the look direction.
            Vector3 rawVelocity = Target.Rigidbody != null
                ? Target.Rigidbody.linearVelocity
                : Vector3.zero;
            // On the seeding frame the raw velocity is taken directly, so the lead doesn't ramp up
            // from zero after activation.
            leadVelocity = seeded
                ? RHCP_Damp.ExpStep(leadVelocity, rawVelocity, LeadVelocitySmoothRate, dt)
                : rawVelocity;
            // Example: at 40 m/s forward with a 0.3 s lead, the camera looks 12 m ahead of the
            // helicopter origin.
            Vector3 lookTarget = Target.transform.position + leadVelocity * lookAheadByVelocity;

            // Damp rotation toward the look direction. Near-vertical look directions switch the
            // up hint to Vector3.forward so LookRotation stays well-defined.
            Vector3 toTarget = lookTarget - curPos;
            // Skips the rotation update when the camera sits within 1 cm of the look point, where
            // the direction is undefined. curRot then keeps its previous value.
            if (toTarget.sqrMagnitude > 0.0001f)
            {
                Vector3 lookDir = toTarget.normalized;
                // Above |y| 0.999 the look direction is almost parallel to world up, and
                // LookRotation with Vector3.up would give an unstable roll.
                Vector3 upHint = Mathf.Abs(lookDir.y) > 0.999f ? Vector3.forward : Vector3.up;
                Quaternion targetRot = Quaternion.LookRotation(lookDir, upHint);
                curRot = seeded
                    ? RHCP_Damp.ExpStep(curRot, targetRot, rotationRate, dt)
                    : targetRot;
            }
            else if (!seeded)
            {
                // Pathological: anchor coincident with lookTarget on the very first seed.
                // Fall back to current camera rotation (if Cam assigned) or target rotation.
                curRot = Cam != null ? Cam.transform.rotation : Target.transform.rotation;
            }

            // FOV — airspeed-driven widen. Inverse-lerp the airspeed into [0..1], lerp between
            // base and max, then damp toward the target FOV at fovRate.
            float fovT = Mathf.InverseLerp(fovAirspeedMin, fovAirspeedMax, Target.Airspeed);
            // InverseLerp clamps to 0..1. Example: with the defaults, 35 m/s gives t = 0.5 and a
            // FOV of 67.5. Below 10 m/s the result stays at baseFov.
            float fovTarget = Mathf.Lerp(baseFov, maxFov, fovT);
            curFov = seeded
                ? RHCP_Damp.ExpStep(curFov, fovTarget, fovRate, dt)
                : fovTarget;

            // Set only after every channel has been seeded, so all of them snap together on the
            // first frame.
            seeded = true;
            return new RHCP_CameraPose(curPos, curRot, curFov);
        }

        public override bool WantsCollision => true;
    }
}
