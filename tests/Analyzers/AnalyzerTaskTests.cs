using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AnalyzerTask;
using Intel.DCA.CrashlogAnalyzer;
using Intel.DCA.PhatAnalyzer;
using Intel.SUR.Common;
using Microsoft.Data.Sqlite;
using Xunit;

namespace Tests.Analyzers
{
    /// <summary>
    /// Runs each plug-in as the collector does, over SQLite databases with the tables its queries
    /// name.
    /// </summary>
    public class AnalyzerTaskTests
    {
        private const string Guid = "11111111-2222-3333-4444-555555555555";
        private const string Tables = @"
            create table INPUT_LIBRARIES(ID_INPUT_LIBRARY int, SESSION_ID int, NAME text);
            create table INPUTS(ID_INPUT int, SESSION_ID int, INPUT_DESCRIPTION text, ID_INPUT_LIBRARY int);
            create table COUNTERS_ULL_TIME_DATA(ID_INPUT int, SESSION_ID int, MEASUREMENT_TIME text, VALUE int);
            create table COUNTERS_STRING_TIME_DATA(ID_INPUT int, SESSION_ID int, MEASUREMENT_TIME text, VALUE text, PRIVATE_DATA text);";

        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder, and the
        /// prefix lookup in Run cannot pick up another test's result file.
        /// </summary>
        private readonly string _folder = Path.Combine(TestEnvironment.Root, "collector-" + System.Guid.NewGuid().ToString("N"));
        private readonly StringWriter _log = new StringWriter();

        public AnalyzerTaskTests()
        {
            Directory.CreateDirectory(_folder);
        }

        private string Database(string name, string sql)
        {
            string path = Path.Combine(_folder, name);
            using (var connection = new SqliteConnection("Data Source=" + path))
            {
                connection.Open();
                using (var command = new SqliteCommand(Tables + sql, connection))
                {
                    command.ExecuteNonQuery();
                }
            }
            // Clearing the pools closes the pooled connection, so the file is no longer held open
            // when the task under test opens it read-only.
            SqliteConnection.ClearAllPools();
            return path;
        }

        private string[][] Run(AnalyzerTaskBase task, string idcDatabase, string filePrefix)
        {
            var logger = new SvcLogger(_log);
            task.Logger = logger;
            task.Execute(new AnalyzerTaskExecutionOptions { CollectorDataLocation = _folder, IdcDatabaseFilename = idcDatabase, Logger = logger, SystemGuid = Guid });
            // The lookup is by prefix because the file name ends in a timestamp. Single fails the
            // test if one run wrote two matching files, and no file gives null.
            string[] files = Directory.GetFiles(_folder, filePrefix + "*");
            return files.Length == 0 ? null : File.ReadAllLines(files.Single()).Select(l => l.Split('\u0001')).ToArray();
        }

        [Fact]
        public void CsmeWritesOnePivotedRowPerMeasurementTime()
        {
            string idc = Database("idc.db", "insert into INPUTS values (1,1,'FW:VPRO:ME:FWSTS1::',0),(2,1,'FW:VPRO:ME:VERSION::',0);");
            // The measurements go into CSME.atldb in the collector folder, which keeps no INPUTS
            // table. The input names are only in the IDC database.
            Database("CSME.atldb", @"drop table INPUTS;
                insert into COUNTERS_ULL_TIME_DATA values (1,1,'2026-12-01 10:00:00',42),(1,1,'2026-12-01 11:00:00',43);
                insert into COUNTERS_STRING_TIME_DATA values (2,1,'2026-12-01 10:00:00','16.1.25',null);");

            string[][] rows = Run(new CSMEAnalyzerTask.CSMEAnalyzerTask(new List<string>()), idc, "V8_2_CSMEAnalyzerTask_");

            // Two measurement times give two rows. Counters with no value read 0, and strings with
            // no value are empty. The .000 comes from strftime's %f, which writes the seconds with
            // milliseconds. The version string recorded only at 10:00 fills column 9 of the first
            // row and is empty in the second.
            Assert.Equal(2, rows.Length);
            Assert.Equal(new[] { Guid, "2026-12-01 10:00:00.000", "42", "0", "0", "0", "0", "0", "0", "16.1.25", "", "", "", "" }, rows[0]);
            Assert.Equal(new[] { "2026-12-01 11:00:00.000", "43", "" }, new[] { rows[1][1], rows[1][2], rows[1][9] });
        }

        [Fact]
        public void PhatWritesSessionsWithATimestamp()
        {
            string idc = Database("idc.db", @"
                insert into INPUTS values (3,1,'HW:FW:ACPI:PHAT_COLLTIMESTAMP::',0),(4,1,'HW:FW:ACPI:PHAT_HASH::',0),(4,2,'HW:FW:ACPI:PHAT_HASH::',0);
                insert into COUNTERS_ULL_TIME_DATA values (3,1,'2026-12-01 10:00:00',1700000000);
                insert into COUNTERS_STRING_TIME_DATA values (4,1,'2026-12-01 10:00:00','abc',null),(4,2,'2026-12-02 10:00:00','def',null);");

            string[][] rows = Run(new PhatAnalyzerTask(new List<string>()), idc, "V8_1_PHAT");

            // Session 2 has a hash but no collection timestamp, so only session 1 yields a row.
            Assert.Equal(new[] { new[] { Guid, "1700000000", "0", "abc", "" } }, rows);
        }

        [Fact]
        public void CrashlogFlattensTheConsoleOutputAndHashesIt()
        {
            // Only input 5, whose library is ICL, is expected in the output. Input 6, under OTHER,
            // is left out, hence Single.
            string idc = Database("idc.db", @"
                insert into INPUT_LIBRARIES values (7,1,'ICL'),(8,1,'OTHER');
                insert into INPUTS values (5,1,'crash',7),(6,1,'other',8);
                insert into COUNTERS_STRING_TIME_DATA values (5,1,'2026-12-01 11:00:00','Driver oem12.inf'||char(13)||char(10)||'failed'||char(10)||'done','0x5'),
                    (6,1,'2026-12-01 11:00:00','ignored','0x0');");

            string[][] rows = Run(new CrashlogAnalyzerTask(new List<string>()), idc, "V8_1_CRASHLOG");

            Assert.Single(rows);
            // In the expected row, PRIVATE_DATA 0x5 is the third field. The console text has its
            // inf name and CRLF dropped and its lone LF turned into |. The last field is the
            // SHA-256 of that flattened text.
            Assert.Equal(new[] { Guid, "2026-12-01 11:00:00.000", "0x5", "Driver failed|done", CommonHelper.GetHash("Driver failed|done") }, rows[0]);
        }

        [Fact]
        public void AMissingOrUnreadableDatabaseIsLoggedAndWritesNothing()
        {
            // A missing file fails in InitDBConnection with FileNotFoundException. The task logs
            // it through SvcLogger.Log, so the line reads "ERROR" and then the message, and no
            // file is written.
            Assert.Null(Run(new PhatAnalyzerTask(new List<string>()), Path.Combine(_folder, "missing.db"), "V8_1_PHAT"));
            Assert.Contains("ERROR Exception while running PHAT analyzer task: System.IO.FileNotFoundException", _log.ToString());

            string garbage = Path.Combine(_folder, "garbage.db");
            // This file exists but is not SQLite, so it fails only once SQLite reads it. The task
            // still logs the error and writes nothing.
            File.WriteAllText(garbage, "not a database");
            Assert.Null(Run(new CrashlogAnalyzerTask(new List<string>()), garbage, "V8_1_CRASHLOG"));
            Assert.Contains("Exception while running crashlog analyzer task", _log.ToString());

            Assert.Null(Run(new CSMEAnalyzerTask.CSMEAnalyzerTask(new List<string>()), garbage, "V8_2_CSMEAnalyzerTask_"));
            // The CSME task logs through LogAtlMessage, which puts the tag in brackets and the
            // error code before the message.
            Assert.Contains("[V8PLIST] ProgramError: Exception while running CSME analyzer task", _log.ToString());
        }
    }
}
