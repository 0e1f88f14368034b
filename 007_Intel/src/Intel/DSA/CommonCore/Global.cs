using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Controllers.Telemetry;
using Intel.DSA.CommonCore.Interfaces;

namespace Intel.DSA.CommonCore
{
    /// <summary>
    /// Application-wide service locator. Logging and telemetry start as no-op implementations
    /// until a program assigns its own.
    /// </summary>
    public static class Global
    {
        public static ILogging Logging { get; set; } = new NoLogging();

        public static ILogging NetworkLogging { get; set; } = new NoLogging();

        public static ITelemetry Telemetry { get; set; } = new TelemetryController();

        public static RegistryController Registry { get; } = new RegistryController();

        public static LocalizationController Localization { get; } = new LocalizationController();

        /// <summary>
        /// Null until the program has registered its event source.
        /// </summary>
        public static string EventLogSource { get; set; }
    }
}
