/*
 * Turns log rows into two DataTables for a history report: one header row per record, and one
 * change row per flattened field whose before and after values differ. Parse adds the header
 * first, then parses the JSON in Data and flattens its "before" and "after" objects into
 * path-to-text maps through the two Flatten overloads. It then compares the maps over the union of
 * their keys. The recursive Flatten walks objects and arrays, builds dotted and indexed paths, and
 * stores nulls, unquoted strings and raw text for every other value.
 */
using System.Data;
using System.Text.Json;
using TozinProject.Common;
using TozinProject.Helpers;

namespace TozinProject.UseCases.MyLog
{
    /// <summary>
    /// One mylogs row as read for the history report.
    /// </summary>
    public class RawLogRecord
    {
        public int Id { get; set; }
        public int TableName { get; set; }
        public int RecordId { get; set; }
        public int Action { get; set; }
        public string? Data { get; set; }
        public int UserId { get; set; }
        public DateTime CreatedAt { get; set; }
    }

    /// <summary>
    /// Turns log entries holding {"before":…,"after":…} snapshots into a header row per entry and a
    /// row per field whose value differs; nested fields are named by their path, e.g.
    /// "FullSpecial.Weight".
    /// </summary>
    public static class AuditLogParser
    {
        public static (DataTable headers, DataTable changes) Parse(List<RawLogRecord> records)
        {
            var headers = new DataTable();
            headers.Columns.Add("LogId", typeof(int));
            headers.Columns.Add("RecordId", typeof(int));
            headers.Columns.Add("Action", typeof(string));
            headers.Columns.Add("UserId", typeof(int));
            headers.Columns.Add("CreatedAt", typeof(DateTime));
            headers.Columns.Add("CreatedAtFa", typeof(string));

            var changes = new DataTable();
            changes.Columns.Add("LogId", typeof(int));
            changes.Columns.Add("Field", typeof(string));
            changes.Columns.Add("OldValue", typeof(string));
            changes.Columns.Add("NewValue", typeof(string));

            foreach (var record in records)
            {
                // The Action int is cast to ActionLog and shown by its name; a number with no
                // matching member shows as its digits. CreatedAt is stored twice, as a DateTime
                // and as text formatted through PersianDate.
                headers.Rows.Add(record.Id, record.RecordId, ((ActionLog)record.Action).ToString(), record.UserId,
                    record.CreatedAt, PersianDate.Parse(record.CreatedAt).ToString("yyyy-MM-dd HH:mm:ss"));
                // The header row is already added at this point, so a record with null or empty
                // Data still appears in headers but adds no change rows.
                if (string.IsNullOrEmpty(record.Data))
                    continue;

                // Data must be an object that has both "before" and "after". A parse error, or a
                // missing property in GetProperty, throws out of Parse. The using disposes each
                // document at the end of its iteration.
                using var document = JsonDocument.Parse(record.Data);
                var before = Flatten(document.RootElement.GetProperty("before"));
                var after = Flatten(document.RootElement.GetProperty("after"));
                // Union yields each path once, so a field present in only one snapshot is compared
                // with null: before {"Weight":5} and after {} give the row Weight, "5", null.
                foreach (var field in before.Keys.Union(after.Keys))
                {
                    // TryGetValue leaves the value null for a missing key, so a missing field and
                    // a JSON null compare as equal.
                    before.TryGetValue(field, out var oldValue);
                    after.TryGetValue(field, out var newValue);
                    // The comparison is by string value, and numbers are compared as raw text, so
                    // 5 and 5.0 count as a change.
                    if (oldValue != newValue)
                        changes.Rows.Add(record.Id, field, oldValue, newValue);
                }
            }
            return (headers, changes);
        }

        /// <summary>
        /// Starts at the empty path, so a scalar root would be stored under the key "".
        /// </summary>
        private static Dictionary<string, string?> Flatten(JsonElement element)
        {
            var values = new Dictionary<string, string?>();
            Flatten(element, "", values);
            return values;
        }

        private static void Flatten(JsonElement element, string path, Dictionary<string, string?> values)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    foreach (var property in element.EnumerateObject())
                        Flatten(property.Value, path == "" ? property.Name : path + "." + property.Name, values);
                    break;
                case JsonValueKind.Array:
                    // Items get index suffixes, so {"Ids":[4,7]} gives "Ids[0]" and "Ids[1]". An
                    // empty array or object adds no key.
                    int i = 0;
                    foreach (var item in element.EnumerateArray())
                        Flatten(item, $"{path}[{i++}]", values);
                    break;
                case JsonValueKind.Null:
                    values[path] = null;
                    break;
                case JsonValueKind.String:
                    values[path] = element.GetString();
                    break;
                default:
                    // Numbers, true and false keep their raw JSON text: 12.50 stays "12.50" and
                    // true becomes "true".
                    values[path] = element.GetRawText();
                    break;
            }
        }
    }
}
