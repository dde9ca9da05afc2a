// Stand-in for Unity's Input System package: devices and their controls, queued state events
// applied at the frame's input update, action assets/maps/actions with bindings, composites and
// processors, the JSON asset form, and on-screen controls feeding a shared virtual gamepad.
// Written from the package's documented behaviour.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;

namespace UnityEngine.InputSystem.Controls
{
    public abstract class InputControl
    {
        public string name { get; internal set; }
        public InputDevice device { get; internal set; }
        internal abstract Vector2 ReadVector();
        internal abstract bool IsVector { get; }
        internal float Magnitude => IsVector ? ReadVector().magnitude : Math.Abs(ReadVector().x);
        internal abstract void Write(Vector2 value);
    }

    public class AxisControl : InputControl
    {
        internal float value;
        internal Func<float> computed;
        internal override Vector2 ReadVector() => new Vector2(computed != null ? computed() : value, 0f);
        internal override bool IsVector => false;
        internal override void Write(Vector2 v) => value = v.x;
        public float ReadValue() => ReadVector().x;
    }

    public class ButtonControl : AxisControl
    {
        /// <summary>Pressed at the default press point of 0.5.</summary>
        public bool isPressed => ReadValue() >= 0.5f;
    }

    public sealed class KeyControl : ButtonControl { }

    public class Vector2Control : InputControl
    {
        public AxisControl x { get; } = new AxisControl { name = "x" };
        public AxisControl y { get; } = new AxisControl { name = "y" };
        internal override Vector2 ReadVector() => new Vector2(x.ReadValue(), y.ReadValue());
        internal override bool IsVector => true;
        internal override void Write(Vector2 v) { x.value = v.x; y.value = v.y; }
    }

    /// <summary>
    /// No dead zone is applied, so a small deflection reads as it is; Unity's gamepad sticks pass
    /// through a stick dead-zone processor by default, so small deflections read as zero there.
    /// </summary>
    public sealed class StickControl : Vector2Control { }

    public sealed class DpadControl : Vector2Control
    {
        public ButtonControl up { get; } = new ButtonControl { name = "up" };
        public ButtonControl down { get; } = new ButtonControl { name = "down" };
        public ButtonControl left { get; } = new ButtonControl { name = "left" };
        public ButtonControl right { get; } = new ButtonControl { name = "right" };

        public DpadControl()
        {
            // Up with right gives (1, 1), of length about 1.41; Unity's d-pad vector is normalized
            // by default and would give about (0.71, 0.71).
            x.computed = () => right.ReadValue() - left.ReadValue();
            y.computed = () => up.ReadValue() - down.ReadValue();
        }
    }

    public sealed class TouchControl
    {
        public ButtonControl press { get; } = new ButtonControl { name = "press" };
    }
}

namespace UnityEngine.InputSystem
{
    public abstract class InputDevice
    {
        internal readonly Dictionary<string, InputControl> controls = new Dictionary<string, InputControl>(StringComparer.OrdinalIgnoreCase);
        public bool enabled { get; internal set; } = true;
        internal string layout => GetType().Name;

        internal T Register<T>(string path, T control) where T : InputControl
        {
            control.name ??= path;
            control.device = this;
            controls[path] = control;
            if (control is Vector2Control v)
            {
                Register(path + "/x", v.x);
                Register(path + "/y", v.y);
                if (control is DpadControl d)
                {
                    Register(path + "/up", d.up); Register(path + "/down", d.down);
                    Register(path + "/left", d.left); Register(path + "/right", d.right);
                }
            }
            return control;
        }

        internal InputControl Find(string path) => controls.TryGetValue(path, out InputControl c) ? c : null;
        internal void Clear() { foreach (InputControl c in controls.Values) if (!(c is Vector2Control)) c.Write(Vector2.zero); }
        internal abstract void MakeCurrent();
        internal abstract void Forget();
    }

    public enum Key
    {
        None, Space, Enter, Tab, Escape, LeftShift, UpArrow, DownArrow, LeftArrow, RightArrow,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }

    public sealed class Keyboard : InputDevice
    {
        private readonly Dictionary<Key, KeyControl> keys = new Dictionary<Key, KeyControl>();
        public static Keyboard current { get; private set; }

        public Keyboard()
        {
            foreach (Key k in Enum.GetValues(typeof(Key)))
            {
                if (k == Key.None) continue;
                string n = k.ToString();
                keys[k] = Register(char.ToLowerInvariant(n[0]) + n.Substring(1), new KeyControl());
            }
        }

        public KeyControl this[Key key] => keys[key];
        internal override void MakeCurrent() => current = this;
        internal override void Forget() { if (current == this) current = null; }
    }

    public sealed class Gamepad : InputDevice
    {
        public static Gamepad current { get; private set; }
        public StickControl leftStick { get; }
        public StickControl rightStick { get; }
        public DpadControl dpad { get; }
        public ButtonControl buttonNorth { get; }
        public ButtonControl buttonSouth { get; }
        public ButtonControl buttonEast { get; }
        public ButtonControl buttonWest { get; }
        public ButtonControl leftShoulder { get; }
        public ButtonControl rightShoulder { get; }
        public ButtonControl startButton { get; }
        public ButtonControl selectButton { get; }

        public Gamepad()
        {
            leftStick = Register("leftStick", new StickControl());
            rightStick = Register("rightStick", new StickControl());
            dpad = Register("dpad", new DpadControl());
            buttonNorth = Register("buttonNorth", new ButtonControl());
            buttonSouth = Register("buttonSouth", new ButtonControl());
            buttonEast = Register("buttonEast", new ButtonControl());
            buttonWest = Register("buttonWest", new ButtonControl());
            leftShoulder = Register("leftShoulder", new ButtonControl());
            rightShoulder = Register("rightShoulder", new ButtonControl());
            startButton = Register("start", new ButtonControl());
            selectButton = Register("select", new ButtonControl());
        }

        internal ButtonControl Button(GamepadButton b) => b switch
        {
            GamepadButton.DpadUp => dpad.up, GamepadButton.DpadDown => dpad.down,
            GamepadButton.DpadLeft => dpad.left, GamepadButton.DpadRight => dpad.right,
            GamepadButton.North => buttonNorth, GamepadButton.South => buttonSouth,
            GamepadButton.East => buttonEast, GamepadButton.West => buttonWest,
            GamepadButton.LeftShoulder => leftShoulder, GamepadButton.RightShoulder => rightShoulder,
            GamepadButton.Start => startButton, _ => selectButton
        };

        internal override void MakeCurrent() => current = this;
        internal override void Forget() { if (current == this) current = null; }
    }

    public sealed class Mouse : InputDevice
    {
        public static Mouse current { get; private set; }
        public Vector2Control delta { get; }
        public Vector2Control scroll { get; }
        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }

        public Mouse()
        {
            delta = Register("delta", new Vector2Control());
            scroll = Register("scroll", new Vector2Control());
            leftButton = Register("leftButton", new ButtonControl());
            rightButton = Register("rightButton", new ButtonControl());
        }

        internal override void MakeCurrent() => current = this;
        internal override void Forget() { if (current == this) current = null; }
    }

    public sealed class Touchscreen : InputDevice
    {
        public static Touchscreen current { get; private set; }
        public TouchControl primaryTouch { get; } = new TouchControl();
        public Touchscreen() { Register("primaryTouch/press", primaryTouch.press); }
        internal override void MakeCurrent() => current = this;
        internal override void Forget() { if (current == this) current = null; }
    }

    public static class InputSystem
    {
        private static readonly List<InputDevice> deviceList = new List<InputDevice>();
        private static readonly List<(InputDevice device, IInputStateTypeInfo state)> queue = new List<(InputDevice, IInputStateTypeInfo)>();
        internal static readonly List<InputAction> actions = new List<InputAction>();
        private static readonly Dictionary<string, InputDevice> onScreenDevices = new Dictionary<string, InputDevice>();

        public static IReadOnlyList<InputDevice> devices => deviceList.ToArray();

        public static T AddDevice<T>() where T : InputDevice, new()
        {
            var d = new T();
            deviceList.Add(d);
            d.MakeCurrent();
            return d;
        }

        public static void RemoveDevice(InputDevice device)
        {
            deviceList.Remove(device);
            device.Forget();
            InputDevice other = deviceList.LastOrDefault(d => d.GetType() == device.GetType());
            other?.MakeCurrent();
        }

        public static void DisableDevice(InputDevice device) => device.enabled = false;
        public static void EnableDevice(InputDevice device) => device.enabled = true;

        /// <summary>Queues the device's whole new state; it is applied at the next input update.</summary>
        public static void QueueStateEvent<TState>(InputDevice device, TState state) where TState : struct, IInputStateTypeInfo =>
            queue.Add((device, state));

        /// <summary>The frame's input update: apply queued events, then compute the actions' press edges.</summary>
        internal static void Update()
        {
            // A mouse's motion and scroll count for the frame they arrive in only.
            foreach (InputDevice d in deviceList)
                if (d is Mouse m) { m.delta.Write(Vector2.zero); m.scroll.Write(Vector2.zero); }
            foreach (var (device, state) in queue.ToArray())
            {
                // Events queued for a disabled device are still applied here, since only removal
                // is checked; Unity drops input for disabled devices.
                if (!deviceList.Contains(device)) continue;
                device.Clear();
                state.WriteTo(device);
                device.MakeCurrent();
            }
            queue.Clear();
            foreach (InputAction a in actions.ToArray()) a.UpdateEdge();
        }

        internal static void ResetState()
        {
            foreach (InputDevice d in deviceList.ToArray()) d.Forget();
            deviceList.Clear(); queue.Clear(); actions.Clear(); onScreenDevices.Clear();
        }

        /// <summary>The shared virtual device that on-screen controls of a layout feed (Gamepad is the one layout used).</summary>
        internal static InputDevice OnScreenDevice(string layout)
        {
            if (onScreenDevices.TryGetValue(layout, out InputDevice d) && deviceList.Contains(d)) return d;
            // Any layout other than Keyboard gets a Gamepad here; Unity creates an on-screen
            // device of the layout that the control path names.
            d = layout == nameof(Keyboard) ? AddDevice<Keyboard>() : (InputDevice)AddDevice<Gamepad>();
            onScreenDevices[layout] = d;
            return d;
        }

        /// <summary>Every control that a path such as &lt;Gamepad&gt;/leftStick/y names, on enabled devices.</summary>
        internal static IEnumerable<InputControl> Resolve(string path)
        {
            if (!ParsePath(path, out string layout, out string control)) yield break;
            foreach (InputDevice d in deviceList)
            {
                if (!d.enabled || !string.Equals(d.layout, layout, StringComparison.OrdinalIgnoreCase)) continue;
                InputControl c = d.Find(control);
                if (c != null) yield return c;
            }
        }

        /// <summary>
        /// Only the form &lt;Layout&gt;/control is understood, and the layout must equal the
        /// device's class name. Unity paths may also name usages, wildcards or devices, and a
        /// layout there also matches devices of derived layouts.
        /// </summary>
        internal static bool ParsePath(string path, out string layout, out string control)
        {
            layout = control = null;
            if (string.IsNullOrEmpty(path) || path[0] != '<') return false;
            int close = path.IndexOf('>');
            if (close < 0 || close + 2 > path.Length) return false;
            layout = path.Substring(1, close - 1);
            control = path.Substring(close + 2);
            return true;
        }
    }

    public enum InputActionType { Value, Button, PassThrough }

    public class InputActionAsset : ScriptableObject
    {
        private readonly List<InputActionMap> maps = new List<InputActionMap>();

        public InputActionMap AddActionMap(string name)
        {
            var map = new InputActionMap(name);
            maps.Add(map);
            return map;
        }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            // Maps are found by name only; Unity's FindActionMap also accepts a map's id.
            InputActionMap map = maps.FirstOrDefault(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase));
            if (map == null && throwIfNotFound) throw new ArgumentException($"Cannot find action map '{nameOrId}'");
            return map;
        }

        /// <summary>Reads the Input System's JSON asset form (maps, actions, bindings, composite parts).</summary>
        public static InputActionAsset FromJson(string json)
        {
            var asset = CreateInstance<InputActionAsset>();
            using JsonDocument doc = JsonDocument.Parse(json);
            JsonElement root = doc.RootElement;
            asset.name = Str(root, "name") ?? "InputActions";
            foreach (JsonElement m in root.GetProperty("maps").EnumerateArray())
            {
                InputActionMap map = asset.AddActionMap(Str(m, "name"));
                foreach (JsonElement a in m.GetProperty("actions").EnumerateArray())
                {
                    Enum.TryParse(Str(a, "type") ?? "Value", true, out InputActionType type);
                    map.AddAction(Str(a, "name"), type, processors: Str(a, "processors"), expectedControlType: Str(a, "expectedControlType"));
                }
                InputActionSetupExtensions.CompositeSyntax composite = default;
                foreach (JsonElement b in m.GetProperty("bindings").EnumerateArray())
                {
                    InputAction action = map.FindAction(Str(b, "action"), true);
                    if (Bool(b, "isComposite"))
                        composite = action.AddCompositeBinding(Str(b, "path"), Str(b, "interactions"), Str(b, "processors"));
                    else if (Bool(b, "isPartOfComposite"))
                        composite.With(Str(b, "name"), Str(b, "path"), processors: Str(b, "processors"));
                    else
                        action.AddBinding(Str(b, "path"), Str(b, "interactions"), Str(b, "processors"));
                }
            }
            return asset;
        }

        private static string Str(JsonElement e, string key) =>
            e.TryGetProperty(key, out JsonElement v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
        private static bool Bool(JsonElement e, string key) =>
            e.TryGetProperty(key, out JsonElement v) && v.ValueKind == JsonValueKind.True;
    }

    public sealed class InputActionMap
    {
        internal readonly List<InputAction> actions = new List<InputAction>();
        internal InputActionMap(string name) { this.name = name; }
        public string name { get; }

        public InputAction AddAction(string name, InputActionType type = default, string binding = null, string interactions = null,
            string processors = null, string groups = null, string expectedControlType = null)
        {
            // The type, interactions, groups and expected control type are dropped, so Button,
            // Value and PassThrough actions all behave alike here; in Unity the type decides
            // press-point handling, conflict resolution and the initial state check.
            var action = new InputAction(name, processors);
            actions.Add(action);
            if (!string.IsNullOrEmpty(binding)) action.AddBinding(binding);
            return action;
        }

        public InputAction FindAction(string nameOrId, bool throwIfNotFound = false)
        {
            // Only the action name is matched; Unity also accepts an action's id.
            InputAction a = actions.FirstOrDefault(x => string.Equals(x.name, nameOrId, StringComparison.OrdinalIgnoreCase));
            if (a == null && throwIfNotFound) throw new ArgumentException($"Cannot find action '{nameOrId}' in map '{name}'");
            return a;
        }

        public void Enable() { foreach (InputAction a in actions) a.Enable(); }
        public void Disable() { foreach (InputAction a in actions) a.Disable(); }
    }

    internal sealed class Binding
    {
        public string path;          // control path, or the composite kind for a composite
        public string processors;
        public bool composite;
        public readonly List<(string part, string path, string processors)> parts = new List<(string, string, string)>();
    }

    public sealed class InputAction
    {
        internal readonly List<Binding> bindings = new List<Binding>();
        private readonly string actionProcessors;
        private bool pressedLastUpdate, pressedThisUpdate;

        internal InputAction(string name, string processors)
        {
            this.name = name;
            actionProcessors = processors;
            InputSystem.actions.Add(this);
        }

        public string name { get; }
        public bool enabled { get; private set; }

        public void Enable() => enabled = true;
        public void Disable() => enabled = false;

        public InputActionSetupExtensions.BindingSyntax AddBinding(string path, string interactions = null, string processors = null, string groups = null)
        {
            // Interactions and groups are ignored, so a hold or tap interaction never delays or
            // changes when the action counts as pressed, unlike Unity.
            bindings.Add(new Binding { path = path, processors = processors });
            return new InputActionSetupExtensions.BindingSyntax();
        }

        public InputActionSetupExtensions.CompositeSyntax AddCompositeBinding(string composite, string interactions = null, string processors = null)
        {
            int paren = composite.IndexOf('(');
            var b = new Binding { path = paren >= 0 ? composite.Substring(0, paren) : composite, processors = processors, composite = true };
            bindings.Add(b);
            return new InputActionSetupExtensions.CompositeSyntax(b);
        }

        /// <summary>The bound control with the largest magnitude; default while disabled.</summary>
        public TValue ReadValue<TValue>() where TValue : struct
        {
            Vector2 v = enabled ? Evaluate() : Vector2.zero;
            // A float read of a vector binding gives its x here; Unity throws
            // InvalidOperationException when the requested value type does not match the
            // control's.
            if (typeof(TValue) == typeof(float)) return (TValue)(object)v.x;
            return (TValue)(object)v;
        }

        public bool IsPressed() => enabled && Evaluate().magnitude >= 0.5f;
        public bool WasPressedThisFrame() => pressedThisUpdate && !pressedLastUpdate;

        internal void UpdateEdge()
        {
            pressedLastUpdate = pressedThisUpdate;
            pressedThisUpdate = IsPressed();
        }

        private Vector2 Evaluate()
        {
            Vector2 best = Vector2.zero;
            float bestMag = -1f;
            foreach (Binding b in bindings)
            {
                Vector2 v = Processors.Apply(b.composite ? Composite(b) : ReadPath(b.path), b.processors);
                v = Processors.Apply(v, actionProcessors);
                if (v.magnitude > bestMag) { bestMag = v.magnitude; best = v; }
            }
            return best;
        }

        private static Vector2 ReadPath(string path)
        {
            Vector2 best = Vector2.zero;
            float bestMag = -1f;
            foreach (InputControl c in InputSystem.Resolve(path))
            {
                float m = c.Magnitude;
                if (m > bestMag) { bestMag = m; best = c.ReadVector(); }
            }
            return best;
        }

        private static Vector2 Part(Binding b, string part)
        {
            Vector2 best = Vector2.zero;
            foreach (var p in b.parts)
            {
                if (!string.Equals(p.part, part, StringComparison.OrdinalIgnoreCase)) continue;
                Vector2 v = Processors.Apply(ReadPath(p.path), p.processors);
                if (v.magnitude > best.magnitude) best = v;
            }
            return best;
        }

        private static Vector2 Composite(Binding b)
        {
            switch (b.path.ToLowerInvariant())
            {
                case "1daxis":
                case "axis":
                    return new Vector2(Part(b, "positive").magnitude - Part(b, "negative").magnitude, 0f);
                case "2dvector":
                case "dpad":
                    // Digital-normalized mode, the 2DVector default.
                    var v = new Vector2(Part(b, "right").magnitude - Part(b, "left").magnitude, Part(b, "up").magnitude - Part(b, "down").magnitude);
                    // Each part counts by its magnitude, so a single part at 0.3 still yields a
                    // full-length vector after normalizing. In Unity's digital-normalized mode a
                    // part counts only once it is pressed past the press point.
                    return v.normalized;
                case "onemodifier":
                case "buttonwithonemodifier":
                    return Part(b, "modifier").magnitude >= 0.5f ? Part(b, "binding") + Part(b, "button") : Vector2.zero;
                default:
                    return Vector2.zero;
            }
        }
    }

    /// <summary>The processors the assets use: Scale(factor=) and ScaleVector2(x=,y=).</summary>
    internal static class Processors
    {
        internal static Vector2 Apply(Vector2 v, string list)
        {
            if (string.IsNullOrWhiteSpace(list)) return v;
            int depth = 0, start = 0;
            for (int i = 0; i <= list.Length; i++)
            {
                if (i < list.Length && list[i] == '(') depth++;
                else if (i < list.Length && list[i] == ')') depth--;
                else if (i == list.Length || (depth == 0 && (list[i] == ',' || list[i] == ';')))
                {
                    v = ApplyOne(v, list.Substring(start, i - start).Trim());
                    start = i + 1;
                }
            }
            return v;
        }

        private static Vector2 ApplyOne(Vector2 v, string p)
        {
            if (p.Length == 0) return v;
            int paren = p.IndexOf('(');
            string name = (paren >= 0 ? p.Substring(0, paren) : p).Trim().ToLowerInvariant();
            var args = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
            if (paren >= 0)
                foreach (string kv in p.Substring(paren + 1).TrimEnd(')').Split(','))
                {
                    string[] parts = kv.Split('=');
                    if (parts.Length == 2 && float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float f))
                        args[parts[0].Trim()] = f;
                }
            float Arg(string key) => args.TryGetValue(key, out float f) ? f : 1f;
            if (name == "scale") return v * Arg("factor");
            if (name == "scalevector2") return new Vector2(v.x * Arg("x"), v.y * Arg("y"));
            // Any other processor name, such as normalize, invert or a dead zone, passes the value
            // through unchanged here, while Unity applies it.
            return v;
        }
    }

    public static class InputActionSetupExtensions
    {
        public readonly struct BindingSyntax { }

        public readonly struct CompositeSyntax
        {
            private readonly Binding binding;
            internal CompositeSyntax(Binding binding) { this.binding = binding; }

            public CompositeSyntax With(string name, string binding, string groups = null, string processors = null)
            {
                this.binding.parts.Add((name, binding, processors));
                return this;
            }
        }
    }
}

namespace UnityEngine.InputSystem.LowLevel
{
    /// <summary>A device state that a queued event writes over the device's whole state.</summary>
    public interface IInputStateTypeInfo
    {
        internal void WriteTo(InputDevice device);
    }

    public enum GamepadButton
    {
        DpadUp, DpadDown, DpadLeft, DpadRight, North, East, South, West, LeftShoulder, RightShoulder, Start, Select
    }

    public struct KeyboardState : IInputStateTypeInfo
    {
        private readonly Key[] keys;
        public KeyboardState(params Key[] pressed) { keys = pressed ?? Array.Empty<Key>(); }

        void IInputStateTypeInfo.WriteTo(InputDevice device)
        {
            if (device is Keyboard kb && keys != null)
                foreach (Key k in keys) if (k != Key.None) kb[k].value = 1f;
        }
    }

    public struct GamepadState : IInputStateTypeInfo
    {
        public Vector2 leftStick;
        public Vector2 rightStick;
        public uint buttons;

        public GamepadState WithButton(GamepadButton button, bool value = true)
        {
            GamepadState s = this;
            if (value) s.buttons |= 1u << (int)button; else s.buttons &= ~(1u << (int)button);
            return s;
        }

        void IInputStateTypeInfo.WriteTo(InputDevice device)
        {
            if (!(device is Gamepad pad)) return;
            pad.leftStick.Write(leftStick);
            pad.rightStick.Write(rightStick);
            foreach (GamepadButton b in Enum.GetValues(typeof(GamepadButton)))
                pad.Button(b).value = (buttons & (1u << (int)b)) != 0 ? 1f : 0f;
        }
    }

    public enum MouseButton { Left, Right }

    public struct MouseState : IInputStateTypeInfo
    {
        public Vector2 delta;
        public Vector2 scroll;
        public uint buttons;

        public MouseState WithButton(MouseButton button, bool state = true)
        {
            MouseState s = this;
            if (state) s.buttons |= 1u << (int)button; else s.buttons &= ~(1u << (int)button);
            return s;
        }

        void IInputStateTypeInfo.WriteTo(InputDevice device)
        {
            if (!(device is Mouse mouse)) return;
            mouse.delta.Write(delta);
            mouse.scroll.Write(scroll);
            mouse.leftButton.value = (buttons & (1u << (int)MouseButton.Left)) != 0 ? 1f : 0f;
            mouse.rightButton.value = (buttons & (1u << (int)MouseButton.Right)) != 0 ? 1f : 0f;
        }
    }
}

namespace UnityEngine.InputSystem.Layouts
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class InputControlAttribute : Attribute
    {
        public string layout { get; set; }
    }
}

namespace UnityEngine.InputSystem.OnScreen
{
    /// <summary>While enabled, feeds the control at its path on the shared on-screen device of that layout.</summary>
    public abstract class OnScreenControl : MonoBehaviour
    {
        private InputControl control;
        protected abstract string controlPathInternal { get; set; }

        protected void SendValueToControl<TValue>(TValue value) where TValue : struct
        {
            if (control == null) Resolve();
            if (control == null) return;
            control.Write(value is Vector2 v ? v : new Vector2(Convert.ToSingle(value, CultureInfo.InvariantCulture), 0f));
        }

        private void Resolve()
        {
            if (!InputSystem.ParsePath(controlPathInternal, out string layout, out string path)) return;
            control = InputSystem.OnScreenDevice(layout).Find(path);
        }

        protected virtual void OnEnable() => Resolve();

        protected virtual void OnDisable()
        {
            control?.Write(Vector2.zero);
            control = null;
        }
    }
}
