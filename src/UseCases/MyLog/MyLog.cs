/*
 * Turns a weighing record and everything linked to it into a JSON snapshot, and stores a
 * before/after pair of such snapshots as one audit row. A caller takes a snapshot with
 * GetBeforeJsonData, makes its change, takes another with GetAfterJsonData, and then passes both
 * strings to InsertLog. Every method works on the ApplicationDbContext the caller passes in, and
 * InsertLog saves that context.
 */
using Microsoft.EntityFrameworkCore;
using System.Text.Json;
using System.Text.Json.Serialization;
using TozinProject.Common;
using TozinProject.Models;

namespace TozinProject.UseCases.MyLog
{
    public class MyLog
    {

        /// <summary>
        /// Same as GetAfterJsonData: both return the record's state at the moment of the call, so
        /// "before" and "after" depend only on when the caller takes each one.
        /// </summary>
        public async Task<string> GetBeforeJsonData(Data.ApplicationDbContext _dbContext, ActionTableNameLog actionTableNameLog, int recordId)
        {
            return await GetJsonData(_dbContext, actionTableNameLog, recordId);
        }

        public async Task<string> GetAfterJsonData(Data.ApplicationDbContext _dbContext, ActionTableNameLog actionTableNameLog, int recordId)
        {
            return await GetJsonData(_dbContext, actionTableNameLog, recordId);
        }

        /// <summary>
        /// Loads one Tozin with its user, machine, empty/full/special/concrete entries (with their
        /// customers and product), report, SMS and financial detail, and serializes the whole
        /// graph. FirstAsync throws when no row has recordId, so a missing record surfaces as an
        /// exception rather than an empty snapshot.
        /// </summary>
        private async Task<string> GetJsonData(Data.ApplicationDbContext _dbContext, ActionTableNameLog actionTableNameLog, int recordId)
        {

            string json = "";
            if (actionTableNameLog == ActionTableNameLog.Tozin)
            {
                // IgnoreCycles is needed because the included navigations can point back to
                // entities already in the graph; without it the serializer throws on the cycle
                // instead of leaving the repeated reference out.
                json = JsonSerializer.Serialize(await _dbContext.Tozins.Include(t => t.User)
                    .Include(t => t.Machin)
                    .Include(t => t.Empty)
                    .Include(t => t.Full)
                        .ThenInclude(f => f.Customer)
                    .Include(t => t.FullSpecial)
                        .ThenInclude(fs => fs.Customer)
                    .Include(t => t.FullSpecial)
                        .ThenInclude(fs => fs.Product)
                    .Include(t => t.Beton)
                        .ThenInclude(b => b.Customer)
                    .Include(t => t.Report)
                    .Include(t => t.Sms)
                    .Include(t => t.FinancialDetail)
                    .FirstAsync(x => x.Id == recordId), new JsonSerializerOptions
                    {
                        ReferenceHandler = ReferenceHandler.IgnoreCycles
                    });
            }
            else
            {
                // Only the Tozin table can be snapshotted; any other ActionTableNameLog value
                // fails here before any query runs.
                throw new Exception("ActionTableNameLog Not Valid");
            }

            return json;
        }

        /// <summary>
        /// Each string is parsed into a JsonDocument and embedded, so Data holds
        /// {"before":{...},"after":{...}} as nested objects rather than as two escaped strings.
        /// Parse throws on text that is not JSON, including an empty string, and then nothing is
        /// added. The method returns true once SaveChangesAsync finishes; a failure is thrown, not
        /// returned as false.
        /// </summary>
        public async Task<bool> InsertLog(Data.ApplicationDbContext _dbContext, int RecordId, ActionTableNameLog actionTableNameLog, ActionLog actionLog, string BeforeJsonData, string AfterJsonData)
        {
            using JsonDocument before = JsonDocument.Parse(BeforeJsonData), after = JsonDocument.Parse(AfterJsonData);
            _dbContext.MyLogs.Add(new Models.MyLog
            {
                RecordId = RecordId,
                Action = actionLog,
                TableName = actionTableNameLog,
                Data = JsonSerializer.Serialize(new
                {
                    before,
                    after
                }),
                UserId = Properties.Settings.Default.CurrentUserId,
                CreatedAt = DateTime.Now
            });

            await _dbContext.SaveChangesAsync();
            return true;
        }
    }
}
