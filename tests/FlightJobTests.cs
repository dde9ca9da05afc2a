/*
 * These tests check each runtime system of the helicopter on rigs built with WorldTest helpers:
 * flight, engine states, rotor effects, input actions, cameras, damage and respawn, boundary
 * triggers, audio, effects, and the QA harness report. Rigs are usually wired while their root is
 * inactive, often through a beforeActivation callback. Private serialized fields are written with
 * Set, so that Awake already sees the values when the object is activated. Time moves either with
 * Run or with Hold, which feeds an input before every physics step. Results are read from the
 * helicopter's telemetry, component state and the transforms.
 */
using System.Linq;
using QualeVo.RHCP;
using QualeVo.RHCP.QA;
using RHCP.Example;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using Xunit;

namespace RHCP.Tests
{
    /// <summary>One test per runtime job (JOBS.md 1-9) and the QA run (17), on rigs built as the harness builds them.</summary>
    public class FlightJobTests : WorldTest
    {
        /// <summary>
        /// Hold calls everyStep and then one physics step for each fixedDeltaTime until seconds
        /// have passed. With a 0.02 s step, 3 s is about 150 steps. Because t is summed in floats,
        /// the count can come out one step over seconds / fixedDeltaTime.
        /// </summary>
        private static void Hold(float seconds, System.Action everyStep)
        {
            for (float t = 0f; t < seconds; t += Time.fixedDeltaTime) { everyStep(); EngineHost.Step(); }
        }

        [Fact]
        public void Fly_HoverHintHoldsAltitudeAndFullCollectiveClimbs()
        {
            Ground();
            Rig r = SpawnRig(new Vector3(0f, 30f, 0f));
            // The first 3 s let the hover settle. Drift is then measured only over the next 2 s,
            // and it must stay within ±0.5 m. The height above ground must stay between 28 and 32
            // m of the 30 m spawn.
            Hold(3f, () => r.Input.CommandCollective = r.Heli.HoverCollectiveHint);
            float start = r.Root.transform.position.y;
            Hold(2f, () => r.Input.CommandCollective = r.Heli.HoverCollectiveHint);

            Assert.InRange(r.Root.transform.position.y - start, -0.5f, 0.5f);
            Assert.InRange(r.Heli.AltitudeAGL, 28f, 32f);
            Assert.False(r.Heli.IsGrounded);
            Assert.True((r.Heli.AssistActivity & RHCP_AssistActivity.StabilityAugmentation) != 0);

            // Full collective must reach a climb rate of more than 2 m/s within 2 s.
            Hold(2f, () => r.Input.CommandCollective = 1f);
            Assert.True(r.Heli.VerticalSpeed > 2f, "full collective climbs");
        }

        [Fact]
        public void Engine_StartsSpoolsRunsAndShutsDown()
        {
            Rig r = SpawnRig(new Vector3(0f, 30f, 0f), engine: true, startOnAwake: false);
            // The body is made kinematic so that the rig hangs at 30 m while only the engine
            // states are checked.
            r.Body.isKinematic = true;
            Run(0.1f);
            Assert.Equal(RHCP_EngineState.Off, r.Heli.EngineState);

            r.Engine.StartEngine();
            Run(1f);
            Assert.Equal(RHCP_EngineState.Starting, r.Heli.EngineState);
            // One second into the start, the rotor has begun to turn but is below half speed.
            Assert.InRange(r.Heli.RotorRPMNormalized, 0.001f, 0.5f);

            // Running one more full StartupDuration, on top of the 1.1 s already run, is enough
            // for the Running state.
            Run(r.Config.StartupDuration);
            Assert.Equal(RHCP_EngineState.Running, r.Heli.EngineState);
            // Full collective loads the rotor, and the governor must then show a droop above
            // 0.001.
            Hold(2f, () => r.Input.CommandCollective = 1f);
            Assert.True(r.Heli.GovernorDroop > 0.001f, "droop under load");

            r.Engine.StopEngine();
            Run(0.1f);
            Assert.Equal(RHCP_EngineState.Shutdown, r.Heli.EngineState);
            // After the spin-down time the engine state is Off and the rotor RPM is exactly 0, not
            // just near it.
            Run(r.Config.RotorSpinDownDuration);
            Assert.Equal(RHCP_EngineState.Off, r.Heli.EngineState);
            Assert.Equal(0f, r.Heli.RotorRPMNormalized);
        }

        [Fact]
        public void Rotor_GroundEffectPedalYawTranslatingTendencyAndBladeSpin()
        {
            Ground();
            // This rig sits 1 m above the ground, and it is kinematic so that it stays there. The
            // rigs are 600 m apart so that neither affects the other.
            Rig low = SpawnRig(new Vector3(300f, 1f, 0f));
            low.Body.isKinematic = true;
            // At 200 m this rig is out of ground effect. The callback gives its main rotor a child
            // Blades object as the spinning mesh, so rotor spin shows up as a rotation of that
            // child.
            Rig spin = SpawnRig(new Vector3(-300f, 200f, 0f), tail: true, beforeActivation: root =>
            {
                RHCP_Rotor main = root.GetComponentInChildren<RHCP_Rotor>(true);
                var blades = new GameObject("Blades");
                blades.transform.SetParent(main.transform, false);
                Set(main, "spinningMesh", blades.transform);
            });
            // Freezing Y keeps the rig at height, so only the yaw and side drift from the pedals
            // are measured.
            spin.Body.constraints = RigidbodyConstraints.FreezePositionY;
            // A translating tendency of 1 gives the full side force that the velocity check below
            // looks for.
            Set(spin.Config, "translatingTendency", 1f);
            Set(spin.Config, "profileBlend", 1f); // no position hold to cancel the side force
            // The Blades object added above is taken as the main rotor's first child.
            Transform blades = spin.MainRotor.transform.GetChild(0);

            Hold(1f, () => spin.Input.CommandPedal = 1f);

            Assert.True(low.Heli.IsInGroundEffect);
            Assert.True(low.Heli.GroundEffectFactor > 1.01f);
            Assert.False(spin.Heli.IsInGroundEffect);
            Assert.True(spin.Heli.BodyAngularRates.y > 0.05f, "right pedal yaws right");
            Assert.True(spin.Body.linearVelocity.x > 0.1f, "tail thrust pushes the airframe right");
            // A turn of more than 1° from identity shows that the rotor rotated the mesh it was
            // given.
            Assert.True(Quaternion.Angle(blades.localRotation, Quaternion.identity) > 1f, "blades spin");
        }

        [Fact]
        public void PlayerInput_KeyboardAndGamepadReachTheHelicopterThroughTheShippedAsset()
        {
            // The helicopter is built by hand and kept inactive until its engine, flight config
            // and shipped input actions are set. This way the actual input asset is what gets
            // tested.
            var root = new GameObject("Heli");
            root.SetActive(false);
            root.AddComponent<BoxCollider>().size = new Vector3(2f, 2f, 6f);
            var heli = root.AddComponent<RHCP_Helicopter>();
            var engine = root.AddComponent<RHCP_Engine>();
            Set(engine, "startOnAwake", false);
            var mgr = root.AddComponent<RHCP_InputManager>();
            Set(heli, "flightConfig", ScriptableObject.CreateInstance<RHCP_FlightConfig>());
            Set(mgr, "actionsAsset", DemoScene.LoadInputActions());
            root.SetActive(true);
            heli.Rigidbody.isKinematic = true;
            var kb = InputSystem.AddDevice<Keyboard>();
            var pad = InputSystem.AddDevice<Gamepad>();

            // W and the up arrow are held together: the collective goes to 1 and the cyclic goes
            // forward past 0.9.
            InputSystem.QueueStateEvent(kb, new KeyboardState(Key.W, Key.UpArrow));
            Run(0.1f);
            Assert.Equal(1f, heli.Collective);
            Assert.True(heli.Cyclic.y > 0.9f);

            // A state event replaces the whole keyboard state, so W and the up arrow are released
            // and only S is held. The gamepad's right stick at 0.8 must give a cyclic x above 0.7.
            InputSystem.QueueStateEvent(kb, new KeyboardState(Key.S));
            InputSystem.QueueStateEvent(pad, new GamepadState { rightStick = new Vector2(0.8f, 0f) });
            Run(0.1f);
            Assert.Equal(-1f, heli.Collective);
            Assert.True(heli.Cyclic.x > 0.7f);

            var mouse = InputSystem.AddDevice<Mouse>();
            // The pad is zeroed so that its stick no longer holds the cyclic x. A mouse delta of
            // 10 upward must then move the cyclic y above 0.3 within 0.04 s.
            InputSystem.QueueStateEvent(pad, new GamepadState());
            InputSystem.QueueStateEvent(mouse, new MouseState { delta = new Vector2(0f, 10f) });
            Run(0.04f);
            Assert.True(heli.Cyclic.y > 0.3f, "the mouse moves the cyclic");
            Assert.Equal(0f, heli.Cyclic.x);

            // This state holds only E, which toggles the engine.
            InputSystem.QueueStateEvent(kb, new KeyboardState(Key.E));
            Run(0.1f);
            Assert.Equal(RHCP_EngineState.Starting, heli.EngineState);
            // E stays held for 0.5 s more and the state is still Starting, so the toggle acts once
            // per press, not once per frame.
            Run(0.5f); // held: one press, one toggle
            Assert.Equal(RHCP_EngineState.Starting, heli.EngineState);

            // While the flight lock is held, the collective reads 0 even with W down. Disposing
            // the token and running one frame brings W's 1 back.
            RHCP_InputLockToken token = mgr.AcquireLock(heli, RHCP_InputChannel.Flight);
            Assert.Equal(0f, heli.Collective);
            InputSystem.QueueStateEvent(kb, new KeyboardState(Key.W));
            Run(0.1f);
            Assert.Equal(0f, heli.Collective);
            Assert.True(heli.IsInputLocked);
            token.Dispose();
            Run(0.1f);
            Assert.Equal(1f, heli.Collective);
            Assert.False(heli.IsInputLocked);
        }

        /// <summary>
        /// CamRig gathers the pieces of BuildCameraRig that the camera tests read back.
        /// </summary>
        internal sealed class CamRig
        {
            public GameObject HeliGo;
            public RHCP_TestInputProvider Provider;
            public RHCP_CameraManager Manager;
            public Camera Cam;
            public Transform Pivot;
        }

        /// <summary>
        /// BuildCameraRig hangs the helicopter at 100 m with gravity off, so that it stays still. A
        /// cockpit pivot sits 1 m up and 1 m forward. Input comes from a test provider, so camera
        /// switches are made by setting its State. Both objects stay inactive until all their
        /// fields are set. With withOrbit false, the manager's orbit field is left unset.
        /// </summary>
        internal static CamRig BuildCameraRig(RHCP_CameraConfig config, bool withOrbit = true)
        {
            var heliGo = new GameObject("CamHeli");
            heliGo.SetActive(false);
            heliGo.transform.position = new Vector3(0f, 100f, 0f);
            heliGo.AddComponent<Rigidbody>().useGravity = false;
            var heli = heliGo.AddComponent<RHCP_Helicopter>();
            var input = heliGo.AddComponent<RHCP_InputManager>();
            var pivot = new GameObject("CockpitPivot");
            pivot.transform.SetParent(heliGo.transform, false);
            pivot.transform.localPosition = new Vector3(0f, 1f, 1f);
            Set(heli, "cockpitCameraPivot", pivot.transform);
            heliGo.SetActive(true);
            var provider = new RHCP_TestInputProvider();
            input.SetProvider(provider);

            var rigGo = new GameObject("CamRig");
            rigGo.SetActive(false);
            var cam = rigGo.AddComponent<Camera>();
            var mgr = rigGo.AddComponent<RHCP_CameraManager>();
            Set(mgr, "target", heli);
            Set(mgr, "cam", cam);
            Set(mgr, "chase", rigGo.AddComponent<RHCP_ChaseCamera>());
            Set(mgr, "cockpit", rigGo.AddComponent<RHCP_CockpitCamera>());
            if (withOrbit) Set(mgr, "orbit", rigGo.AddComponent<RHCP_OrbitCameraMode>());
            Set(mgr, "config", config);
            rigGo.SetActive(true);
            return new CamRig { HeliGo = heliGo, Provider = provider, Manager = mgr, Cam = cam, Pivot = pivot.transform };
        }

        [Fact]
        public void Cameras_ChaseTrailsThenSwitchSnapsToTheCockpitPivot()
        {
            CamRig r = BuildCameraRig(ScriptableObject.CreateInstance<RHCP_CameraConfig>());
            // Two seconds let the chase camera settle, in the helicopter's own frame, more than 3
            // m behind it and more than 1 m above it.
            Run(2f);
            Vector3 local = r.HeliGo.transform.InverseTransformPoint(r.Cam.transform.position);
            Assert.True(local.z < -3f && local.y > 1f, "chase sits behind and above");

            // The first switch press goes from Chase to Cockpit, and the camera snaps to within
            // 0.01 m of the pivot. The flag is set again for the second press, which moves on to
            // Orbit.
            r.Provider.State.cameraSwitchPressed = true;
            Run(0.1f);
            Assert.Equal(RHCP_CameraManager.Mode.Cockpit, r.Manager.CurrentMode);
            Assert.True(Vector3.Distance(r.Cam.transform.position, r.Pivot.position) < 0.01f);

            r.Provider.State.cameraSwitchPressed = true;
            Run(0.1f);
            Assert.Equal(RHCP_CameraManager.Mode.Orbit, r.Manager.CurrentMode);
        }

        [Fact]
        public void Damage_CrashesOnceOnHardImpactAndAutoRespawnsAtSpawn()
        {
            Ground();
            Vector3 spawn = new Vector3(0f, 30f, 0f);
            // A yaw of 37° in the spawn rotation lets the respawn check cover rotation as well as
            // position.
            Quaternion spawnRot = Quaternion.Euler(0f, 37f, 0f);
            RHCP_Damage damage = null;
            RHCP_ScriptedInput disabled = null;
            Rig r = SpawnRig(spawn, beforeActivation: root =>
            {
                root.transform.rotation = spawnRot;
                damage = root.AddComponent<RHCP_Damage>();
                disabled = root.GetComponent<RHCP_ScriptedInput>();
                Set(damage, "autoRespawnDelay", 1f);
                Set(damage, "disableWhileCrashed", new System.Collections.Generic.List<Behaviour> { disabled });
            });
            int crashes = 0, respawns = 0;
            r.Heli.OnCrashed += _ => crashes++;
            r.Heli.OnRespawned += () => respawns++;
            // The rig is thrown down at 30 m/s from 30 m, so it hits the ground within the 1.2 s
            // run. The crash handler must run only once.
            r.Body.linearVelocity = Vector3.down * 30f;

            Run(1.2f);
            Assert.Equal(1, crashes);
            Assert.Equal(RHCP_DamageState.Crashed, damage.State);
            Assert.False(disabled.enabled);

            // The respawn delay is 1 s, so the next run sees exactly one respawn. By then the
            // scripted input has been enabled again and the rig is back at its spawn pose.
            Run(1f);
            Assert.Equal(1, respawns);
            Assert.Equal(RHCP_DamageState.Normal, damage.State);
            Assert.True(disabled.enabled);
            Assert.True(Vector3.Distance(r.Root.transform.position, spawn) < 0.5f);
            Assert.True(Quaternion.Angle(r.Root.transform.rotation, spawnRot) < 1f);
        }

        [Fact]
        public void BoundaryZone_NotifiesOnceWhenTheHelicopterEnters()
        {
            var zone = new GameObject("Zone");
            zone.transform.position = new Vector3(0f, 30f, 0f);
            var box = zone.AddComponent<BoxCollider>();
            box.isTrigger = true;
            // The trigger is a 20 m cube centred on (0, 30, 0), so its faces lie at z = ±10.
            box.size = new Vector3(20f, 20f, 20f);
            var boundary = zone.AddComponent<RHCP_BoundaryZone>();
            Rig r = SpawnRig(new Vector3(0f, 30f, 30f));
            r.Body.isKinematic = true;
            int entries = 0;
            RHCP_BoundaryZone entered = null;
            r.Heli.OnBoundaryEnter += z => { entries++; entered = z; };

            // Moving 1.5 m a step from z = 30 reaches z = 0 after 20 steps, and the rig then stays
            // inside for the remaining steps. There must still be exactly one entry.
            for (int i = 0; i < 40; i++)
            {
                Vector3 p = r.Root.transform.position;
                r.Body.MovePosition(new Vector3(p.x, p.y, Mathf.MoveTowards(p.z, 0f, 1.5f)));
                EngineHost.Step();
            }
            Assert.Equal(1, entries);
            Assert.Same(boundary, entered);
        }

        [Fact]
        public void Audio_LayersFollowTheRotorAndSourcesAreCreated()
        {
            RHCP_Audio audio = null;
            Rig r = SpawnRig(new Vector3(0f, 100f, 0f), engine: true, startOnAwake: false, beforeActivation: root =>
            {
                audio = root.AddComponent<RHCP_Audio>();
                // Short 100-sample clips are enough to give the created sources something to play.
                Set(audio, "engineLoop", AudioClip.Create("engine", 100, 1, 44100, false));
                Set(audio, "rotorLoop", AudioClip.Create("rotor", 100, 1, 44100, false));
            });
            r.Body.isKinematic = true;
            Run(0.1f);
            AudioSource engineLoop = r.Root.GetComponentsInChildren<AudioSource>().Single(s => s.name == "EngineLoop");
            // The rig ends up with four audio sources, and the engine loop stays silent until the
            // engine is started.
            Assert.Equal(4, r.Root.GetComponentsInChildren<AudioSource>().Length);
            Assert.False(engineLoop.isPlaying);

            r.Engine.StartEngine();
            Run(r.Config.StartupDuration + 1f);
            Assert.True(engineLoop.isPlaying);
            // Once the engine runs, the engine loop is playing, louder than 0.3 and pitched above
            // 1.
            Assert.True(engineLoop.volume > 0.3f);
            Assert.True(engineLoop.pitch > 1f);
        }

        [Fact]
        public void Vfx_ExhaustAndDustFollowTheRotorAndACrashSpawnsTheExplosion()
        {
            Ground();
            ParticleSystem exhaust = null, dust = null;
            var prefab = new GameObject("Boom").AddComponent<ParticleSystem>();
            // At 1.2 m the rig is low enough for its rotor wash to raise ground dust once the
            // engine runs.
            Rig r = SpawnRig(new Vector3(0f, 1.2f, 0f), engine: true, startOnAwake: false, beforeActivation: root =>
            {
                var vfx = root.AddComponent<RHCP_VFX>();
                root.AddComponent<RHCP_Damage>();
                exhaust = new GameObject("Exhaust").AddComponent<ParticleSystem>();
                dust = new GameObject("Dust").AddComponent<ParticleSystem>();
                Set(vfx, "exhaust", new[] { exhaust });
                Set(vfx, "groundDust", dust);
                Set(vfx, "crashExplosionPrefab", prefab);
            });
            Run(0.2f);
            Assert.False(exhaust.emission.enabled);
            Assert.False(dust.emission.enabled);

            r.Engine.StartEngine();
            Run(2f);
            Assert.True(exhaust.emission.enabled);
            Assert.True(dust.emission.enabled);

            // The rig is lifted to 40 m and thrown down at 40 m/s, so it crashes within the run.
            r.Root.transform.position = new Vector3(0f, 40f, 0f);
            r.Body.linearVelocity = Vector3.down * 40f;
            Run(1.5f);
            // Instantiate names a copy after its source with "(Clone)" appended, so the explosion
            // is found by that name among the active particle systems.
            ParticleSystem boom = Object.FindObjectsByType<ParticleSystem>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)
                .SingleOrDefault(p => p.name == "Boom(Clone)");
            Assert.NotNull(boom);
            Assert.True(boom.isPlaying);
        }

        [Fact]
        public void QaRun_CompletesAndWritesTheReportAndBaselines()
        {
            // QaCommand.Run("all") runs every suite of the harness and returns the harness, whose
            // report is then read back.
            RHCP_TestHarness harness = QaCommand.Run("all");

            Assert.True(harness.IsComplete);
            RHCP_TestReport report = ReadReport(harness);
            // The suite IDs are checked as an exact sequence, so both their order and their count
            // must match. That order puts F-20 between F-09 and F-10 and has no F-02.
            Assert.Equal(new[] { "F-01", "F-03", "F-04", "F-05", "F-06", "F-07", "F-08", "F-09", "F-20", "F-10", "F-11",
                "F-12", "F-13", "F-14", "F-15", "F-16", "F-17", "F-18", "F-19" }, report.suites.Select(s => s.id));
            Assert.Equal(1500f, report.mass);
            Assert.All(report.suites, s => Assert.Equal("PASS", s.result));
            // The baselines are written under the data directory, in one folder for the bench rig,
            // with a JSON file per suite.
            string baselines = System.IO.Path.Combine(DataDir, "Docs", "qa", "baselines", "RHCP_BenchRig");
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(baselines, "F-01.json")));
            Assert.Equal("Bootstrap", report.suites[0].metrics.Single(m => m.name == "altDrift_m").source);
        }
    }
}
