/*
 * Runs a scripted flight. It parses the command-line events into timed actions, builds the demo
 * scene and turns helicopter events into timestamped log lines. It then steps the scene one fixed
 * frame at a time, firing each action once the simulated clock reaches its time, and prints a HUD
 * summary every 25 frames. Parse turns each argument into one entry, or two for key, drag, mouse
 * and look events (a start and a matching stop). Execute sorts the entries by time so a single
 * forward index can walk them. Screen reads its values from HUD objects looked up by name, so it
 * depends on those names existing in the scene.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using QualeVo.RHCP;
using QualeVo.RHCP.UI;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace RHCP.Example
{
    /// <summary>
    /// The `fly` command: builds the demo scene, applies timed key, click, slide, drag and mouse events,
    /// and prints what happens plus, every half second, a line read off the HUD.
    /// </summary>
    public static class FlyCommand
    {
        /// <summary>
        /// Hold time for a key event with no end time: `2:Space` presses at 2 s and releases at 2.1
        /// s.
        /// </summary>
        private const float TapSeconds = 0.1f;

        public static int Execute(string[] args)
        {
            float? seconds = null;
            var actions = new List<(float time, string text, Func<DemoScene, bool> apply)>();
            for (int i = 0; i < args.Length; i++)
            {
                // `--seconds` consumes the following argument; a trailing `--seconds` with no
                // value falls through to Parse, which rejects it because it has no colon.
                if (args[i] == "--seconds" && i + 1 < args.Length) { seconds = Num(args[++i]); continue; }
                // Any malformed event stops the run before the scene is built, with exit code 2,
                // the same code Program uses for a usage error.
                if (!Parse(args[i], actions)) { Console.WriteLine("bad event: " + args[i]); return 2; }
            }
            // Default run length is two seconds past the latest entry, stop times included, or 10
            // s with no events; for example `1:W 2-3.5:A` ends at 5.5 s.
            float end = seconds ?? (actions.Count > 0 ? actions.Max(a => a.time) + 2f : 10f);
            // List.Sort is not stable, so entries with equal times may fire in either order.
            actions.Sort((a, b) => a.time.CompareTo(b.time));

            EngineHost.EnterPlayMode();
            DemoScene scene = DemoScene.Build();
            RHCP_Helicopter heli = scene.Helicopter;
            heli.OnEngineStateChanged += s => Log("engine " + s);
            heli.OnCrashed += speed => Log(string.Format(CultureInfo.InvariantCulture, "crash at {0:0.0} m/s", speed));
            heli.OnRespawned += () => Log("respawn");
            heli.OnBoundaryEnter += zone => Log("boundary entered: " + zone.Type);

            // Events are applied after the frame that reaches their time (so the scene has
            // started before the first one) and take effect in the next frame.
            int next = 0;
            // The run is counted in fixed steps: at a 0.02 s step, 5.5 s rounds to 275 frames.
            int frames = (int)Math.Round(end / Time.fixedDeltaTime);
            for (int frame = 1; frame <= frames; frame++)
            {
                scene.Step();
                // The 1e-4 tolerance absorbs float drift in the accumulated clock, so an event at
                // 1.0 s is not pushed a frame late. Because next only moves forward, each action
                // fires exactly once, and several can fire in the same frame.
                for (; next < actions.Count && actions[next].time <= Time.time + 1e-4f; next++)
                    Log(actions[next].text + (actions[next].apply(scene) ? "" : " (no such active object)"));
                if (frame % 25 == 0) Console.WriteLine(Screen(scene));
            }
            return 0;
        }

        /// <summary>
        /// The time is right-aligned to six characters, e.g. `t=  1.50  respawn`.
        /// </summary>
        private static void Log(string text) => Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "t={0,6:0.00}  {1}", Time.time, text));

        /// <summary>Events: T:KEY, T-U:KEY, T:click:NAME, T:slide:NAME=V, T-U:drag:NAME=X,Y, T-U:mouse:DX,DY, T-U:look:DX,DY, T:scroll:V.</summary>
        private static bool Parse(string arg, List<(float, string, Func<DemoScene, bool>)> actions)
        {
            // Because the argument is split on ':', names and values cannot contain a colon. The
            // first part is a time or time range, and the second is a key or an event kind.
            string[] parts = arg.Split(':');
            if (parts.Length < 2) return false;
            string[] times = parts[0].Split('-');
            float start = Num(times[0]);
            // A leading '-' leaves an empty start that fails to parse, so start times cannot be
            // negative.
            float? stop = times.Length > 1 ? Num(times[1]) : (float?)null;
            if (float.IsNaN(start) || (stop.HasValue && float.IsNaN(stop.Value))) return false;
            // With exactly two parts the argument is a key event, matched case-insensitively
            // against the Input System's Key enum; `1.5-3:w` holds W from 1.5 s to 3 s.
            if (parts.Length == 2)
            {
                if (!Enum.TryParse(parts[1], true, out Key key) || key == Key.None) return false;
                actions.Add((start, "press " + key, s => { s.SetKey(key, true); return true; }));
                actions.Add((stop ?? start + TapSeconds, "release " + key, s => { s.SetKey(key, false); return true; }));
                return true;
            }
            // The third part is the target; any parts after it are ignored.
            string target = parts[2];
            switch (parts[1])
            {
                case "click":
                    actions.Add((start, "click " + target, s => s.Click(target)));
                    return true;
                case "slide":
                {
                    // Exactly one '=' is required, splitting the target into an object name and a
                    // value.
                    string[] kv = target.Split('=');
                    if (kv.Length != 2) return false;
                    float v = Num(kv[1]);
                    actions.Add((start, "slide " + target, s => s.Slide(kv[0], v)));
                    return true;
                }
                case "drag":
                {
                    string[] kv = target.Split('=');
                    string[] xy = kv.Length == 2 ? kv[1].Split(',') : new string[0];
                    // A drag needs an end time: the pointer goes down on the named object at the
                    // start and is released at the same point at the end.
                    if (xy.Length != 2 || !stop.HasValue) return false;
                    var point = new Vector2(Num(xy[0]), Num(xy[1]));
                    actions.Add((start, "drag " + target, s => s.DragStart(kv[0], point)));
                    actions.Add((stop.Value, "release " + kv[0], s => { s.DragEnd(kv[0], point); return true; }));
                    return true;
                }
                case "mouse":
                case "look":
                {
                    string[] xy = target.Split(',');
                    // A missing Y becomes NaN, so `mouse:5` is rejected by the same check as an
                    // unparsable number.
                    var delta = new Vector2(Num(xy[0]), xy.Length == 2 ? Num(xy[1]) : float.NaN);
                    if (float.IsNaN(delta.x) || float.IsNaN(delta.y) || !stop.HasValue) return false;
                    // Only `look` passes true to MoveMouse; the stop entry passes a zero delta
                    // with false for both kinds.
                    bool look = parts[1] == "look";
                    actions.Add((start, parts[1] + " " + target, s => { s.MoveMouse(delta, look); return true; }));
                    actions.Add((stop.Value, parts[1] + " stop", s => { s.MoveMouse(Vector2.zero, false); return true; }));
                    return true;
                }
                case "scroll":
                {
                    float v = Num(target);
                    if (float.IsNaN(v)) return false;
                    actions.Add((start, "scroll " + target, s => { s.Scroll(v); return true; }));
                    return true;
                }
            }
            // An unknown event kind is rejected.
            return false;
        }

        /// <summary>
        /// Uses the invariant culture so '0.5' parses the same under any locale; a failure comes
        /// back as NaN, which callers test for.
        /// </summary>
        private static float Num(string s) =>
            float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : float.NaN;

        /// <summary>One line read off the HUD's own texts and images, plus the rig's visible state.</summary>
        public static string Screen(DemoScene s)
        {
            // Each named TMP text is read through the scene's Get lookup.
            string T(string name) => s.Get<TMP_Text>(name).text;
            bool lowRpm = s.Find("LowRpmLamp").activeSelf;
            var panels = new List<string>();
            if (s.Find("ControlsPanelRoot").activeSelf) panels.Add("controls");
            if (s.Find("SettingsPanelRoot").activeSelf) panels.Add("settings");
            Vector2 dot = s.Get<RectTransform>("CyclicDot").anchoredPosition;
            // Net pedal is the right fill minus the left fill; for example, 0.3 right and 0 left
            // prints 0.30.
            float pedal = s.Get<Image>("PedalFillRight").fillAmount - s.Get<Image>("PedalFillLeft").fillAmount;
            Transform cam = s.Find("CameraRig").transform;
            // The format indices do not follow text order: 17–22 sit inside the line, so a new
            // field takes index 23. The collective fill is mapped from 0..1 to -1..1 (0.75 prints
            // 0.50).
            return string.Format(CultureInfo.InvariantCulture,
                "t={0,6:0.00} | IAS {1} {2} | AGL {3} MSL {4} {5} | HDG {6} | VS {7} {8} | ENG {9} | NR {10}% TQ {11}% | LOW RPM {12} | " +
                "CTRL col {17:0.00} ped {18:0.00} cyc ({19:0},{20:0}) | HUD {13} | CAM {14} hdg {21:000} dist {22:0.0} m | input {15} | panels {16}",
                Time.time, T("AirspeedDigits"), T("AirspeedUnit"), T("AglDigits"), T("MslDigits"), T("AltitudeUnit"),
                T("HeadingDigits"), T("VerticalSpeedDigits"), T("VerticalSpeedUnit"), T("EngineLabel"),
                T("RotorRpmDigits"), T("TorqueDigits"), lowRpm ? "ON" : "off", s.Hud.VisibleGroups, s.Cameras.CurrentMode,
                s.Helicopter.IsInputLocked ? "locked" : "live", panels.Count > 0 ? string.Join(",", panels) : "none",
                s.Get<Image>("CollectiveFill").fillAmount * 2f - 1f, pedal, dot.x, dot.y,
                cam.eulerAngles.y, Vector3.Distance(cam.position, s.Helicopter.transform.position));
        }
    }
}
