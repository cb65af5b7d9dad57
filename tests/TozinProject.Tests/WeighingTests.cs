/*
 * Runs the empty, full, full-special and beton weighing use cases against the shared test
 * database, then reads rows back through fresh contexts or raw SQL to check stored weights, row
 * numbers, financial entries and customer and account balances. The constructor sets the current
 * user and a new settings object, then clears the weighing, machine and log tables; xUnit calls
 * Dispose again after each test, so every test starts with no weighings. Tests that post financial
 * entries turn the settings flags on themselves, and because the settings object is replaced in
 * each constructor those flags do not carry into the next test. The mapping profile and
 * PersianDate are checked in memory without the database.
 */
using System.Data;
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using TozinProject.Data;
using TozinProject.DTOs.Requests.Weighing.Beton;
using TozinProject.DTOs.Requests.Weighing.Empty;
using TozinProject.DTOs.Requests.Weighing.Full;
using TozinProject.DTOs.Requests.Weighing.FullSpecial;
using TozinProject.DTOs.Responses.Customer;
using TozinProject.DTOs.Responses.Weighing.Beton;
using TozinProject.DTOs.Responses.Weighing.FullSpecial;
using TozinProject.Enums;
using TozinProject.Extensions.Filter;
using TozinProject.Extensions.Sort;
using TozinProject.Helpers;
using TozinProject.Helpers.MappingProfile;
using TozinProject.UseCases.Weighing;

namespace TozinProject.Tests;

[Collection("Database")]
public class WeighingTests : IDisposable
{
    // 1403-01-01 in the Persian calendar.
    private static readonly DateTime Day = new(2024, 3, 20, 10, 30, 0);

    public WeighingTests()
    {
        Properties.Settings.Default.CurrentUserId = 1;
        // A fresh settings object per test; the 9 here is the VAT percent used in the full-special
        // amounts below.
        AppConfiguration.mySetting = new SettingHelper { Txtworkshop = "کارگاه مرکزی", TxtUnit = "کیلوگرم", TxtMoneyUnit = "ریال", TxtVATPercentFullSpecial = "9" };
        // Clearing before the test as well means leftovers from an aborted earlier run cannot
        // change counts or row numbers.
        Dispose();
    }

    // Leaves no weighings (the trial counts them) and no logs, whose microseconds a backup drops.
    public void Dispose()
    {
        using var db = new ApplicationDbContext();
        // Financial entries, customers and products are not cleared, so tests read balances by the
        // Ids they create and compare group numbers with the current maximum.
        db.Database.ExecuteSqlRaw("DELETE FROM tozins; DELETE FROM empties; DELETE FROM fulls; DELETE FROM fullspecials; DELETE FROM betons; DELETE FROM machines; DELETE FROM mylogs;");
    }

    private static (Models.Customer, Models.Product) CustomerAndProduct()
    {
        using var db = new ApplicationDbContext();
        // A Guid suffix keeps names unique, since customers and products are never cleared.
        var suffix = Guid.NewGuid().ToString("N")[..8];
        var customer = new Models.Customer { Name = "مشتری " + suffix, NationalCode = "", ExtraCode = "" };
        var product = new Models.Product { Name = "ماسه " + suffix };
        db.AddRange(customer, product);
        db.SaveChanges();
        return (customer, product);
    }

    /// <summary>
    /// Remain is read as stored on the customer row, not summed from entries.
    /// </summary>
    private static decimal CustomerRemain(Models.Customer c) => (decimal)DatabaseFixture.Scalar("SELECT Remain FROM customers WHERE Id=@id", ("@id", c.Id));

    /// <summary>
    /// An account's Remain must equal the negated sum of its entries not marked deleted; an account
    /// with no entries must hold zero.
    /// </summary>
    private static void AssertAccountRemainIsItsEntries(int accountId) => Assert.Equal(
        DatabaseFixture.Scalar("SELECT -IFNULL(SUM(Amount),0) FROM financialdetails WHERE IsDeleted=0 AND FinancialAccountId=@id", ("@id", accountId)),
        DatabaseFixture.Scalar("SELECT Remain FROM financialaccounts WHERE Id=@id", ("@id", accountId)));

    /// <summary>
    /// Full 12000 and empty 4000 give 8000 net; the posted amounts below are worked from these
    /// numbers.
    /// </summary>
    private static FullSpecialForCreateDTO FullSpecialModel(Models.Customer c, Models.Product p, DateTime at) => new()
    {
        FullSpecialDateTime = at, FullWeight = 12000, EmptyWeight = 4000, MachineNumber = "55ع666-77", MachinetypeId = 3, Driver = "راننده",
        UserId = 1, CustomerId = c.Id, ProductId = p.Id, Fee = 5, Tariff = 500, Transport = 2000, DiscountAmount = 100, InOut = InOut.Out
    };

    [Fact]
    public async Task EmptyWithDeclaredFullIsListedOnItsOwnDateAndById()
    {
        var empty = new Empty();
        int tozinId = await empty.InsertEmpty(new EmptyForCreateDTO
        {
            EmptyDateTime = Day, EmptyWeight = 10000, FullWeight = 30000, Oft = 200, MachineNumber = "12ب345-67",
            MachinetypeId = 3, Driver = "راننده", WorkShop = "کارگاه مرکزی", UserId = 1
        });

        // The upper bound is one second before midnight, so the range covers exactly that day.
        var row = Assert.Single(empty.GetEmptyListData(Day.Date, Day.Date.AddDays(1).AddSeconds(-1)));
        Assert.Equal(tozinId, row.Id);
        Assert.Equal("کارگاه مرکزی", row.Workshop);
        Assert.Equal("1403-01-01", row.Empties_Date);
        Assert.Equal(1, row.TozinMyFullType);
        Assert.Equal(30000, row.Fulls_Weight);
        // Net weight is full minus empty minus Oft: 30000 - 10000 - 200 = 19800.
        Assert.Equal(19800, row.NetWeight);
        // Oft_Percent is Oft over full minus empty, as a percentage: 200 / 20000 * 100 = 1.
        Assert.Equal(1m, row.Oft_Percent);
        // Fetching by the tozin Id gives the same row as the date-range query.
        Assert.Equal(row, Assert.Single(empty.GetEmptyListData(tozinId)));
    }

    [Fact]
    public async Task FullLinkedToEarlierEmptyIsNumberedListedAndEditedInPlace()
    {
        var (customer, product) = CustomerAndProduct();
        int emptyTozin = await new Empty().InsertEmpty(new EmptyForCreateDTO
        {
            EmptyDateTime = Day, EmptyWeight = 12000, MachineNumber = "P-1", MachinetypeId = 3, Driver = "راننده", WorkShop = "کارگاه", UserId = 1
        });
        int emptyId;
        using (var db = new ApplicationDbContext())
            emptyId = db.Tozins.Find(emptyTozin).EmptyId.Value;

        var full = new Full();
        int fullTozin = await full.InsertFull(new FullForCreateDTO
        {
            FullDateTime = Day.AddHours(1), FullWeight = 30000, TozinEmptyId = emptyId, EmptyWeight = 12000, MachineNumber = "P-1",
            MachinetypeId = 3, Driver = "راننده", WorkShop = "کارگاه", UserId = 1
        });
        using (var db = new ApplicationDbContext())
        {
            // Tozin rows are numbered across both kinds, while empties and fulls each keep their
            // own count from 1.
            Assert.Equal(new[] { 1, 2 }, db.Tozins.OrderBy(t => t.Id).Select(t => t.TozinRow).ToArray());
            Assert.Equal(1, db.Empties.Single().EmptyRow);
            Assert.Equal(1, db.Fulls.Single().FullRow);
        }
        var listed = Assert.Single(full.GetFullListData(Day.Date, Day.Date.AddDays(1)));
        Assert.Equal(fullTozin, listed.Id);
        Assert.Equal(1, listed.TozinMyFullType);
        using (var db = new ApplicationDbContext())
            Assert.Equal(db.Fulls.Single().Id, listed.TozinMyFullId);
        Assert.Equal("کارگاه", listed.Workshop);
        // 30000 - 12000 = 18000, with no Oft on this empty.
        Assert.Equal(18000, listed.NetWeight);

        int edited = await full.EditFull(new FullForEditDTO
        {
            TozinId = fullTozin, FullDateTime = Day.AddHours(2), FullWeight = 31000, EmptyWeight = 12500, MachineNumber = "P-1",
            MachinetypeId = 3, Driver = "راننده", WorkShop = "کارگاه", UserId = 1, CustomerId = customer.Id, ProductId = product.Id,
            TakhliehAddress = "انبار شرق"
        });
        Assert.Equal(fullTozin, edited);
        using (var db = new ApplicationDbContext())
        {
            // Still two tozins and one empty: the edit changed the full weighing in place rather
            // than adding rows.
            Assert.Equal(2, db.Tozins.Count());
            Assert.Equal(1, db.Empties.Count());
        }
        var again = Assert.Single(full.GetFullListData(fullTozin));
        Assert.Equal(31000, again.Fulls_Weight);
        // Both weights come from the edit: 31000 - 12500 = 18500.
        Assert.Equal(18500, again.NetWeight);
        Assert.Equal(customer.Name, again.Customers_Name);
        Assert.Equal("انبار شرق", again.TakhliehAddress);
    }

    [Fact]
    public async Task DeletedWeighingsLeaveTheEmptyAndFullLists()
    {
        var (customer, product) = CustomerAndProduct();
        int emptyOnly = await new Empty().InsertEmpty(new EmptyForCreateDTO
        {
            EmptyDateTime = Day, EmptyWeight = 10000, MachineNumber = "D-1", MachinetypeId = 3, Driver = "راننده", WorkShop = "کارگاه", UserId = 1
        });
        int full = await new Full().InsertFull(new FullForCreateDTO
        {
            FullDateTime = Day, FullWeight = 30000, EmptyWeight = 12000, MachineNumber = "D-2", MachinetypeId = 3, Driver = "راننده", WorkShop = "کارگاه", UserId = 1
        });
        int special = await new FullSpecial().InsertFullSpecial(FullSpecialModel(customer, product, Day));
        var empty = new Empty();
        // All three weighings of the day, the full and full-special ones included, appear in the
        // empty list.
        Assert.Equal(3, empty.GetEmptyListData(Day.Date, Day.Date.AddDays(1)).Count);

        // What Tozin.DeleteTozin writes; it names MessageBox, so the test cannot call it.
        DatabaseFixture.Scalar("UPDATE tozins SET IsDeleted=1");
        // Once flagged deleted, none of them shows in either list, whether asked for by date range
        // or by Id.
        Assert.Empty(empty.GetEmptyListData(Day.Date, Day.Date.AddDays(1)));
        Assert.All(new[] { emptyOnly, full, special }, id => Assert.Empty(empty.GetEmptyListData(id)));
        Assert.Empty(new Full().GetFullListData(Day.Date, Day.Date.AddDays(1)));
        Assert.Empty(new Full().GetFullListData(full));
    }

    [Fact]
    public async Task FullSpecialPostsItsOwnEntryFollowsItsEditKeepsHistoryAndFilters()
    {
        var (customer, product) = CustomerAndProduct();
        var fullSpecial = new FullSpecial();
        // Inserted a day later and before the posting flag is turned on, so this one gets no
        // financial entry.
        int plain = await fullSpecial.InsertFullSpecial(FullSpecialModel(customer, product, Day.AddDays(1)));

        AppConfiguration.mySetting.ChkFullSpecia1lInsertFinancialDetail = true;
        // Group numbers are compared with the current maximum because financial entries are never
        // cleared between tests.
        int maxGroup = Convert.ToInt32(DatabaseFixture.Scalar("SELECT IFNULL(MAX(GroupId),0) FROM financialdetails"));
        int posted = await fullSpecial.InsertFullSpecial(FullSpecialModel(customer, product, Day));

        int entryId;
        using (var db = new ApplicationDbContext())
        {
            Assert.Null(db.Tozins.Find(plain).FinancialDetailId);
            var entry = db.FinancialDetails.Find(db.Tozins.Find(posted).FinancialDetailId);
            entryId = entry.Id;
            // (12000 - 4000) * 5 = 40000, VAT 9% 3600, tariff 500, discount 100; transport left out.
            Assert.Equal(44000m, entry.Amount);
            Assert.Equal(1, entry.FinancialAccountId);
            // The new entry opens the next group number.
            Assert.Equal(maxGroup + 1, entry.GroupId);
        }
        // The customer's stored balance rises by the whole entry amount.
        Assert.Equal(44000m, CustomerRemain(customer));

        var edit = FullSpecialModel(customer, product, Day);
        var editModel = new FullSpecialForEditDTO
        {
            TozinId = posted, FullSpecialDateTime = edit.FullSpecialDateTime, FullWeight = 14000, EmptyWeight = edit.EmptyWeight,
            MachineNumber = edit.MachineNumber, MachinetypeId = 3, Driver = edit.Driver, UserId = 1, CustomerId = customer.Id,
            ProductId = product.Id, Fee = 5, Tariff = 500, Transport = 2000, DiscountAmount = 100, InOut = InOut.Out
        };
        // The edit returns the same tozin Id rather than a new one.
        Assert.Equal(posted, await fullSpecial.EditFullSpecial(editModel));
        using (var db = new ApplicationDbContext())
        {
            Assert.Equal(2, db.Tozins.Count());
            Assert.Equal(14000m, db.FullSpecials.Single(f => f.Id == db.Tozins.Single(t => t.Id == posted).FullSpecialId).Weight);
            // The edited weight is reworked through the same entry: (14000 - 4000) * 5 = 50000,
            // VAT 4500, plus 500 tariff, minus 100 discount, gives 54900.
            Assert.Equal(54900m, db.FinancialDetails.Find(entryId).Amount);
        }
        Assert.Equal(54900m, CustomerRemain(customer));
        // Account 1 is the account the sale entry was posted to.
        AssertAccountRemainIsItsEntries(1);

        var history = await new Tozin().GetLogTozin(posted);
        // The history holds a single Update header, and the weight change is stored as text that
        // parses back to 14000.
        Assert.Equal("Update", Assert.Single(history.Tables["Headers"].AsEnumerable()).Field<string>("Action"));
        var change = history.Tables["Changes"].AsEnumerable().Single(r => r.Field<string>("Field") == "FullSpecial.Weight");
        Assert.Equal(14000m, decimal.Parse(change.Field<string>("NewValue")));
        // The weighing that was never edited has no change rows.
        Assert.Empty((await new Tozin().GetLogTozin(plain)).Tables["Changes"].Rows);

        using (var db = new ApplicationDbContext())
        {
            var all = db.Tozins.Where(t => t.FullSpecialId != null);
            // With an empty filter the default sort puts posted, the earlier date, ahead of plain.
            Assert.Equal(new[] { posted, plain }, all.SortFullSpecial(new FullSpecialFilterDTO()).Select(t => t.Id).ToArray());
            // A FromDate an hour after Day keeps only the weighing dated a day later.
            Assert.Equal(new[] { plain }, all.FilterFullSpecial(new FullSpecialFilterDTO { FromDate = Day.AddHours(1) }).Select(t => t.Id).ToArray());
            // A ToDate equal to Day still keeps the weighing stamped exactly at Day, so the bound
            // is inclusive.
            Assert.Equal(new[] { posted }, all.FilterFullSpecial(new FullSpecialFilterDTO { ToDate = Day }).Select(t => t.Id).ToArray());
            Assert.Equal(new[] { plain }, all.FilterFullSpecial(new FullSpecialFilterDTO { TozinId = plain }).Select(t => t.Id).ToArray());
        }

        // Turned from sale to purchase, the entry leaves the sale account.
        await fullSpecial.EditFullSpecial(editModel with { InOut = InOut.In });
        AssertAccountRemainIsItsEntries(1);

        // Moved to another customer, it leaves the first one's later running balance; at a zero
        // total the entry goes to zero.
        var (other, _) = CustomerAndProduct();
        // A payment of 100 to the first customer, dated an hour after the entry, so it sits later
        // in that customer's running balance.
        int later = await new UseCases.Financial.CreateFinancialDocument().PayToCustomer(customer.Id, 3, 100, Day.AddHours(1), "", 1);
        await fullSpecial.EditFullSpecial(editModel with { InOut = InOut.In, CustomerId = other.Id });
        // After the entry moves away, the payment's OppositeRemain is 100, the payment alone.
        Assert.Equal(100m, Convert.ToDecimal(DatabaseFixture.Scalar("SELECT OppositeRemain FROM financialdetails WHERE Id=@id", ("@id", later))));
        await fullSpecial.EditFullSpecial(editModel with { InOut = InOut.In, CustomerId = other.Id, Fee = 0, Tariff = 0, DiscountAmount = 0 });
        // With fee, tariff and discount at zero and transport left out, the amount is zero, so the
        // other customer ends at 0 and the first keeps only the 100 payment.
        Assert.Equal((0m, 100m), (CustomerRemain(other), CustomerRemain(customer)));
    }

    [Fact]
    public async Task BetonPostsItsOwnEntryAndItsEditMovesTheBalances()
    {
        var (customer, _) = CustomerAndProduct();
        AppConfiguration.mySetting.ChkBetonInsertFinancialDetail = true;
        int maxGroup = Convert.ToInt32(DatabaseFixture.Scalar("SELECT IFNULL(MAX(GroupId),0) FROM financialdetails"));
        var beton = new Beton();
        int tozinId = await beton.InsertBeton(new BetonForCreateDTO
        {
            BetonDateTime = Day, Weight = 30000, EmptyWeight = 12000, WeightMakhsoos = 2400, BetonFee = 1000000, Ayar = 350,
            CustomerId = customer.Id, MachineNumber = "B-1", MachinetypeId = 3, Driver = "راننده", UserId = 1
        });
        int entryId;
        using (var db = new ApplicationDbContext())
        {
            var tozin = db.Tozins.Include(t => t.Beton).Include(t => t.FinancialDetail).Single(t => t.Id == tozinId);
            // Metraj is net weight over WeightMakhsoos: (30000 - 12000) / 2400 = 7.5.
            Assert.Equal(7.5m, tozin.Beton.Metraj);
            // The entry is Metraj times BetonFee: 7.5 * 1000000 = 7500000.
            Assert.Equal(7500000m, tozin.FinancialDetail.Amount);
            Assert.Equal(maxGroup + 1, tozin.FinancialDetail.GroupId);
            entryId = tozin.FinancialDetail.Id;
            Assert.Equal(new[] { tozinId }, db.Tozins.FilterBetons(new BetonFilterDTO { TozinId = tozinId }).Select(t => t.Id).ToArray());
            // A FromDate one second after the weighing's time excludes it.
            Assert.Empty(db.Tozins.Where(t => t.BetonId != null).FilterBetons(new BetonFilterDTO { FromDate = Day.AddSeconds(1) }));
        }
        Assert.Equal(7500000m, CustomerRemain(customer));

        Assert.Equal(tozinId, await beton.EditBeton(new BetonForEditDTO
        {
            TozinId = tozinId, BetonDateTime = Day, Weight = 32400, EmptyWeight = 12000, WeightMakhsoos = 2400, BetonFee = 1000000, Ayar = 350,
            CustomerId = customer.Id, MachineNumber = "B-1", MachinetypeId = 3, Driver = "راننده", UserId = 1
        }));
        using (var db = new ApplicationDbContext())
        {
            // The edit recomputes: (32400 - 12000) / 2400 = 8.5, and the same entry becomes 8.5 *
            // 1000000.
            Assert.Equal(8.5m, db.Betons.Single().Metraj);
            // One empty row remains, so the edit updated the existing weighing rather than adding
            // one.
            Assert.Equal(1, db.Empties.Count());
            Assert.Equal(8500000m, db.FinancialDetails.Find(entryId).Amount);
        }
        Assert.Equal(8500000m, CustomerRemain(customer));
        AssertAccountRemainIsItsEntries(1);
    }

    [Fact]
    public async Task RefusedWeighingsLeaveNothingWritten()
    {
        var (customer, product) = CustomerAndProduct();
        AppConfiguration.mySetting.ChkFullSpecia1lInsertFinancialDetail = true;
        AppConfiguration.mySetting.ChkBetonInsertFinancialDetail = true;
        // Sums the rows of every table a weighing insert can write to, machines and financial
        // entries included.
        static long Rows() => Convert.ToInt64(DatabaseFixture.Scalar(
            "SELECT (SELECT COUNT(*) FROM tozins)+(SELECT COUNT(*) FROM empties)+(SELECT COUNT(*) FROM fulls)+(SELECT COUNT(*) FROM fullspecials)" +
            "+(SELECT COUNT(*) FROM betons)+(SELECT COUNT(*) FROM machines)+(SELECT COUNT(*) FROM financialdetails)"));
        long before = Rows();

        // A missing MachineNumber is refused.
        var noPlate = await Assert.ThrowsAsync<Exception>(() => new Empty().InsertEmpty(new EmptyForCreateDTO
        {
            EmptyDateTime = Day, EmptyWeight = 10000, MachinetypeId = 3, Driver = "راننده", WorkShop = "کارگاه", UserId = 1
        }));
        Assert.Contains("شماره ماشین الزامی است.", noPlate.Message);
        // A FullWeight left unset is refused.
        var noWeight = await Assert.ThrowsAsync<Exception>(() => new Full().InsertFull(new FullForCreateDTO
        {
            FullDateTime = Day, MachineNumber = "R-1", MachinetypeId = 3, Driver = "راننده", WorkShop = "کارگاه", UserId = 1
        }));
        Assert.Contains("وزن پر باید بزرگتر از صفر باشد.", noWeight.Message);
        // CustomerId 0 names no customer and is refused.
        var noCustomer = FullSpecialModel(customer, product, Day) with { CustomerId = 0 };
        await Assert.ThrowsAsync<Exception>(() => new FullSpecial().InsertFullSpecial(noCustomer));
        // A beton weighing without a CustomerId is refused as well.
        await Assert.ThrowsAsync<Exception>(() => new Beton().InsertBeton(new BetonForCreateDTO
        {
            BetonDateTime = Day, Weight = 30000, EmptyWeight = 12000, WeightMakhsoos = 2400, BetonFee = 1000, MachineNumber = "R-2", MachinetypeId = 3, UserId = 1
        }));

        // Equal totals show that none of the refused calls left a partial row, machine or entry
        // behind.
        Assert.Equal(before, Rows());
    }

    [Fact]
    public void MappingProfileGivesNetWeightTotalsAndPersianDates()
    {
        var mapper = new MapperConfiguration(cfg => cfg.AddProfile<MappingProfile>()).CreateMapper();
        // Passes unless the configuration check fails with a duplicate type map; any other
        // outcome, no exception included, is accepted.
        Assert.IsNotType<DuplicateTypeMapConfigurationException>(Record.Exception(mapper.ConfigurationProvider.AssertConfigurationIsValid));
        var customer = new Models.Customer { Name = "مشتری", CustomerType = CustomerType.Temporary };
        var empty = new Models.Empty { Weight = 4000, Oft = 100, CreatedAt = new DateTime(2024, 3, 20, 8, 0, 0) };
        var machine = new Models.Machin { Number = "11الف111-11", MachineType = new Models.MachineType { Name = "خاور" } };
        var tozin = new Models.Tozin
        {
            Id = 7, EmptyId = 1, Empty = empty, Machin = machine, User = new Models.User { Name = "اپراتور" },
            FullSpecial = new Models.FullSpecial
            {
                Weight = 12000, Fee = 50, VATAmount = 10000, Transport = 2000, UseTransportInFinancialDetail = true, Tariff = 500, Tax = 300,
                DiscountAmount = 1000, CreatedAt = new DateTime(2025, 3, 20, 9, 15, 0), Customer = customer, Product = new Models.Product { Name = "ماسه" }
            }
        };

        var dto = mapper.Map<FullSpecialDTO>(tozin);
        // 12000 full - 4000 empty - 100 Oft = 7900.
        Assert.Equal(7900, dto.NetWeight);
        // Price is net weight times fee: 7900 * 50 = 395000.
        Assert.Equal(395000m, dto.FullProductPrice);
        // Total adds VAT, transport (its flag is true), tariff and tax, and takes off the
        // discount.
        Assert.Equal(395000m + 10000 + 2000 + 500 + 300 - 1000, dto.FullTotal);
        // Each date is formatted from its own CreatedAt, the full-special's here and the empty's
        // on the next line.
        Assert.Equal("1403-12-30", dto.FullSpecialDate);
        Assert.Equal("1403-01-01", dto.EmptyDate);
        // Oft as a percent of full minus empty: 100 / 8000 * 100 = 1.25.
        Assert.Equal(1.25m, dto.EmptyOftPercent);
        Assert.Equal("اعمال شود", dto.UseTransportInFinancialDetail);
        empty.Weight = 12000;
        // With empty equal to full the difference is zero, and the percentage then comes back
        // null.
        Assert.Null(mapper.Map<FullSpecialDTO>(tozin).EmptyOftPercent);

        var beton = mapper.Map<BetonDTO>(new Models.Tozin
        {
            EmptyId = 1, Empty = empty, Machin = machine,
            Beton = new Models.Beton { Weight = 30000, CreatedAt = new DateTime(2024, 3, 20, 23, 59, 0), Customer = customer }
        });
        // The empty now weighs 12000 and keeps Oft 100: 30000 - 12000 - 100 = 17900.
        Assert.Equal(17900, beton.NetWeight);
        // 23:59 on 2024-03-20 still maps to 1403-01-01.
        Assert.Equal("1403-01-01", beton.BetonDate);
        Assert.Equal("موقت", mapper.Map<CustomerDTO>(customer).CustomerTypeLabel);
    }

    [Fact]
    public void PersianDateReadsGregorianDatesAndTexts()
    {
        // Parse accepts a DateTime and keeps its time of day.
        Assert.Equal("1403-12-30 14:05:09", PersianDate.Parse(new DateTime(2025, 3, 20, 14, 5, 9)).ToString("yyyy-MM-dd HH:mm:ss"));
        Assert.Equal("1403/01/01", PersianDate.Parse("2024-03-20").ToShortDateString());
        // The DateTime extension form gives the same conversion; the day before 1403-01-01 is the
        // last day of 1402.
        Assert.Equal("1402-12-29", new DateTime(2024, 3, 19).Parse().ToString("yyyy-MM-dd"));
    }
}
