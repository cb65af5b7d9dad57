/*
 * Records, edits and lists special full weighings, each made of a FullSpecial row, an empty-weight
 * row and a Tozin row that links them to a machine. InsertFullSpecial and EditFullSpecial each
 * open their own ApplicationDbContext and transaction. They validate the DTO, upsert the machine,
 * write the full and empty rows, and call InsertOrUpdateTozin from the Tozin base class. Insert
 * may then add a FinancialDetail entry, and edit may rewrite one that already exists, after which
 * account and customer remains are repaired and the transaction commits. Reads go through raw SQL
 * run by Dapper on the context's connection string, or through an EF query with filtering, sorting
 * and paging.
 */
using AutoMapper;
using Dapper;
using Microsoft.EntityFrameworkCore;
using MySqlConnector;
using System.Data;
using TozinProject.Common;
using TozinProject.Data;
using TozinProject.DTOs.Responses;
using TozinProject.DTOs.Responses.Weighing;
using TozinProject.DTOs.Responses.Weighing.FullSpecial;
using TozinProject.Enums;
using TozinProject.Extensions.Filter;
using TozinProject.Extensions.Sort;
using TozinProject.Models;
using TozinProject.Models.Financial;
using TozinProject.UseCases.Financial;
using TozinProject.UseCases.MyLog;
using Customer = TozinProject.Models.Customer;
using Empty = TozinProject.Models.Empty;
using FullSpecial = TozinProject.Models.FullSpecial;
using Machin = TozinProject.Models.Machin;
using TozinProject.DTOs.Requests.Weighing.FullSpecial;
namespace TozinProject.UseCases.Weighing
{
    /// <summary>
    /// Inherits from Tozin so it can reuse InsertOrUpdateTozin, which ties the full row, the empty
    /// row and the machine into one Tozin record.
    /// </summary>
    public class FullSpecial : Tozin
    {
        /// <summary>
        /// Numbers a new full special one past the highest FullSpecialRow in the table, using the
        /// caller's context so the read happens inside the caller's transaction. For example, if
        /// the highest row is 41, the result is 42.
        /// </summary>
        public async Task<int> GetNextFullSpecialRow(ApplicationDbContext _dbContext)
        {
            int nextFullSpecialRow = 0;
            // Casting to int? makes MaxAsync return null on an empty table instead of throwing,
            // and the lifted + 1 keeps that null, so the else branch below starts numbering at 1.
            int? maxRowPlusOne = await _dbContext.FullSpecials.MaxAsync(e => (int?)e.FullSpecialRow) + 1;
            if (maxRowPlusOne != null)
            {
                nextFullSpecialRow = (int)maxRowPlusOne;
            }
            else
            {
                nextFullSpecialRow = 1;
            }
            return nextFullSpecialRow;
        }
        /// <summary>
        /// Returns the id of the Tozin record that ties the new full and empty rows together.
        /// </summary>
        public async Task<int> InsertFullSpecial(FullSpecialForCreateDTO model)
        {
            await using var _dbContext = new ApplicationDbContext();
            // Every SaveChangesAsync below, including those inside helpers that are handed this
            // same context, runs in this transaction, so a rollback undoes all of them together.
            await using var transaction = await _dbContext.Database.BeginTransactionAsync();
            try
            {
                // Validation sits inside the try, so its ArgumentException also passes through the
                // rollback and is rethrown by the catch as a plain Exception carrying the joined
                // messages.
                ValidateInsertFullSpecialModel(model);

                // The machine type is loaded here because its Price is stored on the empty row
                // further down.
                MachineType? machineType = await _dbContext.MachineTypes.FirstOrDefaultAsync(t => t.Id == model.MachinetypeId);
                if (machineType == null) { throw new Exception("MachinetypeId Invalid"); }

                Machine _Machine = new();
                // The returned machine id is used for both the empty row and the Tozin record.
                int machineId = await _Machine.InsertOrUpdateMachine(_dbContext, model.MachineNumber, model.Driver, model.MachinetypeId);

                // VAT is charged on the net weight times the fee. For example, full 30000, empty
                // 10000, fee 2 and a setting of 9 give 20000 × 2 × 9 / 100 = 3600. An empty
                // setting leaves VAT at 0, and a non-numeric setting makes Convert.ToDecimal
                // throw, which rolls the insert back.
                decimal myVATAmount = 0;// مالیات ارزش افزوده
                if (!string.IsNullOrEmpty(AppConfiguration.mySetting.TxtVATPercentFullSpecial))
                {
                    decimal MyVATPercent = Convert.ToDecimal(AppConfiguration.mySetting.TxtVATPercentFullSpecial);
                    decimal weightedAmount = (model.FullWeight - model.EmptyWeight) * model.Fee;
                    myVATAmount = (weightedAmount * MyVATPercent) / 100;
                }

                // CreatedAt takes the weighing time sent in the DTO rather than the current time,
                // and the row number comes from the same context before anything is saved.
                Models.FullSpecial mFullSpecial = new() { Weight = model.FullWeight, Driver = model.Driver, FullSpecialRow = await GetNextFullSpecialRow(_dbContext), CreatedAt = model.FullSpecialDateTime, CustomerId = model.CustomerId, ProductId = model.ProductId, TakhliehAddress = model.TakhliehAddress, Tax = model.Tax, VATAmount = myVATAmount, DiscountAmount = model.DiscountAmount, Tariff = model.Tariff, Transport = model.Transport, InOut = model.InOut, Fee = model.Fee, UseTransportInFinancialDetail = model.Use_Transport_In_FinancialDetail };
                _dbContext.FullSpecials.Add(mFullSpecial);
                // Saving here generates mFullSpecial.Id, which InsertOrUpdateTozin needs to link
                // the Tozin record to this row.
                await _dbContext.SaveChangesAsync();
                int FullSpecialId = mFullSpecial.Id;

                string workShop = AppConfiguration.mySetting.Txtworkshop;
                Empty _Empty = new();
                // The empty row is stored with the machine type's price and the same weighing time
                // as the full row.
                int EmptyId = await _Empty.insertEmpty_Base(_dbContext, machineId, model.EmptyWeight, null, 0, machineType.Price, model.FullSpecialDateTime);
                // Only the insert path passes ReceiptFinancialDetailIds; the edit path calls
                // InsertOrUpdateTozin without them.
                int TozinId = await InsertOrUpdateTozin(_dbContext, FullSpecialId, TozinMyFullType.FullSpecial, EmptyId, machineId, model.Comment, workShop, model.UserId, model.ReportId, TozinFormType.FullSpecial, model.ReceiptFinancialDetailIds);

                // A financial entry is written only when this setting is switched on; otherwise
                // the weighing is saved with no accounting effect.
                if (AppConfiguration.mySetting.ChkFullSpecia1lInsertFinancialDetail == true)
                {
                    Product? Product = await _dbContext.Products.FirstOrDefaultAsync(p => p.Id == model.ProductId);
                    string desc_comment = "";

                    // The total is net weight × fee + VAT + tariff, plus transport when the DTO
                    // flag is set, minus discount, plus tax. Continuing the VAT example, 40000 +
                    // 3600 + tariff 500 + transport 1000 − discount 100 + tax 200 = 45200.
                    decimal weightTozin = model.FullWeight - model.EmptyWeight;
                    decimal productPrice = (weightTozin * model.Fee) + myVATAmount;
                    decimal amount;
                    // بررسی تیک حمل داخل محاسبات مالی
                    if (model.Use_Transport_In_FinancialDetail)
                    {
                        amount = productPrice + model.Tariff + model.Transport - model.DiscountAmount + model.Tax;
                    }
                    else
                    {
                        amount = productPrice + model.Tariff - model.DiscountAmount + model.Tax;
                    }
                    // A total of exactly zero writes no entry, so the Tozin record keeps no
                    // FinancialDetailId, and EditFullSpecial will later leave it without one.
                    if (amount != 0)
                    {
                        int FinancialAccountId;
                        // Sales post to account 1 with a positive amount. Purchases post to
                        // account 2 and are negated, so the 45200 example becomes −45200.
                        if (model.InOut == InOut.Out) //فروش نقدی وزن شده
                        {
                            FinancialAccountId = 1;
                            desc_comment = " فروش - توزین ویژه " + weightTozin + " " + AppConfiguration.mySetting.TxtUnit + " " + Product.Name + " ردیف توزین پر " + mFullSpecial.FullSpecialRow;
                        }
                        else //خرید نقدی وزن شده
                        {
                            FinancialAccountId = 2;
                            desc_comment = " خرید - توزین ویژه " + weightTozin + " " + AppConfiguration.mySetting.TxtUnit + " " + Product.Name + " ردیف توزین پر " + mFullSpecial.FullSpecialRow;
                            amount = amount * -1; //منفی کردن مقدار فاکتور
                        }

                        Models.Customer? Customer = await _dbContext.Customers.FirstOrDefaultAsync(c => c.Id == model.CustomerId);

                        // The Tozin record is read back because its TozinRow is set inside
                        // InsertOrUpdateTozin and is needed for the descriptions.
                        Models.Tozin? Tozin = await _dbContext.Tozins.FirstOrDefaultAsync(t => t.Id == TozinId);

                        string Debit_Desc = " بابت ردیف توزین  " + Tozin.TozinRow; string Credit_Desc = " ردیف توزین " + Tozin.TozinRow + " به " + Customer.Name;

                        FinancialDetailRepair detailRepair = new FinancialDetailRepair();
                        // The entry is dated and numbered on the weighing's date, the date its
                        // balances are repaired for, one past that day's entries.
                        DateTime dt = model.FullSpecialDateTime; int dailyRow = await detailRepair.GetFinancialDetailsDailyRow(_dbContext, dt);

                        // Reuses the group id sent by the caller; when none is given, a new group
                        // one past the highest existing group id is used.
                        int? FinancialDetailGroupId = model.FinancialDetailGroupId;
                        if (model.FinancialDetailGroupId == null)
                        {
                            FinancialDetailGroupId = await detailRepair.GetFinancialDetailsMaxGroupId(_dbContext) + 1;
                        }

                        FinancialDetail mFinancialDetail = new FinancialDetail
                        {
                            CreatedAt = dt,
                            Amount = amount,
                            Comment = desc_comment,
                            CreditDescription = Credit_Desc,
                            DebitDescription = Debit_Desc,
                            FinancialAccountId = FinancialAccountId,
                            OppositeUId = Customer.UId,
                            DailyRow = dailyRow + 1,
                            UserId = model.UserId,
                            GroupId = FinancialDetailGroupId.Value
                        };
                        // Saving before the repairs lets the repairs see the new amount, and it
                        // also gives the entry an Id to store on the Tozin record.
                        _dbContext.FinancialDetails.Add(mFinancialDetail); await _dbContext.SaveChangesAsync();

                        // Both repairs use the weighing time as the start and end of their range;
                        // the account is repaired first, then the customer's remain.
                        await detailRepair.RepairFinancialAccountRemain(_dbContext, mFinancialDetail.FinancialAccountId, model.FullSpecialDateTime, model.FullSpecialDateTime);

                        await detailRepair.RepairCustomerRemainAndOppositeRemain(_dbContext, Customer.UId, model.FullSpecialDateTime, model.FullSpecialDateTime);

                        // Storing the entry id on the Tozin record is what lets EditFullSpecial
                        // find and rewrite this entry later.
                        if (Tozin != null)
                        {
                            Tozin.FinancialDetailId = mFinancialDetail.Id; _dbContext.Tozins.Update(Tozin); await _dbContext.SaveChangesAsync();
                        }
                        else
                        {
                            throw new Exception("اید دی توزین نال است");
                        }
                    }
                }

                // Commits only after the full row, empty row, Tozin record and financial entry are
                // all saved.
                await transaction.CommitAsync();
                return TozinId;
            }
            catch (Exception ex)
            {
                // Rolls back every write made so far, then throws a new Exception carrying only
                // the original message, so the caller sees neither the original exception type nor
                // its stack trace.
                await transaction.RollbackAsync();
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Edits the weighing found by TozinId and returns the id given back by
        /// InsertOrUpdateTozin. The FullSpecialRow number is kept as it was.
        /// </summary>
        public async Task<int> EditFullSpecial(FullSpecialForEditDTO model)
        {
            await using var _dbContext = new ApplicationDbContext();
            await using var transaction = await _dbContext.Database.BeginTransactionAsync();
            try
            {
                ValidateEditFullSpecialModel(model);

                MyLog.MyLog myLog = new MyLog.MyLog();
                // The before snapshot is taken ahead of any change so that the log row stored at
                // the end holds both states.
                string beforeDataJson = await myLog.GetBeforeJsonData(_dbContext, ActionTableNameLog.Tozin, model.TozinId);

                Machine _Machine = new();

                int machineId = await _Machine.InsertOrUpdateMachine(_dbContext, model.MachineNumber, model.Driver, model.MachinetypeId);

                // Loads the Tozin record named in the DTO, including its financial entry, before
                // anything is compared or rewritten.
                Models.Tozin mTozin = await _dbContext.Tozins
                .Include(r => r.FinancialDetail)
                .FirstOrDefaultAsync(t => t.Id == model.TozinId);

                // Stops the edit when the Tozin record isn't linked to a full special.
                if (!mTozin.FullSpecialId.HasValue) { throw new Exception("FullSpecialId Not Found"); }

                Empty _Empty = new();
                // Only the empty weight is changed on the existing empty row; the other arguments
                // are passed as null.
                int EmptyId = await _Empty.editEmpty_Base(_dbContext, mTozin.EmptyId.Value, model.EmptyWeight, null, null, null);

                // VAT is recomputed from the current setting, so if the percentage has changed
                // since the insert, the stored VAT changes with the edit.
                decimal myVATAmount = 0;// مالیات ارزش افزوده
                if (!string.IsNullOrEmpty(AppConfiguration.mySetting.TxtVATPercentFullSpecial))
                {
                    decimal MyVATPercent = Convert.ToDecimal(AppConfiguration.mySetting.TxtVATPercentFullSpecial);
                    decimal weightedAmount = (model.FullWeight - model.EmptyWeight) * model.Fee;
                    myVATAmount = (weightedAmount * MyVATPercent) / 100;
                }

                Models.FullSpecial mFullSpecial = _dbContext.FullSpecials.FirstOrDefault(t => t.Id == mTozin.FullSpecialId);
                // Assigning FullSpecialRow to itself leaves the row number unchanged, while every
                // other field is replaced from the DTO.
                mFullSpecial.Weight = model.FullWeight; mFullSpecial.Driver = model.Driver; mFullSpecial.FullSpecialRow = mFullSpecial.FullSpecialRow; mFullSpecial.CreatedAt = model.FullSpecialDateTime; mFullSpecial.CustomerId = model.CustomerId; mFullSpecial.ProductId = model.ProductId; mFullSpecial.TakhliehAddress = model.TakhliehAddress; mFullSpecial.Tax = model.Tax; mFullSpecial.VATAmount = myVATAmount; mFullSpecial.DiscountAmount = model.DiscountAmount; mFullSpecial.Tariff = model.Tariff; mFullSpecial.Transport = model.Transport; mFullSpecial.InOut = model.InOut; mFullSpecial.Fee = model.Fee; mFullSpecial.UseTransportInFinancialDetail = model.Use_Transport_In_FinancialDetail;
                _dbContext.FullSpecials.Update(mFullSpecial);
                // This save is synchronous but runs on the same context, so it still falls inside
                // the transaction.
                _dbContext.SaveChanges();

                string workShop = AppConfiguration.mySetting.Txtworkshop;
                // Called without receipt ids, unlike the insert path.
                int TozinId = await InsertOrUpdateTozin(_dbContext, mFullSpecial.Id, TozinMyFullType.FullSpecial, EmptyId, machineId, model.Comment, workShop, model.UserId, model.ReportId, TozinFormType.FullSpecial);

                // An existing entry is rewritten, but none is created here, so a weighing saved
                // with a zero total or with the setting switched off stays without an entry.
                if (mTozin.FinancialDetailId.HasValue)
                {
                    Product? Product = await _dbContext.Products.FirstOrDefaultAsync(p => p.Id == model.ProductId);
                    string desc_comment = "";

                    decimal weightTozin = model.FullWeight - model.EmptyWeight;
                    decimal productPrice = (weightTozin * model.Fee) + myVATAmount;
                    decimal amount;
                    // بررسی تیک حمل داخل محاسبات مالی
                    if (model.Use_Transport_In_FinancialDetail)
                    {
                        amount = productPrice + model.Tariff + model.Transport - model.DiscountAmount + model.Tax;
                    }
                    else
                    {
                        amount = productPrice + model.Tariff - model.DiscountAmount + model.Tax;
                    }
                    // A recalculated total of zero is written too, so the entry follows the
                    // weighing down to zero.
                    {
                        int FinancialAccountId;
                        if (model.InOut == InOut.Out)
                        {
                            FinancialAccountId = 1;
                            desc_comment = " ویرایش شده - فروش - توزین ویژه " + weightTozin + " " + AppConfiguration.mySetting.TxtUnit + " " + Product.Name + " ردیف توزین پر " + mFullSpecial.FullSpecialRow;
                        }
                        else
                        {
                            FinancialAccountId = 2;
                            desc_comment = " ویرایش شده - خرید - توزین ویژه " + weightTozin + " " + AppConfiguration.mySetting.TxtUnit + " " + Product.Name + " ردیف توزین پر " + mFullSpecial.FullSpecialRow;
                            amount = amount * -1;
                        }
                        Models.Customer? Customer = await _dbContext.Customers.FirstOrDefaultAsync(c => c.Id == model.CustomerId);
                        string Debit_Desc = " بابت ردیف توزین  " + TozinId; string Credit_Desc = " ردیف توزین " + mTozin.TozinRow + " به " + Customer.Name;


                        // The old account and the old customer UId are captured before they are
                        // overwritten, so the repairs below can also fix the balances they leave
                        // behind.
                        FinancialDetail FinancialDetail = await _dbContext.FinancialDetails.FirstOrDefaultAsync(f => f.Id == mTozin.FinancialDetailId);
                        int oldFinancialAccountId = FinancialDetail.FinancialAccountId;
                        Guid? oldOppositeUId = FinancialDetail.OppositeUId;

                        // CreatedAt, DailyRow and GroupId are not touched, so the entry keeps its
                        // original date, daily number and group.
                        FinancialDetail.Amount = amount; FinancialDetail.Comment = desc_comment; FinancialDetail.CreditDescription = Credit_Desc; FinancialDetail.DebitDescription = Debit_Desc; FinancialDetail.FinancialAccountId = FinancialAccountId; FinancialDetail.OppositeUId = Customer.UId; FinancialDetail.UserId = model.UserId;
                        _dbContext.FinancialDetails.Update(FinancialDetail); await _dbContext.SaveChangesAsync();

                        FinancialDetailRepair detailRepair = new FinancialDetailRepair();
                        // The old account and the old customer are repaired too when the edit
                        // moved the entry between sale and purchase or to another customer.
                        await detailRepair.RepairFinancialAccountRemain(_dbContext, FinancialDetail.FinancialAccountId, model.FullSpecialDateTime, model.FullSpecialDateTime);
                        if (oldFinancialAccountId != FinancialDetail.FinancialAccountId)
                            await detailRepair.RepairFinancialAccountRemain(_dbContext, oldFinancialAccountId, model.FullSpecialDateTime, model.FullSpecialDateTime);
                        await detailRepair.RepairCustomerRemainAndOppositeRemain(_dbContext, Customer.UId, model.FullSpecialDateTime, model.FullSpecialDateTime);
                        if (oldOppositeUId != null && oldOppositeUId != Customer.UId)
                            await detailRepair.RepairCustomerRemainAndOppositeRemain(_dbContext, oldOppositeUId.Value, model.FullSpecialDateTime, model.FullSpecialDateTime);
                    }
                }

                // The after snapshot and the log row are written inside the transaction, so a
                // later failure discards the log entry along with the edit.
                string afterDataJson = await myLog.GetAfterJsonData(_dbContext, ActionTableNameLog.Tozin, mTozin.Id);
                await myLog.InsertLog(_dbContext, mTozin.Id, ActionTableNameLog.Tozin, ActionLog.Update, beforeDataJson, afterDataJson);

                await transaction.CommitAsync();
                return TozinId;
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Gathers every failed check before throwing, so a single ArgumentException lists all
        /// problems, one per line. Nothing compares the two weights, so a full weight below the
        /// empty weight passes here. For example, 9000 against 10000 gives a net weight of −1000 in
        /// the amount calculations.
        /// </summary>
        public void ValidateInsertFullSpecialModel(FullSpecialForCreateDTO model)
        {
            List<string> errorMassageList = new List<string>();

            if (model.FullSpecialDateTime == default(DateTime))
            {
                errorMassageList.Add("تاریخ الزامی است.");
            }
            if (model.EmptyWeight <= 0)
            {
                errorMassageList.Add("وزن خالی باید بزرگتر از صفر باشد.");
            }
            if (string.IsNullOrWhiteSpace(model.MachineNumber))
            {
                errorMassageList.Add("شماره ماشین الزامی است.");
            }
            if (model.MachinetypeId <= 0)
            {
                errorMassageList.Add("نوع ماشین معتبر نیست.");
            }
            if (model.FullWeight <= 0)
            {
                errorMassageList.Add("وزن پر باید بزرگتر از صفر باشد.");
            }
            if (string.IsNullOrWhiteSpace(model.Driver))
            {
                errorMassageList.Add("نام راننده الزامی است.");
            }
            if (model.UserId <= 0)
            {
                errorMassageList.Add("شناسه کاربر باید بزرگتر از صفر باشد.");
            }

            // اگر لیست خطا شامل آیتم بود خطا رو پرتاب کن
            if (errorMassageList.Any())
            {
                throw new ArgumentException(string.Join("\n", errorMassageList));
            }
        }
        /// <summary>
        /// Applies the same checks and messages as the insert validation, but to the edit DTO type.
        /// </summary>
        public void ValidateEditFullSpecialModel(FullSpecialForEditDTO model)
        {
            List<string> errorMassageList = new List<string>();

            if (model.FullSpecialDateTime == default(DateTime))
            {
                errorMassageList.Add("تاریخ الزامی است.");
            }
            if (model.EmptyWeight <= 0)
            {
                errorMassageList.Add("وزن خالی باید بزرگتر از صفر باشد.");
            }
            if (string.IsNullOrWhiteSpace(model.MachineNumber))
            {
                errorMassageList.Add("شماره ماشین الزامی است.");
            }
            if (model.MachinetypeId <= 0)
            {
                errorMassageList.Add("نوع ماشین معتبر نیست.");
            }
            if (model.FullWeight <= 0)
            {
                errorMassageList.Add("وزن پر باید بزرگتر از صفر باشد.");
            }
            if (string.IsNullOrWhiteSpace(model.Driver))
            {
                errorMassageList.Add("نام راننده الزامی است.");
            }
            if (model.UserId <= 0)
            {
                errorMassageList.Add("شناسه کاربر باید بزرگتر از صفر باشد.");
            }

            // اگر لیست خطا شامل آیتم بود خطا رو پرتاب کن
            if (errorMassageList.Any())
            {
                throw new ArgumentException(string.Join("\n", errorMassageList));
            }

        }
        /// <summary>
        /// Fetches one weighing by Tozin id. This overload adds no IsDeleted filter, so a deleted
        /// weighing is still returned.
        /// </summary>
        public List<FullSpecialDTO> GetFullSpecialListData(int TozinId)
        {
            // The context is used only to get the connection string; Dapper's Query opens the
            // MySqlConnection itself and the using block closes it.
            var _dbContext = new ApplicationDbContext();
            string mQuery = getMainQueryListData();
            mQuery += " WHERE tozins.Id=" + TozinId;
            List<FullSpecialDTO> lst = null;
            using (var connection = new MySqlConnection(_dbContext.Database.GetDbConnection().ConnectionString))
            {
                lst = connection.Query<FullSpecialDTO>(mQuery).ToList();
            }
            return lst;
        }
        /// <summary>
        /// Lists weighings whose full time falls between the two bounds. BETWEEN includes both
        /// ends, and rows flagged IsDeleted are excluded.
        /// </summary>
        public List<FullSpecialDTO> GetFullSpecialListData(DateTime fromDate, DateTime toDate)
        {
            var _dbContext = new ApplicationDbContext();
            string mQuery = getMainQueryListData();
            // The yyyy-MM-dd HH:mm:ss text uses a 24-hour clock and is placed inside quotes in the
            // SQL, where MySQL reads it as a datetime.
            string formattedFromDate = fromDate.ToString("yyyy-MM-dd HH:mm:ss");
            string formattedToDate = toDate.ToString("yyyy-MM-dd HH:mm:ss");
            mQuery += " WHERE fullspecials.CreatedAt BETWEEN  '" + formattedFromDate + "' AND  '" + formattedToDate + "' AND IsDeleted = 0";
            List<FullSpecialDTO> lst = null;
            using (var connection = new MySqlConnection(_dbContext.Database.GetDbConnection().ConnectionString))
            {
                lst = connection.Query<FullSpecialDTO>(mQuery).ToList();
            }
            return lst;
        }
        /// <summary>
        /// Builds the shared SELECT with no WHERE clause, and each caller appends its own. Inner
        /// joins drop any Tozin record lacking a full special, machine, machine type or customer.
        /// Left joins keep rows whose product, user, empty row, sms or report is missing, with
        /// those columns null. NetWeight is full − empty − Oft, or 0 with no empty row. For
        /// example, 30000 − 10000 − 200 = 19800, which is multiplied by Fee for FullProductPrice.
        /// </summary>
        private string getMainQueryListData()
        {
            string mQuery = @"SELECT
				tozins.Workshop,
				tozins.Id AS TozinId, 
				tozins.FullSpecialId,
				tozins.EmptyId, 
				tozins.TozinRow,  
				tozins.Comment, 

				machines.Number AS MachinNumber,

				machinetypes.Name AS MachineTypeName,
                                  
				empties.EmptyRow, 
				empties.CreatedAt AS EmptyCreatedAt,
                IF(empties.CreatedAt IS NOT NULL ,pdate(DATE(empties.CreatedAt)) , NULL) AS EmptyDate,
                IF(empties.CreatedAt IS NOT NULL ,DATE_FORMAT(TIME(empties.CreatedAt), '%H:%i') , NULL) AS EmptyTime,
				NULL AS EmptyEzhar, 
				empties.Weight AS EmptyWeight, 
				empties.Driver AS EmptyDriver, 
				empties.Price AS EmptyPrice,
				empties.Oft AS EmptyOft,
				FORMAT(((100 * empties.Oft) / (fullspecials.Weight - empties.Weight)),2) AS EmptyOftPercent,
                                  
				
					     
                fullspecials.FullSpecialRow, 
                fullspecials.CreatedAt AS FullSpecialCreatedAt, 
                IF(fullspecials.CreatedAt IS NOT NULL ,pdate(DATE(fullspecials.CreatedAt)) , NULL) AS FullSpecialDate,
                IF(fullspecials.CreatedAt IS NOT NULL ,DATE_FORMAT(TIME(fullspecials.CreatedAt), '%H:%i') , NULL) AS FullSpecialTime,
                fullspecials.Weight AS FullSpecialWeight, 
                fullspecials.Driver AS FullSpecialDriver, 
                fullspecials.Tariff, 
                NULL AS FullSpecialEzhar,
                fullspecials.Fee, 
                IF(tozins.EmptyId IS NULL, 0 , (fullspecials.Weight - empties.Weight) - (empties.Oft)) * fullspecials.Fee AS FullProductPrice,
                fullspecials.Avarez, 
                fullspecials.Transport, 
                fullspecials.DiscountAmount, 
                (IF(tozins.EmptyId IS NULL, 0 , (fullspecials.Weight - empties.Weight) - (empties.Oft)) * fullspecials.Fee ) + IF(fullspecials.UseTransportInFinancialDetail = 1 ,fullspecials.transport,0) + fullspecials.Tariff + fullspecials.Avarez - fullspecials.DiscountAmount AS FullTotal,
                CASE WHEN fullspecials.InOut = '0' THEN 'خروجی' ELSE 'ورودی' END AS `InOut`, 
                fullspecials.TakhliehAddress,
                fullspecials.UseTransportInFinancialDetail,  



				IF(tozins.EmptyId IS NULL, 0 , (fullspecials.Weight - empties.Weight) - (empties.Oft)  ) AS NetWeight,
					
						
                                  
				customers.Name AS CustomerName,   
				customers.Remain AS CustomerRemain,
				IF(customers.Remain > 0 , 'بدهکار','بستانکار') AS CustomerRemainStatus,
				customers.CustomerCode,
				customers.NationalCode,
									
				Products.ProductCode,
				Products.Name AS ProductName, 
				
				users.Name AS UserNameFam,
				
				sms.Id AS SmsId,
				sms.SmsMessage,
				sms.PhoneNumber AS Sms_PhoneNumber,
				pdate(sms.CreatedAt) AS Sms_Fa_CreatedAt,
				sms.SmsStatus,
				sms.SentAt AS Sms_SentAt,

                reports.Name AS ReportName,
                tozins.ReportRow AS ReportRow

                       FROM
                              tozins
                              INNER JOIN fullspecials ON (tozins.FullSpecialId = fullspecials.Id)
                              INNER JOIN machines ON (tozins.MachinId = machines.Id)
                              INNER JOIN machinetypes ON(machines.MachineTypeId = machinetypes.Id)
                              INNER JOIN customers ON(fullspecials.CustomerId = customers.Id)
                              LEFT OUTER JOIN Products ON(fullspecials.ProductId = Products.Id)
                              LEFT OUTER JOIN users ON(tozins.UserId = users.Id)
                              LEFT OUTER JOIN empties ON(tozins.EmptyId = empties.Id)
                              LEFT OUTER JOIN sms ON(tozins.SmsId = sms.Id)
                              LEFT OUTER JOIN reports ON(tozins.ReportId = reports.Id)

                        ";
            // FullTotal in this query adds transport only when UseTransportInFinancialDetail is 1,
            // adds Tariff and Avarez and subtracts DiscountAmount. A positive customer remain gets
            // the first status label, and zero or below gets the second.
            return mQuery;
        }
        /// <summary>
        /// Builds one page of weighings for the grid through EF, with paging metadata and the
        /// receipt account names for each row.
        /// </summary>
        public async Task<AppPaginatedResponse<List<FullSpecialDTO>>> GetFullSpecialListData(FullSpecialFilterDTO model)
        {
            var _dbContext = new ApplicationDbContext();
            AppPaginatedResponse<List<FullSpecialDTO>> response = new AppPaginatedResponse<List<FullSpecialDTO>>();
            // A null ShowDeletedRows is treated as false, so deleted rows are hidden unless the
            // caller asks for them.
            if (model.ShowDeletedRows == null) { model.ShowDeletedRows = false; }

            // Only Tozin records that carry a FullSpecialId belong in this list.
            var tozin = _dbContext.Tozins.Where(t => t.FullSpecialId != null);
            if (model.ShowDeletedRows == false) {
                tozin = tozin.Where(t => t.IsDeleted == false);
            }
            
            // Related rows are included up front so the mapper can read customer, product, machine
            // type and account data without further queries. Filtering and sorting are applied
            // after the includes.
            tozin = tozin
                .Include(t => t.FullSpecial)
                .Include(t => t.Empty)
                .Include(t => t.FullSpecial)
                    .ThenInclude(b => b.Customer)
                .Include(t => t.FullSpecial)
                    .ThenInclude(b => b.Product)
                .Include(t => t.Machin)
                    .ThenInclude(b => b.MachineType)
                .Include(t => t.User)
                .Include(t => t.Report)
                .Include(t => t.Sms)
                .Include(t => t.FinancialDetail)
                    .ThenInclude(f => f.financialAccount)
                .FilterFullSpecial(model)
                .SortFullSpecial(model);

            // The count runs on the filtered query before paging, so it reports every matching
            // row, not just those on this page.
            var totalCount = await tozin.CountAsync();
            // PageNumber counts from zero. For example, page 2 with size 20 skips 40 rows and
            // takes the next 20.
            var tozinList = await tozin.Skip(model.PageNumber * model.PageSize).Take(model.PageSize).ToListAsync();

            // واکشی FinancialDetail های رسید برای این بچ
            var allReceiptIds = tozinList
                .Where(t => !string.IsNullOrEmpty(t.ReceiptFinancialDetailIds))
                .SelectMany(t => System.Text.Json.JsonSerializer.Deserialize<List<int>>(t.ReceiptFinancialDetailIds))
                .Distinct()
                .ToList();

            // The receipt ids are stored as a JSON array of ints. One query fetches the entries
            // for every row on the page instead of querying row by row.
            var receiptFinancialDetails = await _dbContext.FinancialDetails
                .Where(f => allReceiptIds.Contains(f.Id))
                .Include(f => f.financialAccount)
                .ToListAsync();

            // Rounds up so a partial last page still counts. For example, 45 rows at size 20 make
            // 3 pages.
            var totalPages = (int)Math.Ceiling((double)totalCount / model.PageSize);
            var pagingMetaData = new PagingMetaData
            {
                TotalCount = totalCount,
                PageSize = model.PageSize,
                CurrentPage = model.PageNumber,
                TotalPages = totalPages
            };

            // Each row is mapped with App.Mapper, then given its receipt account names.
            var mappedData = tozinList.Select(t =>
            {
                var dto = App.Mapper.Map<FullSpecialDTO>(t);

                // فیلد ReceiptAccountNames
                if (!string.IsNullOrEmpty(t.ReceiptFinancialDetailIds))
                {
                    // The names are joined with " - " in the order of receiptFinancialDetails, not
                    // the order stored in the row's JSON. A row with no receipt ids leaves
                    // ReceiptAccountNames as the mapper set it.
                    var ids = System.Text.Json.JsonSerializer.Deserialize<List<int>>(t.ReceiptFinancialDetailIds);
                    dto.ReceiptAccountNames = string.Join(" - ",
                        receiptFinancialDetails
                            .Where(f => ids.Contains(f.Id))
                            .Select(f => f.financialAccount.Name));
                }

                return dto;
            }).ToList();

            response.Data = mappedData;
            response.PagingMetaData = pagingMetaData;

            return response;
        }
    }
}
