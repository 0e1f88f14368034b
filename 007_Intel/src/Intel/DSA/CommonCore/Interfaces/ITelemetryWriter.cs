/*
 * Declares the output side of telemetry: writing event text tagged with a TelemetryEventIds value,
 * and writing snapshot text.
 */
using Intel.DSA.CommonCore.Models;
using Intel.DSA.CommonCore.Models.Telemetry;

namespace Intel.DSA.CommonCore.Interfaces
{
  public interface ITelemetryWriter
  {
    void WriteEvent(string eventData, TelemetryEventIds telemetryEventId);
    void WriteSnapshot(string snapshot, bool secureDirectory);
  }
}
