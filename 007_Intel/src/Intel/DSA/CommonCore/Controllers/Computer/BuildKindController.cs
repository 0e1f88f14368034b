namespace Intel.DSA.CommonCore.Controllers.Computer
{
    using System;
    using System.Reflection;

    using Intel.DSA.CommonCore.Interfaces;

    /// <summary>
    /// A Debug build is a dev build, a Release build whose informational version names "beta" is
    /// a beta build, and any other is a production build. The entry assembly is judged unless
    /// another is set.
    /// </summary>
    public class BuildKindController : IBuildKind
    {
        private Assembly _assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();

        public void SetAssembly(Assembly assembly)
        {
            _assembly = assembly;
        }

        public bool IsDevBuild()
        {
            return string.Equals(_assembly.GetCustomAttribute<AssemblyConfigurationAttribute>()?.Configuration, "Debug", StringComparison.OrdinalIgnoreCase);
        }

        public bool IsBetaBuild()
        {
            string version = _assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? string.Empty;
            return !IsDevBuild() && version.IndexOf("beta", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public bool IsProdBuild()
        {
            return !IsDevBuild() && !IsBetaBuild();
        }
    }
}
