using Microsoft.EntityFrameworkCore;
using TozinProject.Data;
using TozinProject.Enums;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TozinProject.Tests;

/// <summary>
/// Points the program's settings at a test database (the user layer over localsettings.json),
/// then creates it afresh from the migrations.
/// </summary>
public class DatabaseFixture
{
    /// <summary>TOZIN_TEST_DB names another database, so that two checkouts can test side by side.</summary>
    public static readonly string TestDatabase = Environment.GetEnvironmentVariable("TOZIN_TEST_DB") ?? "tozindb_test";

    public DatabaseFixture()
    {
        AppConfiguration.SaveSetting(SettingsFile.User, "Database:Database", TestDatabase);
        using var db = new ApplicationDbContext();
        db.Database.EnsureDeleted();
        db.Database.Migrate();
    }

    /// <summary>Runs SQL on the test database and returns the first column of the first row.</summary>
    public static object Scalar(string sql, params (string name, object value)[] parameters)
    {
        using var connection = new MySqlConnector.MySqlConnection(AppConfiguration.GetConnectionString());
        connection.Open();
        using var command = new MySqlConnector.MySqlCommand(sql, connection);
        foreach (var (name, value) in parameters)
            command.Parameters.AddWithValue(name, value);
        var result = command.ExecuteScalar();
        return result is DBNull ? null : result;
    }
}

[CollectionDefinition("Database")]
public class DatabaseCollection : ICollectionFixture<DatabaseFixture> { }
