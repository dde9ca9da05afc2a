using UnityEngine;

// RHCP cockpit camera. Rigidly mounted at the helicopter's cockpit-pivot
// marker, with a bounded freelook head-look (yaw/pitch clamped, recenters when the freeLook
// input is released). The mount RIDES the shared base's roll/bank (the attitude seam) but
// not the position shake — rider comfort plus a small motion-sickness mitigation.
// This class only renders the 3D world from the cockpit view.

namespace QualeVo.RHCP
{
    /// <summary>
    /// Holds no damped position or rotation state, so the view follows the mount exactly every
    /// frame and needs no seeding.
    /// </summary>
    [AddComponentMenu("ValvoLor Games/RHCP/Cameras/RHCP Cockpit Camera")]
    public class RHCP_CockpitCamera : RHCP_CameraMode
    {
        // ---- View ----------------------------------------------------------------------
        [Header("View")]
        [SerializeField, Tooltip("Fallback local offset from the helicopter origin if no cockpit pivot marker is assigned.")]
        private Vector3 fallbackLocalOffset = new Vector3(0f, 1.2f, 1.5f);
        /// <summary>
        /// Fixed FOV, so speed-driven widening never changes the scale of cockpit instruments.
        /// </summary>
        [SerializeField, Range(30f, 90f), Tooltip("Fixed cockpit field of view (no airspeed coupling).")]
        private float cockpitFov = 60f;

        // ---- Freelook -------------------------------------------------------------------
        [Header("Freelook")]
        [SerializeField, Range(10f, 180f), Tooltip("Maximum freelook yaw from center, degrees.")]
        private float yawClamp = 120f;
        /// <summary>
        /// Capped below 90 degrees so the Euler pitch never reaches straight up or down.
        /// </summary>
        [SerializeField, Range(10f, 89f), Tooltip("Maximum freelook pitch from center, degrees.")]
        private float pitchClamp = 60f;
        [SerializeField, Range(0.05f, 5f), Tooltip("Freelook gain: degrees of view per unit of look delta.")]
        private float lookGain = 1f;
        [SerializeField, Range(0.5f, 20f), Tooltip("Recenter rate after FreeLook is released, 1/s.")]
        private float recenterRate = 6f;

        // ---- State ---------------------------------------------------------------------
        private float yaw;
        private float pitch;

        public override void Activate()
        {
            yaw = 0f;
            pitch = 0f;
        }

        public override RHCP_CameraPose Evaluate(float dt)
        {
            Transform pivot = Target.CockpitCameraPivot;
            // The fallback offset is given in the helicopter's local space, so it moves and
            // rotates with the airframe.
            Vector3 mountPos = pivot != null
                ? pivot.position
                : Target.transform.TransformPoint(fallbackLocalOffset);

            // Airframe roll only — position rides the AIRCRAFT, not the shake.
            Quaternion mountRot = pivot != null
                ? pivot.rotation
                : Target.transform.rotation;

            if (Input != null)
            {
                RHCP_InputState st = Input.CurrentState;
                if (st.freeLookHeld)
                {
                    // Unlike the chase camera, yaw is clamped here, and recentering starts
                    // immediately with no delay.
                    yaw = Mathf.Clamp(yaw + st.look.x * lookGain, -yawClamp, yawClamp);
                    pitch = Mathf.Clamp(pitch - st.look.y * lookGain, -pitchClamp, pitchClamp);
                }
                else
                {
                    yaw = RHCP_Damp.ExpStep(yaw, 0f, recenterRate, dt);
                    pitch = RHCP_Damp.ExpStep(pitch, 0f, recenterRate, dt);
                }
            }

            // The head-look is applied after the mount rotation, so it is measured relative to the
            // cockpit. Banking the aircraft banks the view as well.
            Quaternion look = mountRot * Quaternion.Euler(pitch, yaw, 0f);
            return new RHCP_CameraPose(mountPos, look, cockpitFov);
        }

        /// <summary>
        /// These overrides tell the shared base to skip position shake but keep airframe roll for
        /// this mode.
        /// </summary>
        public override bool WantsPositionalShake => false;
        public override bool InheritsAirframeRoll => true;
    }
}
