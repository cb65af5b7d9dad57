/*
 * Records, soft-deletes and reads the audit history of weighing records (Tozin rows) through
 * Entity Framework. InsertOrUpdateTozin looks for an existing row by EmptyId plus one of three
 * full-side ids. If none is found it inserts a new row numbered after the highest TozinRow;
 * otherwise it updates the found row. Either path may first raise a Report's running ReportRow
 * counter and save it. DeleteTozin checks permissions for the row's form type, removes linked
 * financial details by group, flags the row deleted and logs before/after JSON in one transaction,
 * and GetLogTozin turns that log into a two-table DataSet.
 */
using System.Data;
using System.Windows;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;
using TozinProject.Common;
using TozinProject.Data;
using TozinProject.Models;
using TozinProject.Models.Financial;
using TozinProject.UseCases.Financial;
using TozinProject.UseCases.MyLog;

namespace TozinProject.UseCases.Weighing;

public class Tozin
{
    /// <summary>
    /// Works on the caller's context and saves each step with its own SaveChanges call, so a
    /// report-counter increment stays saved even if the later Tozin save fails, unless the caller
    /// has a transaction open.
    /// </summary>
    public async Task<int> InsertOrUpdateTozin(ApplicationDbContext _dbContext,int? tozinMyFullId, TozinMyFullType? tozinMyFullType,
        int? EmptyId,
        int MachinId, string? Comment,
        string? WorkShop, int UserId, Guid? ReportId, TozinFormType tozinFormType,
       List<int>? receiptFinancialDetailIds = null)
    {

        int? fullId = null;
        int? fullSpecialId = null;
        int? betonId = null;

        Models.Tozin? Row_Tozin;
        // Exactly one of fullId, fullSpecialId and betonId gets tozinMyFullId; the other two stay
        // null. A null or unlisted type leaves Row_Tozin null, so a new row is inserted with all
        // three links null.
        switch (tozinMyFullType)
        {
            case TozinMyFullType.Full:
                Row_Tozin = await _dbContext.Tozins.FirstOrDefaultAsync(t =>t.EmptyId==EmptyId &&  t.FullId == tozinMyFullId);
                fullId = tozinMyFullId;
                break;
            case TozinMyFullType.FullSpecial:
                Row_Tozin = await _dbContext.Tozins.FirstOrDefaultAsync(t => t.EmptyId == EmptyId && t.FullSpecialId == tozinMyFullId);
                fullSpecialId = tozinMyFullId;
                break;
            case TozinMyFullType.Beton:
                Row_Tozin = await _dbContext.Tozins.FirstOrDefaultAsync(t => t.EmptyId == EmptyId && t.BetonId == tozinMyFullId);
                betonId = tozinMyFullId;
                break;
            default:
                Row_Tozin = null;
                break;
        }

        if (Row_Tozin == null)
        {
            // New rows are numbered one past the current maximum: a highest TozinRow of 41 gives
            // 42, and an empty table gives 0, so the first row is 1.
            int MaxTozinRow = await GetLastTozinRow(_dbContext);
            MaxTozinRow += 1;
            int? ReportRow = null;
            if (ReportId != null)
            {
                var MyReport = await _dbContext.Reports.FirstOrDefaultAsync(r => r.Id == ReportId);
                // Takes the report's next row number and stores it back on the report. A report at
                // 7 gives this Tozin ReportRow 8 and the report becomes 8.
                ReportRow = MyReport.ReportRow + 1;
                MyReport.ReportRow = ReportRow.GetValueOrDefault();
                _dbContext.SaveChanges();
            }

            string? receiptIdsJson = null;
            // A null or empty list is stored as null rather than "[]"; otherwise the ids are kept
            // as a JSON array string.
            if (receiptFinancialDetailIds != null && receiptFinancialDetailIds.Count > 0)
                receiptIdsJson = System.Text.Json.JsonSerializer.Serialize(receiptFinancialDetailIds);

            var mTozin = new Models.Tozin
            {
                TozinRow = MaxTozinRow,
                FullId = fullId,
                FullSpecialId = fullSpecialId,
                BetonId = betonId,
                EmptyId = EmptyId,
                MachinId = MachinId,
                Comment = Comment?.Trim(),
                Workshop = WorkShop?.Trim(),
                UserId = UserId,
                ReportId = ReportId,
                ReportRow = ReportRow,
                TozinFormType = tozinFormType,
                ReceiptFinancialDetailIds = receiptIdsJson
            };
            _dbContext.Tozins.Add(mTozin);
            await _dbContext.SaveChangesAsync();
            return mTozin.Id;

        }

        // On update the existing ReportRow is kept unless a report is assigned for the first time
        // or the row moves to a different non-null report. Then a fresh number is taken from that
        // report's counter. If the new ReportId is null, the old ReportRow value stays on the row.
        int? updatedReportRow;
        {
            int tozinId = Row_Tozin.Id;
            Models.Tozin? storedTozin = await _dbContext.Tozins.FirstOrDefaultAsync(r => r.Id == tozinId);
            updatedReportRow = storedTozin.ReportRow;

            if (storedTozin.ReportId == null)
            {
                if (ReportId != null)
                {
                    var MyReport = await _dbContext.Reports.FirstOrDefaultAsync(r => r.Id == ReportId);
                    updatedReportRow = MyReport.ReportRow + 1;
                    MyReport.ReportRow = updatedReportRow.GetValueOrDefault();
                    _dbContext.Reports.Update(MyReport);
                    await _dbContext.SaveChangesAsync();
                }
            }
            else
            {
                if (storedTozin.ReportId != ReportId)
                {
                    if (ReportId != null)
                    {
                        var MyReport = await _dbContext.Reports.FirstOrDefaultAsync(r => r.Id == ReportId);
                        updatedReportRow = MyReport.ReportRow + 1;
                        MyReport.ReportRow = updatedReportRow.GetValueOrDefault();
                        _dbContext.Reports.Update(MyReport);
                        await _dbContext.SaveChangesAsync();
                    }
                }
            }
        }

        // Overwrites all three full-side links, so switching type clears the others. Comment and
        // WorkShop are stored as given, without the trimming done on insert. TozinRow,
        // TozinFormType and ReceiptFinancialDetailIds are not changed here.
        Row_Tozin.FullId = fullId;
        Row_Tozin.FullSpecialId = fullSpecialId;
        Row_Tozin.BetonId = betonId;
        Row_Tozin.EmptyId = EmptyId;
        Row_Tozin.MachinId = MachinId;
        Row_Tozin.Comment = Comment;
        Row_Tozin.Workshop = WorkShop;
        Row_Tozin.UserId = UserId;
        Row_Tozin.ReportId = ReportId;
        Row_Tozin.ReportRow = updatedReportRow;
        _dbContext.Tozins.Update(Row_Tozin);
        await _dbContext.SaveChangesAsync();

        return Row_Tozin.Id;
    }


    /// <summary>
    /// The cast to int? makes MaxAsync return null on an empty table instead of throwing, and that
    /// case is turned into 0.
    /// </summary>
    private async Task<int> GetLastTozinRow(ApplicationDbContext _dbContext)
    {
        var returnRow = 0;
        var lastrow = await _dbContext.Tozins.MaxAsync(e => (int?)e.TozinRow);
        if (lastrow != null)
        {
            returnRow = lastrow.Value;
        }
        return returnRow;
    }

    /// <summary>
    /// Uses its own context and transaction, so the financial cleanup, soft delete and log entry
    /// commit together or not at all.
    /// </summary>
    public async Task<bool> DeleteTozin(int tozinId)
    {
        using var _dbContext = new ApplicationDbContext();
        using var transaction = await _dbContext.Database.BeginTransactionAsync();
        try
        {
            var mTozin = await _dbContext.Tozins
                .Include(r => r.FinancialDetail)
                .FirstOrDefaultAsync(t => t.Id == tozinId);

            if (mTozin == null)
            {
                throw new Exception("tozinId Not Valid");
            }

            switch (mTozin.TozinFormType)
        {
            case TozinFormType.Empty:
                // A user may delete if either the manager flag or the delete flag for this form
                // type is set. On denial a message is shown and false is returned; the transaction
                // is disposed without commit, and nothing has been changed yet. Form types not
                // listed skip the check.
                if ((AppConfiguration.myPermissions.ChkManager == false &&
                     AppConfiguration.myPermissions.ChkEmptyweightDelete == false))
                {

                    MessageBox.Show("شما دسترسی به حذف رکورد توزین خالی را ندارید");
                    return false;
                }
                break;
            case TozinFormType.Full:
                if ((AppConfiguration.myPermissions.ChkManager == false &&
                     AppConfiguration.myPermissions.ChkFullWeightDelete == false))
                {
                    MessageBox.Show("شما دسترسی به حذف رکورد پر را ندارید");
                    return false;
                }
                break;
            case TozinFormType.FullSpecial:
                if (AppConfiguration.myPermissions.ChkManager == false &&
                    AppConfiguration.myPermissions.ChkFullSpecialWeightDelete == false)
                {
                    MessageBox.Show("شما دسترسی به حذف رکورد پر ویژه را ندارید");
                    return false;
                }
                break;
            case TozinFormType.Beton:
                if (AppConfiguration.myPermissions.ChkManager == false &&
                    AppConfiguration.myPermissions.ChkBetonDelete == false)
                {
                    MessageBox.Show("شما دسترسی به حذف رکورد بتن را ندارید");
                    return false;
                }
                break;

            }
            var myLog = new MyLog.MyLog();
            // The before snapshot must be read before any change is saved, so the log can show the
            // record's prior state.
            string beforeDataJson = await myLog.GetBeforeJsonData(_dbContext, ActionTableNameLog.Tozin, tozinId);

            if (mTozin != null)
            {
                if (mTozin.FinancialDetailId != null)
                {
                    var myfinancial = await _dbContext.FinancialDetails.FirstOrDefaultAsync(t =>
                        t.Id == mTozin.FinancialDetailId);
                    if (myfinancial != null)
                    {
                        var myDetailRepair = new FinancialDetailRepair();
                        // Removes every financial detail sharing the linked detail's GroupId, not
                        // only the one referenced by the Tozin.
                        await myDetailRepair.DeleteFinancialDetailsByGroupId(_dbContext, myfinancial.GroupId);
                    }
                }

                // Soft delete: the row stays in the table with IsDeleted set, which lets the after
                // snapshot and later log reads still find it.
                mTozin.IsDeleted = true;
                await _dbContext.SaveChangesAsync();

                string afterDataJson = await myLog.GetAfterJsonData(_dbContext, ActionTableNameLog.Tozin, tozinId);
                await myLog.InsertLog(_dbContext, tozinId, ActionTableNameLog.Tozin, ActionLog.Delete, beforeDataJson, afterDataJson);
            }
            await transaction.CommitAsync();
            return true;
        }
        catch (Exception ex)
        {
            
            await transaction.RollbackAsync();
            // Rolls back all work in the transaction, then throws a new Exception carrying only
            // the message, so the original exception type and stack trace are not passed on.
            throw new Exception(ex.Message);

        }
    }



    /// <summary>
    /// Builds a DataSet of this record's parsed audit log. The missing-id check and the log query
    /// share one transaction that changes nothing.
    /// </summary>
    public async Task<DataSet> GetLogTozin(int tozinId)
    {
        var _dbContext = new ApplicationDbContext();
        using var transaction = await _dbContext.Database.BeginTransactionAsync();
        try
        {
            var mTozin = await _dbContext.Tozins
                .Include(r => r.FinancialDetail)
                .FirstOrDefaultAsync(t => t.Id == tozinId);

            if (mTozin == null)
            {
                throw new Exception("tozinId Not Valid");
            }
            // Log entries are ordered by CreatedAt so the parser receives the record's changes in
            // chronological order. Enum and id columns are cast to int for RawLogRecord.
            var myLogs = _dbContext.MyLogs.Where(x => x.TableName == ActionTableNameLog.Tozin && x.RecordId == mTozin.Id).
            OrderBy(x => x.CreatedAt).
                Select(x => new RawLogRecord
                {
                    Id = x.Id,
                    TableName = (int)x.TableName,
                    RecordId = (int)x.RecordId,
                    Action = (int)x.Action,
                    Data = x.Data,
                    UserId = x.UserId,
                    CreatedAt = x.CreatedAt
                }).
                ToList();
            var (headers, changes) = AuditLogParser.Parse(myLogs);
            // Table names are fixed so callers can find the tables by name in the returned
            // DataSet.
            headers.TableName = "Headers";
            changes.TableName = "Changes";
            var ds = new DataSet();
            ds.Tables.Add(headers);
            ds.Tables.Add(changes);
            await transaction.CommitAsync();
            return ds;
        }
        catch
        {

            await transaction.RollbackAsync();
            // Bare throw keeps the original exception and stack trace, unlike DeleteTozin.
            throw;

        }
    }


}
