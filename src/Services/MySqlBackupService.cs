using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Dapper;
using MySqlConnector;

namespace TozinProject.Services
{
    public class MySqlBackupService
    {
        private readonly string _connectionString;

        public MySqlBackupService(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Writes a DROP plus CREATE script and batched INSERTs for a fixed table list, reports
        /// progress per table, and returns FilePath.
        /// </summary>
        public async Task<string> CreateBackupAsync(
            IProgress<(string table, int percent)> progress,
            string FilePath)
        {
            var sb = new StringBuilder();

            using var connection = new MySqlConnection(_connectionString);
            await connection.OpenAsync();

            // List all tables manually
            var tableNames = new List<string>
            {
                "__efmigrationshistory","users", "products", "reports",
                "customers","financialaccounts",  "financialdetails","machinetypes","machines","empties", "fulls","fullspecials","betons"
                ,"tozins","myconfigs","smstemplates","sms","tokens","mylogs"
            };

            // Tables are dumped in list order; foreign key checks are off while the script runs,
            // so a table may come before the tables it references and still restore.
            sb.AppendLine("SET FOREIGN_KEY_CHECKS=0;");
            int total = tableNames.Count;
            int index = 0;

            foreach (var table in tableNames)
            {
                index++;
                // The percent is reported before the table is dumped: with 19 tables the first
                // report is 5 and the last is 100.
                progress?.Report((table, (index * 100) / total));

                // Get the CREATE TABLE statement
                var createTableSql = (await connection.QuerySingleAsync<(string, string)>(
                    $"SHOW CREATE TABLE `{table}`")).Item2;

                sb.AppendLine($"-- Table structure for `{table}`");
                sb.AppendLine($"DROP TABLE IF EXISTS `{table}`;");
                // SHOW CREATE TABLE returns the table name and the DDL; Item2 holds the DDL, which
                // lacks a trailing semicolon.
                sb.AppendLine(createTableSql + ";");
                sb.AppendLine();

                // Fetch all data rows
                var rows = (await connection.QueryAsync($"SELECT * FROM `{table}`")).ToList();
                // An empty table gets its structure only and no INSERT statement.
                if (rows.Any())
                {
                    // Assume every row is IDictionary<string, object>
                    var columns = ((IDictionary<string, object>)rows.First()).Keys.ToList();
                    string colNames = string.Join(", ", columns.Select(k => $"`{k}`"));

                    // Rows are written 50 per INSERT to keep each statement small; 120 rows gives
                    // three statements of 50, 50 and 20.
                    int chunkSize = 50;
                    for (int i = 0; i < rows.Count; i += chunkSize)
                    {
                        var chunk = rows.Skip(i).Take(chunkSize);
                        var valueStrings = new List<string>();

                        foreach (IDictionary<string, object> row in chunk)
                        {
                            string formattedLine =
                                string.Join(", ", columns.Select(col => FormatValue(row[col])));
                            valueStrings.Add($"({formattedLine})");
                        }

                        sb.AppendLine($"INSERT INTO `{table}` ({colNames}) VALUES");
                        sb.AppendLine(string.Join(",\n", valueStrings) + ";");
                    }
                }

                sb.AppendLine();
            }

            sb.AppendLine("SET FOREIGN_KEY_CHECKS=1;");

            // UTF-8 without a BOM, so the script starts directly with SQL text.
            File.WriteAllText(FilePath, sb.ToString(), new UTF8Encoding(false));
            return FilePath;
        }

        /// <summary>
        /// Strips each FOREIGN KEY constraint that has an ON DELETE clause, then drops a trailing
        /// comma.
        /// </summary>
        private string RemoveForeignKeys(string createTableSql)
        {
            // Removes any constraint, foreign key, etc.
            var pattern = @",\s*CONSTRAINT\s+[^\s]+\s+FOREIGN\s+KEY\s*\([^\)]+\)\s*REFERENCES\s+[^\s]+\s*\([^\)]+\)\s*ON\s+DELETE\s+[^\s]+";
            var result = Regex.Replace(createTableSql,pattern, string.Empty, RegexOptions.IgnoreCase).Trim();

            // Remove dangling comma at the end of the CREATE statement
            if (result.EndsWith(","))
                result = result.Substring(0, result.Length - 1);

            return result;
        }

        /// <summary>
        /// Turns a column value into an SQL literal. DateTime is written to the microsecond and bool
        /// as 1 or 0.
        /// </summary>
        private string FormatValue(object value)
        {
            if (value == null) return "NULL";

            if (value is DateTime dt)
                return $"'{dt.ToString("yyyy-MM-dd HH:mm:ss.ffffff", CultureInfo.InvariantCulture)}'";

            // Backslashes are doubled first so that doubling the quotes afterwards adds no escapes
            // of its own; CR and LF are escaped so the mysql client keeps them.
            if (value is string s)
                return $"'{s.Replace("\\", "\\\\").Replace("'", "''").Replace("\r", "\\r").Replace("\n", "\\n")}'";


            // MySqlConnector reads CHAR(36) columns as Guid.
            if (value is Guid g)
                return $"'{g}'";

            if (value is bool b)
                return b ? "1" : "0";

            // Numeric types (including when using System.ValueType)
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
