using UnityEngine;

namespace QualeVo.RHCP
{
    /// <summary>
    /// Engine responsibility: the Off → Starting → Running → Shutdown state
    /// machine and the shaft RPM it publishes. Startup spools RPM up over
    /// <c>RHCP_FlightConfig.StartupDuration</c> through its <c>SpoolCurve</c>
    /// (0 → 1); shutdown decays it down over <c>ShutdownDuration</c> and
    /// <c>RotorSpinDownDuration</c>.
    ///
    /// Governor droop: while Running, the RPM fraction is <c>1 − droop</c>,
    /// where droop grows with collective up to its configured limit, approached
    /// at the <c>EffectiveGovernorResponse</c> rate. The RPM fraction, torque
    /// and droop are published on the helicopter
    /// (<see cref="RHCP_Helicopter.EngineRpm01Command"/>,
    /// <see cref="RHCP_Helicopter.TorquePercent"/>,
    /// <see cref="RHCP_Helicopter.GovernorDroop"/>) so the rotor module reads
    /// the published value.
    ///
    /// Runs at tick order 200, between input and the rotor.
    /// </summary>
    [AddComponentMenu("BoneCracker Games/RHCP/RHCP Engine")]
    public class RHCP_Engine : RHCP_Module
    {
        [SerializeField, Tooltip("Start the engine automatically when the helicopter spawns (skip the cold-start spool). Demo/arcade convenience; leave off for a cold cockpit start.")]
        private bool startOnAwake = true;

        [Header("Events (mirror the hub C# event for no-code wiring)")]
        [SerializeField, Tooltip("Invoked when the engine reaches the Running state (spool complete).")]
        private UnityEngine.Events.UnityEvent onEngineStarted = new UnityEngine.Events.UnityEvent();

        [SerializeField, Tooltip("Invoked when the engine enters Shutdown (stop commanded).")]
        private UnityEngine.Events.UnityEvent onEngineShutdown = new UnityEngine.Events.UnityEvent();

        private RHCP_EngineState state = RHCP_EngineState.Off;
        private float driveRpm01;     // 0..1 engine RPM fraction (the spool state)
        private float torque01;       // 0..1 torque output (drives the torque gauge)
        private float droop01;        // 0..1 governor droop amount
        private float startTimer;     // seconds elapsed in Starting
        private float shutdownTimer;  // seconds elapsed in Shutdown
        private float driveRpmAtShutdown; // spool captured when shutdown began
        private float cooldownRemaining;  // start/stop actuator cooldown (0 = ready)

        /// <inheritdoc />
        public override int TickOrder => RHCP_TickOrder.Engine;

        /// <summary>Current engine state (Off / Starting / Running / Shutdown).</summary>
        public RHCP_EngineState State => state;

        /// <summary>Remaining start/stop actuator cooldown in seconds (0 = a new start/stop is allowed).</summary>
        public float CooldownRemaining => cooldownRemaining;

        /// <summary>True when a new start/stop is allowed (not within the actuator cooldown).</summary>
        public bool CanToggle => cooldownRemaining <= 0f;

        /// <inheritdoc />
        public override void Initialize(RHCP_Helicopter helicopter)
        {
            base.Initialize(helicopter);

            // Both branches go through SetState so the hub's engine state and the Inspector events
            // match the initial state.
            if (startOnAwake)
            {
                // Skip the start-up spool: already running at full RPM so the
                // rotor is loaded and the heli is flyable immediately (no cold
                // start). This hits Running directly rather than spooling from 0.
                SetState(RHCP_EngineState.Running);
                driveRpm01 = 1f;
                // Torque and droop start at zero; the Running tick then eases droop toward the
                // collective-based target instead of jumping.
                torque01 = 0f;
                droop01 = 0f;
            }
            else
            {
                SetState(RHCP_EngineState.Off);
                driveRpm01 = 0f;
            }

            // Publishes once at initialize so the rotor and HUD read a valid RPM before the first
            // fixed tick.
            PublishTelemetry();
        }

        /// <summary>
        /// Begins (or resumes) the startup spool from Off or Shutdown.
        /// De-bounced by the start/stop actuator cooldown: ignored while a previous
        /// start/stop is still travelling, so the switch can't be re-fired before it
        /// happens (prevents spamming / fast reversal).
        /// </summary>
        public void StartEngine()
        {
            // A command arriving inside the cooldown window is dropped, not queued.
            if (Helicopter == null || cooldownRemaining > 0f) return;
            if (state == RHCP_EngineState.Off || state == RHCP_EngineState.Shutdown)
            {
                // The cooldown is armed only when the command is accepted; a start while already
                // Starting or Running leaves it untouched.
                BeginCooldown();
                // Spool from the CURRENT RPM, not from 0: invert the rise curve at
                // the current drive fraction to find how far through the spool we
                // already are. Starting a stopped engine (driveRpm ≈ 0) gives 0
                // (the normal cold start). Restarting while still spinning down
                // continues from the current RPM instead of dropping back to 0.
                startTimer = SpoolTimeForRpm(driveRpm01);
                SetState(RHCP_EngineState.Starting);
            }
        }

        /// <summary>
        /// Finds the spool time t01 where the rise curve reaches rpm01, then scales
        /// it by the startup duration. Returns 0 without a config, with a zero
        /// startup duration or at zero RPM, and the full duration at full RPM.
        /// </summary>
        private float SpoolTimeForRpm(float rpm01)
        {
            RHCP_FlightConfig config = Helicopter.FlightConfig;
            // A non-positive startup duration gives a start timer of 0; TickStarting then reaches
            // Running on its first step.
            if (config == null || config.StartupDuration <= 0f || rpm01 <= 0f)
                return 0f;
            if (rpm01 >= 1f)
                return config.StartupDuration;

            // Invert the curve by sampling it in fixed segments and interpolating
            // linearly inside the first segment that reaches rpm01.
            const int segments = 32;
            float prevT = 0f;
            float prevV = config.SpoolCurve.Evaluate(0f);
            for (int i = 1; i <= segments; i++)
            {
                float t = i / (float)segments;
                float v = config.SpoolCurve.Evaluate(t);
                if (v >= rpm01)
                {
                    // A flat segment (equal samples) would divide by zero, so it maps to the
                    // segment start instead.
                    float fraction = Mathf.Approximately(v, prevV) ? 0f : (rpm01 - prevV) / (v - prevV);
                    // Example: samples 0.4 at t=0.5 and 0.6 at t=0.53125 with rpm 0.5 give t01 ≈
                    // 0.5156, times the startup duration.
                    float t01 = Mathf.Lerp(prevT, t, Mathf.Clamp01(fraction));
                    return t01 * config.StartupDuration;
                }
                prevT = t;
                prevV = v;
            }
            // Reached when the curve never rises to rpm01; the spool then counts as complete.
            return config.StartupDuration;
        }

        /// <summary>
        /// Begins the shutdown spool from Starting (abort the start) or Running.
        /// De-bounced by the start/stop actuator cooldown, same as
        /// <see cref="StartEngine"/>.
        /// </summary>
        public void StopEngine()
        {
            if (Helicopter == null || cooldownRemaining > 0f) return;
            if (state == RHCP_EngineState.Starting || state == RHCP_EngineState.Running)
            {
                BeginCooldown();
                shutdownTimer = 0f;
                // The shutdown ramps both start from the RPM at the moment of the stop, so
                // aborting a half-finished start decays from that level.
                driveRpmAtShutdown = driveRpm01;
                SetState(RHCP_EngineState.Shutdown);
            }
        }

        /// <summary>
        /// Arms the actuator cooldown on an accepted start/stop. A START or STOP
        /// command is ignored while that window is running so the switch can't be
        /// re-fired before the previous one takes effect. Sampled only at
        /// start/stop — never per tick.
        /// </summary>
        private void BeginCooldown()
        {
            RHCP_FlightConfig config = Helicopter.FlightConfig;
            // With no config or a negative setting the cooldown is zero, so start and stop are
            // never blocked.
            cooldownRemaining = config != null ? Mathf.Max(0f, config.StartStopCooldown) : 0f;
        }

        /// <summary>Convenience toggle: start if off/shutting down, stop if starting/running.</summary>
        public void ToggleEngine()
        {
            // Goes through StartEngine and StopEngine, so the toggle obeys the same cooldown and
            // state checks.
            if (state == RHCP_EngineState.Off || state == RHCP_EngineState.Shutdown)
                StartEngine();
            else
                StopEngine();
        }

        /// <inheritdoc />
        public override void OnFixedTick(float fixedDt)
        {
            RHCP_FlightConfig config = Helicopter.FlightConfig;
            // Without a config the state machine freezes and no telemetry is published this step.
            if (config == null) return;

            // Advance the start/stop actuator cooldown (see BeginCooldown).
            if (cooldownRemaining > 0f) cooldownRemaining = Mathf.Max(0f, cooldownRemaining - fixedDt);

            switch (state)
            {
                case RHCP_EngineState.Off:
                    driveRpm01 = 0f;
                    torque01 = 0f;
                    droop01 = 0f;
                    break;

                case RHCP_EngineState.Starting:
                    TickStarting(config, fixedDt);
                    break;

                case RHCP_EngineState.Running:
                    TickRunning(config, fixedDt);
                    break;

                case RHCP_EngineState.Shutdown:
                    TickShutdown(config, fixedDt);
                    break;
            }

            // Published every fixed step so the rotor, ticking later at order 300, reads this
            // step's values.
            PublishTelemetry();
        }

        private void TickStarting(RHCP_FlightConfig config, float fixedDt)
        {
            startTimer += fixedDt;
            // A zero startup duration counts as an instant spool.
            float t01 = config.StartupDuration > 0f ? startTimer / config.StartupDuration : 1f;

            // SpoolCurve maps normalized spool time → RPM fraction.
            driveRpm01 = config.SpoolCurve.Evaluate(Mathf.Clamp01(t01));
            torque01 = driveRpm01;
            droop01 = 0f;

            if (t01 >= 1f)
            {
                // Forces exactly full RPM on completion, in case the curve's last key is not 1.
                driveRpm01 = 1f;
                SetState(RHCP_EngineState.Running);
            }
        }

        private void TickRunning(RHCP_FlightConfig config, float fixedDt)
        {
            // Governor: EngineRPM − droop, droop grows with collective load.
            float load01 = Mathf.Clamp01((Helicopter.Collective + 1f) * 0.5f); // 0 @ full down, 1 @ full up
            // Example: limit 0.1, scale 1 and load 0.5 give a target droop of 0.05, so RPM settles
            // near 0.95.
            float targetDroop = config.MaxRpmDroop01 * load01 * config.DroopScale;

            // GovernorResponse blend → how snappy the droop action is.
            droop01 = RHCP_Damp.ExpStep(droop01, targetDroop, config.EffectiveGovernorResponse, fixedDt);

            driveRpm01 = 1f - droop01; // engine RPM fraction (what the rotor follows)
            torque01 = load01;         // torque output follows the collective load
        }

        private void TickShutdown(RHCP_FlightConfig config, float fixedDt)
        {
            shutdownTimer += fixedDt;

            // Engine power falls quickly to zero...
            float engineT = config.ShutdownDuration > 0f ? Mathf.Clamp01(shutdownTimer / config.ShutdownDuration) : 1f;
            // Torque falls over ShutdownDuration while RPM falls over RotorSpinDownDuration; only
            // the rotor ramp ends the shutdown.
            torque01 = Mathf.Lerp(driveRpmAtShutdown, 0f, engineT);

            // ...while the rotor keeps spinning down over its own duration.
            float rotorT = config.RotorSpinDownDuration > 0f
                ? Mathf.Clamp01(shutdownTimer / config.RotorSpinDownDuration)
                : 1f;
            driveRpm01 = Mathf.Lerp(driveRpmAtShutdown, 0f, rotorT);
            droop01 = 0f;

            // If the spin-down duration is zero, the engine goes Off on the first shutdown step.
            if (rotorT >= 1f)
            {
                driveRpm01 = 0f;
                torque01 = 0f;
                SetState(RHCP_EngineState.Off);
            }
        }

        // ----------------------------------------------------------------
        // State + telemetry
        // ----------------------------------------------------------------

        private void SetState(RHCP_EngineState next)
        {
            // The hub's state is also compared, so Initialize still raises the event when the
            // local field already holds the requested state.
            if (state == next && Helicopter.EngineState == next) return;
            state = next;
            Helicopter.RaiseEngineStateChanged(next);

            // Inspector events that mirror the hub for no-code wiring.
            if (next == RHCP_EngineState.Running) onEngineStarted?.Invoke();
            else if (next == RHCP_EngineState.Shutdown) onEngineShutdown?.Invoke();
        }

        private void PublishTelemetry()
        {
            // Feed the shaft RPM as a COMMAND; the rotor reads it.
            Helicopter.EngineRpm01Command = driveRpm01;

            // Torque gauge reads the load fraction as a percentage.
            Helicopter.TorquePercent = torque01 * 100f;
            Helicopter.GovernorDroop = droop01;
        }
    }
}
