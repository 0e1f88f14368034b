/*
 * Runs one analyzer plug-in from the command line as the collector would. The first argument picks
 * a task factory by ID, ignoring case, and the other three fill the execution options in order.
 * The task and its options share one logger that writes to standard error.
 */
using System;
using System.Collections.Generic;
using AnalyzerTask;
using Intel.DCA.CrashlogAnalyzer;
using Intel.DCA.PhatAnalyzer;
using Intel.SUR.Common;

namespace AnalyzerHost
{
    /// <summary>
    /// The collector's part for the analyzer plug-ins: creates the named task, builds its
    /// options and runs it.
    /// </summary>
    public static class Program
    {
        private static readonly Dictionary<string, Func<AnalyzerTaskBase>> Tasks = new Dictionary<string, Func<AnalyzerTaskBase>>(StringComparer.OrdinalIgnoreCase)
        {
            { CSMEAnalyzerTask.CSMEAnalyzerTask.ID, () => new CSMEAnalyzerTask.CSMEAnalyzerTask(new List<string>()) },
            { PhatAnalyzerTask.ID, () => new PhatAnalyzerTask(new List<string>()) },
            { CrashlogAnalyzerTask.ID, () => new CrashlogAnalyzerTask(new List<string>()) }
        };

        public static int Main(string[] args)
        {
            // Exactly four arguments are needed. A wrong count or an unknown ID prints the usage,
            // with the known IDs joined by |, and exits with 1.
            if (args.Length != 4 || !Tasks.TryGetValue(args[0], out Func<AnalyzerTaskBase> create))
            {
                Console.WriteLine($"Usage: AnalyzerHost <{string.Join("|", Tasks.Keys)}> <collector data folder> <IDC database> <system guid>");
                return 1;
            }

            var logger = new SvcLogger(Console.Error);
            AnalyzerTaskBase task = create();
            task.Logger = logger;
            task.Execute(new AnalyzerTaskExecutionOptions
            {
                CollectorDataLocation = args[1],
                IdcDatabaseFilename = args[2],
                Logger = logger,
                SystemGuid = args[3]
            });
            // Also 0 when the task only logged an error, such as a missing database.
            return 0;
        }
    }
}
