/*
 * Records and reads empty-vehicle weighings (rows in the empties table) and ties each one to a
 * tozin record. InsertEmpty and EditEmpty each open their own ApplicationDbContext and
 * transaction, and pass that context to the *_Base helpers so that every write commits or rolls
 * back together. On insert, the order is: validate the DTO, resolve the machine type, upsert the
 * machine, add the empty row, optionally create or look up a full or full-special record, and
 * finally call InsertOrUpdateTozin. The two GetEmptyListData overloads build one UNION ALL query
 * from getQ1, getQ2 and getQ3, then run it through Dapper on a separate MySqlConnection.
 */
using AutoMapper;
using Dapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;
using Microsoft.EntityFrameworkCore.Storage;
using MySqlConnector;
using TozinProject.Common;
using TozinProject.Data;

namespace TozinProject.UseCases.Weighing
{
    /// <summary>
    /// Weighing use case for the empty weight of a vehicle; it inherits InsertOrUpdateTozin from
    /// Tozin.
    /// </summary>
    public class Empty : Tozin
    {
        public Empty()
        {

        }

        #region  Async
        

        #region private

        /// <summary>
        /// Computes the next EmptyRow as the current maximum plus one. For example, a maximum of 41
        /// gives 42. An empty table makes MaxAsync return null, null + 1 stays null, and the ??
        /// then yields 1. The caller's context is used, so inside InsertEmpty the read runs within
        /// the open transaction.
        /// </summary>
        public async Task<int> GetNextEmptyRow(ApplicationDbContext _dbContext)
        {
            // The cast to int? lets MaxAsync return null on an empty table instead of throwing.
            var lastEmptyRow = await _dbContext.Empties.MaxAsync(e => (int?)e.EmptyRow);
            lastEmptyRow = lastEmptyRow + 1;
            return lastEmptyRow ?? 1;
        }
        /// <summary>
        /// Creates an empty weighing and its tozin in one transaction and returns the id from
        /// InsertOrUpdateTozin. Any failure rolls back every write made through this context, and
        /// the error is rethrown as a plain Exception that carries only the message.
        /// </summary>
        public async Task<int> InsertEmpty(DTOs.Requests.Weighing.Empty.EmptyForCreateDTO model)
        {
            // Owns this context; the finally block disposes it after the transaction.
            ApplicationDbContext _dbContext = new ApplicationDbContext();
            var transaction = await _dbContext.Database.BeginTransactionAsync();
            try
            {
                // Validate input
                ValidateInsertEmptyModel(model);
           
                // The machine type is required both as a check and for its Price, which is copied
                // onto the new empty row.
                Models.MachineType? machineType = _dbContext.MachineTypes.FirstOrDefault(t => t.Id == model.MachinetypeId);
                if (machineType == null)
                {
                    throw new Exception("MachinetypeId Invalid");
                }


                Machine machine = new Machine();
                // The machine is upserted before the empty row because its id is needed later by
                // InsertOrUpdateTozin.
                int machineId = await machine.InsertOrUpdateMachine(_dbContext, model.MachineNumber, model.Driver, model.MachinetypeId);


                // The empty row must be saved before the tozin so that its generated Id exists;
                // insertEmpty_Base calls SaveChanges for that.
                int EmptyId = await insertEmpty_Base(_dbContext, machineId, model.EmptyWeight, model.Driver, model.Oft, machineType.Price, model.EmptyDateTime);
                // Both stay null when FullWeight is 0 or less, so the tozin is created with only
                // the empty side.
                int? fullId = null;
                TozinMyFullType? TozinMyFullType = null;
                if (model.FullWeight > 0)
                {
                    TozinProject.UseCases.Weighing.Full _full = new Weighing.Full();
                    // Without TozinMyFullId, a new full record is created from FullWeight at the
                    // same timestamp as the empty, with no customer or product and 0 for that
                    // numeric argument.
                    if (model.TozinMyFullId == null)
                    {
                        fullId = await _full.insertFull_Base(_dbContext, model.EmptyDateTime, model.FullWeight, null, null, null, 0, null, machineId);
                        TozinMyFullType = Common.TozinMyFullType.Full;
                    }
                    else
                    {
                       
                        // With an existing id, TozinMyFullType picks the table to look in. Any
                        // other value, including Empty or null, matches no case and leaves fullId
                        // and TozinMyFullType null.
                        switch (model.TozinMyFullType)
                        {
                            case Common.TozinMyFullType.Full:
                                // If no row has that id, storedFull is null and reading Id throws;
                                // the catch then rolls everything back.
                                var storedFull = await _dbContext.Fulls.FirstOrDefaultAsync(t => t.Id == model.TozinMyFullId);
                                fullId = storedFull.Id;
                                TozinMyFullType = Common.TozinMyFullType.Full; break;
                            case Common.TozinMyFullType.FullSpecial:
                                var storedFullSpecial = await _dbContext.FullSpecials.FirstOrDefaultAsync(t => t.Id == model.TozinMyFullId);
                                fullId = storedFullSpecial.Id;
                                TozinMyFullType = Common.TozinMyFullType.FullSpecial; break;
                        }
                    
                    }
                }
                // Proceed with Tozin update
                var TozinId = await InsertOrUpdateTozin(_dbContext, fullId, TozinMyFullType, EmptyId, machineId, model.Comment, model.WorkShop, model.UserId,model.ReportId, Common.TozinFormType.Empty, null);

                // Commit the transaction
                await transaction.CommitAsync();

                // Returned only after the commit succeeds.
                return TozinId;

            }
            catch (Exception ex)
            {

                // Undoes the machine, empty, full and tozin writes made through this context.
                await transaction.RollbackAsync();


                // Only the message is kept; the original exception type and stack are not passed
                // on.
                throw new Exception(ex.Message);
            }
            finally
            {
                // Disposal order: transaction first, then the context that owns its connection.
                await transaction.DisposeAsync();
                await _dbContext.DisposeAsync();
            }
        }
        /// <summary>
        /// Edits an existing empty row in its own transaction and returns its id. Null fields in
        /// the DTO leave the stored values unchanged, as handled in editEmpty_Base.
        /// </summary>
        public async Task<int> EditEmpty(DTOs.Requests.Weighing.Empty.EmptyForEditDTO model)
        {
            ApplicationDbContext _dbContext = new ApplicationDbContext();
            var transaction = await _dbContext.Database.BeginTransactionAsync();
            try
            {
                // Early existence check so that a missing id throws the not-found message before
                // any write.
                var tempEmpty = _dbContext.Empties.FirstOrDefault(e => e.Id == model.EmptyId);
                if (tempEmpty == null)
                {
                    // Not-found message; it surfaces to the caller through the catch as a plain
                    // Exception.
                    throw new Exception("رکورد خالی یافت نشد");
                }
             
                // Looks the row up again by the same id inside the same context and applies the
                // partial update.
                var id = await editEmpty_Base(_dbContext, model.EmptyId, model.EmptyWeight, model.Driver, model.Oft, model.EmptyDateTime);

                // Commit the transaction
                await transaction.CommitAsync();

                // Returned only after a successful commit.
                return id;
            }
            catch (Exception ex)
            {
                // Rolls back the partial update on any failure, then rethrows with the message
                // only.
                await transaction.RollbackAsync();
                throw new Exception(ex.Message);
            }
            finally
            {
                // The transaction is disposed before the context that created it.
                await transaction.DisposeAsync();
                await _dbContext.DisposeAsync();
            }
        }
        /// <summary>
        /// Adds one empty row using the caller's context and returns its generated Id. SaveChanges
        /// writes immediately, inside any open transaction, so the Id is filled before returning.
        /// Price comes from the machine type, and CreatedAt is the weighing time rather than the
        /// current time.
        /// </summary>
        public async Task<int> insertEmpty_Base(ApplicationDbContext _dbContext, int MachinId, decimal EmptyWeight, string Driver, decimal Oft, decimal Price, DateTime EmptyDateTime)
        {
            // Add to empties table
            Models.Empty newModel = new Models.Empty
            {
              
                Weight = EmptyWeight,
                Driver = Driver,
                EmptyRow = await GetNextEmptyRow(_dbContext),
                Oft = Oft,
                Price = Price,
                CreatedAt = EmptyDateTime
            };
            // EmptyRow was read just above, before the insert, so the new row takes max+1.
            _dbContext.Empties.Add(newModel);
            _dbContext.SaveChanges();
            // Id is set by EF Core after SaveChanges stores the row.
            return newModel.Id;
        }
        /// <summary>
        /// Partial update of one empty row: each nullable argument is applied only when it has a
        /// value, so passing null keeps the stored value. For example, EmptyWeight = 5000 with
        /// every other argument null changes only Weight and UpdatedAt. Throws if the id is not
        /// found.
        /// </summary>
        public async Task<int> editEmpty_Base(ApplicationDbContext _dbContext, int EmptyId, decimal? EmptyWeight, string Driver, decimal? Oft, DateTime? EmptyDateTime)
        {
            var model = _dbContext.Empties.FirstOrDefault(e => e.Id == EmptyId);
            if (model == null) { throw new Exception("رکورد خالی یافت نشد"); }
            if (EmptyDateTime != null) { model.CreatedAt = (DateTime)EmptyDateTime; }
            if (EmptyWeight != null) { model.Weight = (decimal)EmptyWeight; }
            if (Oft != null) { model.Oft = (decimal)Oft; }
            if (Driver != null) { model.Driver = Driver; }
            // Always stamped with local time on every edit, even when no field changed.
            model.UpdatedAt = DateTime.Now;
            // Update marks the whole entity as modified, so every column is written, not only the
            // changed ones.
            _dbContext.Update(model);
            await _dbContext.SaveChangesAsync();
            return model.Id;
        }
        #endregion
        #endregion

        #region Sync
        #region private
        /// <summary>
        /// Collects every rule failure instead of stopping at the first one, then throws a single
        /// ArgumentException whose message is the errors joined by newlines. For example, weight 0
        /// and a blank driver produce two lines.
        /// </summary>
        public void ValidateInsertEmptyModel(DTOs.Requests.Weighing.Empty.EmptyForCreateDTO model)
        {
            List<string> errorList = new List<string>();

            // default(DateTime) means the date was never set by the caller.
            if (model.EmptyDateTime == default)
                errorList.Add("تاریخ الزامی است.");

            // Zero is rejected as well as negative values.
            if (model.EmptyWeight <= 0)
                errorList.Add("وزن خالی باید بزرگتر از صفر باشد.");

            if (string.IsNullOrWhiteSpace(model.MachineNumber))
                errorList.Add("شماره ماشین الزامی است.");

            if (model.MachinetypeId <= 0)
                errorList.Add("نوع ماشین معتبر نیست.");

            // Oft may be 0 but not negative.
            if (model.Oft < 0)
                errorList.Add("مقدار افت نباید منفی باشد");

            // Null is allowed; a value is allowed only when it is one of the three named enum
            // members, which catches numbers cast into the enum.
            if (model.TozinMyFullType != null && (model.TozinMyFullType != TozinMyFullType.Empty && model.TozinMyFullType != TozinMyFullType.Full && model.TozinMyFullType != TozinMyFullType.FullSpecial))
            {
                errorList.Add("TozinMyFullType Invalid");
            }
            
            // Null is allowed; a value must be positive.
            if (model.TozinMyFullId != null && model.TozinMyFullId <= 0)
            {
                errorList.Add("TozinMyFullId Invalid");
            }

            if (string.IsNullOrWhiteSpace(model.Driver))
                errorList.Add("نام راننده الزامی است.");

            if (string.IsNullOrWhiteSpace(model.WorkShop))
                errorList.Add("کارگاه الزامی است.");

            if (model.UserId <= 0)
                errorList.Add("شناسه کاربر باید بزرگتر از صفر باشد.");

            // Nothing is thrown when the list is empty, so the method returns normally on valid
            // input.
            if (errorList.Any())
            {
                throw new ArgumentException(string.Join("\n", errorList));
            }
        }

        /// <summary>
        /// Returns the listing rows for one tozin id from all three query branches. Usually only
        /// one branch matches, depending on whether the tozin has a full, a full special, or
        /// neither. Deleted tozins are excluded.
        /// </summary>
        public List<DTOs.Responses.Weighing.Empty.EmptyDTO> GetEmptyListData(int TozinId)
        {
            ApplicationDbContext _dbContext = new ApplicationDbContext();
            #region View1
            // getQ1 already ends in a WHERE clause, so its filter is appended with AND.
            string Q1 = getQ1() + " AND tozins.Id=@TozinId AND tozins.IsDeleted = 0";
            #endregion
            #region View2
            // getQ2 and getQ3 end after their joins, so their filters start a new WHERE.
            string Q2 = getQ2() + " WHERE tozins.Id=@TozinId AND tozins.IsDeleted = 0";
            #endregion
            #region View3
            string Q3 = getQ3() + " WHERE tozins.Id=@TozinId AND tozins.IsDeleted = 0";
            #endregion
            #region Union
            // UNION ALL needs the same column count and order in every branch, which is why the
            // three SELECTs use NULL placeholders in matching positions. Duplicates are not
            // removed.
            string Q = Q1 + " UNION ALL " + Q2 + " UNION ALL " + Q3;
            #endregion


            #region ResultList
            List<DTOs.Responses.Weighing.Empty.EmptyDTO> rows = null;
            // A separate MySqlConnection reuses the context's connection string, so this read runs
            // outside any EF transaction. Dapper opens and closes the connection itself.
            using (MySqlConnection con = new MySqlConnection(_dbContext.Database.GetDbConnection().ConnectionString))
            {
                // Dapper maps columns to EmptyDTO properties by alias name, so renaming an alias
                // breaks that mapping. @TozinId is bound from the anonymous object.
                rows = con.Query<DTOs.Responses.Weighing.Empty.EmptyDTO>(Q, new { TozinId }).ToList();
            }
            #endregion
            return rows;
        }
        /// <summary>
        /// Same listing as the id overload, but filtered to empties whose CreatedAt falls within
        /// the given range. BETWEEN includes both ends, so a toDate at midnight leaves out later
        /// times on that day.
        /// </summary>
        public List<DTOs.Responses.Weighing.Empty.EmptyDTO> GetEmptyListData(DateTime fromDate, DateTime toDate)
        {
            ApplicationDbContext _dbContext = new ApplicationDbContext();
            // Dates are sent as text in MySQL's datetime layout; ToString uses the current
            // culture's calendar for these digits.
            string fromDateForDB = fromDate.ToString("yyyy-MM-dd HH:mm:ss");
            string toDateForDB = toDate.ToString("yyyy-MM-dd HH:mm:ss");
            #region View1
            // The filter is on the empty weighing time, not the full weighing time, in all three
            // branches.
            string Q1 = getQ1() + " AND empties.CreatedAt BETWEEN  @FromDate AND  @ToDate AND tozins.IsDeleted = 0";
            #endregion
            #region View2
            string Q2 = getQ2() + " WHERE empties.CreatedAt BETWEEN  @FromDate AND  @ToDate AND tozins.IsDeleted = 0";
            #endregion
            #region View3
            string Q3 = getQ3() + " WHERE empties.CreatedAt BETWEEN  @FromDate AND  @ToDate AND tozins.IsDeleted = 0";
            #endregion
            #region Union
            string Q = Q1 + " UNION ALL " + Q2 + " UNION ALL " + Q3;
            #endregion

            #region GetPageData
            List<DTOs.Responses.Weighing.Empty.EmptyDTO> rows = null;
            using (MySqlConnection con = new MySqlConnection(_dbContext.Database.GetDbConnection().ConnectionString))
            {
                // FromDate and ToDate match the @FromDate and @ToDate names in all three branches.
                rows = con.Query<DTOs.Responses.Weighing.Empty.EmptyDTO>(Q, new { FromDate = fromDateForDB, ToDate = toDateForDB }).ToList();
            }
            #endregion
            return rows;
        }
        /// <summary>
        /// SELECT for tozins that have an empty but no full, no full special and no Beton record.
        /// All full-side and customer columns are NULL, FullPrice is 0.0 and Oft_Percent is 0. The
        /// query ends in an open WHERE so callers append with AND.
        /// </summary>
        private string getQ1()
        {
           
            #region Q1
            // Column order must stay in step with getQ2 and getQ3 for the UNION ALL. The inner
            // joins drop tozins with no empty, machine or machine type, while users and sms are
            // optional.
            string Q1 = @"
                                SELECT     
     
	                                tozins.Workshop,
	                                tozins.Id, 
	                                null AS TozinMyFullId,
	                                null AS TozinMyFullType,  
	                                tozins.EmptyId, 
	                                tozins.TozinRow,  
	                                tozins.Comment, 

	                                machines.Number AS MachinNumber,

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
	                                0 AS Oft_Percent,

	                                NULL AS FullRow,
	                                NULL AS Fulls_CreatedAt, 
                                    NULL AS Fulls_Date,
                                    NULL AS Fulls_Time,
	                                NULL AS Fulls_Weight, 
	                                NULL AS FullDriver, 
	                                0.0 AS FullPrice, 
	                                NULL AS FullEzhar,

	                                NULL AS NetWeight,

	                                NULL AS Customers_Name,
	                                NULL AS Customers_Phone, 
	                                NULL AS Customers_Mobile, 
	                                NULL AS Customers_Phone2, 
	                                NULL AS Customers_Fax, 
	                                NULL AS Customers_Address,			
	                                NULL AS CustomerCode,

	                                NULL AS ProductCode,
	                                NULL AS ProductName, 

	                                users.Name AS Users_Name,


	                                sms.Id AS SmsId,
	                                sms.SmsMessage,
	                                sms.PhoneNumber AS Sms_PhoneNumber,
                                    pdate(sms.CreatedAt) AS Sms_Fa_CreatedAt,
	                                sms.SmsStatus,
	                                sms.SentAt AS Sms_SentAt

     
     
                                 FROM
	                                tozins
	                                INNER JOIN  empties ON (tozins.EmptyId = empties.Id)
	                                INNER JOIN  machines ON (tozins.MachinId = machines.Id)
	                                INNER JOIN  machinetypes ON (machines.MachineTypeId = machinetypes.Id)
	                                LEFT OUTER JOIN users ON (tozins.UserId = users.Id)
	                                LEFT OUTER JOIN sms ON(tozins.SmsId = sms.Id)

                                 WHERE  
                                     tozins.FullId IS NULL AND 
                                     tozins.FullSpecialId IS NULL AND 
                                     tozins.BetonId IS NULL  ";
            #endregion
           
            // Callers append their own conditions to this string.
            return Q1;
        }

        /// <summary>
        /// SELECT for tozins joined to a fulls record, tagged with the literal 1 as
        /// TozinMyFullType. NetWeight is full weight minus empty weight minus Oft. For example,
        /// 12000 − 4000 − 80 gives 7920. Oft_Percent is 100·Oft divided by (full − empty), so
        /// 100·80/8000 gives "1.00" through FORMAT with two decimals. The query ends after its
        /// joins, so callers add WHERE.
        /// </summary>
        private string getQ2()
        {
           
            #region Q2
            // Products and customers come through the full record and are left joins, so a full
            // without them still appears with NULLs. Equal full and empty weights make the
            // Oft_Percent divisor zero.
            string Q2 = @"
                               
                                
                                SELECT     
	                                tozins.Workshop,
		                                tozins.Id, 
		                                tozins.FullId AS TozinMyFullId,
		                                1 AS TozinMyFullType,  
		                                tozins.EmptyId, 
		                                tozins.TozinRow,  
		                                tozins.Comment,
	                                
                                  
		                                machines.Number AS MachinNumber,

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
                                    INNER JOIN  empties ON (tozins.`EmptyId` = empties.`Id`)
                                    INNER JOIN  machines ON (tozins.`MachinId` = machines.`Id`)
                                    INNER JOIN  machinetypes ON (machines.`MachineTypeId` = machinetypes.`Id`)
                                    INNER JOIN fulls ON (tozins.FullId = fulls.Id)
		                                    LEFT OUTER JOIN users ON (tozins.`UserId` = users.`Id`)
		                                    LEFT OUTER JOIN sms ON(tozins.SmsId = sms.Id)
		                                    LEFT OUTER JOIN Products ON (fulls.`ProductId` = Products.`Id`)
		                                    LEFT OUTER JOIN customers ON (fulls.`CustomerId` = customers.`Id`)
                               
                                  
                           
                                  
                            ";
            #endregion
            
            // Callers append their WHERE clause to this string.
            return Q2;
        }
        /// <summary>
        /// Same shape as getQ2 but for fullspecials, tagged with the literal 2. FullSpecialRow
        /// fills FullRow, and Tariff fills FullPrice so the columns line up in the union. NetWeight
        /// and Oft_Percent use the full-special weight in the same formulas as getQ2.
        /// </summary>
        private string getQ3()
        {
           
            #region Q3
            // Aliases and column order must match getQ1 and getQ2, because UNION ALL pairs columns
            // by position and Dapper maps them by the first branch's names.
            string Q3 = @"  SELECT     
	                                tozins.Workshop,
										tozins.Id, 
										tozins.FullSpecialId AS TozinMyFullId,
										2 AS TozinMyFullType,  
										tozins.EmptyId, 
										tozins.TozinRow,  
										tozins.Comment,
	                                
	                                machines.Number AS MachinNumber,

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
										FORMAT(((100 * empties.Oft) / (fullspecials.Weight - empties.Weight)),2) AS Oft_Percent,
					
                                    
										fullspecials.FullSpecialRow AS FullRow,
	                                fullspecials.CreatedAt AS Fulls_CreatedAt, 
                                    IF(fullspecials.CreatedAt IS NOT NULL ,pdate(DATE(fullspecials.CreatedAt)) , NULL) AS Fulls_Date,
                                    IF(fullspecials.CreatedAt IS NOT NULL ,DATE_FORMAT(TIME(fullspecials.CreatedAt), '%H:%i') , NULL) AS Fulls_Time,
	                                fullspecials.Weight  AS Fulls_Weight, 
	                                fullspecials.Driver AS FullDriver, 
	                                fullspecials.Tariff AS FullPrice, 
	                                NULL AS FullEzhar, 
	                                
										
										IF(tozins.EmptyId IS NULL, 0 , (fullspecials.Weight - empties.Weight) - (empties.Oft)  ) AS NetWeight,
					                          	  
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
                                    INNER JOIN  empties ON (tozins.EmptyId = empties.Id)
                                    INNER JOIN  machines ON (tozins.MachinId = machines.Id)
                                    INNER JOIN  machinetypes ON (machines.MachineTypeId = machinetypes.Id)
                                    INNER JOIN fullspecials ON (tozins.FullSpecialId = fullspecials.Id)
                                    LEFT OUTER JOIN users ON (tozins.UserId = users.Id)
										LEFT OUTER JOIN sms ON(tozins.SmsId = sms.Id)
                                    LEFT OUTER JOIN Products ON (fullspecials.ProductId = Products.Id)
                                    LEFT OUTER JOIN customers ON (fullspecials.CustomerId = customers.Id)
                               
";
            #endregion
            
            // Ends after the joins; callers append a WHERE clause.
            return Q3;
        }

        #endregion
        #endregion
    }
}
