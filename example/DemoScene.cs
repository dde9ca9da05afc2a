/*
 * Builds the demo world in code: the ground, an out-of-bounds trigger, the helicopter and its
 * modules, the camera rig, the HUD and the demo overlays. Private serialized fields are filled
 * through reflection before each hierarchy is activated. Build must run first, because it creates
 * and registers every object later looked up by name and adds the virtual keyboard and mouse.
 * After that, callers drive the scene with SetKey, MoveMouse, Scroll, Click, Slide and the drag
 * calls, then advance it with Step or Run. Key and mouse state is held in fields and turned into
 * queued Input System state events, while UI presses go straight to the handler interfaces.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using QualeVo.RHCP;
using QualeVo.RHCP.Demo;
using QualeVo.RHCP.Mobile;
using QualeVo.RHCP.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace RHCP.Example
{
    /// <summary>
    /// The demo scene built in code, as a scene file would hold it, plus the host's devices:
    /// a keyboard fed by key presses, a mouse fed every frame it moves, and pointer events sent
    /// to named UI objects.
    /// Private serialized fields are set the way the scene would set them.
    /// </summary>
    public sealed class DemoScene
    {
        /// <summary>
        /// Filled by Make, so only objects created through Make can be found, inactive ones
        /// included. A repeated name replaces the earlier entry.
        /// </summary>
        private readonly Dictionary<string, GameObject> named = new Dictionary<string, GameObject>();
        /// <summary>
        /// A set, so holding an already held key adds nothing. SetKey sends the whole set each time
        /// because a keyboard state event carries every key, not a change.
        /// </summary>
        private readonly HashSet<Key> heldKeys = new HashSet<Key>();
        /// <summary>
        /// Persists across frames until MoveMouse is called again, so a move repeats on every Step.
        /// </summary>
        private Vector2 mouseMove;
        /// <summary>
        /// Lasts a single frame: Step clears it right after queuing it.
        /// </summary>
        private float mouseScroll;
        /// <summary>
        /// mouseChanged forces one state event even when the movement is zero, so a stop, a
        /// right-button change, a scroll or a drag start or end still reaches the device.
        /// </summary>
        private bool rightButtonHeld, mouseChanged;
        /// <summary>
        /// The left button stays held while the count is above zero, so two overlapping drags
        /// release it only when both have ended.
        /// </summary>
        private readonly HashSet<string> dragsHeld = new HashSet<string>(); // each holds the left button, as a touch would

        /// <summary>
        /// Each reference is filled during Build. Keyboard and Mouse come from the object
        /// initializer before any building starts.
        /// </summary>
        public RHCP_Helicopter Helicopter { get; private set; }
        public RHCP_InputManager Input { get; private set; }
        public RHCP_Engine Engine { get; private set; }
        public RHCP_Damage Damage { get; private set; }
        public RHCP_BoundaryZone Zone { get; private set; }
        public RHCP_CameraManager Cameras { get; private set; }
        public RHCP_HUDManager Hud { get; private set; }
        public RHCP_ControlsPanel ControlsPanel { get; private set; }
        public RHCP_SettingsPanel SettingsPanel { get; private set; }
        public RHCP_MobileControls MobileControls { get; private set; }
        public Keyboard Keyboard { get; private set; }
        public Mouse Mouse { get; private set; }

        /// <summary>The shipped actions asset, as the build output carries it.</summary>
        public static InputActionAsset LoadInputActions() =>
            InputActionAsset.FromJson(System.IO.File.ReadAllText(
                System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", "RHCP_InputActions.inputactions")));

        /// <summary>
        /// The order matters: the camera rig and HUD store Helicopter, and the demo UI reads Input,
        /// Damage, Cameras and Hud.Config, so each of these must already exist when those steps
        /// run.
        /// </summary>
        public static DemoScene Build()
        {
            // Registers fresh virtual devices with the Input System. SetKey and Step queue their
            // state events to these.
            var scene = new DemoScene { Keyboard = InputSystem.AddDevice<Keyboard>(), Mouse = InputSystem.AddDevice<Mouse>() };
            scene.BuildWorld();
            scene.BuildHelicopter();
            scene.BuildCameraRig();
            scene.BuildHud();
            scene.BuildDemoUi();
            return scene;
        }

        /// <summary>A named object of the scene, active or not.</summary>
        public GameObject Find(string name) => named.TryGetValue(name, out GameObject go) ? go : null;
        /// <summary>
        /// Find returns null for an unknown name, so calling Get with such a name throws on the
        /// GetComponent call.
        /// </summary>
        public T Get<T>(string name) => Find(name).GetComponent<T>();

        // ---- building ------------------------------------------------------------------------

        private void BuildWorld()
        {
            // The primitive comes with a MeshCollider, and it is not created through Make, so
            // Find("Ground") returns null.
            GameObject ground = GameObject.CreatePrimitive(PrimitiveType.Plane);
            ground.name = "Ground";
            // The plane primitive is 10 × 10 m, so a scale of 100 makes the field 1000 m square.
            ground.transform.localScale = new Vector3(100f, 1f, 100f);

            // An out-of-bounds ceiling slab from 40 m to 60 m above the field.
            GameObject zone = Make("OutOfBoundsZone", null);
            zone.transform.position = new Vector3(0f, 50f, 0f);
            var box = zone.AddComponent<BoxCollider>();
            // A trigger does not block the body, so the helicopter can fly into the slab and not
            // bounce off it.
            box.isTrigger = true;
            // Spans 400 m in both horizontal directions, centred on the origin, so ±200 m. The
            // height of 20 m around the 50 m centre gives the 40–60 m band.
            box.size = new Vector3(400f, 20f, 400f);
            Zone = zone.AddComponent<RHCP_BoundaryZone>();
        }

        private void BuildHelicopter()
        {
            GameObject root = Make("Helicopter", null);
            // Components added to an inactive object get no Awake or OnEnable. So every module
            // starts only on activation, after all its fields are set, as when a scene loads.
            root.SetActive(false);
            var body = root.AddComponent<BoxCollider>();
            // Together with the centre raised by 1 m, the 2 m tall box spans from the root's
            // origin up to 2 m, so the body rests on its pivot.
            body.size = new Vector3(2f, 2f, 6f);
            body.center = new Vector3(0f, 1f, 0f);
            Helicopter = root.AddComponent<RHCP_Helicopter>();
            Set(Helicopter, "flightConfig", ScriptableObject.CreateInstance<RHCP_FlightConfig>());
            GameObject pivot = Make("CockpitPivot", root.transform);
            // 1.4 m up and 1.5 m forward of the root.
            pivot.transform.localPosition = new Vector3(0f, 1.4f, 1.5f);
            Set(Helicopter, "cockpitCameraPivot", pivot.transform);

            Input = root.AddComponent<RHCP_InputManager>();
            Set(Input, "actionsAsset", LoadInputActions());
            // A fresh config holds the defaults, which per RHCP_InputConfig equal the provider's
            // fallbacks.
            Set(Input, "config", ScriptableObject.CreateInstance<RHCP_InputConfig>());

            Engine = root.AddComponent<RHCP_Engine>();
            // Cleared, so the scene starts with the engine not started on Awake.
            Set(Engine, "startOnAwake", false);

            // The main rotor sits 2.5 m up and spins about the up axis. The tail rotor sits 5 m
            // aft and 1.5 m up and spins about the sideways axis.
            AddRotor(root.transform, "MainRotor", new Vector3(0f, 2.5f, 0f), RHCP_RotorRole.Main, Vector3.up);
            AddRotor(root.transform, "TailRotor", new Vector3(0f, 1.5f, -5f), RHCP_RotorRole.Tail, Vector3.right);

            Damage = root.AddComponent<RHCP_Damage>();
            Set(Damage, "autoRespawnDelay", 3f);

            var audio = root.AddComponent<RHCP_Audio>();
            // Each name must match a field on RHCP_Audio, or Set throws MissingFieldException.
            foreach (string clip in new[] { "engineLoop", "rotorLoop", "startClip", "crashClip", "strainClip" })
                Set(audio, clip, AudioClip.Create(clip, 44100, 1, 44100, false)); // blank placeholder clips

            var vfx = root.AddComponent<RHCP_VFX>();
            // The exhaust field takes an array, while groundDust takes a single system.
            Set(vfx, "exhaust", new[] { Make("Exhaust", root.transform).AddComponent<ParticleSystem>() });
            Set(vfx, "groundDust", Make("GroundDust", root.transform).AddComponent<ParticleSystem>());
            // The explosion object is made at the scene root, not under the inactive helicopter,
            // so it is active from the start.
            Set(vfx, "crashExplosionPrefab", Make("CrashExplosion", null).AddComponent<ParticleSystem>());
            // Activating the root now runs Awake and OnEnable on every module with its fields
            // already filled.
            root.SetActive(true);
        }

        /// <summary>
        /// The blades object becomes spinningMesh and is named after the rotor, for example
        /// "MainRotorBlades".
        /// </summary>
        private void AddRotor(Transform parent, string name, Vector3 localPosition, RHCP_RotorRole role, Vector3 spinAxis)
        {
            GameObject go = Make(name, parent);
            go.transform.localPosition = localPosition;
            var rotor = go.AddComponent<RHCP_Rotor>();
            Set(rotor, "rotorRole", role);
            Set(rotor, "spinningMesh", Make(name + "Blades", go.transform).transform);
            Set(rotor, "spinAxis", spinAxis);
        }

        private void BuildCameraRig()
        {
            GameObject rig = Make("CameraRig", null);
            // Kept inactive for the same reason as the helicopter: the camera components wake only
            // after their fields are set.
            rig.SetActive(false);
            var cam = rig.AddComponent<Camera>();
            var chase = rig.AddComponent<RHCP_ChaseCamera>();
            var cockpit = rig.AddComponent<RHCP_CockpitCamera>();
            var orbit = rig.AddComponent<RHCP_OrbitCameraMode>();
            Cameras = rig.AddComponent<RHCP_CameraManager>();
            Set(Cameras, "target", Helicopter);
            Set(Cameras, "cam", cam);
            Set(Cameras, "chase", chase);
            Set(Cameras, "cockpit", cockpit);
            Set(Cameras, "orbit", orbit);
            Set(Cameras, "config", ScriptableObject.CreateInstance<RHCP_CameraConfig>());
            rig.SetActive(true);
        }

        private void BuildHud()
        {
            // One UI config is shared: the HUD gets it here, and the mobile controls later read it
            // back through Hud.Config.
            var uiConfig = ScriptableObject.CreateInstance<RHCP_UIConfig>();
            GameObject canvas = Ui("HUD", null, Vector2.zero, Vector2.zero);
            // Ui creates the canvas at zero size, and Stretch then anchors it to the full parent
            // rect.
            Stretch(canvas);
            canvas.SetActive(false);
            Hud = canvas.AddComponent<RHCP_HUDManager>();
            Set(Hud, "target", Helicopter);
            Set(Hud, "config", uiConfig);
            GameObject safe = Ui("SafeArea", canvas.transform, Vector2.zero, Vector2.zero);
            Stretch(safe);
            safe.AddComponent<RHCP_SafeArea>();
            // Every widget is placed under the safe-area object, not directly under the canvas.
            Transform t = safe.transform;

            // Positions are offsets from the parent's centre: airspeed sits 700 left, the
            // altimeter 700 right, and the engine group along the bottom at −400.
            var airspeed = Widget<RHCP_AirspeedWidget>(t, "AirspeedWidget", new Vector2(-700f, 0f), RHCP_HUDVisibilityGroup.Flight);
            Set(airspeed, "digits", Text("AirspeedDigits", airspeed.transform));
            Set(airspeed, "unitLabel", Text("AirspeedUnit", airspeed.transform));
            Set(airspeed, "tape", Rect("AirspeedTape", airspeed.transform));

            var altimeter = Widget<RHCP_AltimeterWidget>(t, "AltimeterWidget", new Vector2(700f, 0f), RHCP_HUDVisibilityGroup.Flight);
            Set(altimeter, "aglDigits", Text("AglDigits", altimeter.transform));
            Set(altimeter, "mslDigits", Text("MslDigits", altimeter.transform));
            Set(altimeter, "unitLabel", Text("AltitudeUnit", altimeter.transform));
            Set(altimeter, "tape", Rect("AltitudeTape", altimeter.transform));

            var horizon = Widget<RHCP_ArtificialHorizonWidget>(t, "ArtificialHorizonWidget", new Vector2(0f, -300f), RHCP_HUDVisibilityGroup.Flight);
            Set(horizon, "horizonCard", Rect("HorizonCard", horizon.transform));

            var compass = Widget<RHCP_CompassWidget>(t, "CompassWidget", new Vector2(0f, 450f), RHCP_HUDVisibilityGroup.Flight);
            Set(compass, "tape", Rect("CompassTape", compass.transform));
            Set(compass, "digits", Text("HeadingDigits", compass.transform));

            var engine = Widget<RHCP_EngineStateWidget>(t, "EngineStateWidget", new Vector2(-700f, -400f), RHCP_HUDVisibilityGroup.Engine);
            Set(engine, "lamp", Image("EngineLamp", engine.transform));
            Set(engine, "label", Text("EngineLabel", engine.transform));
            Set(engine, "spoolRing", Image("SpoolRing", engine.transform));

            var visualizer = Widget<RHCP_InputVisualizerWidget>(t, "InputVisualizerWidget", new Vector2(700f, -400f), RHCP_HUDVisibilityGroup.Flight);
            // The cyclic dot is a child of this 120 × 120 area, so it moves within that area's
            // rect.
            GameObject area = Ui("CyclicArea", visualizer.transform, Vector2.zero, new Vector2(120f, 120f));
            Set(visualizer, "cyclicArea", area.transform);
            Set(visualizer, "cyclicDot", Rect("CyclicDot", area.transform));
            Set(visualizer, "collectiveFill", Image("CollectiveFill", visualizer.transform));
            Set(visualizer, "pedalFillRight", Image("PedalFillRight", visualizer.transform));
            Set(visualizer, "pedalFillLeft", Image("PedalFillLeft", visualizer.transform));

            var rpm = Widget<RHCP_RotorRpmWidget>(t, "RotorRpmWidget", new Vector2(-500f, -400f), RHCP_HUDVisibilityGroup.Engine);
            Set(rpm, "gaugeFill", Image("RotorRpmFill", rpm.transform));
            Set(rpm, "digits", Text("RotorRpmDigits", rpm.transform));

            var torque = Widget<RHCP_TorqueWidget>(t, "TorqueWidget", new Vector2(-300f, -400f), RHCP_HUDVisibilityGroup.Engine);
            Set(torque, "gaugeFill", Image("TorqueFill", torque.transform));
            Set(torque, "digits", Text("TorqueDigits", torque.transform));

            var vsi = Widget<RHCP_VerticalSpeedWidget>(t, "VerticalSpeedWidget", new Vector2(850f, 0f), RHCP_HUDVisibilityGroup.Flight);
            Set(vsi, "digits", Text("VerticalSpeedDigits", vsi.transform));
            Set(vsi, "unitLabel", Text("VerticalSpeedUnit", vsi.transform));
            Set(vsi, "arrowIcon", Image("VerticalSpeedArrow", vsi.transform));

            var warning = Widget<RHCP_WarningWidget>(t, "WarningWidget", new Vector2(0f, 300f), RHCP_HUDVisibilityGroup.Warnings);
            GameObject lamp = Ui("LowRpmLamp", warning.transform, Vector2.zero, new Vector2(120f, 40f));
            // Find still returns the lamp while it is hidden, but Click refuses it until it is
            // active.
            lamp.SetActive(false); // authored hidden; the widget blinks it
            Set(warning, "lowRpmLamp", lamp);

            GameObject version = Ui("VersionLabel", t, new Vector2(0f, -520f), new Vector2(400f, 30f));
            // Both components are added while the canvas is inactive, so the label component first
            // runs with its text already present once the canvas activates.
            version.AddComponent<TextMeshProUGUI>();
            version.AddComponent<RHCP_VersionLabel>();
            canvas.SetActive(true);
        }

        private void BuildDemoUi()
        {
            GameObject canvas = Ui("DemoCanvas", null, Vector2.zero, Vector2.zero);
            Stretch(canvas);
            canvas.SetActive(false);

            var demo = Make("DemoController", canvas.transform).AddComponent<RHCP_DemoController>();
            // The demo controller shares the helicopter's input manager, damage module and HUD.
            Set(demo, "input", Input);
            Set(demo, "damage", Damage);
            Set(demo, "hud", Hud);

            // Mobile controls (forced on, as on a desktop test build).
            GameObject mobile = Make("MobileControls", canvas.transform);
            MobileControls = mobile.AddComponent<RHCP_MobileControls>();
            GameObject controlsRoot = Ui("MobileControlsRoot", mobile.transform, Vector2.zero, Vector2.zero);
            Stretch(controlsRoot);
            // The cyclic zone sits lower right and the collective zone on the left. Each drag call
            // targets these zone objects by name.
            GameObject cyclicZone = Ui("OnScreenCyclic", controlsRoot.transform, new Vector2(650f, -250f), new Vector2(400f, 400f));
            var cyclic = cyclicZone.AddComponent<RHCP_OnScreenCyclic>();
            Set(cyclic, "stickBase", Rect("CyclicBase", cyclicZone.transform));
            Set(cyclic, "knob", Rect("CyclicKnob", cyclicZone.transform));
            GameObject collectiveZone = Ui("OnScreenCollective", controlsRoot.transform, new Vector2(-800f, -200f), new Vector2(150f, 300f));
            var collective = collectiveZone.AddComponent<RHCP_OnScreenCollective>();
            Set(collective, "handle", Rect("CollectiveHandle", collectiveZone.transform));
            GameObject pedalZone = Ui("OnScreenPedals", controlsRoot.transform, new Vector2(0f, -450f), new Vector2(300f, 100f));
            var pedals = pedalZone.AddComponent<RHCP_OnScreenPedals>();
            Set(pedals, "handle", Rect("PedalHandle", pedalZone.transform));
            GameObject bounce = Ui("TouchBounceButton", controlsRoot.transform, new Vector2(-800f, 200f), new Vector2(80f, 80f));
            bounce.AddComponent<Button>();
            bounce.AddComponent<RHCP_TouchBounce>();
            // forceShow keeps the controls visible even on hardware without touch.
            Set(MobileControls, "forceShow", true);
            Set(MobileControls, "controlsRoot", controlsRoot.transform);
            Set(MobileControls, "config", Hud.Config);
            // The cyclic and pedal zones go into the fade groups, while the collective gets its
            // own sticky group. Each CanvasGroup is added to the zone object itself.
            Set(MobileControls, "fadeGroups", new[] { cyclicZone.AddComponent<CanvasGroup>(), pedalZone.AddComponent<CanvasGroup>() });
            Set(MobileControls, "stickyGroup", collectiveZone.AddComponent<CanvasGroup>());

            // Controls cheat-sheet: a "?" button and a panel that shows on the first run.
            GameObject controls = Make("ControlsPanel", canvas.transform);
            ControlsPanel = controls.AddComponent<RHCP_ControlsPanel>();
            // The panel root is a sibling under the canvas, not a child of the ControlsPanel
            // object. It starts hidden, so Click on its buttons returns false until the panel is
            // shown.
            GameObject controlsRootPanel = Ui("ControlsPanelRoot", canvas.transform, Vector2.zero, new Vector2(900f, 600f));
            controlsRootPanel.SetActive(false);
            Set(ControlsPanel, "panelRoot", controlsRootPanel);
            Set(ControlsPanel, "input", Input);
            Set(ControlsPanel, "toggleButton", LabeledButton("HelpButton", canvas.transform, new Vector2(900f, 500f), "?"));
            Set(ControlsPanel, "closeButton", LabeledButton("CloseButton", controlsRootPanel.transform, new Vector2(420f, 270f), "X"));
            // The backdrop is a button with an empty label.
            Set(ControlsPanel, "backdropButton", LabeledButton("Backdrop", controlsRootPanel.transform, new Vector2(0f, -270f), ""));

            // Settings overlay.
            GameObject settings = Make("SettingsPanel", canvas.transform);
            SettingsPanel = settings.AddComponent<RHCP_SettingsPanel>();
            // Like the controls panel root, this starts hidden, so every settings control below
            // stays unclickable and unslidable until the panel opens.
            GameObject panel = Ui("SettingsPanelRoot", canvas.transform, Vector2.zero, new Vector2(800f, 700f));
            panel.SetActive(false);
            Transform p = panel.transform;
            Set(SettingsPanel, "panelRoot", panel);
            Set(SettingsPanel, "input", Input);
            Set(SettingsPanel, "cameraManager", Cameras);
            Set(SettingsPanel, "hud", Hud);
            Set(SettingsPanel, "mobileControls", MobileControls);
            Set(SettingsPanel, "controlsPanel", ControlsPanel);
            // Rows stack by local y, 60 apart, from 300 at the top down to −180. The controls and
            // close buttons sit at −300.
            Set(SettingsPanel, "invertPitchToggle", RestyledToggle("InvertPitchToggle", p, 300f));
            Slider sensitivity = Slider("CyclicSensitivitySlider", p, 240f);
            // This range matches RHCP_InputManager.SetCyclicSensitivity's clamp of 0.5–2.
            sensitivity.minValue = 0.5f;
            sensitivity.maxValue = 2f;
            Set(SettingsPanel, "cyclicSensitivitySlider", sensitivity);
            Set(SettingsPanel, "cyclicSensitivityValueLabel", Text("CyclicSensitivityValue", p));
            Set(SettingsPanel, "cockpitViewToggle", RestyledToggle("CockpitViewToggle", p, 180f));
            Set(SettingsPanel, "qualitySlider", Slider("QualitySlider", p, 120f));
            Set(SettingsPanel, "qualityLabel", Text("QualityLabel", p));
            Set(SettingsPanel, "qualityDecButton", LabeledButton("QualityDecButton", p, new Vector2(-200f, 60f), "-"));
            Set(SettingsPanel, "qualityIncButton", LabeledButton("QualityIncButton", p, new Vector2(200f, 60f), "+"));
            var dots = new Image[4];
            // Named QualityDot0 to QualityDot3.
            for (int i = 0; i < dots.Length; i++) dots[i] = Image("QualityDot" + i, p);
            Set(SettingsPanel, "qualityDots", dots);
            Set(SettingsPanel, "controlScaleSlider", Slider("ControlScaleSlider", p, 0f));
            Set(SettingsPanel, "controlScaleValueLabel", Text("ControlScaleValue", p));
            GameObject row = Ui("MobileControlsRow", p, new Vector2(0f, -60f), new Vector2(700f, 50f));
            Set(SettingsPanel, "mobileControlsRow", row);
            // The toggle is a child of the row at local y 0, so the row object carries it.
            Set(SettingsPanel, "mobileControlsToggle", RestyledToggle("MobileControlsToggle", row.transform, 0f));
            Set(SettingsPanel, "metricUnitsToggle", RestyledToggle("MetricUnitsToggle", p, -120f));
            Set(SettingsPanel, "lockCursorToggle", RestyledToggle("LockCursorToggle", p, -180f));
            Set(SettingsPanel, "controlsButton", LabeledButton("ControlsButton", p, new Vector2(-150f, -300f), "Controls"));
            Set(SettingsPanel, "closeButton", LabeledButton("SettingsCloseButton", p, new Vector2(150f, -300f), "Close"));
            canvas.SetActive(true);
        }

        /// <summary>
        /// Each widget is a 160 × 200 UI object carrying T, with its visibility group written into
        /// the "group" field.
        /// </summary>
        private T Widget<T>(Transform parent, string name, Vector2 position, RHCP_HUDVisibilityGroup group) where T : RHCP_HUDWidget
        {
            var widget = Ui(name, parent, position, new Vector2(160f, 200f)).AddComponent<T>();
            Set(widget, "group", group);
            return widget;
        }

        private Button LabeledButton(string name, Transform parent, Vector2 position, string label)
        {
            // The label text object is a child named after the button plus "Label", for example
            // "HelpButtonLabel". The hover component is added after the label exists.
            GameObject go = Ui(name, parent, position, new Vector2(160f, 50f));
            go.AddComponent<Image>();
            var button = go.AddComponent<Button>();
            Text(name + "Label", go.transform).text = label;
            go.AddComponent<RHCP_HoverButtonText>();
            return button;
        }

        private Toggle RestyledToggle(string name, Transform parent, float y)
        {
            // Every toggle sits at x 250 and is 60 × 32. Its knob and track are child images named
            // after it plus "Knob" and "Track".
            GameObject go = Ui(name, parent, new Vector2(250f, y), new Vector2(60f, 32f));
            var toggle = go.AddComponent<Toggle>();
            var restyle = go.AddComponent<RHCP_RestyledToggle>();
            Image knob = Image(name + "Knob", go.transform);
            Set(restyle, "knobTransform", knob.rectTransform);
            Set(restyle, "knobImage", knob);
            Set(restyle, "activeTrackImage", Image(name + "Track", go.transform));
            return toggle;
        }

        private Slider Slider(string name, Transform parent, float y) =>
            Ui(name, parent, new Vector2(100f, y), new Vector2(300f, 30f)).AddComponent<Slider>();

        /// <summary>
        /// Default sizes differ by kind: text is 160 × 40, image 40 × 40, and a bare rect 40 × 400.
        /// </summary>
        private TMP_Text Text(string name, Transform parent) => Ui(name, parent, Vector2.zero, new Vector2(160f, 40f)).AddComponent<TextMeshProUGUI>();
        private Image Image(string name, Transform parent) => Ui(name, parent, Vector2.zero, new Vector2(40f, 40f)).AddComponent<Image>();
        private RectTransform Rect(string name, Transform parent) => (RectTransform)Ui(name, parent, Vector2.zero, new Vector2(40f, 400f)).transform;

        /// <summary>
        /// Passing RectTransform to the GameObject constructor makes the transform a RectTransform
        /// from creation, so these casts hold. Its anchors default to the parent's centre, so
        /// position is an offset from that centre.
        /// </summary>
        private GameObject Ui(string name, Transform parent, Vector2 position, Vector2 size)
        {
            GameObject go = Make(name, parent, typeof(RectTransform));
            var rt = (RectTransform)go.transform;
            rt.anchoredPosition = position;
            rt.sizeDelta = size;
            return go;
        }

        private static void Stretch(GameObject go)
        {
            // With anchors at 0 and 1 and a zero sizeDelta, the rect exactly matches its parent.
            var rt = (RectTransform)go.transform;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.sizeDelta = Vector2.zero;
            rt.anchoredPosition = Vector2.zero;
        }

        private GameObject Make(string name, Transform parent, params Type[] components)
        {
            var go = new GameObject(name, components);
            // worldPositionStays is false, so local position, rotation and scale are kept as
            // authored rather than adjusted to preserve the world pose.
            if (parent != null) go.transform.SetParent(parent, false);
            // Every object passes through here, so this is where the name registry is filled.
            named[name] = go;
            return go;
        }

        /// <summary>Sets a serialized field, as the scene file would.</summary>
        public static void Set(object target, string field, object value)
        {
            // DeclaredOnly with NonPublic cannot see a base type's private fields through a
            // derived type. So the loop checks each type up the chain for a field it declares
            // itself, and the first match wins.
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (f == null) continue;
                // A value of the wrong type makes SetValue throw.
                f.SetValue(target, value);
                return;
            }
            // Reached only when no type in the chain declares the field.
            throw new MissingFieldException(target.GetType().Name, field);
        }

        // ---- devices ---------------------------------------------------------------------------

        /// <summary>Holds or releases a key; the keyboard's whole state is queued for the next frame.</summary>
        public void SetKey(Key key, bool down)
        {
            if (down) heldKeys.Add(key); else heldKeys.Remove(key);
            var keys = new Key[heldKeys.Count];
            heldKeys.CopyTo(keys);
            // The state lists every key pressed. Any key not in the set reads as released once the
            // event is processed.
            InputSystem.QueueStateEvent(Keyboard, new KeyboardState(keys));
        }

        /// <summary>The mouse moves by <paramref name="perFrame"/> every frame from now on (zero stops it), with the right button held or not.</summary>
        public void MoveMouse(Vector2 perFrame, bool rightButton)
        {
            mouseMove = perFrame;
            rightButtonHeld = rightButton;
            // Marks a change so that Step sends an event even when perFrame is zero, which lets a
            // stop or a right-button change go through.
            mouseChanged = true;
        }

        /// <summary>One frame of scroll.</summary>
        public void Scroll(float amount)
        {
            mouseScroll = amount;
            // Step sends this once and then resets it to 0.
            mouseChanged = true;
        }

        /// <summary>One frame: the mouse's state is queued first while it moves or has changed.</summary>
        public void Step()
        {
            // Mouse delta does not carry over between frames, so steady movement needs a fresh
            // event every frame. For example, after MoveMouse((5, 0), false), each Step queues a
            // delta of (5, 0).
            if (mouseChanged || mouseMove != Vector2.zero)
            {
                // The left button mirrors any active drag, and the right button mirrors
                // MoveMouse's flag.
                var state = new MouseState { delta = mouseMove, scroll = new Vector2(0f, mouseScroll) }
                    .WithButton(MouseButton.Left, dragsHeld.Count > 0).WithButton(MouseButton.Right, rightButtonHeld);
                InputSystem.QueueStateEvent(Mouse, state);
                // Scroll and the change flag reset only after an event is queued, so a scroll
                // never repeats.
                mouseScroll = 0f;
                mouseChanged = false;
            }
            EngineHost.Step();
        }

        public void Run(float seconds)
        {
            // The step count is seconds divided by the fixed step, rounded to even. With 0.02 s,
            // Run(1) takes 50 steps, while Run(0.01) gives 0.5, which rounds to 0 and takes no
            // step. Negative times also take no step.
            for (int i = (int)Math.Round(seconds / Time.fixedDeltaTime); i > 0; i--) Step();
        }

        /// <summary>Pointer enter, down, up, click and exit on an active object, as the event system sends them.</summary>
        public bool Click(string name)
        {
            GameObject go = Find(name);
            if (go == null || !go.activeInHierarchy) return false;
            // All five events share one data object, placed at the world position of the object's
            // pivot.
            PointerEventData e = PointerAt(go, Vector2.zero);
            // Each event is routed on its own, so different events can reach different objects up
            // the hierarchy.
            Send<IPointerEnterHandler>(go, h => h.OnPointerEnter(e));
            Send<IPointerDownHandler>(go, h => h.OnPointerDown(e));
            Send<IPointerUpHandler>(go, h => h.OnPointerUp(e));
            Send<IPointerClickHandler>(go, h => h.OnPointerClick(e));
            Send<IPointerExitHandler>(go, h => h.OnPointerExit(e));
            return true;
        }

        public bool Slide(string name, float value)
        {
            GameObject go = Find(name);
            if (go == null || !go.activeInHierarchy) return false;
            // The Slider setter clamps the value to the slider's range and notifies listeners when
            // the value changes. For example, 3 on the sensitivity slider ends at 2.
            go.GetComponent<Slider>().value = value;
            return true;
        }

        /// <summary>Presses an on-screen control at its centre and drags it to its local point.</summary>
        public bool DragStart(string name, Vector2 localPoint)
        {
            GameObject go = Find(name);
            if (go == null || !go.activeInHierarchy) return false;
            // The rect's centre in local space, which is (0, 0) for a centre-pivoted zone. The
            // press lands there, and a single drag then moves to localPoint.
            Vector2 centre = ((RectTransform)go.transform).rect.center;
            PointerEventData down = PointerAt(go, centre);
            Send<IPointerDownHandler>(go, h => h.OnPointerDown(down));
            PointerEventData drag = PointerAt(go, localPoint);
            Send<IDragHandler>(go, h => h.OnDrag(drag));
            // Add returns false for a name already held, so the change flag is set only when the
            // held set actually changes.
            mouseChanged |= dragsHeld.Add(name);
            return true;
        }

        /// <summary>
        /// The object's active state is not checked, and an unknown name returns quietly. Only
        /// pointer-up is sent, and the left button is released on the next Step once no drag
        /// remains.
        /// </summary>
        public void DragEnd(string name, Vector2 localPoint)
        {
            GameObject go = Find(name);
            if (go == null) return;
            PointerEventData up = PointerAt(go, localPoint);
            Send<IPointerUpHandler>(go, h => h.OnPointerUp(up));
            mouseChanged |= dragsHeld.Remove(name);
        }

        /// <summary>
        /// The position is the world-space point that TransformPoint gives for the local point.
        /// </summary>
        private static PointerEventData PointerAt(GameObject go, Vector2 local) =>
            new PointerEventData { position = go.transform.TransformPoint(local) };

        // The event goes to the first object up the hierarchy that handles it.
        private static void Send<T>(GameObject go, Action<T> call) where T : class
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                T[] handlers = t.gameObject.GetComponents<T>();
                if (handlers.Length == 0) continue;
                // Every handler on the first object that has any is called, except disabled
                // Behaviours, which are skipped. Handlers that are not Behaviours are always
                // called. If all handlers there are disabled, nothing runs, and the search still
                // stops at that object.
                foreach (T h in handlers) if (!(h is Behaviour b) || b.isActiveAndEnabled) call(h);
                return;
            }
        }
    }
}
