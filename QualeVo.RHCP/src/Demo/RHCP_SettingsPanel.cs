/*
 * Settings panel that restores saved player settings, applies them to the input, camera, HUD,
 * quality and touch-control systems, and saves later changes to PlayerPrefs. Start sets the slider
 * ranges, loads every saved value and syncs each widget without raising events, then wires the
 * change listeners, so loading never writes anything back. Opening the panel takes Flight and
 * Camera locks from the input manager, and closing it releases them. An optional "OpenSettings"
 * action in the "Demo" map of the input manager's asset opens or closes the panel.
 */
using QualeVo.RHCP.Mobile;
using QualeVo.RHCP.UI;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace QualeVo.RHCP.Demo
{
    [AddComponentMenu("ValvoLor Games/RHCP/Demo/Settings Panel")]
    public sealed class RHCP_SettingsPanel : MonoBehaviour
    {
        /// <summary>
        /// PlayerPrefs keys, shared by the load and save paths; renaming one makes the panel lose
        /// values already saved under the old name.
        /// </summary>
        private const string KeyInvertPitch = "RHCP_InvertPitch";
        private const string KeyCyclicSensitivity = "RHCP_CyclicSensitivity";
        private const string KeyQuality = "RHCP_QualityLevel";
        private const string KeyUnits = "RHCP_Units";
        private const string KeyLockCursor = "RHCP_LockCursor";

        [Header("Targets")]
        [Tooltip("Content root toggled on/off. Hidden by default.")]
        [SerializeField] private GameObject panelRoot;
        [Tooltip("Input manager whose Flight lock is acquired while the panel is open and whose invert/sensitivity settings the panel writes.")]
        [SerializeField] private RHCP_InputManager input;
        [Tooltip("Camera manager switched between cockpit and chase by the view toggle.")]
        [SerializeField] private RHCP_CameraManager cameraManager;
        [Tooltip("HUD manager whose display units the metric/aviation toggle drives.")]
        [SerializeField] private RHCP_HUDManager hud;
        [Tooltip("Optional — only present on touch builds.")]
        [SerializeField] private RHCP_MobileControls mobileControls;
        [Tooltip("Optional — the in-game controls cheat-sheet, re-opened by the Controls button below.")]
        [SerializeField] private RHCP_ControlsPanel controlsPanel;

        [Header("Controls")]
        [Tooltip("Toggle that inverts cyclic pitch (mouse/stick Y).")]
        [SerializeField] private Toggle invertPitchToggle;
        [Tooltip("Cyclic sensitivity multiplier slider (0.5 … 2.0).")]
        [SerializeField] private Slider cyclicSensitivitySlider;
        [Tooltip("Camera view toggle: on = cockpit, off = chase.")]
        [SerializeField] private Toggle cockpitViewToggle;
        [Tooltip("Quality level slider (whole numbers, 0 … level count-1).")]
        [SerializeField] private Slider qualitySlider;
        [Tooltip("Label showing the selected quality level name.")]
        [SerializeField] private TMP_Text qualityLabel;
        [Tooltip("On-screen control scale slider (whole 0/1/2 = Small/Medium/Large).")]
        [SerializeField] private Slider controlScaleSlider;
        [Tooltip("Toggle that shows/hides the on-screen mobile controls (touch builds). On = shown.")]
        [SerializeField] private Toggle mobileControlsToggle;
        [Tooltip("Optional — the whole on-screen-controls toggle row; hidden on non-touch devices where the toggle is moot.")]
        [SerializeField] private GameObject mobileControlsRow;
        [Tooltip("Units toggle: on = Metric, off = Aviation.")]
        [SerializeField] private Toggle metricUnitsToggle;
        [Tooltip("Optional — toggle that keeps the OS mouse cursor captured during flight (on = captured, the default; off keeps the pointer free so it never \"disappears\").")]
        [SerializeField] private Toggle lockCursorToggle;
        [Tooltip("Optional — button that re-opens the controls cheat-sheet overlay (hands off from this panel).")]
        [SerializeField] private Button controlsButton;
        [Tooltip("Button that closes the settings panel.")]
        [SerializeField] private Button closeButton;

        [Header("Restyled UI References")]
        [Tooltip("Optional - Button to decrement quality.")]
        [SerializeField] private Button qualityDecButton;
        [Tooltip("Optional - Button to increment quality.")]
        [SerializeField] private Button qualityIncButton;
        [Tooltip("Optional - Indicator dots for quality levels (expects 4 dots).")]
        [SerializeField] private Image[] qualityDots;
        [Tooltip("Optional - Label showing current cyclic sensitivity percentage.")]
        [SerializeField] private TMP_Text cyclicSensitivityValueLabel;
        [Tooltip("Optional - Label showing current control scale percentage.")]
        [SerializeField] private TMP_Text controlScaleValueLabel;

        /// <summary>
        /// A lock token is held only while the panel is open; null means no lock is held, which
        /// keeps SetOpen from taking a second lock or releasing one twice.
        /// </summary>
        private RHCP_InputLockToken lockToken;
        private RHCP_InputLockToken cameraLockToken;
        private InputAction openAction;
        private bool isOpen;

        private void Start()
        {
            if (qualitySlider != null)
            {
                qualitySlider.wholeNumbers = true;
                qualitySlider.minValue = 0;
                // Range is 0 to count-1, clamped so an empty names list gives 0..0 instead of
                // 0..-1; with 6 quality levels the slider spans 0..5.
                qualitySlider.maxValue = Mathf.Max(0, QualitySettings.names.Length - 1);
            }

            if (controlScaleSlider != null)
            {
                controlScaleSlider.wholeNumbers = true;
                controlScaleSlider.minValue = 0;
                // Three whole steps, one for each RHCP_ControlScale member, so a slider value
                // casts straight to the enum.
                controlScaleSlider.maxValue = 2;
            }

            // Quality bump handlers for restyled UI
            if (qualityDecButton != null)
                qualityDecButton.onClick.AddListener(() => AdjustQuality(-1));
            if (qualityIncButton != null)
                qualityIncButton.onClick.AddListener(() => AdjustQuality(1));

            ApplyFromPrefs(); // set only - no PlayerPrefs writes from load
            WireCallbacks(); // onValueChanged wired after the sync so this doesn't fire
            // The action is looked up after the input manager is known; OnEnable has already run
            // with a null action, so the action is enabled here.
            ResolveOpenAction();
            // Hides the panel at startup; no tokens are held yet, so the release branches do
            // nothing.
            SetOpen(false);
        }

        private void Update()
        {
            // WasPressedThisFrame is true only on the press frame, so holding the key toggles the
            // panel once.
            if (openAction != null && openAction.WasPressedThisFrame())
                Toggle();
        }

        /// Toggle the panel open/closed.
        public void Toggle() => SetOpen(!isOpen);
        /// Open the panel.
        public void Open() => SetOpen(true);
        /// Close the panel.
        public void Close() => SetOpen(false);

        /// <summary>
        /// Locks are tied to the open state, so calling Open or Close twice in a row has no extra
        /// effect.
        /// </summary>
        private void SetOpen(bool open)
        {
            isOpen = open;
            if (panelRoot != null) panelRoot.SetActive(open);

            if (open)
            {
                // The null check stops a repeated Open from taking a second Flight lock that Close
                // would never release.
                if (input != null && lockToken == null)
                    lockToken = input.AcquireLock(this, RHCP_InputChannel.Flight);
                if (input != null && cameraLockToken == null)
                    cameraLockToken = input.AcquireLock(this, RHCP_InputChannel.Camera);
                // Early return keeps the open path out of the release code below.
                return;
            }

            if (input != null && lockToken != null)
            {
                input.ReleaseLock(lockToken);
                // Clearing the token lets the next Open take a fresh lock.
                lockToken = null;
            }

            if (input != null && cameraLockToken != null)
            {
                input.ReleaseLock(cameraLockToken);
                cameraLockToken = null;
            }
        }

        // Reads every saved setting, applies it to its target system, and syncs each widget to it.
        // Widget syncs use *WithoutNotify so nothing writes back to PlayerPrefs.
        private void ApplyFromPrefs()
        {
            // Stored as 0/1; a missing key reads 0, which means pitch is not inverted.
            bool invertPitch = PlayerPrefs.GetInt(KeyInvertPitch, 0) == 1;
            input?.SetInvertPitch(invertPitch);
            invertPitchToggle?.SetIsOnWithoutNotify(invertPitch);

            // A missing key gives 1, which the label shows as 100%.
            float sens = PlayerPrefs.GetFloat(KeyCyclicSensitivity, 1f);
            input?.SetCyclicSensitivity(sens);
            cyclicSensitivitySlider?.SetValueWithoutNotify(sens);
            UpdateCyclicSensitivityLabel(sens);

            // A missing key reads 1, so the cursor is captured by default.
            bool lockCursor = PlayerPrefs.GetInt(KeyLockCursor, 1) == 1;
            input?.SetLockCursorDuringFlight(lockCursor);
            lockCursorToggle?.SetIsOnWithoutNotify(lockCursor);

            // The view is not saved; the toggle only mirrors whatever mode the camera is in now.
            if (cockpitViewToggle != null && cameraManager != null)
                cockpitViewToggle.SetIsOnWithoutNotify(cameraManager.CurrentMode == RHCP_CameraManager.Mode.Cockpit);

            int maxLevel = Mathf.Max(0, QualitySettings.names.Length - 1);
            // A missing key falls back to the current level; the clamp keeps a stale value in
            // range, so a saved 7 with four levels becomes 3.
            int level = Mathf.Clamp(PlayerPrefs.GetInt(KeyQuality, QualitySettings.GetQualityLevel()), 0, maxLevel);
            QualitySettings.SetQualityLevel(level, applyExpensiveChanges: true);
            qualitySlider?.SetValueWithoutNotify(level);
            UpdateQualityLabel(level);

            // Control-scale slider + the on-screen-controls toggle are mobile-only; the toggle row hides
            // on keyboard/mouse where turning "on-screen touch controls" on is moot.
            if (mobileControls != null)
            {
                // Read only when touch controls exist; a missing key gives Medium, value 1.
                int scale = PlayerPrefs.GetInt("RHCP_ControlScale", (int)RHCP_ControlScale.Medium);
                controlScaleSlider?.SetValueWithoutNotify(scale);
                UpdateControlScaleLabel(scale);
                mobileControlsToggle?.SetIsOnWithoutNotify(mobileControls.UserEnabled);
            }
            // The toggle row is shown only when touch controls are present; if no row object is
            // set, only the toggle is hidden.
            bool hasControls = mobileControls != null && mobileControls.ControlsPresent;
            if (mobileControlsRow != null) mobileControlsRow.SetActive(hasControls);
            else if (mobileControlsToggle != null) mobileControlsToggle.gameObject.SetActive(hasControls);

            // Metric is stored as 1 and Aviation as 0 (the default), matching the values the units
            // listener writes.
            bool metric = PlayerPrefs.GetInt(KeyUnits, (int)RHCP_UnitSystem.Aviation) == 1;
            if (hud != null) hud.Units = metric ? RHCP_UnitSystem.Metric : RHCP_UnitSystem.Aviation;
            metricUnitsToggle?.SetIsOnWithoutNotify(metric);
        }

        private void WireCallbacks()
        {
            // Each listener below applies the new value to its system and then saves it, except
            // where the target component saves it itself.
            invertPitchToggle?.onValueChanged.AddListener(v =>
            {
                input?.SetInvertPitch(v);
                PlayerPrefs.SetInt(KeyInvertPitch, v ? 1 : 0);
            });

            cyclicSensitivitySlider?.onValueChanged.AddListener(v =>
            {
                input?.SetCyclicSensitivity(v);
                PlayerPrefs.SetFloat(KeyCyclicSensitivity, v);
                UpdateCyclicSensitivityLabel(v);
            });

            lockCursorToggle?.onValueChanged.AddListener(v =>
            {
                input?.SetLockCursorDuringFlight(v);
                PlayerPrefs.SetInt(KeyLockCursor, v ? 1 : 0);
            });

            controlsButton?.onClick.AddListener(() =>
            {
                // Closing first releases the input locks before the cheat-sheet takes over.
                Close();
                controlsPanel?.Open();
            });

            // The camera view change is applied but not saved, so the next load reads it back from
            // the camera.
            cockpitViewToggle?.onValueChanged.AddListener(v =>
                cameraManager?.SetMode(v ? RHCP_CameraManager.Mode.Cockpit : RHCP_CameraManager.Mode.Chase));

            qualitySlider?.onValueChanged.AddListener(v =>
            {
                // Rounding guards against float drift in the slider value before it is used as a
                // level index.
                int level = Mathf.RoundToInt(v);
                QualitySettings.SetQualityLevel(level, applyExpensiveChanges: true);
                PlayerPrefs.SetInt(KeyQuality, level);
                UpdateQualityLabel(level);
            });

            controlScaleSlider?.onValueChanged.AddListener(v =>
            {
                int scale = Mathf.RoundToInt(v);
                // Slider values 0, 1 and 2 map to Small, Medium and Large.
                mobileControls?.SetScale((RHCP_ControlScale)scale); // the component persists RHCP_ControlScale itself
                UpdateControlScaleLabel(scale);
            });

            mobileControlsToggle?.onValueChanged.AddListener(v => mobileControls?.SetUserEnabled(v)); // component persists RHCP_MobileControlsEnabled

            metricUnitsToggle?.onValueChanged.AddListener(v =>
            {
                if (hud != null) hud.Units = v ? RHCP_UnitSystem.Metric : RHCP_UnitSystem.Aviation;
                PlayerPrefs.SetInt(KeyUnits, v ? (int)RHCP_UnitSystem.Metric : (int)RHCP_UnitSystem.Aviation);
            });

            closeButton?.onClick.AddListener(Close);
        }

        // ---- Restyled quality/control-scale helpers ----

        private void UpdateQualityLabel(int level)
        {
            if (qualityLabel != null)
            {
                var names = QualitySettings.names;
                // An out-of-range level shows as its number instead of throwing on the array
                // index.
                qualityLabel.text = (level >= 0 && level < names.Length) ? names[level] : level.ToString();
            }

            if (qualityDots != null && qualityDots.Length > 0)
            {
                for (int i = 0; i < qualityDots.Length; i++)
                {
                    if (qualityDots[i] != null)
                    {
                        // Dots fill up to and including the level; at level 2, dots 0–2 are
                        // accent-coloured and the rest are dim. Extra dots past the last level
                        // stay dim.
                        bool active = i <= level;
                        qualityDots[i].color = active
                            ? new Color(1.000f, 0.698f, 0.243f)  // ACCENT
                            : new Color(1f, 1f, 1f, 0.16f);     // DIVIDER
                    }
                }
            }
        }

        /// <summary>
        /// Steps the quality level by amount from the dec/inc buttons, keeping the result within
        /// the available levels.
        /// </summary>
        private void AdjustQuality(int amount)
        {
            if (qualitySlider != null)
            {
                // Setting the slider's value fires onValueChanged, which applies and saves the level.
                int currentLevel = Mathf.RoundToInt(qualitySlider.value);
                // maxValue was set in Start to the last quality index.
                int maxLevel = (int)qualitySlider.maxValue;
                // Clamping makes the buttons stop at the ends: at level 5 of 0..5, +1 stays at 5.
                int newLevel = Mathf.Clamp(currentLevel + amount, 0, maxLevel);
                
                qualitySlider.value = newLevel;
            }
            else
            {
                // With no slider there is no listener, so this branch applies, saves and relabels
                // the level itself.
                int current = QualitySettings.GetQualityLevel();
                int maxLevel = Mathf.Max(0, QualitySettings.names.Length - 1);
                int newLevel = Mathf.Clamp(current + amount, 0, maxLevel);
                
                QualitySettings.SetQualityLevel(newLevel, applyExpensiveChanges: true);
                PlayerPrefs.SetInt(KeyQuality, newLevel);
                UpdateQualityLabel(newLevel);
            }
        }

        private void UpdateCyclicSensitivityLabel(float value)
        {
            if (cyclicSensitivityValueLabel != null)
            {
                // Shows the multiplier as a percentage: 0.5 gives "50%", 1.25 gives "125%".
                cyclicSensitivityValueLabel.text = Mathf.RoundToInt(value * 100f) + "%";
            }
        }

        private void UpdateControlScaleLabel(float value)
        {
            if (controlScaleValueLabel != null)
            {
                // Maps 0 to 50% and 1 to 100%; any other value, including 2, shows 150%.
                int pct = value == 0f ? 50 : (value == 1f ? 100 : 150);
                controlScaleValueLabel.text = pct + "%";
            }
        }

        private void ResolveOpenAction()
        {
            InputActionAsset asset = input != null ? input.ActionsAsset : null;
            // Lookups pass false so a missing map or action gives null instead of throwing; a null
            // action leaves the keyboard shortcut off.
            openAction = asset != null ? asset.FindActionMap("Demo", false)?.FindAction("OpenSettings", false) : null;
            openAction?.Enable();
        }

        private void OnEnable() { openAction?.Enable(); }
        /// <summary>
        /// The action is turned off while the component is disabled, so it cannot toggle the panel
        /// then.
        /// </summary>
        private void OnDisable() { openAction?.Disable(); }
    }
}
