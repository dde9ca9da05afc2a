using UnityEngine;

namespace QualeVo.RHCP
{
    /// <summary>
    /// Per-tick input snapshot. The ranges in the field comments are what consumers rely on.
    /// </summary>
    public struct RHCP_InputState
    {
        public float collective;            // 0..1
        public float pedals;                // -1..1 (yaw command)
        public Vector2 cyclic;              // x: roll right +, y: pitch nose-up +
        public Vector2 look;                // free-look axes (camera)
        public float zoom;                  // 0..1
        public bool freeLookHeld;
        /// <summary>
        /// Edge flags must clear after one tick, or a single press would toggle repeatedly.
        /// </summary>
        public bool engineTogglePressed;    // event edge, true for one tick
        public bool cameraSwitchPressed;    // event edge
        public bool restartPressed;         // event edge
        public bool toggleHudPressed;       // event edge - global, toggles HUD on/off
    }
}
