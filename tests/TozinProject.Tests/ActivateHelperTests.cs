/*
 * Checks ActivateHelper.IsActive against the shipped trial settings: with the shipped serials the
 * program stays active below the record limit and stops at it and past it, so the test expects a
 * limit of 10. Other serials, even with fewer records, fail, and so does an empty limit.
 */
using TozinProject.Helpers;

namespace TozinProject.Tests;

public class ActivateHelperTests
{
    [Fact]
    public void TrialEndsAtMaxTozinRecordAndNoSerialPassesIt()
    {
        // As MainWindow reads them from the shipped settings.
        long eserial = Convert.ToInt64(AppConfiguration.GetSetting("Activator:Eserial", "1"));
        string tempSerial = AppConfiguration.GetSetting("Activator:TempSerial", "0000000000");
        string max = AppConfiguration.GetSetting("Activator:MaxTozinRecord", "10");

        Assert.True(new ActivateHelper(eserial, tempSerial, max, 9).IsActive());
        Assert.False(new ActivateHelper(eserial, tempSerial, max, 10).IsActive());
        Assert.False(new ActivateHelper(eserial, tempSerial, max, 11).IsActive());
        Assert.False(new ActivateHelper(long.MaxValue, "9999999999", max, 10).IsActive());
        Assert.False(new ActivateHelper(123456789, "A1B2C3D4E5", max, 500).IsActive());
        // An empty limit string counts as no trial at all, even with zero records.
        Assert.False(new ActivateHelper(eserial, tempSerial, "", 0).IsActive());
    }
}
