/*
 * Defines exception types for telemetry, each a direct subclass of Exception with no fields of its
 * own. When one is recorded through TelemetryEventException, only its full type name and message
 * are kept, so the class name is what tells the failures apart.
 */
using System;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    // Exceptions recorded through ITelemetry.RecordException; each names the failure it reports.

    public class DsaVersionOutOfDateException : Exception
    {
        public DsaVersionOutOfDateException(string message) : base(message) { }
    }

    public class ErrorAccessingDownloadCacheException : Exception
    {
        public ErrorAccessingDownloadCacheException(string message) : base(message) { }
    }

    public class FailedDownloadInstallerCompareException : Exception
    {
        public FailedDownloadInstallerCompareException(string message) : base(message) { }
    }

    /// <summary>
    /// Without a message argument, the base Exception supplies a generic default message, so only
    /// the type identifies this failure.
    /// </summary>
    public class InvalidDownloadRecordIdException : Exception
    {
        public InvalidDownloadRecordIdException() { }
    }

    public class KillProcessException : Exception
    {
        public KillProcessException(string message) : base(message) { }
    }

    public class NetworkPullFailedException : Exception
    {
        public NetworkPullFailedException(string message) : base(message) { }
    }

    public class NoDataFromDownloadCacheException : Exception
    {
        public NoDataFromDownloadCacheException() { }
    }

    public class NoVersionFromConfigurationDataException : Exception
    {
        /// <summary>
        /// Both forms are offered, and the parameterless one gets the base class's default message.
        /// </summary>
        public NoVersionFromConfigurationDataException() { }
        public NoVersionFromConfigurationDataException(string message) : base(message) { }
    }

    public class ServiceEndpointUnavailableException : Exception
    {
        public ServiceEndpointUnavailableException() { }
    }

    public class StaleDataFromDownloadCacheException : Exception
    {
        public StaleDataFromDownloadCacheException(string message) : base(message) { }
    }

    public class StopServiceFailedException : Exception
    {
        public StopServiceFailedException(string message) : base(message) { }
    }
}
