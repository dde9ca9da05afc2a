/*
 * Runs a fixed sequence of play-mode checks against the RHCP helicopter, camera, input, damage and
 * audio components, and writes the measured metrics to a timestamped JSON report. RunAll rebuilds
 * one shared bench rig and then awaits each suite coroutine in turn. The suites F-01, F-03 and
 * F-14 drive that shared rig, and the others spawn and destroy their own rigs far apart on the
 * map. Each suite fills an RHCP_TestSuiteResult with fixed invariant checks, or with metrics
 * compared to per-suite baseline JSON files. A full run rewrites those files before the report
 * when it met a metric with no stored baseline or was launched to rebaseline. The partial entry
 * points run subsets, never write baselines, and only the attitude-limit one builds the bench rig.
 */
using System.Collections;
using System.Collections.Generic;
using QualeVo.RHCP;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;

namespace QualeVo.RHCP.QA
{
    /// <summary>
    /// Autonomous verification driver. Attach to any scene and trigger
    /// <see cref="RunAll"/>. Builds bench rigs, scripts control sequences, measures each suite's
    /// metrics and writes a JSON report to persistentDataPath/RHCP_QA/reports.
    /// </summary>
    [AddComponentMenu("ValvoLor Games/RHCP/QA/RHCP Test Harness")]
    public class RHCP_TestHarness : MonoBehaviour
    {
        /// <summary>
        /// Spawn height of the main bench rig and of several per-suite rigs; F-11 also reuses it as
        /// the downward speed, in m/s, of its straight drop.
        /// </summary>
        private const float SpawnAltitude = 30f;
        /// <summary>
        /// Phase lengths in seconds, counted by adding Time.fixedDeltaTime once per physics step,
        /// so at a 0.02 s step SettleSeconds is 150 steps and MeasureSeconds is 400.
        /// </summary>
        private const float SettleSeconds = 3.0f;
        private const float EstablishSeconds = 5.0f;
        private const float MeasureSeconds = 8.0f;
        /// <summary>
        /// Targets for the F-03 held glides; the pitch target is passed negated because the hold
        /// controller takes a nose-up target, so -12 means 12° nose-down.
        /// </summary>
        private const float TargetPitchDownDeg = 12f;
        private const float TargetRollRightDeg = 15f;
        /// <summary>
        /// Name of the main rig object, the airframe label in every report and the last folder of
        /// BaselineDir, so changing it also changes where baselines are looked up and written.
        /// </summary>
        private const string Airframe = "RHCP_BenchRig";

        /// <summary>
        /// Main bench rig references, filled by BuildRig and nulled by TeardownRig; ResetRig, the
        /// hold controllers, SetEngineCommand and the suites F-01, F-03 and F-14 dereference them,
        /// so these need BuildRig to have run first.
        /// </summary>
        private RHCP_Helicopter heli;
        private Rigidbody rigid;
        private RHCP_ScriptedInput input;
        private Transform rig;
        /// <summary>
        /// Set only by Launch; when true, AddBaselined ignores stored baseline values and
        /// WriteBaselines rewrites every suite file that has baselined metrics with the values just
        /// measured.
        /// </summary>
        private bool rebaseline;
        /// <summary>
        /// Raised by AddBaselined when a metric had no stored baseline; RunAll clears it for each
        /// run and RunAllRoutine writes baselines when it is set.
        /// </summary>
        private bool baselinesDirty;

        /// <summary>
        /// False while a run is in flight and set true once its report is written, so an outside
        /// driver can poll for completion; LastReportPath then names the file.
        /// </summary>
        public bool IsComplete { get; private set; }
        public string LastReportPath { get; private set; }

        /// <summary>
        /// Static entry points usable without a component reference: the first runs against the
        /// stored baselines, the second remeasures and rewrites them.
        /// </summary>
        public static void RunAllStatic() => Launch(false);
        public static void RunAllRebaselineStatic() => Launch(true);

        /// <summary>Per-suite entry: input suites only.</summary>
        public static void RunInputOnlyStatic()
        {
            // Reuses any harness already in the scene or creates one on a new object; the
            // rebaseline flag keeps whatever value it had, and this subset never writes baselines.
            var h = FindAnyObjectByType<RHCP_TestHarness>();
            if (h == null) h = new GameObject("RHCP_QA_Harness").AddComponent<RHCP_TestHarness>();
            h.IsComplete = false;
            h.StartCoroutine(h.RunInputOnly());
        }

        /// <summary>
        /// Runs only the two input suites, which build their own rigs, so no bench rig is built and
        /// the report's mass field is left unset.
        /// </summary>
        private IEnumerator RunInputOnly()
        {
            // Outside Play Mode the coroutine ends at once, leaving IsComplete false and writing
            // no report.
            if (!Application.isPlaying) yield break;
            var report = new RHCP_TestReport
            {
                unity = Application.unityVersion,
                airframe = Airframe,
                fixedDeltaTime = Time.fixedDeltaTime,
                gravity = Physics.gravity.y,
                profile = 0f
            };
            yield return StartCoroutine(SuiteF09(report));
            yield return StartCoroutine(SuiteF20(report));
            WriteReport(report);
            IsComplete = true;
        }

        /// <summary>
        /// Same find-or-create pattern as RunInputOnlyStatic, running the F-10 camera architecture
        /// suite alone.
        /// </summary>
        public static void RunCamerasOnlyStatic()
        {
            var h = FindAnyObjectByType<RHCP_TestHarness>();
            if (h == null) h = new GameObject("RHCP_QA_Harness").AddComponent<RHCP_TestHarness>();
            h.IsComplete = false;
            h.StartCoroutine(h.RunCamerasOnly());
        }

        private IEnumerator RunCamerasOnly()
        {
            if (!Application.isPlaying) yield break;
            var report = new RHCP_TestReport
            {
                unity = Application.unityVersion,
                airframe = Airframe,
                fixedDeltaTime = Time.fixedDeltaTime,
                gravity = Physics.gravity.y,
                profile = 0f
            };
            yield return StartCoroutine(SuiteF10(report));
            WriteReport(report);
            IsComplete = true;
        }

        /// <summary>
        /// Runs the five camera-layer suites F-15 to F-19, each of which builds and tears down its
        /// own camera rig through BuildCameraRig.
        /// </summary>
        public static void RunCameraLayersOnlyStatic()
        {
            var h = FindAnyObjectByType<RHCP_TestHarness>();
            if (h == null) h = new GameObject("RHCP_QA_Harness").AddComponent<RHCP_TestHarness>();
            h.IsComplete = false;
            h.StartCoroutine(h.RunCameraLayersOnly());
        }

        private IEnumerator RunCameraLayersOnly()
        {
            if (!Application.isPlaying) yield break;
            var report = new RHCP_TestReport
            {
                unity = Application.unityVersion,
                airframe = Airframe,
                fixedDeltaTime = Time.fixedDeltaTime,
                gravity = Physics.gravity.y,
                profile = 0f
            };
            yield return StartCoroutine(SuiteF15(report));
            yield return StartCoroutine(SuiteF16(report));
            yield return StartCoroutine(SuiteF17(report));
            yield return StartCoroutine(SuiteF18(report));
            yield return StartCoroutine(SuiteF19(report));
            WriteReport(report);
            IsComplete = true;
        }

        /// <summary>
        /// Finds or creates a harness, stores the rebaseline choice on it and starts the full run;
        /// RunAll then refuses to start outside Play Mode.
        /// </summary>
        private static void Launch(bool rebaseline)
        {
            var harness = FindAnyObjectByType<RHCP_TestHarness>();
            if (harness == null)
            {
                var go = new GameObject("RHCP_QA_Harness");
                harness = go.AddComponent<RHCP_TestHarness>();
            }
            harness.rebaseline = rebaseline;
            harness.RunAll();
        }

        /// <summary>Starts the suite run (requires Play Mode).</summary>
        public void RunAll()
        {
            // Coroutines and physics steps advance only in Play Mode, so outside it the run is
            // refused with a warning and IsComplete is left unchanged.
            if (!Application.isPlaying)
            {
                Debug.LogWarning("[RHCP QA] RunAll requires Play Mode — enter Play first, then trigger the harness.");
                return;
            }
            IsComplete = false;
            // Cleared for each run so that a missing baseline seen in an earlier run does not
            // force a rewrite in this one.
            baselinesDirty = false;
            StartCoroutine(RunAllRoutine());
        }

        private IEnumerator RunAllRoutine()
        {
            // Destroys any bench rig left from a previous run; Object.Destroy takes effect only at
            // the end of the frame, which the wait below covers before the new rig of the same
            // name is built.
            TeardownRig();
            // give the destroyed rig one physics step to go away before the new rig is built
            yield return new WaitForFixedUpdate();
            // Creates the shared ground plane once per session, then a fresh main bench rig whose
            // rigidbody mass is copied into the report header.
            EnsureGround();
            BuildRig();

            var report = new RHCP_TestReport
            {
                unity = Application.unityVersion,
                airframe = Airframe,
                mass = rigid.mass,
                gravity = Physics.gravity.y,
                fixedDeltaTime = Time.fixedDeltaTime,
                profile = 0f
            };

            // Suites run strictly one after another because each is awaited through yield return
            // StartCoroutine, so F-01, F-03 and F-14 can each reset the shared bench rig without
            // another suite driving it at the same time.
            yield return StartCoroutine(SuiteF01(report));
            yield return StartCoroutine(SuiteF03(report));
            yield return StartCoroutine(SuiteF04(report));
            yield return StartCoroutine(SuiteF05(report));
            yield return StartCoroutine(SuiteF06(report));
            yield return StartCoroutine(SuiteF07(report));
            yield return StartCoroutine(SuiteF08(report));

            // Input / Camera / Damage & Boundary / Audio & VFX suites (runtime layers)
            yield return StartCoroutine(SuiteF09(report));
            yield return StartCoroutine(SuiteF20(report));
            yield return StartCoroutine(SuiteF10(report));
            yield return StartCoroutine(SuiteF11(report));
            yield return StartCoroutine(SuiteF12(report));
            yield return StartCoroutine(SuiteF13(report));

            // attitude-limit suite (temporarily switches the bench profile, restored at its end)
            yield return StartCoroutine(SuiteF14(report));

            // camera-layer suites
            yield return StartCoroutine(SuiteF15(report));
            yield return StartCoroutine(SuiteF16(report));
            yield return StartCoroutine(SuiteF17(report));
            yield return StartCoroutine(SuiteF18(report));
            yield return StartCoroutine(SuiteF19(report));

            // Baselines are rewritten when a rebaseline was requested or a metric met no stored
            // value, and this happens before the report is written.
            if (rebaseline || baselinesDirty) WriteBaselines(report);
            WriteReport(report);
            IsComplete = true;
        }

        // ---- F-01: Hover Stability ----
        private IEnumerator SuiteF01(RHCP_TestReport report)
        {
            // Puts the bench rig back at the spawn point, level and still, with neutral commands
            // and a full engine command, then waits one step so physics sees the reset before
            // control starts.
            ResetRig();
            yield return new WaitForFixedUpdate();
            input.CommandCyclic = Vector2.zero;
            input.CommandPedal = 0f;

            // Enter steady state.
            float settle = 0f;
            while (settle < SettleSeconds)
            {
                // The hover hint is re-read every step rather than cached, so the command follows
                // whatever trim value the helicopter reports while it settles.
                input.CommandCollective = heli.HoverCollectiveHint;
                settle += Time.fixedDeltaTime;
                yield return new WaitForFixedUpdate();
            }

            // Measurement starts from the settled position, so any motion during the settle does
            // not count as drift.
            float startAlt = rig.position.y;
            float minAlt = startAlt;
            float maxAlt = startAlt;
            Vector3 startHoriz = new Vector3(rig.position.x, 0f, rig.position.z);
            float maxHoriz = 0f;
            float attSqSum = 0f;
            int n = 0;
            float t = 0f;

            while (t < MeasureSeconds)
            {
                input.CommandCollective = heli.HoverCollectiveHint;
                float a = rig.position.y;
                minAlt = Mathf.Min(minAlt, a);
                maxAlt = Mathf.Max(maxAlt, a);
                // Horizontal drift is the largest straight-line distance in the x-z plane from the
                // settled start point at any sampled step, not the final offset.
                maxHoriz = Mathf.Max(maxHoriz, Vector3.Distance(new Vector3(rig.position.x, 0f, rig.position.z), startHoriz));
                // Accumulates squared pitch plus squared roll each step; with every sample at 1°
                // pitch and 1° roll, attRms comes out as sqrt(2) ≈ 1.41°.
                attSqSum += heli.PitchAngle * heli.PitchAngle + heli.RollAngle * heli.RollAngle;
                n++;
                t += Time.fixedDeltaTime;
                yield return new WaitForFixedUpdate();
            }

            // Altitude drift is the larger excursion on either side of the start height: start 30,
            // lowest 29.6 and highest 30.3 give max(0.3, 0.4) = 0.4 m.
            float altDrift = Mathf.Max(Mathf.Abs(maxAlt - startAlt), Mathf.Abs(minAlt - startAlt));
            // The n guard keeps a zero-length measure window from dividing by zero and reports 0
            // instead.
            float attRms = n > 0 ? Mathf.Sqrt(attSqSum / n) : 0f;

            var s = new RHCP_TestSuiteResult { id = "F-01" };
            var bl = LoadBaseline("F-01");
            // Altitude drift depends on the airframe and is compared with the stored baseline; the
            // other three are fixed bounds: horizontal drift expected 0 within 5 m, attitude RMS 0
            // within 2°, and the hover hint 0.25 within 0.1.
            AddBaselined(s, bl, "altDrift_m", altDrift, 1.0f);
            AddInvariant(s, "horizDrift_m", maxHoriz, 0f, 5f);
            AddInvariant(s, "attitudeRms_deg", attRms, 0f, 2f);
            AddInvariant(s, "hoverHint_collective", heli.HoverCollectiveHint, 0.25f, 0.1f);
            s.ComputeResult();
            report.suites.Add(s);
        }

        // ---- F-03: Forward Descent (collective-only control) ----
        // Holds a nose-down and then a right-bank attitude at trim collective and measures the
        // resulting ground speed, altitude loss and angular rates.
        private IEnumerator SuiteF03(RHCP_TestReport report)
        {
            // One suite result collects three phases, each starting with ResetRig, so no phase
            // carries motion from the one before it.
            var s = new RHCP_TestSuiteResult { id = "F-03" };
            var bl = LoadBaseline("F-03");

            // phase A: forward glide at trim + hold, collective-only
            ResetRig();
            yield return new WaitForFixedUpdate();
            // The trim collective is sampled once, right after the reset, and held for both
            // glides, so the collective does not chase altitude and the airframe can lose height.
            float trim = heli.HoverCollectiveHint;
            float est = 0f;
            while (est < EstablishSeconds)
            {
                input.CommandCollective = trim;
                // Only cyclic y is commanded in this phase; PitchHoldCommand recomputes it each
                // step from the current pitch angle and pitch rate.
                input.CommandCyclic = new Vector2(0f, PitchHoldCommand(-TargetPitchDownDeg));
                est += Time.fixedDeltaTime;
                yield return new WaitForFixedUpdate();
            }
            float startAlt = rig.position.y;
            float t = 0f;
            while (t < MeasureSeconds)
            {
                input.CommandCollective = trim;
                input.CommandCyclic = new Vector2(0f, PitchHoldCommand(-TargetPitchDownDeg));
                t += Time.fixedDeltaTime;
                yield return new WaitForFixedUpdate();
            }
            // Speed and altitude loss are read once, at the end of the 8 s window, and the
            // altitude loss counts only the measure window, not the establish phase.
            float fwdSpeed = heli.GroundSpeed;
            float fwdAltLost = startAlt - rig.position.y;
            AddBaselined(s, bl, "fwdGroundSpeed_mps", fwdSpeed, 8f);
            AddBaselined(s, bl, "fwdAltLost_m", fwdAltLost, 6f);
            // A yes/no check stored as 1 or 0 against an expected 1 with tolerance 0.5; here it
            // records whether more than 0.5 m was lost.
            AddInvariant(s, "fwdAltSheds", fwdAltLost > 0.5f ? 1f : 0f, 1f, 0.5f);
            // The held pitch must end within 5° of -12°, that is between -17° and -7°.
            AddInvariant(s, "heldPitch_deg", heli.PitchAngle, -TargetPitchDownDeg, 5f);

            // phase A2: engine-off check — with the engine command cut, full collective and a
            // pitch command must not move the airframe horizontally. The engine command is
            // restored for the later suites.
            ResetRig();
            // The engine command is cut after ResetRig, because ResetRig itself restores a full
            // command; the wait lets one physics step run with the command cut before sampling.
            SetEngineCommand(0f);
            yield return new WaitForFixedUpdate();
            float ghostT = 0f;
            float maxHorizSpeed = 0f;
            while (ghostT < 2f)
            {
                input.CommandCollective = 1f;
                input.CommandCyclic = new Vector2(0f, 0.5f); // genuine pitch command, not just spin-down
                Vector3 v = rigid.linearVelocity;
                // Only horizontal speed is tracked, so falling under gravity with the engine cut
                // does not count against the check.
                maxHorizSpeed = Mathf.Max(maxHorizSpeed, new Vector2(v.x, v.z).magnitude);
                ghostT += Time.fixedDeltaTime;
                yield return new WaitForFixedUpdate();
            }
            // Restores the full engine command right after the 2 s window, so phase B and F-14 on
            // this rig start with the engine commanded.
            SetEngineCommand(1f);
            AddInvariant(s, "engineOffHorizSpeed_mps", maxHorizSpeed, 0f, 0.5f);

            // phase B: lateral glide at 15° right roll and hold
            ResetRig();
            yield return new WaitForFixedUpdate();
            // Peak angular rates are gathered during the establish phase, where the roll-in
            // happens, not during the steady hold that follows.
            float maxRollRate = 0f;
            float maxPitchRate = 0f;
            est = 0f;
            while (est < EstablishSeconds)
            {
                input.CommandCollective = trim;
                input.CommandCyclic = new Vector2(RollHoldCommand(TargetRollRightDeg), 0f);
                // The body rate axes are z for roll and x for pitch, so these keep the absolute
                // peaks of each in rad/s; they are converted to °/s below.
                maxRollRate = Mathf.Max(maxRollRate, Mathf.Abs(heli.BodyAngularRates.z));
                maxPitchRate = Mathf.Max(maxPitchRate, Mathf.Abs(heli.BodyAngularRates.x));
                est += Time.fixedDeltaTime;
                yield return new WaitForFixedUpdate();
            }
            float latStartAlt = rig.position.y;
            t = 0f;
            while (t < MeasureSeconds)
            {
                input.CommandCollective = trim;
                input.CommandCyclic = new Vector2(RollHoldCommand(TargetRollRightDeg), 0f);
                t += Time.fixedDeltaTime;
                yield return new WaitForFixedUpdate();
            }
            float latSpeed = heli.GroundSpeed;
            float latAltLost = latStartAlt - rig.position.y;
            // rad/s -> °/s, runtime axes: x=pitch, y=yaw, z=roll
            float rollRatePeak = maxRollRate * Mathf.Rad2Deg;
            float pitchRatePeak = maxPitchRate * Mathf.Rad2Deg;
            AddBaselined(s, bl, "latGroundSpeed_mps", latSpeed, 8f);
            AddBaselined(s, bl, "latAltLost_m", latAltLost, 6f);
            AddBaselined(s, bl, "rollRatePeak_dps", rollRatePeak, 30f);
            AddBaselined(s, bl, "pitchRateDuringRoll_dps", pitchRatePeak, 10f);
            AddInvariant(s, "latAltSheds", latAltLost > 0.5f ? 1f : 0f, 1f, 0.5f);
            // The held roll must end within 6° of 15°, that is between 9° and 21°.
            AddInvariant(s, "heldRoll_deg", heli.RollAngle, TargetRollRightDeg, 6f);
            // Cross-coupling check: the peak roll rate must be more than three times the peak
            // pitch rate, so a 0.6 rad/s roll peak passes only while the pitch peak stays below
            // 0.2 rad/s.
            AddInvariant(s, "rollAxisDominates", maxRollRate > 3f * maxPitchRate ? 1f : 0f, 1f, 0.5f);

            s.ComputeResult();
            report.suites.Add(s);
        }

        // Held-attitude PD controller: a proportional term on the attitude error plus a small
        // damping term on the body angular rate, clamped to the cyclic range.
        private float PitchHoldCommand(float targetPitchUpDeg)
        {
            // The gains are 0.08 of command per degree of error and 0.02 per °/s of pitch rate.
            // Holding -12° while at -5° with no rotation gives 0.08 × 7 = 0.56 of cyclic y, and an
            // error beyond 12.5° saturates at ±1.
            float error = heli.PitchAngle - targetPitchUpDeg; // + => too nose-up => push less back
            float rate = -heli.BodyAngularRates.x * Mathf.Rad2Deg;
            return Mathf.Clamp(0.08f * error + 0.02f * rate, -1f, 1f);
        }

        private float RollHoldCommand(float targetRollRightDeg)
        {
            // The error is target minus roll, the opposite order from PitchHoldCommand, and the
            // rate term is subtracted. At 10° while holding 15° with no roll rate, the command is
            // 0.08 × 5 = 0.4 of cyclic x.
            float error = targetRollRightDeg - heli.RollAngle;
            float rate = -heli.BodyAngularRates.z * Mathf.Rad2Deg;
            return Mathf.Clamp(0.08f * error - 0.02f * rate, -1f, 1f);
        }

        // ---- F-04: Anti-Torque (dual tail rotor) ----
        // Four proofs: reaction yaw present, reaction toggles off, pedal authority present,
        // and a counter-pedal sized from the modelled reaction cancels most of it.
        private IEnumerator SuiteF04(RHCP_TestReport report)
        {
            // A separate rig far from the bench, with the engine started on awake and a tail rotor
            // child marked Tail by SpawnRig.
            RigRefs r = SpawnRig("RHCP_AntiTorqueRig", new Vector3(-1000, SpawnAltitude, 1000),
                withEngine: true, engineStartOnAwake: true, withTail: true);
            // suite 04 asserts pure yaw behaviour — zero ground effect and ETL
            SetConfigFlag(r.heli.FlightConfig, "groundEffectEnabled", false);
            SetConfigFlag(r.heli.FlightConfig, "etlEnabled", false);
            // freeze position; rotation stays free so the reaction torque shows as yaw response.
            // Each phase re-zeroes the orientation from a clean level attitude.
            r.rigid.constraints = RigidbodyConstraints.FreezePositionX
                                | RigidbodyConstraints.FreezePositionY
                                | RigidbodyConstraints.FreezePositionZ;
            r.input.CommandCyclic = Vector2.zero;
            yield return new WaitForFixedUpdate();

            var s = new RHCP_TestSuiteResult { id = "F-04" };
            var bl = LoadBaseline("F-04");
            // This is the config instance SpawnRig created for this rig alone, so the reflection
            // writes below affect no other rig.
            var cfg = r.heli.FlightConfig;

            // --- Reaction: pedal 0, collective up ---
            r.input.CommandPedal = 0f;
            r.input.CommandCollective = 0.8f;
            yield return ResetYawAndSettle(r, SettleSeconds);
            // Yaw rate is kept as a magnitude for the metrics, while its sign is stored separately
            // so the counter-pedal can later be pointed against the reaction.
            float reactionYawRate = Mathf.Abs(r.heli.BodyAngularRates.y) * Mathf.Rad2Deg;
            float reactionSign = Mathf.Sign(r.heli.BodyAngularRates.y);
            // The torque reading is sampled here, in the collective-up reaction phase, and divided
            // by 100 for the counter-pedal calculation further down.
            float torque01 = r.heli.TorquePercent * 0.01f;
            AddBaselined(s, bl, "reactionYawRate_dps", reactionYawRate, 6f);
            AddInvariant(s, "reactionPresent", reactionYawRate > 1f ? 1f : 0f, 1f, 0.5f);

            // --- Toggle off: reactionYawAccelAtHover = 0 must remove the reaction ---
            SetConfigFloat(cfg, "reactionYawAccelAtHover", 0f);
            yield return ResetYawAndSettle(r, SettleSeconds);
            float offRate = Mathf.Abs(r.heli.BodyAngularRates.y) * Mathf.Rad2Deg;
            AddInvariant(s, "reactionTogglesOff", offRate < 0.5f ? 1f : 0f, 1f, 0.5f);

            // --- Pedal authority: full pedal at zero collective ---
            SetConfigFloat(cfg, "reactionYawAccelAtHover", 20f);
            r.input.CommandCollective = 0f;
            r.input.CommandPedal = 1f;
            yield return ResetYawAndSettle(r, SettleSeconds);
            float pedalYawRate = Mathf.Abs(r.heli.BodyAngularRates.y) * Mathf.Rad2Deg;
            AddBaselined(s, bl, "pedalYawRate_dps", pedalYawRate, 8f);
            AddInvariant(s, "pedalAuthority", pedalYawRate > 1f ? 1f : 0f, 1f, 0.5f);

            // --- Counter-pedal: the pedal needed to cancel the reaction at the measured torque
            // must at least halve the yaw rate.
            float counterPedal = cfg.PedalYawAccel > 0f
                ? Mathf.Clamp01(cfg.ReactionYawAccelAtHover * torque01 / cfg.PedalYawAccel)
                : 0f;
            // Worked example of the counter-pedal above: a reaction of 20 at a torque reading of
            // 60% against a pedal acceleration of 40 gives Clamp01(20 × 0.6 / 40) = 0.3, sent with
            // the sign opposite to the measured reaction. A pedal acceleration of zero or less
            // gives no counter-pedal.
            r.input.CommandCollective = 0.8f;
            r.input.CommandPedal = -reactionSign * counterPedal;
            yield return ResetYawAndSettle(r, SettleSeconds);
            float netRate = Mathf.Abs(r.heli.BodyAngularRates.y) * Mathf.Rad2Deg;
            // Passes when the remaining yaw rate is below half of the reaction rate measured in
            // the first phase.
            AddInvariant(s, "pedalCounters", netRate < 0.5f * reactionYawRate ? 1f : 0f, 1f, 0.5f);

            s.ComputeResult();
            report.suites.Add(s);
            Object.Destroy(r.root.gameObject);
        }

        /// <summary>
        /// Zeroes orientation and spin, then waits the given seconds with whatever commands the
        /// caller set. Position stays put because the callers freeze it, and the rate the caller
        /// reads afterwards is the one at the end of the window.
        /// </summary>
        private IEnumerator ResetYawAndSettle(RigRefs r, float seconds)
        {
            r.root.rotation = Quaternion.identity;
            r.rigid.angularVelocity = Vector3.zero;
            float t = 0f;
            while (t < seconds) { t += Time.fixedDeltaTime; yield return new WaitForFixedUpdate(); }
        }

        // ---- F-05: Ground Effect ----
        private IEnumerator SuiteF05(RHCP_TestReport report)
        {
            // Spawned 1 m up with no engine. The body is kinematic and moved by setting its
            // position directly, so each sample sits at an exact height.
            RigRefs r = SpawnRig("RHCP_GroundEffectRig", new Vector3(300, 1, 0), withEngine: false, engineStartOnAwake: false);
            // suite 05 asserts pure ground-effect isolation — ETL off
            SetConfigFlag(r.heli.FlightConfig, "etlEnabled", false);
            r.rigid.isKinematic = true; // keep position fixed so ground clearance is controlled
            r.input.CommandCollective = 0f;
            r.input.CommandCyclic = Vector2.zero;

            var s = new RHCP_TestSuiteResult { id = "F-05" };
            var bl = LoadBaseline("F-05");

            // The 2 m-tall collider centred on y=1 puts the rig's underside flush with the ground
            // plane at y=0.
            r.root.position = new Vector3(300, 1, 0);
            // Three physics steps pass at the new height before the ground-effect factor and flag
            // are read.
            yield return WaitTicks(3);
            // The low-altitude factor itself is baselined, while the checks only ask that it
            // exceed 1.01 and that the rig report being in ground effect.
            AddBaselined(s, bl, "igeFactorLow", r.heli.GroundEffectFactor, 0.05f);
            AddInvariant(s, "igeBoostsLow", r.heli.GroundEffectFactor > 1.01f ? 1f : 0f, 1f, 0.5f);
            AddInvariant(s, "inGroundEffectLow", r.heli.IsInGroundEffect ? 1f : 0f, 1f, 0.5f);

            // At 100 m the factor must be within 0.01 of 1 and the in-ground-effect flag must be
            // clear.
            r.root.position = new Vector3(300, 100, 0);
            yield return WaitTicks(3);
            AddInvariant(s, "igeUnityHigh", Mathf.Abs(r.heli.GroundEffectFactor - 1f) < 0.01f ? 1f : 0f, 1f, 0.5f);
            AddInvariant(s, "outGroundEffectHigh", r.heli.IsInGroundEffect ? 0f : 1f, 1f, 0.5f);

            // toggle off => factor collapses to 1 even at low altitude
            SetConfigFlag(r.heli.FlightConfig, "groundEffectEnabled", false);
            r.root.position = new Vector3(300, 1, 0);
            yield return WaitTicks(3);
            AddInvariant(s, "igeToggleOff", Mathf.Abs(r.heli.GroundEffectFactor - 1f) < 0.01f ? 1f : 0f, 1f, 0.5f);

            s.ComputeResult();
            report.suites.Add(s);
            Object.Destroy(r.root.gameObject);
        }

        // ---- F-06: Effective Translational Lift ----
        private IEnumerator SuiteF06(RHCP_TestReport report)
        {
            // 200 m up, with ground effect off, so only the speed set by SampleEtl changes the
            // factor.
            RigRefs r = SpawnRig("RHCP_EtlRig", new Vector3(-300, 200, 0), withEngine: false, engineStartOnAwake: false);
            // suite 06 asserts pure ETL isolation — ground effect off
            SetConfigFlag(r.heli.FlightConfig, "groundEffectEnabled", false);
            r.input.CommandCollective = 0f;
            r.input.CommandCyclic = Vector2.zero;

            var s = new RHCP_TestSuiteResult { id = "F-06" };
            var bl = LoadBaseline("F-06");

            float etl0 = 0f, etl8 = 0f, etl15 = 0f, etl30 = 0f;
            // Each sample resets position, attitude and spin and sets a forward speed; the lambdas
            // write into these locals because a coroutine cannot return a value.
            yield return SampleEtl(r, 0f, v => etl0 = v);
            yield return SampleEtl(r, 8f, v => etl8 = v);
            yield return SampleEtl(r, 15f, v => etl15 = v);
            yield return SampleEtl(r, 30f, v => etl30 = v);

            // At rest the factor must be within 0.02 of 1, at 15 m/s above 1.05, and it must never
            // fall as speed rises, with 0.001 slack: 1.00, 1.02, 1.08, 1.10 at 0, 8, 15 and 30 m/s
            // passes.
            AddInvariant(s, "etlUnityAt0", Mathf.Abs(etl0 - 1f) < 0.02f ? 1f : 0f, 1f, 0.5f);
            AddBaselined(s, bl, "etlFactorAt15", etl15, 0.04f);
            AddInvariant(s, "etlOnset", etl15 > 1.05f ? 1f : 0f, 1f, 0.5f);
            AddInvariant(s, "etlMonotonic", (etl30 >= etl15 - 0.001f && etl15 >= etl8 - 0.001f && etl8 >= etl0 - 0.001f) ? 1f : 0f, 1f, 0.5f);

            // With ETL disabled, the 30 m/s sample must come back within 0.01 of 1.
            SetConfigFlag(r.heli.FlightConfig, "etlEnabled", false);
            float etlOff = 0f;
            yield return SampleEtl(r, 30f, v => etlOff = v);
            AddInvariant(s, "etlToggleOff", Mathf.Abs(etlOff - 1f) < 0.01f ? 1f : 0f, 1f, 0.5f);

            s.ComputeResult();
            report.suites.Add(s);
            Object.Destroy(r.root.gameObject);
        }

        /// <summary>
        /// Velocity is set along world +Z, which is the body's forward because the rotation was
        /// just reset to identity; ETLFactor is read after two physics steps.
        /// </summary>
        private IEnumerator SampleEtl(RigRefs r, float speed, System.Action<float> store)
        {
            r.root.position = new Vector3(-300, 200, 0);
            r.root.rotation = Quaternion.identity;
            r.rigid.linearVelocity = new Vector3(0f, 0f, speed);
            r.rigid.angularVelocity = Vector3.zero;
            yield return WaitTicks(2);
            store(r.heli.ETLFactor);
        }

        /// <summary>
        /// Waits n physics steps; with n of zero or less it completes without waiting.
        /// </summary>
        private IEnumerator WaitTicks(int n)
        {
            for (int i = 0; i < n; i++) yield return new WaitForFixedUpdate();
        }

        // ---- F-08: Arcade vs Realistic ----
        private IEnumerator SuiteF08(RHCP_TestReport report)
        {
            // Uses three rigs in turn, each spawned and destroyed within the suite, all with
            // ground effect and ETL off.
            var s = new RHCP_TestSuiteResult { id = "F-08" };
            var bl = LoadBaseline("F-08");

            // Arcade (blend 0): held cyclic gives a limited, stable pitch
            RigRefs a = SpawnRig("RHCP_ArcadeRig", new Vector3(400, SpawnAltitude, -400), withEngine: false, engineStartOnAwake: false);
            // suite 08 asserts pure profile behaviour — zeroed like suites 04/05/06
            SetConfigFlag(a.heli.FlightConfig, "groundEffectEnabled", false);
            // profileBlend is set to 0 just below for the arcade end of the profile, while
            // SpawnRig starts every bench rig at 1.
            SetConfigFlag(a.heli.FlightConfig, "etlEnabled", false);
            SetConfigFloat(a.heli.FlightConfig, "profileBlend", 0f);
            yield return WaitTicks(1);
            float t = 0f;
            // Six seconds of cyclic y 0.5 at the hover hint. The pitch read afterwards must lie
            // between -25° and -5° with a pitch rate under 8°/s, which is a held nose-down
            // attitude rather than a continuing rotation.
            while (t < 6f)
            {
                a.input.CommandCollective = a.heli.HoverCollectiveHint;
                a.input.CommandCyclic = new Vector2(0f, 0.5f);
                t += Time.fixedDeltaTime;
                yield return new WaitForFixedUpdate();
            }
            float arcadePitch = a.heli.PitchAngle;
            float arcadePitchRate = Mathf.Abs(a.heli.BodyAngularRates.x) * Mathf.Rad2Deg;
            AddBaselined(s, bl, "arcadeHeldPitch_deg", arcadePitch, 5f);
            AddInvariant(s, "arcadeAutoLevels", (arcadePitch < -5f && arcadePitch > -25f) ? 1f : 0f, 1f, 0.5f);
            AddInvariant(s, "arcadeStable", arcadePitchRate < 8f ? 1f : 0f, 1f, 0.5f);

            // release -> the arcade profile levels the airframe again
            t = 0f;
            // Four seconds hands-off at the hover hint; the airframe must end within 4° of level.
            while (t < 4f) { a.input.CommandCollective = a.heli.HoverCollectiveHint; a.input.CommandCyclic = Vector2.zero; t += Time.fixedDeltaTime; yield return new WaitForFixedUpdate(); }
            float arcadeReturned = a.heli.PitchAngle;
            AddInvariant(s, "arcadeReturnsLevel", Mathf.Abs(arcadeReturned) < 4f ? 1f : 0f, 1f, 0.5f);
            Object.Destroy(a.root.gameObject);

            // Realistic (default): the same command does NOT auto-level
            RigRefs rr = SpawnRig("RHCP_RealisticRig", new Vector3(400, SpawnAltitude, -200), withEngine: false, engineStartOnAwake: false);
            // The realistic rig keeps SpawnRig's profileBlend of 1. The same command must give
            // either a pitch rate above 15°/s or a pitch beyond 30°, showing the attitude is not
            // held.
            SetConfigFlag(rr.heli.FlightConfig, "groundEffectEnabled", false);
            SetConfigFlag(rr.heli.FlightConfig, "etlEnabled", false);
            yield return WaitTicks(1);
            t = 0f;
            while (t < 6f)
            {
                rr.input.CommandCollective = rr.heli.HoverCollectiveHint;
                rr.input.CommandCyclic = new Vector2(0f, 0.5f);
                t += Time.fixedDeltaTime;
                yield return new WaitForFixedUpdate();
            }
            float realPitchRate = Mathf.Abs(rr.heli.BodyAngularRates.x) * Mathf.Rad2Deg;
            float realPitchMag = Mathf.Abs(rr.heli.PitchAngle);
            AddInvariant(s, "realisticRaw", (realPitchRate > 15f || realPitchMag > 30f) ? 1f : 0f, 1f, 0.5f);
            Object.Destroy(rr.root.gameObject);

            // Arcade torque assist: with the engine running and the collective up, arcade mode
            // compensates the reaction yaw and raises the comp flag.
            RigRefs ac = SpawnRig("RHCP_ArcadeTorqueRig", new Vector3(400, SpawnAltitude, 0),
                withEngine: true, engineStartOnAwake: true, withTail: false);
            // Engine on, no tail rotor, arcade profile and position frozen, so the reaction shows
            // only as yaw. After settling, the yaw rate must stay under 2°/s and the
            // TorqueCompensation bit must be set in AssistActivity.
            SetConfigFlag(ac.heli.FlightConfig, "groundEffectEnabled", false);
            SetConfigFlag(ac.heli.FlightConfig, "etlEnabled", false);
            SetConfigFloat(ac.heli.FlightConfig, "profileBlend", 0f); // arcade: assist active
            ac.rigid.constraints = RigidbodyConstraints.FreezePositionX
                                 | RigidbodyConstraints.FreezePositionY
                                 | RigidbodyConstraints.FreezePositionZ;
            ac.input.CommandCyclic = Vector2.zero;
            ac.input.CommandPedal = 0f;
            ac.input.CommandCollective = 0.8f;
            yield return ResetYawAndSettle(ac, SettleSeconds);
            float arcadeYawRate = Mathf.Abs(ac.heli.BodyAngularRates.y) * Mathf.Rad2Deg;
            bool compFlag = (ac.heli.AssistActivity & RHCP_AssistActivity.TorqueCompensation) != 0;
            AddInvariant(s, "arcadeTorqueComp", arcadeYawRate < 2f ? 1f : 0f, 1f, 0.5f);
            AddInvariant(s, "compFlagSet", compFlag ? 1f : 0f, 1f, 0.5f);
            Object.Destroy(ac.root.gameObject);

            s.ComputeResult();
            report.suites.Add(s);
        }

        // ---- F-07: Engine State Machine ----
        private IEnumerator SuiteF07(RHCP_TestReport report)
        {
            // The engine is present but not started on awake, so the start is triggered explicitly
            // below and the Off state can be checked first.
            RigRefs r = SpawnRig("RHCP_EngineRig", new Vector3(1000, SpawnAltitude, 1000), withEngine: true, engineStartOnAwake: false);
            // the airframe is inert: kinematic body, no input — only the engine drives the
            // state machine under test
            r.rigid.isKinematic = true;
            r.input.CommandCollective = 0f;
            r.input.CommandCyclic = Vector2.zero;
            RHCP_FlightConfig config = r.heli.FlightConfig;
            yield return new WaitForFixedUpdate();

            var s = new RHCP_TestSuiteResult { id = "F-07" };
            var bl = LoadBaseline("F-07");

            // Off by default (startOnAwake = false)
            AddInvariant(s, "startsOff", r.heli.EngineState == RHCP_EngineState.Off ? 1f : 0f, 1f, 0.5f);

            // Start sequence: RPM must rise gradually until the engine reports Running.
            r.engine.StartEngine();
            // The loop ends when the engine reports Running or after StartupDuration plus 4 s.
            // rpmAt1s is captured on the first step at or past 1 s, and spoolTime on the first
            // step with normalized RPM of 0.99 or more.
            float t = 0f;
            float rpmAt1s = -1f;
            float spoolTime = -1f;
            float spoolBudget = config.StartupDuration + 4f;
            while (t < spoolBudget && r.heli.EngineState != RHCP_EngineState.Running)
            {
                t += Time.fixedDeltaTime;
                if (rpmAt1s < 0f && t >= 1f) rpmAt1s = r.heli.RotorRPMNormalized;
                if (spoolTime < 0f && r.heli.RotorRPMNormalized >= 0.99f) spoolTime = t;
                yield return new WaitForFixedUpdate();
            }
            // If Running came before 1 s, rpmAt1s stays -1, so the baselined metric records 0 and
            // noInstantOn fails. If RPM never reached 0.99, spoolTime is reported as the whole
            // budget.
            AddBaselined(s, bl, "rpmAt1s", Mathf.Max(rpmAt1s, 0f), 0.2f);
            AddInvariant(s, "noInstantOn", (rpmAt1s >= 0f && rpmAt1s < 0.6f) ? 1f : 0f, 1f, 0.5f);
            AddBaselined(s, bl, "spoolTime_s", spoolTime > 0f ? spoolTime : spoolBudget, 1.5f);
            AddInvariant(s, "reachedRunning", r.heli.EngineState == RHCP_EngineState.Running ? 1f : 0f, 1f, 0.5f);

            // Under load droop: hold full collective, expect measurable droop
            r.input.CommandCollective = 1f;
            // Full collective for 2 s on a kinematic body, so the load shows only in the governor
            // droop, which must exceed 0.001.
            float dl = 0f;
            while (dl < 2f) { dl += Time.fixedDeltaTime; yield return new WaitForFixedUpdate(); }
            float droop = r.heli.GovernorDroop;
            AddBaselined(s, bl, "governorDroop01", droop, 0.05f);
            AddInvariant(s, "droopUnderLoad", droop > 0.001f ? 1f : 0f, 1f, 0.5f);

            // Shutdown wind-down: drop collective, stop engine, expect decay
            r.input.CommandCollective = 0f;
            // RPM is sampled just before the stop so the decay check is relative: it must fall by
            // more than 0.05 within 3 s, so 1.00 to 0.90 passes and 1.00 to 0.97 fails.
            float rpmAtCut = r.heli.RotorRPMNormalized;
            r.engine.StopEngine();
            float sd = 0f;
            while (sd < 3f) { sd += Time.fixedDeltaTime; yield return new WaitForFixedUpdate(); }
            float rpmAfter = r.heli.RotorRPMNormalized;
            AddInvariant(s, "shutdownDecays", rpmAfter < rpmAtCut - 0.05f ? 1f : 0f, 1f, 0.5f);
            AddBaselined(s, bl, "rpmAfter3sShutdown", rpmAfter, 0.1f);

            s.ComputeResult();
            report.suites.Add(s);
            Object.Destroy(r.root.gameObject);
        }

        // ---- F-09: Input Reimplementation ----
        // Drives the real RHCP_InputManager/RHCP_Helicopter through dedicated InputSystem test
        // devices.
        private static void SetKeyboard(Keyboard kb, params Key[] keys)
        {
            // Queues a full keyboard state with only the listed keys down; calling it with no keys
            // releases them all.
            InputSystem.QueueStateEvent(kb, new KeyboardState(keys));
        }

        private static void SetGamepadRightStick(Gamepad pad, Vector2 rightStick)
        {
            // Queues a whole gamepad state in which only the right stick is set, so every other
            // control on the pad reads as released.
            InputSystem.QueueStateEvent(pad, new GamepadState { rightStick = rightStick });
        }

        // A standalone input rig with a rig-private action asset whose maps match the
        // manager's own identifiers.
        private IEnumerator SuiteF09(RHCP_TestReport report)
        {
            // Built inactive so reflection can set private fields before Awake and OnEnable run on
            // the added components.
            var root = new GameObject("RHCP_InputRig");
            root.SetActive(false); // stay inert until all references are wired
            root.transform.position = new Vector3(-500, SpawnAltitude, -500);
            root.AddComponent<BoxCollider>().size = new Vector3(2f, 2f, 6f);
            var heli = root.AddComponent<RHCP_Helicopter>();
            var engine = root.AddComponent<RHCP_Engine>();
            // startOnAwake is forced off, so the engine is not started on awake and only the E
            // toggle below starts it.
            typeof(RHCP_Engine).GetField("startOnAwake", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(engine, false);
            var mgr = root.AddComponent<RHCP_InputManager>();

            var config = ScriptableObject.CreateInstance<RHCP_FlightConfig>();
            typeof(RHCP_Helicopter)
                .GetField("flightConfig", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(heli, config);

            // The manager gets a private action asset from BuildTestActionAsset in place of its
            // own reference.
            var actions = BuildTestActionAsset();
            typeof(RHCP_InputManager)
                .GetField("actionsAsset", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(mgr, actions);

            var rotorGo = new GameObject("MainRotor");
            rotorGo.transform.SetParent(root.transform, false);
            rotorGo.transform.localPosition = new Vector3(0f, 1.5f, 0f);
            rotorGo.AddComponent<RHCP_Rotor>();

            root.SetActive(true);
            heli.Rigidbody.isKinematic = true; // keep position fixed
            yield return WaitTicks(2); // settle: Start/Enable/FixedUpdate ordering is not deterministic on the first tick

            var s = new RHCP_TestSuiteResult { id = "F-09" };
            // dedicated test devices; every other keyboard is disabled for the duration so only
            // the queued test state reaches the actions
            var kb = InputSystem.AddDevice<Keyboard>();
            var pad = InputSystem.AddDevice<Gamepad>();
            var disabledKeyboards = new List<InputDevice>();
            // Every enabled keyboard other than the test one is disabled and remembered so it can
            // be re-enabled at the end; a keyboard that was already disabled is not added and
            // stays disabled.
            foreach (var dev in InputSystem.devices)
            {
                var k = dev as Keyboard;
                if (k != null && k != kb && k.enabled)
                {
                    disabledKeyboards.Add(k);
                    InputSystem.DisableDevice(k);
                }
            }
            yield return WaitTicks(2);

            // W drives the collective composite positive, and four steps later the helicopter's
            // collective must exceed 0.5; S below must take it under -0.5.
            SetKeyboard(kb, Key.W);
            yield return WaitTicks(4);
            AddInvariant(s, "collectiveUpOnW", heli.Collective > 0.5f ? 1f : 0f, 1f, 0.5f);

            SetKeyboard(kb, Key.S);
            yield return WaitTicks(4);
            AddInvariant(s, "collectiveDownOnS", heli.Collective < -0.5f ? 1f : 0f, 1f, 0.5f);

            // Releasing all keys between probes keeps each probe from inheriting the previous key.
            SetKeyboard(kb);
            yield return WaitTicks(3);

            SetGamepadRightStick(pad, new Vector2(1f, 0f)); // stick right => +cyclic.x rolls right
            yield return WaitTicks(4);
            // Cyclic x must exceed 0.4 from the full-right stick after four steps.
            AddInvariant(s, "cyclicFromGamepad", heli.Cyclic.x > 0.4f ? 1f : 0f, 1f, 0.5f);

            SetGamepadRightStick(pad, Vector2.zero);
            yield return WaitTicks(3);

            // The state is read before E is pressed and again eight steps later; it must have
            // changed and must then be either Starting or Off.
            RHCP_EngineState before = heli.EngineState;
            SetKeyboard(kb, Key.E);
            yield return WaitTicks(8); // edge detection -> ToggleEngine -> engine FixedUpdate/state transition
            RHCP_EngineState after = heli.EngineState;
            AddInvariant(s, "engineToggleEdge", after != before ? 1f : 0f, 1f, 0.5f);
            AddInvariant(s, "engineToggleOnce", (after == RHCP_EngineState.Starting || after == RHCP_EngineState.Off) ? 1f : 0f, 1f, 0.5f);
            SetKeyboard(kb);
            yield return WaitTicks(3);

            // Restore a known command state before the lock/unlock probe
            SetKeyboard(kb, Key.W);
            yield return WaitTicks(4);

            // Lock: acquire -> manager neutralizes the helicopter
            RHCP_InputLockToken token = mgr.AcquireLock(heli, RHCP_InputChannel.Flight);
            // The token keeps the lock until it is disposed. While it is held, collective must
            // read within 0.01 of zero and IsInputLocked must be true, even though W is still
            // down.
            yield return WaitTicks(4);
            AddInvariant(s, "lockNeutralizes", Mathf.Abs(heli.Collective) < 0.01f ? 1f : 0f, 1f, 0.5f);
            AddInvariant(s, "lockFlagSet", heli.IsInputLocked ? 1f : 0f, 1f, 0.5f);

            // Unlock: dispose -> live reads resume on the next FixedUpdate
            token.Dispose();
            // W is still held, so once the lock is released the collective must be back above 0.5
            // and the lock flag clear.
            yield return WaitTicks(4);
            AddInvariant(s, "unlockRestores", heli.Collective > 0.5f ? 1f : 0f, 1f, 0.5f);
            AddInvariant(s, "unlockClearsFlag", heli.IsInputLocked ? 0f : 1f, 1f, 0.5f);

            // Cleanup releases the keys, re-enables the keyboards disabled above and removes both
            // test devices before the rig is destroyed.
            SetKeyboard(kb);
            foreach (var device in disabledKeyboards) InputSystem.EnableDevice(device);
            InputSystem.RemoveDevice(kb);
            InputSystem.RemoveDevice(pad);

            s.ComputeResult();
            report.suites.Add(s);
            Object.Destroy(root);
        }

        // A rig-private action asset (flight, camera and demo maps) — never touches the shared
        // Resources/RHCP_InputActions asset.
        private static InputActionAsset BuildTestActionAsset()
        {
            // F-09 depends on the W/S collective composite, the right-stick cyclic binding and the
            // E engine toggle defined here; F-20 depends on the gamepad look composite and the
            // d-pad zoom axis.
            var asset = ScriptableObject.CreateInstance<InputActionAsset>();
            asset.name = "RHCP_TestInputActions";

            var flight = asset.AddActionMap("Flight");
            var collective = flight.AddAction("Collective", InputActionType.Value, expectedControlType: "Axis");
            collective.AddCompositeBinding("1DAxis")
                .With("Positive", "<Keyboard>/w")
                .With("Negative", "<Keyboard>/s");
            collective.AddBinding("<Gamepad>/leftStick/y");

            var pedals = flight.AddAction("Pedals", InputActionType.Value, expectedControlType: "Axis");
            pedals.AddCompositeBinding("1DAxis")
                .With("Positive", "<Keyboard>/d")
                .With("Negative", "<Keyboard>/a");
            pedals.AddBinding("<Gamepad>/leftStick/x");

            var cyclic = flight.AddAction("Cyclic", InputActionType.Value, expectedControlType: "Vector2");
            cyclic.AddCompositeBinding("2DVector")
                .With("Up", "<Keyboard>/upArrow")
                .With("Down", "<Keyboard>/downArrow")
                .With("Left", "<Keyboard>/leftArrow")
                .With("Right", "<Keyboard>/rightArrow");
            cyclic.AddBinding("<Gamepad>/rightStick");

            var cyclicDelta = flight.AddAction("CyclicDelta", InputActionType.Value, expectedControlType: "Vector2");
            // Mouse delta is scaled by 0.05 on both axes, so a 20-pixel move gives a cyclic delta
            // of 1.
            cyclicDelta.AddBinding("<Mouse>/delta", processors: "ScaleVector2(x=0.05,y=0.05)");

            var engineToggle = flight.AddAction("EngineToggle", InputActionType.Button, "<Keyboard>/e");
            engineToggle.AddBinding("<Gamepad>/buttonWest");

            var camera = asset.AddActionMap("Camera");
            var look = camera.AddAction("Look", InputActionType.Value, expectedControlType: "Vector2");
            // Look reads mouse delta only while the right button is held, and the right stick only
            // while the left shoulder is held; F-20 relies on the second pair.
            look.AddCompositeBinding("OneModifier")
                .With("Modifier", "<Mouse>/rightButton")
                .With("Binding", "<Mouse>/delta");
            // gamepad freelook: left shoulder + right stick orbits
            look.AddCompositeBinding("OneModifier")
                .With("Modifier", "<Gamepad>/leftShoulder")
                .With("Binding", "<Gamepad>/rightStick");
            camera.AddAction("FreeLook", InputActionType.Button, "<Mouse>/rightButton")
                .AddBinding("<Gamepad>/leftShoulder");
            camera.AddAction("CameraSwitch", InputActionType.Button, "<Keyboard>/c")
                .AddBinding("<Gamepad>/buttonNorth");
            var zoom = camera.AddAction("Zoom", InputActionType.Value, expectedControlType: "Axis");
            // Scroll is scaled by 0.02, so a scroll value of 120 reads as a zoom of 2.4, while
            // ZoomAxis takes the d-pad y axis unscaled.
            zoom.AddBinding("<Mouse>/scroll/y", processors: "Scale(factor=0.02)");
            var zoomAxis = camera.AddAction("ZoomAxis", InputActionType.Value, expectedControlType: "Axis");
            zoomAxis.AddBinding("<Gamepad>/dpad/y");

            // Demo map with RestartDemo/ToggleHUD so the asset matches the real asset's action
            // surface.
            var demo = asset.AddActionMap("Demo");
            demo.AddAction("RestartDemo", InputActionType.Button, "<Keyboard>/r");
            demo.AddAction("ToggleHUD", InputActionType.Button, "<Keyboard>/h");
            return asset;
        }

        // ---- F-20: Input baselines for cameras ----
        // Freelook freeze and gamepad right-stick orbit, plus d-pad zoom.
        private IEnumerator SuiteF20(RHCP_TestReport report)
        {
            // Built like the F-09 rig, except that the engine's startOnAwake is not changed and no
            // keyboards are disabled, since only a gamepad device is driven here.
            var root = new GameObject("RHCP_CamInputRig");
            root.SetActive(false);
            root.transform.position = new Vector3(-700, SpawnAltitude, -700);
            root.AddComponent<BoxCollider>().size = new Vector3(2f, 2f, 6f);
            var heli = root.AddComponent<RHCP_Helicopter>();
            root.AddComponent<RHCP_Engine>();
            var mgr = root.AddComponent<RHCP_InputManager>();
            var config = ScriptableObject.CreateInstance<RHCP_FlightConfig>();
            typeof(RHCP_Helicopter)
                .GetField("flightConfig", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(heli, config);
            typeof(RHCP_InputManager)
                .GetField("actionsAsset", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(mgr, BuildTestActionAsset());
            // a main rotor child so the helicopter finds its required rotor
            var rotorGo = new GameObject("MainRotor");
            rotorGo.transform.SetParent(root.transform, false);
            rotorGo.transform.localPosition = new Vector3(0f, 1.5f, 0f);
            rotorGo.AddComponent<RHCP_Rotor>();
            root.SetActive(true);
            heli.Rigidbody.isKinematic = true;
            // only a gamepad test device is used in this suite
            yield return WaitTicks(2);

            var s = new RHCP_TestSuiteResult { id = "F-20" };
            // A fresh gamepad device; each state queued below replaces the whole pad state.
            var pad = InputSystem.AddDevice<Gamepad>();
            yield return WaitTicks(2);

            // Cyclic responds to the gamepad right stick (baseline)...
            InputSystem.QueueStateEvent(pad, new GamepadState { rightStick = new Vector2(0.8f, 0f) });
            // Right stick at 0.8 to the right; five steps later cyclic x must exceed 0.4.
            yield return WaitTicks(5);
            AddInvariant(s, "cyclicGamepadBaseline", heli.Cyclic.x > 0.4f ? 1f : 0f, 1f, 0.5f);

            // ...but freezes while left-shoulder freelook is held
            InputSystem.QueueStateEvent(pad, new GamepadState { rightStick = new Vector2(-0.8f, 0f) }.WithButton(GamepadButton.LeftShoulder));
            // Stick reversed to -0.8 with the left shoulder down: cyclic x must still read above
            // 0.4, keeping its earlier value, while the look x value turns negative through the
            // modifier binding.
            yield return WaitTicks(6);
            AddInvariant(s, "cyclicFreezeOnFreelook", heli.Cyclic.x > 0.4f ? 1f : 0f, 1f, 0.5f);
            // the stick deflection goes to the look value instead
            AddInvariant(s, "gamepadOrbitLook", mgr.CurrentState.look.x < -0.001f ? 1f : 0f, 1f, 0.5f);

            // An empty state releases the shoulder and the stick before the zoom probe.
            InputSystem.QueueStateEvent(pad, new GamepadState());
            yield return WaitTicks(4);

            // D-pad up zooms while held...
            InputSystem.QueueStateEvent(pad, new GamepadState().WithButton(GamepadButton.DpadUp));
            // D-pad up drives the zoom axis positive, so the manager's zoom must exceed 0.001
            // while the button is held.
            yield return WaitTicks(5);
            AddInvariant(s, "zoomSampledFromDpad", mgr.CurrentState.zoom > 0.001f ? 1f : 0f, 1f, 0.5f);

            // ...and settles back to zero on release (releasing the button must not leave the
            // last non-zero value latched)
            InputSystem.QueueStateEvent(pad, new GamepadState());
            yield return WaitTicks(4);
            AddInvariant(s, "zoomZeroesOnRelease", Mathf.Abs(mgr.CurrentState.zoom) < 0.001f ? 1f : 0f, 1f, 0.5f);

            InputSystem.RemoveDevice(pad);
            s.ComputeResult();
            report.suites.Add(s);
            Object.Destroy(root);
        }

        // ---- F-10: Camera architecture ----
        private IEnumerator SuiteF10(RHCP_TestReport report)
        {
            // placed well above the shared QA ground and away from the other suites' rigs
            var heliGo = new GameObject("RHCP_CamHeli");
            heliGo.SetActive(false);
            heliGo.transform.position = new Vector3(2000, 100, 2000);
            // Gravity off plus a constant forward velocity gives the chase camera a steady target
            // to settle behind.
            var rb = heliGo.AddComponent<Rigidbody>();
            rb.useGravity = false;
            var heli = heliGo.AddComponent<RHCP_Helicopter>();
            var inputMgr = heliGo.AddComponent<RHCP_InputManager>();
            typeof(RHCP_InputManager)
                .GetField("actionsAsset", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(inputMgr, BuildTestActionAsset());
            // Pivot nested UNDER the body: moving the body carries it along, and destroying the
            // body takes it out too.
            var pivot = new GameObject("CockpitPivot");
            pivot.transform.SetParent(heliGo.transform, false);
            pivot.transform.localPosition = new Vector3(0f, 1f, 1f);
            typeof(RHCP_Helicopter)
                .GetField("cockpitCameraPivot", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(heli, pivot.transform);
            heliGo.SetActive(true);
            // swap the real-device-backed provider for an inert test double so the cameras
            // never see the live keyboard/mouse
            var prov = new RHCP_TestInputProvider();
            inputMgr.SetProvider(prov);
            // Rotation is frozen so the body keeps its initial orientation and the local-space
            // checks below have a fixed frame.
            rb.freezeRotation = true;
            rb.linearVelocity = heliGo.transform.forward * 25f; // 25 m/s (90 km/h), steady

            var rigGo = new GameObject("RHCP_CamRig");
            var cam = rigGo.AddComponent<Camera>();
            var chase = rigGo.AddComponent<RHCP_ChaseCamera>();
            var cockpit = rigGo.AddComponent<RHCP_CockpitCamera>();
            var camMgr = rigGo.AddComponent<RHCP_CameraManager>();
            // The camera manager's private references are wired by reflection before SetTarget, so
            // it holds the camera, chase and cockpit components when the target is set.
            typeof(RHCP_CameraManager)
                .GetField("cam", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(camMgr, cam);
            typeof(RHCP_CameraManager)
                .GetField("chase", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(camMgr, chase);
            typeof(RHCP_CameraManager)
                .GetField("cockpit", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(camMgr, cockpit);
            camMgr.SetTarget(heli);

            var s = new RHCP_TestSuiteResult { id = "F-10" };

            // Chase: several seconds with the body velocity held constant (no gravity) so the
            // chase camera settles.
            float t = 0f;
            while (t < 3f)
            {
                // The velocity is rewritten every step, so nothing acting on the body during the 3
                // s settle changes its speed.
                rb.linearVelocity = heliGo.transform.forward * 25f;
                t += Time.fixedDeltaTime;
                yield return new WaitForFixedUpdate();
            }
            // Camera position in the body's local frame: z below -3 m counts as behind and y above
            // 1 m as above; lookDot above 0.7 means the view points within about 45.6° of the
            // body.
            Vector3 local = heliGo.transform.InverseTransformPoint(cam.transform.position);
            float lookDot = Vector3.Dot(cam.transform.forward, (heliGo.transform.position - cam.transform.position).normalized);
            AddInvariant(s, "chaseBehind", local.z < -3f ? 1f : 0f, 1f, 0.5f);   // behind the helicopter (local -Z)
            AddInvariant(s, "chaseAbove", local.y > 1f ? 1f : 0f, 1f, 0.5f);     // above the helicopter (local +Y)
            AddInvariant(s, "chaseLooksAtTarget", lookDot > 0.7f ? 1f : 0f, 1f, 0.5f);
            // At a steady 25 m/s, the field of view must have grown past 61°.
            AddInvariant(s, "chaseFovWidens", cam.fieldOfView > 61f ? 1f : 0f, 1f, 0.5f);

            // Cockpit: stop the body, then switch modes.
            rb.linearVelocity = Vector3.zero;
            yield return WaitTicks(2);

            // The test provider's switch flag is set directly; three steps later the manager must
            // report Cockpit mode.
            prov.State.cameraSwitchPressed = true;
            yield return WaitTicks(3);
            AddInvariant(s, "switchToCockpit", camMgr.CurrentMode == RHCP_CameraManager.Mode.Cockpit ? 1f : 0f, 1f, 0.5f);

            yield return WaitTicks(2);
            // After two more steps, the camera must sit within 0.5 m of the cockpit pivot.
            float pivotDist = Vector3.Distance(cam.transform.position, pivot.transform.position);
            AddInvariant(s, "cockpitSnapsToPivot", pivotDist < 0.5f ? 1f : 0f, 1f, 0.5f); // at the cockpit pivot

            // Freelook: hold a look value over several frames to accumulate a measurable yaw.
            prov.State.freeLookHeld = true;
            // Six steps of look x = 3 with freelook held must turn the camera more than 5° away
            // from the pivot's rotation.
            prov.State.look = new Vector2(3f, 0f);
            yield return WaitTicks(6);
            float yawAngle = Quaternion.Angle(cam.transform.rotation, pivot.transform.rotation);
            AddInvariant(s, "freelookYaws", yawAngle > 5f ? 1f : 0f, 1f, 0.5f);

            // Let go: the view recenters.
            prov.State.freeLookHeld = false;
            prov.State.look = Vector2.zero;
            // 60 steps, which is 1.2 s at a 0.02 s step, for the view to come back within 3° of
            // the pivot.
            yield return WaitTicks(60);
            float recenterAngle = Quaternion.Angle(cam.transform.rotation, pivot.transform.rotation);
            AddInvariant(s, "freelookRecenters", recenterAngle < 3f ? 1f : 0f, 1f, 0.5f);

            s.ComputeResult();
            report.suites.Add(s);
            Object.Destroy(rigGo);
            // the camera rig goes first, it still references the helicopter as its target
            Object.Destroy(heliGo);
        }

        // ---- F-11: Damage and respawn ----
        private IEnumerator SuiteF11(RHCP_TestReport report)
        {
            // The spawn pose recorded here is what the respawn checks compare against: position
            // error under 0.1 m and rotation error under 1°.
            var spawn = new Vector3(3000f, SpawnAltitude, 3000f);
            var spawnRot = Quaternion.Euler(0f, 37f, 0f);
            // thick box collider directly beneath the spawn column (top at y=1) for the
            // helicopter to fall onto
            var groundGo = new GameObject("RHCP_DamageGround");
            groundGo.AddComponent<BoxCollider>();
            groundGo.transform.position = new Vector3(3000f, 0f, 3000f);
            // 60 m wide, so the straight fall from the spawn column lands on it.
            groundGo.transform.localScale = new Vector3(60f, 2f, 60f);

            var root = new GameObject("RHCP_DamageRig");
            root.SetActive(false); // components are wired before activation
            root.transform.SetPositionAndRotation(spawn, spawnRot);
            root.AddComponent<BoxCollider>().size = new Vector3(2f, 2f, 6f);
            var rb = root.AddComponent<Rigidbody>();
            var heli = root.AddComponent<RHCP_Helicopter>();
            var damage = root.AddComponent<RHCP_Damage>();
            root.SetActive(true);
            // Counters written from the event handlers; the handlers are kept in named delegates
            // so the same instances can be unsubscribed at the end.
            int crashCount = 0, respawnCount = 0, mirrorCrash = 0;
            System.Action<float> onCrash = _ => crashCount++;
            System.Action onRespawn = () => respawnCount++;
            heli.OnCrashed += onCrash;
            heli.OnRespawned += onRespawn;
            // the damage component's own onCrashed UnityEvent must fire alongside the
            // helicopter events
            var crashEv = (UnityEngine.Events.UnityEvent)typeof(RHCP_Damage).GetField("onCrashed",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(damage);
            crashEv.AddListener(() => mirrorCrash++);

            // 30 m/s straight down from 30 m up; the loop stops at the first crash event or after
            // 5 s.
            rb.linearVelocity = Vector3.down * SpawnAltitude; // straight fall
            float t = 0f;
            while (t < 5f && crashCount == 0) { t += Time.fixedDeltaTime; yield return new WaitForFixedUpdate(); }
            // let any extra impact frames land too
            yield return WaitTicks(60);

            var s = new RHCP_TestSuiteResult { id = "F-11" };
            // Exactly one crash over the fall plus 60 extra steps, so further contact after the
            // impact must not raise a second crash event.
            AddInvariant(s, "crashesExactlyOnce", crashCount == 1 ? 1f : 0f, 1f, 0.5f);
            AddInvariant(s, "crashMirrorFires", mirrorCrash >= 1 ? 1f : 0f, 1f, 0.5f);
            AddInvariant(s, "crashState", damage.State == RHCP_DamageState.Crashed ? 1f : 0f, 1f, 0.5f);

            // respawn directly — explicit one-shot call
            damage.RespawnAtSpawn();
            // Two steps after RespawnAtSpawn the root must be back at the recorded pose, with
            // exactly one respawn event and the state back to Normal.
            yield return WaitTicks(2);
            float posErr = Vector3.Distance(root.transform.position, spawn);
            float rotErr = Quaternion.Angle(root.transform.rotation, spawnRot);
            AddInvariant(s, "respawnPosition", posErr < 0.1f ? 1f : 0f, 1f, 0.5f);
            AddInvariant(s, "respawnRotation", rotErr < 1f ? 1f : 0f, 1f, 0.5f);
            AddInvariant(s, "respawnEventFires", respawnCount == 1 ? 1f : 0f, 1f, 0.5f);
            AddInvariant(s, "backToNormal", damage.State == RHCP_DamageState.Normal ? 1f : 0f, 1f, 0.5f);

            // The handlers are removed before the objects are destroyed.
            heli.OnCrashed -= onCrash;
            heli.OnRespawned -= onRespawn;
            s.ComputeResult();
            report.suites.Add(s);
            Object.Destroy(root);
            Object.Destroy(groundGo);
        }

        // ---- F-12: Boundary zones ----
        private IEnumerator SuiteF12(RHCP_TestReport report)
        {
            // trigger zone at x=4000 z=4000, 20 m cube
            var zoneGo = new GameObject("RHCP_Zone");
            zoneGo.transform.position = new Vector3(4000f, SpawnAltitude, 4000f);
            var zoneCol = zoneGo.AddComponent<BoxCollider>();
            zoneCol.isTrigger = true;
            zoneCol.size = new Vector3(20f, 20f, 20f);
            zoneGo.AddComponent<RHCP_BoundaryZone>();

            var root = new GameObject("RHCP_BoundaryRig");
            root.SetActive(false); // components are wired before activation
            root.transform.position = new Vector3(4000f, SpawnAltitude, 4030f); // starts outside the zone's far face (z=4010)
            root.AddComponent<BoxCollider>().size = new Vector3(2f, 2f, 6f);
            var rb = root.AddComponent<Rigidbody>();
            rb.isKinematic = true; // kinematic positional probe
            var heli = root.AddComponent<RHCP_Helicopter>();
            root.SetActive(true);
            int boundaryCount = 0;
            System.Action<RHCP_BoundaryZone> onBoundary = _ => boundaryCount++;
            heli.OnBoundaryEnter += onBoundary;

            // move into the zone at 1.5 m per FixedUpdate; exactly one enter event must fire
            for (int i = 0; i < 40; i++)
            {
                // Each step moves the kinematic body 1.5 m toward z=4000 with MovePosition,
                // reaching the zone centre after 20 steps and staying there. Its 6 m-long
                // collider's front face first passes the zone face at z=4010 on the step that
                // lands on z=4012.
                Vector3 p = root.transform.position;
                p.z = Mathf.MoveTowards(p.z, 4000f, 1.5f);
                rb.MovePosition(p);
                yield return new WaitForFixedUpdate();
                // The loop keeps going after the entry until step 26, so a repeated enter while
                // the body sits inside would be counted; with no event at all it runs the full 40
                // steps.
                if (boundaryCount > 0 && i > 25) { break; }
            }

            var s = new RHCP_TestSuiteResult { id = "F-12" };
            AddInvariant(s, "boundaryEntersOnce", boundaryCount == 1 ? 1f : 0f, 1f, 0.5f);

            heli.OnBoundaryEnter -= onBoundary;
            s.ComputeResult();
            report.suites.Add(s);
            Object.Destroy(root);
            Object.Destroy(zoneGo);
        }

        // ---- F-13: Audio & VFX ----
        private IEnumerator SuiteF13(RHCP_TestReport report)
        {
            // alone at (5000,100,5000), kinematic, so nothing in this suite crashes or lands it
            var root = new GameObject("RHCP_AvRig");
            root.SetActive(false); // components are wired before activation
            root.transform.position = new Vector3(5000f, 100f, 5000f);
            var heli = root.AddComponent<RHCP_Helicopter>();
            var engine = root.AddComponent<RHCP_Engine>();
            typeof(RHCP_Engine).GetField("startOnAwake", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(engine, false);
            var audio = root.AddComponent<RHCP_Audio>();
            var vfx = root.AddComponent<RHCP_VFX>();
            var config = ScriptableObject.CreateInstance<RHCP_FlightConfig>();
            typeof(RHCP_Helicopter).GetField("flightConfig", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(heli, config);
            // a main rotor child, so the helicopter finds its required rotor
            var rotorGo = new GameObject("MainRotor");
            rotorGo.transform.SetParent(root.transform, false);
            rotorGo.AddComponent<RHCP_Rotor>();
            var exGo = new GameObject("Exhaust");
            exGo.transform.SetParent(root.transform, false);
            var exhaust = exGo.AddComponent<ParticleSystem>();
            // The VFX component gets this one particle system as its exhaust list, which is the
            // object whose emission flag the checks read.
            typeof(RHCP_VFX).GetField("exhaust", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(vfx, new[] { exhaust });
            root.SetActive(true);
            heli.Rigidbody.isKinematic = true; // keep it pinned

            yield return WaitTicks(3); // let Awake/Start settle

            var s = new RHCP_TestSuiteResult { id = "F-13" };

            // Engine is still off: exhaust emission must be off.
            AddInvariant(s, "vfxExhaustOffWhenOff", exhaust.emission.enabled ? 0f : 1f, 1f, 0.5f);

            // Counts AudioSources on the root and its children; the harness adds none itself, so
            // at least two must come from the components on the rig.
            int audioSources = root.GetComponentsInChildren<AudioSource>().Length;
            AddInvariant(s, "audioSourcesCreated", audioSources >= 2 ? 1f : 0f, 1f, 0.5f);

            // Start the engine (startOnAwake was disabled above) and wait until it is running.
            engine.StartEngine();
            float t = 0f;
            // Waits up to StartupDuration plus 2 s for Running, then ten more steps before
            // emission and volume are read.
            while (t < config.StartupDuration + 2f && engine.State != RHCP_EngineState.Running)
            {
                t += Time.fixedDeltaTime;
                yield return new WaitForFixedUpdate();
            }
            yield return WaitTicks(10);
            AddInvariant(s, "vfxExhaustOnWhenRunning", exhaust.emission.enabled ? 1f : 0f, 1f, 0.5f);

            // The loudest source must be above 0.05 volume once the engine is running.
            float maxVol = 0f;
            foreach (var src in root.GetComponentsInChildren<AudioSource>())
                maxVol = Mathf.Max(maxVol, src.volume);
            AddInvariant(s, "audioVolumeTracksRpm", maxVol > 0.05f ? 1f : 0f, 1f, 0.5f);

            s.ComputeResult();
            report.suites.Add(s);
            Object.Destroy(root);
        }

        // Re-runs only the damage, boundary and audio/VFX suites.
        public static void RunSupportOnlyStatic()
        {
            var h = FindAnyObjectByType<RHCP_TestHarness>();
            if (h == null) h = new GameObject("RHCP_QA_Harness").AddComponent<RHCP_TestHarness>();
            h.IsComplete = false;
            h.StartCoroutine(h.RunSupportOnly());
        }

        private IEnumerator RunSupportOnly()
        {
            if (!Application.isPlaying) yield break;
            var report = new RHCP_TestReport
            {
                unity = Application.unityVersion,
                airframe = Airframe,
                fixedDeltaTime = Time.fixedDeltaTime,
                gravity = Physics.gravity.y,
                profile = 0f
            };
            yield return StartCoroutine(SuiteF11(report));
            yield return StartCoroutine(SuiteF12(report));
            yield return StartCoroutine(SuiteF13(report));
            WriteReport(report);
            IsComplete = true;
        }

        /// <summary>
        /// An invariant carries a fixed expected value and tolerance written in the suite and never
        /// reads or writes a baseline file. Yes/no checks use the value 1 or 0 against an expected
        /// 1 with tolerance 0.5.
        /// </summary>
        private static void AddInvariant(RHCP_TestSuiteResult s, string name, float value, float baseline, float tol)
        {
            s.metrics.Add(new RHCP_TestMetric(name, value, baseline, tol, RHCP_MetricSource.Invariant));
        }

        /// <summary>
        /// With a stored entry and no rebaseline, the value is compared with the stored value and
        /// tolerance. Otherwise the metric is recorded against itself: with a stored entry it keeps
        /// the stored tolerance and the Baseline source; without one it takes bootstrapTol and the
        /// Bootstrap source, and marks the baselines dirty. With no F-01 file, an altDrift of 0.4
        /// is recorded as 0.4 against 0.4 within 1.0.
        /// </summary>
        private void AddBaselined(RHCP_TestSuiteResult s, RHCP_SuiteBaseline bl, string name, float value, float bootstrapTol)
        {
            // bl is null when the suite file is missing or unreadable, so every metric of that
            // suite takes the bootstrap path.
            var bm = bl?.Find(name);
            if (bm != null && !rebaseline)
            {
                s.metrics.Add(new RHCP_TestMetric(name, value, bm.value, bm.tolerance, RHCP_MetricSource.Baseline));
            }
            else
            {
                float tol = bm != null ? bm.tolerance : bootstrapTol;
                RHCP_MetricSource source = bm != null ? RHCP_MetricSource.Baseline : RHCP_MetricSource.Bootstrap;
                s.metrics.Add(new RHCP_TestMetric(name, value, value, tol, source));
                if (bm == null) baselinesDirty = true;
            }
        }

        /// <summary>
        /// Resolves to Docs/qa/baselines/RHCP_BenchRig beside the folder Application.dataPath
        /// names, which in the editor is the project's Assets folder.
        /// </summary>
        private static string BaselineDir =>
            System.IO.Path.GetFullPath(System.IO.Path.Combine(Application.dataPath, "..", "Docs", "qa", "baselines", Airframe));

        /// <summary>
        /// Reads &lt;suite&gt;.json, for example F-01.json; a missing file, or any exception while
        /// reading or parsing it, returns null.
        /// </summary>
        private static RHCP_SuiteBaseline LoadBaseline(string suite)
        {
            string path = System.IO.Path.Combine(BaselineDir, suite + ".json");
            if (!System.IO.File.Exists(path)) return null;
            try { return JsonUtility.FromJson<RHCP_SuiteBaseline>(System.IO.File.ReadAllText(path)); }
            catch { return null; }
        }

        /// <summary>
        /// Unless rebaselining, only suites holding a Bootstrap metric are rewritten, and
        /// invariants are never written. The file keeps the stored value for metrics that already
        /// had one and the measured value for bootstrapped ones, since those carry their value as
        /// the baseline. With rebaseline, every value is the fresh measurement. A suite with only
        /// invariants writes no file.
        /// </summary>
        private void WriteBaselines(RHCP_TestReport report)
        {
            System.IO.Directory.CreateDirectory(BaselineDir);
            string invariantSrc = RHCP_MetricSource.Invariant.ToString();
            string bootstrapSrc = RHCP_MetricSource.Bootstrap.ToString();
            foreach (var s in report.suites)
            {
                bool hasBootstrap = false;
                // The source is compared by its enum name, the form in which the metric holds it.
                for (int i = 0; i < s.metrics.Count; i++) hasBootstrap |= s.metrics[i].source == bootstrapSrc;
                if (!rebaseline && !hasBootstrap) continue; // never touch a clean baseline file
                var bl = new RHCP_SuiteBaseline { suite = s.id };
                foreach (var m in s.metrics)
                {
                    if (m.source == invariantSrc) continue; // invariants do not track the airframe
                    float v = rebaseline ? m.value : m.baseline; // keep existing baselines unless rebaselining
                    bl.metrics.Add(new RHCP_BaselineMetric { name = m.name, value = v, tolerance = m.tolerance });
                }
                if (bl.metrics.Count > 0)
                    System.IO.File.WriteAllText(System.IO.Path.Combine(BaselineDir, s.id + ".json"), JsonUtility.ToJson(bl, true));
            }
            Debug.Log("[RHCP QA] Baselines written to " + BaselineDir);
        }

        /// <summary>
        /// Looks the plane up by name, so repeated runs in one session reuse it. The built-in plane
        /// is 10 × 10 units, so a scale of 100 makes it 1000 m square, spanning -500 to 500 on x
        /// and z.
        /// </summary>
        private void EnsureGround()
        {
            if (GameObject.Find("RHCP_QA_Ground") != null) return;
            var g = GameObject.CreatePrimitive(PrimitiveType.Plane);
            g.name = "RHCP_QA_Ground";
            g.transform.position = Vector3.zero;
            g.transform.localScale = new Vector3(100f, 1f, 100f);
        }

        /// <summary>
        /// Destroy is deferred to the end of the frame, but the references are cleared at once, so
        /// nothing later reaches the old rig through these fields.
        /// </summary>
        private void TeardownRig()
        {
            if (rig != null) Object.Destroy(rig.gameObject);
            heli = null;
            rigid = null;
            input = null;
            rig = null;
        }

        // Assembles a bench rig on a fresh rigidbody. Components are added before the
        // GameObject is activated, so Start/FixedUpdate ordering is deterministic.
        private struct RigRefs
        {
            /// <summary>
            /// Plain value bundle returned by SpawnRig; copying it copies the references, not the
            /// rig.
            /// </summary>
            public RHCP_Helicopter heli;
            public Rigidbody rigid;
            public RHCP_ScriptedInput input;
            public RHCP_Engine engine; // null when withEngine == false
            public Transform root;
        }

        /// <summary>
        /// Each bench rig gets its own flight config with profileBlend 1, a main rotor child 1.5 m
        /// up, and optionally a tail rotor 3 m behind marked Tail; callers change the config after
        /// spawning. The rigidbody is taken from the helicopter's Rigidbody property after
        /// activation rather than added here.
        /// </summary>
        private RigRefs SpawnRig(string name, Vector3 spawn, bool withEngine, bool engineStartOnAwake, bool withTail = false)
        {
            var root = new GameObject(name);
            root.SetActive(false);
            root.transform.position = spawn;
            var col = root.AddComponent<BoxCollider>();
            col.size = new Vector3(2f, 2f, 6f);
            var h = root.AddComponent<RHCP_Helicopter>();
            var scripted = root.AddComponent<RHCP_ScriptedInput>();
            RHCP_Engine engine = null;
            if (withEngine)
            {
                engine = root.AddComponent<RHCP_Engine>();
                typeof(RHCP_Engine)
                    .GetField("startOnAwake", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .SetValue(engine, engineStartOnAwake);
            }
            // A fresh config per rig, so one suite's reflection writes do not reach any other rig.
            var config = ScriptableObject.CreateInstance<RHCP_FlightConfig>();
            config.name = "RHCP_BenchConfig";
            typeof(RHCP_Helicopter)
                .GetField("flightConfig", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(h, config);
            SetConfigFloat(config, "profileBlend", 1f);

            var rotorGo = new GameObject("MainRotor");
            rotorGo.transform.SetParent(root.transform, false);
            rotorGo.transform.localPosition = new Vector3(0f, 1.5f, 0f);
            rotorGo.AddComponent<RHCP_Rotor>();

            if (withTail)
            {
                var tailGo = new GameObject("TailRotor");
                tailGo.transform.SetParent(root.transform, false);
                tailGo.transform.localPosition = new Vector3(0f, 0f, -3f);
                var tail = tailGo.AddComponent<RHCP_Rotor>();
                typeof(RHCP_Rotor)
                    .GetField("rotorRole", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .SetValue(tail, RHCP_RotorRole.Tail);
            }

            // Activation runs the components' Awake and OnEnable with every private field already
            // set.
            root.SetActive(true);
            return new RigRefs { heli = h, rigid = h.Rigidbody, input = scripted, engine = engine, root = root.transform };
        }

        // isolated run of the attitude-limit suite (F-14) only
        public static void RunAttitudeLimitOnlyStatic()
        {
            var h = FindAnyObjectByType<RHCP_TestHarness>();
            if (h == null) h = new GameObject("RHCP_QA_Harness").AddComponent<RHCP_TestHarness>();
            h.IsComplete = false;
            h.StartCoroutine(h.RunAttitudeLimitOnly());
        }

        /// <summary>
        /// Unlike the other subsets, this one builds the bench rig, because F-14 drives the shared
        /// rig, and it labels the report with profile 0.5, the blend that suite uses.
        /// </summary>
        private IEnumerator RunAttitudeLimitOnly()
        {
            if (!Application.isPlaying) yield break;
            TeardownRig();
            yield return new WaitForFixedUpdate();
            EnsureGround();
            BuildRig();
            var report = new RHCP_TestReport
            {
                unity = Application.unityVersion,
                airframe = Airframe,
                mass = rigid.mass,
                gravity = Physics.gravity.y,
                fixedDeltaTime = Time.fixedDeltaTime,
                profile = 0.5f
            };
            yield return StartCoroutine(SuiteF14(report));
            WriteReport(report);
            IsComplete = true;
        }

        // Attitude-limit suite: hold full cyclic on the limited-envelope profile
        // (profileBlend 0.5). With the cap set, the held axis must settle near the cap with the
        // hold assist active; with the cap removed the same hold must exceed it without the
        // hold flag.
        private const float F14Cap = 15f;
        /// <summary>
        /// Results of the last F14Hold call, kept in fields because a coroutine cannot return
        /// values: the final absolute angle, the peak absolute angle, and whether the AttitudeLimit
        /// assist bit was seen on any measured step.
        /// </summary>
        private float f14Last, f14Max;
        private bool f14Flag;

        /// <summary>
        /// Resets the bench rig to 500 m, holds collective 0.45 and the given cyclic for the settle
        /// time, then clears the results and samples the chosen axis for the measure time.
        /// </summary>
        private IEnumerator F14Hold(Vector2 cyclic, bool roll, float settle, float measure)
        {
            ResetRig();
            rig.position = new Vector3(0f, 500f, 0f); // high altitude: keep ground effect out of the picture
            rigid.linearVelocity = Vector3.zero;
            rigid.angularVelocity = Vector3.zero;
            yield return new WaitForFixedUpdate();
            float t = 0f;
            while (t < settle)
            {
                input.CommandCollective = 0.45f;
                input.CommandCyclic = cyclic;
                t += Time.fixedDeltaTime;
                yield return new WaitForFixedUpdate();
            }
            // The results are cleared only after settling, so overshoot during the roll-in is not
            // part of f14Max.
            f14Max = 0f;
            f14Last = 0f;
            f14Flag = false;
            t = 0f;
            while (t < measure)
            {
                input.CommandCollective = 0.45f;
                input.CommandCyclic = cyclic;
                float abs = Mathf.Abs(roll ? heli.RollAngle : heli.PitchAngle);
                f14Max = Mathf.Max(f14Max, abs);
                f14Last = abs;
                if ((heli.AssistActivity & RHCP_AssistActivity.AttitudeLimit) != 0) f14Flag = true;
                t += Time.fixedDeltaTime;
                yield return new WaitForFixedUpdate();
            }
        }

        /// <summary>
        /// Works on the bench rig's own config and puts profileBlend and maxPitchDeg back at the
        /// end; maxBankDeg is left at 0.
        /// </summary>
        private IEnumerator SuiteF14(RHCP_TestReport report)
        {
            var s = new RHCP_TestSuiteResult { id = "F-14" };
            RHCP_FlightConfig cfg = heli.FlightConfig;

            // Phase 1 — bank cap on, roll axis
            SetConfigFloat(cfg, "profileBlend", 0.5f);
            SetConfigFloat(cfg, "maxPitchDeg", 0f);
            SetConfigFloat(cfg, "maxBankDeg", F14Cap);

            yield return StartCoroutine(F14Hold(new Vector2(1f, 0f), roll: true, SettleSeconds, MeasureSeconds));
            // With the 15° cap, the final bank must lie between 8° and 22°, the peak between 3°
            // and 27°, and the assist bit must have been seen.
            AddInvariant(s, "rollLimited_settled_deg", f14Last, F14Cap, 7f);
            AddInvariant(s, "rollLimited_max_deg", f14Max, F14Cap, 12f);
            AddInvariant(s, "rollLimited_flagActive", f14Flag ? 1f : 0f, 1f, 0.5f);

            // Phase 2 — bank cap off: no hold assist, bank exceeds the former cap
            SetConfigFloat(cfg, "maxBankDeg", 0f);
            // Shorter 1.5 s settle and 2 s measure; with no cap the peak bank must exceed 15° and
            // the assist bit must not appear.
            yield return StartCoroutine(F14Hold(new Vector2(1f, 0f), roll: true, 1.5f, 2.0f));
            AddInvariant(s, "rollBaseline_flagActive", f14Flag ? 1f : 0f, 0f, 0.5f);
            AddInvariant(s, "rollBaseline_exceedsLimit", f14Max > F14Cap ? 1f : 0f, 1f, 0.5f);

            // Phase 3 — pitch cap on, pitch axis
            SetConfigFloat(cfg, "maxBankDeg", 0f);
            // Only the pitch cap is set for phase 3, with the bank cap at 0. Full cyclic y must
            // then settle at an absolute pitch between 8° and 22°, with the assist bit seen.
            SetConfigFloat(cfg, "maxPitchDeg", F14Cap);
            yield return StartCoroutine(F14Hold(new Vector2(0f, 1f), roll: false, SettleSeconds, MeasureSeconds));
            AddInvariant(s, "pitchLimited_settled_deg", f14Last, F14Cap, 7f);
            AddInvariant(s, "pitchLimited_flagActive", f14Flag ? 1f : 0f, 1f, 0.5f);

            // restore the bench profile
            SetConfigFloat(cfg, "maxPitchDeg", 0f);
            SetConfigFloat(cfg, "profileBlend", 1f);

            s.ComputeResult();
            report.suites.Add(s);
        }

        // ---------------------------------------------------------------
        // Camera-layer suites. Each run builds its own unparented camera rig through the
        // real RHCP_CockpitCamera / RHCP_ChaseCamera / RHCP_OrbitCameraMode /
        // RHCP_CameraManager components and swaps the input manager's provider for an
        // in-memory test double, so no suite sees the live keyboard/mouse.
        // ---------------------------------------------------------------

        private static RHCP_CameraConfig NewCamConfig()
        {
            // The same instance is handed to the rig's manager, so SetCam calls made after
            // BuildCameraRig change the config that manager holds, and no other suite shares it.
            return ScriptableObject.CreateInstance<RHCP_CameraConfig>();
        }

        /// <summary>
        /// Writes a private instance field by name; a misspelt name makes GetField return null so
        /// the call throws, and the value's type must match the field.
        /// </summary>
        private static void SetCam(RHCP_CameraConfig c, string field, object value)
        {
            typeof(RHCP_CameraConfig)
                .GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(c, value);
        }

        /// <summary>Bench camera assembly: a helicopter body with an in-memory test provider and
        /// a separate, unparented camera rig. Caller owns teardown via
        /// <see cref="TeardownCameraRig"/>.</summary>
        private CamRig BuildCameraRig(Vector3 pos, RHCP_CameraConfig config)
        {
            // The pivot sits 1 m up and 1 m forward as a child of the body. The camera rig is a
            // separate root carrying the camera, chase, cockpit, orbit and manager components, and
            // a null config leaves the manager's own config in place.
            var heliGo = new GameObject("RHCP_CamHeli_QA");
            heliGo.SetActive(false);
            heliGo.transform.position = pos;
            var rb = heliGo.AddComponent<Rigidbody>();
            rb.useGravity = false;
            var heli = heliGo.AddComponent<RHCP_Helicopter>();
            var inputMgr = heliGo.AddComponent<RHCP_InputManager>();
            typeof(RHCP_InputManager).GetField("actionsAsset",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(inputMgr, BuildTestActionAsset());
            var pivot = new GameObject("CockpitPivot");
            pivot.transform.SetParent(heliGo.transform, false);
            pivot.transform.localPosition = new Vector3(0f, 1f, 1f);
            typeof(RHCP_Helicopter).GetField("cockpitCameraPivot",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(heli, pivot.transform);
            heliGo.SetActive(true);
            var prov = new RHCP_TestInputProvider();
            inputMgr.SetProvider(prov);
            // Rotation is frozen so the body keeps its initial orientation while the suites run.
            rb.freezeRotation = true;

            var rigGo = new GameObject("RHCP_CamRig_QA");
            var cam = rigGo.AddComponent<Camera>();
            var chase = rigGo.AddComponent<RHCP_ChaseCamera>();
            var cockpit = rigGo.AddComponent<RHCP_CockpitCamera>();
            var orbit = rigGo.AddComponent<RHCP_OrbitCameraMode>();
            var camMgr = rigGo.AddComponent<RHCP_CameraManager>();
            typeof(RHCP_CameraManager).GetField("cam", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(camMgr, cam);
            typeof(RHCP_CameraManager).GetField("chase", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(camMgr, chase);
            typeof(RHCP_CameraManager).GetField("cockpit", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(camMgr, cockpit);
            typeof(RHCP_CameraManager).GetField("orbit", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(camMgr, orbit);
            if (config != null)
                typeof(RHCP_CameraManager).GetField("config", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(camMgr, config);
            camMgr.SetTarget(heli);

            return new CamRig
            {
                heliGo = heliGo, rigGo = rigGo, heli = heli, rb = rb, prov = prov,
                cam = cam, chase = chase, orbit = orbit, mgr = camMgr,
                pivot = pivot.transform
            };
        }

        /// <summary>
        /// Unity's null checks also skip objects that are already destroyed, so a partly built rig
        /// or a repeated teardown does not throw.
        /// </summary>
        private void TeardownCameraRig(CamRig r)
        {
            // rig first: it holds the helicopter as its target
            if (r.rigGo != null) Object.Destroy(r.rigGo);
            if (r.heliGo != null) Object.Destroy(r.heliGo);
        }

        // ---- F-15: Chase Camera Collision ----
        private IEnumerator SuiteF15(RHCP_TestReport report)
        {
            // Collision is turned on here and off later on this same config instance, with the
            // wall left in place.
            var cfg = NewCamConfig();
            SetCam(cfg, "collisionEnabled", true);
            var rig = BuildCameraRig(new Vector3(4000f, 100f, 4000f), cfg);

            // The pivot measured against is the body's world centre of mass; the chase anchor
            // point (0, 4, -10) in body space lies about 10.8 m from the body origin.
            Vector3 pivot = rig.rb.worldCenterOfMass;
            Vector3 anchorWorld = rig.heliGo.transform.TransformPoint(new Vector3(0f, 4f, -10f));
            Vector3 dir = (anchorWorld - pivot).normalized;

            // a cube between the pivot and the chase anchor
            var wall = GameObject.CreatePrimitive(PrimitiveType.Cube);
            // An 8 m cube centred 5 m out toward the anchor blocks the line between the pivot and
            // the anchor.
            wall.transform.position = pivot + dir * 5f;
            wall.transform.localScale = new Vector3(8f, 8f, 8f);
            // SyncTransforms pushes the new transform into the physics scene, so casts see the
            // wall before the next simulation step.
            Physics.SyncTransforms();

            // 80 steps with collision on, then 120 with it off: the camera must be under 6 m from
            // the pivot with the wall and beyond 9 m without.
            yield return WaitTicks(80);
            float pulledDist = Vector3.Distance(rig.cam.transform.position, pivot);

            // collision off: the camera returns to the anchor distance
            SetCam(cfg, "collisionEnabled", false);
            yield return WaitTicks(120);
            float freeDist = Vector3.Distance(rig.cam.transform.position, pivot);

            var s = new RHCP_TestSuiteResult { id = "F-15" };
            AddInvariant(s, "collisionPullsIn", pulledDist < 6f ? 1f : 0f, 1f, 0.5f);
            AddInvariant(s, "collisionRestoresWhenClear", freeDist > 9f ? 1f : 0f, 1f, 0.5f);

            s.ComputeResult();
            report.suites.Add(s);
            Object.Destroy(wall);
            TeardownCameraRig(rig);
        }

        // ---- F-16: Free Look Reset Delay ----
        private IEnumerator SuiteF16(RHCP_TestReport report)
        {
            // Orbit is enabled, and the measurement is the chase camera's private orbitYaw, read
            // by reflection.
            var cfg = NewCamConfig();
            SetCam(cfg, "orbitEnabled", true);
            var rig = BuildCameraRig(new Vector3(5000f, 100f, 5000f), cfg);

            yield return WaitTicks(20); // let the chase springs settle before sampling the orbit accumulator

            var yawField = typeof(RHCP_ChaseCamera).GetField("orbitYaw",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

            rig.prov.State.freeLookHeld = true;
            rig.prov.State.look = new Vector2(2f, 0f);
            // Thirty steps of look x = 2 with freelook held must leave an accumulated yaw above 1.
            yield return WaitTicks(30);
            float yawWhileOrbiting = (float)yawField.GetValue(rig.chase);

            rig.prov.State.freeLookHeld = false;
            rig.prov.State.look = Vector2.zero;
            yield return WaitTicks(220); // recenter delay plus smoothing
            // After release plus 220 steps, 4.4 s at a 0.02 s step, the yaw must be back within 2
            // of zero.
            float yawAfterRecenter = (float)yawField.GetValue(rig.chase);

            var s = new RHCP_TestSuiteResult { id = "F-16" };
            AddInvariant(s, "orbitAccumulates", yawWhileOrbiting > 1f ? 1f : 0f, 1f, 0.5f);
            AddInvariant(s, "orbitRecenters", Mathf.Abs(yawAfterRecenter) < 2f ? 1f : 0f, 1f, 0.5f);

            s.ComputeResult();
            report.suites.Add(s);
            TeardownCameraRig(rig);
        }

        // ---- F-17: Shake Toggle ----
        // Samples the camera position spread with shake off, with shake on, during a crash
        // impulse and after the impulse has decayed.
        private IEnumerator SuiteF17(RHCP_TestReport report)
        {
            // An idle amplitude of 1 gives the shake something visible to show; each window below
            // takes the largest distance from that window's first camera position.
            var cfg = NewCamConfig();
            SetCam(cfg, "shakeEnabled", false);
            SetCam(cfg, "idleAmplitude", 1f);
            var rig = BuildCameraRig(new Vector3(6000f, 100f, 6000f), cfg);

            // Shake off, settled: spread from the first sample
            yield return WaitTicks(60);
            Vector3 baseSample = rig.cam.transform.position;
            float offRange = 0f;
            for (int i = 0; i < 20; i++)
            {
                offRange = Mathf.Max(offRange, Vector3.Distance(rig.cam.transform.position, baseSample));
                yield return new WaitForFixedUpdate();
            }

            // Two steps after shake is enabled, a new reference position is taken so the switch
            // itself is not counted.
            SetCam(cfg, "shakeEnabled", true);
            yield return WaitTicks(2);
            baseSample = rig.cam.transform.position;
            float onRange = 0f;
            for (int i = 0; i < 20; i++)
            {
                onRange = Mathf.Max(onRange, Vector3.Distance(rig.cam.transform.position, baseSample));
                yield return new WaitForFixedUpdate();
            }

            // Turn shake off again, take a fresh reference, then fire a crash impulse.
            SetCam(cfg, "shakeEnabled", false);
            yield return WaitTicks(4);
            Vector3 steady = rig.cam.transform.position;
            // The manager's private crash handler is invoked by reflection with 50 as its argument
            // while shake is off, so any movement in the next 12 steps comes from the impulse.
            typeof(RHCP_CameraManager).GetMethod("OnTargetCrashed",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(rig.mgr, new object[] { 50f });
            float spikeRange = 0f;
            for (int i = 0; i < 12; i++)
            {
                spikeRange = Mathf.Max(spikeRange, Vector3.Distance(rig.cam.transform.position, steady));
                yield return new WaitForFixedUpdate();
            }

            yield return WaitTicks(120); // well past the impulse duration
            Vector3 steady2 = rig.cam.transform.position;
            float afterRange = 0f;
            for (int i = 0; i < 12; i++)
            {
                afterRange = Mathf.Max(afterRange, Vector3.Distance(rig.cam.transform.position, steady2));
                yield return new WaitForFixedUpdate();
            }

            var s = new RHCP_TestSuiteResult { id = "F-17" };
            // All four windows use the same 0.005 m threshold.
            AddInvariant(s, "shakeOffSteady", offRange < 0.005f ? 1f : 0f, 1f, 0.5f);
            AddInvariant(s, "shakeOnMoves", onRange > 0.005f ? 1f : 0f, 1f, 0.5f);
            AddInvariant(s, "impulseSpikes", spikeRange > 0.005f ? 1f : 0f, 1f, 0.5f);
            AddInvariant(s, "impulseDecays", afterRange < 0.005f ? 1f : 0f, 1f, 0.5f);

            s.ComputeResult();
            report.suites.Add(s);
            TeardownCameraRig(rig);
        }

        // ---- F-18: Camera Switch ----
        private IEnumerator SuiteF18(RHCP_TestReport report)
        {
            // A 0.5 s blend, which is 25 steps at a 0.02 s step.
            var cfg = NewCamConfig();
            SetCam(cfg, "blendDuration", 0.5f);
            var rig = BuildCameraRig(new Vector3(7000f, 100f, 7000f), cfg);

            yield return WaitTicks(40); // chase camera settles

            var s = new RHCP_TestSuiteResult { id = "F-18" };

            // Start from a known mode so the toggle cycle begins at Chase.
            rig.mgr.SetMode(RHCP_CameraManager.Mode.Chase);

            // The three ToggleMode calls run in one frame with no wait, so only the mode order is
            // checked: Chase, then Cockpit, then Orbit, then Chase again.
            rig.mgr.ToggleMode();
            bool toCockpit = rig.mgr.CurrentMode == RHCP_CameraManager.Mode.Cockpit;
            rig.mgr.ToggleMode();
            bool toOrbit = rig.mgr.CurrentMode == RHCP_CameraManager.Mode.Orbit;
            rig.mgr.ToggleMode();
            bool toChase = rig.mgr.CurrentMode == RHCP_CameraManager.Mode.Chase;
            AddInvariant(s, "cycleVisitsAllThree", (toCockpit && toOrbit && toChase) ? 1f : 0f, 1f, 0.5f);

            // Blend: from a settled Chase position request Cockpit with blendDuration=0.5 —
            // shortly after the request the camera is still away from the pivot, after the
            // blend it has converged onto it.
            rig.mgr.SetMode(RHCP_CameraManager.Mode.Chase);
            yield return WaitTicks(40);
            rig.mgr.SetMode(RHCP_CameraManager.Mode.Cockpit);
            // Two steps into the blend, the camera must still be more than 1 m from the pivot, and
            // after 60 more it must be within 0.6 m.
            yield return WaitTicks(2);
            float midDist = Vector3.Distance(rig.cam.transform.position, rig.pivot.position);

            yield return WaitTicks(60); // well past the 0.5 s blend
            float endDist = Vector3.Distance(rig.cam.transform.position, rig.pivot.position);
            AddInvariant(s, "blendInterpolates", midDist > 1f ? 1f : 0f, 1f, 0.5f);
            AddInvariant(s, "blendReachesCockpit", endDist < 0.6f ? 1f : 0f, 1f, 0.5f);

            // blendDuration = 0 => immediate snap
            SetCam(cfg, "blendDuration", 0f);
            rig.mgr.SetMode(RHCP_CameraManager.Mode.Chase);
            yield return WaitTicks(40);
            rig.mgr.SetMode(RHCP_CameraManager.Mode.Cockpit);
            // With blendDuration 0, the camera must already be within 0.6 m two steps after the
            // request.
            yield return WaitTicks(2);
            float instantDist = Vector3.Distance(rig.cam.transform.position, rig.pivot.position);
            AddInvariant(s, "instantWhenZeroBlend", instantDist < 0.6f ? 1f : 0f, 1f, 0.5f);

            s.ComputeResult();
            report.suites.Add(s);
            TeardownCameraRig(rig);
        }

        // ---- F-19: Orbit Zoom Gating ----
        // Orbit mode is entered through the public SetMode(Orbit); the camera's distance to the
        // body's centre of mass is measured before, after zooming in and after zooming out.
        private IEnumerator SuiteF19(RHCP_TestReport report)
        {
            // Default config values; its MinDistance and MaxDistance set the bounds of the clamp
            // checks.
            var cfg = NewCamConfig();
            var rig = BuildCameraRig(new Vector3(8000f, 100f, 8000f), cfg);
            yield return WaitTicks(20);
            rig.mgr.SetMode(RHCP_CameraManager.Mode.Orbit);
            yield return WaitTicks(40); // orbit distance settles first

            float baseDist = Vector3.Distance(rig.cam.transform.position, rig.rb.worldCenterOfMass);

            // Zoom is held at +1 for 80 steps and then at -1 for 140. Zooming in must cut the
            // distance by more than 2 m and end within 1 m of MinDistance; zooming out must add
            // more than 5 m and end within 1 m of MaxDistance.
            rig.prov.State.zoom = 1f; // zoom in
            yield return WaitTicks(80);
            float zoomedIn = Vector3.Distance(rig.cam.transform.position, rig.rb.worldCenterOfMass);

            rig.prov.State.zoom = -1f; // zoom out
            yield return WaitTicks(140);
            float zoomedOut = Vector3.Distance(rig.cam.transform.position, rig.rb.worldCenterOfMass);

            rig.prov.State.zoom = 0f; // reset before teardown

            // The notes string records the three distances, the mode and the config's zoom speed,
            // read through the manager's Config with a null guard.
            var s = new RHCP_TestSuiteResult { id = "F-19" };
            // diagnostic payload
            s.notes = string.Format("base={0:F2} in={1:F2} out={2:F2} mode={3} csZoom={4}",
                baseDist, zoomedIn, zoomedOut, rig.mgr.CurrentMode, rig.mgr.Config?.ZoomSpeed);
            AddInvariant(s, "zoomInPullsCloser", zoomedIn < baseDist - 2f ? 1f : 0f, 1f, 0.5f);
            AddInvariant(s, "zoomInClampsToMin", zoomedIn <= cfg.MinDistance + 1f ? 1f : 0f, 1f, 0.5f);
            AddInvariant(s, "zoomOutPushesFar", zoomedOut > zoomedIn + 5f ? 1f : 0f, 1f, 0.5f);
            AddInvariant(s, "zoomOutClampsToMax", zoomedOut >= cfg.MaxDistance - 1f ? 1f : 0f, 1f, 0.5f);

            s.ComputeResult();
            report.suites.Add(s);
            TeardownCameraRig(rig);
        }

        /// <summary>
        /// The main rig spawns at (0, 30, 0) with no engine component and the bench profile from
        /// SpawnRig.
        /// </summary>
        private void BuildRig()
        {
            RigRefs r = SpawnRig(Airframe, new Vector3(0, SpawnAltitude, 0), withEngine: false, engineStartOnAwake: false);
            heli = r.heli;
            rigid = r.rigid;
            input = r.input;
            rig = r.root;
            // the main bench rig measures the airframe itself — ground effect and ETL off
            SetConfigFlag(heli.FlightConfig, "groundEffectEnabled", false);
            SetConfigFlag(heli.FlightConfig, "etlEnabled", false);
        }

        /// <summary>
        /// Both helpers write a private FlightConfig field by name; the value's type must match the
        /// field, or SetValue throws.
        /// </summary>
        private static void SetConfigFlag(RHCP_FlightConfig config, string field, bool value)
        {
            typeof(RHCP_FlightConfig)
                .GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(config, value);
        }

        private static void SetConfigFloat(RHCP_FlightConfig config, string field, float value)
        {
            typeof(RHCP_FlightConfig)
                .GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(config, value);
        }

        /// <summary>
        /// Teleports the main rig through its transform and zeroes velocities and commands; callers
        /// wait a physics step afterwards so the reset is in place before they command the rig.
        /// </summary>
        private void ResetRig()
        {
            rig.position = new Vector3(0f, SpawnAltitude, 0f);
            rig.rotation = Quaternion.identity;
            rigid.linearVelocity = Vector3.zero;
            rigid.angularVelocity = Vector3.zero;
            input.CommandCollective = 0f;
            input.CommandPedal = 0f;
            input.CommandCyclic = Vector2.zero;
            // restore the full engine command
            SetEngineCommand(1f);
        }

        /// <summary>
        /// The setter of EngineRpm01Command is looked up once and cached in a static shared by all
        /// harness instances; GetSetMethod(true) also returns a non-public setter.
        /// </summary>
        private static System.Reflection.MethodInfo engineCmdSetter;
        private void SetEngineCommand(float value)
        {
            if (engineCmdSetter == null)
                engineCmdSetter = typeof(RHCP_Helicopter).GetProperty("EngineRpm01Command").GetSetMethod(true);
            // Acts only on the main rig's helicopter, so F-03's engine-off phase affects only that
            // rig.
            engineCmdSetter.Invoke(heli, new object[] { value });
        }

        /// <summary>
        /// Writes under persistentDataPath/RHCP_QA/reports with a UTC yyyyMMdd_HHmmss stamp, so two
        /// reports written in the same second share a file name and the later one replaces the
        /// earlier.
        /// </summary>
        private void WriteReport(RHCP_TestReport report)
        {
            var dir = System.IO.Path.Combine(Application.persistentDataPath, "RHCP_QA", "reports");
            System.IO.Directory.CreateDirectory(dir);
            string stamp = System.DateTime.UtcNow.ToString("yyyyMMdd_HHmmss");
            string path = System.IO.Path.Combine(dir, stamp + "_report.json");
            System.IO.File.WriteAllText(path, JsonUtility.ToJson(report, true));
            LastReportPath = path;
            Debug.Log("[RHCP QA] Report written: " + path);
        }

        /// <summary>
        /// Reference bundle returned by BuildCameraRig; as a class it is passed by reference, so
        /// TeardownCameraRig works on the same objects the suite used.
        /// </summary>
        private sealed class CamRig
        {
            public GameObject heliGo;
            public GameObject rigGo;
            public RHCP_Helicopter heli;
            public Rigidbody rb;
            public RHCP_TestInputProvider prov;
            public Camera cam;
            public RHCP_ChaseCamera chase;
            public RHCP_OrbitCameraMode orbit;
            public RHCP_CameraManager mgr;
            public Transform pivot;
        }
    }
}
