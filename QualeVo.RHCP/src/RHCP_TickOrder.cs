namespace QualeVo.RHCP
{
    /// <summary>
    /// Stages are spaced 100 apart, leaving room to insert new stages between existing ones.
    /// </summary>
    public static class RHCP_TickOrder
    {
        public const int Input = 100;
        public const int Engine = 200;
        public const int Rotor = 300;
        public const int Extras = 350;      // mesh spin visuals - after the rotor has produced its actual state
        public const int HubDynamics = 400; // rigid-body forces/torques - after the rotor has updated its state
        public const int Damage = 500;
    }
}
