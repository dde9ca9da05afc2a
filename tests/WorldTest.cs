/*
 * Gives every test a fresh engine world. The constructor resets the host, points its asset and
 * persistent data paths at a unique temporary folder, and enters play mode; Dispose deletes that
 * folder. Helpers step time, set private fields by name, build an inactive bench rig or a ground
 * plane, and read the harness's last report back from JSON.
 */
using QualeVo.RHCP;
using QualeVo.RHCP.QA;
using RHCP.Example;
using UnityEngine;
using Xunit;

// The tests share the stand-in's one static world, so they never run in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RHCP.Tests
{
    /// <summary>
    /// Each test starts on an empty world in play mode, with its data paths (saved choices, report,
    /// baselines) in a fresh folder away from the working tree, deleted afterwards.
    /// </summary>
    public abstract class WorldTest : System.IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps each test's saved choices, reports and baselines apart.
        /// </summary>
        protected readonly string DataDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "rhcp-tests-" + System.Guid.NewGuid().ToString("N"));

        protected WorldTest()
        {
            // The reset comes first, so nothing from an earlier test's world is left when paths
            // are set and play mode starts.
            EngineHost.Reset();
            EngineHost.SetDataPaths(System.IO.Path.Combine(DataDir, "Assets"), System.IO.Path.Combine(DataDir, "PersistentData"));
            EngineHost.EnterPlayMode();
        }

        public void Dispose()
        {
            // Deletes recursively, and only when something was written; the world itself is reset
            // by the next constructor.
            if (System.IO.Directory.Exists(DataDir)) System.IO.Directory.Delete(DataDir, true);
        }

        protected static void Run(float seconds) => EngineHost.Run(seconds);
        protected static void Set(object target, string field, object value) => DemoScene.Set(target, field, value);

        /// <summary>A bench rig assembled while inactive, the way the QA harness builds its rigs.</summary>
        protected sealed class Rig
        {
            public GameObject Root;
            public RHCP_Helicopter Heli;
            public RHCP_ScriptedInput Input;
            public RHCP_Engine Engine;
            public RHCP_Rotor MainRotor, TailRotor;
            public RHCP_FlightConfig Config;
            /// <summary>
            /// Read through the helicopter, so it is whichever Rigidbody the helicopter holds.
            /// </summary>
            public Rigidbody Body => Heli.Rigidbody;
        }

        protected static Rig SpawnRig(Vector3 position, bool engine = false, bool startOnAwake = true, bool tail = false,
            System.Action<GameObject> beforeActivation = null)
        {
            var r = new Rig { Root = new GameObject("Rig") };
            // The root stays inactive while components and private fields are set, so activation
            // sees the final setup. beforeActivation runs last, for extra parts.
            r.Root.SetActive(false);
            r.Root.transform.position = position;
            // A 2×2×6 box centred on the root reaches 1 m above and below it; contact and
            // clearance tests rely on that.
            r.Root.AddComponent<BoxCollider>().size = new Vector3(2f, 2f, 6f);
            r.Heli = r.Root.AddComponent<RHCP_Helicopter>();
            r.Input = r.Root.AddComponent<RHCP_ScriptedInput>();
            if (engine)
            {
                r.Engine = r.Root.AddComponent<RHCP_Engine>();
                Set(r.Engine, "startOnAwake", startOnAwake);
            }
            r.Config = ScriptableObject.CreateInstance<RHCP_FlightConfig>();
            Set(r.Heli, "flightConfig", r.Config);
            r.MainRotor = AddRotor(r.Root, "MainRotor", new Vector3(0f, 1.5f, 0f), RHCP_RotorRole.Main);
            // The tail rotor is added only on request, 3 m behind the root.
            if (tail) r.TailRotor = AddRotor(r.Root, "TailRotor", new Vector3(0f, 0f, -3f), RHCP_RotorRole.Tail);
            beforeActivation?.Invoke(r.Root);
            r.Root.SetActive(true);
            return r;
        }

        private static RHCP_Rotor AddRotor(GameObject root, string name, Vector3 localPosition, RHCP_RotorRole role)
        {
            var go = new GameObject(name);
            go.transform.SetParent(root.transform, false);
            go.transform.localPosition = localPosition;
            var rotor = go.AddComponent<RHCP_Rotor>();
            Set(rotor, "rotorRole", role);
            return rotor;
        }

        protected static GameObject Ground()
        {
            GameObject g = GameObject.CreatePrimitive(PrimitiveType.Plane);
            // The default plane is 10 units across, so scale 100 makes it 1000 by 1000 centred at
            // the origin; x = 2000 is off it.
            g.transform.localScale = new Vector3(100f, 1f, 100f);
            return g;
        }

        /// <summary>
        /// Reads the file the harness last wrote, so it needs a finished harness run.
        /// </summary>
        protected static RHCP_TestReport ReadReport(RHCP_TestHarness harness) =>
            JsonUtility.FromJson<RHCP_TestReport>(System.IO.File.ReadAllText(harness.LastReportPath));
    }
}
