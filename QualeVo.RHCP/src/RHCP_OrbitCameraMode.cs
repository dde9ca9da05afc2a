/*
 * Orbit mode keeps the camera on a sphere around the helicopter's centre of mass, at a zoomable
 * distance, with yaw and pitch steered by look input while freeLook is held. After input stops for
 * the recenter delay, the orbit damps back to yaw 0 and restPitch. Tunables are re-read from
 * Config on every Evaluate, with the local fields used only when Config is null. After Activate,
 * the first Evaluate snaps distance, position and rotation; later calls damp toward the desired
 * pose with RHCP_Damp.ExpStep.
 */
using UnityEngine;

// RHCP orbit camera mode. Zoom via RHCP_CameraConfig.ZoomSpeed. FreeLook
// recenter via Config.RecenterDelay / RecenterRate.

namespace QualeVo.RHCP
{
    [AddComponentMenu("ValvoLor Games/RHCP/Cameras/RHCP Orbit Camera")]
    public class RHCP_OrbitCameraMode : RHCP_CameraMode
    {
        // ---- Serialized settings (tunable at runtime) --------------------------------
        [Header("Orbit")]
        [SerializeField, Min(0.5f), Tooltip("Fallback orbit distance from the helicopter, metres (used when no camera config is assigned).")]
        private float defaultDistance = 10f;
        [SerializeField, Range(-89f, 89f), Tooltip("Resting orbit pitch the view recenters to, degrees (positive looks down at the aircraft).")]
        private float restPitch = 12f;
        [SerializeField, Range(0.05f, 5f), Tooltip("Fallback orbit sensitivity (degrees per look unit) when no camera config is assigned.")]
        private float fallbackSensitivity = 0.15f;

        [Header("Feel")]
        [SerializeField, Range(0.5f, 20f), Tooltip("Position follow rate, 1/s.")]
        private float positionRate = 8f;
        [SerializeField, Range(0.5f, 20f), Tooltip("Look rotation rate, 1/s.")]
        private float rotationRate = 10f;
        [SerializeField, Range(20f, 120f), Tooltip("Field of view, degrees.")]
        private float fov = 60f;

        // ---- State ------------------------------------------------------------------
        private float yaw;
        private float pitch;
        private float idleTimer;
        /// <summary>
        /// Set from the default distance only on an unseeded frame, then kept across frames so zoom
        /// changes accumulate until the next Activate.
        /// </summary>
        private float curDistance;
        private Vector3 curPos;
        private Quaternion curRot = Quaternion.identity;
        private bool seeded;

        // ---- RHCP_CameraMode --------------------------------------------------------
        public override void Activate()
        {
            seeded = false;
            // Reset the orbit to its resting pose; the next Evaluate call snaps straight to it
            // instead of damping out from whatever residue a previous attach left.
            yaw = 0f;
            pitch = restPitch;
            idleTimer = 0f;
        }

        public override bool WantsCollision => true;

        public override RHCP_CameraPose Evaluate(float dt)
        {
            // Resolve transferable tunables from the config, with the local fields as fallback.
            float defaultDist = defaultDistance;
            float sensitivity = fallbackSensitivity;
            // These fallbacks apply only without a Config: no upper distance bound, and zoomSpeed
            // 0 turns zoom off.
            float pitchClamp = 80f;
            float recenterDelay = 2.5f;
            float recenterRate = 3f;
            float minDist = 0.5f;
            float maxDist = float.MaxValue;
            float zoomSpeed = 0f;
            if (Config != null)
            {
                defaultDist = Config.DefaultDistance;
                sensitivity = Config.OrbitSensitivity;
                pitchClamp = Config.PitchClampOrbit;
                recenterDelay = Config.RecenterDelay;
                recenterRate = Config.RecenterRate;
                minDist = Config.MinDistance;
                maxDist = Config.MaxDistance;
                zoomSpeed = Config.ZoomSpeed;
            }

            // Example: defaultDist 10 with min 0.5 and max 8 gives a starting distance of 8.
            if (!seeded) curDistance = Mathf.Clamp(defaultDist, minDist, maxDist);

            if (Input != null)
            {
                RHCP_InputState st = Input.CurrentState;

                // Zoom: a positive zoom value pulls the camera in.
                if (zoomSpeed != 0f && st.zoom != 0f)
                    curDistance = Mathf.Clamp(curDistance - st.zoom * zoomSpeed, minDist, maxDist);

                if (st.freeLookHeld)
                {
                    yaw += st.look.x * sensitivity;
                    // Look.y is subtracted, so positive vertical input lowers the pitch.
                    pitch = Mathf.Clamp(pitch - st.look.y * sensitivity, -pitchClamp, pitchClamp);
                    idleTimer = 0f;
                }
                else
                {
                    idleTimer += dt;
                    if (idleTimer >= recenterDelay)
                    {
                        // DeltaAngle wraps the accumulated yaw into -180..180 first, so a yaw of
                        // 350 becomes -10 and recenters over the short arc instead of unwinding
                        // 350 degrees.
                        yaw = RHCP_Damp.ExpStep(Mathf.DeltaAngle(0f, yaw), 0f, recenterRate, dt);
                        pitch = RHCP_Damp.ExpStep(pitch, restPitch, recenterRate, dt);
                    }
                }
            }

            // Heading-only orbit: camera stays level, only the direction to it rotates with
            // helicopter yaw.
            Vector3 center = Target.Rigidbody != null
                ? Target.transform.TransformPoint(Target.Rigidbody.centerOfMass)
                : Target.transform.position;

            // Only the heading is taken, so the craft's pitch and roll never tilt the orbit.
            float heliYaw = Target.transform.eulerAngles.y;
            Quaternion orbitRot = Quaternion.Euler(0f, heliYaw, 0f) *
                                  Quaternion.Euler(pitch, yaw, 0f);
            // Positive pitch rotates the backward offset upward, which places the camera above the
            // centre looking down.
            Vector3 desiredPos = center + orbitRot * (Vector3.back * curDistance);

            curPos = seeded
                ? RHCP_Damp.ExpStep(curPos, desiredPos, positionRate, dt)
                : desiredPos;

            Vector3 toCenter = center - curPos;
            // When the camera sits on the centre, the look direction is undefined, so the previous
            // rotation is kept.
            if (toCenter.sqrMagnitude > 0.0001f)
            {
                Vector3 dir = toCenter.normalized;
                // Near-vertical directions swap the up hint so LookRotation stays well-defined.
                Vector3 up = Mathf.Abs(dir.y) > 0.999f ? Vector3.forward : Vector3.up;
                Quaternion desiredRot = Quaternion.LookRotation(dir, up);
                curRot = seeded
                    ? RHCP_Damp.ExpStep(curRot, desiredRot, rotationRate, dt)
                    : desiredRot;
            }

            seeded = true;
            return new RHCP_CameraPose(curPos, curRot, fov);
        }
    }
}
