using System.Windows;

namespace TozinProject.Helpers;

/// <summary>
/// The trial and serial check: a copy without a valid serial may record up to MaxTozinRecord
/// weighings. No serial can be checked here, so none passes.
/// </summary>
public class ActivateHelper
{
    private readonly string _maxTozinRecord;
    private readonly uint _tozinCount;

    public ActivateHelper(long Eserial, string TempSerial, string MaxTozinRecord, uint TozinCount)
    {
        // Eserial and TempSerial are not kept: no serial can be checked here.
        _maxTozinRecord = MaxTozinRecord;
        _tozinCount = TozinCount;
    }

    /// <summary>
    /// True while the program may go on: fewer weighing records than the trial allows. An
    /// unreadable limit allows none.
    /// </summary>
    public bool IsActive()
    {
        return uint.TryParse(_maxTozinRecord, out uint maxTozinRecord) && _tozinCount < maxTozinRecord;
    }

    /// <summary>
    /// The caller ignores the result, so past the trial this tells the user and closes the program
    /// itself.
    /// </summary>
    public bool CheckActiveApp()
    {
        if (IsActive())
            return true;
        MessageBox.Show("مدت آزمایشی برنامه به پایان رسیده است؛ برای ادامه، برنامه را فعال کنید", "فعال سازی", MessageBoxButton.OK, MessageBoxImage.Warning);
        Application.Current.Shutdown();
        return false;
    }
}
