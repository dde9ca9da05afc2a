using UnityEngine;

namespace QualeVo.RHCP
{
    /// <summary>
    /// Rotor responsibility: applies thrust and torque along the rotor-disc plane.
    /// It does not run the engine or read input — it consumes the helicopter's
    /// CURRENT collective / cyclic / pedal, the PUBLISHED engine RPM command
    /// (<see cref="RHCP_Helicopter.EngineRpm01Command"/>, produced by
    /// <see cref="RHCP_Engine"/>), and the ground-effect / ETL surroundings.
    /// The Main role publishes <see cref="RHCP_Helicopter.MainRotorRPM"/> and
    /// <see cref="RHCP_Helicopter.RotorRPMNormalized"/>.
    ///
    /// Model:
    /// thrust = mass·g · max_thrust_to_weight · f(RPM) · GE(height) · ETL(speed),
    /// shaped by the collective thrust curve; cyclic tilts the thrust direction
    /// (smoothed disc tilt) and adds scaled pitch/roll acceleration;
    /// main-rotor reaction torque tracks engine torque, minus the automatic
    /// torque compensation; tail-role instances apply the pedal yaw.
    ///
    /// A prefab may contain two Rotor instances (Main + Tail roles).
    /// Runs at tick order 300.
    /// </summary>
    [AddComponentMenu("BoneCracker Games/RHCP/RHCP Rotor")]
    public class RHCP_Rotor : RHCP_Module
    {
        [Header("Role")]
        [SerializeField, Tooltip("Main = the lift rotor that flies the helicopter (exactly one per airframe). Tail = anti-torque rotor. Only the Main rotor applies thrust.")]
        private RHCP_RotorRole rotorRole = RHCP_RotorRole.Main;

        [Header("Geometry")]
        [SerializeField, Tooltip("Rotor hub transform. Thrust is applied here, along the tilted disc normal. Must sit above the center of mass for stable hover. Leave empty to use this component's own transform.")]
        private Transform hub;

        [SerializeField, Tooltip("Main rotor radius, meters. Drives ground-effect height scaling and the Setup Wizard's disc gizmo."), Range(0.5f, 15f)]
        private float rotorRadius = 5f;

        [SerializeField, Tooltip("Rotor RPM held by the governor at 100%. Drives blade visual spin (RPM × 6 deg/s) and audio pitch mapping."), Range(50f, 3000f)]
        private float governedRpm = 400f;

        [SerializeField, Tooltip("Main-rotor spin direction viewed from above: +1 = counter-clockwise (fuselage reacts nose-right, US convention), −1 = clockwise. Sets the anti-torque reaction sign.")]
        private float spinDirection = 1f;

        [Header("Visual")]
        [SerializeField, Tooltip("Optional mesh that visually spins at the rotor RPM (dt-correct, in Update). Leave empty for no visual spin.")]
        private Transform spinningMesh;

        [SerializeField, Tooltip("Local axis the spinning mesh rotates about.")]
        private Vector3 spinAxis = Vector3.up;

        private float rpm01;
        private Vector2 discTiltDeg; // smoothed (pitch, roll) in degrees

        /// <inheritdoc />
        public override int TickOrder => RHCP_TickOrder.Rotor;

        /// <summary>This rotor's role (Main lifts, Tail anti-torques).</summary>
        public RHCP_RotorRole Role => rotorRole;

        /// <summary>Rotor radius in meters (spin geometry, ground effect).</summary>
        public float RotorRadius => rotorRadius;

        /// <summary>Normalized rotor RPM (0..1) as applied this step.</summary>
        public float Rpm01 => rpm01;

        /// <inheritdoc />
        public override void Initialize(RHCP_Helicopter helicopter)
        {
            base.Initialize(helicopter);
            if (hub == null) hub = transform;
        }

        /// <inheritdoc />
        public override void OnFixedTick(float fixedDt)
        {
            RHCP_FlightConfig config = Helicopter.FlightConfig;
            Rigidbody rigid = Helicopter.Rigidbody;
            if (config == null || rigid == null) return;

            // Read the PUBLISHED RPM fraction (produced by the engine module);
            // this is the one place the rotor RPM is consumed, so the published
            // rotor RPM and the thrust use the same value.
            rpm01 = Mathf.Clamp01(Helicopter.EngineRpm01Command);
            // Example: RPM fraction 0.95 and 400 governed RPM give 380 RPM.
            float rotorRpm = rpm01 * governedRpm; // governed RPM = RPM × 100%
            float fRpm = config.ThrustVsRpmCurve.Evaluate(rpm01);

            // Each instance writes only its own role's telemetry; the normalized RPM comes from
            // the Main role only.
            if (rotorRole == RHCP_RotorRole.Main)
            {
                Helicopter.MainRotorRPM = rotorRpm;
                Helicopter.RotorRPMNormalized = rpm01;

                ApplyMainRotor(config, rigid, fRpm, fixedDt);
            }
            else
            {
                Helicopter.TailRotorRPM = rotorRpm;
                ApplyTailRotor(config, rigid, fRpm);
            }
        }

        /// <inheritdoc />
        public override void OnFrameTick(float dt)
        {
            // Visual-only dt-correct spin: RPM × 6 = degrees per second
            // (3000 RPM → 18000 deg/s). Runs in Update, never a fixed step.
            if (spinningMesh == null) return;
            // Example: 400 RPM at full fraction spins the mesh at 2400 deg/s.
            float degPerSec = rpm01 * governedRpm * 6f;
            spinningMesh.Rotate(spinAxis, degPerSec * dt, Space.Self);
        }

        // ----------------------------------------------------------------
        // Forces / torques (fixed step)
        // ----------------------------------------------------------------

        private void ApplyMainRotor(RHCP_FlightConfig config, Rigidbody rigid, float fRpm, float fixedDt)
        {
            float collective = Helicopter.Collective;
            Vector2 cyclic = Helicopter.Cyclic;

            // Disc tilt commands, smoothed by the disc-tilt response.
            // cyclic.y (forward/back) tilts about local right (pitch);
            // cyclic.x (left/right) tilts about local forward, signed negative (roll).
            float targetPitchDeg = cyclic.y * config.MaxDiscTiltDeg;
            float targetRollDeg = cyclic.x * config.MaxDiscTiltDeg;
            discTiltDeg.x = RHCP_Damp.ExpStep(discTiltDeg.x, targetPitchDeg, config.DiscTiltResponse, fixedDt);
            discTiltDeg.y = RHCP_Damp.ExpStep(discTiltDeg.y, targetRollDeg, config.DiscTiltResponse, fixedDt);
            Helicopter.DiscTilt = discTiltDeg;

            // Uses the magnitude of gravity, so thrust scaling ignores the gravity direction.
            float weight = rigid.mass * Physics.gravity.magnitude;

            // Ground effect + ETL scale factors.
            float ge = ComputeGroundEffect(config, rigid);
            float etl = ComputeEtl(config, rigid);
            Helicopter.GroundEffectFactor = ge;
            Helicopter.ETLFactor = etl;

            // Max thrust = mass·g × max thrust-to-weight × f(RPM) × GE × ETL.
            float maxThrustForce = weight * config.MaxThrustToWeight * fRpm * ge * etl;

            // Collective-force law (the thrust magnitude is independent of
            // tilt, so cyclic never costs lift).
            float collective01 = (collective + 1f) * 0.5f;
            // The curve takes collective mapped to 0..1 and returns a fraction of the maximum
            // thrust.
            float thrust = config.CollectiveThrustCurve.Evaluate(collective01) * maxThrustForce;

            // Application point: the actual rotor hub (above the COM → stable hover).
            Vector3 applyPos = hub != null ? hub.position : rigid.worldCenterOfMass;

            // The pitch rotation is applied after the roll rotation, and both use the current
            // transform axes. The negative roll sign matches the roll torque below.
            Quaternion tilt = Quaternion.AngleAxis(discTiltDeg.x, transform.right)
                            * Quaternion.AngleAxis(-discTiltDeg.y, transform.forward);
            Vector3 thrustDir = tilt * transform.up;

            // The force is applied at the hub, not the center of mass, so an offset hub also adds
            // a rotating moment.
            rigid.AddForceAtPosition(thrustDir * thrust, applyPos, ForceMode.Force);

            // Direct cyclic pitch/roll acceleration about the body-local axes,
            // scaled by RawCyclicScale. It does not affect the thrust-vector tilt above.
            float rawCyclicScale = config.RawCyclicScale;
            // Config values are read as deg/s² and converted to radians for AddTorque.
            float pitchTorqueMag = config.CyclicPitchAccel * cyclic.y * fRpm * rawCyclicScale * Mathf.Deg2Rad;
            float rollTorqueMag = config.CyclicRollAccel * cyclic.x * fRpm * rawCyclicScale * Mathf.Deg2Rad;
            rigid.AddTorque(transform.right * pitchTorqueMag, ForceMode.Acceleration);
            rigid.AddTorque(-transform.forward * rollTorqueMag, ForceMode.Acceleration);

            // Hover hint for autopilots: the collective whose thrust balances the
            // weight at the current RPM / GE / ETL, read back through the
            // collective law and mapped to the -1..1 collective range.
            float requiredFrac = config.MaxThrustToWeight * fRpm * ge * etl;
            float hoverThrustFrac = requiredFrac > 0f
                ? InverseEvaluate01(config.CollectiveThrustCurve, 1f / requiredFrac)
                : 1f;
            Helicopter.HoverCollectiveHint = Mathf.Clamp(2f * hoverThrustFrac - 1f, -1f, 1f);

            // Reaction-torque on yaw: scales linearly with the engine torque
            // fraction up to the configured reaction at hover.
            float torqueFrac = Helicopter.TorquePercent * 0.01f;
            float reactionYawAccel = config.ReactionYawAccelAtHover * torqueFrac;

            // The automatic torque compensation cancels this fraction of the reaction,
            // so the pilot doesn't pre-apply pedal for every collective change; lowering
            // the compensation hands it back to the pedal.
            float compensation = config.AutoTorqueCompensation01;
            // Compensation 1 cancels the whole reaction; 0 passes the whole reaction to the
            // fuselage.
            float residualYawAccel = reactionYawAccel * (1f - compensation);

            // The demand uses the reaction before compensation, as a fraction of full pedal
            // authority.
            Helicopter.ReactionTorqueDemand = config.PedalYawAccel > 0f
                ? Mathf.Clamp01(reactionYawAccel / config.PedalYawAccel)
                : 0f;

            // Main rotor reaction yaw: spin direction sets the sign.
            float yawAccel = residualYawAccel * spinDirection;
            rigid.AddTorque(transform.up * (yawAccel * Mathf.Deg2Rad), ForceMode.Acceleration);
        }

        private void ApplyTailRotor(RHCP_FlightConfig config, Rigidbody rigid, float fRpm)
        {
            // Anti-torque tail rotor: direct yaw with pedal, scaled by the RPM
            // thrust factor. Composes with the main rotor's reaction torque to
            // keep heading under collective load.
            float pedal = Helicopter.Pedal;
            float tailYawAccel = config.PedalYawAccel * pedal * fRpm * Mathf.Deg2Rad;
            rigid.AddTorque(transform.up * tailYawAccel, ForceMode.Acceleration);

            // Translating tendency: the tail rotor thrust also pushes the
            // helicopter sideways. Tail-role only; adds a small side force.
            if (config.TranslatingTendency > 0f)
            {
                float weight = rigid.mass * Physics.gravity.magnitude;
                // Example: translating tendency 1 on a 1000 kg airframe at full RPM pushes about
                // 196 N to the right.
                float sideForce = config.TranslatingTendency * 0.02f * weight * fRpm;
                rigid.AddForce(transform.right * sideForce, ForceMode.Force);
            }
        }

        // ----------------------------------------------------------------
        // Surroundings: ground effect + ETL
        // ----------------------------------------------------------------

        private float ComputeGroundEffect(RHCP_FlightConfig config, Rigidbody rigid)
        {
            if (!config.GroundEffectEnabled || rotorRadius <= 0f)
            {
                Helicopter.IsInGroundEffect = false;
                return 1f;
            }

            // The last curve key's time sets the ray reach in rotor radii; an empty curve falls
            // back to 1.5 radii.
            float maxGe = config.GroundEffectCurve.length > 0
                ? config.GroundEffectCurve[config.GroundEffectCurve.length - 1].time
                : 1.5f;

            Vector3 origin = hub != null ? hub.position : rigid.worldCenterOfMass;
            float rayLength = maxGe * rotorRadius;
            float baseDist = 0f; // distance from `origin` to the current ray start
            // Capped at 8 re-casts, so a stack of more own-body colliders ends the search with no
            // ground effect.
            for (int guard = 0; guard < 8 && rayLength > 0f; guard++)
            {
                if (!Physics.Raycast(origin, Vector3.down, out RaycastHit hit, rayLength,
                        config.GroundEffectLayers, QueryTriggerInteraction.Ignore)) break;

                if (hit.collider.attachedRigidbody == rigid
                    || hit.collider.transform.IsChildOf(Helicopter.transform))
                {
                    // Self/own-body hit: step past it along the ray.
                    float step = hit.distance + 0.01f;
                    origin += Vector3.down * step;
                    baseDist += step;
                    rayLength -= step;
                    continue;
                }

                Helicopter.IsInGroundEffect = true;
                // Counts the stepped-past distance too, so the height is measured from the hub.
                // Example: 2.5 m under a 5 m rotor gives 0.5 radii.
                float agl = (baseDist + hit.distance) / rotorRadius; // distance in rotor radii
                // Clamped at 1 so the curve can only add thrust, never remove it.
                float extra = Mathf.Max(1f, config.GroundEffectCurve.Evaluate(agl));
                // Profile blend scales the extra thrust: 0 = arcade boost fraction,
                // 1 = the full extra thrust from the curve.
                float extraScale = Mathf.Lerp(config.ArcadeGroundEffectBoost, 1f, config.ProfileBlend);
                // Example: curve 1.2, arcade boost 0.5 and blend 0 give 1 + 0.2·0.5 = 1.1.
                return 1f + ((extra - 1f) * extraScale);
            }

            Helicopter.IsInGroundEffect = false;
            return 1f;
        }

        private float ComputeEtl(RHCP_FlightConfig config, Rigidbody rigid)
        {
            if (!config.EtlEnabled) return 1f;

            // Horizontal (in-plane) speed drives the small forward-flight thrust
            // recovery; vertical climb/descent does not count.
            Vector3 v = rigid.linearVelocity;
            Vector3 inPlane = Vector3.ProjectOnPlane(v, transform.up);
            float speed = inPlane.magnitude;
            // Clamped at 1: ETL only adds thrust.
            return Mathf.Max(1f, config.EtlCurve.Evaluate(speed));
        }

        /// <summary>
        /// Inverse of a rising curve sampled over 0..1 input: the input x such that
        /// curve(x) = y, found by sampling and linear interpolation. Returns 0 for
        /// y ≤ 0 and 1 for y ≥ 1 or when the curve never reaches y.
        /// </summary>
        private static float InverseEvaluate01(AnimationCurve curve, float y)
        {
            if (y <= 0f) return 0f;
            if (y >= 1f) return 1f;

            const int segments = 64;
            float prevX = 0f;
            float prevV = curve.Evaluate(0f);
            for (int i = 1; i <= segments; i++)
            {
                float x = i / (float)segments;
                float v = curve.Evaluate(x);
                if (v >= y)
                {
                    float denom = v - prevV;
                    // A flat or falling segment maps to the segment start, so this never divides
                    // by zero.
                    float t = denom > 1e-6f ? (y - prevV) / denom : 0f;
                    return Mathf.Lerp(prevX, x, t);
                }
                prevX = x;
                prevV = v;
            }
            // Also returned when the curve never reaches y, so the hint shows full collective.
            return 1f;
        }
    }
}
