/*
 * Holds descriptive settable metadata about a configuration data set; nothing here fills or checks
 * it, so any value may stay default.
 */
using System;

namespace DSAServiceCore.Models
{
    public class ConfigurationMetadata
    {
        public string DataVersion { get; set; }

        public DateTime Created { get; set; }

        public string SourceEnvironment { get; set; }

        public string AppName { get; set; }

        public string Location { get; set; }

        public string DataBuilderVersion { get; set; }
    }
}
