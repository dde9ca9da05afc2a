/*
 * Turns the demo's restart and HUD-toggle inputs into one-shot actions. Awake fills any unset
 * references from the scene. Start looks up the two named actions on the input manager's asset and
 * enables them, and OnDisable and OnEnable switch them off and on again. Each frame Update reads
 * the manager's current state and compares each pressed flag with its value from the last frame,
 * so an action fires only on the frame a press begins.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using QualeVo.RHCP.UI;

namespace QualeVo.RHCP.Demo
{
    /// <summary>
    /// Demo-only input driver: enables the "Demo" action map's RestartDemo and ToggleHUD actions and
    /// consumes the <see cref="RHCP_InputState"/> <c>False→True</c> edges each frame. Restart respawns
    /// the helicopter at its cached spawn pose; toggle HUD hides all HUD groups or restores the
    /// previously visible ones.
    /// </summary>
    [AddComponentMenu("ValvoLor Games/RHCP/Demo/Demo Controller")]
    public sealed class RHCP_DemoController : MonoBehaviour
    {
        [Header("Targets")]
        [Tooltip("Input manager whose Demo actions are enabled and whose CurrentState edges this driver consumes. Auto-found in the scene if left unset.")]
        [SerializeField] RHCP_InputManager input;

        [Tooltip("Damage module respawned to its cached spawn pose on RestartDemo (R / Gamepad Select). Auto-found on the input manager's helicopter if left unset.")]
        [SerializeField] RHCP_Damage damage;

        [Tooltip("HUD manager whose widget visibility ToggleHUD (H / Gamepad D-Pad Left) flips. Auto-found in the scene if left unset.")]
        [SerializeField] RHCP_HUDManager hud;

        InputAction restartAction;
        InputAction toggleHudAction;
        bool prevRestart;
        bool prevToggleHud;
        RHCP_HUDVisibilityGroup lastVisibleMask = RHCP_HUDVisibilityGroup.All;

        void Awake()
        {
            if (input == null) input = FindAnyObjectByType<RHCP_InputManager>();
            if (hud == null) hud = FindAnyObjectByType<RHCP_HUDManager>();
            // The Damage module is looked up by walking up from the input manager to its
            // helicopter, then down through its children, inactive ones included; if either step
            // finds nothing it stays null and restart does nothing.
            if (damage == null && input != null)
                damage = input.GetComponentInParent<RHCP_Helicopter>(true)?.GetComponentInChildren<RHCP_Damage>(true);
        }

        void Start()
        {
            ResolveActions();
            restartAction?.Enable();
            toggleHudAction?.Enable();
        }

        /// <summary>
        /// On the first enable the actions are still null, because OnEnable runs before Start
        /// resolves them, so these calls are skipped; they only matter when the component is
        /// re-enabled after OnDisable.
        /// </summary>
        void OnEnable()
        {
            restartAction?.Enable();
            toggleHudAction?.Enable();
        }

        void OnDisable()
        {
            restartAction?.Disable();
            toggleHudAction?.Disable();
        }

        void ResolveActions()
        {
            var asset = input != null ? input.ActionsAsset : null;
            var map = asset != null ? asset.FindActionMap("Demo") : null;
            restartAction = map != null ? map.FindAction("RestartDemo") : null;
            toggleHudAction = map != null ? map.FindAction("ToggleHUD") : null;
        }

        void Update()
        {
            if (input == null) return;

            var state = input.CurrentState;

            // The edge check fires once per press: holding the button keeps prevRestart true, so
            // later frames do not respawn again until it is released and pressed anew.
            if (state.restartPressed && !prevRestart)
                damage?.RespawnAtSpawn();
            prevRestart = state.restartPressed;

            if (state.toggleHudPressed && !prevToggleHud)
                ToggleHud();
            prevToggleHud = state.toggleHudPressed;
        }

        void ToggleHud()
        {
            if (hud == null) return;
            // When anything is visible, the current mask is saved and everything is hidden; the
            // next toggle restores exactly that mask. For example, if only some groups are
            // visible, two presses hide them and then bring back just those groups. If the HUD was
            // hidden elsewhere, the saved mask is shown, which starts as All.
            if (hud.VisibleGroups != RHCP_HUDVisibilityGroup.None)
            {
                lastVisibleMask = hud.VisibleGroups;
                hud.SetVisibleGroups(RHCP_HUDVisibilityGroup.None);
            }
            else
            {
                hud.SetVisibleGroups(lastVisibleMask == RHCP_HUDVisibilityGroup.None ? RHCP_HUDVisibilityGroup.All : lastVisibleMask);
            }
        }
    }
}
