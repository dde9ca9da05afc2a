/*
 * Checks single rules of the helicopter package one at a time. Each fact builds a small rig, a
 * camera rig or the full demo scene, steps the shared world with Run, then asserts on state,
 * events or written files. Rigs come from SpawnRig, and private fields are set by name through Set
 * before or between steps. Order matters throughout: each assertion reads the state left by the
 * Run calls before it, so moving a Run or a Set changes what is tested.
 */
using System.Linq;
using QualeVo.RHCP;
using QualeVo.RHCP.QA;
using QualeVo.RHCP.UI;
using RHCP.Example;
using TMPro;
using UnityEngine;
using Xunit;

namespace RHCP.Tests
{
    /// <summary>The rules, branches and error paths that the jobs rest on.</summary>
    public class RuleTests : WorldTest
    {
        [Fact]
        public void Engine_CooldownDropsCommandsAndARestartResumesFromTheSpinningRotor()
        {
            // The engine starts off, so the StartEngine call below is the only start. The rig
            // hangs at 30 m with nothing beneath it.
            Rig r = SpawnRig(new Vector3(0f, 30f, 0f), engine: true, startOnAwake: false);
            // Kinematic, so gravity cannot move the rig while the rotor spools; only engine state
            // and rotor RPM are checked.
            r.Body.isKinematic = true;
            r.Engine.StartEngine();
            Run(1f);
            r.Engine.StopEngine(); // inside the start/stop cooldown: dropped, not queued
            Run(0.1f);
            // One second into the start and 0.1 s after the stop call, the engine must still be
            // Starting. That shows the stop was discarded, not applied late.
            Assert.Equal(RHCP_EngineState.Starting, r.Engine.State);
            Assert.False(r.Engine.CanToggle);

            // Waiting a full StartupDuration more finishes the start that began a second earlier.
            Run(r.Config.StartupDuration);
            Assert.Equal(RHCP_EngineState.Running, r.Engine.State);
            r.Engine.StopEngine();
            // Waiting just past the cooldown lets this stop through. The rotor has not run down
            // yet, so its normalized RPM is expected between 0.5 and 0.95.
            Run(r.Config.StartStopCooldown + 0.1f);
            Assert.Equal(RHCP_EngineState.Shutdown, r.Engine.State);
            float spinning = r.Heli.RotorRPMNormalized;
            Assert.InRange(spinning, 0.5f, 0.95f);

            r.Engine.StartEngine();
            Run(0.04f);
            Assert.Equal(RHCP_EngineState.Starting, r.Engine.State);
            // The 0.02 margin allows one step of decay before the restart takes hold; a spool
            // restarted from zero would fail this.
            Assert.True(r.Heli.RotorRPMNormalized >= spinning - 0.02f, "the spool resumes from the current RPM");
        }

        [Fact]
        public void Hub_AttitudeLimitActsOnlyPastItsSoftBand()
        {
            // At 500 m and kinematic, the body stays put, so only the rotation set in Limited
            // decides the flag.
            Rig r = SpawnRig(new Vector3(0f, 500f, 0f));
            r.Body.isKinematic = true;
            // Sets the roll directly, waits a few steps and reports whether the AttitudeLimit bit
            // is set in AssistActivity.
            bool Limited(float rollDeg)
            {
                r.Root.transform.rotation = Quaternion.Euler(0f, 0f, rollDeg);
                Run(0.06f);
                return (r.Heli.AssistActivity & RHCP_AssistActivity.AttitudeLimit) != 0;
            }

            Assert.False(Limited(25f)); // no limit set: 0 = unlimited
            Set(r.Config, "maxBankDeg", 20f);
            // With a 20° limit, 16° is 80 % and 18° is 90 %. The soft start at 85 % (17°) falls
            // between them, so only 18° is limited.
            Assert.False(Limited(16f)); // 80 % of the limit, inside the 85 % soft start
            Assert.True(Limited(18f));
            // Negative roll counts by its size: -25° is past 17° and is limited too.
            Assert.True(Limited(-25f));
        }

        [Fact]
        public void Hub_GroundProbeStepsPastTheHelicoptersOwnColliders()
        {
            Ground();
            // The skid hangs 2 m below the root, in the path down to the ground. The probe must
            // pass both it and the body box.
            Rig r = SpawnRig(new Vector3(0f, 10f, 0f), beforeActivation: root =>
            {
                var skid = new GameObject("Skid");
                skid.transform.SetParent(root.transform, false);
                skid.transform.localPosition = new Vector3(0f, -2f, 0f);
                skid.AddComponent<BoxCollider>().size = new Vector3(2f, 0.2f, 6f);
            });
            r.Body.isKinematic = true;
            Run(0.04f);
            // AGL is expected to match the centre of mass height above the plane at y = 0, within
            // 5 cm. So neither the body box nor the skid is taken as ground.
            Assert.InRange(r.Heli.AltitudeAGL, r.Body.worldCenterOfMass.y - 0.05f, r.Body.worldCenterOfMass.y + 0.05f);
            Assert.False(r.Heli.IsGrounded);

            r.Root.transform.position = new Vector3(2000f, 10f, 0f); // off the ground plane: nothing in range
            Run(0.04f);
            // With no ground in range, the altitude reads 1000.
            Assert.Equal(1000f, r.Heli.AltitudeAGL);
        }

        [Fact]
        public void Input_LocksAreCountedPerChannelAndLockedChannelsReadNeutral()
        {
            // Built without SpawnRig: just a helicopter and an input manager, added while the
            // object is inactive.
            var go = new GameObject("Heli");
            go.SetActive(false);
            go.AddComponent<Rigidbody>().useGravity = false;
            var heli = go.AddComponent<RHCP_Helicopter>();
            var mgr = go.AddComponent<RHCP_InputManager>();
            go.SetActive(true);
            var provider = new RHCP_TestInputProvider();
            mgr.SetProvider(provider);
            provider.State.collective = 1f;
            // Look is given a non-zero value so the Camera lock can be seen zeroing it.
            provider.State.look = new Vector2(2f, 0f);
            int lockEvents = 0;
            heli.OnInputLockChanged += _ => lockEvents++;

            // Two Flight locks on the same helicopter. Flight stays locked until both are
            // released.
            RHCP_InputLockToken first = mgr.AcquireLock(heli, RHCP_InputChannel.Flight);
            RHCP_InputLockToken second = mgr.AcquireLock(heli, RHCP_InputChannel.Flight);
            RHCP_InputLockToken camera = mgr.AcquireLock(heli, RHCP_InputChannel.Camera);
            Run(0.1f);
            Assert.Equal(0f, heli.Collective);
            Assert.Equal(Vector2.zero, mgr.CurrentState.look);

            mgr.ReleaseLock(first);
            first.Dispose(); // a second release of the same token does nothing
            Run(0.1f);
            // One of the two Flight locks is still held, so collective still reads neutral 0.
            Assert.Equal(0f, heli.Collective);
            Assert.True(heli.IsInputLocked);

            second.Dispose();
            Run(0.1f);
            Assert.Equal(1f, heli.Collective);
            Assert.False(heli.IsInputLocked);
            // Two events in all: Flight going locked and going unlocked. The repeated release
            // added none.
            Assert.Equal(2, lockEvents);
            Assert.Equal(Vector2.zero, mgr.CurrentState.look); // Camera is still locked

            camera.Dispose();
            Run(0.04f);
            Assert.Equal(new Vector2(2f, 0f), mgr.CurrentState.look);
        }

        /// <summary>The demo scene with its controls panel closed, ready to fly.</summary>
        private static DemoScene Scene()
        {
            DemoScene scene = DemoScene.Build();
            // One short run lets the scene finish its first frames before the close button is
            // clicked.
            scene.Run(0.1f);
            scene.Click("CloseButton");
            return scene;
        }

        [Fact]
        public void MouseCyclic_FollowsTheSettingsMultiplierSpringsBackAndGivesWayToLook()
        {
            DemoScene scene = Scene();
            RHCP_Helicopter heli = scene.Helicopter;
            // Moves the mouse up for one frame, then holds it still for one frame, and returns
            // cyclic pitch after the stop.
            float Nudge()
            {
                scene.MoveMouse(new Vector2(0f, 1f), false);
                scene.Step();
                scene.MoveMouse(Vector2.zero, false);
                scene.Step();
                return heli.Cyclic.y;
            }

            float once = Nudge();
            Assert.True(once > 0.01f);
            // 1.5 s without mouse movement lets the cyclic spring back, so the second nudge also
            // starts from centre.
            scene.Run(1.5f);
            Assert.True(Mathf.Abs(heli.Cyclic.y) < 0.01f, "springs back to centre once the mouse stops");
            scene.Input.SetCyclicSensitivity(2f);
            // Doubling the multiplier must double a single nudge to four decimals.
            Assert.Equal(2f * once, Nudge(), 4);
            scene.Cameras.SetMode(RHCP_CameraManager.Mode.Orbit);
            scene.Run(1.5f);

            Transform cam = scene.Find("CameraRig").transform;
            Quaternion view = cam.rotation;
            // True here is the right button, so this 20-unit sideways move is look input, not
            // cyclic.
            scene.MoveMouse(new Vector2(20f, 0f), true);
            scene.Run(0.5f);
            Assert.True(Quaternion.Angle(view, cam.rotation) > 10f, "the right button turns the camera");
            Assert.True(Mathf.Abs(heli.Cyclic.x) < 0.01f, "and leaves the cyclic alone");
        }

        [Fact]
        public void MouseScrollZoomsTheOrbitAndAHeldLeftButtonKeepsTheOnScreenControlsAwake()
        {
            DemoScene scene = Scene();
            scene.Cameras.SetMode(RHCP_CameraManager.Mode.Orbit);
            scene.Run(1f);
            Transform cam = scene.Find("CameraRig").transform;
            float Distance() => Vector3.Distance(cam.position, scene.Helicopter.transform.position);
            float before = Distance();
            scene.Scroll(120f);
            scene.Run(1f);
            // One second after a 120 scroll, the orbit distance must have dropped by more than
            // 1.5.
            Assert.True(Distance() < before - 1.5f, "scrolling up pulls the orbit camera in");

            var cyclic = scene.Get<CanvasGroup>("OnScreenCyclic");
            // While the collective drag is held for 4 s, the on-screen cyclic stays fully opaque.
            // After release and 4 idle seconds it fades to alpha 0.45.
            scene.DragStart("OnScreenCollective", new Vector2(0f, 30f));
            scene.Run(4f);
            Assert.Equal(1f, cyclic.alpha);
            scene.DragEnd("OnScreenCollective", new Vector2(0f, 30f));
            scene.Run(4f);
            Assert.Equal(0.45f, cyclic.alpha, 3);
        }

        [Fact]
        public void Cameras_ToggleSkipsAnUnwiredModeAndAZeroBlendSnaps()
        {
            var config = ScriptableObject.CreateInstance<RHCP_CameraConfig>();
            // No orbit camera is wired. Starting from Chase, two toggles go Cockpit then back to
            // Chase, skipping Orbit.
            FlightJobTests.CamRig r = FlightJobTests.BuildCameraRig(config, withOrbit: false);
            Run(1f);
            r.Manager.ToggleMode();
            Assert.Equal(RHCP_CameraManager.Mode.Cockpit, r.Manager.CurrentMode);
            r.Manager.ToggleMode();
            Assert.Equal(RHCP_CameraManager.Mode.Chase, r.Manager.CurrentMode);

            // The second of running after the change lets the camera settle in Chase before the
            // switch.
            Set(config, "blendDuration", 0.5f);
            Run(1f);
            r.Manager.SetMode(RHCP_CameraManager.Mode.Cockpit);
            Run(0.04f);
            // 0.04 s into a 0.5 s blend, the camera must still be over a metre from the cockpit
            // pivot.
            Assert.True(Vector3.Distance(r.Cam.transform.position, r.Pivot.position) > 1f, "blending");

            Set(config, "blendDuration", 0f);
            r.Manager.SetMode(RHCP_CameraManager.Mode.Chase);
            Run(1f);
            r.Manager.SetMode(RHCP_CameraManager.Mode.Cockpit);
            Run(0.02f);
            // With a zero blend, one 0.02 s step must put the camera within 1 cm of the pivot.
            Assert.True(Vector3.Distance(r.Cam.transform.position, r.Pivot.position) < 0.01f, "snapped");
        }

        [Fact]
        public void Damage_AnImpactExactlyAtTheThresholdIsACrash()
        {
            Ground();
            RHCP_Damage damage = null;
            // The 2 m tall body box is centred 0.99 m up, so its bottom sits 1 cm below the plane
            // and touches it from the first step.
            Rig r = SpawnRig(new Vector3(0f, 0.99f, 0f), engine: true, startOnAwake: false, beforeActivation: root =>
            {
                damage = root.AddComponent<RHCP_Damage>();
                // Threshold 0 meets the zero-speed contact exactly, testing that the bound is
                // inclusive.
                Set(damage, "impactThreshold", 0f);
            });
            r.Body.useGravity = false; // no gravity, no rotor thrust: the contact's relative speed is exactly 0
            float crashSpeed = -1f;
            r.Heli.OnCrashed += v => crashSpeed = v;
            Run(0.1f);
            Assert.Equal(RHCP_DamageState.Crashed, damage.State);
            // The crash event passes the impact speed, 0 here. The -1 start value shows the event
            // was raised.
            Assert.Equal(0f, crashSpeed);
        }

        [Fact]
        public void Boundary_ACompoundBodyCountsOnceAndEntersAgainAfterLeaving()
        {
            var zone = new GameObject("Zone");
            var box = zone.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(20f, 20f, 20f);
            zone.AddComponent<RHCP_BoundaryZone>();
            Rig r = SpawnRig(new Vector3(0f, 0f, 40f), beforeActivation: root =>
            {
                var boom = new GameObject("TailBoom");
                boom.transform.SetParent(root.transform, false);
                boom.transform.localPosition = new Vector3(0f, 0f, -5f);
                boom.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 4f);
            });
            r.Body.isKinematic = true;
            int entries = 0;
            r.Heli.OnBoundaryEnter += _ => entries++;
            void MoveTo(float z)
            {
                r.Body.MovePosition(new Vector3(0f, 0f, z));
                Run(0.04f);
            }

            // At z = 0, the body box (z -3..3) and the boom (z -7..-3) both lie inside the zone's
            // -10..10, yet they must count as one entry. Moving to 2 keeps both inside and adds
            // none.
            MoveTo(0f);
            MoveTo(2f);
            Assert.Equal(1, entries);
            // At z = 60 every collider is outside the zone, so returning to 0 is a fresh entry.
            MoveTo(60f);
            MoveTo(0f);
            Assert.Equal(2, entries);
        }

        [Fact]
        public void Hud_UnitConversionLabelsAndCompassWrap()
        {
            // 10 m/s gives 19.44 knots in Aviation and 36 km/h in Metric. 100 m gives 328.08 ft,
            // and 1 m/s gives 196.85 ft per minute.
            Assert.Equal(19.43844f, RHCP_UnitConvert.Speed(10f, RHCP_UnitSystem.Aviation), 3);
            Assert.Equal(36f, RHCP_UnitConvert.Speed(10f, RHCP_UnitSystem.Metric), 3);
            Assert.Equal(328.084f, RHCP_UnitConvert.Altitude(100f, RHCP_UnitSystem.Aviation), 2);
            Assert.Equal(196.8504f, RHCP_UnitConvert.VerticalSpeed(1f, RHCP_UnitSystem.Aviation), 3);
            Assert.Equal("fpm", RHCP_UnitConvert.VerticalSpeedLabel(RHCP_UnitSystem.Aviation));
            Assert.Equal("m", RHCP_UnitConvert.AltitudeLabel(RHCP_UnitSystem.Metric));

            DemoScene scene = DemoScene.Build();
            scene.Helicopter.Rigidbody.isKinematic = true;
            // A heading of 359.7° must read "000", and the compass tape must stay within ±540.
            scene.Helicopter.transform.rotation = Quaternion.Euler(0f, 359.7f, 0f);
            Run(0.1f);
            Assert.Equal("000", scene.Get<TMP_Text>("HeadingDigits").text);
            Assert.InRange(scene.Get<RectTransform>("CompassTape").anchoredPosition.x, -540f, 540f);
        }

        [Fact]
        public void SavedPrefs_QualityAboveTheRangeIsClampedAndAnUnknownControlScaleIsMedium()
        {
            // Both saved values are out of range. Quality 7 must clamp to level 5, labelled Ultra,
            // and control scale 9 falls back to a scale of 1.
            PlayerPrefs.SetInt("RHCP_QualityLevel", 7);
            PlayerPrefs.SetInt("RHCP_ControlScale", 9);
            DemoScene scene = DemoScene.Build();
            Run(0.1f);
            Assert.Equal(5, QualitySettings.GetQualityLevel());
            Assert.Equal("Ultra", scene.Get<TMP_Text>("QualityLabel").text);
            Assert.Equal(1f, scene.Find("MobileControlsRoot").transform.localScale.x);
        }

        [Fact]
        public void Report_ComputeResultRanksFailOverRegressedOverPass()
        {
            var suite = new RHCP_TestSuiteResult();
            // An empty suite passes.
            suite.ComputeResult();
            Assert.Equal("PASS", suite.result);
            suite.metrics.Add(new RHCP_TestMetric("ok", 1f, 1f, 0f, RHCP_MetricSource.Invariant));
            // The drift metric's 2 against 1 misses its 0.5 tolerance, which marks a baseline
            // regression.
            suite.metrics.Add(new RHCP_TestMetric("drift", 2f, 1f, 0.5f, RHCP_MetricSource.Baseline));
            suite.ComputeResult();
            Assert.Equal("REGRESSED", suite.result);
            // A NaN invariant metric fails, and FAIL outranks the REGRESSED already present.
            suite.metrics.Add(new RHCP_TestMetric("broken", float.NaN, 1f, 0.5f, RHCP_MetricSource.Invariant));
            suite.ComputeResult();
            Assert.Equal("FAIL", suite.result);
        }

        [Fact]
        public void Harness_AStoredBaselineIsComparedAndARebaselineMovesItsValue()
        {
            string baselines = System.IO.Path.Combine(DataDir, "Docs", "qa", "baselines", "RHCP_BenchRig");
            System.IO.Directory.CreateDirectory(baselines);
            string file = System.IO.Path.Combine(baselines, "F-07.json");
            // Seeds a stored baseline of 99 for F-07's spoolTime_s, tolerance 0.5, inside this
            // test's DataDir.
            System.IO.File.WriteAllText(file, "{\"suite\":\"F-07\",\"metrics\":[{\"name\":\"spoolTime_s\",\"value\":99,\"tolerance\":0.5}]}");

            // A normal run compares against the stored 99 and fails. The file is rewritten with
            // every current metric, adding rpmAt1s while spoolTime_s stays 99.
            RHCP_TestMetric spool = ReadReport(QaCommand.Run("all")).suites.Single(s => s.id == "F-07").metrics.Single(m => m.name == "spoolTime_s");
            Assert.Equal("Baseline", spool.source);
            Assert.Equal(99f, spool.baseline);
            Assert.False(spool.pass);
            RHCP_SuiteBaseline kept = JsonUtility.FromJson<RHCP_SuiteBaseline>(System.IO.File.ReadAllText(file));
            Assert.Equal(99f, kept.Find("spoolTime_s").value); // the bootstrap write keeps stored values
            Assert.NotNull(kept.Find("rpmAt1s"));

            // A rebaseline run stores the measured value as the baseline but keeps the stored 0.5
            // tolerance.
            RHCP_TestMetric rebased = ReadReport(QaCommand.Run("rebaseline")).suites.Single(s => s.id == "F-07").metrics.Single(m => m.name == "spoolTime_s");
            Assert.True(rebased.pass);
            Assert.Equal(rebased.value, rebased.baseline);
            RHCP_BaselineMetric written = JsonUtility.FromJson<RHCP_SuiteBaseline>(System.IO.File.ReadAllText(file)).Find("spoolTime_s");
            Assert.Equal(rebased.value, written.value);
            Assert.Equal(0.5f, written.tolerance);
        }
    }
}
