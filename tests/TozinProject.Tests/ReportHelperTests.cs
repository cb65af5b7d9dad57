/*
 * Checks that GenerateDsReport turns a list of BetonDTO items into a DataSet whose Table1 has one
 * column per BetonDTO property and one row per item, copying set values and leaving unset nullable
 * ones as DBNull.
 */
using System.Data;
using TozinProject.DTOs.Responses.Weighing.Beton;
using TozinProject.Helpers;

namespace TozinProject.Tests;

[Collection("Database")]
public class ReportHelperTests
{
    [Fact]
    public void GenerateDsReportMakesTable1FromTheSelectedRowsAndColumnsAloneForNone()
    {
        var reportHelper = new ReportHelper();
        var selected = new List<BetonDTO>
        {
            new() { TozinId = 7, CustomerName = "مشتری", ReportRow = 3, Metraj = 6.5m },
            new() { TozinId = 8, Driver = "راننده" },
        };

        var table = reportHelper.GenerateDsReport(selected, new BetonDTO()).Tables["Table1"];

        Assert.Equal(typeof(BetonDTO).GetProperties().Length, table.Columns.Count);
        // ReportRow is typed int even though the second item leaves it unset, which then reads as
        // DBNull.
        Assert.Equal(typeof(int), table.Columns["ReportRow"].DataType);
        Assert.Equal(new object[] { 7, 8 }, table.Rows.Cast<DataRow>().Select(r => r["TozinId"]));
        Assert.Equal("مشتری", table.Rows[0]["CustomerName"]);
        Assert.Equal(6.5m, table.Rows[0]["Metraj"]);
        Assert.Equal(3, table.Rows[0]["ReportRow"]);
        Assert.Equal(DBNull.Value, table.Rows[1]["ReportRow"]);
        Assert.Equal("راننده", table.Rows[1]["Driver"]);

        // An empty list still yields the full set of columns, just with no rows.
        var empty = reportHelper.GenerateDsReport(new List<BetonDTO>(), new BetonDTO()).Tables["Table1"];
        Assert.Equal(table.Columns.Count, empty.Columns.Count);
        Assert.Empty(empty.Rows);
    }
}
