/*
 * Reads the owner's Input System actions once per Update through Tick and keeps two kinds of
 * output. Held values (collective, pedals, cyclic, free-look) are snapshots that Consume returns
 * unchanged. Look, zoom and the button presses are summed or latched across ticks and cleared by
 * Consume, so a press between two reads is reported once. Tick does nothing until Initialize has
 * found every required action. The maps start disabled until SetMapEnabled turns them on.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace QualeVo.RHCP
{
    /// <summary>
    /// Default backend for reading <see cref="RHCP_InputState"/>. Wraps Unity Input System instances and aggregates
    /// per-frame edge presses so consumers never miss input, even on fixed-update-rate frames with no FixedUpdate ticks.
    /// </summary>
    public class RHCP_InputProvider_InputSystem : IRHCP_InputProvider
    {
        /// <summary>
        /// Turns a held zoom axis into an amount per second: an axis held at 1 for 0.5 s adds 4 to
        /// the zoom buffer.
        /// </summary>
        private const float ZoomAxisRate = 8f;

        private RHCP_InputManager owner;

        private InputActionMap flightMap;
        private InputActionMap cameraMap;
        private InputActionMap demoMap;

        private InputAction collectiveA;
        private InputAction pedalsA;
        private InputAction cyclicA;
        private InputAction cyclicDeltaA;
        private InputAction engineToggleA;
        private InputAction lookA;
        private InputAction freeLookA;
        private InputAction cameraSwitchA;
        private InputAction zoomA;
        private InputAction zoomAxisA;
        private InputAction restartA;
        private InputAction toggleHudA;

        /// <summary>
        /// Set true only after every required action is found; Tick returns at once while it is
        /// false, and Dispose clears it.
        /// </summary>
        private bool ready;

        // cyclic accumulator (delta-driven only)
        private Vector2 cyclicAccum;

        // aggregated outputs (consumed on read)
        private Vector2 lookBuffer;
        /// <summary>
        /// Sum of discrete Zoom steps and dt-scaled ZoomAxis values since the last Consume.
        /// </summary>
        private float zoomBuffer;

        // current per-Update snapshot
        private float curCollective;
        private float curPedals;
        private Vector2 curCyclic;
        private bool curFreeLook;

        // edge buffers (consumed on read)
        private bool engineEdge;
        private bool cameraSwitchEdge;
        private bool restartEdge;
        private bool toggleHudEdge;

        public bool IsReady => ready;

        /// <summary>
        /// Every failure path logs and returns with ready false. CyclicDelta, Zoom, ZoomAxis,
        /// RestartDemo and ToggleHUD may stay null, and the later reads check them.
        /// </summary>
        public void Initialize(RHCP_InputManager owner)
        {
            this.owner = owner;
            ready = false;
            var asset = owner != null ? owner.ActionsAsset : null;
            if (asset == null)
            {
                Debug.LogError($"RHCP: No input actions asset assigned on '{(owner != null ? owner.name : "?")}'. " +
                               "Assign RHCP_InputActions or run the Setup Wizard. Input disabled.");
                return;
            }

            flightMap = asset.FindActionMap("Flight", false);
            cameraMap = asset.FindActionMap("Camera", false);
            demoMap = asset.FindActionMap("Demo", false);

            collectiveA = flightMap?.FindAction("Collective", false);
            pedalsA = flightMap?.FindAction("Pedals", false);
            cyclicA = flightMap?.FindAction("Cyclic", false);
            cyclicDeltaA = flightMap?.FindAction("CyclicDelta", false);
            engineToggleA = flightMap?.FindAction("EngineToggle", false);
            lookA = cameraMap?.FindAction("Look", false);
            freeLookA = cameraMap?.FindAction("FreeLook", false);
            cameraSwitchA = cameraMap?.FindAction("CameraSwitch", false);
            zoomA = cameraMap?.FindAction("Zoom", false);
            zoomAxisA = cameraMap?.FindAction("ZoomAxis", false);
            restartA = demoMap?.FindAction("RestartDemo", false);
            toggleHudA = demoMap?.FindAction("ToggleHUD", false);

            // Only these seven actions are required; the optional ones are null-checked where they
            // are read.
            if (collectiveA == null || pedalsA == null || cyclicA == null || engineToggleA == null ||
                lookA == null || freeLookA == null || cameraSwitchA == null)
            {
                Debug.LogError($"RHCP: Input actions asset on '{(owner != null ? owner.name : "?")}' is missing required Flight/Camera actions. " +
                               "Re-create RHCP_InputActions or run the Setup Wizard. Input disabled.");
                return;
            }

            ready = true;
        }

        public void SetMapEnabled(RHCP_InputChannel channel, bool enabled)
        {
            // Any channel other than Flight or Camera selects the Demo map.
            var map = channel switch
            {
                RHCP_InputChannel.Flight => flightMap,
                RHCP_InputChannel.Camera => cameraMap,
                _ => demoMap
            };
            if (map == null) return;
            if (enabled) map.Enable(); else map.Disable();
        }

        public void Tick(float unscaledDeltaTime)
        {
            if (!ready) return;
            var cfg = owner != null ? owner.Config : null;

            // Free-look is read first because while it is held the whole cyclic block is skipped.
            // curCyclic keeps its last value and the mouse accumulator neither grows nor
            // recentres.
            curFreeLook = freeLookA.IsPressed();
            curCollective = collectiveA.ReadValue<float>();
            curPedals = pedalsA.ReadValue<float>();

            if (!curFreeLook)
            {
                var cyclicRaw = cyclicA.ReadValue<Vector2>();

                if (cfg != null && cfg.GamepadCyclicExpo > 0f)
                {
                    var expo = cfg.GamepadCyclicExpo;
                    // Blends each axis toward its cube, which keeps the sign and softens the
                    // centre. At x = 0.5 with expo 1 the result is 0.125; with expo 0.5 it is
                    // 0.3125.
                    cyclicRaw.x = Mathf.Lerp(cyclicRaw.x, cyclicRaw.x * cyclicRaw.x * cyclicRaw.x, expo);
                    cyclicRaw.y = Mathf.Lerp(cyclicRaw.y, cyclicRaw.y * cyclicRaw.y * cyclicRaw.y, expo);
                }

                if (cyclicDeltaA != null)
                {
                    var delta = cyclicDeltaA.ReadValue<Vector2>();
                    var scale = owner != null ? owner.EffectiveMouseCyclicSensitivity : (cfg != null ? cfg.MouseCyclicSensitivity : 1f);
                    // Mouse deltas are scaled and added, clamped to ±1, and then decayed toward
                    // zero at the recenter rate. The offset therefore springs back once the mouse
                    // stops.
                    cyclicAccum += delta * scale;
                    cyclicAccum.x = Mathf.Clamp(cyclicAccum.x, -1f, 1f);
                    cyclicAccum.y = Mathf.Clamp(cyclicAccum.y, -1f, 1f);
                    var recentre = cfg != null ? cfg.CyclicRecenterRate : 5f;
                    cyclicAccum.x = RHCP_Damp.ExpStep(cyclicAccum.x, 0f, recentre, unscaledDeltaTime);
                    cyclicAccum.y = RHCP_Damp.ExpStep(cyclicAccum.y, 0f, recentre, unscaledDeltaTime);
                }

                // Stick and mouse offsets can each reach ±1, so the sum is clamped again: 0.8 +
                // 0.5 gives 1.
                var combined = cyclicRaw + cyclicAccum;
                combined.x = Mathf.Clamp(combined.x, -1f, 1f);
                combined.y = Mathf.Clamp(combined.y, -1f, 1f);

                // Inversion is applied after clamping, so it flips the final value within ±1.
                if (cfg != null && cfg.InvertCyclicRoll) combined.x = -combined.x;
                var invertPitch = owner != null ? owner.EffectiveInvertCyclicPitch : (cfg != null && cfg.InvertCyclicPitch);
                if (invertPitch) combined.y = -combined.y;

                curCyclic = combined;
            }

            // Look is scaled by sensitivity but not by dt, and it is summed over every tick until
            // Consume reads it.
            var look = lookA.ReadValue<Vector2>();
            var sens = cfg != null ? cfg.LookSensitivity : 1f;
            look *= sens;
            if (cfg != null && cfg.InvertLookY) look.y = -look.y;
            lookBuffer += look;

            // Zoom steps are added as they are; the continuous axis is scaled by dt and
            // ZoomAxisRate.
            if (zoomA != null) zoomBuffer += zoomA.ReadValue<float>();
            if (zoomAxisA != null) zoomBuffer += zoomAxisA.ReadValue<float>() * unscaledDeltaTime * ZoomAxisRate;

            // Edges are only ever set here and cleared only by Consume or ResetState. A press is
            // kept even if several ticks pass before the next read.
            if (engineToggleA.WasPressedThisFrame()) engineEdge = true;
            if (cameraSwitchA.WasPressedThisFrame()) cameraSwitchEdge = true;
            if (restartA != null && restartA.WasPressedThisFrame()) restartEdge = true;
            if (toggleHudA != null && toggleHudA.WasPressedThisFrame()) toggleHudEdge = true;
        }

        /// <summary>
        /// The summed look and zoom values and the edges reset after this read. The held snapshots
        /// keep their values until the next Tick overwrites them.
        /// </summary>
        public RHCP_InputState Consume()
        {
            var s = new RHCP_InputState
            {
                collective = curCollective,
                pedals = curPedals,
                cyclic = curCyclic,
                look = lookBuffer,
                zoom = zoomBuffer,
                freeLookHeld = curFreeLook,
                engineTogglePressed = engineEdge,
                cameraSwitchPressed = cameraSwitchEdge,
                restartPressed = restartEdge,
                toggleHudPressed = toggleHudEdge
            };
            lookBuffer = Vector2.zero;
            zoomBuffer = 0f;
            engineEdge = cameraSwitchEdge = restartEdge = toggleHudEdge = false;
            return s;
        }

        /// <summary>
        /// Clears the mouse accumulator, the buffers, the edges and the collective, pedal and
        /// cyclic snapshots. curFreeLook keeps its value until the next Tick reads it.
        /// </summary>
        public void ResetState()
        {
            cyclicAccum = Vector2.zero;
            lookBuffer = Vector2.zero;
            zoomBuffer = 0f;
            curCollective = curPedals = 0f;
            curCyclic = Vector2.zero;
            engineEdge = cameraSwitchEdge = restartEdge = toggleHudEdge = false;
        }

        /// <summary>
        /// Disables all three maps and clears ready, so Tick stops until Initialize runs again.
        /// </summary>
        public void Dispose()
        {
            flightMap?.Disable();
            cameraMap?.Disable();
            demoMap?.Disable();
            ready = false;
        }
    }
}
