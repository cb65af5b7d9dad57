// Stand-in for the report program TozinProjectWinFormsPrint.exe that ReportHelper.StartWinFormsReportApp
// starts: it reads the PrintRequest JSON argument and jsonData.json from its own folder (where
// ReportHelper writes it) and, instead of previewing, printing or designing the .mrt template,
// writes a plain text rendering of the data set beside them, named after the template.
using System.Text;
using System.Text.Json;

if (args.Length == 0)
{
    Console.Error.WriteLine("usage: TozinProjectWinFormsPrint \"<PrintRequest JSON>\"");
    return 1;
}

var folder = AppContext.BaseDirectory;
using var request = JsonDocument.Parse(args[0]);
using var data = JsonDocument.Parse(File.ReadAllText(Path.Combine(folder, "jsonData.json")));
var root = request.RootElement;

string Text(JsonElement e) => e.ValueKind switch
{
    JsonValueKind.String => e.GetString()!,
    JsonValueKind.Null or JsonValueKind.Undefined => "",
    _ => e.ToString()
};
string Field(JsonElement e, params string[] path)
{
    foreach (var name in path)
        if (e.ValueKind != JsonValueKind.Object || !e.TryGetProperty(name, out e))
            return "";
    return Text(e);
}

var template = Field(root, "ReportLocation");
template = template[(template.LastIndexOfAny(['\\', '/']) + 1)..];
var output = new StringBuilder();
output.AppendLine($"Template: {template}");
output.AppendLine($"OpenDesign: {Field(root, "OpenDesign")}  ShowPrintPreview: {Field(root, "ShowPrintPreview")}");
output.AppendLine($"Company: {Field(root, "DataVariables", "CompanyInfo", "Name")}  User: {Field(root, "DataVariables", "User", "Name")}");
output.AppendLine($"Date: {Field(root, "DataVariables", "DateTime", "CurrentDate")} {Field(root, "DataVariables", "DateTime", "CurrentTime")}");
output.AppendLine($"From: {Field(root, "DataVariables", "DateTime", "FromDate")}  To: {Field(root, "DataVariables", "DateTime", "ToDate")}");
if (root.TryGetProperty("DataVariables", out var variables) && variables.ValueKind == JsonValueKind.Object
    && variables.TryGetProperty("ExtraVariables", out var extra) && extra.ValueKind == JsonValueKind.Array)
    foreach (var map in extra.EnumerateArray())
        foreach (var pair in map.EnumerateObject())
            output.AppendLine($"{pair.Name}: {Text(pair.Value)}");

// Newtonsoft writes a DataSet as {"Table1": [ {column: value, ...}, ... ], ...}.
foreach (var table in data.RootElement.EnumerateObject())
{
    var rows = table.Value.EnumerateArray().ToList();
    var columns = rows.SelectMany(r => r.EnumerateObject().Select(p => p.Name)).Distinct().ToList();
    output.AppendLine().AppendLine($"[{table.Name}] {rows.Count} rows");
    output.AppendLine(string.Join('\t', columns));
    foreach (var row in rows)
        output.AppendLine(string.Join('\t', columns.Select(c => row.TryGetProperty(c, out var v) ? Text(v) : "")));
}

var name = template == "" ? "report" : Path.GetFileNameWithoutExtension(template);
File.WriteAllText(Path.Combine(folder, name + ".txt"), output.ToString());
return 0;
