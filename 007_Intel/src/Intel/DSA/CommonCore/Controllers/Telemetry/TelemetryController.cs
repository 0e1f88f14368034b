/*
 * Turns telemetry model objects into XML event payloads and passes them to an ITelemetryWriter,
 * and reads or writes registry values for an install id and for consent. Each Record method first
 * returns early on missing input. It then builds an event model with the version string given at
 * construction, converts it with ConvertTelemetryObjectToEventSafeXml, and passes the result and
 * the model's EventId to the writer. Download and install records also emit one event per
 * sub-event after the parent. Snapshots take a separate path that keeps the XML declaration and
 * goes to WriteSnapshot, and serialization and registry failures in that path and elsewhere are
 * caught rather than thrown.
 */
using Intel.DSA.CommonCore.Interfaces;
using Microsoft.Win32;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceProcess;
using System.Text;
using System.Xml;
using TelemetryModels = Intel.DSA.CommonCore.Models.Telemetry;


namespace Intel.DSA.CommonCore.Controllers.Telemetry
{
    /// <summary>
    /// Deriving from MarshalByRefObject lets callers in another application domain use this
    /// instance through a proxy instead of a copy.
    /// </summary>
    public class TelemetryController : MarshalByRefObject, ITelemetry
    {
        #region Constructors
        public TelemetryController()
        {
            // This constructor leaves _dsaVersion null, so every event model built afterwards
            // receives a null version.
            this._telemetryWriter = new NoTelemetry();
        }

        public TelemetryController(ITelemetryWriter telemetryWriter, string dsaVersion)
        {
            this._telemetryWriter = telemetryWriter;
            this._dsaVersion = dsaVersion;
        }
        #endregion


        #region Constants
        /// <summary>
        /// Custom patterns with no zero padding on month and day; the timestamp adds 24-hour time
        /// with milliseconds.
        /// </summary>
        public static readonly string XML_DATE_FORMAT = "M/d/yyyy";
        public static readonly string XML_TIMESTAMP_FORMAT = "M/d/yyyy HH:mm:ss.fff";
        #endregion


        #region Private Fields
        private readonly ITelemetryWriter _telemetryWriter;
        private readonly string _dsaVersion;
        /// <summary>
        /// Matches a percent sign followed by one or more digits and captures the digits as the
        /// group "num".
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex _illegalEventDataPattern = new System.Text.RegularExpressions.Regex(@"%(?<num>\d+)", System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.Multiline);
        #endregion


        #region Public Methods

        /// <summary>
        /// Returns the serialized payload, or null if serialization throws or the escaped text is
        /// longer than 31839 characters.
        /// </summary>
        public static string ConvertTelemetryObjectToEventSafeXml(TelemetryModels.TelemetryEventBase telemetryObject)
        {
            try
            {
                // Because ITelemetry is defined in Intel.DSA.CommonCore.Interfaces, all of the telemetry models
                // are serialized in this one place.
                System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(telemetryObject.GetType());

                // Omitting the declaration makes the payload start directly with the root element
                // of the event model.
                System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings { OmitXmlDeclaration = true };
                using (StringWriter stringWriter = new StringWriter())
                using (System.Xml.XmlWriter xmlWriter = XmlWriter.Create(stringWriter, settings))
                {
                    xmlSerializer.Serialize(xmlWriter, telemetryObject);
                    // In the replacement pattern below, "$$" emits a literal dollar sign and
                    // "${num}" the captured digits, so "%42" becomes "$42". A percent sign not
                    // followed by a digit is left unchanged.
                    string eventData = stringWriter.ToString();
                    // %001 is legal in text, but not legal in an XML element value
                    // Since the serializer will replace any special character, like & and < and ", any % that we see can be replaced with $[#]
                    eventData = _illegalEventDataPattern.Replace(eventData, "$$${num}");

                    // Only return the xml if it is within allowed limits
                    if (eventData.Length <= 31839)
                    {
                        return eventData;
                    }
                }
            }
            catch (Exception)
            {
                // swallow exception
            }
            // Callers do not check for this null; they pass it to WriteEvent as it is.
            return null;
        }

        public void SetOsId(string osId)
        {
            try
            {
                // Stores the id as a string value named DsaId under HKLM; any failure is ignored,
                // so the caller gets no sign that the write did not happen.
                Global.Registry.SetStringValue(RegistryHive.LocalMachine, @"Software\Intel\Driver and Support Assistant", "DsaId", osId);
            }
            catch (Exception)
            {
                // swallow exception
            }
        }


        public void RecordAppInstall(string installResult, TelemetryModels.TelemetryInstallerType source)
        {
            // Null, empty or whitespace-only results produce no event at all.
            if (string.IsNullOrWhiteSpace(installResult))
            {
                return;
            }

            TelemetryModels.TelemetryEventAppInstall eventAppInstall = new TelemetryModels.TelemetryEventAppInstall(installResult, source, _dsaVersion);
            string eventData = ConvertTelemetryObjectToEventSafeXml(eventAppInstall);
            // eventData is null when conversion failed or the payload was too long.
            _telemetryWriter.WriteEvent(eventData, eventAppInstall.EventId);
        }


        public void RecordAppUninstall(string uninstallResult, TelemetryModels.TelemetryInstallerType source)
        {
            if (string.IsNullOrWhiteSpace(uninstallResult))
            {
                return;
            }

            TelemetryModels.TelemetryEventAppUninstall telemetryEventAppUninstall = new TelemetryModels.TelemetryEventAppUninstall(uninstallResult, source, _dsaVersion);
            string eventData = ConvertTelemetryObjectToEventSafeXml(telemetryEventAppUninstall);
            _telemetryWriter.WriteEvent(eventData, telemetryEventAppUninstall.EventId);
        }


        public void RecordAppUpgrade(string upgradeResult, string previousVersion, TelemetryModels.TelemetryInstallerType source)
        {
            // Both the result and the previous version are required; if either is blank, nothing
            // is recorded.
            if (string.IsNullOrWhiteSpace(upgradeResult) || string.IsNullOrWhiteSpace(previousVersion))
            {
                return;
            }

            TelemetryModels.TelemetryEventAppUpgrade telEventAppUpgrade = new TelemetryModels.TelemetryEventAppUpgrade(previousVersion, upgradeResult, source, _dsaVersion);
            string eventData = ConvertTelemetryObjectToEventSafeXml(telEventAppUpgrade);
            _telemetryWriter.WriteEvent(eventData, telEventAppUpgrade.EventId);
        }


        public void RecordDownload(TelemetryModels.TelemetryUpdateDetails details)
        {
            if (details == null)
            {
                return;
            }

            TelemetryModels.TelemetryEventUpdateDownload telEventDownload = new TelemetryModels.TelemetryEventUpdateDownload(details, _dsaVersion);
            string eventData = ConvertTelemetryObjectToEventSafeXml(telEventDownload);
            _telemetryWriter.WriteEvent(eventData, telEventDownload.EventId);

            // Each sub-event is converted and written separately after the parent event, each with
            // its own EventId.
            foreach (TelemetryModels.TelemetryEventUpdateDetail subEvent in telEventDownload.SubEvents)
            {
                eventData = ConvertTelemetryObjectToEventSafeXml(subEvent);
                _telemetryWriter.WriteEvent(eventData, subEvent.EventId);
            }
        }


        public void RecordInstall(TelemetryModels.TelemetryUpdateDetails details)
        {
            if (details == null)
            {
                return;
            }

            TelemetryModels.TelemetryEventUpdateInstall telEventInstall = new TelemetryModels.TelemetryEventUpdateInstall(details, _dsaVersion);
            string eventData = ConvertTelemetryObjectToEventSafeXml(telEventInstall);
            _telemetryWriter.WriteEvent(eventData, telEventInstall.EventId);

            foreach (TelemetryModels.TelemetryEventUpdateDetail subEvent in telEventInstall.SubEvents)
            {
                eventData = ConvertTelemetryObjectToEventSafeXml(subEvent);
                _telemetryWriter.WriteEvent(eventData, subEvent.EventId);
            }
        }



        /// <summary>
        /// When the caller omits callingMemberName, the compiler fills it with the caller's method
        /// or property name.
        /// </summary>
        public void RecordException(Exception ex, Type type, bool fromIntegrationBridge = false, [System.Runtime.CompilerServices.CallerMemberName] string callingMemberName = "")
        {
            if (ex == null || type == null)
            {
                return;
            }

            // The module name is the file name of the module that defines the type, and
            // type.ToString() gives its full name.
            TelemetryModels.TelemetryEventException telEventException = new TelemetryModels.TelemetryEventException(type.Module.Name, type.ToString(), fromIntegrationBridge, callingMemberName, ex, _dsaVersion);
            string eventData = ConvertTelemetryObjectToEventSafeXml(telEventException);
            _telemetryWriter.WriteEvent(eventData, telEventException.EventId);
        }


        public void RecordSnapshot(TelemetryModels.TelemetrySnapshot snapshot, bool secureDirectory)
        {
            if (snapshot == null)
            {
                return;
            }

            try
            {
                // This overwrites OS and DSAVersion on the caller's snapshot object, so the caller
                // sees these values after the call.
                snapshot.OS = new TelemetryModels.TelemetryOSDetails();
                snapshot.DSAVersion = _dsaVersion;

                System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(TelemetryModels.TelemetrySnapshot));

                // The writer reports UTF-8, so the XML declaration that XmlWriter emits names
                // utf-8 instead of the utf-16 a plain StringWriter would give.
                using (Utf8StringWriter stringWriter = new Utf8StringWriter())
                using (System.Xml.XmlWriter xmlWriter = XmlWriter.Create(stringWriter))
                {
                    xmlSerializer.Serialize(xmlWriter, snapshot);
                    // Unlike events, the snapshot text keeps its XML declaration and has no length
                    // limit or percent escaping.
                    _telemetryWriter.WriteSnapshot(stringWriter.ToString(), secureDirectory);
                }
            }
            catch (Exception)
            {
                // swallow exception
            }
        }


        public bool GetOptIn()
        {
            int? intValue = null;

            try
            {
                // Any failure to read the value, such as access being refused, leaves intValue
                // null.
                intValue = Global.Registry.GetIntValue(RegistryHive.LocalMachine, "SOFTWARE\\Intel\\SUR\\ICIP", "Consent");
            }
            catch (Exception)
            {
                // swallow exception
            }

            // Opt-in is true only when Consent is exactly 1; a missing value, any other number or
            // a failed read all give false.
            return intValue == 1;
        }

        #endregion


        #region Private Classes
        /// <summary>
        /// Overrides only the reported encoding; the text is still held in memory as a .NET string.
        /// </summary>
        private class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding
            {
                get
                {
                    return Encoding.UTF8;
                }
            }
        }
        #endregion
    }

}
