/*
 * Settings for on-screen touch control size and collective input mode.
 */
namespace QualeVo.RHCP.Mobile
{
    public enum RHCP_ControlScale { Small, Medium, Large }
    public enum RHCP_CollectiveTouchMode { RelativeDrag, Absolute }
}
