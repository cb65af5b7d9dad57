/*
 * Each test makes its own customers and cash boxes through the use cases, posts documents through
 * CreateFinancialDocument, then rereads rows untracked. It checks Amount and its sign, GroupId,
 * DailyRow, descriptions and the running FinancialAccountRemain and OppositeRemain, plus the
 * Remain totals on accounts and customers. Helpers measure state just before a call (next group,
 * rows already on a day, total rows), so expectations hold even though other tests add rows. In
 * the assertions, an account's remain is minus the sum of its Amounts and a customer's remain is
 * the sum of theirs: a receipt of 100 writes -100, giving the box 100 and the customer -100.
 */
using Microsoft.EntityFrameworkCore;
using TozinProject.Data;
using TozinProject.DTOs.Requests.Customer;
using TozinProject.DTOs.Requests.Financial;
using TozinProject.Enums;
using TozinProject.Models.Financial;
using TozinProject.UseCases.Financial;

namespace TozinProject.Tests;

/// <summary>
/// Bookings, statements and balance repairs through the ledger use cases. Each test uses its own
/// customers, cash boxes and dates, since other tests share the database.
/// </summary>
[Collection("Database")]
public class LedgerTests
{
    /// <summary>
    /// xUnit creates a new class instance for each test, so this object carries nothing from one
    /// test to another.
    /// </summary>
    private readonly CreateFinancialDocument _documents = new();

    /// <summary>
    /// InsertCustomer returns only the id, so the UId is read back afterwards. The random suffix
    /// keeps names distinct, because descriptions and comments are compared by name.
    /// </summary>
    internal static (int Id, Guid UId, string Name) NewCustomer(string card = "")
    {
        var name = "مشتری " + Guid.NewGuid().ToString("N")[..8];
        int id = new UseCases.Customer.Customer().InsertCustomer(new CustomerForCreateDTO
        {
            Name = name, CustomerCode = "", Address = "", Phone = "", Phone2 = "", Fax = "", Mobile = "",
            NationalCode = "", ExtraCode = "", BankCardNumber = card, CustomerStatus = 1
        });
        using var db = new ApplicationDbContext();
        return (id, db.Customers.Single(c => c.Id == id).UId, name);
    }

    /// <summary>
    /// The third argument is null, and the call returns the new account's id.
    /// </summary>
    private static (int Id, string Name) NewCashBox()
    {
        var name = "صندوق " + Guid.NewGuid().ToString("N")[..8];
        return (new UseCases.Financial.FinancialAccount().CreateFinancialAccount(name, (int)FinancialAccountType.CashBox, null), name);
    }

    /// <summary>
    /// Uses a fresh context with AsNoTracking, so the values come from the database rather than
    /// from an entity cached during the booking.
    /// </summary>
    private static FinancialDetail Row(int id)
    {
        using var db = new ApplicationDbContext();
        return db.FinancialDetails.AsNoTracking().Single(f => f.Id == id);
    }

    private static decimal AccountRemain(int id)
    {
        using var db = new ApplicationDbContext();
        return db.FinancialAccounts.AsNoTracking().Single(a => a.Id == id).Remain;
    }

    private static decimal CustomerRemain(int id)
    {
        using var db = new ApplicationDbContext();
        return db.Customers.AsNoTracking().Single(c => c.Id == id).Remain;
    }

    /// <summary>
    /// The tests expect a new document to get MAX(GroupId)+1, and 1 on an empty table. DailyRow
    /// numbers all rows of a date in sequence, so if RowsOn returns 4, the next two rows are 5 and
    /// 6.
    /// </summary>
    private static int MaxGroup() => Convert.ToInt32(DatabaseFixture.Scalar("SELECT IFNULL(MAX(GroupId),0) FROM financialdetails"));
    private static int RowsOn(DateTime day) => Convert.ToInt32(DatabaseFixture.Scalar("SELECT COUNT(*) FROM financialdetails WHERE DATE(CreatedAt) = @d", ("@d", day.Date)));
    private static long RowCount() => Convert.ToInt64(DatabaseFixture.Scalar("SELECT COUNT(*) FROM financialdetails"));

    [Fact]
    public async Task ReceivingACheque_AndCashInItsGroup_CreditsTheCustomer()
    {
        var customer = NewCustomer();
        var box = NewCashBox();
        var day = new DateTime(2023, 3, 1, 10, 0, 0);
        int group = MaxGroup() + 1, before = RowsOn(day);
        // The metadata JSON is stored verbatim on the row it was passed with.
        const string cheque = "{\"PaymentType\":\"Check\"}";

        // A null group starts a new group, and passing first.GroupId adds the second receipt to
        // that same group.
        var first = await _documents.ReceiveCustomerCash(customer.Id, box.Id, 100, day, "چک", cheque, 1, null);
        var second = await _documents.ReceiveCustomerCash(customer.Id, box.Id, 200, day.AddSeconds(1), "", null, 1, first.GroupId);

        Assert.Equal(group, first.GroupId);
        Assert.Equal(group, second.GroupId);
        var r1 = Row(Assert.Single(first.FinancialDetailIds));
        var r2 = Row(Assert.Single(second.FinancialDetailIds));
        // Receiving 100 writes -100 on the box with the customer as the opposite party, and uses
        // the next daily row.
        Assert.Equal((-100m, customer.UId, before + 1, cheque, box.Id), (r1.Amount, r1.OppositeUId.Value, r1.DailyRow, r1.Metadata, r1.FinancialAccountId));
        Assert.Equal(" دریافت از " + customer.Name, r1.DebitDescription);
        Assert.Equal(" پرداخت به " + box.Name, r1.CreditDescription);
        // The first row leaves the box at 100 and the customer at -100. The second row takes them
        // to 300 and -300.
        Assert.Equal((100m, -100m), (r1.FinancialAccountRemain, r1.OppositeRemain));
        Assert.Equal((-200m, before + 2, day.AddSeconds(1)), (r2.Amount, r2.DailyRow, r2.CreatedAt));
        Assert.Equal((300m, -300m), (r2.FinancialAccountRemain, r2.OppositeRemain));
        Assert.Equal(300m, AccountRemain(box.Id));
        Assert.Equal(-300m, CustomerRemain(customer.Id));
    }

    [Fact]
    public async Task PayingACustomer_StartsANewGroup_AndMakesTheCustomerOweIt()
    {
        var customer = NewCustomer();
        var box = NewCashBox();
        var day = new DateTime(2023, 3, 2, 9, 0, 0);
        await _documents.ReceiveCustomerCash(customer.Id, box.Id, 1000, day, "", null, 1, null);
        int group = MaxGroup() + 1;

        // PayToCustomer returns a single detail id and always starts a new group. DailyRow is 2
        // because this test's receipt is the only other row on that date.
        var r = Row(await _documents.PayToCustomer(customer.Id, box.Id, 300, day.AddHours(2), "", 1));

        // The payment is a positive 300, so 1000 received minus 300 paid leaves the box at 700 and
        // the customer at -700.
        Assert.Equal((300m, group, 2, customer.UId), (r.Amount, r.GroupId, r.DailyRow, r.OppositeUId.Value));
        Assert.Equal((" دریافت از " + box.Name, " پرداخت به " + customer.Name), (r.DebitDescription, r.CreditDescription));
        Assert.Equal((700m, -700m), (r.FinancialAccountRemain, r.OppositeRemain));
        Assert.Equal(700m, AccountRemain(box.Id));
        Assert.Equal(-700m, CustomerRemain(customer.Id));
    }

    [Fact]
    public async Task CardToCard_MovesMoneyFromOneCustomerToAnother_ThroughTheCashlessAccount()
    {
        var payer = NewCustomer();
        var payee = NewCustomer("6219861000000000");
        var day = new DateTime(2023, 3, 3, 12, 0, 0);
        // The cashless account is the first TransferCashless account. carried is minus the sum of
        // its non-deleted rows dated before the day, which is its balance at the start of that
        // day.
        int cashless, group = MaxGroup() + 1, before = RowsOn(day);
        using (var db = new ApplicationDbContext())
            cashless = db.FinancialAccounts.First(a => a.AccountType == FinancialAccountType.TransferCashless).Id;
        var carried = -Convert.ToDecimal(DatabaseFixture.Scalar(
            "SELECT IFNULL(SUM(Amount),0) FROM financialdetails WHERE FinancialAccountId=@a AND IsDeleted=0 AND DATE(CreatedAt)<@d", ("@a", cashless), ("@d", day.Date)));

        var result = await _documents.ReceiveCustomerCashCardToCard(payer.Id, payee.Id, "6037991234567890", 500, day, "", 1, null);

        // The card-to-card payment writes two cashless rows in one group, -500 against the payer
        // and +500 against the payee, but returns only the payer's row id.
        var r5 = Row(Assert.Single(result.FinancialDetailIds));
        FinancialDetail r6;
        using (var db = new ApplicationDbContext())
            r6 = db.FinancialDetails.AsNoTracking().Single(f => f.GroupId == result.GroupId && f.Id != r5.Id);
        Assert.Equal(group, result.GroupId);
        Assert.Equal((cashless, -500m, payer.UId, before + 1), (r5.FinancialAccountId, r5.Amount, r5.OppositeUId.Value, r5.DailyRow));
        Assert.Equal((cashless, 500m, payee.UId, before + 2), (r6.FinancialAccountId, r6.Amount, r6.OppositeUId.Value, r6.DailyRow));
        // The comment names the payee and the card number stored on the payee, not the card number
        // passed to the call.
        Assert.Equal("انتقال با دستگاه به " + payee.Name + " 6219861000000000", r5.Comment);
        // The cashless balance rises by 500 on the first row and returns to carried on the second.
        // The payer ends at -500 and the payee at +500.
        Assert.Equal((carried + 500, carried), (r5.FinancialAccountRemain, r6.FinancialAccountRemain));
        Assert.Equal((-500m, 500m), (CustomerRemain(payer.Id), CustomerRemain(payee.Id)));
    }

    [Fact]
    public async Task TransferBetweenAccounts_WritesAPair_AndRefusesAZeroAmount()
    {
        var from = NewCashBox();
        var to = NewCashBox();
        var customer = NewCustomer();
        await _documents.ReceiveCustomerCash(customer.Id, from.Id, 1000, new DateTime(2023, 3, 4, 8, 0, 0), "", null, 1, null);
        // TransferAccountToAccount takes no date, so its rows are dated now and the row count is
        // taken for today.
        int group = MaxGroup() + 1, before = RowsOn(DateTime.Now);

        var result = await _documents.TransferAccountToAccount(from.Id, to.Id, 200, "x", 1);

        Assert.Equal(2, result.FinancialDetailIds.Count);
        var (r3, r4) = (Row(result.FinancialDetailIds[0]), Row(result.FinancialDetailIds[1]));
        // Both sides append a newline, a dashed rule, another newline and the caller's comment to
        // their text.
        var line = Environment.NewLine + "---------------------------------" + Environment.NewLine + "x";
        // The source account gets +200, which takes its remain from 1000 to 800. The destination
        // gets -200, going from 0 to 200. Neither row has an opposite party.
        Assert.Equal((from.Id, 200m, group, before + 1, null), (r3.FinancialAccountId, r3.Amount, r3.GroupId, r3.DailyRow, r3.OppositeUId));
        Assert.Equal((to.Id, -200m, group, before + 2, null), (r4.FinancialAccountId, r4.Amount, r4.GroupId, r4.DailyRow, r4.OppositeUId));
        Assert.Equal((" واریز به حساب :  " + to.Name + line, " واریز به حساب :  " + to.Name + line), (r3.Comment, r3.CreditDescription));
        Assert.Equal(" دریافت از حساب :  " + from.Name + line, r4.DebitDescription);
        Assert.Equal((800m, 200m), (r3.FinancialAccountRemain, r4.FinancialAccountRemain));
        Assert.Equal((800m, 200m, -1000m), (AccountRemain(from.Id), AccountRemain(to.Id), CustomerRemain(customer.Id)));

        long rows = RowCount();
        // A zero amount throws a plain Exception before anything is written, so the row count does
        // not change.
        var refused = await Assert.ThrowsAsync<Exception>(() => _documents.TransferAccountToAccount(from.Id, to.Id, 0, "", 1));
        Assert.Equal("با مبلغ صفر نمی توانیم سند ایجاد کنیم", refused.Message);
        Assert.Equal(rows, RowCount());
    }

    [Fact]
    public async Task ReceivingFromAnUnknownCustomerOrIntoAnUnknownAccount_WritesNothing()
    {
        var customer = NewCustomer();
        var box = NewCashBox();
        long rows = RowCount();

        // Only one id is invalid in each call. Each check fails with its own message, and neither
        // writes a row or changes the customer's remain.
        var noCustomer = await Assert.ThrowsAsync<Exception>(() => _documents.ReceiveCustomerCash(-1, box.Id, 10, DateTime.Now, "", null, 1, null));
        var noAccount = await Assert.ThrowsAsync<Exception>(() => _documents.ReceiveCustomerCash(customer.Id, -1, 10, DateTime.Now, "", null, 1, null));

        Assert.Equal("شناسه مشتری معتبر نیست", noCustomer.Message);
        Assert.Equal("حساب دریافت کننده را مشخص کنید", noAccount.Message);
        Assert.Equal(rows, RowCount());
        Assert.Equal(0m, CustomerRemain(customer.Id));
    }

    [Fact]
    public async Task Statements_OpenWithTheBalanceBeforeTheirFirstDay_InTheSignOfTheirRows()
    {
        var customer = NewCustomer();
        var box = NewCashBox();
        var day = new DateTime(2023, 4, 5);
        // Before the day, paying 100 (+100) and receiving 500 (-500) leave the customer at -400
        // and the box at +400. That balance becomes the opening row of both statements.
        await _documents.PayToCustomer(customer.Id, box.Id, 100, day.AddDays(-5), "", 1);
        await _documents.ReceiveCustomerCash(customer.Id, box.Id, 500, day.AddDays(-4), "", null, 1, null);
        await _documents.ReceiveCustomerCash(customer.Id, box.Id, 1000, day.AddHours(10), "", null, 1, null);
        await _documents.PayToCustomer(customer.Id, box.Id, 300, day.AddHours(11), "", 1);
        var repair = new FinancialDetailRepair();

        var ofCustomer = (await repair.GetFinancialDetailList(new FinancialDetailFilterDTO { CustomerUId = customer.UId, FromDate = day, ToDate = day })).Data;
        var ofAccount = (await repair.GetFinancialDetailList(new FinancialDetailFilterDTO { FinancialAccountId = box.Id, FromDate = day, ToDate = day })).Data;

        Assert.Equal(3, ofCustomer.Count);
        // The opening row is labelled with the from-day in the solar calendar and has empty
        // account and opposite fields. A negative balance is marked بستانکار.
        Assert.Equal((-400m, "بستانکار", "مانده قبل از تاریخ 1402/01/16", "", ""), (ofCustomer[0].Remain, ofCustomer[0].RemainStatus, ofCustomer[0].Comment, ofCustomer[0].FinancialAccountId, ofCustomer[0].OppositeUId));
        // On the customer's statement a receipt is a Bes amount, 1000 taking -400 to -1400. A
        // payment is a Bed amount, 300 taking it to -1100.
        Assert.Equal((null, 1000m, -1400m, "بستانکار"), (ofCustomer[1].BedAmount, ofCustomer[1].BesAmount, ofCustomer[1].Remain, ofCustomer[1].RemainStatus));
        Assert.Equal((300m, null, -1100m, box.Id.ToString()), (ofCustomer[2].BedAmount, ofCustomer[2].BesAmount, ofCustomer[2].Remain, ofCustomer[2].FinancialAccountId));
        Assert.Equal(3, ofAccount.Count);
        // The box's statement uses the opposite sides: an opening of +400 is بدهکار, the receipt
        // is Bed (1400) and the payment is Bes (1100).
        Assert.Equal((400m, "بدهکار"), (ofAccount[0].Remain, ofAccount[0].RemainStatus));
        Assert.Equal((1000m, 1400m, " دریافت از " + customer.Name + "\n"), (ofAccount[1].BedAmount, ofAccount[1].Remain, ofAccount[1].Comment));
        Assert.Equal((300m, 1100m, "بدهکار"), (ofAccount[2].BesAmount, ofAccount[2].Remain, ofAccount[2].RemainStatus));

        // Without dates an account's statement covers its entries, as a customer's does.
        var undated = (await repair.GetFinancialDetailList(new FinancialDetailFilterDTO { FinancialAccountId = box.Id })).Data;
        // The count is 5 because an opening row comes before the four entries. The last remain,
        // 1100, matches the dated statement.
        Assert.Equal((5, 1100m), (undated.Count, undated[4].Remain));
    }

    [Fact]
    public async Task DeletingTheOnlyEntriesOfAnAccount_BringsItBackToZero()
    {
        var customer = NewCustomer();
        var box = NewCashBox();
        var receipt = await _documents.ReceiveCustomerCash(customer.Id, box.Id, 1000, new DateTime(2023, 6, 1, 10, 0, 0), "", null, 1, null);

        // The delete uses the caller's context. With the only group gone, the repair sets both
        // totals back to zero.
        using (var db = new ApplicationDbContext())
            await new FinancialDetailRepair().DeleteFinancialDetailsByGroupId(db, receipt.GroupId);

        Assert.Equal((0m, 0m), (AccountRemain(box.Id), CustomerRemain(customer.Id)));
    }

    [Fact]
    public async Task DeletingAGroup_RepairsTheDaysAfterIt_AndTakesTransfers()
    {
        var customer = NewCustomer();
        var box = NewCashBox();
        var receipt = await _documents.ReceiveCustomerCash(customer.Id, box.Id, 1000, new DateTime(2023, 6, 2, 10, 0, 0), "", null, 1, null);
        int later = await _documents.PayToCustomer(customer.Id, box.Id, 300, new DateTime(2023, 6, 5, 10, 0, 0), "", 1);
        // The transfer takes 100 from the box and is dated now, after the June rows.
        var transfer = await _documents.TransferAccountToAccount(box.Id, NewCashBox().Id, 100, "", 1);

        using (var db = new ApplicationDbContext())
        {
            // Deleting the receipt leaves the later payment alone, recomputed as -300 on the box
            // and +300 on the customer. Deleting the transfer removes its 100 from the box, which
            // would otherwise end at -400.
            await new FinancialDetailRepair().DeleteFinancialDetailsByGroupId(db, receipt.GroupId);
            await new FinancialDetailRepair().DeleteFinancialDetailsByGroupId(db, transfer.GroupId);
        }

        Assert.Equal((-300m, 300m), (Row(later).FinancialAccountRemain, Row(later).OppositeRemain));
        Assert.Equal((-300m, 300m), (AccountRemain(box.Id), CustomerRemain(customer.Id)));
    }

    [Fact]
    public async Task RepairOverAWindow_CarriesInEarlierEntries_AndFlagsChangedBalancesForSync()
    {
        var customer = NewCustomer();
        var box = NewCashBox();
        var day = new DateTime(2023, 5, 2);
        var early = await _documents.ReceiveCustomerCash(customer.Id, box.Id, 400, day.AddDays(-1), "", null, 1, null);
        var first = await _documents.ReceiveCustomerCash(customer.Id, box.Id, 1000, day.AddHours(10), "", null, 1, null);
        int second = await _documents.PayToCustomer(customer.Id, box.Id, 300, day.AddHours(11), "", 1);
        // A transfer that day has no customer and stays out of the customers' running sums.
        var transfer = await _documents.TransferAccountToAccount(NewCashBox().Id, NewCashBox().Id, 200, "", 1);
        // The transfer is moved to 9:00 on the repair day, so it falls inside the window.
        DatabaseFixture.Scalar("UPDATE financialdetails SET CreatedAt=@d WHERE GroupId=@g", ("@d", day.AddHours(9)), ("@g", transfer.GroupId));
        // Balances are zeroed and SyncedAt is set, so the repair has to rebuild the balances and
        // its effect on the sync marks can be seen.
        DatabaseFixture.Scalar("UPDATE financialdetails SET FinancialAccountRemain=0, OppositeRemain=0 WHERE FinancialAccountId=@a", ("@a", box.Id));
        DatabaseFixture.Scalar("UPDATE financialaccounts SET Remain=0, SyncedAt='2024-01-01' WHERE Id=@a", ("@a", box.Id));
        DatabaseFixture.Scalar("UPDATE customers SET Remain=0, SyncedAt='2024-01-01' WHERE Id=@c", ("@c", customer.Id));
        var repair = new FinancialDetailRepair();

        // A null id repairs every account over the day-to-day window. The customer repair does the
        // same for customers.
        await repair.RepairFinancialAccountRemain(null, day, day);
        await repair.RepairCustomerRemainAndOppositeRemain(null, day, day);

        var (r0, r1, r2) = (Row(early.FinancialDetailIds[0]), Row(first.FinancialDetailIds[0]), Row(second));
        // The early row lies outside the window and keeps its zeroed balances, but its 400 is
        // carried in: 400+1000 gives 1400, and minus 300 gives 1100.
        Assert.Equal((0m, 1400m, 1100m), (r0.FinancialAccountRemain, r1.FinancialAccountRemain, r2.FinancialAccountRemain));
        Assert.Equal((0m, -1400m, -1100m), (r0.OppositeRemain, r1.OppositeRemain, r2.OppositeRemain));
        Assert.Equal((1100m, -1100m), (AccountRemain(box.Id), CustomerRemain(customer.Id)));
        // A changed balance clears SyncedAt, which marks the row for sync.
        Assert.Null(DatabaseFixture.Scalar("SELECT SyncedAt FROM financialaccounts WHERE Id=@a", ("@a", box.Id)));
        Assert.Null(DatabaseFixture.Scalar("SELECT SyncedAt FROM customers WHERE Id=@c", ("@c", customer.Id)));

        // A repair that changes no balance leaves the sync marks alone.
        DatabaseFixture.Scalar("UPDATE financialaccounts SET SyncedAt='2024-01-01' WHERE Id=@a", ("@a", box.Id));
        DatabaseFixture.Scalar("UPDATE customers SET SyncedAt='2024-01-01' WHERE Id=@c", ("@c", customer.Id));
        // These calls repair only this box and customer. The balances are already right, so they
        // stay at 1100.
        await repair.RepairFinancialAccountRemain(box.Id, day, day);
        await repair.RepairCustomerRemainAndOppositeRemain(customer.UId, day, day);
        Assert.NotNull(DatabaseFixture.Scalar("SELECT SyncedAt FROM financialaccounts WHERE Id=@a", ("@a", box.Id)));
        Assert.NotNull(DatabaseFixture.Scalar("SELECT SyncedAt FROM customers WHERE Id=@c", ("@c", customer.Id)));
        Assert.Equal(1100m, Row(second).FinancialAccountRemain);
    }
}
