/*
 * Holds the tunable values read by the camera manager, the spring-arm collision and the shake
 * generator. Each field is serialized private and exposed through a read-only property, so runtime
 * code reads the asset but cannot change it. The manager runs its layers only when an asset is
 * assigned. At these defaults collision, shake and blending stay off and the roll, sway and FOV
 * gains are zero, but a crash still adds an impulse shake because CrashImpulseScale is non-zero.
 */
using UnityEngine;

namespace QualeVo.RHCP
{
    /// <summary>
    /// Camera personality asset, shared by the camera manager and its modes.
    /// All advanced fields are neutral at their defaults, so an unconfigured rig keeps the
    /// baseline chase/cockpit feel:
    ///
    ///  ORBIT MODE    : player orbit / zoom around the helicopter, recentering after idle.
    ///  COLLISION     : spring-arm probe (radius, standoff, mask, pull-in, extend rate).
    ///  FEEL          : horizon lock, bank-roll follow, acceleration sway, FOV kick,
    ///                  cockpit head sway.
    ///  SHAKE         : continuous (idle + rotor RPM + airspeed + ground wash) plus a decaying
    ///                  crash impulse; positional shake is limited by the collision clearance.
    ///  MODE BLENDING : crossfade duration and easing curve (0 = hard switch).
    /// </summary>
    [CreateAssetMenu(fileName = "RHCP_CameraConfig", menuName = "ValvoLor Games/RHCP/Camera Config")]
    public class RHCP_CameraConfig : ScriptableObject
    {
        [Header("Feel — Master")]
        [SerializeField, Range(0f, 1f),
         Tooltip("Camera feel: 0 = reproduce the baseline rates as authored (1.7); 1 = calmer/cinematic. "
               + "Scales the layer response rates, never the geometry. 0 = identity.")]
        private float smoothness = 0f;

        [Header("Orbit Mode — player orbit / zoom (Chase distance is the Chase Camera's Anchor Offset)")]
        [SerializeField,
         Tooltip("Enable player orbit around the helicopter in chase/orbit modes. Off = baseline "
               + "(no orbit).")]
        private bool orbitEnabled = false;
        [SerializeField, Min(0f),
         Tooltip("Degrees of orbit rotation per unit of accumulated look input.")]
        private float orbitSensitivity = 0.15f;
        [SerializeField, Range(5f, 89f),
         Tooltip("Maximum orbit pitch from level, degrees.")]
        private float pitchClampOrbit = 70f;
        [SerializeField, Min(0.5f),
         Tooltip("Minimum orbit distance (zoom-in limit), metres. Orbit mode only — the default "
               + "Chase camera's distance is set by the Chase Camera component's Anchor Offset "
               + "(its Z value), not this field.")]
        private float minDistance = 4f;
        [SerializeField, Min(0.5f),
         Tooltip("Maximum orbit distance (zoom-out limit), metres. Orbit mode only — to move the "
               + "default Chase camera further out, edit the Chase Camera component's Anchor "
               + "Offset (Z), not this field.")]
        private float maxDistance = 20f;
        [SerializeField, Min(0.5f),
         Tooltip("Default orbit distance, metres. Orbit mode only.")]
        private float defaultDistance = 10f;
        [SerializeField, Min(0f),
         Tooltip("Camera zoom/dolly speed: metres of orbit distance change per unit of accumulated Zoom "
               + "input (mouse scroll + gamepad D-Pad-Y). 0 = zoom disabled. The result is clamped to "
               + "[Min, Max] Distance.")]
        private float zoomSpeed = 1f;
        [SerializeField, Min(0f),
         Tooltip("Seconds of no look input before the orbit recenters to the tail.")]
        private float recenterDelay = 2.5f;
        [SerializeField, Range(0.5f, 20f),
         Tooltip("Orbit recenter rate, 1/s.")]
        private float recenterRate = 3f;

        [Header("Collision")]
        [SerializeField,
         Tooltip("Enable the spring-arm collision pass on exterior modes. Off = baseline (no "
               + "clearance check).")]
        private bool collisionEnabled = false;
        /// <summary>
        /// The collision subtracts this radius from the sphere-cast hit distance, so a hit at 3 m
        /// with radius 0.25 places the camera at 2.75 m. That result is then floored at
        /// MinStandoff.
        /// </summary>
        [SerializeField, Range(0.05f, 2f),
         Tooltip("Spring-arm probe sphere radius, metres (≥ the near-clip half-diagonal so the "
               + "plane never pokes a wall).")]
        private float probeRadius = 0.25f;
        /// <summary>
        /// This is the floor for the pulled-in distance. The reported clearance is the current
        /// distance minus this value, so 2.75 m with 0.4 gives a clearance of 2.35 m.
        /// </summary>
        [SerializeField, Min(0f),
         Tooltip("Minimum standoff from the pivot the camera is pulled in to, metres.")]
        private float minStandoff = 0.4f;
        /// <summary>
        /// The default of ~0 selects every layer. The collision separately skips hits whose
        /// attached rigidbody is the helicopter's, or whose transform sits under the helicopter
        /// root.
        /// </summary>
        [SerializeField,
         Tooltip("Layers the spring-arm casts against. The helicopter's own colliders are always "
               + "excluded by identity; triggers are ignored.")]
        private LayerMask collisionMask = ~0;
        /// <summary>
        /// When true, a shorter distance replaces the current one in the same frame. When false,
        /// the pull-in uses the same ExpStep at ExtendRate as the ease-out. Extending back out is
        /// damped either way.
        /// </summary>
        [SerializeField,
         Tooltip("Contract instantly on a hit (never clip). When off, the pull-in is damped at the "
               + "extend rate.")]
        private bool pullInImmediate = true;
        /// <summary>
        /// This is the ExpStep rate for ease-out, and also for damped pull-in. The Range keeps it
        /// positive.
        /// </summary>
        [SerializeField, Range(0.5f, 20f),
         Tooltip("Rate the camera eases back out to full distance when the path clears, 1/s.")]
        private float extendRate = 4f;

        /// <summary>
        /// This is read only for modes whose InheritsAirframeRoll is true. It slerps the camera's
        /// up vector toward world up by this fraction. It is skipped when the forward vector is
        /// within about 11 degrees of vertical, where the dot product reaches 0.98.
        /// </summary>
        [Header("Feel — Roll & Horizon")]
        [SerializeField, Range(0f, 1f),
         Tooltip("Chase up-vector: 0 = world-up (horizon-locked, the 1.7 behaviour); 1 = inherit "
               + "airframe roll.")]
        private float horizonLock01 = 0f;
        /// <summary>
        /// For modes that do not inherit roll, the bank angle comes from atan2(-right.y, up.y) and
        /// is scaled by this share. For example, a 30 degree bank with 0.5 targets 15 degrees of
        /// camera roll.
        /// </summary>
        [SerializeField, Range(0f, 1f),
         Tooltip("How much the chase camera rolls with the airframe's bank. 0 = no roll follow "
               + "(1.7).")]
        private float bankRollFollow01 = 0f;
        /// <summary>
        /// This is the ExpStep rate at which the camera roll chases the target roll. The roll
        /// restarts from zero on each mode change.
        /// </summary>
        [SerializeField, Range(0.5f, 20f),
         Tooltip("Bank-roll follow lag rate, 1/s.")]
        private float bankRollLagRate = 4f;

        /// <summary>
        /// The sway target is the negated smoothed acceleration times this gain, clamped to
        /// AccelSwayClamp. For example, 5 m/s² with gain 0.05 gives a 0.25 m offset, which is under
        /// the 0.5 m default clamp.
        /// </summary>
        [Header("Feel — Sway & FOV Kick")]
        [SerializeField, Min(0f),
         Tooltip("Acceleration sway gain (camera/head leans opposite the g-vector). 0 = no sway "
               + "(1.7).")]
        private float accelSwayGain = 0f;
        [SerializeField, Min(0f),
         Tooltip("Maximum acceleration sway offset, metres.")]
        private float accelSwayClamp = 0.5f;
        [SerializeField, Range(0.5f, 20f),
         Tooltip("Acceleration sway smoothing rate, 1/s.")]
        private float accelSwayRate = 4f;
        /// <summary>
        /// This one low-pass state feeds both the sway and the FOV kick. SetMode resets it to zero,
        /// so each mode starts unsmoothed.
        /// </summary>
        [SerializeField, Range(0.5f, 30f),
         Tooltip("Low-pass rate (1/s) applied to the hub's per-physics-step acceleration before the "
               + "sway and FOV-kick layers read it — removes render-rate aliasing of the stepped "
               + "acceleration signal. Default 8.")]
        private float accelSmoothRate = 8f;
        /// <summary>
        /// Only the positive component of the smoothed acceleration along the airframe's forward
        /// axis counts. Braking therefore never narrows the field of view. The kick is added to the
        /// pose's fov.
        /// </summary>
        [SerializeField, Min(0f),
         Tooltip("FOV widen per unit of forward acceleration. 0 = no kick (1.7).")]
        private float fovKickGain = 0f;
        /// <summary>
        /// The same ExpStep rate applies both while the kick rises toward its target and while it
        /// falls back to zero.
        /// </summary>
        [SerializeField, Range(0.5f, 20f),
         Tooltip("FOV kick decay rate, 1/s.")]
        private float fovKickDecay = 3f;
        [SerializeField,
          Range(0f, 1f),
         Tooltip("Cockpit 'human head' inertia (positional sway + look-into-turns). 0 = rigid mount "
               + "(1.7).")]
        private float cockpitHeadSway01 = 0f;

        /// <summary>
        /// This gates only the continuous amplitude. Crash impulses still shake the camera while it
        /// is off.
        /// </summary>
        [Header("Shake — Continuous")]
        [SerializeField,
         Tooltip("Enable continuous 6-axis procedural shake. Off = baseline (no shake).")]
        private bool shakeEnabled = false;
        /// <summary>
        /// The continuous amplitude is Idle + Rpm × RotorRPMNormalized + Speed × Airspeed +
        /// GroundWash × wash factor. For example, idle 0.2, rpm 0.5 at full RPM and no other terms
        /// gives 0.7.
        /// </summary>
        [SerializeField, Min(0f),
         Tooltip("Idle shake amplitude (always present while shake is on).")]
        private float idleAmplitude = 0f;
        [SerializeField, Min(0f),
         Tooltip("Shake amplitude added in proportion to normalized rotor RPM (spool-up vibration).")]
        private float rpmAmplitude = 0f;
        [SerializeField, Min(0f),
         Tooltip("Shake amplitude added in proportion to airspeed.")]
        private float speedAmplitude = 0f;
        [SerializeField, Min(0f),
         Tooltip("Shake amplitude added near the ground (rotor wash).")]
        private float groundWashAmplitude = 0f;
        /// <summary>
        /// The wash factor is clamp01(1 - AGL / height), so 2.5 m AGL with height 10 gives 0.75.
        /// The Min of 0.01 keeps the divisor non-zero.
        /// </summary>
        [SerializeField, Min(0.01f),
         Tooltip("AGL height (m) at/below which the ground-wash shake reaches full strength; it fades linearly to zero at this height. Default 10.")]
        private float groundWashHeight = 10f;
        /// <summary>
        /// Time is multiplied by this value to get the Perlin sample coordinate. At 0 that
        /// coordinate stays fixed, so the offset is constant instead of moving.
        /// </summary>
        [SerializeField, Min(0f),
         Tooltip("Base noise frequency, Hz.")]
        private float frequency = 8f;
        /// <summary>
        /// Each axis samples Perlin noise remapped to roughly -1..1, then scales it by amplitude
        /// times this value. An amplitude of 2 gives up to about 0.06 m of offset.
        /// </summary>
        [SerializeField, Min(0f),
         Tooltip("Positional shake scale, metres at unit amplitude.")]
        private float posAmpScale = 0.03f;
        /// <summary>
        /// The same noise, scaled by amplitude times this value, becomes a local Euler offset in
        /// degrees. The rotational part is never clamped by clearance.
        /// </summary>
        [SerializeField, Min(0f),
         Tooltip("Rotational shake scale, degrees at unit amplitude.")]
        private float rotAmpScale = 0.4f;
        /// <summary>
        /// This cap applies only on frames where the collision ran. For example, a clearance of
        /// 2.35 m times 0.5 limits the positional shake to 1.175 m.
        /// </summary>
        [SerializeField, Range(0f, 1f),
         Tooltip("Fraction of the resolved collision clearance the positional shake may use (keeps "
               + "shake from poking walls).")]
        private float shakeClampVsClearance01 = 0.5f;

        /// <summary>
        /// A crash adds min(MaxImpulseAmplitude, impact × this scale), so a 30 m/s impact gives
        /// 0.6. A new impulse keeps the larger of the old and new values instead of summing them.
        /// </summary>
        [Header("Shake — Impulse")]
        [SerializeField, Min(0f),
         Tooltip("Impulse amplitude per m/s of crash impact magnitude.")]
        private float crashImpulseScale = 0.02f;
        /// <summary>
        /// The impulse decays toward zero by ExpStep on every shake evaluation. A respawn clears it
        /// outright.
        /// </summary>
        [SerializeField, Range(0.5f, 20f),
         Tooltip("Impulse decay rate, 1/s.")]
        private float impulseDecayRate = 3f;
        [SerializeField, Min(0f),
         Tooltip("Maximum impulse amplitude (clamps violent crashes).")]
        private float maxImpulseAmplitude = 1f;

        /// <summary>
        /// When this is above zero and a pose was applied before, SetMode stores the last applied
        /// pose. Position and FOV are then lerped from it, and rotation slerped, over this many
        /// seconds. The layer state still resets on entry either way.
        /// </summary>
        [Header("Mode Blend")]
        [SerializeField, Min(0f),
         Tooltip("Crossfade duration between modes, seconds. 0 = instant cut + on-entry snap (1.7).")]
        private float blendDuration = 0f;
        /// <summary>
        /// The curve is sampled at elapsed time over duration, clamped to 0..1. A null curve falls
        /// back to linear, and the blend ends once t reaches 1.
        /// </summary>
        [SerializeField,
         Tooltip("Crossfade easing curve (x/y in 0..1).")]
        private AnimationCurve blendCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

        // Public read accessors.
        public float Smoothness => smoothness;
        /// <summary>
        /// These accessors return the serialized values unchanged. Inspector attributes such as
        /// Range and Min bound only what is entered in the editor.
        /// </summary>
        public bool OrbitEnabled => orbitEnabled;
        public float OrbitSensitivity => orbitSensitivity;
        public float PitchClampOrbit => pitchClampOrbit;
        public float MinDistance => minDistance;
        public float MaxDistance => maxDistance;
        public float DefaultDistance => defaultDistance;
        /// <summary>Zoom speed: metres of orbit distance per unit of accumulated Zoom input. 0 = disabled.</summary>
        public float ZoomSpeed => zoomSpeed;
        public float RecenterDelay => recenterDelay;
        public float RecenterRate => recenterRate;
        public bool CollisionEnabled => collisionEnabled;
        public float ProbeRadius => probeRadius;
        public float MinStandoff => minStandoff;
        public LayerMask CollisionMask => collisionMask;
        public bool PullInImmediate => pullInImmediate;
        public float ExtendRate => extendRate;
        public float HorizonLock01 => horizonLock01;
        public float BankRollFollow01 => bankRollFollow01;
        public float BankRollLagRate => bankRollLagRate;
        public float AccelSwayGain => accelSwayGain;
        public float AccelSwayClamp => accelSwayClamp;
        public float AccelSwayRate => accelSwayRate;
        public float AccelSmoothRate => accelSmoothRate;
        public float FovKickGain => fovKickGain;
        public float FovKickDecay => fovKickDecay;
        public float CockpitHeadSway01 => cockpitHeadSway01;
        public bool ShakeEnabled => shakeEnabled;
        public float IdleAmplitude => idleAmplitude;
        public float RpmAmplitude => rpmAmplitude;
        public float SpeedAmplitude => speedAmplitude;
        public float GroundWashAmplitude => groundWashAmplitude;
        public float GroundWashHeight => groundWashHeight;
        public float Frequency => frequency;
        public float PosAmpScale => posAmpScale;
        public float RotAmpScale => rotAmpScale;
        public float ShakeClampVsClearance01 => shakeClampVsClearance01;
        public float CrashImpulseScale => crashImpulseScale;
        public float ImpulseDecayRate => impulseDecayRate;
        public float MaxImpulseAmplitude => maxImpulseAmplitude;
        public float BlendDuration => blendDuration;
        public AnimationCurve BlendCurve => blendCurve;
    }
}
