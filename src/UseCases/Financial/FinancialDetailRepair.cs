/*
 * Reads and repairs ledger entries in the financialdetails table. The listing methods build MySQL
 * text and run it through Dapper on a DbContext's connection, returning an opening-balance row
 * followed by the period's entries. The repair methods recompute the stored running balances,
 * FinancialAccountRemain per account and OppositeRemain per customer, and then the Remain totals
 * on financialaccounts and customers. Each public repair overload either opens its own context and
 * transaction or works inside the caller's context and its current transaction. Deleting a group
 * saves each entry's deleted flag and then calls both repairs, so the raw SQL sees the deletion.
 */
using Dapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using TozinProject.Data;
using TozinProject.DTOs.Requests.Financial;
using TozinProject.DTOs.Responses;
using TozinProject.DTOs.Responses.Financial;
using TozinProject.Models.Financial;

namespace TozinProject.UseCases.Financial
{
    /// <summary>
    /// Holds no state of its own; every method gets its context as an argument or creates a new
    /// ApplicationDbContext, so calls share nothing except the database.
    /// </summary>
    public class FinancialDetailRepair
    {
        #region SelectRows
        /// <summary>
        /// Counts every entry whose CreatedAt falls on the same calendar day as the argument,
        /// deleted entries included; the time of day on the argument is ignored because both sides
        /// are compared by Date.
        /// </summary>
        public async Task<int> GetFinancialDetailsDailyRow(ApplicationDbContext _dbContext, DateTime FinancialDetailDate)
        {
            return await _dbContext.FinancialDetails
                                            .Where(fd => fd.CreatedAt.Date == FinancialDetailDate.Date)
                                        .CountAsync();
        }

        /// <summary>
        /// The cast to int? makes MaxAsync return null on an empty table instead of throwing, and
        /// the ?? turns that into 0, so the first group found gives 0.
        /// </summary>
        public async Task<int> GetFinancialDetailsMaxGroupId(ApplicationDbContext _dbContext)
        {
            return await _dbContext.FinancialDetails.Select(fd => (int?)fd.GroupId).MaxAsync() ?? 0;
        }

        /// <summary>
        /// Marks every entry of the group deleted and recalculates the account and customer
        /// balances from ten minutes before each entry onwards, later days included; an empty
        /// group changes nothing and still returns true.
        /// </summary>
        public async Task<bool> DeleteFinancialDetailsByGroupId(ApplicationDbContext _dbContext, int groupId)
        {
            // Entries of the group that are already deleted are loaded too; they are marked again
            // and get a new UpdatedAt.
            var fdRec = await _dbContext.FinancialDetails.Where(t => t.GroupId == groupId).ToListAsync();
            foreach (var item in fdRec)
            {
                item.IsDeleted = true;
                item.UpdatedAt = DateTime.Now;
                // The save must come before the repair, because the repair runs raw SQL that reads
                // IsDeleted from the database; without it the entry would still be counted in the
                // balances.
                await _dbContext.SaveChangesAsync();
                // The repair SQL compares DATE(CreatedAt), so the ten-minute offset only matters
                // near midnight: an entry at 00:05 gives a start of 23:55 on the previous day, and
                // that whole previous day is recomputed as well.
                await RepairFinancialAccountRemain(_dbContext, item.FinancialAccountId, item.CreatedAt.AddMinutes(-10), DateTime.MaxValue);
                // An entry without a customer (a transfer) has no customer balance to repair.
                if (item.OppositeUId != null)
                    await RepairCustomerRemainAndOppositeRemain(_dbContext, item.OppositeUId.Value, item.CreatedAt.AddMinutes(-10), DateTime.MaxValue);
            }
            await _dbContext.SaveChangesAsync();
            return true;
        }

        /// <summary>
        /// Builds a two-part UNION for one customer or one account. The first part is a single
        /// opening row whose Remain is the sum of amounts before FromDate, and the second part
        /// lists the entries in the period. The customer id wins when both ids are given.
        /// </summary>
        public async Task<List<FinancialDetailDTO>?> GetFinancialDetailListOLD(Guid? customerUId, int? financialAccountId, DateTime fromDate, DateTime toDate)
        {
            ApplicationDbContext _dbContext = new ApplicationDbContext();

            var query = "";
            object parameters = new object();

            // In the customer view a positive amount goes into BedAmount and a negative one into
            // BesAmount, and Remain is the stored OppositeRemain.
            if (customerUId != null)
            {
                query = $@"

                        SELECT 
                            Id,
                            NULL AS BedAmount,
                            NULL AS BesAmount,
                            SUM(Amount) AS Remain,
                            CASE 
                                WHEN OppositeRemain = 0 THEN '' 
                                WHEN OppositeRemain < 0 THEN 'بستانکار' 
                                WHEN OppositeRemain > 0 THEN 'بدهکار'  
                            END AS RemainStatus,
                            CONCAT('مانده قبل از تاریخ ',DATE_FORMAT(pdate(@FromDate), '%Y/%m/%d')) AS Comment,
                            NULL AS  DailyRow,
                            '-' AS CreatedAt,
                            '-' AS TimeAt
                        FROM 
                            financialdetails
                        WHERE
                            OppositeUId = @OppositeUId AND
                            DATE(CreatedAt) < @FromDate AND
                            IsDeleted = 0


                        UNION ALL


                        SELECT 
                            Id,
                            IF(Amount > 0, ABS(Amount), NULL) AS BedAmount,
                            IF(Amount < 0, ABS(Amount), NULL) AS BesAmount,
                            OppositeRemain AS Remain,
                            CASE 
                                WHEN OppositeRemain = 0 THEN '' 
                                WHEN OppositeRemain < 0 THEN 'بستانکار' 
                                WHEN OppositeRemain > 0 THEN 'بدهکار'  
                            END AS RemainStatus,
                            Comment,
                            DailyRow,
                            #pdate(CreatedAt) AS CreatedAt
                            DATE_FORMAT(pdate(CreatedAt), '%Y/%m/%d') AS CreatedAt,
                            DATE_FORMAT(CreatedAt, '%H:%i:%s') AS TimeAt
                        FROM 
                            financialdetails
                        WHERE
                            OppositeUId = @OppositeUId AND
                            DATE(CreatedAt) BETWEEN @FromDate AND @ToDate AND
                            IsDeleted = 0 ";


                // Only the date part is passed, matching the DATE(CreatedAt) comparisons in the
                // SQL.
                parameters = new
                {
                    OppositeUId = customerUId,
                    FromDate = fromDate.Date,
                    ToDate = toDate.Date
                };
            }
            else if (financialAccountId != null)
            {
                // The account view swaps the columns: a negative amount lands in BedAmount and a
                // positive one in BesAmount, and Remain is the stored FinancialAccountRemain.
                query = $@"

                        SELECT 
                            Id,
                            NULL AS BedAmount,
                            NULL AS BesAmount,
                            SUM(Amount) AS Remain,
                            IF(FinancialAccountRemain < 0, 'بستانکار', 'بدهکار') AS RemainStatus,
                            CONCAT('مانده قبل از تاریخ ',DATE_FORMAT(pdate(@FromDate), '%Y/%m/%d')) AS Comment,
                            NULL AS  DailyRow,
                            '-' AS CreatedAt,
                            '-' AS TimeAt
                        FROM 
                            financialdetails
                        WHERE
                            FinancialAccountId = @FinancialAccountId AND
                            DATE(CreatedAt) < @FromDate


                        UNION ALL


                        SELECT 
                            Id,
                            IF(Amount < 0, ABS(Amount), NULL) AS BedAmount,
                            IF(Amount > 0, ABS(Amount), NULL) AS BesAmount,
                            FinancialAccountRemain AS Remain,
                            IF(FinancialAccountRemain < 0, 'بستانکار', 'بدهکار') AS RemainStatus,
                            Comment,
                            DailyRow,
                            DATE_FORMAT(pdate(CreatedAt), '%Y/%m/%d') AS CreatedAt,
                            DATE_FORMAT(CreatedAt, '%H:%i:%s') AS TimeAt
                        FROM 
                            financialdetails
                        WHERE
                            FinancialAccountId = @FinancialAccountId AND
                            DATE(CreatedAt) BETWEEN @FromDate AND @ToDate ";

                parameters = new
                {
                    FinancialAccountId = financialAccountId,
                    FromDate = fromDate.Date,
                    ToDate = toDate.Date
                };
            }

            // The connection is taken from EF and opened and closed by hand, because Dapper works
            // on the raw DbConnection.
            var connection = _dbContext.Database.GetDbConnection();
            connection.Open();
            var result = (await connection.QueryAsync<FinancialDetailDTO>(query, parameters)).ToList();
            connection.Close();

            return result;
        }


        /// <summary>
        /// Returns one page of the ledger for a customer (when CustomerUId is set) or for an
        /// account. The totals come from a COUNT over the same UNION, so the opening-balance row is
        /// counted as one of the rows.
        /// </summary>
        public async Task<AppPaginatedResponse<List<FinancialDetailDTO>>?> GetFinancialDetailList(FinancialDetailFilterDTO model)
        {
            ApplicationDbContext _dbContext = new ApplicationDbContext();
            // A date not given, for a customer or an account, is taken from the span of the
            // newest PageSize entries; with no entries it becomes the current moment, giving a
            // one-day period.
            if (model.FromDate == null || model.ToDate == null)
            {
                // The filter switches on CustomerUId, so with no customer it matches on
                // FinancialAccountId, using whatever value the model carries.
                var fdDateStampRec = await _dbContext.FinancialDetails
                                   .Where(t => model.CustomerUId != null ? t.OppositeUId == model.CustomerUId : t.FinancialAccountId == model.FinancialAccountId)
                                   .Where(t => t.IsDeleted == false)
                                   .OrderByDescending(t => t.CreatedAt)
                                   .Take(model.PageSize)
                                   .ToListAsync();
                if (fdDateStampRec.Count > 0)
                {
                    var maxDate = fdDateStampRec.Max(x => x.CreatedAt);
                    var minDate = fdDateStampRec.Min(x => x.CreatedAt);
                    // ??= keeps any date the caller did give and fills only the missing one. For
                    // example, if the newest 20 entries run from day 1 to day 10, a missing
                    // FromDate becomes day 1 and a missing ToDate becomes day 10.
                    model.FromDate ??= minDate;
                    model.ToDate ??= maxDate;

                }
                else
                {
                    model.FromDate ??= DateTime.Now;
                    model.ToDate ??= DateTime.Now;
                }
            }


            // A null flag is treated as false, so deleted rows stay hidden unless the caller asks
            // for them.
            if (model.ShowDeletedRows == null)
            {
                model.ShowDeletedRows = false;
            }

            var response = new AppPaginatedResponse<List<FinancialDetailDTO>>();

            var subQuery = "";


            // Customer view: a positive amount is shown as BedAmount, and the running balance is
            // the stored OppositeRemain written by BaseFinancialOppositeRepair.
            if (model.CustomerUId != null)
            {
                // The first SELECT aggregates with no GROUP BY, so it always yields exactly one
                // row, even with no earlier entries; in that case its Remain and status are NULL.
                // With 45 entries in the period, the count is 46.
                // IF(@IsDeleted,0=0,IsDeleted=@IsDeleted) shows every row when the flag is true
                // and only rows with IsDeleted = 0 when it is false. Lines starting with # are
                // MySQL comments.
                subQuery = $@"

SELECT
    Id,
    NULL AS BedAmount,
    NULL AS BesAmount,
    SUM(Amount) AS Remain,
    CASE
        WHEN SUM(Amount) = 0 THEN ''
        WHEN SUM(Amount) < 0 THEN 'بستانکار'
        WHEN SUM(Amount) > 0 THEN 'بدهکار'
    END AS RemainStatus,
    CONCAT('مانده قبل از تاریخ ',DATE_FORMAT(pdate(@FromDate), '%Y/%m/%d')) AS Comment,
    NULL AS DailyRow,
    #DATE_FORMAT(pdate(@FromDate), '%Y/%m/%d') AS CreatedAt,
    @FromDate AS CreatedAtEN,
    LEFT(pdate(@FromDate), 10)  AS CreatedAt,
    '00:00:00' AS TimeAt,
    '' AS DebitDescription,
    '' AS CreditDescription,
    '' AS FinancialAccountId,
    '' AS OppositeUId,
    0 AS IsDeleted
FROM 
    financialdetails
WHERE 
    OppositeUId = @OppositeUId AND 
    DATE(CreatedAt)<@FromDate AND 
    IsDeleted=0

UNION ALL

SELECT
    Id,
    IF(Amount>0,ABS(Amount),NULL) AS BedAmount,
    IF(Amount<0,ABS(Amount),NULL) AS BesAmount,
    OppositeRemain AS Remain,
    CASE
        WHEN OppositeRemain=0 THEN ''
        WHEN OppositeRemain<0 THEN 'بستانکار'
        WHEN OppositeRemain>0 THEN 'بدهکار'
    END AS RemainStatus,
    Comment,
    DailyRow,
    #DATE_FORMAT(pdate(CreatedAt),'%Y/%m/%d') AS CreatedAt,
    financialdetails.CreatedAt AS CreatedAtEN,
    LEFT(pdate(CreatedAt), 10)  AS CreatedAt,
    DATE_FORMAT(CreatedAt,'%H:%i:%s') AS TimeAt,
    DebitDescription AS DebitDescription,
    CreditDescription AS CreditDescription,
    FinancialAccountId,
    OppositeUId,
    IsDeleted
FROM 
    financialdetails
WHERE 
    OppositeUId=@OppositeUId AND 
    DATE(CreatedAt) BETWEEN @FromDate AND @ToDate AND 
    IF(@IsDeleted,0=0,IsDeleted=@IsDeleted)
 ";

                // Offset is PageNumber * PageSize, so pages are zero-based: PageNumber 2 with
                // PageSize 20 becomes LIMIT 40,20, which returns rows 41 to 60.
                var parameters = new
                {
                    OppositeUId = model.CustomerUId,
                    FromDate = model.FromDate.Value.Date,
                    ToDate = model.ToDate.Value.Date,
                    Offset = model.PageNumber * model.PageSize,
                    PageSize = model.PageSize,
                    IsDeleted = model.ShowDeletedRows
                };


                // Wrapping the whole UNION in the count makes TotalCount include the opening row,
                // so it agrees with the rows the page query can return.
                string countQuery = $@"
SELECT COUNT(*)
FROM
(
    {subQuery}
) t";

                // The opening row's CreatedAtEN is FromDate at midnight, so it sorts ahead of that
                // day's entries; rows with equal CreatedAtEN have no further ordering.
                string pageQuery = $"" +
        $"\r\nSELECT *\r\nFROM\r\n(\r\n    {subQuery}\r\n) t\r\nORDER BY\r\n   t.CreatedAtEN\r\nLIMIT @Offset,@PageSize";


                using (var connection = _dbContext.Database.GetDbConnection())
                {
                    // Dapper needs the connection open; the count and the page query then run one
                    // after the other on it.
                    await connection.OpenAsync();

                    int totalCount = await connection.ExecuteScalarAsync<int>(countQuery, parameters);

                    List<FinancialDetailDTO> data = (await connection.QueryAsync<FinancialDetailDTO>(pageQuery, parameters)).ToList();



                    // محاسبه تعداد کل صفحات
                    int totalPages = (int)Math.Ceiling((double)totalCount / model.PageSize);

                    response.Data = data;
                    response.PagingMetaData = new PagingMetaData
                    {
                        CurrentPage = model.PageNumber,
                        PageSize = model.PageSize,
                        TotalCount = totalCount,
                        TotalPages = totalPages
                    };

                    return response;

                }
            }
            else
            {
                // Account view: the opening row's Remain is the negated sum, matching the sign of
                // FinancialAccountRemain. A zero balance gets the same label as a positive one,
                // whereas the customer view leaves it empty. Each entry's Comment is prefixed with
                // DebitDescription for a negative amount or CreditDescription otherwise, followed
                // by a newline.
                subQuery = $@"

SELECT
    Id,
    NULL AS BedAmount,
    NULL AS BesAmount,
    -SUM(Amount) AS Remain,
    IF(-SUM(Amount)<0,'بستانکار','بدهکار') AS RemainStatus,
    CONCAT('مانده قبل از تاریخ ',DATE_FORMAT(pdate(@FromDate), '%Y/%m/%d')) AS Comment,
    NULL AS DailyRow,
    '-' AS CreatedAt,
    @FromDate AS CreatedAtEN,
    '-' AS TimeAt,
    '' AS DebitDescription,
    '' AS CreditDescription,
    '' AS FinancialAccountId,
    '' AS OppositeUId,
    0 AS IsDeleted
FROM 
    financialdetails
WHERE 
    FinancialAccountId=@FinancialAccountId AND 
    DATE(CreatedAt)<@FromDate AND 
    IsDeleted=0

UNION ALL

SELECT
    Id,
    IF(Amount<0,ABS(Amount),NULL) AS BedAmount,
    IF(Amount>0,ABS(Amount),NULL) AS BesAmount,
    FinancialAccountRemain AS Remain,
    IF(FinancialAccountRemain<0,'بستانکار','بدهکار') AS RemainStatus,
    CONCAT(IF(Amount<0,DebitDescription,CreditDescription),'\n',Comment) AS Comment,
    DailyRow,
    # DATE_FORMAT(pdate(CreatedAt),'%Y/%m/%d') AS CreatedAt,
    LEFT(pdate(financialdetails.CreatedAt), 10) AS CreatedAt,
    financialdetails.CreatedAt AS CreatedAtEN,
    DATE_FORMAT(CreatedAt,'%H:%i:%s') AS TimeAt,
    DebitDescription AS DebitDescription,
    CreditDescription AS CreditDescription,
    FinancialAccountId,
    OppositeUId,
    IsDeleted
FROM 
    financialdetails
WHERE 
    FinancialAccountId = @FinancialAccountId AND 
    DATE(financialdetails.CreatedAt) BETWEEN @FromDate AND @ToDate  AND 
    IF(@IsDeleted,0=0,IsDeleted=@IsDeleted)";

                // The parameters match the customer branch, with FinancialAccountId in place of
                // OppositeUId, so the paging arithmetic is the same.
                var parameters = new
                {
                    FinancialAccountId = model.FinancialAccountId,
                    FromDate = model.FromDate.Value.Date,
                    ToDate = model.ToDate.Value.Date,
                    Offset = model.PageNumber * model.PageSize,
                    PageSize = model.PageSize,
                    IsDeleted = model.ShowDeletedRows
                };



                string countQuery = $@"
SELECT COUNT(*)
FROM
(
    {subQuery}
) t";

                // Same paging shape as the customer branch: the rows are ordered by CreatedAtEN
                // and then cut with LIMIT @Offset,@PageSize.
                string pageQuery = $"" +
        $"\r\nSELECT *\r\nFROM\r\n(\r\n    {subQuery}\r\n) t\r\nORDER BY\r\n   t.CreatedAtEN\r\nLIMIT @Offset,@PageSize";


                using (var connection = _dbContext.Database.GetDbConnection())
                {
                    await connection.OpenAsync();


                    int totalCount = await connection.ExecuteScalarAsync<int>(countQuery, parameters);

                    List<FinancialDetailDTO> data = (await connection.QueryAsync<FinancialDetailDTO>(pageQuery, parameters)).ToList();


                    // محاسبه تعداد کل صفحات
                    int totalPages = (int)Math.Ceiling((double)totalCount / model.PageSize);

                    response.Data = data;
                    response.PagingMetaData = new PagingMetaData
                    {
                        CurrentPage = model.PageNumber,
                        PageSize = model.PageSize,
                        TotalCount = totalCount,
                        TotalPages = totalPages
                    };

                    return response;

                }
            }
        }


        #endregion SelectRows


        #region Repair Actions

        /// <summary>
        /// Uses its own new context and transaction; a null account id repairs every account. The
        /// commit happens only after both the per-entry and the account-total updates finish.
        /// </summary>
        public async Task RepairFinancialAccountRemain(int? FinancialAccountId, DateTime From_Date, DateTime To_Date)
        {
            ApplicationDbContext _dbContext = new ApplicationDbContext();
            using (var transaction = _dbContext.Database.BeginTransaction())
            {
                try
                {
                    await BaseFinancialAccountRepair(_dbContext, FinancialAccountId, From_Date, To_Date);
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    // The rethrown exception carries only the message, so the original exception
                    // type and stack are not passed to the caller.
                    throw new Exception(ex.Message);
                }
            }
        }
        /// <summary>
        /// Runs inside the caller's context. The base method picks up that context's current
        /// transaction if one is open, and nothing is committed here, so committing or rolling back
        /// is the caller's job.
        /// </summary>
        public async Task<int> RepairFinancialAccountRemain(ApplicationDbContext _dbContext, int FinancialAccountId, DateTime From_Date, DateTime To_Date)
        {
            return await BaseFinancialAccountRepair(_dbContext, FinancialAccountId, From_Date, To_Date);
        }

        /// <summary>
        /// Runs the customer repair in its own transaction; any failure is rolled back and rethrown
        /// with only the message.
        /// </summary>
        public async Task RepairCustomerRemainAndOppositeRemain(Guid? OppositeUId, DateTime From_Date, DateTime To_Date)
        {
            var _dbContext = new ApplicationDbContext();
            using (var transaction = await _dbContext.Database.BeginTransactionAsync())
            {
                try
                {
                    await BaseFinancialOppositeRepair(_dbContext, OppositeUId, From_Date, To_Date);
                    await transaction.CommitAsync();
                }
                catch (Exception ex)
                {
                    await transaction.RollbackAsync();
                    throw new Exception(ex.Message);
                }
            }


        }
        /// <summary>
        /// Like the account overload: it uses the caller's context and its open transaction, if
        /// any, and does not commit.
        /// </summary>
        public async Task<int> RepairCustomerRemainAndOppositeRemain(ApplicationDbContext _dbContext, Guid OppositeUId, DateTime From_Date, DateTime To_Date)
        {
            return await BaseFinancialOppositeRepair(_dbContext, OppositeUId, From_Date, To_Date);
        }

        #endregion Repair Actions



        #region Execute

        /// <summary>
        /// First rewrites FinancialAccountRemain on the entries in the date span, for one account
        /// or for each account, and then rewrites Remain on financialaccounts. Entries after
        /// To_Date keep their old remains, which is why callers that need the rest of the history
        /// pass DateTime.MaxValue.
        /// </summary>
        protected async Task<int> BaseFinancialAccountRepair(ApplicationDbContext _dbContext, int? FinancialAccountId, DateTime From_Date, DateTime To_Date)
        {
            var connection = _dbContext.Database.GetDbConnection();
            // The raw Dapper commands are given EF's current DbTransaction so they join it; when
            // no transaction is open this is null and each statement commits on its own.
            var transaction = _dbContext.Database.CurrentTransaction?.GetDbTransaction();

            var Q1 = "";
            if (FinancialAccountId == null)
            {
                var financialAccountRec = await _dbContext.FinancialAccounts.ToListAsync();
                foreach (var fAccount in financialAccountRec)
                {
                    // Rows are limited to the requested date span; the balance starts from the
                    // sum of the account's entries dated before it.
                    Q1 = @"
                           
                                
                                SET @b := (SELECT IFNULL(SUM(Amount), 0) FROM financialdetails WHERE IsDeleted = 0 AND DATE(CreatedAt) < @FromDate AND FinancialAccountId = @FinancialAccountId);
                                SET @ac := @FinancialAccountId;

                                UPDATE financialdetails
                                    JOIN (
                                        SELECT
                                            fd.Id,
                                            fd.FinancialAccountId,
                                            fd.CreatedAt,
                                            @b := IF(
                                                @ac = fd.FinancialAccountId,
                                                @b + fd.Amount,
                                                fd.Amount
                                            ) AS balance,
                                            @ac := fd.FinancialAccountId AS current_FinancialAccountId
                                        FROM (
                                            SELECT Id, FinancialAccountId, CreatedAt, Amount
                                            FROM financialdetails
                                            WHERE IsDeleted = 0 AND DATE(CreatedAt) BETWEEN @FromDate AND @ToDate AND FinancialAccountId = @FinancialAccountId
                                            ORDER BY FinancialAccountId, Id
                                        ) AS fd
                                    ) AS calc
                                    ON calc.Id = financialdetails.Id
                                SET 
                                    financialdetails.FinancialAccountRemain = (calc.balance * -1)


                            ";

                    var q1Parameters = new
                    {
                        FromDate = From_Date.Date,
                        ToDate = To_Date.Date,
                        FinancialAccountId = fAccount.Id
                    };

                    // Running the batch again gives the same result, because the two SET
                    // statements at its top reset @b and @ac before the UPDATE.
                    await connection.ExecuteAsync(Q1, q1Parameters, transaction);



                    await connection.ExecuteAsync(Q1, q1Parameters, transaction);
                }
            }
            else
            {
                // Single-account branch. Unlike the loop above, its UPDATE also carries an outer
                // WHERE on FinancialAccountId.
                var id = FinancialAccountId.Value;

                // The running balance relies on MySQL user variables evaluated row by row in the
                // inner ORDER BY FinancialAccountId, Id; the stored remain is the negated
                // cumulative sum, so amounts 100, -30, 50 give remains -100, -70, -120. As above,
                // the sum starts from the entries dated before the span.
                Q1 = @"
                           
                                SET @b := (SELECT IFNULL(SUM(Amount), 0) FROM financialdetails WHERE IsDeleted = 0 AND DATE(CreatedAt) < @FromDate AND FinancialAccountId = @FinancialAccountId);
                                SET @ac := @FinancialAccountId;

                                UPDATE financialdetails
                                    JOIN (
                                        SELECT
                                            fd.Id,
                                            fd.FinancialAccountId,
                                            fd.CreatedAt,
                                            @b := IF(
                                                @ac = fd.FinancialAccountId,
                                                @b + fd.Amount,
                                                fd.Amount
                                            ) AS balance,
                                            @ac := fd.FinancialAccountId AS current_FinancialAccountId
                                        FROM (
                                            SELECT Id, FinancialAccountId, CreatedAt, Amount
                                            FROM financialdetails
                                            WHERE IsDeleted = 0 AND DATE(CreatedAt) BETWEEN @FromDate AND @ToDate AND FinancialAccountId = @FinancialAccountId
                                            ORDER BY FinancialAccountId, Id
                                        ) AS fd
                                    ) AS calc
                                    ON calc.Id = financialdetails.Id
                                SET 
                                    financialdetails.FinancialAccountRemain = (calc.balance * -1)
                                WHERE 
                                    financialdetails.FinancialAccountId = @FinancialAccountId
                            ";

                // @ac starts as the account id and every row belongs to that account, so the IF
                // always adds to @b. For example, with an earlier sum of 200 and amounts 100 and
                // -30, @b becomes 300 and then 270, and the remains written are -300 and -270.
                // Rows are accumulated in Id order, not CreatedAt order.
                var q1Parameters = new { FromDate = From_Date.Date, ToDate = To_Date.Date, FinancialAccountId = id };

                await connection.ExecuteAsync(Q1, q1Parameters, transaction);



                // The second run recomputes the same balances, since @b and @ac are reset at the
                // start of the batch.
                await connection.ExecuteAsync(Q1, q1Parameters, transaction);
            }


            // 0 tells Q2's IF to update all accounts instead of one, so after the loop over every
            // account the totals are refreshed in one statement.
            if (FinancialAccountId == null)
                FinancialAccountId = 0;
            // The account total is the negated sum of non-deleted entries, matching the sign used
            // for FinancialAccountRemain; only accounts whose stored Remain changes are updated, and
            // their SyncedAt is cleared.
            var Q2 = @"
                    UPDATE financialaccounts AS a
                    JOIN
                        (
                            SELECT
                                SUM(financialdetails.Amount) AS sum_amount,
                                financialaccounts.Id
                            FROM
                                financialaccounts
                                LEFT JOIN financialdetails ON (financialaccounts.Id = financialdetails.FinancialAccountId AND financialdetails.IsDeleted = 0)
                            GROUP BY
                                financialaccounts.Id
                        ) AS p ON (a.Id = p.Id)
                    SET 
                        a.Remain = IFNULL(p.sum_amount,0) * -1 ,
                        a.SyncedAt = NULL
                    WHERE 
                        IF(@FinancialAccountId = 0 , 0=0 , a.Id = @FinancialAccountId ) AND a.Remain <> IFNULL(p.sum_amount,0) * -1";



            // The LEFT JOIN keeps accounts that have no live entries; their sum is NULL, and
            // IFNULL turns it into a Remain of 0.
            await connection.ExecuteAsync(Q2, new { FinancialAccountId }, transaction);



            // A repeat of Q2 changes no rows, because its WHERE skips accounts whose Remain
            // already equals the negated sum.
            await connection.ExecuteAsync(Q2, new { FinancialAccountId }, transaction);

            // The result is always 0, whatever the number of rows updated.
            return 0;
        }

        /// <summary>
        /// Rewrites OppositeRemain as a running sum for entries in the date span, for one customer
        /// or for all customers, and then refreshes Remain on customers. Unlike the account repair,
        /// there is no sign flip.
        /// </summary>
        protected async Task<int> BaseFinancialOppositeRepair(ApplicationDbContext _dbContext, Guid? OppositeUId, DateTime From_Date, DateTime To_Date)
        {
            var connection = _dbContext.Database.GetDbConnection();
            var transaction = _dbContext.Database.CurrentTransaction?.GetDbTransaction();

            if (OppositeUId == null)
            {
                // Resets the session variables. The derived table c in the query also sets them
                // again, so the first row always sees @ac = '' and starts a new balance.
                await connection.ExecuteAsync("SET @b = 0, @ac = '';", null, transaction);



                // Rows are ordered by OppositeUId, then CreatedAt, then Id. When the customer
                // changes, @b restarts from the sum of that customer's live entries on earlier
                // days; otherwise it keeps adding. For example, an earlier sum of 50 followed by
                // amounts 20 and -10 gives remains of 70 and 60. Entries with no OppositeUId are
                // left untouched.
                var query = @"
                           
                                UPDATE
                                  financialdetails
                                  JOIN
                                    (SELECT
                                      pprr.Id,
                                      @b := IF(@ac <> CONVERT(pprr.OppositeUId USING utf8mb4),
                                        IFNULL(
                                          (SELECT
                                            SUM(amount)
                                          FROM
                                            financialdetails
                                          WHERE 
		                                    financialdetails.IsDeleted = 0
		                                    AND financialdetails.OppositeUId = pprr.OppositeUId
                                            AND DATE(financialdetails.CreatedAt) < DATE(pprr.CreatedAt)
                                            ),
                                          0
                                        ),
                                        @b
                                      ) + pprr.Amount AS balance,
                                      @ac := pprr.OppositeUId
                                    FROM
                                      financialdetails pprr,
                                      (SELECT
                                        @b := 0,
                                        @ac := '') c
                                        WHERE DATE(pprr.CreatedAt) >= @FromDate AND DATE(pprr.CreatedAt) <= @ToDate AND pprr.IsDeleted = 0 AND pprr.OppositeUId IS NOT NULL
                                        ORDER BY pprr.OppositeUId,pprr.CreatedAt,pprr.Id
                                    ) a
                                    ON (a.Id = financialdetails.Id) 
                                    SET 
	                                financialdetails.OppositeRemain = IFNULL(a.balance, 0),
	                                financialdetails.SyncedAt = NULL
                                

                            ";
                await connection.ExecuteAsync(query, new { FromDate = From_Date.Date, ToDate = To_Date.Date }, transaction);
            }
            else
            {
                // Single-customer branch. Its rows are ordered by Id only, so entries are
                // accumulated in Id order rather than by CreatedAt.
                var mOppositeUId = OppositeUId.Value;

                await connection.ExecuteAsync("SET @b = 0, @ac = '';", null, transaction);



                // Only the first row takes the IF's opening branch, summing live entries dated
                // before that row's day. Since no live entry of this customer lies in the span
                // before that row, this equals the sum of entries before @FromDate.
                var query = @"
                           
                                UPDATE
                                  financialdetails
                                  JOIN
                                    (SELECT
                                      pprr.Id,
                                      @b := IF(@ac <> CONVERT(pprr.OppositeUId USING utf8mb4),
                                        IFNULL(
                                          (SELECT
                                            SUM(amount)
                                          FROM
                                            financialdetails
                                          WHERE 
		                                    financialdetails.IsDeleted = 0
		                                    AND financialdetails.OppositeUId = pprr.OppositeUId
                                            AND DATE(financialdetails.CreatedAt) < DATE(pprr.CreatedAt)
                                            AND financialdetails.OppositeUId = @OppositeUId
                                            ),
                                          0
                                        ),
                                        @b
                                      ) + pprr.Amount AS balance,
                                      @ac := pprr.OppositeUId
                                    FROM
                                      financialdetails pprr,
                                      (SELECT
                                        @b := 0,
                                        @ac := '') c
                                        WHERE pprr.OppositeUId = @OppositeUId AND DATE(pprr.CreatedAt) >= @FromDate AND DATE(pprr.CreatedAt) <= @ToDate AND pprr.IsDeleted = 0
                                        ORDER BY pprr.Id
                                    ) a
                                    ON (a.Id = financialdetails.Id) 
                                    SET 
	                                financialdetails.OppositeRemain = IFNULL(a.balance, 0),
	                                financialdetails.SyncedAt = NULL
                                

                            ";
                // The Guid is passed in its string form for comparison with the OppositeUId column
                // in SQL.
                var queryParameters = new
                {
                    OppositeUId = mOppositeUId.ToString(),
                    FromDate = From_Date.Date,
                    ToDate = To_Date.Date
                };
                await connection.ExecuteAsync(query, queryParameters, transaction);
            }




            // Customer Remain is the plain sum of non-deleted amounts, without the sign flip used
            // for accounts; the LEFT JOIN sets customers with no entries to zero. Only rows with
            // CustomerStatus 1 are refreshed, and only those whose stored (whole) Remain changes; their
            // SyncedAt is cleared.
            var query2 = $"UPDATE customers a " +
                            $"LEFT OUTER JOIN(" +
                                            $"SELECT" +
		                                        $"\r\n\t\t\t\t\t\tSUM(financialdetails.Amount) AS Amount," +
		                                        $"\r\n\t\t\t\t\t\tfinancialdetails.OppositeUId" +
	                                        $"\r\n\t\t\t\t\t" +
	                                            $"\r\n\t\t\t\t\tFROM" +
		                                        $"\r\n\t\t\t\t\tfinancialdetails" +
                                            $"\r\n                                            WHERE " +
		                                        $"\r\n\t\t\t\t\t\tfinancialdetails.IsDeleted = 0" +
	                                        $"\r\n\t\t\t\t\tGROUP BY" +
		                                        $"\r\n\t\t\t\t\t\tfinancialdetails.OppositeUId) p ON (p.OppositeUId = a.UId)" +
	$"\r\n\t\t" +
	                    $"\r\n\t\t\t    SET " +
                                $"a.Remain=IFNULL(p.Amount,0)," +
                                $"a.SyncedAt = NULL " +
                            $"WHERE" +
		$"\r\n\t\t                        a.CustomerStatus = 1 AND a.Remain <> ROUND(IFNULL(p.Amount,0))";



            // query2 is not limited to OppositeUId, so after either branch every customer with
            // CustomerStatus 1 is checked, and those whose Remain differs from the rounded sum are
            // rewritten.
            await connection.ExecuteAsync(query2, new { }, transaction);

            // Like the account repair, this always returns 0.
            return 0;
        }
        #endregion execute

    }
}
