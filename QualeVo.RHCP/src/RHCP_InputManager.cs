using UnityEngine;
using UnityEngine.InputSystem;

namespace QualeVo.RHCP
{
    /// <summary>
    /// Input stage of the pipeline (tick order 100). Owns an <see cref="IRHCP_InputProvider"/>,
    /// turns its per-frame snapshot into <see cref="CurrentState"/> for cameras and demo code,
    /// and publishes the flight commands to the helicopter every fixed step.
    ///
    /// Channels (Flight, Camera, Demo) can be locked by any number of owners; a locked channel's
    /// action map is disabled and its fields read neutral. The player's manager also captures the
    /// cursor while flying and frees it while a UI lock or the on-screen controls need it.
    /// </summary>
    [AddComponentMenu("ValvoLor Games/RHCP/RHCP Input Manager")]
    public class RHCP_InputManager : RHCP_Module
    {
        [SerializeField, Tooltip("The shared input actions asset (RHCP_InputActions) with the Flight, Camera and Demo maps.")]
        private InputActionAsset actionsAsset;

        [SerializeField, Tooltip("Optional input tuning (expo, mouse sensitivity, inversion). Empty uses the provider's defaults.")]
        private RHCP_InputConfig config;

        [SerializeField, Tooltip("This manager belongs to the local player: it owns cursor capture and the on-screen controls find it first.")]
        private bool isPlayer = true;

        private IRHCP_InputProvider provider;
        private readonly int[] lockCounts = new int[3];
        private float cyclicSensitivity = 1f;
        private bool? invertPitchChoice;
        private bool lockCursorDuringFlight = true;
        private bool cursorCaptureSuppressed;

        /// <inheritdoc />
        public override int TickOrder => RHCP_TickOrder.Input;

        public InputActionAsset ActionsAsset => actionsAsset;
        public RHCP_InputConfig Config => config;

        /// <summary>This frame's input; edge flags are set for exactly one frame.</summary>
        public RHCP_InputState CurrentState { get; private set; }

        public bool IsPlayer => isPlayer;

        /// <summary>Set while on-screen controls are shown, so the cursor stays free for them.</summary>
        public bool CursorCaptureSuppressed
        {
            get => cursorCaptureSuppressed;
            set { cursorCaptureSuppressed = value; ApplyCursor(); }
        }

        /// <summary>The config's mouse cyclic sensitivity (1 without config) times the settings multiplier.</summary>
        public float EffectiveMouseCyclicSensitivity => (config != null ? config.MouseCyclicSensitivity : 1f) * cyclicSensitivity;

        /// <summary>The settings panel's choice, starting from the config's InvertCyclicPitch.</summary>
        public bool EffectiveInvertCyclicPitch => invertPitchChoice ?? (config != null && config.InvertCyclicPitch);

        /// <inheritdoc />
        public override void Initialize(RHCP_Helicopter helicopter)
        {
            base.Initialize(helicopter);
            if (provider == null)
            {
                provider = new RHCP_InputProvider_InputSystem();
                provider.Initialize(this);
            }
            ApplyMapStates();
            ApplyCursor();
        }

        /// <summary>Swaps the provider at run time: the old one is disposed, the new one initialized.</summary>
        public void SetProvider(IRHCP_InputProvider newProvider)
        {
            provider?.Dispose();
            provider = newProvider;
            provider?.Initialize(this);
            ApplyMapStates();
        }

        /// <inheritdoc />
        public override void OnFrameTick(float dt)
        {
            if (provider == null) return;
            // Unscaled time, so input keeps updating while the game is paused.
            provider.Tick(Time.unscaledDeltaTime);
            RHCP_InputState state = Neutralized(provider.Consume());
            CurrentState = state;
            if (state.engineTogglePressed)
            {
                RHCP_Engine engine = Helicopter.GetComponentInChildren<RHCP_Engine>(true);
                if (engine != null) engine.ToggleEngine();
            }
        }

        /// <inheritdoc />
        public override void OnFixedTick(float fixedDt)
        {
            // Raw -1..1 commands; a locked Flight channel reads neutral here.
            RHCP_InputState state = CurrentState;
            Helicopter.Collective = state.collective;
            Helicopter.Pedal = state.pedals;
            Helicopter.Cyclic = state.cyclic;
        }

        /// <summary>Locks a channel for <paramref name="owner"/>; the first lock disables the channel's map.</summary>
        public RHCP_InputLockToken AcquireLock(Object owner, RHCP_InputChannel channel)
        {
            var token = new RHCP_InputLockToken(this, channel);
            if (lockCounts[(int)channel]++ == 0)
            {
                provider?.SetMapEnabled(channel, false);
                if (channel == RHCP_InputChannel.Flight && Helicopter != null)
                {
                    // Neutral at once, not at the next frame, so a frozen helicopter never keeps
                    // its last command.
                    Helicopter.Collective = 0f;
                    Helicopter.Pedal = 0f;
                    Helicopter.Cyclic = Vector2.zero;
                    Helicopter.RaiseInputLockChanged(true);
                }
                ApplyCursor();
            }
            CurrentState = Neutralized(CurrentState);
            return token;
        }

        /// <summary>Releases a lock; the last release of a channel re-enables its map. A second release does nothing.</summary>
        public void ReleaseLock(RHCP_InputLockToken token)
        {
            if (token == null || token.Released || token.Manager != this) return;
            token.Released = true;
            RHCP_InputChannel channel = token.Channel;
            if (--lockCounts[(int)channel] > 0) return;
            provider?.SetMapEnabled(channel, true);
            if (channel == RHCP_InputChannel.Flight && Helicopter != null) Helicopter.RaiseInputLockChanged(false);
            ApplyCursor();
        }

        public void SetInvertPitch(bool invert) => invertPitchChoice = invert;

        /// <summary>Multiplier (0.5 to 2) on the mouse cyclic sensitivity.</summary>
        public void SetCyclicSensitivity(float multiplier) => cyclicSensitivity = Mathf.Clamp(multiplier, 0.5f, 2f);

        public void SetLockCursorDuringFlight(bool lockCursor)
        {
            lockCursorDuringFlight = lockCursor;
            ApplyCursor();
        }

        private bool IsLocked(RHCP_InputChannel channel) => lockCounts[(int)channel] > 0;

        private RHCP_InputState Neutralized(RHCP_InputState s)
        {
            if (IsLocked(RHCP_InputChannel.Flight))
            {
                s.collective = 0f;
                s.pedals = 0f;
                s.cyclic = Vector2.zero;
                s.engineTogglePressed = false;
            }
            if (IsLocked(RHCP_InputChannel.Camera))
            {
                s.look = Vector2.zero;
                s.zoom = 0f;
                s.freeLookHeld = false;
                s.cameraSwitchPressed = false;
            }
            if (IsLocked(RHCP_InputChannel.Demo))
            {
                s.restartPressed = false;
                s.toggleHudPressed = false;
            }
            return s;
        }

        private void ApplyMapStates()
        {
            if (provider == null) return;
            for (int i = 0; i < lockCounts.Length; i++) provider.SetMapEnabled((RHCP_InputChannel)i, lockCounts[i] == 0);
        }

        private void ApplyCursor()
        {
            if (!isPlayer) return;
            bool capture = lockCursorDuringFlight && !cursorCaptureSuppressed
                           && !IsLocked(RHCP_InputChannel.Flight) && !IsLocked(RHCP_InputChannel.Camera);
            Cursor.lockState = capture ? CursorLockMode.Locked : CursorLockMode.None;
            Cursor.visible = !capture;
        }
    }
}
