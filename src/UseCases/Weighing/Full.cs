/*
 * Records the loaded ("full") weighing of a vehicle and reads it back. InsertFull and EditFull
 * each open their own ApplicationDbContext and transaction. They pass that context to the Machine,
 * Empty and base-class helpers, so every SaveChangesAsync inside those helpers commits or rolls
 * back as one unit. A write resolves the machine type's Price, upserts the machine, writes the
 * Full row, and adds, reuses or updates the Empty side. It then links Full, Empty and machine
 * through InsertOrUpdateTozin, whose id is returned. The read side skips EF and runs one raw MySQL
 * join through Dapper, appending a WHERE clause per overload.
 */
using AutoMapper;
using Dapper;
using Microsoft.EntityFrameworkCore;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using TozinProject.Common;
using TozinProject.Data;
using TozinProject.DTOs.Requests.Weighing.Empty;
using TozinProject.DTOs.Requests.Weighing.Full;
using TozinProject.DTOs.Responses.Weighing.Full;
using TozinProject.Models;
using System.Net.Http.Json;

namespace TozinProject.UseCases.Weighing
{
    public class Full : Tozin
    {
        /// <summary>
        /// Numbers Full rows by taking the highest existing FullRow and adding one. Reading the max
        /// and inserting are separate steps, and the read happens against whatever context the
        /// caller passes in.
        /// </summary>
        public async Task<int> GetNextFullRow(ApplicationDbContext _dbContext)
        {
            int NewFullRow = 0;

            // Projecting to int? makes MaxAsync yield null on an empty Fulls table instead of
            // throwing.
            int? tempFullRow = await _dbContext.Fulls.MaxAsync(e => (int?)e.FullRow);

            // Lifted arithmetic keeps null + 1 as null, so an empty table reaches the else branch
            // and starts at 1. A current max of 41 gives 42.
            tempFullRow += 1;

            if (tempFullRow != null)
            {
                NewFullRow = (int)tempFullRow;
            }
            else
            {
                NewFullRow = 1;
            }

            return NewFullRow;
        }
        /// <summary>
        /// Returns the Tozin id, not the Full id. Validation runs before any database work. The
        /// machine type lookup supplies the Price written to both the Full row and any new Empty
        /// row.
        /// </summary>
        public async Task<int> InsertFull(FullForCreateDTO model)
        {
            int retValue = 0;
            // The context and transaction are disposed when the method exits. A transaction left
            // uncommitted at that point is not kept.
            await using var _dbContext = new ApplicationDbContext();
            await using var transaction = await _dbContext.Database.BeginTransactionAsync();

            try
            {

                // Throws one ArgumentException listing every failed rule. Because it runs inside
                // the try, the catch rolls back and rewraps the message.
                ValidateInsertFullModel(model);

                var machineType = await _dbContext.MachineTypes.FirstOrDefaultAsync(t => t.Id == model.MachinetypeId);
                if (machineType is null)
                {
                    throw new Exception("MachinetypeId Invalid");
                }

                Machine mMachine = new Machine();

                // The machine id returned here is the one attached to a new Empty row and to the
                // Tozin.
                int machineId = await mMachine.InsertOrUpdateMachine(_dbContext,
                                                     model.MachineNumber,
                                                     model.Driver,
                                                     model.MachinetypeId);


                // retValue is reused as scratch and holds each step's id in turn; here it is the
                // new Full row's Id.
                retValue = await insertFull_Base(_dbContext,
                                                     model.FullDateTime,
                                                     model.FullWeight,
                                                     model.Driver,
                                                     model.ProductId,
                                                     model.CustomerId,
                                                     machineType.Price,
                                                     model.TakhliehAddress,
                                                     machineId
                                                     );

                int FullId = retValue;


                Empty mEmpty = new Empty();

                int? EmptyId = null;

                // A caller-supplied TozinEmptyId wins. Otherwise a new Empty row is made only when
                // EmptyWeight is positive. With neither, EmptyId stays null and the Tozin has no
                // empty side, so the list query reports NetWeight 0.
                if (model.TozinEmptyId is null)
                {
                    if (model.EmptyWeight > 0)
                    {
                        // The new Empty row is stamped with the full weighing's time and the
                        // machine type's Price, with Oft passed as 0.
                        retValue = await mEmpty.insertEmpty_Base(_dbContext,
                                                             machineId,
                                                             model.EmptyWeight,
                                                             null,
                                                             0,
                                                             machineType.Price,
                                                             model.FullDateTime
                                                             );

                        EmptyId = retValue;
                    }
                }
                else
                {
                    EmptyId = model.TozinEmptyId;
                }

                // Ties the Full id, the Empty id (possibly null) and the machine id together. Its
                // result becomes this method's return value.
                retValue = await InsertOrUpdateTozin(_dbContext,
                                         FullId,       //FullId
                                         TozinMyFullType.Full, // نوعFull
                                         EmptyId,      //EmptyId
                                         machineId,    // MachineId 
                                         model.Comment,
                                         model.WorkShop,
                                         model.UserId,
                                         model.ReportId,  // CashierReportId
                                         TozinFormType.Full,
                                         null
                                         );


                int TozinId = retValue;

                // Committed only after the machine, Full, Empty and Tozin writes have all
                // succeeded.
                await transaction.CommitAsync();

                return TozinId;
            }
            catch (Exception ex)
            {
                // Undoes every write made through this context. The caller then receives a plain
                // Exception carrying only the original message.
                await transaction.RollbackAsync();
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Adds one Full row and saves it at once, so the database-generated Id is available to
        /// return.
        /// </summary>
        public async Task<int> insertFull_Base(
                                                    ApplicationDbContext _dbContext,
                                                    DateTime FullDateTime,
                                                    decimal FullWeight,
                                                    string Driver,
                                                    int? ProductId,
                                                    int? CustomerId,
                                                    decimal Price,
                                                    string TakhliehAddress,
                                                    int MachineId = 0
                                            )
        {


            // CreatedAt takes the supplied weighing time rather than the clock. FullRow is
            // computed from the rows saved before this insert.
            Models.Full mFull = new Models.Full()
            {
                Weight = FullWeight,
                Driver = Driver,
                FullRow = await GetNextFullRow(_dbContext),
                Price = Price,
                CreatedAt = FullDateTime,
                CustomerId = CustomerId,
                ProductId = ProductId,
                TakhliehAddress = TakhliehAddress
            };

            _dbContext.Fulls.Add(mFull);
            // When called from InsertFull, this save runs inside that method's open transaction.
            await _dbContext.SaveChangesAsync();
            return mFull.Id;
        }
        /// <summary>
        /// Updates the Full row linked to the Tozin in place. The empty weight is written to the
        /// Tozin's Empty row; a Tozin without one gets a new Empty row through insertEmpty_Base and
        /// is then pointed at the Empty id that call returns.
        /// </summary>
        public async Task<int> EditFull(FullForEditDTO model)
        {
            await using var _dbContext = new ApplicationDbContext();
            await using var transaction = await _dbContext.Database.BeginTransactionAsync();
            try
            {
                // The machine type is needed only for its Price when a new Empty row has to be
                // created, but an invalid id stops the edit in every case.
                var machineType = await _dbContext.MachineTypes.FirstOrDefaultAsync(t => t.Id == model.MachinetypeId);
                if (machineType is null)
                {
                    throw new Exception("MachinetypeId Invalid");
                }


                // بروزرسانی ماشین
                Machine mMachine = new Machine();
                // The machine is upserted from the edited number, driver and type before the Tozin
                // is read. The resulting id is passed on to InsertOrUpdateTozin.
                int machineId = await mMachine.InsertOrUpdateMachine(_dbContext,
                                              model.MachineNumber,
                                              model.Driver,
                                              model.MachinetypeId);

                Empty mEmpty = new Empty();

                // 2. بروزرسانی Tozin

                var mTozin = await _dbContext.Tozins.FirstOrDefaultAsync(t => t.Id == model.TozinId);

                // An edit requires the Tozin to already point at a Full row.
                if (mTozin.FullId is null)
                {
                    throw new Exception("FullId Not Found");
                }

                // An existing Empty row only has its weight rewritten. With no Empty row and a
                // non-positive EmptyWeight, the Tozin keeps a null EmptyId.
                int? EmptyId = mTozin.EmptyId;
                if (EmptyId != null)
                {
                    await mEmpty.editEmpty_Base(_dbContext, EmptyId.Value, model.EmptyWeight, null, null, null);
                }
                else if (model.EmptyWeight > 0)
                {
                    EmptyId = await mEmpty.insertEmpty_Base(_dbContext,
                                                           machineId,
                                                           model.EmptyWeight,        //Empty_Weight
                                                           null,                     //Empty_Weight_Ezhar      
                                                           0,                        //OfT
                                                           machineType.Price,
                                                           model.FullDateTime
                                                           );
                    // Saved with the Full row below, so InsertOrUpdateTozin finds this Tozin by
                    // the new pair.
                    mTozin.EmptyId = EmptyId;
                }

                var mFull = await _dbContext.Fulls.FirstOrDefaultAsync(t => t.Id == mTozin.FullId);

                // Every editable field is overwritten from the model. CreatedAt moves to the
                // edited weighing time, while UpdatedAt records the local clock.
                mFull.Weight = model.FullWeight;
                mFull.ProductId = model.ProductId;
                mFull.CustomerId = model.CustomerId;
                mFull.TakhliehAddress = model.TakhliehAddress;
                mFull.Driver = model.Driver;
                mFull.CreatedAt = model.FullDateTime;
                mFull.UpdatedAt = DateTime.Now;

                // This single save persists both the Full changes and any new mTozin.EmptyId.
                await _dbContext.SaveChangesAsync();


                // Receives the same Full and Empty pair now stored on the Tozin, and returns the
                // id this method passes back.
                int TozinId = await InsertOrUpdateTozin(
                                                        _dbContext,
                                                        mFull.Id,                      //FullId
                                                        TozinMyFullType.Full,          //نوع
                                                        EmptyId,            //EmptyId
                                                        machineId,          //MachineId
                                                        model.Comment,
                                                        model.WorkShop,
                                                        model.UserId,
                                                        model.ReportId,     //CashierReportId
                                                        TozinFormType.Full,  //FormType
                                                        null
                                                );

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
        /// Managers pass straight through. Other users need ChkFullSpecialWeightDelete; without it
        /// they see a message box and get false.
        /// </summary>
        public async Task<bool> DeleteFull(int tozinId)
        {
            bool retValue = true;

            if (AppConfiguration.myPermissions.ChkManager == false)
            {
                if (AppConfiguration.myPermissions.ChkFullSpecialWeightDelete == false)
                {
                    System.Windows.MessageBox.Show("شما دسترسی به حذف رکورد پر ویژه را ندارید");
                    return false;
                }
            }


            using (var transaction = await new ApplicationDbContext().Database.BeginTransactionAsync())
            {
                try
                {
                    return retValue;
                }
                catch (Exception ex)
                {
                    await transaction.RollbackAsync();

                    throw new Exception(ex.Message);
                }
            }

        }
        /// <summary>
        /// Gathers all failures before throwing, so the user sees every problem at once. For
        /// example, FullWeight 0 plus a blank Driver yields two messages joined by a newline.
        /// Nothing is thrown when the list stays empty.
        /// </summary>
        public void ValidateInsertFullModel(FullForCreateDTO model)
        {
            var errors = new List<string>();

            // An unset DateTime (DateTime.MinValue) counts as a missing date.
            if (model.FullDateTime == default)
            {
                errors.Add("تاریخ الزامی است.");
            }

            if (model.TozinEmptyId != null && model.EmptyWeight <= 0)
            {
                errors.Add("وزن خالی باید بزرگتر از صفر باشد.");
            }

            if (string.IsNullOrWhiteSpace(model.MachineNumber))
            {
                errors.Add("شماره ماشین الزامی است.");
            }

            // Only checks that the id is positive; InsertFull confirms separately that the machine
            // type exists.
            if (model.MachinetypeId <= 0)
            {
                errors.Add("نوع ماشین معتبر نیست.");
            }

            if (model.FullWeight <= 0)
            {
                errors.Add("وزن پر باید بزرگتر از صفر باشد.");
            }

            if (string.IsNullOrWhiteSpace(model.Driver))
            {
                errors.Add("نام راننده الزامی است.");
            }

            if (string.IsNullOrWhiteSpace(model.WorkShop))
            {
                errors.Add("کارگاه الزامی است.");
            }

            if (model.UserId <= 0)
            {
                errors.Add("شناسه کاربر باید بزرگتر از صفر باشد.");
            }

            if (errors.Any())
            {
                throw new ArgumentException(string.Join("\n", errors));
            }
        }
        /// <summary>
        /// Loads one weighing by Tozin id, skipping soft-deleted rows. An unknown id gives an empty
        /// list. The connection string is borrowed from an EF context, and Dapper maps columns to
        /// FullDTO by the aliases in the base query.
        /// </summary>
        public List<FullDTO> GetFullListData(int TozinId)
        {
            ApplicationDbContext _ApplicationDbContext = new ApplicationDbContext();
            string query = getMainQueryListData();

            // The base query ends after its joins with no WHERE, so this clause can be appended
            // directly.
            query += " WHERE tozins.Id=@TozinId AND tozins.IsDeleted = 0";

            List<FullDTO> mFullDTO = null;

            using (var connection = new MySqlConnection(_ApplicationDbContext.Database.GetDbConnection().ConnectionString))
            {
                mFullDTO = connection.Query<FullDTO>(query, new { TozinId }).ToList();
            }

            return mFullDTO;
        }
        /// <summary>
        /// Filters on the full weighing's timestamp. BETWEEN includes both ends.
        /// </summary>
        public List<FullDTO> GetFullListData(DateTime fromDate, DateTime toDate)
        {
            ApplicationDbContext _ApplicationDbContext = new ApplicationDbContext();
            string query = getMainQueryListData();

            // Times are kept to the second, so a toDate at midnight excludes weighings later that
            // day.
            string fromDateForDB = fromDate.ToString("yyyy-MM-dd HH:mm:ss");
            string toDateForDB = toDate.ToString("yyyy-MM-dd HH:mm:ss");

            query += " WHERE fulls.CreatedAt BETWEEN  @fromDateForDB AND  @toDateForDB AND tozins.IsDeleted = 0";

            List<FullDTO> mFullDTO = null;

            using (var connection = new MySqlConnection(_ApplicationDbContext.Database.GetDbConnection().ConnectionString))
            {
                mFullDTO = connection.Query<FullDTO>(query, new { fromDateForDB, toDateForDB }).ToList();
            }

            return mFullDTO;
        }
        /// <summary>
        /// Builds the shared SELECT. The inner joins drop any Tozin lacking a Full row, a machine
        /// or a machine type. The left joins keep rows with no product, customer, user, Empty row
        /// or SMS, with those columns null. NetWeight is full minus empty minus Oft, or 0 with no
        /// Empty row. Oft_Percent is Oft as a percentage of full minus empty, formatted as text
        /// with two decimals. For example, full 30000, empty 10000 and Oft 200 give NetWeight 19800
        /// and Oft_Percent 1.00.
        /// </summary>
        string getMainQueryListData()
        {
            string query =
                        @"SELECT
					tozins.Workshop,
					tozins.Id, 
					tozins.FullId AS TozinMyFullId,
					1 AS TozinMyFullType,
					tozins.EmptyId, 
					tozins.TozinRow,  
					tozins.Comment, 

					machines.Number,

					machinetypes.Name AS MachineType_Name,
                                  
					empties.EmptyRow, 
					empties.CreatedAt AS Empties_CreatedAt,
                IF(empties.CreatedAt IS NOT NULL ,pdate(DATE(empties.CreatedAt)) , NULL) AS Empties_Date,
                IF(empties.CreatedAt IS NOT NULL ,DATE_FORMAT(TIME(empties.CreatedAt), '%H:%i') , NULL) AS Empties_Time,
					NULL AS EmptyEzhar, 
					empties.Weight AS Empties_Weight, 
					empties.Driver AS Empties_Driver, 
					empties.Price AS Empties_Price,
					empties.Oft,
					FORMAT(((100 * empties.Oft) / (fulls.Weight - empties.Weight)),2) AS Oft_Percent,
                                  
					fulls.FullRow AS FullRow,
					fulls.CreatedAt AS Fulls_CreatedAt, 
                IF(fulls.CreatedAt IS NOT NULL ,pdate(DATE(fulls.CreatedAt)) , NULL) AS Fulls_Date,
                IF(fulls.CreatedAt IS NOT NULL ,DATE_FORMAT(TIME(fulls.CreatedAt), '%H:%i') , NULL) AS Fulls_Time,
					fulls.Weight  AS Fulls_Weight, 
					fulls.Driver AS FullDriver, 
					fulls.TakhliehAddress,
					fulls.Price AS FullPrice, 
					NULL AS FullEzhar,  
					     
					IF(tozins.EmptyId IS NULL, 0 , (fulls.Weight - empties.Weight) - (empties.Oft)  ) AS NetWeight,
							
                                  
					customers.Name AS Customers_Name,   
					customers.Phone AS Customers_Phone, 
					customers.Mobile AS Customers_Mobile, 
					customers.Phone2 AS Customers_Phone2, 
					customers.Fax AS Customers_Fax, 
					customers.Address AS Customers_Address,
					customers.CustomerCode,
										
					Products.ProductCode,
					Products.Name AS ProductName, 
					
					users.Name AS Users_Name,
					
					sms.Id AS SmsId,
					sms.SmsMessage,
					sms.PhoneNumber AS Sms_PhoneNumber,
					pdate(sms.CreatedAt) AS Sms_Fa_CreatedAt,
					sms.SmsStatus,
					sms.SentAt AS Sms_SentAt

                       FROM
                              tozins
                              INNER JOIN fulls ON(tozins.FullId = fulls.Id)
                              INNER JOIN machines ON (tozins.MachinId = machines.Id)
                              INNER JOIN machinetypes ON(machines.MachineTypeId = machinetypes.Id)
                              LEFT OUTER JOIN Products ON(fulls.ProductId = Products.Id)
                              LEFT OUTER JOIN customers ON(fulls.CustomerId = customers.Id)
                              LEFT OUTER JOIN users ON(tozins.UserId = users.Id)
                              LEFT OUTER JOIN empties ON(tozins.EmptyId = empties.Id)
                              LEFT OUTER JOIN sms ON(tozins.SmsId = sms.Id)

                         ";


            // The returned text ends after the last join, and each caller's appended clause starts
            // with a space.
            return query;
        } 

    }
}
