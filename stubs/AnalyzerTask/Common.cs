// STAND-IN: replaces the data collector's common library (Intel.SUR.Common.dll), which is not
// available here. The query engine does the real work over SQLite with Microsoft.Data.Sqlite.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Data.Sqlite;

namespace Intel.SUR.Common
{
    public class SvcLogger
    {
        public enum LogLevel
        {
            ERROR
        }

        public enum AtlErrorCodes
        {
            ProgramError
        }

        private readonly TextWriter _output;

        public SvcLogger(TextWriter output)
        {
            _output = output;
        }

        public void Log(LogLevel level, string message)
        {
            _output.WriteLine($"{DateTime.UtcNow:o} {level} {message}");
            _output.Flush();
        }
    }

    public static class CommonHelper
    {
        /// <summary>
        /// strftime format of the timestamps in result rows.
        /// </summary>
        public const string SqlQueryTimestampFormat = "%Y-%m-%d %H:%M:%f";

        /// <summary>
        /// Lower-case hex SHA-256 of the UTF-8 text.
        /// </summary>
        public static string GetHash(string value)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(value ?? string.Empty)).Select(b => b.ToString("x2")));
            }
        }
    }

    public class LogQueryResultsConfig
    {
        /// <summary>
        /// The row header written first on every line.
        /// </summary>
        public string Prefix { get; set; }

        public string DirectoryPath { get; set; }

        public string FilenamePrefix { get; set; }

        public string Query { get; set; }
    }

    /// <summary>
    /// Runs queries on one collector database (read-only) and writes result rows as V8 files:
    /// one line per row, the header first, the fields joined by the separator that
    /// GetV8RowHeader was given.
    /// </summary>
    public class DBQueryEngine : IDisposable
    {
        private SqliteConnection _connection;
        private SvcLogger _logger;
        private char _separator = '\u0001';

        public void InitDBConnection(string databaseFilename, SvcLogger logger)
        {
            _logger = logger;
            try
            {
                if (!File.Exists(databaseFilename))
                {
                    throw new FileNotFoundException("Database not found", databaseFilename);
                }
                _connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = databaseFilename, Mode = SqliteOpenMode.ReadOnly }.ToString());
                _connection.Open();
            }
            catch (Exception ex)
            {
                _logger?.Log(SvcLogger.LogLevel.ERROR, $"Cannot open {databaseFilename}: {ex.Message}");
                throw;
            }
        }

        public void RunQuery(string query)
        {
            using (SqliteCommand command = new SqliteCommand(query, _connection))
            {
                command.ExecuteNonQuery();
            }
        }

        public DataTable RetrieveTableData(string query)
        {
            var table = new DataTable();
            using (SqliteCommand command = new SqliteCommand(query, _connection))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    table.Columns.Add(reader.GetName(i), typeof(object));
                }
                while (reader.Read())
                {
                    object[] values = new object[reader.FieldCount];
                    reader.GetValues(values);
                    table.Rows.Add(values);
                }
            }
            return table;
        }

        /// <summary>
        /// The header is the system GUID; none without one. The separator is kept for the rows.
        /// </summary>
        public void GetV8RowHeader(string systemGuid, out string header, char separator)
        {
            _separator = separator;
            header = systemGuid;
        }

        public void LogQueryResults(LogQueryResultsConfig config)
        {
            logDataTableResults(config, RetrieveTableData(config.Query));
        }

        /// <summary>
        /// Writes nothing for an empty table.
        /// </summary>
        public void logDataTableResults(LogQueryResultsConfig config, DataTable table)
        {
            if (table.Rows.Count == 0)
            {
                return;
            }
            IEnumerable<string> lines = table.Rows.Cast<DataRow>().Select(row =>
                string.Join(_separator.ToString(), new[] { config.Prefix }.Concat(row.ItemArray.Select(v => Convert.ToString(v is DBNull ? null : v, CultureInfo.InvariantCulture)))));
            string fileName = config.FilenamePrefix + DateTime.UtcNow.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture) + ".txt";
            File.WriteAllLines(Path.Combine(config.DirectoryPath, fileName), lines);
        }

        public void Dispose()
        {
            _connection?.Dispose();
            _connection = null;
        }
    }
}
