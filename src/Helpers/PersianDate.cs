using System.Globalization;

namespace TozinProject.Helpers;

/// <summary>
/// A Solar Hijri (Persian calendar) date and time, made from a Gregorian DateTime.
/// </summary>
public class PersianDate
{
    private static readonly PersianCalendar Calendar = new PersianCalendar();

    public PersianDate() : this(DateTime.Now) { }

    public PersianDate(DateTime date)
    {
        DateTime = date;
        Year = Calendar.GetYear(date);
        Month = Calendar.GetMonth(date);
        Day = Calendar.GetDayOfMonth(date);
    }

    public DateTime DateTime { get; }
    public int Year { get; }
    public int Month { get; }
    public int Day { get; }

    public static PersianDate Now => new PersianDate(DateTime.Now);

    public static PersianDate Parse(DateTime date) => new PersianDate(date);

    /// <summary>
    /// Reads a Gregorian date text such as "2024-03-20".
    /// </summary>
    public static PersianDate Parse(string date) => new PersianDate(DateTime.Parse(date, CultureInfo.InvariantCulture));

    /// <summary>
    /// yyyy, MM, dd, HH, mm and ss stand for the Persian year, month and day and the time of day.
    /// </summary>
    public string ToString(string format) => format
        .Replace("yyyy", Year.ToString("0000"))
        .Replace("MM", Month.ToString("00"))
        .Replace("dd", Day.ToString("00"))
        .Replace("HH", DateTime.Hour.ToString("00"))
        .Replace("mm", DateTime.Minute.ToString("00"))
        .Replace("ss", DateTime.Second.ToString("00"));

    public override string ToString() => ToString("yyyy/MM/dd HH:mm:ss");

    public string ToShortDateString() => ToString("yyyy/MM/dd");

    /// <summary>
    /// The weekday's Persian name and the date, for labels.
    /// </summary>
    public string DateToString(PersianDate date) =>
        new CultureInfo("fa-IR").DateTimeFormat.GetDayName(date.DateTime.DayOfWeek) + " " + date.ToShortDateString();
}

public static class PersianDateExtensions
{
    public static PersianDate Parse(this DateTime date) => PersianDate.Parse(date);
}
