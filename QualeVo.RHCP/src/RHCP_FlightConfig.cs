/*
 * Stores the helicopter's tuning as a ScriptableObject asset: private serialized fields hold the
 * values, and read-only properties return them unchanged. Fields are grouped by headers, from
 * rigidbody setup through thrust, control, drag, anti-torque, realism, assists and engine timing.
 * A few properties compute values from profileBlend instead of returning a field, so one slider
 * moves the assist, cyclic, droop and governor weights together. Default curves come from the
 * static Smooth helper, which runs during field initialization when each new asset instance is
 * created.
 */
using UnityEngine;

namespace QualeVo.RHCP
{
    // ═════════════════════════════════════════════════════════════════════════
    //  RHCP_FlightConfig — the tuning surface of the helicopter.
    //
    //  The hub applies this asset verbatim: change a field here, restart,
    //  feel it.
    //
    //  Sign/axis conventions:
    //   - Body space: +X right, +Y up, +Z forward (Unity).
    //   - Drag and damping vectors are per body axis (see their tooltips).
    //
    //  Physical parameters (named for real-world meaning since they describe
    //  the machine, not the game feel):
    //    mass, dragCoefficients, groundEffectCurve, etlCurve.
    //  Command scales:
    //    maxAngularVelocity, maxThrustToWeight, maxDiscTiltDeg, startupDuration,
    //    shutdownDuration, rotorSpinDownDuration, governorResponse, etc.
    //
    //  RigidbodyConstraints are deliberately NOT a config field: freezing knobs
    //  do not belong in flight-model presets, and rotation authority comes from
    //  torque, not rotation constraints.
    // ═════════════════════════════════════════════════════════════════════════
    [CreateAssetMenu(fileName = "RHCP_FlightConfig", menuName = "ValvoLor Games/RHCP/Flight Config")]
    public class RHCP_FlightConfig : ScriptableObject
    {
        // ---------------------------------------------------------------------
        // Identity
        // ---------------------------------------------------------------------
        [Header("Identity")]
        [SerializeField, Tooltip("Display name for helicopters flying this config, shown by UI and tooling.")]
        private string displayName = "New Helicopter";
        /// <summary>
        /// Both identity strings are only stored and returned by this class; nothing here reads
        /// them or checks them for empty or duplicate values.
        /// </summary>
        [SerializeField, Tooltip("Archetype label used by tooling and preset organization (e.g. Light Utility, Transport, Drone).")]
        private string archetypeTag = "Light Utility";
        public string DisplayName => displayName;
        public string ArchetypeTag => archetypeTag;

        // ---------------------------------------------------------------------
        // Rigidbody (applied by the hub at Awake).
        // ---------------------------------------------------------------------
        [Header("Rigidbody")]
        [SerializeField, Min(1f), Tooltip("Helicopter mass in kilograms. Applied to the Rigidbody by the hub once at Awake.")]
        private float mass = 1500f;
        /// <summary>
        /// Min and Range attributes only limit what the inspector accepts; the properties return
        /// whatever value the serialized asset holds.
        /// </summary>
        [SerializeField, Min(0f), Tooltip("PhysX linear damping. Keep near zero — aerodynamic drag is modeled by the flight model (per-axis quadratic drag), not by the rigidbody.")]
        private float linearDamping = 0f;
        [SerializeField, Min(0f), Tooltip("PhysX angular damping. Keep near zero — aerodynamic rotation damping is modeled by the flight model (per-axis), not by the rigidbody.")]
        private float angularDamping = 0f;
        [SerializeField, Min(1), Tooltip("Rigidbody solver position iterations. The Unity default (6) suits the shipped airframes; raise only if joint-heavy attachments jitter.")]
        private int solverIterations = 6;
        [SerializeField, Tooltip("Rigidbody interpolation mode. Keep Interpolate — the LateUpdate cameras rely on an interpolated pose for smooth follow at any frame rate.")]
        private RigidbodyInterpolation interpolation = RigidbodyInterpolation.Interpolate;

        /// <summary>
        /// Each of these properties returns the serialized value as stored, with no clamping or
        /// conversion, so anything reading them sees exactly what the asset holds.
        /// </summary>
        public float Mass => mass;
        public float LinearDamping => linearDamping;
        public float AngularDamping => angularDamping;
        public int SolverIterations => solverIterations;
        public RigidbodyInterpolation Interpolation => interpolation;

        // ---------------------------------------------------------------------
        // Limits
        // ---------------------------------------------------------------------
        [Header("Limits")]
        [SerializeField, Range(1f, 20f), Tooltip("PhysX angular velocity ceiling for the rigidbody, rad/s. Set once, deliberately (v1 had a dead-store bug here). All other limits are emergent from thrust/drag/damping — no hard caps exist.")]
        private float maxAngularVelocity = 7f;
        /// <summary>
        /// The value is in radians per second, so the default 7 rad/s is about 401 degrees per
        /// second of spin.
        /// </summary>
        public float MaxAngularVelocity => maxAngularVelocity;

        // ---------------------------------------------------------------------
        // Main rotor — thrust
        // ---------------------------------------------------------------------
        [Header("Main Rotor — Thrust")]
        [SerializeField, Range(1.1f, 3f), Tooltip("Maximum rotor thrust as a multiple of the helicopter's weight at 100% rotor RPM, out of ground effect. Higher = stronger climb and snappier response. Hover is emergent: thrust is W × this × curves, never an absolute force.")]
        private float maxThrustToWeight = 1.6f;
        /// <summary>
        /// The default is the identity line from (0,0) to (1,1), so a lever at 0.5 maps to exactly
        /// half of maximum thrust.
        /// </summary>
        [SerializeField, Tooltip("Maps collective lever position (0 = flat pitch, 1 = full) to thrust fraction of maximum. Leave linear unless you want a softer bottom end.")]
        private AnimationCurve collectiveThrustCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        /// <summary>
        /// The three keys lie on a square law: half RPM gives 0.5² = 0.25 of full thrust, so at
        /// half speed the rotor has a quarter of its authority.
        /// </summary>
        [SerializeField, Tooltip("How much thrust the rotor can produce at a given fraction of governed RPM. Quadratic (lift ∝ Ω²) is physically faithful and makes spool-up/shutdown progressively gain/lose authority.")]
        private AnimationCurve thrustVsRpmCurve = Smooth(
            new Keyframe(0f, 0f),
            new Keyframe(0.5f, 0.25f),
            new Keyframe(1f, 1f));

        /// <summary>
        /// Read together with the thrust tooltip: at the default 1.6 and with every curve at 1,
        /// hovering out of ground effect needs thrust fraction 1 / 1.6 = 0.625, which the linear
        /// collective curve reaches at lever 0.625.
        /// </summary>
        public float MaxThrustToWeight => maxThrustToWeight;
        public AnimationCurve CollectiveThrustCurve => collectiveThrustCurve;
        public AnimationCurve ThrustVsRpmCurve => thrustVsRpmCurve;

        // ---------------------------------------------------------------------
        // Control response
        // ---------------------------------------------------------------------
        [Header("Control Response")]
        [SerializeField, Range(0f, 15f), Tooltip("Maximum rotor-disc tilt under full cyclic, degrees. Higher = faster acceleration into forward flight and harder attitude authority.")]
        private float maxDiscTiltDeg = 8f;
        /// <summary>
        /// As a first-order rate of 6 per second the time constant is 1/6 ≈ 0.17 s, so the disc
        /// covers about 95% of a stick change after three time constants, roughly 0.5 s.
        /// </summary>
        [SerializeField, Range(1f, 20f), Tooltip("How quickly the disc follows the cyclic stick (first-order response rate, 1/s). Higher = snappier, twitchier.")]
        private float discTiltResponse = 6f;
        /// <summary>
        /// Pitch and roll authority are given as angular accelerations in degrees per second
        /// squared, so mass and inertia do not enter these numbers; the default roll value of 80 is
        /// above the pitch value of 60.
        /// </summary>
        [SerializeField, Range(10f, 360f), Tooltip("Pitch authority from cyclic, as angular acceleration (deg/s²). Mass-independent — presets transfer between airframes.")]
        private float cyclicPitchAccel = 60f;
        [SerializeField, Range(10f, 360f), Tooltip("Roll authority from cyclic, as angular acceleration (deg/s²). Typically a bit higher than pitch.")]
        private float cyclicRollAccel = 80f;

        public float MaxDiscTiltDeg => maxDiscTiltDeg;
        public float DiscTiltResponse => discTiltResponse;
        public float CyclicPitchAccel => cyclicPitchAccel;
        public float CyclicRollAccel => cyclicRollAccel;

        // ---------------------------------------------------------------------
        // Drag & stability
        // ---------------------------------------------------------------------
        [Header("Drag & Stability")]
        [SerializeField, Tooltip("Quadratic drag per body axis (X side, Y vertical, Z forward), 1/m. Deceleration = c × speed². Forward lowest = streamlined; sets top speed naturally — no never-exceed-speed cap exists.")]
        private Vector3 dragCoefficients = new Vector3(
            0.004f,
            0.006f,
            0.001f);
        /// <summary>
        /// The axis order here is X pitch, Y yaw, Z roll, matching body axes, with yaw damped least
        /// by default (0.8 against 1.5).
        /// </summary>
        [SerializeField, Tooltip("Aerodynamic rotation damping per axis (X pitch, Y yaw, Z roll), 1/s. With the cyclic control accelerations this sets maximum rotation rates smoothly, replacing v1's hard rate gates. (Renamed from 'angularDamping' to avoid colliding with the rigidbody field above.)")]
        private Vector3 aeroAngularDamping = new Vector3(
            1.5f,
            0.8f,
            1.5f);

        /// <summary>
        /// Worked example with the defaults: at 50 m/s forward, 0.001 × 50² = 2.5 m/s² of
        /// deceleration, while 10 m/s sideways gives 0.004 × 10² = 0.4 m/s².
        /// </summary>
        public Vector3 DragCoefficients => dragCoefficients;
        public Vector3 AeroAngularDamping => aeroAngularDamping;

        // ---------------------------------------------------------------------
        // Anti-torque
        // ---------------------------------------------------------------------
        [Header("Anti-Torque")]
        [SerializeField, Range(0f, 90f), Tooltip("Main-rotor torque reaction at hover power: the yaw the pilot must counter with pedals, deg/s². Scales with engine torque. 0 disables the coupling entirely.")]
        private float reactionYawAccelAtHover = 20f;
        /// <summary>
        /// At the defaults the full-pedal yaw authority of 45 deg/s² exceeds the hover torque
        /// reaction of 20 deg/s², leaving 25 deg/s² of margin at hover power.
        /// </summary>
        [SerializeField, Range(10f, 180f), Tooltip("Yaw authority from the tail rotor at full pedal and 100% rotor RPM, deg/s².")]
        private float pedalYawAccel = 45f;
        [SerializeField, Range(0f, 1f), Tooltip("Optional realism garnish: small lateral drift from tail-rotor thrust that the pilot trims out. 0 = off.")]
        private float translatingTendency = 0f;

        public float ReactionYawAccelAtHover => reactionYawAccelAtHover;
        public float PedalYawAccel => pedalYawAccel;
        /// <summary>
        /// TranslatingTendency is 0 by default, so the lateral drift it describes stays off unless
        /// the asset sets it.
        /// </summary>
        public float TranslatingTendency => translatingTendency;

        // ---------------------------------------------------------------------
        // Realism — ground effect
        // ---------------------------------------------------------------------
        [Header("Realism — Ground Effect")]
        [SerializeField, Tooltip("Extra lift cushion when hovering within ~1.5 rotor radii of the ground.")]
        private bool groundEffectEnabled = true;
        /// <summary>
        /// The cushion falls from 1.18 with skids on the deck to 1.08 at half a rotor radius, 1.02
        /// at one radius and no extra lift at 1.5 radii.
        /// </summary>
        [SerializeField, Tooltip("Lift multiplier vs height above ground in rotor radii (h/R → factor). Left edge = skids on the deck.")]
        private AnimationCurve groundEffectCurve = Smooth(
            new Keyframe(0f, 1.18f),
            new Keyframe(0.5f, 1.08f),
            new Keyframe(1f, 1.02f),
            new Keyframe(1.5f, 1.00f));
        /// <summary>
        /// ~0 sets every bit of the mask, so by default the ray tests all layers.
        /// </summary>
        [SerializeField, Tooltip("Layers the ground-effect ray tests against. Leave default unless your terrain uses ignored layers.")]
        private LayerMask groundEffectLayers = ~0;

        public bool GroundEffectEnabled => groundEffectEnabled;
        public AnimationCurve GroundEffectCurve => groundEffectCurve;
        public LayerMask GroundEffectLayers => groundEffectLayers;

        // ---------------------------------------------------------------------
        // Realism — translational lift
        // ---------------------------------------------------------------------
        [Header("Realism — Translational Lift")]
        [SerializeField, Tooltip("Effective Translational Lift: the rotor gets more efficient in forward flight.")]
        private bool etlEnabled = true;
        /// <summary>
        /// Efficiency is 1.0 in the hover, gains only 2% by 8 m/s, climbs to 1.10 by 15 m/s, and
        /// plateaus at 1.12 from 30 through 60 m/s.
        /// </summary>
        [SerializeField, Tooltip("Lift efficiency vs indicated airspeed (m/s → factor). The 8–15 m/s ramp is the classic ETL transition.")]
        private AnimationCurve etlCurve = Smooth(
            new Keyframe(0f, 1.0f),
            new Keyframe(8f, 1.02f),
            new Keyframe(15f, 1.10f),
            new Keyframe(30f, 1.12f),
            new Keyframe(60f, 1.12f));

        public bool EtlEnabled => etlEnabled;
        public AnimationCurve EtlCurve => etlCurve;

        // ---------------------------------------------------------------------
        // Assists — one master profile, sub-assists derived from it
        // ---------------------------------------------------------------------
        [Header("Assists — Arcade↔Realistic Profile")]
        [SerializeField, Range(0f, 1f), Tooltip("Flight profile: 0 = Arcade (auto-torque, auto-level, solid RPM, soft landings), 1 = Realistic (pedal discipline, raw cyclic, RPM droop). Drives the assist sub-parameters below.")]
        private float profileBlend = 0.25f;
        [SerializeField, Range(0f, 180f), Tooltip("Strength of the auto-level / attitude-hold assist at full effect (Arcade end), deg/s².")]
        private float attitudeAssistMaxAccel = 40f;
        [SerializeField, Range(5f, 45f), Tooltip("At the Arcade end, full cyclic commands this pitch/bank attitude instead of raw disc tilt, degrees.")]
        private float maxAssistBankDeg = 25f;
        /// <summary>
        /// Stays in the range 1 to 1.5; at the default 1.1 the Arcade end adds 10% on top of the
        /// ground-effect curve.
        /// </summary>
        [SerializeField, Range(1f, 1.5f), Tooltip("Extra ground-effect cushion applied at the Arcade end of the profile for forgiving landings, ×factor.")]
        private float arcadeGroundEffectBoost = 1.1f;

        public float ProfileBlend => profileBlend;
        public float AttitudeAssistMaxAccel => attitudeAssistMaxAccel;
        public float MaxAssistBankDeg => maxAssistBankDeg;
        public float ArcadeGroundEffectBoost => arcadeGroundEffectBoost;
        /// <summary>
        /// AttitudeAssist01 and AutoTorqueCompensation01 both equal 1 − profileBlend, while
        /// RawCyclicScale and DroopScale equal profileBlend, so at the default 0.25 the assists
        /// weigh 0.75 and raw cyclic and droop weigh 0.25.
        /// </summary>
        public float AttitudeAssist01 => 1f - profileBlend;
        public float AutoTorqueCompensation01 => 1f - profileBlend;
        public float RawCyclicScale => profileBlend;
        public float DroopScale => profileBlend;
        /// <summary>
        /// Lerps from three times governorResponse at the Arcade end to governorResponse at the
        /// Realistic end; with the defaults, Lerp(6, 2, 0.25) = 6 − 4 × 0.25 = 5 per second.
        /// </summary>
        public float EffectiveGovernorResponse => Mathf.Lerp(governorResponse * 3f, governorResponse, profileBlend);

        // ---------------------------------------------------------------------
        // Assists — hover hold (hands-off hover)
        // A low-speed, stick-centered damper: bleeds residual horizontal drift
        // and yaw while the controls are at rest, then releases the instant the
        // pilot moves a stick. Arcade-end assist only — it fades out toward the
        // Realistic end of the profile. Enabled by default.
        // ---------------------------------------------------------------------
        [Header("Assists — Hover Hold")]
        [SerializeField, Tooltip("Hands-off hover hold: when the controls are centered near a hover, bleed off residual drift and yaw so the aircraft parks itself. Arcade-end assist — fades out toward the Realistic end of the profile. Releases the instant cyclic/pedal is applied.")]
        private bool hoverHoldEnabled = true;
        [SerializeField, Range(0f, 5f), Tooltip("Strength of the low-speed translational drift damper, 1/s. Higher = horizontal drift bleeds off faster toward a standstill; lower = a softer hold that leaves a small natural residual drift. 0 disables the translational hold.")]
        private float hoverHoldStrength = 1.2f;
        /// <summary>
        /// Heading-hold strength has a wider range (0 to 15) and a higher default (3.5) than the
        /// translational hold (0 to 5, default 1.2).
        /// </summary>
        [SerializeField, Range(0f, 15f), Tooltip("Strength of the heading-hold yaw damper, 1/s. Higher = residual yaw drift is held tighter; lower = a softer hold that leaves a little natural heading wander. 0 disables the heading hold.")]
        private float hoverHoldYawStrength = 3.5f;
        /// <summary>
        /// Sits in the range 1 to 20 m/s with a default of 6 m/s, the horizontal speed the tooltip
        /// gives for the translational hold's full fade-out.
        /// </summary>
        [SerializeField, Range(1f, 20f), Tooltip("Horizontal speed above which the translational hover hold fully fades out, so deliberate forward flight is never fought, m/s.")]
        private float hoverHoldMaxSpeed = 6f;

        public float HoverHoldStrength => hoverHoldStrength;
        public float HoverHoldYawStrength => hoverHoldYawStrength;
        public float HoverHoldMaxSpeed => hoverHoldMaxSpeed;
        /// <summary>
        /// Returns 0 whenever the hold is disabled; otherwise it inherits the profile weight, so at
        /// the default blend of 0.25 it is 0.75, and at the Realistic end it reaches 0 even when
        /// enabled.
        /// </summary>
        public float HoverHold01 => hoverHoldEnabled ? AttitudeAssist01 : 0f;

        // ---------------------------------------------------------------------
        // Assists — attitude limit (nose-over / rollover protection)
        // A soft, configurable cap on bank and pitch. 0 = unlimited, which
        // bypasses the assist entirely and reproduces today's emergent
        // (uncapped) behavior exactly. Arcade-end assist: a plain helicopter
        // has no hard limit, so it fades out toward the Realistic end of the
        // profile. Default OFF.
        // ---------------------------------------------------------------------
        [Header("Assists — Attitude Limit")]
        [SerializeField, Range(0f, 90f), Tooltip("Maximum roll attitude (bank), degrees. A soft cap: the airframe firmly resists rolling past this but never snaps to it. 0 = unlimited — reproduces today's emergent (uncapped) behavior exactly. Arcade assist: fades out toward the Realistic end of the profile (a real helicopter has no hard limit).")]
        private float maxBankDeg = 0f;
        /// <summary>
        /// Both attitude limits default to 0, meaning unlimited, so the attitude-limit assist
        /// starts inactive.
        /// </summary>
        [SerializeField, Range(0f, 90f), Tooltip("Maximum pitch attitude (nose up/down), degrees. A soft cap like the bank limit. 0 = unlimited — reproduces today's behavior exactly.")]
        private float maxPitchDeg = 0f;
        /// <summary>
        /// Stiffness only matters once maxBankDeg or maxPitchDeg is non-zero.
        /// </summary>
        [SerializeField, Range(0.5f, 12f), Tooltip("How stiffly the attitude limit resists as the airframe nears the bank/pitch limit, as a natural frequency (1/s). Higher = a firmer, more abrupt wall; lower = a softer, spongier limit. Only active when a non-zero bank or pitch limit is set.")]
        private float attitudeLimitStiffness = 5f;

        public float MaxBankDeg => maxBankDeg;
        public float MaxPitchDeg => maxPitchDeg;
        public float AttitudeLimitStiffness => attitudeLimitStiffness;

        // ---------------------------------------------------------------------
        // Engine
        // ---------------------------------------------------------------------
        [Header("Engine")]
        [SerializeField, Range(0.5f, 30f), Tooltip("Time from start command to governed RPM, seconds. Authority builds along the spool curve — there is no instant-on.")]
        private float startupDuration = 6f;
        /// <summary>
        /// Both keys have zero in and out tangents, so the curve is flat at t01 = 0 and at t01 = 1,
        /// giving the slow start and gentle arrival of an ease-in-out.
        /// </summary>
        [SerializeField, Tooltip("RPM build-up shape during start (t01 → Rpm01). Sampled over Startup Duration. Ease-in-out by default.")]
        private AnimationCurve spoolCurve = new AnimationCurve(
            new Keyframe(0f, 0f, 0f, 0f),
            new Keyframe(1f, 1f, 0f, 0f));
        [SerializeField, Range(0.1f, 10f), Tooltip("Time for engine torque to reach zero after a stop command, seconds. The rotor then freewheels.")]
        private float shutdownDuration = 2f;
        /// <summary>
        /// Because thrust follows the square-law RPM curve, the rotor at half speed during a
        /// freewheel has only a quarter of its thrust, so control authority ends well before the
        /// rotor stops.
        /// </summary>
        [SerializeField, Range(1f, 120f), Tooltip("Freewheel decay time of rotor RPM after shutdown, seconds. Thrust authority dies with RPM², so control fades much sooner.")]
        private float rotorSpinDownDuration = 25f;
        /// <summary>
        /// A value of 0 turns the lockout off, so start and stop toggles are accepted at once.
        /// </summary>
        [SerializeField, Range(0f, 15f), Tooltip("Lockout after a start or stop command, seconds: further start/stop toggles are ignored until it elapses, so the engine can't be flicked on/off like a toy. 0 disables the limit.")]
        private float startStopCooldown = 3f;
        [SerializeField, Range(0.1f, 10f), Tooltip("How aggressively the governor restores RPM after load changes, 1/s. Low values feel like an old turbine winding up.")]
        private float governorResponse = 2f;
        /// <summary>
        /// The default 0.08 means the rotor can sag to 92% of governed RPM under full collective;
        /// DroopScale, equal to profileBlend, is 0 at the Arcade end.
        /// </summary>
        [SerializeField, Range(0f, 0.3f), Tooltip("RPM sag under maximum collective load before the governor catches up, fraction (Realistic end of the profile).")]
        private float maxRpmDroop01 = 0.08f;

        /// <summary>
        /// Durations and rates here are returned as stored; the Range attributes above keep
        /// inspector values positive for every duration and for the governor rate.
        /// </summary>
        public float StartupDuration => startupDuration;
        public AnimationCurve SpoolCurve => spoolCurve;
        public float ShutdownDuration => shutdownDuration;
        public float RotorSpinDownDuration => rotorSpinDownDuration;
        public float StartStopCooldown => startStopCooldown;
        public float GovernorResponse => governorResponse;
        public float MaxRpmDroop01 => maxRpmDroop01;

        // Builds a curve from the given keys and smooths the tangents of every
        // key, so the default curves pass through their keys without bulging.
        private static AnimationCurve Smooth(params Keyframe[] keys)
        {
            // The constructor takes the keys in the order given; the default keys are already
            // listed in rising time order.
            AnimationCurve curve = new AnimationCurve(keys);
            // SmoothTangents with weight 0 is applied to every key index from 0 to length − 1, so
            // the first and last keys get smoothed tangents as well.
            for (int i = 0; i < curve.length; i++) curve.SmoothTangents(i, 0f);
            // Each call builds a new AnimationCurve, so every field initialized through Smooth
            // owns its own curve instance and editing one default curve does not change another.
            return curve;
        }
    }
}
