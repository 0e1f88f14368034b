// STAND-IN: replaces the data collector's analyzer framework (AnalyzerTask.dll), which is not
// available here. Only what the analyzer plug-ins use is present.
using System;
using System.Collections.Generic;
using Intel.SUR.Common;

namespace AnalyzerTask
{
    /// <summary>
    /// A task the collector runs after collection; Execute does the task's work.
    /// </summary>
    public abstract class AnalyzerTaskBase
    {
        protected AnalyzerTaskBase(string id, List<string> dependencies, string paramString)
        {
            Id = id;
            Dependencies = dependencies ?? new List<string>();
            ParamString = paramString;
        }

        public string Id { get; }

        public List<string> Dependencies { get; }

        public string ParamString { get; }

        /// <summary>
        /// Where LogAtlMessage writes; the host sets it.
        /// </summary>
        public SvcLogger Logger { get; set; } = new SvcLogger(Console.Error);

        public abstract void Execute(AnalyzerTaskExecutionOptions options);

        protected void LogAtlMessage(SvcLogger.LogLevel level, SvcLogger.AtlErrorCodes errorCode, string message, string tag)
        {
            Logger.Log(level, $"[{tag}] {errorCode}: {message}");
        }
    }

    public class AnalyzerTaskExecutionOptions
    {
        /// <summary>
        /// The folder of the collected data; result files are written there.
        /// </summary>
        public string CollectorDataLocation { get; set; }

        public string IdcDatabaseFilename { get; set; }

        public SvcLogger Logger { get; set; }

        public string SystemGuid { get; set; }
    }
}
