namespace QualeVo.RHCP.UI
{
    [System.Flags]
    public enum RHCP_HUDVisibilityGroup
    {
        None       = 0,
        Flight     = 1 << 0, // airspeed, altitude, collective, attitude, heading, climb rate, VNE
        Engine     = 1 << 1, // engine/start, fuel, readiness, support status
        Warnings   = 1 << 2, // warning labels
        Navigation = 1 << 3, // reserved
        /// <summary>
        /// Extend All whenever a group is added, or the new group is left out of All.
        /// </summary>
        All        = Flight | Engine | Warnings | Navigation
    }

    /// <summary>
    /// Declaration order is saved: Aviation is 0 and Metric is 1 in PlayerPrefs.
    /// </summary>
    public enum RHCP_UnitSystem { Aviation, Metric }
}
