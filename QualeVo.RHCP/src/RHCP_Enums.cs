/*
 * Shared enums for engine, rotor, input-lock channel, damage and assist states;
 * RHCP_AssistActivity uses one bit per assist, so several can be active together.
 */
namespace QualeVo.RHCP
{
    public enum RHCP_EngineState
    {
        Off,
        Starting,
        Running,
        Shutdown
    }

    public enum RHCP_RotorRole
    {
        Main,
        Tail
    }

    public enum RHCP_InputChannel
    {
        /// <summary>
        /// Flight and Camera are the channels the settings panel locks while it is open.
        /// </summary>
        Flight,
        Camera,
        Demo
    }

    public enum RHCP_DamageState
    {
        Normal,
        Crashed
    }

    [System.Flags]
    public enum RHCP_AssistActivity
    {
        None = 0,
        StabilityAugmentation = 1 << 0,
        AutoLevel = 1 << 1,
        YawDamp = 1 << 2,
        TorqueCompensation = 1 << 3,
        PositionHold = 1 << 4,
        AttitudeLimit = 1 << 5
    }
}
