using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Controllers.Telemetry;
using Intel.DSA.CommonCore.Interfaces;

namespace Intel.DSA.CommonCore
{
    /// <summary>
    /// Application-wide service locator. The loggers start as service loggers that a program
    /// initializes or replaces; telemetry starts as a no-op writer.
    /// </summary>
    public static class Global
    {
        public static ILogging Logging { get; set; } = new LoggingController(true);

        public static ILogging NetworkLogging { get; set; } = new LoggingController(true);

        public static ITelemetry Telemetry { get; set; } = new TelemetryController();

        public static RegistryController Registry { get; } = new RegistryController();

        public static LocalizationController Localization { get; } = new LocalizationController();

        /// <summary>
        /// Null until the program has registered its event source.
        /// </summary>
        public static string EventLogSource { get; set; }
    }
}
