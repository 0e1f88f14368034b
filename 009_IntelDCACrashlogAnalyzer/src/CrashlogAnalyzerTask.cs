/*
 * Reads console output for inputs whose input library is named ICL from the IDC database,
 * normalizes each output's text, adds a hash of it, and writes the table as a V8 crashlog file in
 * the collector data location. Execute opens a DBQueryEngine, runs the query, rewrites each row in
 * place, gets a row header prefix for the system GUID, then logs the table. Exceptions are logged
 * rather than thrown, and the engine is disposed in finally.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using AnalyzerTask;
using Intel.SUR.Common;

namespace Intel.DCA.CrashlogAnalyzer
{
    public class CrashlogAnalyzerTask : AnalyzerTaskBase
    {
        public const string ID = "CrashlogAnalyzerTask";

        public CrashlogAnalyzerTask(List<string> dependencies, string paramString = null) : base(ID, dependencies, paramString)
        {

        }

        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            // Declared outside try so finally can dispose it; it stays null if the constructor
            // throws.
            DBQueryEngine dbQueryEngine = null;

            try
            {
                dbQueryEngine = new DBQueryEngine();
                dbQueryEngine.InitDBConnection(options.IdcDatabaseFilename, options.Logger);
                
                string sqlQuery = "select strftime('" + CommonHelper.SqlQueryTimestampFormat + "', c.MEASUREMENT_TIME)"
                                + " as ts, c.PRIVATE_DATA as EXIT_CODE, c.VALUE as CONSOLE_OUTPUT"
                                + " from INPUTS i \r\n"
                                + "inner join INPUT_LIBRARIES l on i.ID_INPUT_LIBRARY=l.ID_INPUT_LIBRARY and i.SESSION_ID = l.SESSION_ID \r\n"
                                + "inner join COUNTERS_STRING_TIME_DATA c on i.ID_INPUT=c.ID_INPUT and i.SESSION_ID = c.SESSION_ID \r\n"
                                + "where l.NAME='ICL';";

                DataTable dt = dbQueryEngine.RetrieveTableData(sqlQuery);
                // The column is added before the loop so each row can be filled in place.
                dt.Columns.Add("CONSOLE_OUTPUT_HASH", typeof(string));

                foreach (DataRow dr in dt.Rows)
                {
                    string consoleOutput = Convert.ToString(dr["CONSOLE_OUTPUT"]);

                    // Matches the first OEM-numbered .inf name followed by CRLF, in any case;
                    // Replace then removes every copy of that exact text, such as "oem12.inf\r\n",
                    // but not lines with other numbers.
                    Regex oemInfoRegex = new Regex(@"[Oo][Ee][Mm]\d+\.[Ii][Nn][Ff]\r\n");
                    Match oemInfoMatch = oemInfoRegex.Match(consoleOutput);

                    if (oemInfoMatch.Success)
                    {
                        consoleOutput = consoleOutput.Replace(oemInfoMatch.Value, "");
                    }

                    // CRLF is replaced before bare LF, so "a\r\nb\nc" becomes "a|b|c" with no
                    // stray CR left.
                    consoleOutput = consoleOutput.Replace("\r\n", "|");
                    consoleOutput = consoleOutput.Replace("\n", "|");
                    dr["CONSOLE_OUTPUT"] = consoleOutput;

                    // Hashing the normalized text makes outputs that differ only in line endings
                    // or the removed OEM line hash alike.
                    dr["CONSOLE_OUTPUT_HASH"] = CommonHelper.GetHash(consoleOutput);
                }

                string prefix = null;
                dbQueryEngine.GetV8RowHeader(options.SystemGuid, out prefix, '\u0001');

                LogQueryResultsConfig dbQueryConfig = new LogQueryResultsConfig();
                dbQueryConfig.Prefix = prefix;
                dbQueryConfig.DirectoryPath = options.CollectorDataLocation;
                dbQueryConfig.FilenamePrefix = "V8_1_CRASHLOG";

                dbQueryEngine.logDataTableResults(dbQueryConfig, dt);
            }
            catch (Exception ex)
            {
                // The error is logged, not rethrown, so the caller sees no failure from this task.
                options.Logger.Log(SvcLogger.LogLevel.ERROR, "Exception while running crashlog analyzer task: " + ex.ToString());
            }
            finally
            {
                if (dbQueryEngine != null)
                    dbQueryEngine.Dispose();
            }
        }
    }
}
