using System;

namespace QualeVo.RHCP
{
    /// <summary>
    /// One held input lock on a channel. Release it through <see cref="RHCP_InputManager.ReleaseLock"/>
    /// or <see cref="Dispose"/>; releasing twice does nothing.
    /// </summary>
    public sealed class RHCP_InputLockToken : IDisposable
    {
        internal RHCP_InputLockToken(RHCP_InputManager manager, RHCP_InputChannel channel)
        {
            Manager = manager;
            Channel = channel;
        }

        internal RHCP_InputManager Manager { get; }
        internal RHCP_InputChannel Channel { get; }
        internal bool Released { get; set; }

        public void Dispose() => Manager?.ReleaseLock(this);
    }
}
