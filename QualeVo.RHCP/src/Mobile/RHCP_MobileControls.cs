/*
 * Shows or hides an on-screen control panel from a saved player choice combined with an activation
 * gate, and scales its root to a saved size preset. It also tells the player's input manager to
 * stop capturing the cursor while the panel is active. OnEnable and SetUserEnabled both recompute
 * the shared active flag, and ApplyCursorSuppression pushes that flag to the input manager found
 * on first use; OnDisable releases it. While active, Update fades the listed canvas groups toward
 * an idle alpha once no press has been seen for the fade delay, and keeps the sticky group at or
 * above its floor.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using QualeVo.RHCP.UI;

namespace QualeVo.RHCP.Mobile
{
    /// <summary>On-screen controls host: gates the panel behind the build toggle and the player's
    /// choice, applies the size preset to the controls root, suppresses cursor capture for the player
    /// helicopter while shown, and fades idle control groups (the sticky group never below its floor).
    /// </summary>
    [AddComponentMenu("ValvoLor Games/RHCP/Mobile/Mobile Controls")]
    [DisallowMultipleComponent]
    public sealed class RHCP_MobileControls : MonoBehaviour
    {
        /// <summary>
        /// PlayerPrefs key holding the preset as its integer enum value; LoadScale reads it and
        /// SetScale writes it.
        /// </summary>
        private const string ScalePrefKey = "RHCP_ControlScale";
        /// <summary>
        /// PlayerPrefs key holding 1 for shown and 0 for hidden; with no saved value OnEnable reads
        /// 1, so the panel starts enabled.
        /// </summary>
        private const string EnabledPrefKey = "RHCP_MobileControlsEnabled";

        [Header("Activation")]
        [Tooltip("Gate the controls behind the global 'Enable Mobile Controls' build toggle (Tools ▸ ValvoLor Games ▸ " +
                 "RHCP). On (default) = shown only when that toggle is enabled; Off = always show, regardless of the toggle.")]
        [SerializeField] private bool touchDevicesOnly = true;

        /// <summary>Whether the controls may be shown (forced, ungated, or enabled by the build toggle).</summary>
        public bool ControlsPresent => forceShow || !touchDevicesOnly || MobileControlsBuildEnabled;

        /// <summary>Whether the global mobile-controls build toggle is on.</summary>
        public static bool MobileControlsBuildEnabled => false;
        /// <summary>Whether the player wants the on-screen panel shown (persisted).</summary>
        public bool UserEnabled => userEnabled;

        [Header("Scale presets")]
        [Tooltip("Root scale applied for the Small control-size preset.")]
        [SerializeField, Min(0f)] private float smallScale = 0.85f;
        [Tooltip("Root scale applied for the Medium control-size preset.")]
        [SerializeField, Min(0f)] private float mediumScale = 1.0f;
        [Tooltip("Root scale applied for the Large control-size preset.")]
        [SerializeField, Min(0f)] private float largeScale = 1.2f;

        [Header("Setup")]
        [Tooltip("Root transform scaled by the size preset (usually the controls container).")]
        [SerializeField] private RectTransform controlsRoot;
        [Tooltip("Style/fade parameters (idle alpha, fade delay, sticky floor). Falls back to defaults if null.")]
        [SerializeField] private RHCP_UIConfig config;
        [Tooltip("Force the controls visible regardless of the global toggle (editor / desktop testing).")]
        [SerializeField] private bool forceShow;

        [Header("Fade groups")]
        [Tooltip("Control groups that fade out when idle.")]
        [SerializeField] private CanvasGroup[] fadeGroups;
        [Tooltip("The sticky collective group — never fades below the sticky floor.")]
        [SerializeField] private CanvasGroup stickyGroup;

        private bool userEnabled = true;
        private float lastTouchTime;
        /// <summary>
        /// True only when the player wants the panel and ControlsPresent holds; Update does nothing
        /// while it is false, and it is passed to the input manager as its suppression flag.
        /// </summary>
        private bool active;
        /// <summary>
        /// Cached after the first successful search in ApplyCursorSuppression, so later calls reuse
        /// it without searching again.
        /// </summary>
        private RHCP_InputManager playerInput;

        /// <summary>
        /// These three fall back to fixed values when no config is assigned: idle alpha 0.45, delay
        /// 3 s, sticky floor 0.6.
        /// </summary>
        float IdleAlpha => config != null ? config.IdleAlpha : 0.45f;
        float FadeDelay => config != null ? config.FadeDelay : 3f;
        float StickyMin => config != null ? config.StickyMinAlpha : 0.6f;

        void OnEnable()
        {
            userEnabled = PlayerPrefs.GetInt(EnabledPrefKey, 1) == 1;
            // Computed before the root is toggled and before ApplyCursorSuppression, which reads
            // it.
            active = userEnabled && ControlsPresent;
            if (controlsRoot != null) controlsRoot.gameObject.SetActive(active);
            ApplyScale(LoadScale());
            ApplyCursorSuppression();
            // Pushing the last press far into the past makes idleFor exceed FadeDelay on the first
            // Update, so the groups start easing toward the idle alpha until something is pressed.
            lastTouchTime = -999f;
        }

        void OnDisable()
        {
            // Releases the suppression on disable so the input manager is not left unable to
            // capture the cursor after the panel goes away.
            if (playerInput != null) playerInput.CursorCaptureSuppressed = false;
        }

        void ApplyCursorSuppression()
        {
            if (playerInput == null)
            {
                // Prefers the manager flagged as the player and otherwise takes the first one
                // found; if none exists nothing is set, and the search repeats on the next call.
                RHCP_InputManager[] candidates = RHCP_ObjectQuery.FindAll<RHCP_InputManager>(true);
                for (int i = 0; i < candidates.Length; i++)
                    if (candidates[i].IsPlayer) { playerInput = candidates[i]; break; }
                if (playerInput == null && candidates.Length > 0) playerInput = candidates[0];
            }
            if (playerInput != null) playerInput.CursorCaptureSuppressed = active;
        }

        /// <summary>Shows or hides the on-screen controls and persists the choice.</summary>
        public void SetUserEnabled(bool enabled)
        {
            userEnabled = enabled;
            active = userEnabled && ControlsPresent;
            if (controlsRoot != null) controlsRoot.gameObject.SetActive(active);
            // The requested choice is saved even when ControlsPresent is false and the panel stays
            // hidden.
            PlayerPrefs.SetInt(EnabledPrefKey, enabled ? 1 : 0);
            ApplyCursorSuppression();
        }

        /// <summary>Applies a control-size preset and persists it.</summary>
        public void SetScale(RHCP_ControlScale preset)
        {
            ApplyScale(preset);
            // Saved even when controlsRoot is missing and ApplyScale returned without scaling.
            PlayerPrefs.SetInt(ScalePrefKey, (int)preset);
        }

        void Update()
        {
            if (!active) return;
            // Any primary touch or left mouse press counts, wherever it lands, and unscaled time
            // keeps the fade running while Time.timeScale is 0.
            if (IsTouching()) lastTouchTime = Time.unscaledTime;

            float idleFor = Time.unscaledTime - lastTouchTime;
            // With a 3 s delay, a press 2 s ago targets 1 and a press 4 s ago targets the idle
            // alpha.
            float targetAlpha = idleFor < FadeDelay ? 1f : IdleAlpha;
            // Alpha moves at 3 units per second, so fading from 1 to 0.45 takes about 0.18 s.
            float step = Time.unscaledDeltaTime * 3f;

            if (fadeGroups != null)
            {
                for (int i = 0; i < fadeGroups.Length; i++)
                    if (fadeGroups[i] != null)
                        fadeGroups[i].alpha = Mathf.MoveTowards(fadeGroups[i].alpha, targetAlpha, step);
            }

            if (stickyGroup != null)
            {
                // The sticky group aims for the larger of the shared target and its floor: idle
                // 0.45 against a floor of 0.6 gives 0.6, while recent input still gives 1.
                float stickyTarget = Mathf.Max(targetAlpha, StickyMin);
                stickyGroup.alpha = Mathf.MoveTowards(stickyGroup.alpha, stickyTarget, step);
            }
        }

        private static bool IsTouching()
        {
            if (Touchscreen.current != null && Touchscreen.current.primaryTouch.press.isPressed) return true;
            return Mouse.current != null && Mouse.current.leftButton.isPressed;
        }

        private void ApplyScale(RHCP_ControlScale preset)
        {
            if (controlsRoot == null) return;
            float scale;
            switch (preset)
            {
                case RHCP_ControlScale.Small: scale = smallScale; break;
                case RHCP_ControlScale.Large: scale = largeScale; break;
                // Medium and any saved integer outside the named presets both land here, so an
                // unknown stored value scales like Medium.
                default: scale = mediumScale; break;
            }
            // Z stays 1, so only the 2D size of the root changes.
            controlsRoot.localScale = new Vector3(scale, scale, 1f);
        }

        private RHCP_ControlScale LoadScale()
        {
            // With no saved preference the default is Medium.
            return (RHCP_ControlScale)PlayerPrefs.GetInt(ScalePrefKey, (int)RHCP_ControlScale.Medium);
        }
    }
}
