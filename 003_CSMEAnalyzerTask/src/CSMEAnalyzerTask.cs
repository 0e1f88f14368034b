/*
 * Reads firmware status readings from the CSME database in the collector data folder, pivots them
 * into one row per measurement time and writes the rows out as a results log. Execute opens the
 * database, attaches the main IDC database, builds a row header from the system GUID and then
 * hands the query and output settings to the query engine. Exceptions are logged as errors rather
 * than thrown, and the engine is disposed whenever it was created.
 */
using AnalyzerTask;
using Intel.SUR.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CSMEAnalyzerTask
{
	public class CSMEAnalyzerTask : AnalyzerTaskBase
	{
		public const string ID = "CSMEAnalyzerTask";

		/// <summary>
		/// Every instance registers under the fixed ID; only the dependencies and parameter string
		/// vary.
		/// </summary>
		public CSMEAnalyzerTask(List<string> dependencies, string paramString = null)
			: base(ID, dependencies, paramString)
		{

		}

		public override void Execute(AnalyzerTask.AnalyzerTaskExecutionOptions options)
		{
			// Declared outside the try so the finally block can still dispose it if
			// InitDBConnection or a later step throws.
			DBQueryEngine dbe = null;
			try
			{
				dbe = new DBQueryEngine();
				dbe.InitDBConnection(Path.Combine(options.CollectorDataLocation, "CSME.atldb"), options.Logger);

				//attach the main database to run v8_2 log function.
				string idcAttachQuery = "ATTACH '" + (options.IdcDatabaseFilename ?? string.Empty).Replace("'", "''") + "' AS IDC_DATABASE";
				// The Replace above doubles each single quote so a path containing one stays a
				// valid SQL string literal, e.g. C:\a'b.db becomes 'C:\a''b.db'; a null filename
				// attaches an empty name.
				dbe.RunQuery(idcAttachQuery);

				// The inner UNION ALL joins integer counters (six FWSTS registers and SVN) and
				// string counters (version and OEMKH values) to INPUTS on both input ID and
				// session. The outer query groups by measurement time and uses max(case ...) to
				// turn each description into its own column, so a time with no reading for a field
				// shows 0 for numeric columns or '' for string ones. If several readings share a
				// time and description, max keeps the largest.
				string platformCSMEQuery =
                                            @"select 
	                                strftime('%Y-%m-%d %H:%M:%f', measurement_time) as ts, 
	                                max(case when input_description = 'FW:VPRO:ME:FWSTS1::' then value else 0 end) as FWSTS1,
	                                max(case when input_description = 'FW:VPRO:ME:FWSTS2::' then value else 0 end) as FWSTS2,
	                                max(case when input_description = 'FW:VPRO:ME:FWSTS3::' then value else 0 end) as FWSTS3,
	                                max(case when input_description = 'FW:VPRO:ME:FWSTS4::' then value else 0 end) as FWSTS4,
	                                max(case when input_description = 'FW:VPRO:ME:FWSTS5::' then value else 0 end) as FWSTS5,
	                                max(case when input_description = 'FW:VPRO:ME:FWSTS6::' then value else 0 end) as FWSTS6,
	                                max(case when input_description = 'FW:VPRO:ME:SVN::' then value else 0 end) as SVN,
	                                max(case when input_description = 'FW:VPRO:ME:VERSION::' then value else '' end) as VERSION,
	                                max(case when input_description = 'FW:VPRO:ME:OEMKH1::' then value else '' end) as OEMKH1,
	                                max(case when input_description = 'FW:VPRO:ME:OEMKH1_HW::' then value else '' end) as OEMKH1_HW,
	                                max(case when input_description = 'FW:VPRO:ME:OEMKH2::' then value else '' end) as OEMKH2,
	                                max(case when input_description = 'FW:VPRO:ME:OEMKH2_HW::' then value else '' end) as OEMKH2_HW
                                from
                                (
	                                select 
		                                MEASUREMENT_TIME,
		                                INPUT_DESCRIPTION,
		                                VALUE
	                                from 
	                                (
		                                SELECT 
			                                a.MEASUREMENT_TIME,
			                                b.INPUT_DESCRIPTION,
			                                a.VALUE
		                                FROM 
			                                COUNTERS_ULL_TIME_DATA as a 
		                                inner join 
			                                INPUTS as b
		                                on 
			                                a.ID_INPUT = b. ID_INPUT 
		                                and 
		                                	a.SESSION_ID = b.SESSION_ID
		                                where
			                                b.input_description in ('FW:VPRO:ME:FWSTS1::','FW:VPRO:ME:FWSTS2::','FW:VPRO:ME:FWSTS3::','FW:VPRO:ME:FWSTS4::','FW:VPRO:ME:FWSTS5::','FW:VPRO:ME:FWSTS6::', 'FW:VPRO:ME:SVN::')
		
		                                UNION ALL 
		
		                                SELECT 
			                                a.MEASUREMENT_TIME,
			                                b.INPUT_DESCRIPTION,
			                                a.VALUE
		                                FROM 
			                                COUNTERS_STRING_TIME_DATA as a 
		                                inner join 
			                                INPUTS as b
		                                on 
			                                a.ID_INPUT = b. ID_INPUT 
		                                and 
		                                	a.SESSION_ID = b.SESSION_ID
		                                where
			                                b.input_description in ('FW:VPRO:ME:VERSION::','FW:VPRO:ME:OEMKH1::','FW:VPRO:ME:OEMKH1_HW::','FW:VPRO:ME:OEMKH2::','FW:VPRO:ME:OEMKH2_HW::')
	                                )
                                )
                                group by 
	                                measurement_time;";
				string prefix;
				// The header text produced here becomes the Prefix of the logging config below.
				dbe.GetV8RowHeader(options.SystemGuid, out prefix, '\x01');
				var csmeConfig = new LogQueryResultsConfig();
				csmeConfig.Prefix = prefix;
				csmeConfig.DirectoryPath = options.CollectorDataLocation;
				// Output files are written next to the source database and named with this prefix.
				csmeConfig.FilenamePrefix = "V8_2_CSMEAnalyzerTask_";
				csmeConfig.Query = platformCSMEQuery;
				dbe.LogQueryResults(csmeConfig);

			}
			catch (Exception ex)
			{
				// Failures are not rethrown, so the caller sees a completed task and only this log
				// entry records the error.
				LogAtlMessage(SvcLogger.LogLevel.ERROR, SvcLogger.AtlErrorCodes.ProgramError, "Exception while running CSME analyzer task: " + ex.ToString(), "V8PLIST");
			}
			finally
			{
				// dbe is still null when the DBQueryEngine constructor itself threw.
				if (dbe != null)
				{
					dbe.Dispose();
				}
			}
		}
	}
}
