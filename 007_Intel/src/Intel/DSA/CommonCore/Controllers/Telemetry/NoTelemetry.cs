/*
 * Implements ITelemetryWriter with empty methods, so any events and snapshots given to it are
 * dropped.
 */
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models.Telemetry;

namespace Intel.DSA.CommonCore.Controllers.Telemetry
{
    public class NoTelemetry : ITelemetryWriter
    {
        public void WriteEvent(string eventData, TelemetryEventIds telemetryEventId) { }
        public void WriteSnapshot(string snapshot, bool secureDirectory) { }
    }
}
