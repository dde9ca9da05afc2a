using UnityEngine;

namespace QualeVo.RHCP
{
    /// <summary>
    /// The single camera in this package. Owns the Camera, asks the active mode for its pose
    /// each frame, layers collision / roll / sway / FOV kick / shake on top when a config is
    /// assigned, crossfades between modes and applies the result. The camera-switch input
    /// cycles through the wired modes.
    /// </summary>
    [AddComponentMenu("ValvoLor Games/RHCP/Cameras/RHCP Camera Manager")]
    public class RHCP_CameraManager : MonoBehaviour
    {
        /// <summary>
        /// The integer values set the cycle order used by ToggleMode.
        /// </summary>
        public enum Mode
        {
            Chase = 0,
            Cockpit = 1,
            Orbit = 2,
        }

        /// <summary>
        /// Must equal the number of Mode entries or the cycle skips or repeats modes.
        /// </summary>
        const int ModeCount = 3;

        [SerializeField, Tooltip("The helicopter this rig follows. May be wired here or via SetTarget at runtime.")]
        private RHCP_Helicopter target;
        [SerializeField, Tooltip("The single Camera in the rig. The manager drives its transform and FOV from the active mode's pose.")]
        private Camera cam;
        [SerializeField, Tooltip("Chase mode behaviour (pose provider).")]
        private RHCP_ChaseCamera chase;
        [SerializeField, Tooltip("Cockpit mode behaviour (pose provider).")]
        private RHCP_CockpitCamera cockpit;
        [SerializeField, Tooltip("Orbit / spot mode behaviour (pose provider). Optional — the cycle skips it if unwired.")]
        private RHCP_OrbitCameraMode orbit;
        [SerializeField, Tooltip("Mode the rig starts in.")]
        private Mode startMode = Mode.Chase;
        [SerializeField, Tooltip("Optional camera config (collision/orbit/shake/feel/blend layers). Null reproduces the baseline chase/cockpit feel; every layer is neutral at its default value.")]
        private RHCP_CameraConfig config;

        RHCP_InputManager input;
        RHCP_CameraMode active;
        RHCP_Helicopter subscribedTarget;
        Mode mode;
        /// <summary>
        /// Edge detection: a held switch button changes mode only once until released.
        /// </summary>
        bool switchLatch;

        // --- Layer state (neutral at default config) ---
        readonly RHCP_CameraShake shake = new RHCP_CameraShake();
        readonly RHCP_CameraCollision collision = new RHCP_CameraCollision();
        Vector3 smoothedAccel;
        Vector3 sway;
        float bankRoll;
        float fovKick;
        /// <summary>
        /// The last applied pose is kept so a later mode switch has a source to blend from.
        /// </summary>
        RHCP_CameraPose lastPose;
        bool hasLastPose;
        // Blend crossfade source pose + progress.
        RHCP_CameraPose fromPose;
        float blendTimer;
        bool blending;

        public Mode CurrentMode => mode;
        public RHCP_CameraConfig Config => config;

        /// <summary>
        /// Subscribe ignores a repeat target, so enabling again and then calling SetTarget doesn't
        /// double the handlers.
        /// </summary>
        void OnEnable() => Subscribe(target);
        void OnDisable() => Unsubscribe();

        void Start()
        {
            // SetTarget wires the modes and enters startMode; with no target the rig waits for a
            // runtime call.
            if (target != null) SetTarget(target);
        }

        void Update()
        {
            bool pressed = input != null && input.CurrentState.cameraSwitchPressed;
            if (pressed && !switchLatch)
            {
                ToggleMode();
                switchLatch = true;
            }
            else if (!pressed)
            {
                switchLatch = false;
            }
        }

        /// <summary>Evaluates the active mode, applies the layers and blend, and drives the camera.</summary>
        void LateUpdate()
        {
            // Nothing is written until a mode, camera and target all exist, so the camera keeps
            // its scene pose until then.
            if (active == null || cam == null || target == null) return;
            float dt = Time.deltaTime;
            var pose = active.Evaluate(dt);

            // Layers only run with a config assigned; each is neutral at its default value.
            if (config != null) ApplyLayers(ref pose, dt);

            // Crossfade: lerp from the outgoing pose into this (already layered) one.
            if (blending && config != null && config.BlendDuration > 0f)
            {
                // Blending uses the already-layered new pose, so shake and sway ease in with the
                // switch.
                blendTimer += dt;
                float t = Mathf.Clamp01(blendTimer / config.BlendDuration);
                float k = config.BlendCurve != null ? config.BlendCurve.Evaluate(t) : t;
                pose.position = Vector3.Lerp(fromPose.position, pose.position, k);
                pose.rotation = Quaternion.Slerp(fromPose.rotation, pose.rotation, k);
                pose.fov = Mathf.Lerp(fromPose.fov, pose.fov, k);
                // Once the curve reaches the end the blend ends and the plain pose is used.
                if (t >= 1f) blending = false;
            }
            else
            {
                // Clears a blend that lost its config or duration midway.
                blending = false;
            }

            // Stored after blending so a switch mid-blend starts from what was actually shown.
            lastPose = pose;
            hasLastPose = true;

            cam.transform.SetPositionAndRotation(pose.position, pose.rotation);
            cam.fieldOfView = pose.fov;
        }

        /// <summary>
        /// Apply feel/shake/collision layers onto the mode-provided pose, in this order:
        ///   1. Smoothed acceleration (low-pass of the helicopter's acceleration).
        ///   2. Collision pulls the position in along the pivot-to-camera line.
        ///   3. Bank-roll follow, or horizon lock for modes that inherit airframe roll.
        ///   4. Acceleration sway opposite the g-vector, clamped and smoothed.
        ///   5. FOV kick from forward acceleration.
        ///   6. Shake: continuous + impulse; positional shake is clamped by the collision
        ///      clearance when collision ran, rotation is not clamped.
        /// </summary>
        void ApplyLayers(ref RHCP_CameraPose pose, float dt)
        {
            // Smoothed before any layer reads it, so sway and FOV kick see the same filtered
            // value.
            smoothedAccel = RHCP_Damp.ExpStep(smoothedAccel, target.Acceleration, config.AccelSmoothRate, dt);

            // Collision — the spring-arm query.
            bool collide = config.CollisionEnabled && active.WantsCollision;
            float clearance = 0f;
            if (collide)
            {
                // Pivot is the world-space center of mass when a rigidbody exists, else the
                // transform origin.
                var pivot = target.Rigidbody != null
                          ? target.transform.TransformPoint(target.Rigidbody.centerOfMass)
                          : target.transform.position;
                pose.position = collision.Resolve(config, target.Rigidbody, target.transform,
                                                  pivot, pose.position, dt, out clearance);
            }

            // Bank-roll follow — the camera's roll lags the airframe bank by the configured share.
            // Modes that inherit airframe roll skip this to avoid applying it twice.
            if (!active.InheritsAirframeRoll)
            {
                var body = target.transform;
                // Bank from the right and up axes' world heights; level flight gives 0, and atan2
                // keeps the sign across ±180.
                float bankDeg = Mathf.Atan2(-body.right.y, body.up.y) * Mathf.Rad2Deg;
                float targetRoll = bankDeg * config.BankRollFollow01;
                bankRoll = RHCP_Damp.ExpStep(bankRoll, targetRoll, config.BankRollLagRate, dt);
                // Skips a near-zero roll rotation.
                if (Mathf.Abs(bankRoll) > 1e-4f)
                    pose.rotation = pose.rotation * Quaternion.AngleAxis(bankRoll, Vector3.forward);
            }
            else if (config.HorizonLock01 > 0f)
            {
                // Optional horizon-lock slerps the effective up toward world-up,
                // preserving the camera's forward direction.
                var forward = pose.rotation * Vector3.forward;
                // Near straight up or down LookRotation has no stable up, so horizon lock is
                // skipped there.
                if (Mathf.Abs(Vector3.Dot(forward, Vector3.up)) < 0.98f)
                {
                    var up = Vector3.Slerp(pose.rotation * Vector3.up, Vector3.up, config.HorizonLock01);
                    pose.rotation = Quaternion.LookRotation(forward, up);
                }
            }

            // Accel sway — opposite the g-vector off the smoothed acceleration, clamped and smoothed.
            var desiredSway = Vector3.ClampMagnitude(-smoothedAccel * config.AccelSwayGain, config.AccelSwayClamp);
            // Sway is added after collision, so it can move the camera slightly past the resolved
            // arm.
            sway = RHCP_Damp.ExpStep(sway, desiredSway, config.AccelSwayRate, dt);
            pose.position += sway;

            // FOV kick — widen along the forward accel component, decayed back to 0 at rest.
            float forwardAccel = Vector3.Dot(smoothedAccel, target.transform.forward);
            // Negative forward acceleration is clamped to zero.
            float targetKick = Mathf.Max(0f, forwardAccel) * config.FovKickGain;
            fovKick = RHCP_Damp.ExpStep(fovKick, targetKick, config.FovKickDecay, dt);
            pose.fov += fovKick;

            // Shake — continuous amplitude from idle, rotor RPM, airspeed and ground wash.
            float continuousAmp = 0f;
            if (config.ShakeEnabled)
            {
                // Linear fade: with height 10, at 4 m AGL the wash share is 0.6; at or above 10 m
                // it is 0.
                float aglWash = Mathf.Clamp01(1f - target.AltitudeAGL / config.GroundWashHeight);
                continuousAmp = config.IdleAmplitude
                              + config.RpmAmplitude   * target.RotorRPMNormalized
                              + config.SpeedAmplitude * target.Airspeed
                              + config.GroundWashAmplitude * aglWash;
            }
            // Runs even with shake off so a crash impulse still decays and plays.
            shake.Evaluate(config, continuousAmp, dt, Time.time, out var posOff, out var rotEuler);

            if (active.WantsPositionalShake)
            {
                var shakeOffset = pose.rotation * posOff;
                // Without collision there is no clearance, so the positional shake is left
                // unclamped.
                if (collide)
                    // The positional shake may use only a share of the collision clearance.
                    shakeOffset = Vector3.ClampMagnitude(shakeOffset,
                        Mathf.Max(0f, config.ShakeClampVsClearance01 * clearance));
                pose.position += shakeOffset;
            }
            // Rotation shake is never clamped and is applied in every mode.
            pose.rotation = pose.rotation * Quaternion.Euler(rotEuler);
        }

        public void SetTarget(RHCP_Helicopter helicopter)
        {
            target = helicopter;
            // The input is found under the helicopter, including inactive children; no helicopter
            // means no camera-switch input.
            input = helicopter != null ? helicopter.GetComponentInChildren<RHCP_InputManager>(true) : null;
            Subscribe(helicopter);

            if (chase  != null) chase.Configure(helicopter, cam, input, config);
            if (cockpit != null) cockpit.Configure(helicopter, cam, input, config);
            if (orbit  != null) orbit.Configure(helicopter, cam, input, config);

            // Every SetTarget re-enters startMode, resetting layers and possibly starting a blend.
            SetMode(startMode);
        }

        public void SetMode(Mode newMode)
        {
            // Only the active mode component is left enabled.
            mode = newMode;
            if (chase  != null) chase.enabled  = newMode == Mode.Chase;
            if (cockpit != null) cockpit.enabled = newMode == Mode.Cockpit;
            if (orbit  != null) orbit.enabled  = newMode == Mode.Orbit;

            // Mode entry resets the layer state.
            smoothedAccel = Vector3.zero;
            sway = Vector3.zero;
            bankRoll = 0f;
            fovKick = 0f;
            // Resets collision so the new mode's first arm length snaps instead of easing.
            collision.Reset();

            // Crossfade: capture the outgoing pose so this switch eases in over
            // Config.BlendDuration. A zero duration keeps the hard switch.
            if (hasLastPose && config != null && config.BlendDuration > 0f)
            {
                fromPose = lastPose;
                blendTimer = 0f;
                blending = true;
            }
            else
            {
                blending = false;
            }

            active = ResolveMode(newMode);
            if (active != null) active.Activate();
        }

        public void ToggleMode()
        {
            // Cycle, skipping modes that aren't wired.
            for (int step = 1; step <= ModeCount; step++)
            {
                // Steps 1..ModeCount wrap around; if no other mode is wired the last step returns
                // to the current one and re-enters it.
                var candidate = (Mode)(((int)mode + step) % ModeCount);
                if (ResolveMode(candidate) != null)
                {
                    SetMode(candidate);
                    return;
                }
            }
        }

        // Mode -> component map; unknown modes fall back to chase.
        RHCP_CameraMode ResolveMode(Mode m)
        {
            switch (m)
            {
                case Mode.Cockpit: return cockpit;
                case Mode.Orbit:   return orbit;
                // Chase is the fallback for any unlisted value, and may itself be null.
                default:           return chase;
            }
        }

        void Subscribe(RHCP_Helicopter helicopter)
        {
            // Prevents double subscription when OnEnable and SetTarget both pass the same
            // helicopter.
            if (subscribedTarget == helicopter) return;
            Unsubscribe();
            subscribedTarget = helicopter;
            if (helicopter != null)
            {
                helicopter.OnCrashed += OnTargetCrashed;
                helicopter.OnRespawned += OnTargetRespawned;
            }
        }

        void Unsubscribe()
        {
            if (subscribedTarget == null) return;
            subscribedTarget.OnCrashed -= OnTargetCrashed;
            subscribedTarget.OnRespawned -= OnTargetRespawned;
            subscribedTarget = null;
        }

        void OnTargetCrashed(float magnitude)
        {
            // Impulse is capped here at the configured maximum; with no config crashes don't
            // shake.
            if (config != null)
                shake.AddImpulse(Mathf.Min(config.MaxImpulseAmplitude,
                                           magnitude * config.CrashImpulseScale));
        }

        /// <summary>
        /// Respawn clears any leftover crash impulse so the new flight starts still.
        /// </summary>
        void OnTargetRespawned() => shake.Reset();
    }
}
