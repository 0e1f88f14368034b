/*
 * Turns the PHAT firmware readings stored in the IDC database into one row per session, then
 * writes those rows out with a V8 header in front. Execute opens a DBQueryEngine on the database
 * file and builds the query. It then looks up the header for the system GUID and passes both to
 * LogQueryResults, along with the output directory and a file name prefix. Failures are logged
 * rather than thrown, and the engine is disposed when the using block ends.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Intel.SUR.Common;
using AnalyzerTask;

namespace Intel.DCA.PhatAnalyzer
{
    public class PhatAnalyzerTask : AnalyzerTaskBase
    {
        #region Task ID
        /// <summary>
        /// The task ID is the class name, so renaming the class changes the ID that is passed to
        /// the base class.
        /// </summary>
        public const string ID = nameof(PhatAnalyzerTask);
        #endregion
        #region Construction

        /// <summary>
        /// Every instance registers under the same ID; only the dependencies and the optional
        /// parameter string vary.
        /// </summary>
        public PhatAnalyzerTask(List<string> dependencies,  string paramString = null)
            :base(ID,dependencies, paramString)
        {
            
        }
        #endregion

        #region Base Class Override Methods
        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            using (DBQueryEngine dbEngine = new DBQueryEngine())
            {
                try
                {
                    dbEngine.InitDBConnection(options.IdcDatabaseFilename, options.Logger);

                    // Rows from the integer and string counter tables are merged and joined to
                    // INPUTS on both input id and session id, then grouped by session. Each
                    // max(case ...) picks the value for one description, falling back to 0 or an
                    // empty string. Sessions without a collection timestamp are dropped: a session
                    // with only a boot timestamp and a hash would get timestamp 0 and be filtered
                    // out.
                    string query = @"select * from
                            (
                                select 
	                                max(case when INPUT_DESCRIPTION = 'HW:FW:ACPI:PHAT_COLLTIMESTAMP::' then value else 0 end) as timestamp,
	                                max(case when INPUT_DESCRIPTION = 'HW:FW:ACPI:PHAT_BOOTTIMESTAMP::' then value else 0 end) as boot_timestamp,
	                                max(case when INPUT_DESCRIPTION = 'HW:FW:ACPI:PHAT_HASH::' then value else '' end) as hash,
	                                max(case when INPUT_DESCRIPTION = 'HW:FW:ACPI:PHAT_FILENAME::' then value else '' end) as file_name
                                from
                                (
	                                select 
		                                INPUT_DESCRIPTION,
		                                VALUE,
                                        SESSION_ID
	                                from 
	                                (
		                                select 
			                                b.INPUT_DESCRIPTION,
			                                a.VALUE,
                                            a.SESSION_ID
		                                from 
			                                COUNTERS_ULL_TIME_DATA as a 
		                                inner join 
			                                INPUTS as b
		                                on 
			                                a.ID_INPUT = b. ID_INPUT 
		                                and 
		                                	a.SESSION_ID = b.SESSION_ID
		
		                                union all 
		
		                                select 
			                                b.INPUT_DESCRIPTION,
			                                a.VALUE,
                                            a.SESSION_ID
		                                from 
			                                COUNTERS_STRING_TIME_DATA as a 
		                                inner join 
			                                INPUTS as b
		                                on 
			                                a.ID_INPUT = b. ID_INPUT 
		                                and 
		                                	a.SESSION_ID = b.SESSION_ID
	                                )
                                )
                                group by 
	                                SESSION_ID
                            )
                            where timestamp <> 0;";




                    string v8Header = null;
                    // The header is fetched before any output is written, and the control
                    // character U+0001 is passed as the char argument.
                    dbEngine.GetV8RowHeader(options.SystemGuid, out v8Header, '\u0001');

                    // Without a header the query never runs, and no file is produced.
                    if (v8Header == null)
                    {
                        options.Logger.Log(SvcLogger.LogLevel.ERROR, "PHAT: Empty/Null V8Header");
                        return;
                    }

                    LogQueryResultsConfig metaConfig = new LogQueryResultsConfig();
                    metaConfig.Prefix = v8Header;
                    metaConfig.DirectoryPath = options.CollectorDataLocation;
                    // Output file names start with V8_1_PHAT in the collector data directory, and
                    // each row gets the V8 header as its prefix.
                    metaConfig.FilenamePrefix = "V8_1_PHAT";
                    metaConfig.Query = query;
                    dbEngine.LogQueryResults(metaConfig);

                }
                catch (Exception ex)
                {
                    // Errors from connecting, the header lookup or writing results all end here,
                    // so a failure never reaches the caller.
                    options.Logger.Log(SvcLogger.LogLevel.ERROR, "Exception while running PHAT analyzer task: " + ex);
                }
            }
        }
        #endregion
    }
}
