/*
 * Writes rows with awkward values, makes a SQL backup with MySqlBackupService and restores it with
 * the mysql command line client into a fresh database next to the test one. It then compares
 * CHECKSUM TABLE for every listed table across the two databases. Progress reports are collected
 * as they are made, and the last one must be 100. The Database collection makes the fixture create
 * and migrate the test database before this runs.
 */
using System.Diagnostics;
using MySqlConnector;
using TozinProject.Data;
using TozinProject.Models;
using TozinProject.Models.Financial;
using TozinProject.Services;

namespace TozinProject.Tests;

[Collection("Database")]
public class BackupTests
{
    /// <summary>
    /// Only these tables are compared after the restore, so a table missing from this list goes
    /// unchecked.
    /// </summary>
    private static readonly string[] Tables =
    {
        "__efmigrationshistory", "users", "products", "reports", "customers", "financialaccounts", "financialdetails",
        "machinetypes", "machines", "empties", "fulls", "fullspecials", "betons", "tozins", "myconfigs",
        "smstemplates", "sms", "tokens", "mylogs"
    };

    [Fact]
    public async Task BackupScriptRestoresIntoAnEmptyDatabaseWithTheSameRows()
    {
        using (var db = new ApplicationDbContext())
        {
            // ExtraCode holds a quote, a backslash, CR and LF, which the script's string literals
            // must escape and the restore must bring back unchanged.
            var customer = new Customer { Name = "مشتری پشتیبان", Credit = 0, NationalCode = "1", ExtraCode = "x'y\\z\r\n" };
            db.Customers.Add(customer);
            db.SaveChanges();
            // Account 3 is the seeded cash box, which ConfigurationTests checks as CashBox.
            db.FinancialDetails.Add(new FinancialDetail { FinancialAccountId = 3, OppositeUId = customer.UId, Amount = 12.5m, UserId = 1, GroupId = 1, DailyRow = 1 });
            // 1234560 ticks is 0.123456 s, so whatever fractional seconds the column keeps must
            // survive the backup for the checksums to match.
            db.MyLogs.Add(new MyLog { UserId = 1, Data = "{}", CreatedAt = new DateTime(2026, 1, 2, 3, 4, 5).AddTicks(1234560) });
            db.SaveChanges();
        }

        var file = Path.Combine(Path.GetTempPath(), $"tozin-backup-{Guid.NewGuid()}.sql");
        var connectionString = AppConfiguration.GetConnectionString();
        var progress = new List<int>();
        await new MySqlBackupService(connectionString).CreateBackupAsync(new SyncProgress(p => progress.Add(p.percent)), file);
        Assert.Equal(100, progress.Last());

        var restoreDatabase = DatabaseFixture.TestDatabase + "_restore";
        // This relies on the connection string containing "Database=<test db>;" exactly, as
        // ConfigurationTests asserts. Without that match the restore would target the test
        // database itself.
        var restoreConnection = connectionString.Replace($"Database={DatabaseFixture.TestDatabase};", $"Database={restoreDatabase};");
        using (var connection = new MySqlConnection(connectionString))
        {
            connection.Open();
            // The restore database is dropped and recreated on each run, so the script loads into
            // empty tables. utf8mb4 matches the client's character set below.
            new MySqlCommand($"DROP DATABASE IF EXISTS {restoreDatabase}; CREATE DATABASE {restoreDatabase} CHARACTER SET utf8mb4;", connection).ExecuteNonQuery();
        }
        // Restored with the mysql client, as the README says.
        var b = new MySqlConnectionStringBuilder(restoreConnection);
        // Runs through sh, so the test needs a POSIX shell and the mysql client on PATH. A nonzero
        // exit code fails the test.
        using (var mysql = Process.Start("sh", new[] { "-c", $"mysql --default-character-set=utf8mb4 -h{b.Server} -P{b.Port} -u{b.UserID} -p{b.Password} {b.Database} < {file}" }))
        {
            mysql.WaitForExit();
            Assert.Equal(0, mysql.ExitCode);
        }

        foreach (var table in Tables)
        {
            // Both checksums use the test connection with database-qualified names, so one login
            // reads both databases.
            Assert.Equal(Checksum(connectionString, $"{DatabaseFixture.TestDatabase}.{table}"), Checksum(connectionString, $"{restoreDatabase}.{table}"));
        }
        File.Delete(file);
    }

    /// <summary>
    /// CHECKSUM TABLE returns the table name in column 0 and the checksum in column 1. A missing
    /// table gives a NULL checksum, so GetInt64 throws and the test fails.
    /// </summary>
    private static long Checksum(string connectionString, string table)
    {
        using var connection = new MySqlConnection(connectionString);
        connection.Open();
        using var reader = new MySqlCommand($"CHECKSUM TABLE {table}", connection).ExecuteReader();
        reader.Read();
        return reader.GetInt64(1);
    }

    /// <summary>
    /// Reports synchronously, so every percentage is in the list when the await returns.
    /// Progress&lt;T&gt; would post them to a context, and they could arrive later.
    /// </summary>
    private class SyncProgress(Action<(string table, int percent)> report) : IProgress<(string table, int percent)>
    {
        public void Report((string table, int percent) value) => report(value);
    }
}
