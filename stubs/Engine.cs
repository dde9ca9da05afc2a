// Stand-in for Unity's player loop and engine services: the host entry (EngineHost) that enters
// play mode and steps frames, Time, coroutines, Debug, Application, JsonUtility, PlayerPrefs,
// QualitySettings, Screen, Cursor, the attributes the scripts use, UnityEvent, audio (silent),
// ParticleSystem (nothing drawn), Camera, Sprite and CanvasGroup.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    /// <summary>
    /// The host side that Unity does not expose: play mode, frame stepping and world reset.
    /// Frame order: input update, Start of new behaviours, fixed steps (FixedUpdate, physics,
    /// WaitForFixedUpdate coroutines), Update, yield-null coroutines, LateUpdate, due destroys.
    /// </summary>
    public static class EngineHost
    {
        private static float accumulator;

        public static void EnterPlayMode() => Application.isPlaying = true;

        /// <summary>Steps one frame; the default frame time is one fixed step.</summary>
        public static void Step(float frameTime = 0f)
        {
            float dt = frameTime > 0f ? frameTime : Time.fixedDeltaTime;
            Time.frameCount++;
            Time.unscaledDeltaTime = dt;
            Time.unscaledTime += dt;
            Time.deltaTime = dt;
            Time.time += dt;
            UnityEngine.InputSystem.InputSystem.Update();

            RunStarts();
            accumulator += dt;
            // Each frame's time is split into as many fixed steps as fit, with no cap, so a long
            // frameTime runs that many FixedUpdate and physics steps, whereas Unity first clamps a
            // frame's time to Time.maximumDeltaTime.
            while (accumulator >= Time.fixedDeltaTime - 1e-6f)
            {
                accumulator -= Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                RunStarts();
                SendAll("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
                Coroutine.ResumeFixed();
            }
            Time.deltaTime = dt;
            RunStarts();
            SendAll("Update");
            Coroutine.ResumeNull();
            SendAll("LateUpdate");
            World.ProcessDestroys(false);
        }

        public static void Run(float seconds, float frameTime = 0f)
        {
            float dt = frameTime > 0f ? frameTime : Time.fixedDeltaTime;
            for (float t = 0f; t < seconds - 1e-5f; t += dt) Step(dt);
        }

        /// <summary>Destroys every object and clears devices, prefs, time and settings.</summary>
        public static void Reset()
        {
            foreach (GameObject go in World.objects.ToArray())
                if (go.transform.parent == null) World.DestroyNow(go);
            World.objects.Clear();
            World.behaviours.Clear();
            World.pendingDestroy.Clear();
            Coroutine.all.Clear();
            Physics.ResetState();
            UnityEngine.InputSystem.InputSystem.ResetState();
            PlayerPrefs.Forget();
            Time.ResetState();
            accumulator = 0f;
            QualitySettings.SetQualityLevel(QualitySettings.names.Length - 1);
            SetScreen(1920, 1080, new Rect(0f, 0f, 1920f, 1080f));
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            Application.isPlaying = false;
        }

        public static void SetScreen(int width, int height, Rect safeArea)
        {
            Screen.width = width;
            Screen.height = height;
            Screen.safeArea = safeArea;
        }

        public static void SetDataPaths(string dataPath, string persistentDataPath)
        {
            Application.dataPath = dataPath;
            Application.persistentDataPath = persistentDataPath;
        }

        private static void RunStarts()
        {
            foreach (MonoBehaviour b in World.behaviours.ToArray())
            {
                if (b.started || !b.isActiveAndEnabled) continue;
                b.started = true;
                Messages.Send(b, "Start");
            }
        }

        private static void SendAll(string message)
        {
            foreach (MonoBehaviour b in World.behaviours.ToArray())
                if (b.started && b.isActiveAndEnabled) Messages.Send(b, message);
        }
    }

    public static class Time
    {
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        internal static int frameCount { get; set; }

        internal static void ResetState()
        {
            fixedDeltaTime = 0.02f;
            deltaTime = time = unscaledTime = unscaledDeltaTime = 0f;
            frameCount = 0;
        }
    }

    public sealed class WaitForFixedUpdate { }

    /// <summary>A running routine: a stack of enumerators (nested ones run inside their caller).</summary>
    public sealed class Coroutine
    {
        internal static readonly List<Coroutine> all = new List<Coroutine>();
        private enum Wait { None, Frame, Fixed, Routine }

        private readonly MonoBehaviour owner;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private Wait wait;
        private int mark;
        private Coroutine waitingOn;
        private bool done;

        private Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            all.Add(c);
            c.Advance();
            return c;
        }

        private bool OwnerAlive => owner != null && owner.gameObject.activeInHierarchy;

        private void Advance()
        {
            while (true)
            {
                if (stack.Count == 0) { Finish(); return; }
                IEnumerator top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(); return; }
                if (!moved) { stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { stack.Push(nested); continue; }
                if (y is Coroutine other)
                {
                    if (other.done) continue;
                    wait = Wait.Routine; waitingOn = other; return;
                }
                if (y is WaitForFixedUpdate) { wait = Wait.Fixed; mark = Physics.stepCount; return; }
                wait = Wait.Frame; mark = Time.frameCount; return;
            }
        }

        private void Finish()
        {
            done = true;
            all.Remove(this);
            foreach (Coroutine c in all.ToArray())
                if (c.wait == Wait.Routine && c.waitingOn == this && !c.done) { c.wait = Wait.None; c.Resume(); }
        }

        private void Resume()
        {
            if (!OwnerAlive) { done = true; all.Remove(this); return; }
            Advance();
        }

        internal static void ResumeFixed()
        {
            foreach (Coroutine c in all.ToArray())
                if (!c.done && c.wait == Wait.Fixed && c.mark < Physics.stepCount) c.Resume();
        }

        internal static void ResumeNull()
        {
            foreach (Coroutine c in all.ToArray())
                if (!c.done && c.wait == Wait.Frame && c.mark < Time.frameCount) c.Resume();
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception e) => Console.Error.WriteLine("Exception: " + e);
    }

    public static class Application
    {
        public static bool isPlaying { get; internal set; }
        public static string unityVersion => "6000.0 (engine stand-in)";
        public static string dataPath { get; internal set; } = System.IO.Path.GetFullPath("Assets");
        public static string persistentDataPath { get; internal set; } = System.IO.Path.GetFullPath("PersistentData");
    }

    /// <summary>Public fields of serializable classes (lists too); NaN and infinities are allowed.</summary>
    public static class JsonUtility
    {
        /// <summary>
        /// Only public fields are written and read here, because System.Text.Json's IncludeFields
        /// takes public fields only; Unity's JsonUtility also takes private fields marked
        /// [SerializeField]. Dictionaries are handled here, though Unity's JsonUtility does not
        /// serialize them.
        /// </summary>
        private static readonly JsonSerializerOptions compact = MakeOptions(false), pretty = MakeOptions(true);

        private static JsonSerializerOptions MakeOptions(bool indented)
        {
            var resolver = new DefaultJsonTypeInfoResolver();
            resolver.Modifiers.Add(info =>
            {
                if (info.Kind != JsonTypeInfoKind.Object) return;
                for (int i = info.Properties.Count - 1; i >= 0; i--)
                    if (!(info.Properties[i].AttributeProvider is FieldInfo)) info.Properties.RemoveAt(i);
            });
            return new JsonSerializerOptions
            {
                IncludeFields = true,
                WriteIndented = indented,
                NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
                TypeInfoResolver = resolver
            };
        }

        public static string ToJson(object obj, bool prettyPrint = false) =>
            JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? pretty : compact);

        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, compact);
    }

    /// <summary>
    /// Kept on disk as Unity keeps them: one file under persistentDataPath, read at first use and
    /// written whenever a value is set.
    /// </summary>
    public static class PlayerPrefs
    {
        [Serializable]
        private sealed class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
        }

        private static Store store;
        private static string storePath;

        private static string FilePath => System.IO.Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Store Values
        {
            get
            {
                if (store != null && storePath == FilePath) return store;
                storePath = FilePath;
                store = System.IO.File.Exists(storePath) ? JsonUtility.FromJson<Store>(System.IO.File.ReadAllText(storePath)) : new Store();
                return store;
            }
        }

        private static void Save()
        {
            System.IO.Directory.CreateDirectory(Application.persistentDataPath);
            // Each set writes the whole file at once; Unity's PlayerPrefs keeps changes in memory
            // until PlayerPrefs.Save is called or the application quits.
            System.IO.File.WriteAllText(storePath, JsonUtility.ToJson(store, true));
        }

        public static int GetInt(string key, int defaultValue = 0) => Values.ints.TryGetValue(key, out int i) ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Values.floats.TryGetValue(key, out float f) ? f : defaultValue;

        public static void SetInt(string key, int value)
        {
            Values.ints[key] = value;
            Save();
        }

        public static void SetFloat(string key, float value)
        {
            Values.floats[key] = value;
            Save();
        }

        /// <summary>The host's reset: the values are read from the file again at the next use.</summary>
        internal static void Forget() => store = null;
    }

    public static class QualitySettings
    {
        private static int level = 5;
        public static string[] names { get; } = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        public static int GetQualityLevel() => level;
        /// <summary>
        /// applyExpensiveChanges is ignored here; in Unity it decides whether expensive changes
        /// such as anti-aliasing are applied at once.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => level = Mathf.Clamp(index, 0, names.Length - 1);
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1920;
        public static int height { get; internal set; } = 1080;
        public static Rect safeArea { get; internal set; } = new Rect(0f, 0f, 1920f, 1080f);
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class MinAttribute : Attribute { public MinAttribute(float min) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteAlways : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type type;
        public RequireComponent(Type type) { this.type = type; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }

    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }

    /// <summary>Silent audio source: it only keeps the state the scripts set and read.</summary>
    public class AudioSource : Behaviour
    {
        private float volumeValue = 1f;
        public AudioClip clip;
        public bool loop;
        public bool playOnAwake = true;
        public float spatialBlend;
        public float pitch = 1f;
        public Audio.AudioMixerGroup outputAudioMixerGroup;
        public float volume { get => volumeValue; set => volumeValue = Mathf.Clamp01(value); }
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Nothing ends playback here: isPlaying stays true until Stop, even for a clip that does
        /// not loop, whereas Unity sets it back to false when a non-looping clip finishes.
        /// </summary>
        public void Play() { if (clip != null) isPlaying = true; }
        public void Stop() => isPlaying = false;
        /// <summary>
        /// PlayOneShot plays nothing and leaves isPlaying unchanged; Unity plays the clip once
        /// alongside whatever else the source is playing.
        /// </summary>
        public void PlayOneShot(AudioClip oneShot) { }
    }

    public sealed class AudioClip : Object
    {
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name };
    }

    /// <summary>Particle system with no simulation or drawing: emission state, timings and Play.</summary>
    public sealed class ParticleSystem : Component
    {
        private bool emissionEnabled = true;
        public bool isPlaying { get; private set; }
        public EmissionModule emission => new EmissionModule(this);
        /// <summary>
        /// main always gives a 5-second duration and a 5-second start lifetime, and its properties
        /// cannot be set; in Unity both are settable per system.
        /// </summary>
        public MainModule main => new MainModule(5f, 5f);
        /// <summary>
        /// Play only sets isPlaying, and nothing sets it back to false; in Unity a system that does
        /// not loop stops playing once its duration has passed and its particles are gone.
        /// </summary>
        public void Play() => isPlaying = true;

        public struct EmissionModule
        {
            private readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem system) { this.system = system; }
            public bool enabled { get => system.emissionEnabled; set => system.emissionEnabled = value; }
        }

        public struct MainModule
        {
            public float duration { get; }
            public MinMaxCurve startLifetime { get; }
            internal MainModule(float duration, float lifetime) { this.duration = duration; startLifetime = new MinMaxCurve(lifetime); }
        }

        public struct MinMaxCurve
        {
            public float constantMax { get; }
            public MinMaxCurve(float constant) { constantMax = constant; }
        }
    }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
    }

    public sealed class Sprite : Object { }

    public sealed class CanvasGroup : Component
    {
        public float alpha { get; set; } = 1f;
    }
}

namespace UnityEngine.Audio
{
    public sealed class AudioMixerGroup : Object { }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void Invoke() { foreach (UnityAction l in listeners.ToArray()) l(); }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> l in listeners.ToArray()) l(arg0); }
    }
}
