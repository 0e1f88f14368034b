/*
 * Reads Windows Management Instrumentation data through System.Management and keeps it in a cache
 * shaped as a tree: namespace, then class, then instance, then property. SearchNamespace creates
 * or reuses a WmiNamespace that holds a ManagementScope. SearchClass builds a WmiClass, whose
 * constructor queries every instance of the class and wraps each one as a WmiInstance. Each
 * WmiInstance copies all its properties into WmiProperty objects, and string values are cleaned of
 * characters that XML does not allow. The instance, property, filter and driver lookups walk down
 * this cache, while ExecuteWmiQuery runs free-form queries and caches their results separately,
 * keyed by namespace, naming property and query text. The string helpers at the end clean up
 * computer-system values such as manufacturer and model.
 */
namespace Intel.DSA.CommonCore.Controllers.Computer
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Linq;
    using System.Management;
    using System.Xml;

    using Intel.DSA.CommonCore.Interfaces;
    using Intel.DSA.CommonCore.Models;
    using System.Globalization;
    using System.Text.RegularExpressions;

    /// <summary>
    /// WmiSearchController
    /// </summary>
    public sealed class WmiSearchController : LoggingBaseClass
    {
        #region Class Definitions
        /// <summary>
        /// WmiNamespace
        /// </summary>
        public class WmiNamespace
        {
            #region Properites
            /// <summary>
            /// Name
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// Classes
            /// </summary>
            public Dictionary<string, WmiClass> Classes { get; }

            /// <summary>
            /// ManagementScope
            /// </summary>
            public ManagementScope ManagementScope { get; }
            #endregion

            #region Constructors
            /// <summary>
            /// WmiNamespace
            /// </summary>
            /// <param name="namespaceName">namespaceName</param>
            public WmiNamespace(string namespaceName = WmiSearchController.DEFAULT_NAMESPACE)
            {
                // The name is also used as the scope path, so it must be a path WMI accepts, such
                // as the default root\CIMV2; Classes starts empty and only SearchClass fills it.
                Name = namespaceName;
                Classes = new Dictionary<string, WmiClass>();
                // The scope is only created here; nothing in this constructor connects to WMI or
                // runs a query.
                ManagementScope = new ManagementScope(namespaceName);
            }
            #endregion
        }

        /// <summary>
        /// WmiClass
        /// </summary>
        public class WmiClass
        {
            #region Properites
            /// <summary>
            /// Namespace
            /// </summary>
            public WmiNamespace Namespace { get; }

            /// <summary>
            /// Name
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// Instances
            /// </summary>
            public Dictionary<string, WmiInstance> Instances { get; }

            /// <summary>
            /// SelectQuery
            /// </summary>
            public SelectQuery SelectQuery { get; }
            #endregion

            #region Constructors
            /// <summary>
            /// WmiClass
            /// </summary>
            /// <param name="wmiNamespace">wmiNamespace</param>
            /// <param name="className">className</param>
            /// <param name="logging">logging</param>
            /// <param name="instanceNameProperty">instanceNameProperty</param>
            public WmiClass(WmiNamespace wmiNamespace, string className, ILogging logging, string instanceNameProperty = null)
            {
                // Constructing a WmiClass runs its query at once, so the full cost of reading
                // every instance is paid here and later lookups are plain dictionary reads.
                Namespace = wmiNamespace;
                Name = className;
                Instances = new Dictionary<string, WmiInstance>();
                // A SelectQuery built from only a class name selects every property of every
                // instance of that class.
                SelectQuery = new SelectQuery(className);

                // Build the class instances
                using (var wmiSearcher = new ManagementObjectSearcher(Namespace.ManagementScope, SelectQuery))
                {
                    using ManagementObjectCollection managementObjectCollection = wmiSearcher.Get();
                    // Only items that are ManagementObject are wrapped; any other
                    // ManagementBaseObject in the collection is skipped without logging.
                    foreach (ManagementBaseObject managementBaseObject in managementObjectCollection)
                    {
                        if (managementBaseObject is ManagementObject wmiManagementObject)
                        {
                            // The instance key is its relative path unless instanceNameProperty
                            // names a property with a non-null value, in which case that value's
                            // string becomes the key.
                            WmiInstance wmiInstance = new WmiInstance(this, wmiManagementObject, logging, instanceNameProperty);

                            // On a duplicate key the first instance is kept and later ones are
                            // logged and dropped; this happens when instanceNameProperty names a
                            // value that is not unique across instances.
                            if (!Instances.ContainsKey(wmiInstance.Name))
                            {
                                Instances.Add(wmiInstance.Name, wmiInstance);
                            }
                            else
                            {
                                logging.TraceError("Duplicate instance name key " + wmiInstance.Name + " in " + className, GetType(), ".ctor");
                            }
                        }
                    }
                }
            }
            #endregion

            #region Methods

            /// <summary>
            /// Instance
            /// </summary>
            /// <param name="instanceName"></param>
            /// <returns></returns>
            public WmiInstance Instance(string instanceName)
            {
                // An unknown name returns null rather than throwing, but a null name still throws,
                // because Dictionary rejects null keys.
                if (Instances.ContainsKey(instanceName))
                {
                    return Instances[instanceName];
                }
                else
                {
                    return null;
                }
            }
            #endregion
        }

        /// <summary>
        /// WmiInstance
        /// </summary>
        public class WmiInstance
        {
            #region Properites
            /// <summary>
            /// Class
            /// </summary>
            public WmiClass Class { get; }

            /// <summary>
            /// Name
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// Properties
            /// </summary>
            public Dictionary<string, WmiProperty> Properties { get; }

            /// <summary>
            /// ManagementObject
            /// </summary>
            public ManagementObject ManagementObject { get; }
            #endregion

            #region Constructors
            /// <summary>
            /// WmiInstance
            /// </summary>
            /// <param name="wmiClass">wmiClass</param>
            /// <param name="managementObject">managementObject</param>
            /// <param name="logging">logging</param>
            /// <param name="instanceNameProperty">instanceNameProperty</param>
            public WmiInstance(WmiClass wmiClass, ManagementObject managementObject, ILogging logging, string instanceNameProperty = null) : this(managementObject, logging, instanceNameProperty)
            {
                // The chained constructor runs first and builds all properties, so Class is still
                // null while they are read and is set only afterwards.
                Class = wmiClass;
            }

            /// <summary>
            /// WmiInstance
            /// </summary>
            /// <param name="managementObject">managementObject</param>
            /// <param name="logging">logging</param>
            /// <param name="instanceNameProperty">instanceNameProperty</param>
            public WmiInstance(ManagementObject managementObject, ILogging logging, string instanceNameProperty = null)
            {
                // Name starts as the WMI relative path and may be replaced in the loop below by
                // the value of instanceNameProperty.
                Properties = new Dictionary<string, WmiProperty>();
                ManagementObject = managementObject;
                Name = managementObject.Path.RelativePath;

                // Build the instance properties
                foreach (PropertyData propertyData in ManagementObject.Properties)
                {
                    // Each property is wrapped so that its string value is checked and cleaned for
                    // XML before it is stored.
                    WmiProperty wmiProperty = new WmiProperty(propertyData);

                    // A repeated property name makes Add throw; the error is logged, the first
                    // entry is kept, and the loop goes on to the naming check and the next
                    // property.
                    try
                    {
                        Properties.Add(wmiProperty.Name, wmiProperty);
                    }
                    catch (Exception ex)
                    {
                        logging.TraceError(ex, wmiProperty.Name, GetType(), ".ctor");
                    }

                    // The match is ordinal and case-sensitive, and a null instanceNameProperty
                    // never matches. The cleaned Value is used, so a name taken from a string
                    // property has already had invalid XML characters removed.
                    if (wmiProperty.Name == instanceNameProperty && wmiProperty.Value != null)
                    {
                        Name = wmiProperty.Value.ToString();
                    }
                }
            }
            #endregion Constructors

            #region Methods
            /// <summary>
            /// Property
            /// </summary>
            /// <param name="propertyName">propertyName</param>
            /// <returns></returns>
            public WmiProperty Property(string propertyName)
            {
                // As with WmiClass.Instance, a missing name gives null and a null name throws.
                if (Properties.ContainsKey(propertyName))
                {
                    return Properties[propertyName];
                }
                else
                {
                    return null;
                }
            }
            #endregion
        }

        /// <summary>
        /// WmiProperty
        /// </summary>
        public class WmiProperty
        {
            #region Properites
            /// <summary>
            /// Name
            /// </summary>
            public string Name;

            /// <summary>
            /// Value
            /// </summary>
            public object Value;

            /// <summary>
            /// PropertyData
            /// </summary>
            public PropertyData PropertyData;
            #endregion

            #region Constructors
            /// <summary>
            /// WmiProperty
            /// </summary>
            /// <param name="propertyData">propertyData</param>
            public WmiProperty(PropertyData propertyData)
            {
                // Value holds the cleaned value while PropertyData keeps the raw WMI data, so the
                // two can differ for strings that contain characters XML does not allow.
                Name = propertyData.Name;
                Value = ValidateValue(propertyData.Value);
                PropertyData = propertyData;
            }
            #endregion

            #region Methods
            /// <summary>
            /// Only strings are changed; numbers, arrays, null and all other values are returned as
            /// they are.
            /// </summary>
            private object ValidateValue(object value)
            {
                object result;
                string valueString = value as string;

                if (valueString != null)
                {
                    try
                    {
                        // VerifyXmlChars returns its argument when every character is valid and
                        // throws XmlException otherwise, so a clean string passes with one scan
                        // and no copy.
                        string validatedValueString = XmlConvert.VerifyXmlChars(valueString);
                        result = validatedValueString;
                    }
                    catch (XmlException)
                    {
                        // The fallback rebuilds the string one character at a time and keeps only
                        // the allowed characters.
                        string validateValueString = RemoveInvalidXmlChars(valueString.ToCharArray());
                        result = validateValueString;
                    }
                }
                else
                {
                    return value;
                }

                return result;
            }

            private static string RemoveInvalidXmlChars(char[] characters)
            {
                StringBuilder sb = new StringBuilder();

                for (var i = 0; i < characters.Length; i++)
                {
                    char currentCharacter = characters[i];

                    // Each nested test rules out one range; a character that passes all of them is
                    // appended, and continue skips the surrogate-pair check below.
                    if (!((currentCharacter >= '\u0000') && (currentCharacter <= '\u0008')))
                    {
                        if (!new int[] { '\u000B', '\u000C' }.Contains(currentCharacter))
                        {
                            if (!((currentCharacter >= '\u000E') && (currentCharacter <= '\u001F')))
                            {
                                if (!((currentCharacter >= '\u007F') && (currentCharacter <= '\u0084')))
                                {
                                    if (!((currentCharacter >= '\u0086') && (currentCharacter <= '\u009F')))
                                    {
                                        if (!((currentCharacter >= '\uD800') && (currentCharacter <= '\uDFFF')))
                                        {
                                            if (!new int[] { '\uFFFE', '\uFFFF' }.Contains(currentCharacter))
                                            {
                                                sb.Append(currentCharacter);
                                                continue;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (char.IsHighSurrogate(currentCharacter) && (i + 1 < characters.Length) &&
                        char.IsLowSurrogate(characters[i + 1]))
                    {
                        sb.Append(currentCharacter);
                        sb.Append(characters[i + 1]);
                        i++;
                    }
                }

                // An empty array produces an empty string, and so does an array whose characters
                // are all excluded.
                return sb.ToString();
            }
            #endregion
        }
        #endregion

        #region Properties
        /// <summary>
        /// DEFAULT_NAMESPACE
        /// </summary>
        public const string DEFAULT_NAMESPACE = @"root\CIMV2";

        /// <summary>
        /// BLANK_PROPERTY_VALUE
        /// </summary>
        private const string BLANK_PROPERTY_VALUE = "";
        #endregion

        #region Data Members
        /// <summary>
        /// _namespaces
        /// </summary>
        private readonly Dictionary<string, WmiNamespace> _namespaces;

        /// <summary>
        /// _queries
        /// </summary>
        private readonly Dictionary<string, List<WmiInstance>> _queries;

        /// <summary>
        /// _logging
        /// </summary>
        private readonly ILogging _logging;

        /// <summary>
        /// SuppressLogging
        /// </summary>
        public bool SuppressLogging { get; set; }

        /// <summary>
        /// Known OEM placeholders for device manufacturer and model
        /// </summary>
        private readonly string[] OemPlaceholders = {
            "To Be Filled By O.E.M.",
            "System Manufacturer",
            "System Product Name"
        };
        #endregion

        #region Constructors
        /// <summary>
        /// WmiSearchController
        /// </summary>
        /// <param name="logging"></param>
        public WmiSearchController(ILogging logging)
        {
            // _namespaces holds the namespace, class and instance tree, and _queries holds
            // ExecuteWmiQuery results on their own, so the same data read both ways is fetched and
            // stored twice; both caches last as long as the controller.
            _namespaces = new Dictionary<string, WmiNamespace>();
            _queries = new Dictionary<string, List<WmiInstance>>();
            _logging = logging;
        }
        #endregion

        #region Search and Build Cache from WMI Data
        /// <summary>
        /// SearchNamespace
        /// </summary>
        /// <param name="namespaceName">namespaceName</param>
        /// <returns></returns>
        public WmiNamespace SearchNamespace(string namespaceName)
        {
            // The default string comparer is ordinal and case-sensitive, so names that differ only
            // in case create separate entries, each with its own scope.
            if (_namespaces.ContainsKey(namespaceName))
            {
                return _namespaces[namespaceName];
            }

            // Creating the namespace queries nothing; its classes are added one at a time, when
            // SearchClass is called for them.
            WmiNamespace wmiNamespace = new WmiNamespace(namespaceName);

            // Add this namespace and its classes to our cache
            try
            {
                // If Add fails, the error is logged and the new namespace is still returned, but
                // it is not cached, so classes found through it are not cached for later calls
                // either.
                _namespaces.Add(namespaceName, wmiNamespace);
            }
            catch (Exception ex)
            {
                _logging.TraceError(ex, GetType(), nameof(SearchNamespace));
            }

            return wmiNamespace;
        }

        /// <summary>
        /// SearchClass
        /// </summary>
        /// <param name="className">className</param>
        /// <returns></returns>
        public WmiClass SearchClass(string className)
        {
            // Uses the default namespace, and instances are keyed by their relative paths because
            // no naming property is passed.
            return SearchClass(DEFAULT_NAMESPACE, className);
        }

        /// <summary>
        /// SearchClass
        /// </summary>
        /// <param name="namespaceName">namespaceName</param>
        /// <param name="className">className</param>
        /// <param name="instanceNameProperty">instanceNameProperty</param>
        /// <returns></returns>
        public WmiClass SearchClass(string namespaceName, string className, string instanceNameProperty = null)
        {
            // SuppressLogging silences only the start and end traces; errors are still logged
            // through _logging.
            if (!SuppressLogging)
            {
                this.TraceMethodStart("namespaceName: " + namespaceName + ", className: " + className + (instanceNameProperty != null ? ", instanceNameProperty: " + instanceNameProperty : ""));
            }

            // The namespace is found or created first so that the new class is cached inside it.
            WmiNamespace wmiNamespace = SearchNamespace(namespaceName);

            // Already did this search before?
            if (wmiNamespace.Classes.ContainsKey(className))
            {
                if (!SuppressLogging)
                {
                    this.TraceMethodEnd("Found cached WmiClass");
                }

                // The cached class is returned whatever instanceNameProperty is passed now, so the
                // naming chosen on the first search of a class in a namespace applies to every
                // later search of that class.
                return wmiNamespace.Classes[className];
            }

            // The constructor runs the WMI query right away; nothing here catches its exceptions,
            // such as one for an unknown class, so they reach the caller.
            WmiClass wmiClass = new WmiClass(wmiNamespace, className, _logging, instanceNameProperty);

            // Add this class and its instances and properties to our cache
            try
            {
                // The check keeps an entry that is already present from being replaced; any
                // failure is logged and the new class is returned anyway.
                if (!wmiNamespace.Classes.ContainsKey(className))
                {
                    wmiNamespace.Classes.Add(className, wmiClass);
                }
            }
            catch (Exception ex)
            {
                _logging.TraceError(ex, className, GetType(), nameof(SearchClass));
            }

            if (!SuppressLogging)
            {
                this.TraceMethodEnd("Created new WmiClass");
            }

            return wmiClass;
        }

        /// <summary>
        /// SearchClassWithInstanceFilter
        /// </summary>
        /// <param name="namespaceName"></param>
        /// <param name="className"></param>
        /// <param name="filterProperty"></param>
        /// <param name="filterValue"></param>
        /// <param name="filterMatch"></param>
        /// <returns></returns>
        public WmiClass SearchClassWithInstanceFilter(string namespaceName, string className, string filterProperty, string filterValue, SystemGatherNodeFilterMatch filterMatch)
        {
            // No naming property is passed, so instance keys are relative paths unless an earlier
            // search of this class in this namespace set another naming property.
            WmiClass wmiClass = SearchClass(namespaceName, className);

            // If either filter string is null or whitespace, the class is returned unfiltered.
            if (!string.IsNullOrWhiteSpace(filterProperty) && !string.IsNullOrWhiteSpace(filterValue))
            {
                if (wmiClass != null)
                {
                    if (wmiClass.Instances?.Count > 0)
                    {
                        // Iterate in a copy so we can remove instances as we go
                        foreach (string instanceName in new List<string>(wmiClass.Instances.Keys))
                        {
                            // Get the filter property matching instance
                            bool containsFilterProperty = false;
                            // A missing instance, property or value gives a null string, and a
                            // null string never matches the non-blank filterValue in either mode,
                            // so such instances are removed.
                            string instancePropertyString = wmiClass.Instance(instanceName)?.Property(filterProperty)?.Value?.ToString();

                            // Contains means a case-insensitive substring test, so the filter
                            // "usb" matches "Generic USB Hub"; any other filterMatch value means
                            // case-insensitive equality with the whole value.
                            if (filterMatch == SystemGatherNodeFilterMatch.Contains)
                            {
                                // filterValue was already checked for null and whitespace above,
                                // so this test always passes.
                                if (filterValue != null)
                                {
                                    // When instancePropertyString is null, IndexOf is not called
                                    // and the result is a null int?, and null >= 0 is false, so
                                    // the instance does not match.
                                    containsFilterProperty = instancePropertyString?.IndexOf(filterValue, StringComparison.OrdinalIgnoreCase) >= 0;
                                }
                            }
                            else
                            {
                                containsFilterProperty = string.Equals(instancePropertyString, filterValue, StringComparison.OrdinalIgnoreCase);
                            }

                            // If property doesn't match, remove the instance from the set
                            if (!containsFilterProperty)
                            {
                                // The removal changes Instances of the cached WmiClass that
                                // SearchClass returned, so later searches of this class on this
                                // controller see only the instances that were kept.
                                wmiClass.Instances.Remove(instanceName);
                            }
                        }
                    }
                }
            }

            return wmiClass;
        }

        /// <summary>
        /// SearchInstance
        /// </summary>
        /// <param name="namespaceName">namespaceName</param>
        /// <param name="className">className</param>
        /// <param name="instanceName">instanceName</param>
        /// <returns></returns>
        public WmiInstance SearchInstance(string namespaceName, string className, string instanceName)
        {
            // The result stays null when the class has no instance under that name.
            WmiInstance wmiInstance = null;
            WmiClass wmiClass = SearchClass(namespaceName, className);

            if (wmiClass != null)
            {
                if (wmiClass.Instances.ContainsKey(instanceName))
                {
                    wmiInstance = wmiClass.Instances[instanceName];
                }
            }

            return wmiInstance;
        }

        /// <summary>
        /// SearchProperty
        /// </summary>
        /// <param name="className">className</param>
        /// <param name="instanceName">instanceName</param>
        /// <param name="propertyName">propertyName</param>
        /// <returns></returns>
        public WmiProperty SearchProperty(string className, string instanceName, string propertyName)
        {
            // Uses the default namespace; the instance name must match the keys that were chosen
            // when the class was first searched.
            return SearchProperty(DEFAULT_NAMESPACE, className, instanceName, propertyName);
        }

        /// <summary>
        /// SearchProperty
        /// </summary>
        /// <param name="namespaceName">namespaceName</param>
        /// <param name="className">className</param>
        /// <param name="instanceName">instanceName</param>
        /// <param name="propertyName">propertyName</param>
        /// <returns></returns>
        public WmiProperty SearchProperty(string namespaceName, string className, string instanceName, string propertyName)
        {
            this.TraceMethodStart("namespaceName: " + namespaceName + ", className: " + className + ", instanceName: " + instanceName + ", propertyName: " + propertyName);

            WmiProperty wmiProperty = null;
            // Instance names here are relative paths unless the class was first searched with an
            // instanceNameProperty, because SearchClass caches the first naming it sees.
            WmiInstance wmiInstance = SearchInstance(namespaceName, className, instanceName);

            // Now find the property
            if (wmiInstance != null)
            {
                // A missing property gives null and does not throw.
                if (wmiInstance.Properties.ContainsKey(propertyName))
                {
                    wmiProperty = wmiInstance.Properties[propertyName];
                }
            }

            this.TraceMethodEnd("");
            return wmiProperty;
        }

        /// <summary>
        /// ExecuteWmiQuery
        /// </summary>
        /// <param name="namespaceName">namespaceName</param>
        /// <param name="queryString">queryString</param>
        /// <param name="instanceNameProperty">instanceNameProperty</param>
        /// <returns></returns>
        public List<WmiInstance> ExecuteWmiQuery(string namespaceName, string queryString, string instanceNameProperty = null)
        {
            if (!SuppressLogging)
            {
                this.TraceMethodStart("namespaceName: " + namespaceName + ", queryString: " + queryString + ", instanceNameProperty: " + instanceNameProperty);
            }

            List<WmiInstance> wmiInstances = null;
            // For namespace root\CIMV2, a null naming property and the query "SELECT Name FROM
            // Win32_BIOS", the key is "root\CIMV2||SELECT Name FROM Win32_BIOS". Null joins as
            // empty text, so null and "" share a key, while query text is compared exactly, so a
            // change in spacing or case counts as a different key.
            string queryKey = namespaceName + "|" + instanceNameProperty + "|" + queryString;

            // Already did this query before?
            if (_queries.ContainsKey(queryKey))
            {
                // The cached list object itself is returned, so a caller that changes it changes
                // what later callers of the same query receive.
                wmiInstances = _queries[queryKey];
            }
            else
            {
                // Get some context
                WmiNamespace wmiNamespace = SearchNamespace(namespaceName);

                // SearchNamespace always returns an object, so this check always passes.
                if (wmiNamespace != null)
                {
                    // Unlike SearchClass, the query text is passed through unchanged, so it can
                    // select particular properties or add a WHERE clause, and each instance holds
                    // only the properties the query returns.
                    ObjectQuery objectQuery = new ObjectQuery(queryString);

                    // Build the instances
                    using (var wmiSearcher = new ManagementObjectSearcher(wmiNamespace.ManagementScope, objectQuery))
                    {
                        using ManagementObjectCollection managementObjectCollection = wmiSearcher.Get();

                        // An empty result leaves wmiInstances null and caches nothing, so callers
                        // must handle null, and each repeat of an empty query goes back to WMI.
                        if (managementObjectCollection.Count > 0)
                        {
                            wmiInstances = new List<WmiInstance>();

                            foreach (ManagementBaseObject managementBaseObject in managementObjectCollection)
                            {
                                if (managementBaseObject is ManagementObject managementObject)
                                {
                                    // These instances are built without a class, so their Class
                                    // property stays null.
                                    WmiInstance wmiInstance = new WmiInstance(managementObject, _logging, instanceNameProperty);
                                    wmiInstances.Add(wmiInstance);
                                }
                            }

                            // Add this class and its instances and properties to our cache
                            try
                            {
                                // The list is cached only when it is not already present; a
                                // failure is logged and the list is still returned.
                                if (!_queries.ContainsKey(queryKey))
                                {
                                    _queries.Add(queryKey, wmiInstances);
                                }
                            }
                            catch (Exception ex)
                            {
                                _logging.TraceError(ex, queryString, GetType(), nameof(ExecuteWmiQuery));
                            }
                        }
                    }
                }
            }

            if (!SuppressLogging)
            {
                this.TraceMethodEnd("");
            }

            return wmiInstances;
        }

        /// <summary>
        /// NormalizeWmiPropertyValue
        /// </summary>
        /// <param name="wmiProperty"></param>
        /// <returns></returns>
        public string NormalizeWmiPropertyValue(WmiProperty wmiProperty)
        {
            // A null property, a null value or a whitespace-only string all give
            // BLANK_PROPERTY_VALUE. Anything else is the value's ToString with no trimming, so a
            // numeric 5 becomes "5".
            string propertyValueString = wmiProperty?.Value?.ToString();

            if (string.IsNullOrWhiteSpace(propertyValueString))
            {
                propertyValueString = BLANK_PROPERTY_VALUE;
            }

            return propertyValueString;
        }

        /// <summary>
        /// GetDriverProperty
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="wmiDriverProperty"></param>
        /// <returns></returns>
        public string GetDriverProperty(string deviceId, WmiDriverProperty wmiDriverProperty)
        {
            this.TraceMethodStart($"deviceId: {deviceId}, wmiDriverProperty: {wmiDriverProperty}");
            // The result stays null when deviceId is blank, when the enum value has no case below,
            // or when an exception occurs before it is assigned.
            string propertyValueString = null;

            if (!string.IsNullOrWhiteSpace(deviceId))
            {
                try
                {
                    // The first call loads every signed driver keyed by its DeviceID value, and
                    // later calls reuse that cache. When no instance matches, wmiInstance is null
                    // and the normalizer returns BLANK_PROPERTY_VALUE, so a blank result means the
                    // device or property was not found, while null means no lookup was done.
                    WmiInstance wmiInstance = SearchClass(DEFAULT_NAMESPACE, "Win32_PnPSignedDriver", "DeviceID")?.Instance(deviceId);

                    switch (wmiDriverProperty)
                    {
                        // Each case reads one Win32_PnPSignedDriver property; DeviceLocation reads
                        // "Location", and DriverDate comes back as the raw string WMI stores, not
                        // parsed into a date.
                        case WmiDriverProperty.DeviceLocation:
                            propertyValueString = NormalizeWmiPropertyValue(wmiInstance?.Property("Location"));
                            break;
                        case WmiDriverProperty.DriverDate:
                            propertyValueString = NormalizeWmiPropertyValue(wmiInstance?.Property("DriverDate"));
                            break;
                        case WmiDriverProperty.DriverName:
                            propertyValueString = NormalizeWmiPropertyValue(wmiInstance?.Property("DriverName"));
                            break;
                        case WmiDriverProperty.DriverProviderName:
                            propertyValueString = NormalizeWmiPropertyValue(wmiInstance?.Property("DriverProviderName"));
                            break;
                        case WmiDriverProperty.DriverVersion:
                            propertyValueString = NormalizeWmiPropertyValue(wmiInstance?.Property("DriverVersion"));
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including one from the WMI query, is logged and not rethrown;
                    // the caller receives whatever value was set before it.
                    _logging.TraceError(ex, GetType(), nameof(GetDriverProperty));
                }
            }

            this.TraceMethodEnd(propertyValueString);
            return propertyValueString;
        }
        #endregion

        #region String Transformation Helpers
        /// <summary>
        /// Removes OEM placeholders if found
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public string FixOemPlaceholders(string input)
        {
            // A null input is returned as null without any check.
            string output = input;

            if (input != null)
            {
                // The loop does not stop at the first match; any placeholder found anywhere in the
                // text, in any case, turns the result into null, so "system manufacturer co." also
                // becomes null.
                foreach (string placeholder in OemPlaceholders)
                {
                    if (input.ToLowerInvariant().Contains(placeholder.ToLowerInvariant()))
                    {
                        output = null;
                    }
                }
            }

            return output;
        }

        /// <summary>
        /// Shortens Intel Corporation to Intel case-insensitive
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public string FixIntelCorporation(string input)
        {
            string output = input;

            if (input != null)
            {
                // This check matches the regex's IgnoreCase option. Every occurrence of the long
                // vendor name, in any casing, is replaced by its first word, and the rest of the
                // text is kept.
                if (input.ToLowerInvariant().Contains("intel corporation".ToLowerInvariant()))
                {
                    output = Regex.Replace(input, "Intel Corporation", $"Intel", RegexOptions.IgnoreCase);
                }
            }

            return output;
        }

        /// <summary>
        /// Intel can cobble together a variety of suffixes and names onto a hard-coded root.
        /// NUC3i3CYH, NUC6i3SYH, NUC7i3DNHE, NUC5BEAH, etc.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public string FixNucNaming(string input)
        {
            string output = input;

            if (input != null)
            {
                // Starts with NUC
                if (input.StartsWith("NUC", false, CultureInfo.InvariantCulture))
                {
                    // The prefix check is case-sensitive and uses the invariant culture; a
                    // matching value is replaced entirely by the three-letter prefix, and a
                    // lower-case prefix leaves the value unchanged.
                    output = "NUC";
                }
            }

            return output;
        }

        /// <summary>
        /// FixComputerSystemValue
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public string FixComputerSystemValue(string input)
        {
            // Placeholders are checked first; a null from that step passes through the other two
            // steps unchanged, because each of them returns null input as it is. "To Be Filled By
            // O.E.M." gives null, and any other value has the vendor name shortened before the
            // prefix check.
            return FixNucNaming(FixIntelCorporation(FixOemPlaceholders(input)));
        }

        #endregion
    }
}
