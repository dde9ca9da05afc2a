using QualeVo.RHCP;

namespace QualeVo.RHCP.UI
{
    /// <summary>
    /// Pure static display conversions. The canonical motion-system units are m/s (speed,
    /// vertical speed) and meters (altitude); the HUD alone converts for display so the support
    /// core stays internally consistent. No allocation — numeric formatting happens at the Text
    /// binding site (<c>SetText("{0:0}", v)</c>), never here.
    /// </summary>
    public static class RHCP_UnitConvert
    {
        /// <summary>Meters/second → knots.</summary>
        private const float MsToKnots = 1.943844f;

        /// <summary>Meters/second → km/h.</summary>
        private const float MsToKmh = 3.6f;

        /// <summary>Meters → feet.</summary>
        private const float MToFeet = 3.28084f;

        /// <summary>Meters/second → feet per minute.</summary>
        private const float MsToFeetPerMin = 196.8504f;

        /// <summary>
        /// Converts a speed in m/s to the requested display unit system.
        /// </summary>
        public static float Speed(float ms, RHCP_UnitSystem u)
        {
            // Any unit system other than Aviation is treated as metric.
            return u == RHCP_UnitSystem.Aviation ? ms * MsToKnots : ms * MsToKmh;
        }

        /// <summary>
        /// Converts an altitude in meters to the requested display unit system.
        /// </summary>
        public static float Altitude(float m, RHCP_UnitSystem u)
        {
            // Metric altitude is already in metres, so it passes through unchanged.
            return u == RHCP_UnitSystem.Aviation ? m * MToFeet : m;
        }

        /// <summary>
        /// Converts a vertical speed in m/s to the requested display unit system.
        /// </summary>
        public static float VerticalSpeed(float ms, RHCP_UnitSystem u)
        {
            // 3.28084 ft/m times 60 s/min gives 196.85, so 1 m/s displays as about 197 fpm.
            return u == RHCP_UnitSystem.Aviation ? ms * MsToFeetPerMin : ms;
        }

        /// <summary>
        /// Unit label for a speed readout ("kts" aviation, "km/h" metric).
        /// </summary>
        public static string SpeedLabel(RHCP_UnitSystem u)
        {
            // Labels follow the same Aviation-or-else split as the conversions, so value and label
            // always agree.
            return u == RHCP_UnitSystem.Aviation ? "kts" : "km/h";
        }

        /// <summary>
        /// Unit label for an altitude readout ("ft" aviation, "m" metric).
        /// </summary>
        public static string AltitudeLabel(RHCP_UnitSystem u)
        {
            return u == RHCP_UnitSystem.Aviation ? "ft" : "m";
        }

        /// <summary>
        /// Unit label for a vertical-speed readout ("fpm" aviation, "m/s" metric).
        /// </summary>
        public static string VerticalSpeedLabel(RHCP_UnitSystem u)
        {
            return u == RHCP_UnitSystem.Aviation ? "fpm" : "m/s";
        }
    }
}
