using System;
using System.Reflection;

namespace Intel.DSA.Service
{
    /// <summary>
    /// The DSA service's own version, read once from this assembly.
    /// </summary>
    public static class SelfVersion
    {
        public static Version DsaVersion { get; } = Assembly.GetExecutingAssembly().GetName().Version;

        public static string DsaVersionString { get; } = DsaVersion.ToString();
    }
}
