/*
 * Drives the customer, ledger-account and user use cases against the shared test database and
 * checks each result by reading the stored row back through a fresh context or a raw count. Every
 * test builds its names from a new Guid, so reruns on the same database do not trip the uniqueness
 * checks being tested. Each refused call is followed by a row count to show nothing was written.
 */
using Microsoft.EntityFrameworkCore;
using TozinProject.Data;
using TozinProject.DTOs.Requests.Customer;
using TozinProject.Enums;

namespace TozinProject.Tests;

/// <summary>
/// Customers, ledger accounts and users through their use cases.
/// </summary>
[Collection("Database")]
public class RecordTests
{
    /// <summary>
    /// Reads through its own short-lived context with no tracking, so the row is what the use case
    /// saved, not an entity cached by the test.
    /// </summary>
    private static Models.Customer CustomerById(int id)
    {
        using var db = new ApplicationDbContext();
        return db.Customers.AsNoTracking().Single(c => c.Id == id);
    }

    /// <summary>
    /// The table name is spliced into the SQL text, so only the literal table names used in this
    /// class go here.
    /// </summary>
    private static long Count(string table) => Convert.ToInt64(DatabaseFixture.Scalar($"SELECT COUNT(*) FROM {table}"));

    [Fact]
    public void CustomerIsInsertedTrimmed_EditedByUId_AndNamesAndCodesStayUnique()
    {
        var customers = new UseCases.Customer.Customer();
        // Ten hex characters of a new Guid make both the code and the name unique per run.
        var code = Guid.NewGuid().ToString("N")[..10];
        // A second, already stored customer whose name the edit below tries to take.
        var other = LedgerTests.NewCustomer();
        var dto = new CustomerForCreateDTO
        {
            Name = "  آهن " + code + " ", CustomerCode = code, Address = "", Phone = "", Phone2 = "", Fax = "",
            Mobile = " 09120000000 ", NationalCode = "", ExtraCode = "", Credit = 5000, IsSendSms = true,
            CustomerStatus = 1, CustomerType = CustomerType.Temporary
        };

        int id = customers.InsertCustomer(dto);

        var saved = CustomerById(id);
        // Name and Mobile come back with their outer spaces trimmed.
        Assert.Equal(("آهن " + code, "09120000000", 5000m, CustomerType.Temporary, true), (saved.Name, saved.Mobile, saved.Credit, saved.CustomerType, saved.IsSendSms));
        long rows = Count("customers");
        Assert.Equal("نام مشتری تکراری است", Assert.Throws<Exception>(() => customers.InsertCustomer(dto)).Message);
        // A new name with the same code is refused too, and the message carries the name of the
        // customer already holding that code.
        Assert.Contains(saved.Name, Assert.Throws<Exception>(() => customers.InsertCustomer(dto with { Name = "x" + code })).Message);
        Assert.Equal(rows, Count("customers"));

        var edit = new CustomerForEditDTO
        {
            UId = saved.UId, Name = "آهن " + code, CustomerCode = code, Address = "تهران", Phone = "", Phone2 = "", Fax = "",
            Mobile = "", NationalCode = "123", ExtraCode = "", CustomerStatus = 0, CustomerType = CustomerType.Normal
        };
        // The edit finds the row by UId and returns its integer Id.
        Assert.Equal(id, customers.EditCustomer(edit));
        var edited = CustomerById(id);
        Assert.Equal(("تهران", "123", 0, CustomerType.Normal), (edited.Address, edited.NationalCode, edited.CustomerStatus, edited.CustomerType));
        Assert.Throws<Exception>(() => customers.EditCustomer(edit with { Name = other.Name }));
        // The refused edit leaves the stored name unchanged.
        Assert.Equal("آهن " + code, CustomerById(id).Name);
    }

    [Fact]
    public void LedgerAccountIsCreatedUpdatedAndDeleted_AndErrorsKeepTheirMessage()
    {
        var accounts = new UseCases.Financial.FinancialAccount();
        var name = "بانک " + Guid.NewGuid().ToString("N")[..8];

        int id = accounts.CreateFinancialAccount(name, (int)FinancialAccountType.BankCash, 1);
        using (var db = new ApplicationDbContext())
        {
            var created = db.FinancialAccounts.AsNoTracking().Single(a => a.Id == id);
            Assert.Equal((name, FinancialAccountType.BankCash, (int?)1), (created.Name, created.AccountType, created.UserId));
        }
        // Passing null for the user clears UserId, as the read-back below shows.
        Assert.Equal(id, accounts.UpdateFinancialAccount(id, name + "2", (int)FinancialAccountType.CashBox, null));
        using (var db = new ApplicationDbContext())
        {
            var updated = db.FinancialAccounts.AsNoTracking().Single(a => a.Id == id);
            Assert.Equal((name + "2", FinancialAccountType.CashBox, (int?)null), (updated.Name, updated.AccountType, updated.UserId));
        }
        Assert.True(accounts.DeleteFinancialAccount(id));
        Assert.Equal(0L, Convert.ToInt64(DatabaseFixture.Scalar("SELECT COUNT(*) FROM financialaccounts WHERE Id=@id", ("@id", id))));
        // Deleting an Id that no longer exists throws rather than returning false.
        Assert.Equal("ای دی حساب اشتباه است", Assert.Throws<Exception>(() => accounts.DeleteFinancialAccount(id)).Message);
    }

    [Fact]
    public async Task UserIsCreatedUpdatedAndDeleted_AndLogsInOnlyWithItsPassword()
    {
        var users = new UseCases.User();
        var userName = "u" + Guid.NewGuid().ToString("N")[..8];

        var user = users.CreateUser("کاربر " + userName, "0012345678", "0912", "", userName, "secret", 1);

        // The password is stored in a changed form, while login with the plain text still succeeds
        // below.
        Assert.NotEqual("secret", user.Password);
        Assert.True(await users.LoginCheke(userName, "secret"));
        Assert.False(await users.LoginCheke(userName, "wrong"));
        // An unknown user name is refused the same way as a wrong password.
        Assert.False(await users.LoginCheke(userName + "x", "secret"));
        long rows = Count("users");
        Assert.Equal("این نام یا نام کاربری قبلا وجود دارد", Assert.Throws<Exception>(() => users.CreateUser("دیگر", "", "", "", userName, "p", 1)).Message);
        Assert.Equal(rows, Count("users"));

        // A blank password keeps the old one; an inactive user is refused like a wrong password.
        users.UpdateUser(user.Id, "کاربر " + userName, "", "", "قم", userName, "", 0);
        Assert.False(await users.LoginCheke(userName, "secret"));
        users.UpdateUser(user.Id, "کاربر " + userName, "", "", "قم", userName, "", 1);
        Assert.True(await users.LoginCheke(userName, "secret"));
        users.UpdateUser(user.Id, "کاربر " + userName, "", "", "قم", userName, "new", 1);
        Assert.False(await users.LoginCheke(userName, "secret"));
        Assert.True(await users.LoginCheke(userName, "new"));

        // His saved permissions go with him.
        AppConfiguration.SavePermissionConfig("{}", user.Id);
        Assert.True(users.DeleteUser(user.Id));
        // The count drops by exactly one, the user created here.
        Assert.Equal(rows - 1, Count("users"));
        Assert.Equal("ای دی حساب اشتباه است", Assert.Throws<Exception>(() => users.DeleteUser(user.Id)).Message);
    }
}
