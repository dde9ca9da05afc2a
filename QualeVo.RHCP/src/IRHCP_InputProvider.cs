using UnityEngine;

namespace QualeVo.RHCP
{
    /// Abstraction over a platform input source - keyboard/mouse/pad
    /// (RHCP_InputProvider_InputSystem) or on-screen touch controls (mobile provider).
    /// Providers translate their native inputs to RHCP_InputState.
    public interface IRHCP_InputProvider
    {
        bool IsReady { get; }
        void Initialize(RHCP_InputManager owner);
        void SetMapEnabled(RHCP_InputChannel channel, bool enabled);
        /// <summary>
        /// Receives unscaled time so providers keep updating while the time scale is zero.
        /// </summary>
        void Tick(float unscaledDeltaTime);
        /// <summary>
        /// Returns the state gathered since the previous call.
        /// </summary>
        RHCP_InputState Consume();
        void ResetState();
        void Dispose();
    }
}
