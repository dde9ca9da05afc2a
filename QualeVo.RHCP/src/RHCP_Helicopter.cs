using System;
using System.Collections.Generic;
using UnityEngine;

namespace QualeVo.RHCP
{
    /// <summary>
    /// Helicopter controller for RHCP.
    /// The hub owns the Rigidbody: tuning, directional aero damping, flight-assist
    /// corrections, module tick dispatch, collision capture and the read-only
    /// telemetry surface.
    ///
    /// Modules own systems (rotor, controls, input, camera, hud, audio, ...).
    /// They receive OnFixedTick / OnFrameTick / OnLateTick in TickOrder, and
    /// subscribe to the hub events.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Rigidbody))]
    [AddComponentMenu("ValvoLor Games/RHCP/RHCP Helicopter")]
    public class RHCP_Helicopter : MonoBehaviour
    {
        [Header("Configuration")]
        [SerializeField]
        [Tooltip("Flight configuration asset for this airframe. The hub applies the Rigidbody " +
                 "category once at Awake. May be empty on a bare hub; real setups get this " +
                 "wired by the Setup Wizard and checked by the Validator.")]
        private RHCP_FlightConfig flightConfig;

        [Header("Camera Mounts")]
        [SerializeField]
        [Tooltip("Cockpit camera pivot marker (an empty child Transform). The camera rig snaps " +
                 "the cockpit view to it by reference, never by name lookup. Optional — the " +
                 "cockpit camera falls back to a default offset if empty.")]
        private Transform cockpitCameraPivot;

        [Header("Telemetry Probes")]
        [SerializeField]
        [Tooltip("Layers the downward altitude probe treats as ground (drives AltitudeAGL and IsGrounded). " +
                 "Leave as Everything unless your terrain lives on ignored layers.")]
        private LayerMask groundMask = ~0;

        [SerializeField]
        [Min(1f)]
        [Tooltip("Maximum reach of the downward altitude probe, meters. With no ground inside this " +
                 "range, AltitudeAGL reports this value and IsGrounded is false.")]
        private float groundProbeRange = 1000f;

        [SerializeField]
        [Min(0f)]
        [Tooltip("AGL altitude (meters, measured from the center of mass) at or below which " +
                 "IsGrounded reports true. Set slightly above the resting center-of-mass height on skids.")]
        private float groundedThreshold = 1.5f;

        [SerializeField]
        [Tooltip("World-space Y coordinate of sea level, used by AltitudeMSL.")]
        private float seaLevelY = 0f;

        private const int MaxBufferedImpacts = 16;
        private const int MaxGroundProbeIterations = 8;

        private readonly List<RHCP_Module> modules = new List<RHCP_Module>(16);
        private readonly List<RHCP_Module> pendingAdds = new List<RHCP_Module>(4);
        private readonly List<RHCP_Module> pendingRemovals = new List<RHCP_Module>(4);
        private readonly List<RHCP_ImpactData> impacts = new List<RHCP_ImpactData>(MaxBufferedImpacts);

        private bool dispatching;
        private bool pruneScheduled;
        private Rigidbody rigid;

        // Soft-limit band on the roll/pitch attitude limit. Inside this fraction
        // of the limit no limiting torque is applied; past it a graduated
        // restoring ramp plus an angular-velocity damping term turns steep
        // attitudes back toward the limit.
        private const float AttitudeLimitSoftStart = 0.85f;

        // World-space Rigidbody acceleration telemetry (backward difference of
        // linearVelocity).
        private Vector3 prevVelForAccel;
        private bool hasAccelPrev;

        public Rigidbody Rigidbody => rigid;

        public RHCP_FlightConfig FlightConfig => flightConfig;
        public Transform CockpitCameraPivot => cockpitCameraPivot;

        // --- Telemetry ---------------------------------------------------------
        // Values live in SI units (meters, m/s, degrees). Hub-recomputed fields
        // are read-only; the internal setters are written by other modules.
        // IsInputLocked and EngineState are written only through their Raise methods.
        public float AltitudeAGL { get; private set; }
        public float AltitudeMSL { get; private set; }
        public float Airspeed { get; private set; }
        public float GroundSpeed { get; private set; }
        public float VerticalSpeed { get; private set; }
        public float Heading { get; private set; }
        public float PitchAngle { get; private set; }
        public float RollAngle { get; private set; }
        public Quaternion Attitude { get; private set; }
        public Vector3 BodyAngularRates { get; private set; }
        public Vector3 Acceleration { get; private set; }
        public bool IsGrounded { get; private set; }
        public float MainRotorRPM { get; internal set; }
        public float TailRotorRPM { get; internal set; }
        public float RotorRPMNormalized { get; internal set; }
        public float TorquePercent { get; internal set; }
        public RHCP_EngineState EngineState { get; private set; }
        public float Collective { get; internal set; }
        public float Pedal { get; internal set; }
        public Vector2 Cyclic { get; internal set; }
        public bool IsInputLocked { get; private set; }

        // --- Rotor telemetry ---------------------------------------------------
        public float GovernorDroop { get; internal set; }
        public Vector2 DiscTilt { get; internal set; }
        public bool IsInGroundEffect { get; internal set; }

        public float EngineRpm01Command { get; internal set; } = 1f;
        public float GroundEffectFactor { get; internal set; } = 1f;
        public float ETLFactor { get; internal set; } = 1f;

        /// <summary>
        /// Recommended main-rotor collective for hover. A hint only; the hub does
        /// not apply it.
        /// </summary>
        public float HoverCollectiveHint { get; internal set; }

        /// <summary>
        /// Anti-torque demand on the tail rotor.
        /// </summary>
        public float ReactionTorqueDemand { get; internal set; }

        /// <summary>
        /// Union of the flight assists that applied a correction during the last
        /// dynamics step.
        /// </summary>
        public RHCP_AssistActivity AssistActivity { get; internal set; }

        public bool LowRotorRPMWarning { get; internal set; }

        // --- Events ---
        public event Action<RHCP_EngineState> OnEngineStateChanged;
        public event Action<float> OnCrashed;
        public event Action OnRespawned;
        public event Action<RHCP_BoundaryZone> OnBoundaryEnter;
        public event Action<bool> OnInputLockChanged;

        public void RegisterModule(RHCP_Module module)
        {
            if (module == null) return;
            // A module that is re-registered while its removal is still queued just has the
            // removal cancelled. It stays in the list where it was, and Initialize is not called a
            // second time.
            if (pendingRemovals.Remove(module)) return; // re-added within the same dispatch
            if (modules.Contains(module) || pendingAdds.Contains(module)) return;
            // Initialize runs at registration time, even if the module only joins the tick list at
            // the next flush.
            module.Initialize(this);
            // A module added during a dispatch is queued rather than inserted, so the loop that is
            // running never sees the list change size.
            if (dispatching) pendingAdds.Add(module);
            else InsertSorted(module);
        }

        public void UnregisterModule(RHCP_Module module)
        {
            // Casting to object skips Unity's overloaded null check. A module that Unity has
            // already destroyed can still be unregistered and taken out of the lists.
            if ((object)module == null) return;
            pendingAdds.Remove(module);
            if (dispatching)
            {
                // The module is only queued for removal if it is already registered, and never
                // queued twice. Removing it now would shift indices under the tick loop that is
                // running.
                if (modules.Contains(module) && !pendingRemovals.Contains(module)) pendingRemovals.Add(module);
            }
            else modules.Remove(module);
        }

        public void NotifyBoundaryEnter(RHCP_BoundaryZone zone)
        {
            if (zone == null) return;
            OnBoundaryEnter?.Invoke(zone);
        }

        internal void RaiseEngineStateChanged(RHCP_EngineState state)
        {
            EngineState = state;
            OnEngineStateChanged?.Invoke(state);
        }

        internal void RaiseCrashed(float impactMagnitude) => OnCrashed?.Invoke(impactMagnitude);
        internal void RaiseRespawned() => OnRespawned?.Invoke();

        internal void RaiseInputLockChanged(bool locked)
        {
            IsInputLocked = locked;
            OnInputLockChanged?.Invoke(locked);
        }

        /// <summary>
        /// Read-only snapshot of the collisions captured since the last hub tick.
        /// OnCollisionEnter only fills the buffer; it is cleared at the end of
        /// every FixedUpdate.
        /// </summary>
        internal IReadOnlyList<RHCP_ImpactData> ImpactsSinceLastStep => impacts;

        // --- Unity lifecycle ---------------------------------------------------

        private void Awake()
        {
            rigid = GetComponent<Rigidbody>();
            ApplyRigidbodyTuning();
            DiscoverModules();
            RecomputeTelemetry();
        }

        private void FixedUpdate()
        {
            // Queued adds, removals and destroyed entries are applied before the loop, so the list
            // is stable for the whole dispatch.
            FlushPendingModuleChanges();

            float dt = Time.fixedDeltaTime;
            bool stepPhysics = false;

            dispatching = true;
            try
            {
                for (int i = 0; i < modules.Count; i++)
                {
                    RHCP_Module module = modules[i];
                    // A destroyed module is skipped and pruned at the next flush. Removing it here
                    // would shift the indices of the loop.
                    if (module == null) { pruneScheduled = true; continue; }

                    // The hub integrates exactly once, just before physics consumers (order >= 400).
                    if (!stepPhysics && module.TickOrder >= RHCP_TickOrder.HubDynamics)
                    {
                        FixedDynamicsStep(dt);
                        stepPhysics = true;
                    }

                    if (!module.isActiveAndEnabled) continue;
                    module.OnFixedTick(dt);
                }
            }
            finally
            {
                dispatching = false;
            }

            // Pipelines without physics modules still integrate.
            if (!stepPhysics) FixedDynamicsStep(dt);

            // Telemetry is refreshed after the step. Next tick's assists and modules therefore
            // read pitch, roll and rates from the end of this tick.
            RecomputeTelemetry();

            // Re-arm collision capture after the modules have read this tick's impacts.
            impacts.Clear();
        }

        private void Update()
        {
            FlushPendingModuleChanges();
            float dt = Time.deltaTime;
            dispatching = true;
            try
            {
                for (int i = 0; i < modules.Count; i++)
                {
                    RHCP_Module module = modules[i];
                    if (module == null) { pruneScheduled = true; continue; }
                    if (!module.isActiveAndEnabled) continue;
                    module.OnFrameTick(dt);
                }
            }
            finally
            {
                dispatching = false;
            }
        }

        private void LateUpdate()
        {
            FlushPendingModuleChanges();
            float dt = Time.deltaTime;
            dispatching = true;
            try
            {
                for (int i = 0; i < modules.Count; i++)
                {
                    RHCP_Module module = modules[i];
                    if (module == null) { pruneScheduled = true; continue; }
                    if (!module.isActiveAndEnabled) continue;
                    module.OnLateTick(dt);
                }
            }
            finally
            {
                dispatching = false;
            }
        }

        private void OnCollisionEnter(Collision collision)
        {
            // The buffer holds at most MaxBufferedImpacts (16) per tick. Further contacts in the
            // same tick are dropped.
            if (!isActiveAndEnabled || impacts.Count >= MaxBufferedImpacts) return;

            Vector3 point;
            Vector3 normal;
            if (collision.contactCount > 0)
            {
                ContactPoint contact = collision.GetContact(0);
                point = contact.point;
                normal = contact.normal;
            }
            else
            {
                // If there is no contact point, the impact is recorded at the hub position with an
                // upward normal.
                point = transform.position;
                normal = Vector3.up;
            }

            impacts.Add(new RHCP_ImpactData(collision.relativeVelocity.magnitude, collision.impulse.magnitude, point, normal));
        }

        // --- Rigidbody tuning -------------------------------------------------

        private void ApplyRigidbodyTuning()
        {
            // Without a config only interpolation is set. Mass, damping and the other settings
            // keep the Rigidbody's own values.
            if (flightConfig == null)
            {
                rigid.interpolation = RigidbodyInterpolation.Interpolate;
                return;
            }

            rigid.mass = flightConfig.Mass;
            rigid.linearDamping = flightConfig.LinearDamping;
            rigid.angularDamping = flightConfig.AngularDamping;
            rigid.solverIterations = flightConfig.SolverIterations;
            rigid.maxAngularVelocity = flightConfig.MaxAngularVelocity;
            rigid.interpolation = flightConfig.Interpolation;
        }

        private void DiscoverModules()
        {
            // The capacity is only an initial size for the list, not a limit on how many modules
            // are found.
            var found = new List<RHCP_Module>(MaxBufferedImpacts);
            // Passing true includes inactive children, so disabled modules are registered too.
            // They are skipped at tick time while inactive.
            GetComponentsInChildren(true, found);
            for (int i = 0; i < found.Count; i++) RegisterModule(found[i]);
        }

        // --- Module registry --------------------------------------------------

        private void FlushPendingModuleChanges()
        {
            if (pruneScheduled)
            {
                for (int i = modules.Count - 1; i >= 0; i--)
                {
                    if (modules[i] == null) modules.RemoveAt(i);
                }
                pruneScheduled = false;
            }

            for (int i = 0; i < pendingRemovals.Count; i++) modules.Remove(pendingRemovals[i]);
            pendingRemovals.Clear();

            for (int i = 0; i < pendingAdds.Count; i++) InsertSorted(pendingAdds[i]);
            pendingAdds.Clear();
        }

        private void InsertSorted(RHCP_Module module)
        {
            int order = module.TickOrder;
            int index = modules.Count;
            while (index > 0 && modules[index - 1].TickOrder > order) index--;
            modules.Insert(index, module);
        }

        // --- Flight dynamics --------------------------------------------------

        private void FixedDynamicsStep(float fixedDt)
        {
            // With no config, no forces are added and AssistActivity keeps its last value.
            if (flightConfig == null) return;

            // Directional air damping in body space (quadratic in velocity).
            Vector3 drag = flightConfig.DragCoefficients;
            Vector3 localVelocity = transform.InverseTransformDirection(rigid.linearVelocity);
            // The drag is v·|v|, so it always opposes motion on each axis and keeps its sign. With
            // drag.x = 0.5 and local x velocity of -4 m/s, the result is +8 m/s².
            Vector3 dragForceLocal = new Vector3(
                -drag.x * localVelocity.x * Mathf.Abs(localVelocity.x),
                -drag.y * localVelocity.y * Mathf.Abs(localVelocity.y),
                -drag.z * localVelocity.z * Mathf.Abs(localVelocity.z));
            rigid.AddForce(transform.TransformDirection(dragForceLocal), ForceMode.Acceleration);

            // Aero angular damping in body space.
            Vector3 damp = flightConfig.AeroAngularDamping;
            Vector3 localAngular = transform.InverseTransformDirection(rigid.angularVelocity);
            // The angular damping is linear in rate, unlike the quadratic linear drag.
            Vector3 dampTorqueLocal = new Vector3(-damp.x * localAngular.x, -damp.y * localAngular.y, -damp.z * localAngular.z);
            rigid.AddTorque(transform.TransformDirection(dampTorqueLocal), ForceMode.Acceleration);

            RHCP_AssistActivity activity = RHCP_AssistActivity.None;

            // Attitude assist strength (0..1). The assists below apply pure
            // torques or horizontal forces and never touch collective.
            float assist01 = flightConfig.AttitudeAssist01;

            // Flight assist: an attitude loop around a COMMANDED pose. Cyclic
            // tilts the commanded attitude; centered stick holds level.
            if (assist01 > 0.001f)
            {
                float tiltRange = flightConfig.MaxAssistBankDeg;
                float assistScale = flightConfig.AttitudeAssistMaxAccel * Mathf.Deg2Rad * assist01;

                // Commanded tilt: full stick reaches MaxAssistBankDeg.
                float pitchTilt = -Cyclic.y * tiltRange;
                float rollTilt = Cyclic.x * tiltRange;

                // With gains of 0.08 per degree and 0.02 per deg/s, a 10° pitch error alone gives
                // 0.8. The output is clamped to ±1, so errors of 12.5° or more give full
                // assistScale.
                float pitchError = Mathf.Clamp(0.08f * (PitchAngle - pitchTilt) + 0.02f * (-BodyAngularRates.x * Mathf.Rad2Deg), -1f, 1f);
                // The rate term here has the opposite sign to the pitch line, to match the
                // -forward torque axis used for roll.
                float rollError = Mathf.Clamp(0.08f * (rollTilt - RollAngle) - 0.02f * (-BodyAngularRates.z * Mathf.Rad2Deg), -1f, 1f);
                rigid.AddTorque(transform.right * (assistScale * pitchError), ForceMode.Acceleration);
                rigid.AddTorque(-transform.forward * (assistScale * rollError), ForceMode.Acceleration);
                activity |= RHCP_AssistActivity.StabilityAugmentation | RHCP_AssistActivity.AutoLevel;
            }

            // Auto torque compensation applies no force here; only the activity
            // bit is reported so telemetry/HUD can show the feature's state.
            if (flightConfig.AutoTorqueCompensation01 > 0.001f)
            {
                activity |= RHCP_AssistActivity.TorqueCompensation;
            }

            // Position hold: with little cyclic demand, a tapered horizontal
            // damping force drives horizontal velocity toward zero. This is a
            // rate regulator (velocity-proportional force), not a position spring.
            float holdGate = flightConfig.HoverHold01;
            if (holdGate > 0.001f)
            {
                float cyclicMag = Mathf.Max(Mathf.Abs(Cyclic.x), Mathf.Abs(Cyclic.y));
                // The hold fades out linearly as cyclic goes from 0 to 0.1. A cyclic of 0.05 gives
                // 0.5, and 0.1 or more gives 0.
                float hoverTaper = 1f - Mathf.Clamp01(cyclicMag / 0.1f);
                if (hoverTaper > 0f && flightConfig.HoverHoldStrength > 0f)
                {
                    Vector3 velocity = rigid.linearVelocity;
                    // Only the world-horizontal part is damped, so vertical speed is left to
                    // collective.
                    Vector3 horizontal = new Vector3(velocity.x, 0f, velocity.z);
                    // With HoverHoldMaxSpeed = 10 m/s and 5 m/s of horizontal speed, the taper is
                    // 0.5. A max speed of zero or less turns off the speed taper.
                    float speedTaper = flightConfig.HoverHoldMaxSpeed > 0f
                        ? 1f - Mathf.Clamp01(horizontal.magnitude / flightConfig.HoverHoldMaxSpeed)
                        : 1f;
                    float holdCoefficient = flightConfig.HoverHoldStrength * holdGate * hoverTaper * speedTaper;
                    // Tiny coefficients are skipped, so PositionHold is only reported when a force
                    // is actually applied.
                    if (holdCoefficient > 0.0001f)
                    {
                        // Acceleration mode: the strength coefficient is in 1/s.
                        rigid.AddForce(-horizontal * holdCoefficient, ForceMode.Acceleration);
                        activity |= RHCP_AssistActivity.PositionHold;
                    }
                }

                // Yaw-rate damping at low pedal demand, tapered by pedal the same
                // way the horizontal hold is tapered by cyclic.
                float yawTaper = 1f - Mathf.Clamp01(Mathf.Abs(Pedal) / 0.1f);
                if (yawTaper > 0f && flightConfig.HoverHoldYawStrength > 0f)
                {
                    float yawCoefficient = flightConfig.HoverHoldYawStrength * holdGate * yawTaper;
                    // BodyAngularRates comes from the last telemetry refresh, so this damps the
                    // previous tick's yaw rate.
                    rigid.AddTorque(transform.up * (-BodyAngularRates.y * yawCoefficient), ForceMode.Acceleration);
                    activity |= RHCP_AssistActivity.YawDamp;
                }
            }

            // Attitude limit: past AttitudeLimitSoftStart of the limit a graduated
            // RESTORING torque plus an angular-velocity DAMPING term push the
            // attitude back, instead of a hard clamp. Roll and pitch use the same
            // shaping with their own limits.
            float attitudeGate = flightConfig.AttitudeAssist01;
            if (attitudeGate > 0.001f)
            {
                float limitOmega = flightConfig.AttitudeLimitStiffness;
                if (ApplyAttitudeLimit(flightConfig.MaxBankDeg, RollAngle, BodyAngularRates.z, limitOmega,
                        out float rollRestore, out float rollDamp))
                {
                    // The restore term pushes against the sign of the roll angle. The damp sign
                    // follows the -forward roll axis.
                    float rollCommand = -Mathf.Sign(RollAngle) * rollRestore + rollDamp;
                    rigid.AddTorque(-transform.forward * (rollCommand * attitudeGate), ForceMode.Acceleration);
                    activity |= RHCP_AssistActivity.AttitudeLimit;
                }

                if (ApplyAttitudeLimit(flightConfig.MaxPitchDeg, PitchAngle, BodyAngularRates.x, limitOmega,
                        out float pitchRestore, out float pitchDamp))
                {
                    // Pitch uses the transform.right axis, so the signs are the reverse of the
                    // roll line.
                    float pitchCommand = Mathf.Sign(PitchAngle) * pitchRestore - pitchDamp;
                    rigid.AddTorque(transform.right * (pitchCommand * attitudeGate), ForceMode.Acceleration);
                    activity |= RHCP_AssistActivity.AttitudeLimit;
                }
            }

            AssistActivity = activity;
        }

        /// <summary>
        /// Attitude-limit shaping math: given a signed attitude angle, its angular
        /// rate, the limit in degrees and the limit angular frequency, compute the
        /// restoring-torque magnitude and the damping-torque magnitude. Below the
        /// soft band both outputs are zero; past it the restore ramp blends in
        /// smoothly. Returns false when the limit is disabled (limitDeg &lt;= 0)
        /// or the angle is inside the soft band.
        /// </summary>
        private static bool ApplyAttitudeLimit(float limitDeg, float angleDeg, float rate, float omega,
            out float restoreMag, out float damp)
        {
            restoreMag = 0f;
            damp = 0f;
            if (limitDeg <= 0f) return false;                            // limit disabled on this axis

            float angle = Mathf.Abs(angleDeg);
            float softStart = limitDeg * AttitudeLimitSoftStart;
            if (angle <= softStart) return false;                        // inside soft-start: unchanged

            // The band is floored at 1e-4 so the division below cannot be by zero.
            float band = Mathf.Max(1e-4f, limitDeg - softStart);
            // For example, with limitDeg = 30 the soft start is 25.5 and the band is 4.5. At 30° x
            // = 1 and the ramp is 1. At 34.5° x = 2 and the ramp is 4 + 3 = 7.
            float x = (angle - softStart) / band;                        // 0 at soft start, 1 at full limit
            // Quadratic ramp up to the limit, steepened linearly beyond it.
            float ramp = x * x + 3f * Mathf.Max(0f, x - 1f);
            // The restore term scales with omega squared times the band in radians, a spring-like
            // stiffness. The damp term at 2·omega gives critical damping for that spring.
            restoreMag = omega * omega * band * Mathf.Deg2Rad * ramp;
            // The rate is in rad/s, taken from BodyAngularRates.
            damp = 2f * omega * rate;                                    // caller applies the matching sign
            return true;
        }

        // --- Telemetry --------------------------------------------------------

        private void RecomputeTelemetry()
        {
            Vector3 velocity = rigid.linearVelocity;

            // World-space Rigidbody acceleration (backward difference, SI units).
            // Zero on the first sample since there is no previous velocity.
            float dtAccel = Time.fixedDeltaTime;
            // Acceleration always uses fixedDeltaTime, even though the first call comes from
            // Awake, where the sample is zero because there is no previous velocity yet.
            Acceleration = (hasAccelPrev && dtAccel > 0f)
                ? (velocity - prevVelForAccel) / dtAccel
                : Vector3.zero;
            prevVelForAccel = velocity;
            hasAccelPrev = true;
            Vector3 nose = transform.forward;

            Airspeed = velocity.magnitude;
            GroundSpeed = new Vector2(velocity.x, velocity.z).magnitude;
            VerticalSpeed = velocity.y;
            Attitude = transform.rotation;
            // Heading is the Euler yaw, in the range 0 to 360.
            Heading = transform.eulerAngles.y;
            // Fuselage attitude vs level: positive nose-up.
            PitchAngle = Mathf.Atan2(nose.y, new Vector2(nose.x, nose.z).magnitude) * Mathf.Rad2Deg;
            // Roll uses the world-up components of the right and up axes, so it stays defined up
            // to ±180° when inverted.
            RollAngle = Mathf.Atan2(-transform.right.y, transform.up.y) * Mathf.Rad2Deg;
            BodyAngularRates = transform.InverseTransformDirection(rigid.angularVelocity);
            AltitudeMSL = transform.position.y - seaLevelY;
            ProbeGround();
        }

        private void ProbeGround()
        {
            // The probe starts from the center of mass, so AltitudeAGL and groundedThreshold are
            // measured from there, not from the skids.
            Vector3 probeOrigin = rigid.worldCenterOfMass;
            float remaining = groundProbeRange;
            float distanceTraveled = 0f;
            int iterations = 0;
            // At most 8 casts are made. If every cast hits the helicopter's own colliders, the
            // result is the no-ground case.
            while (iterations < MaxGroundProbeIterations && remaining > 0f)
            {
                if (!Physics.Raycast(probeOrigin, Vector3.down, out RaycastHit hit, remaining, groundMask, QueryTriggerInteraction.Ignore))
                {
                    break;
                }
                // Hits on the helicopter's own colliders are stepped past by 1 cm beyond the hit,
                // so the next cast does not hit the same surface again. The total distance keeps
                // counting from the original origin.
                if (hit.collider.attachedRigidbody == rigid || hit.collider.transform.IsChildOf(transform))
                {
                    float skipDistance = hit.distance + 0.01f;
                    probeOrigin += Vector3.down * skipDistance;
                    distanceTraveled += skipDistance;
                    remaining -= skipDistance;
                }
                else
                {
                    AltitudeAGL = distanceTraveled + hit.distance;
                    IsGrounded = AltitudeAGL <= groundedThreshold;
                    return;
                }
                iterations++;
            }

            // If no ground is found within range, the full range is reported and the helicopter is
            // treated as airborne.
            AltitudeAGL = groundProbeRange;
            IsGrounded = false;
        }
    }
}
