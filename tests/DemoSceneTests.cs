/*
 * These tests drive the example demo scene end to end. The constructor builds a fresh scene and
 * runs it briefly. Each test then acts through the scene's helpers: clicks, drags, slider moves
 * and key taps. It reads results back from widget text, GameObject activity, transforms,
 * PlayerPrefs and the helicopter's public state. Time advances only through scene.Run, which hides
 * WorldTest's Run so that each frame gets the scene's mouse feed first. Saved choices from one
 * test's PlayerPrefs survive EngineHost.Reset, and the last test relies on that.
 */
using QualeVo.RHCP;
using QualeVo.RHCP.Demo;
using QualeVo.RHCP.UI;
using RHCP.Example;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace RHCP.Tests
{
    /// <summary>One test per UI and demo job (JOBS.md 10-16), through the example host's demo scene.</summary>
    public class DemoSceneTests : WorldTest
    {
        /// <summary>
        /// xUnit creates a new test-class instance for each fact, so each test gets its own scene
        /// and never sees another test's clicks or key states.
        /// </summary>
        private readonly DemoScene scene;

        // Built in the constructor, after the base class has reset the world, and started.
        public DemoSceneTests()
        {
            scene = DemoScene.Build();
            // Running a tenth of a second here means every test starts after the scene has
            // stepped, with the first-run controls panel already shown.
            Run(0.1f);
        }

        private string Text(string name) => scene.Get<TMP_Text>(name).text;

        // Frames go through the scene, which feeds its mouse before each one.
        private new void Run(float seconds) => scene.Run(seconds);

        private void Tap(Key key)
        {
            scene.SetKey(key, true);
            Run(0.1f);
            // The release comes one run after the press, so handlers that act on the press edge
            // see the key down for a whole run before it goes up again.
            scene.SetKey(key, false);
            Run(0.1f);
        }

        [Fact]
        public void Hud_WidgetsShowTelemetryInTheChosenUnitsAndGroups()
        {
            Run(0.1f);
            Assert.Equal("OFF", Text("EngineLabel"));
            Assert.Equal("kts", Text("AirspeedUnit"));
            // Imperial units are active here: 1 m × 3.28 ≈ 3.3 ft, shown in whole digits as 3. The
            // same height reads 1 after the switch to metric below.
            Assert.Equal("3", Text("AglDigits")); // centre of mass 1 m over the ground
            // The heading is zero-padded to three digits, so a heading of zero shows as 000.
            Assert.Equal("000", Text("HeadingDigits"));

            // A LOW RPM lamp left lit (as in a prefab) goes out when the widget binds a helicopter.
            scene.Hud.SetTarget(null);
            scene.Find("LowRpmLamp").SetActive(true);
            scene.Hud.SetTarget(scene.Helicopter);
            Run(0.1f);
            Assert.False(scene.Find("LowRpmLamp").activeSelf);

            scene.Engine.StartEngine();
            Run(1f);
            Assert.Equal("START", Text("EngineLabel"));
            Assert.True(scene.Find("SpoolRing").activeSelf);
            // After another 7 s the total passes the engine's startup time, so the label reads RUN
            // and the spool ring hides again.
            Run(7f);
            Assert.Equal("RUN", Text("EngineLabel"));
            Assert.False(scene.Find("SpoolRing").activeSelf);
            // The rotor RPM is shown in whole digits from 98 up to 100. The range allows a little
            // below 100, since the governor may droop.
            Assert.InRange(int.Parse(Text("RotorRpmDigits")), 98, 100);

            scene.Hud.Units = RHCP_UnitSystem.Metric;
            // A change of units shows only after a frame, so a run comes before these asserts.
            // SetVisibleGroups below is checked with no run in between.
            Run(0.1f);
            Assert.Equal("km/h", Text("AirspeedUnit"));
            Assert.Equal("1", Text("AglDigits"));
            Assert.Equal("m/s", Text("VerticalSpeedUnit"));

            scene.Hud.SetVisibleGroups(RHCP_HUDVisibilityGroup.Engine);
            Assert.False(scene.Find("AirspeedWidget").activeSelf);
            Assert.True(scene.Find("EngineStateWidget").activeSelf);
        }

        [Fact]
        public void UiHelpers_VersionLabelSafeAreaAndTouchBounce()
        {
            Run(0.1f);
            Assert.Equal("RHCP 2.0.0 · ValvoLor Games", Text("VersionLabel"));

            // The screen is 1920 × 1080 and the safe rect is (96, 0, 1728, 1026). Horizontally
            // that gives 96 / 1920 = 0.05 and (96 + 1728) / 1920 = 0.95. The top is 1026 / 1080 =
            // 0.95, and the bottom stays at 0.
            EngineHost.SetScreen(1920, 1080, new Rect(96f, 0f, 1728f, 1026f));
            Run(0.1f);
            var safe = (RectTransform)scene.Find("SafeArea").transform;
            Assert.Equal(0.05f, safe.anchorMin.x, 4);
            Assert.Equal(0.95f, safe.anchorMax.x, 4);
            Assert.Equal(0.95f, safe.anchorMax.y, 4);

            Transform button = scene.Find("TouchBounceButton").transform;
            // A pointer held on the button shrinks it to 0.9 within half a second, and the release
            // brings it back to 1. Both are compared to two decimals.
            scene.DragStart("TouchBounceButton", Vector2.zero);
            Run(0.5f);
            Assert.Equal(0.9f, button.localScale.x, 2);
            scene.DragEnd("TouchBounceButton", Vector2.zero);
            Run(0.5f);
            Assert.Equal(1f, button.localScale.x, 2);
        }

        [Fact]
        public void MobileControls_DragsFlyTheHelicopterFadeWhenIdleAndFreeTheCursor()
        {
            // On a first run the controls panel locks input, so it is closed before any drag is
            // expected to reach the helicopter.
            scene.Click("CloseButton");
            // The offsets are picked to give half travel on each axis: 45 right on the cyclic, 65
            // up on the collective and 60 left on the pedals. They read as 0.5, 0.5 and -0.5.
            scene.DragStart("OnScreenCyclic", new Vector2(45f, 0f));
            scene.DragStart("OnScreenCollective", new Vector2(0f, 65f));
            scene.DragStart("OnScreenPedals", new Vector2(-60f, 0f));
            Run(0.1f);
            Assert.Equal(0.5f, scene.Helicopter.Cyclic.x, 3);
            Assert.Equal(0.5f, scene.Helicopter.Collective, 3);
            Assert.Equal(-0.5f, scene.Helicopter.Pedal, 3);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);

            scene.DragEnd("OnScreenCyclic", new Vector2(45f, 0f));
            scene.DragEnd("OnScreenCollective", new Vector2(0f, 65f));
            scene.DragEnd("OnScreenPedals", new Vector2(-60f, 0f));
            // After 4 s with no touch, the cyclic has recentred and the pads have faded to their
            // idle alpha. That alpha differs per control: 0.45 for the cyclic and 0.6 for the
            // collective.
            Run(4f);
            Assert.Equal(0f, scene.Helicopter.Cyclic.x, 3);
            Assert.Equal(0.5f, scene.Helicopter.Collective, 3); // the collective lever stays where it was left
            Assert.Equal(0.45f, scene.Get<CanvasGroup>("OnScreenCyclic").alpha, 3);
            Assert.Equal(0.6f, scene.Get<CanvasGroup>("OnScreenCollective").alpha, 3);

            scene.MobileControls.SetScale(QualeVo.RHCP.Mobile.RHCP_ControlScale.Large);
            // The scale applies with no frame run, and Large maps to 1.2.
            Assert.Equal(1.2f, scene.Find("MobileControlsRoot").transform.localScale.x);
        }

        [Fact]
        public void DemoController_RestartRespawnsAndHTogglesTheHud()
        {
            scene.Click("CloseButton");
            Run(0.1f);
            // The helicopter is moved well away so that the R tap can be seen to bring it back
            // within 0.5 m of the origin.
            scene.Helicopter.transform.position = new Vector3(40f, 20f, 0f);
            Tap(Key.R);
            Assert.True(scene.Helicopter.transform.position.magnitude < 0.5f);

            // Each H tap flips the HUD between no groups and all groups.
            Tap(Key.H);
            Assert.Equal(RHCP_HUDVisibilityGroup.None, scene.Hud.VisibleGroups);
            Tap(Key.H);
            Assert.Equal(RHCP_HUDVisibilityGroup.All, scene.Hud.VisibleGroups);
        }

        [Fact]
        public void ControlsPanel_ShowsOnFirstRunLocksInputUntilClosed()
        {
            Run(0.1f);
            Assert.True(scene.Find("ControlsPanelRoot").activeSelf);
            Assert.True(scene.Helicopter.IsInputLocked);
            // While the panel is open, the C key does not change the camera, so the mode stays
            // Chase.
            scene.SetKey(Key.C, true);
            Run(0.1f);
            Assert.Equal(RHCP_CameraManager.Mode.Chase, scene.Cameras.CurrentMode); // camera locked too

            Assert.True(scene.Click("CloseButton"));
            Assert.False(scene.Find("ControlsPanelRoot").activeSelf);
            Assert.False(scene.Helicopter.IsInputLocked);
            // The saved flag of 1 is what lets a later start skip the panel, as the end of the
            // settings test checks.
            Assert.Equal(1, PlayerPrefs.GetInt("RHCP_ControlsShown"));

            Assert.True(scene.Click("HelpButton"));
            Assert.True(scene.Helicopter.IsInputLocked);
            // A click on the backdrop closes the panel just as the close button does.
            Assert.True(scene.Click("Backdrop"));
            Assert.False(scene.Find("ControlsPanelRoot").activeSelf);
        }

        [Fact]
        public void SettingsPanel_OpensOnEscapeAppliesAndSavesEachChoice()
        {
            scene.Click("CloseButton");
            // Escape opens the settings panel, and the panel locks flight input as the controls
            // panel does.
            Tap(Key.Escape);
            Assert.True(scene.Find("SettingsPanelRoot").activeSelf);
            Assert.True(scene.Helicopter.IsInputLocked);

            scene.Click("InvertPitchToggle");
            Assert.True(scene.Input.EffectiveInvertCyclicPitch);
            Assert.Equal(1, PlayerPrefs.GetInt("RHCP_InvertPitch"));
            // Each control applies and saves as soon as it is used. A sensitivity of 2 shows as
            // 200%.
            scene.Slide("CyclicSensitivitySlider", 2f);
            Assert.Equal(2f, scene.Input.EffectiveMouseCyclicSensitivity);
            Assert.Equal("200%", Text("CyclicSensitivityValue"));
            scene.Click("MetricUnitsToggle");
            Assert.Equal(RHCP_UnitSystem.Metric, scene.Hud.Units);
            scene.Click("CockpitViewToggle");
            Assert.Equal(RHCP_CameraManager.Mode.Cockpit, scene.Cameras.CurrentMode);
            scene.Click("QualityDecButton");
            // One step down from the starting level lands on level 4, whose label is Very High.
            Assert.Equal(4, QualitySettings.GetQualityLevel());
            Assert.Equal("Very High", Text("QualityLabel"));
            scene.Slide("ControlScaleSlider", 0f);
            // At the slider's lowest position the label shows 50% and the control root scales to
            // 0.85.
            Assert.Equal(0.85f, scene.Find("MobileControlsRoot").transform.localScale.x);
            Assert.Equal("50%", Text("ControlScaleValue"));
            scene.Click("LockCursorToggle");
            // One click saves 0, so the cursor-lock toggle started out on.
            Assert.Equal(0, PlayerPrefs.GetInt("RHCP_LockCursor"));

            Tap(Key.Escape);
            Assert.False(scene.Find("SettingsPanelRoot").activeSelf);
            Assert.False(scene.Helicopter.IsInputLocked);
            Tap(Key.Escape);
            // Escape reopens the settings panel, and the Controls button then swaps it for the
            // controls panel.
            scene.Click("ControlsButton");
            Assert.False(scene.Find("SettingsPanelRoot").activeSelf);
            Assert.True(scene.Find("ControlsPanelRoot").activeSelf);

            // A new start on the same data path: the saved choices are in force at once.
            EngineHost.Reset();
            // A rebuilt scene must be back in play mode before DemoScene.Build. The PlayerPrefs
            // written above are still there, so metric units, the inverted pitch and the skipped
            // controls panel apply from the first run.
            EngineHost.EnterPlayMode();
            DemoScene again = DemoScene.Build();
            again.Run(0.1f);
            Assert.Equal(RHCP_UnitSystem.Metric, again.Hud.Units);
            Assert.True(again.Input.EffectiveInvertCyclicPitch);
            Assert.False(again.Find("ControlsPanelRoot").activeSelf);
            Assert.False(again.Helicopter.IsInputLocked);
        }

        [Fact]
        public void HoverTextTintsAndRestyledToggleMovesItsKnob()
        {
            Run(0.1f);
            var hover = scene.Get<RHCP_HoverButtonText>("CloseButton");
            TMP_Text label = scene.Get<TMP_Text>("CloseButtonLabel");
            Color normal = label.color;
            // Pointer enter sets the label to the fixed hover colour, and pointer exit restores
            // whatever colour the label had before.
            hover.OnPointerEnter(new PointerEventData());
            Assert.Equal((Color)new Color32(21, 17, 10, 255), label.color);
            hover.OnPointerExit(new PointerEventData());
            Assert.Equal(normal, label.color);

            scene.Click("CloseButton");
            Tap(Key.Escape);
            // The knob of the restyled toggle sits at x = 3 when off and at x = 29 when on. The
            // track shows only while the toggle is on, and the knob takes the same colour as the
            // hover text.
            var knob = scene.Get<RectTransform>("MetricUnitsToggleKnob");
            Assert.Equal(3f, knob.anchoredPosition.x);
            Assert.False(scene.Find("MetricUnitsToggleTrack").activeSelf);
            scene.Click("MetricUnitsToggle");
            Assert.Equal(29f, knob.anchoredPosition.x);
            Assert.True(scene.Find("MetricUnitsToggleTrack").activeSelf);
            Assert.Equal((Color)new Color32(21, 17, 10, 255), scene.Get<Image>("MetricUnitsToggleKnob").color);
        }
    }
}
