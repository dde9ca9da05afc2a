namespace QualeVo.RHCP
{
    /// <summary>Package version and credit, shown by the version label.</summary>
    public static class RHCP_Version
    {
        /// <summary>The package version the QA report names, and the credit.</summary>
        public const string CreditsLine = "RHCP 2.0.0 · ValvoLor Games";
    }
}
