// RHCP_QA — scripted input stand-in for deterministic headless testing.

using UnityEngine;

namespace QualeVo.RHCP.QA
{
    /// <summary>
    /// Scripted IRHCP_InputProvider implementation. Tests set <see cref="State"/> directly between
    /// RHCP_InputManager ticks; one-frame press bits are self-cleared by Consume so a
    /// held flag doesn't repeat every frame.
    /// </summary>
    public class RHCP_TestInputProvider : IRHCP_InputProvider
    {
        public RHCP_InputState State;

        public bool IsReady { get => true; }

        public void Initialize(RHCP_InputManager owner) { }
        public void SetMapEnabled(RHCP_InputChannel channel, bool enabled) { }
        public void Tick(float unscaledDeltaTime) { }

        public RHCP_InputState Consume()
        {
            // The result is captured before the press flags are cleared, so this call still
            // reports any presses set since the previous Consume.
            RHCP_InputState result = State;

            // edge bits auto-clear after one consume; levels persist
            State.engineTogglePressed = false;
            State.cameraSwitchPressed = false;
            State.restartPressed = false;
            State.toggleHudPressed = false;

            return result;
        }

        /// <summary>
        /// This also clears the held levels, not just the presses.
        /// </summary>
        public void ResetState() => State = default;
        public void Dispose() { }
    }
}
