namespace Intel.DSA.CommonCore.Models
{
    /// <summary>
    /// Severity names written to the fallback log.
    /// </summary>
    public static class Severities
    {
        public const string Error = "Error";
        public const string Warning = "Warning";
        public const string Information = "Information";
    }
}
