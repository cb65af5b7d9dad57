/*
 * Exercises AppConfiguration in two places: the layered JSON settings files, and the config rows
 * of the myconfigs table, which are either shared (no user) or per user. Tests that change a file
 * setting write a value back in finally, so later tests in the collection still connect and read
 * the same settings. Tests that depend on a config row being absent delete it first, because the
 * database is shared. The seed data from the migrations and the pdate SQL function, checked
 * against .NET's PersianCalendar, are covered as well.
 */
using Newtonsoft.Json;
using TozinProject.Common;
using TozinProject.Data;
using TozinProject.DTOs.Requests.MyConfigs;
using TozinProject.Enums;
using TozinProject.Helpers;
using TozinProject.Services;
using TozinProject.Views.MySetting;

namespace TozinProject.Tests;

[Collection("Database")]
public class ConfigurationTests
{
    [Fact]
    public void ConnectionStringComesFromTheLayeredFilesAndNeedsAServer()
    {
        var connectionString = AppConfiguration.GetConnectionString();
        Assert.Contains("Server=localhost;", connectionString);
        // usersettings.json overrides the database that localsettings.json names.
        Assert.Contains($"Database={DatabaseFixture.TestDatabase};", connectionString);
        Assert.Contains("Port=3306;", connectionString);
        // MySQL 8's default login (caching_sha2_password) over SslMode=None needs it.
        Assert.True(new MySqlConnector.MySqlConnectionStringBuilder(connectionString).AllowPublicKeyRetrieval);

        // An empty server in the user layer overrides the lower files, and GetConnectionString
        // rejects it. The finally block restores localhost so that the rest of the collection can
        // still connect.
        AppConfiguration.SaveSetting(SettingsFile.User, "Database:Server", "");
        try
        {
            Assert.Throws<ArgumentException>(() => AppConfiguration.GetConnectionString());
        }
        finally
        {
            AppConfiguration.SaveSetting(SettingsFile.User, "Database:Server", "localhost");
        }
    }

    [Fact]
    public void FileSettingIsSavedAndReadBack()
    {
        // The previous value is saved so that finally can write it back. An absent key reads as ""
        // and would be written back as "".
        var before = AppConfiguration.GetSetting("Indicator:Port", "");
        AppConfiguration.SaveSetting(SettingsFile.Global, "Indicator:Port", "COM7");
        try
        {
            Assert.Equal("COM7", AppConfiguration.GetSetting("Indicator:Port", ""));
            // The typed overload parses the shipped value. A key that exists in no layer returns
            // the given default.
            Assert.Equal(60000, AppConfiguration.GetSetting<int>("Indicator:MaximumWeight", 0));
            Assert.Equal("absent", AppConfiguration.GetSetting("Indicator:NoSuchKey", "absent"));
        }
        finally
        {
            AppConfiguration.SaveSetting(SettingsFile.Global, "Indicator:Port", before);
        }
    }

    /// <summary>
    /// Removes every row of that type, both shared and per-user.
    /// </summary>
    private static void DeleteConfig(string typeConfig)
    {
        using var db = new ApplicationDbContext();
        db.MyConfigs.RemoveRange(db.MyConfigs.Where(c => c.TypeConfig == typeConfig));
        db.SaveChanges();
    }

    [Fact]
    public void SharedConfigsAreSavedAndReadBackWithDefaultsWhenAbsent()
    {
        // Deleting first makes the "absent" assertions hold whatever order the tests run in.
        foreach (var type in new[] { "Setting", "CompanyInfo", "SmsSetting", "ServerSetting" })
            DeleteConfig(type);

        // With no row, the general setting is null, while company, SMS and server settings come
        // back as objects filled with defaults. Code reading GetSetting therefore has to handle
        // null.
        Assert.Null(AppConfiguration.GetSetting());
        Assert.Equal("شرکت تست", AppConfiguration.GetCompanyInfo().Name);
        Assert.Equal(string.Empty, AppConfiguration.GetSmsSetting().ServerURL);
        Assert.Equal(string.Empty, AppConfiguration.GetServerSetting().ClientId);

        // The setting row is free-form JSON keyed by field name. Only the keys read later must be
        // present.
        AppConfiguration.SaveSetting(JsonConvert.SerializeObject(new { Txtworkshop = "کارگاه", TxtTozinValidDays = 3 }));
        AppConfiguration.SaveSetting(JsonConvert.SerializeObject(new { Txtworkshop = "کارگاه ۲", TxtTozinValidDays = 5 }));
        AppConfiguration.SaveCompanyInfo(JsonConvert.SerializeObject(new CompanyInfo { Name = "باسکول", Tel1 = "021" }));
        AppConfiguration.SaveSmsSetting(JsonConvert.SerializeObject(new SmsSetting { ServerURL = "http://127.0.0.1:5005/send", FromNumber = "3000" }));
        AppConfiguration.SaveServerSetting(JsonConvert.SerializeObject(new ServerSetting { ClientId = "c1", ServerURL = "http://127.0.0.1:5005/hub" }));

        // A second save replaces the one shared row.
        Assert.Equal("کارگاه ۲", AppConfiguration.GetSetting()["Txtworkshop"]);
        // A shared row has a null UserId.
        using (var db = new ApplicationDbContext())
            Assert.Equal(1, db.MyConfigs.Count(c => c.TypeConfig == "Setting" && c.UserId == null));
        Assert.Equal("021", AppConfiguration.GetCompanyInfo().Tel1);
        Assert.Equal("3000", AppConfiguration.GetSmsSetting().FromNumber);
        Assert.Equal("c1", AppConfiguration.GetServerSetting().ClientId);

        // The Initialize calls load the rows into the static my* fields. Only the general setting
        // takes a user id here.
        AppConfiguration.InitializeSetting(1);
        AppConfiguration.InitializeCompanyInfo();
        AppConfiguration.InitializeSmsSetting();
        AppConfiguration.InitializeServerSetting();
        // The 5 comes from the second save, which confirms that the row was replaced rather than
        // duplicated.
        Assert.Equal(5, AppConfiguration.mySetting.TxtTozinValidDays);
        Assert.Equal("باسکول", AppConfiguration.myCompanyInfo.Name);
        Assert.Equal("http://127.0.0.1:5005/send", AppConfiguration.mySmsSetting.ServerURL);
        Assert.Equal("http://127.0.0.1:5005/hub", AppConfiguration.myServerSetting.ServerURL);
    }

    [Fact]
    public void EmptyNumberInTheSettingRowReadsAsItsDefault()
    {
        // WinSetting stores an empty number box as its empty text.
        AppConfiguration.SaveSetting(JsonConvert.SerializeObject(new { Txtworkshop = "کارگاه", TxtTozinValidDays = "" }));
        AppConfiguration.InitializeSetting(1);
        // The empty string deserialises as 0 instead of throwing, and the text field is still
        // read.
        Assert.Equal(0, AppConfiguration.mySetting.TxtTozinValidDays);
        Assert.Equal("کارگاه", AppConfiguration.mySetting.Txtworkshop);
    }

    [Fact]
    public async Task PerUserConfigsAreSavedAndReadBackWithDefaultsWhenAbsent()
    {
        DeleteConfig("PrintLastReceipt");
        // This setting is per user, keyed here by user 1. With no row it comes back as an object
        // with a zero id and an empty Guid, not null.
        var none = await AppConfiguration.GetPrintLastReceiptSetting(1);
        Assert.Equal(0, none.TozinId);
        Assert.Equal(Guid.Empty, none.ReportId);

        var reportId = Guid.NewGuid();
        await AppConfiguration.SavePrintLastReceiptSetting(new PrintLastReceipt { TozinId = 7, ReportId = reportId, printLastReceiptFormType = PrintLastReceiptFormType.Beton }, 1);
        var saved = await AppConfiguration.GetPrintLastReceiptSetting(1);
        Assert.Equal((7, reportId, PrintLastReceiptFormType.Beton), (saved.TozinId, saved.ReportId, saved.printLastReceiptFormType));

        using (var db = new ApplicationDbContext())
        {
            // A new user has no permission row, so GetPermissionConfig returns null for it.
            db.Users.Add(new Models.User { Name = "کاربر", UserName = "u-perm", Password = PasswordHasher.HashPassword("x") });
            db.SaveChanges();
        }
        int userId;
        using (var db = new ApplicationDbContext())
            userId = db.Users.Single(u => u.UserName == "u-perm").Id;
        Assert.Null(AppConfiguration.GetPermissionConfig(userId));

        AppConfiguration.SavePermissionConfig(JsonConvert.SerializeObject(new Dictionary<string, bool> { ["ChkManager"] = false, ["ChkBetonNew"] = true }), userId);
        Assert.True(AppConfiguration.GetPermissionConfig(userId)["ChkBetonNew"]);
        // InitializePermission maps the saved dictionary onto myPermissions. A right missing from
        // the row, such as ChkBetonDelete, reads as false.
        AppConfiguration.InitializePermission(userId);
        Assert.True(AppConfiguration.myPermissions.ChkBetonNew);
        Assert.False(AppConfiguration.myPermissions.ChkManager);
        Assert.False(AppConfiguration.myPermissions.ChkBetonDelete);
    }

    [Fact]
    public void SeedHoldsTheOperatorAccountsMachineTypesAndFullRights()
    {
        using var db = new ApplicationDbContext();
        // User 1 is the seeded operator. The stored password is a hash that VerifyPassword accepts
        // for "123" and rejects for a near miss.
        var user = db.Users.Single(u => u.Id == 1);
        Assert.Equal("123", user.UserName);
        Assert.True(PasswordHasher.VerifyPassword("123", user.Password));
        Assert.False(PasswordHasher.VerifyPassword("124", user.Password));

        // Financial accounts 1 to 6 are seeded: 3 is a cash box and 6 the cashless transfer
        // account that LedgerTests uses for card-to-card payments.
        Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, db.FinancialAccounts.Where(a => a.Id <= 6).OrderBy(a => a.Id).Select(a => a.Id).ToArray());
        Assert.Equal(FinancialAccountType.CashBox, db.FinancialAccounts.Single(a => a.Id == 3).AccountType);
        Assert.Equal(FinancialAccountType.TransferCashless, db.FinancialAccounts.Single(a => a.Id == 6).AccountType);
        Assert.Equal(7, db.MachineTypes.Count(m => m.Id <= 7));

        var rights = AppConfiguration.GetPermissionConfig(1);
        // User 1's seeded rights have one entry per PermissionsHelper property, all true. Adding a
        // property to PermissionsHelper without seeding it makes this test fail.
        Assert.Equal(typeof(PermissionsHelper).GetProperties().Length, rights.Count);
        Assert.All(rights.Values, Assert.True);
    }

    /// <summary>
    /// The cases fall on each side of a solar new year, on the 30th day of the last month in leap
    /// year 1403, and on the first day of month 7. The 23:59:59 case shows that the time of day is
    /// ignored.
    /// </summary>
    [Theory]
    [InlineData("2024-03-20", "1403-01-01")]
    [InlineData("2024-03-19 23:59:59", "1402-12-29")]
    [InlineData("2025-03-20", "1403-12-30")]
    [InlineData("2024-09-22", "1403-07-01")]
    [InlineData("2026-12-13 08:30:00", "1405-09-22")]
    public void PdateGivesTheSolarHijriDate(string date, string expected)
    {
        Assert.Equal(expected, DatabaseFixture.Scalar("SELECT pdate(@d)", ("@d", DateTime.Parse(date))));
    }

    [Fact]
    public void PdateAgreesWithPersianCalendarAndKeepsNull()
    {
        // SQL NULL passes through pdate as NULL, which Scalar turns into null.
        Assert.Null(DatabaseFixture.Scalar("SELECT pdate(NULL)"));
        var calendar = new System.Globalization.PersianCalendar();
        // Steps of 37 days over 40 years give about 395 dates. Because 37 is not a multiple of 7
        // or of any month length, the dates spread over every month and position within it.
        for (var day = new DateTime(2000, 1, 1); day < new DateTime(2040, 1, 1); day = day.AddDays(37))
        {
            var expected = $"{calendar.GetYear(day):0000}-{calendar.GetMonth(day):00}-{calendar.GetDayOfMonth(day):00}";
            // DATE() strips the time. The expected string has a four-digit year and zero-padded
            // two-digit month and day, joined with hyphens.
            Assert.Equal(expected, DatabaseFixture.Scalar("SELECT pdate(DATE(@d))", ("@d", day)));
        }
    }
}
