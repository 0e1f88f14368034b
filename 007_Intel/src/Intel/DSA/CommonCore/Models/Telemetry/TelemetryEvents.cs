/*
 * Defines the XML-serialisable telemetry payloads. Every event derives from TelemetryEventBase,
 * carries DSAVersion, and exposes its id through an EventId property that XmlIgnore keeps out of
 * the XML. Each concrete class can be created without arguments for the serialiser, and most also
 * have a constructor that fills their fields. Download and install batches turn a
 * TelemetryUpdateDetails into one batch event plus a list of detail events kept out of the batch's
 * XML. TelemetryOSDetails and TelemetrySnapshot describe the machine rather than an event.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    /// <summary>
    /// Base of the events that TelemetryController serialises to XML; each event names its id.
    /// </summary>
    public abstract class TelemetryEventBase
    {
        /// <summary>
        /// Computed by each subclass and never serialised, so the event kind comes only from the
        /// concrete type.
        /// </summary>
        [XmlIgnore]
        public abstract TelemetryEventIds EventId { get; }

        public string DSAVersion { get; set; }
    }

    public class TelemetryEventAppInstall : TelemetryEventBase
    {
        /// <summary>
        /// XmlSerializer creates instances through this parameterless constructor.
        /// </summary>
        public TelemetryEventAppInstall() { }

        public TelemetryEventAppInstall(string installResult, TelemetryInstallerType source, string dsaVersion)
        {
            InstallResult = installResult;
            Source = source;
            DSAVersion = dsaVersion;
        }

        public override TelemetryEventIds EventId => TelemetryEventIds.AppInstall;
        public string InstallResult { get; set; }
        public TelemetryInstallerType Source { get; set; }
    }

    public class TelemetryEventAppUninstall : TelemetryEventBase
    {
        public TelemetryEventAppUninstall() { }

        public TelemetryEventAppUninstall(string uninstallResult, TelemetryInstallerType source, string dsaVersion)
        {
            UninstallResult = uninstallResult;
            Source = source;
            DSAVersion = dsaVersion;
        }

        public override TelemetryEventIds EventId => TelemetryEventIds.AppUninstall;
        public string UninstallResult { get; set; }
        public TelemetryInstallerType Source { get; set; }
    }

    public class TelemetryEventAppUpgrade : TelemetryEventBase
    {
        public TelemetryEventAppUpgrade() { }

        public TelemetryEventAppUpgrade(string previousVersion, string upgradeResult, TelemetryInstallerType source, string dsaVersion)
        {
            PreviousVersion = previousVersion;
            UpgradeResult = upgradeResult;
            Source = source;
            DSAVersion = dsaVersion;
        }

        public override TelemetryEventIds EventId => TelemetryEventIds.AppUpgrade;
        public string PreviousVersion { get; set; }
        public string UpgradeResult { get; set; }
        public TelemetryInstallerType Source { get; set; }
    }

    public class TelemetryEventException : TelemetryEventBase
    {
        public TelemetryEventException() { }

        public TelemetryEventException(string moduleName, string typeName, bool fromIntegrationBridge, string callingMemberName, Exception exception, string dsaVersion)
        {
            ModuleName = moduleName;
            TypeName = typeName;
            FromIntegrationBridge = fromIntegrationBridge;
            CallingMemberName = callingMemberName;
            // Only the exception's full type name and message are kept, as plain strings; a null
            // exception leaves both null.
            ExceptionType = exception?.GetType().FullName;
            ExceptionMessage = exception?.Message;
            DSAVersion = dsaVersion;
        }

        public override TelemetryEventIds EventId => TelemetryEventIds.Exception;
        public string ModuleName { get; set; }
        public string TypeName { get; set; }
        public bool FromIntegrationBridge { get; set; }
        public string CallingMemberName { get; set; }
        public string ExceptionType { get; set; }
        public string ExceptionMessage { get; set; }
    }

    /// <summary>
    /// One update of a download or install; written as its own event after the parent event.
    /// </summary>
    public class TelemetryEventUpdateDetail : TelemetryEventBase
    {
        public override TelemetryEventIds EventId => TelemetryEventIds.UpdateDetail;
        /// <summary>
        /// These fields come from the caller, and DSAVersion is stamped later by the batch
        /// constructor.
        /// </summary>
        public int UpdateId { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public string Result { get; set; }
    }

    /// <summary>
    /// What a caller reports about a batch of downloads or installs.
    /// </summary>
    public class TelemetryUpdateDetails
    {
        public string Result { get; set; }
        /// <summary>
        /// Starts as an empty list, so a caller can add updates without creating one.
        /// </summary>
        public List<TelemetryEventUpdateDetail> Updates { get; set; } = new List<TelemetryEventUpdateDetail>();
    }

    /// <summary>
    /// A batch of downloads or installs; its updates are written as sub-events.
    /// </summary>
    public abstract class TelemetryEventUpdateBatch : TelemetryEventBase
    {
        protected TelemetryEventUpdateBatch() { }

        protected TelemetryEventUpdateBatch(TelemetryUpdateDetails details, string dsaVersion)
        {
            // details must not be null, since its Result is read first.
            Result = details.Result;
            DSAVersion = dsaVersion;
            // The caller's list is adopted, not copied, and a null list becomes a new empty one.
            // Each detail's DSAVersion is overwritten with the batch's version, which the caller's
            // objects also see.
            SubEvents = details.Updates ?? new List<TelemetryEventUpdateDetail>();
            SubEvents.ForEach(e => e.DSAVersion = dsaVersion);
            // UpdateCount is fixed at construction, so later changes to SubEvents do not update
            // it. With three updates, the batch records 3.
            UpdateCount = SubEvents.Count;
        }

        public string Result { get; set; }
        public int UpdateCount { get; set; }

        /// <summary>
        /// Kept out of the batch's XML; the count above is what the batch event itself carries.
        /// </summary>
        [XmlIgnore]
        public List<TelemetryEventUpdateDetail> SubEvents { get; set; } = new List<TelemetryEventUpdateDetail>();
    }

    public class TelemetryEventUpdateDownload : TelemetryEventUpdateBatch
    {
        public TelemetryEventUpdateDownload() { }

        public TelemetryEventUpdateDownload(TelemetryUpdateDetails details, string dsaVersion) : base(details, dsaVersion) { }

        public override TelemetryEventIds EventId => TelemetryEventIds.UpdateDownload;
    }

    public class TelemetryEventUpdateInstall : TelemetryEventUpdateBatch
    {
        public TelemetryEventUpdateInstall() { }

        public TelemetryEventUpdateInstall(TelemetryUpdateDetails details, string dsaVersion) : base(details, dsaVersion) { }

        public override TelemetryEventIds EventId => TelemetryEventIds.UpdateInstall;
    }

    /// <summary>
    /// Filled from the running operating system when constructed.
    /// </summary>
    public class TelemetryOSDetails
    {
        public TelemetryOSDetails()
        {
            // The values come from the running machine at construction. A deserialiser that calls
            // this constructor then overwrites them with the stored values.
            Version = Environment.OSVersion.VersionString;
            Is64Bit = Environment.Is64BitOperatingSystem;
        }

        public string Version { get; set; }
        public bool Is64Bit { get; set; }
    }

    public class TelemetrySnapshot
    {
        public string DSAVersion { get; set; }
        /// <summary>
        /// OS stays null until assigned; nothing here fills it.
        /// </summary>
        public TelemetryOSDetails OS { get; set; }
    }
}
