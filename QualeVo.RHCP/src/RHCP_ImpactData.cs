using UnityEngine;

namespace QualeVo.RHCP
{
    /// <summary>
    /// One collision captured by the hub during a fixed step: relative speed (m/s), impulse
    /// magnitude (N·s), and the first contact's point and normal.
    /// </summary>
    public readonly struct RHCP_ImpactData
    {
        public readonly float RelativeSpeed;
        public readonly float Impulse;
        public readonly Vector3 Point;
        public readonly Vector3 Normal;

        public RHCP_ImpactData(float relativeSpeed, float impulse, Vector3 point, Vector3 normal)
        {
            RelativeSpeed = relativeSpeed;
            Impulse = impulse;
            Point = point;
            Normal = normal;
        }
    }
}
