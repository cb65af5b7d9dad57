/*
 * Records concrete loads weighed at the scale and lists them. Each public method opens its own
 * ApplicationDbContext. InsertBeton and EditBeton each run in one transaction that rolls back on
 * any failure. Insert first resolves the machine, then saves the Beton row, then adds an
 * empty-weight record and the Tozin row that links them, all through the inherited
 * InsertOrUpdateTozin. Only then, if the setting allows and the amount is not zero, does it post a
 * financial entry and rebuild balances. Edit rewrites the same records, snapshots the Tozin as
 * JSON before and after, and logs the change. GetBetonListData returns one filtered, sorted page
 * mapped to DTOs.
 */
using AutoMapper;
using Dapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using TozinProject.Common;
using TozinProject.Data;
using TozinProject.DTOs.Requests.Weighing.Beton;
using TozinProject.DTOs.Responses;
using TozinProject.DTOs.Responses.Weighing.Beton;
using TozinProject.Extensions.Filter;
using TozinProject.Extensions.Sort;
using TozinProject.Models;
using TozinProject.Models.Financial;
using TozinProject.UseCases.Financial;
using TozinProject.UseCases.MyLog;

namespace TozinProject.UseCases.Weighing
{
    public class Beton : Tozin
    {
        /// <summary>
        /// Numbers rows by taking the highest BetonRow and adding one, so a maximum of 41 gives 42.
        /// The cast to int? makes MaxAsync return null on an empty table instead of throwing, which
        /// yields 1.
        /// </summary>
        public async Task<int> GetNextBetonRow(ApplicationDbContext _dbContext)
        {
            int? BetonRow = await _dbContext.Betons.MaxAsync(e => (int?)e.BetonRow);
            return BetonRow == null ? 1 : BetonRow.Value + 1;
        }


        /// <summary>
        /// Returns the Tozin Id, not the Beton Id. Every write shares one context and transaction,
        /// so a throw at any step undoes the machine, Beton, empty, Tozin and financial rows
        /// together.
        /// </summary>
        public async Task<int> InsertBeton(BetonForCreateDTO model)
        {
            await using ApplicationDbContext _dbContext = new();
            await using (IDbContextTransaction transaction = await _dbContext.Database.BeginTransactionAsync())
            {
                try
                {

                    // The machine type is checked before anything is written, because its
                    // MinBetonVolume and Price are used below.
                    MachineType? machineType = await _dbContext.MachineTypes.FirstOrDefaultAsync(t => t.Id == model.MachinetypeId);
                    if (machineType == null)
                    {
                        throw new Exception("MachinetypeId Invalid");
                    }

                    //Insert or Update Machine
                    Machine machine = new();
                    // A null driver is passed as an empty string, while the Beton row below keeps
                    // null.
                    int machineId = await machine.InsertOrUpdateMachine(_dbContext, model.MachineNumber, model.Driver ?? "", model.MachinetypeId);

                    //Insert Beton
                    var mBeton = new Models.Beton
                    {
                        BetonRow = await GetNextBetonRow(_dbContext),
                        Driver = model.Driver?.Trim(),
                        CreatedAt = model.BetonDateTime,
                        Weight = model.Weight,
                        TakhliehAddress = model.TakhliehAddress?.Trim(),
                        CustomerId = model.CustomerId,
                        Transport = machineType.MinBetonVolume,
                        Ayar = model.Ayar,
                        CimentFactory = model.CimentFactory?.Trim(),
                        MasehFactory = model.MasehFactory?.Trim(),
                        ShenFactory = model.ShenFactory?.Trim(),
                        CimentType = model.CimentType?.Trim(),
                        BetonType = model.BetonType,
                        Ciment = model.Ciment,
                        Maseh = model.Maseh,
                        Shen = model.Shen,
                        Afzoodani = model.Afzoodani,
                        MahalBetonRizi = model.MahalBetonRizi?.Trim(),
                        Water = model.Water,
                        Pomp = model.Pomp,
                        RadehMoghavemati = model.RadehMoghavemati,
                        SefareshType = model.SefareshType,
                        SharayetMohiti = model.SharayetMohiti?.Trim(),
                        Slamp = model.Slamp,
                        WeightMakhsoos = model.WeightMakhsoos,
                        Metraj = Math.Round((model.Weight - model.EmptyWeight) / model.WeightMakhsoos, 2),
                        BetonFee = model.BetonFee,
                    };
                    _dbContext.Betons.Add(mBeton);
                    // Saving here lets the database assign mBeton.Id, which the Tozin row needs as
                    // its BetonId.
                    await _dbContext.SaveChangesAsync();
                    int BetonId = mBeton.Id;

                    //Insert Empty

                    Empty empty = new();
                    // The empty-weight record takes its price from the machine type and its date
                    // from the load.
                    int EmptyId = await empty.insertEmpty_Base(_dbContext, machineId, model.EmptyWeight, null, 0, machineType.Price, model.BetonDateTime);

                    //Insert TozinyId
                    int TozinId = await InsertOrUpdateTozin(_dbContext, BetonId, TozinMyFullType.Beton, EmptyId, machineId, model.Comment, "حساب مشتری", model.UserId, model.ReportId, TozinFormType.Beton, null);

                    //Insert FinancialDetail
                    string Debit_Desc = "";
                    string Credit_Desc = "";
                    // When this setting is off, no financial entry is made and the Tozin keeps no
                    // FinancialDetailId, so EditBeton will later skip the financial step for this
                    // load.
                    if (AppConfiguration.mySetting.ChkBetonInsertFinancialDetail)
                    {
                        string desc_comment = "";
                        // This is the same value stored in mBeton.Metraj: net weight over
                        // WeightMakhsoos, rounded to two places. For example, 30000 and 12000 with
                        // 2400 gives 18000 / 2400 = 7.5.
                        decimal? Metraj = Math.Round((model.Weight - model.EmptyWeight) / model.WeightMakhsoos, 2);
                        // A null fee counts as 0, so the amount is 0 and no entry is posted. For
                        // example, Metraj 7.5 at a fee of 1000 gives 7500.
                        decimal? PriceCalc_Beton = Metraj * (model.BetonFee ?? 0);
                        decimal amount = PriceCalc_Beton ?? 0;
                        if (amount != 0)
                        {
                            // Every concrete sale is posted to the account with Id 1.
                            int FinancialAccountId = 1;
                            desc_comment = $" فروش بتن - متراژ {Metraj}" + Environment.NewLine +
                                $" قیمت {model.BetonFee} {AppConfiguration.mySetting.TxtMoneyUnit} به ازای هر متر مربع " + Environment.NewLine +
                                $" عیار بتن {model.Ayar} ردیف توزین بتن {mBeton.BetonRow} ";

                            //Insert FinancialDetail
                            Models.Customer Customer = await _dbContext.Customers.FirstOrDefaultAsync(c => c.Id == model.CustomerId);
                            // The Tozin saved above is read back for its TozinRow, which both
                            // descriptions quote.
                            Models.Tozin Tozin = await _dbContext.Tozins.FirstOrDefaultAsync(t => t.Id == TozinId);
                            Debit_Desc = " بابت ردیف توزین  " + Tozin.TozinRow;
                            Credit_Desc = " ردیف توزین " + Tozin.TozinRow + " به " + Customer.Name;
                            // DailyRow numbers entries within one day, counted by the load's date,
                            // the date CreatedAt below carries.
                            int DailyRow = await _dbContext.FinancialDetails.Where(fd => fd.CreatedAt.Date == model.BetonDateTime.Date).CountAsync() + 1;
                            FinancialDetailRepair detailRepair = new();
                            // Each load's entry gets a group of its own, so deleting the load
                            // deletes only its entry.
                            int GroupId = await detailRepair.GetFinancialDetailsMaxGroupId(_dbContext) + 1;
                            FinancialDetail mFinancialDetail = new()
                            {
                                CreatedAt = model.BetonDateTime,
                                Amount = amount,
                                Comment = desc_comment,
                                CreditDescription = Credit_Desc,
                                DebitDescription = Debit_Desc,
                                FinancialAccountId = FinancialAccountId,
                                OppositeUId = Customer.UId,
                                DailyRow = DailyRow,
                                UserId = model.UserId,
                                GroupId = GroupId
                            };
                            _dbContext.FinancialDetails.Add(mFinancialDetail);
                            await _dbContext.SaveChangesAsync();

                            /////refresh FinancialAccountRemain
                            // Balances are rebuilt for the load's own date only, from
                            // BetonDateTime to BetonDateTime.
                            await detailRepair.RepairFinancialAccountRemain(_dbContext, mFinancialDetail.FinancialAccountId, model.BetonDateTime, model.BetonDateTime);

                            /////refresh RepairCustomerRemainAndOppositeRemain
                            await detailRepair.RepairCustomerRemainAndOppositeRemain(_dbContext, Customer.UId, model.BetonDateTime, model.BetonDateTime);

                            /////Set Tozin Financial Detail
                            if (Tozin != null)
                            {
                                // Linking the entry to the Tozin is what lets EditBeton find and
                                // update it later.
                                Tozin.FinancialDetailId = mFinancialDetail.Id;
                                _dbContext.Tozins.Update(Tozin);
                                await _dbContext.SaveChangesAsync();
                            }
                            else
                            {
                                throw new Exception("اید دی توزین نال است");
                            }
                        }

                    }

                    // Nothing is visible to other connections until this commit.
                    await transaction.CommitAsync();
                    return TozinId;
                }
                catch (Exception ex)
                {
                    // The rethrow keeps only the message, so callers see a plain Exception without
                    // the original type or stack trace.
                    await transaction.RollbackAsync();
                    throw new Exception(ex.Message);
                }
            }
        }


        /// <summary>
        /// Returns the Tozin Id. The load is found through model.TozinId, not through a Beton Id.
        /// </summary>
        public async Task<int> EditBeton(BetonForEditDTO model)
        {
            await using ApplicationDbContext _dbContext = new();
            await using (IDbContextTransaction transaction = await _dbContext.Database.BeginTransactionAsync())
            {
                try
                {
                    AppConfiguration.Validate(model);

                    MyLog.MyLog myLog = new();
                    // The before snapshot is taken ahead of every change, so the log shows the
                    // stored state as it was.
                    string beforeDataJson = await myLog.GetBeforeJsonData(_dbContext, ActionTableNameLog.Tozin, model.TozinId);

                    //Insert or Update Machine
                    Machine machine = new();
                    int machineId = await machine.InsertOrUpdateMachine(_dbContext, model.MachineNumber, model.Driver ?? "", model.MachinetypeId);

                    // The FinancialDetail and Empty navigations are loaded with the Tozin. Its
                    // EmptyId and FinancialDetailId decide which records are edited below.
                    Models.Tozin mTozin = await _dbContext.Tozins.Include(t => t.FinancialDetail).Include(t => t.Empty).FirstOrDefaultAsync(t => t.Id == model.TozinId);
                    // A Tozin without a BetonId is not a concrete load, so it is rejected here.
                    if (mTozin.BetonId == null)
                    {
                        throw new Exception("Beton Not Found");
                    }

                    // Deleted loads stay in the table and are refused for editing.
                    if (mTozin.IsDeleted)
                    {
                        throw new Exception("این توزین حذف شده و امکان ویرایش ندارد");
                    }

                    Empty empty = new();
                    // The existing empty record is edited in place. Its remaining fields are
                    // passed as null.
                    int EmptyId = await empty.editEmpty_Base(_dbContext, mTozin.EmptyId.Value, model.EmptyWeight, null, null, null);

                    var mBeton = _dbContext.Betons.FirstOrDefault(t => t.Id == mTozin.BetonId);
                    MachineType machineType = await _dbContext.MachineTypes.FirstOrDefaultAsync(t => t.Id == model.MachinetypeId);
                    mBeton.Driver = model.Driver?.Trim();
                    mBeton.CreatedAt = model.BetonDateTime;
                    mBeton.Weight = model.Weight;
                    mBeton.TakhliehAddress = model.TakhliehAddress?.Trim();
                    mBeton.CustomerId = model.CustomerId;
                    // Transport is taken again from the chosen machine type, so changing the type
                    // changes it too.
                    mBeton.Transport = machineType.MinBetonVolume;
                    mBeton.Ayar = model.Ayar;
                    mBeton.CimentFactory = model.CimentFactory?.Trim();
                    mBeton.MasehFactory = model.MasehFactory?.Trim();
                    mBeton.ShenFactory = model.ShenFactory?.Trim();
                    mBeton.CimentType = model.CimentType?.Trim();
                    mBeton.BetonType = model.BetonType;
                    mBeton.Ciment = model.Ciment;
                    mBeton.Maseh = model.Maseh;
                    mBeton.Shen = model.Shen;
                    mBeton.Afzoodani = model.Afzoodani;
                    mBeton.MahalBetonRizi = model.MahalBetonRizi?.Trim();
                    mBeton.Water = model.Water;
                    mBeton.Pomp = model.Pomp;
                    mBeton.RadehMoghavemati = model.RadehMoghavemati;
                    mBeton.SefareshType = model.SefareshType;
                    mBeton.SharayetMohiti = model.SharayetMohiti?.Trim();
                    mBeton.Slamp = model.Slamp;
                    mBeton.WeightMakhsoos = model.WeightMakhsoos;
                    // Metraj is recomputed from the new weights, exactly as on insert.
                    mBeton.Metraj = Math.Round((model.Weight - model.EmptyWeight) / model.WeightMakhsoos, 2);
                    mBeton.BetonFee = model.BetonFee;
                    mBeton.UpdatedAt = DateTime.Now;

                    // This is the same helper insert uses, given the existing Beton Id and the
                    // edited empty record's Id.
                    int TozinId = await InsertOrUpdateTozin(_dbContext, mBeton.Id, TozinMyFullType.Beton, EmptyId, machineId, model.Comment, "حساب مشتری", model.UserId, model.ReportId, TozinFormType.Beton, null);

                    // An entry is only updated, never created here. A load saved with no entry,
                    // because of the setting or a zero amount, stays without one after editing.
                    if (mTozin.FinancialDetailId != null)
                    {
                        string desc_comment = "";
                        decimal? Metraj = Math.Round((model.Weight - model.EmptyWeight) / model.WeightMakhsoos, 2);
                        // Unlike insert, a null fee makes the amount null, then 0 through the line
                        // below. A zero amount is written too, so the entry follows the load down
                        // to zero.
                        decimal? PriceCalc_Beton = Metraj * model.BetonFee;
                        decimal amount = PriceCalc_Beton ?? 0;
                        {
                            desc_comment = $" ویرایش شده - فروش بتن - متراژ {Metraj}" + Environment.NewLine +
                                $" قیمت {model.BetonFee} {AppConfiguration.mySetting.TxtMoneyUnit} به ازای هر متر مربع " + Environment.NewLine +
                                $" عیار بتن {model.Ayar} ردیف توزین بتن {mBeton.BetonRow} ";

                            // Update FinancialDetail
                            Models.Customer Customer = await _dbContext.Customers.FirstOrDefaultAsync(c => c.Id == model.CustomerId);
                            FinancialDetail mFinancialDetail = await _dbContext.FinancialDetails.FirstOrDefaultAsync(fd => fd.Id == mTozin.FinancialDetailId);
                            // The old counterpart is kept so its balances can be repaired if the
                            // customer changes.
                            Guid? oldOppositeUId = mFinancialDetail.OppositeUId;
                            mFinancialDetail.Amount = amount;
                            mFinancialDetail.Comment = desc_comment;
                            mFinancialDetail.OppositeUId = Customer.UId;
                            mFinancialDetail.UpdatedAt = DateTime.Now;

                            // Saved first: the repairs read the amounts from the database.
                            await _dbContext.SaveChangesAsync();

                            /////refresh FinancialAccountRemain
                            FinancialDetailRepair detailRepair = new();
                            // The date range is the new load date, so a changed date may leave the
                            // old date's balances unrefreshed; a changed customer's old balances
                            // are repaired below.
                            await detailRepair.RepairFinancialAccountRemain(_dbContext, mFinancialDetail.FinancialAccountId, model.BetonDateTime, model.BetonDateTime);

                            /////refresh RepairCustomerRemainAndOppositeRemain
                            await detailRepair.RepairCustomerRemainAndOppositeRemain(_dbContext, Customer.UId, model.BetonDateTime, model.BetonDateTime);
                            // The second repair runs only when the entry's counterpart has
                            // actually moved to another customer.
                            if (oldOppositeUId != null && oldOppositeUId != Customer.UId)
                                await detailRepair.RepairCustomerRemainAndOppositeRemain(_dbContext, oldOppositeUId.Value, model.BetonDateTime, model.BetonDateTime);
                        }
                    }

                    ///Save
                    await _dbContext.SaveChangesAsync();

                    ///Save Log
                    string afterDataJson = await myLog.GetAfterJsonData(_dbContext, ActionTableNameLog.Tozin, mTozin.Id);
                    // The after snapshot is read once the changes are saved, so the log pairs the
                    // old and new states of the same Tozin.
                    await myLog.InsertLog(_dbContext, mTozin.Id, ActionTableNameLog.Tozin, ActionLog.Update, beforeDataJson, afterDataJson);

                    // The log row commits together with the edits, so a failed log also undoes the
                    // edit.
                    await transaction.CommitAsync();
                    return TozinId;
                }
                catch (Exception ex)
                {
                    await transaction.RollbackAsync();
                    throw new Exception(ex.Message);
                }
            }
        }


        /// <summary>
        /// PageNumber is zero-based: page 2 with PageSize 20 skips 40 rows and takes the next 20.
        /// </summary>
        public async Task<AppPaginatedResponse<List<BetonDTO>>> GetBetonListData(BetonFilterDTO model)
        {
            ApplicationDbContext _dbContext = new();

            AppPaginatedResponse<List<BetonDTO>> response = new();

            // Deleted Tozins and Tozins with no Beton are excluded before the caller's filter and
            // sort are applied.
            IQueryable<Models.Tozin> result = _dbContext.Tozins.Where(t => t.IsDeleted == false && t.BetonId != null)
                .Include(t => t.Beton)
                .Include(t => t.Beton).ThenInclude(b => b.Customer)
                .Include(t => t.Empty)
                .Include(t => t.Machin).ThenInclude(m => m.MachineType)
                .Include(t => t.Sms)
                .Include(t => t.Report)
                .Include(t => t.User)
                .Include(t => t.FinancialDetail)
                .FilterBetons(model).SortBetons(model);

            // The total is counted on the filtered query before paging, so it covers every page.
            int totalCount = await result.CountAsync();

            List<Models.Tozin> pList = await result
                .Skip(model.PageNumber * model.PageSize)
                .Take(model.PageSize)
                .ToListAsync();

            // The page count rounds up, so 45 rows at 20 per page gives 3 pages.
            int total_pages = (int)Math.Ceiling((double)totalCount / model.PageSize);

            PagingMetaData pagingMetaData = new()
            {
                TotalCount = totalCount,
                PageSize = model.PageSize,
                CurrentPage = model.PageNumber,
                TotalPages = total_pages,
            };

            // The mapping profile for BetonDTO reads the navigations included above.
            var sDataList = App.Mapper.Map<List<BetonDTO>>(pList);
            response.Data = sDataList;
            response.PagingMetaData = pagingMetaData;

            return response;
        }

    }
}
