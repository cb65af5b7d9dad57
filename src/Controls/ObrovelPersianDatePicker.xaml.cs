using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using TozinProject.Helpers;

namespace TozinProject.Controls
{
    /// <summary>
    /// A Solar Hijri date (yyyy/MM/dd) and time (HH:mm) picker holding a Gregorian DateTime; it
    /// starts at now. Text that does not read as a date or time is put back to the last value.
    /// </summary>
    public partial class ObrovelPersianDatePicker : UserControl
    {
        private static readonly PersianCalendar Calendar = new PersianCalendar();
        private DateTime _value;

        public ObrovelPersianDatePicker()
        {
            InitializeComponent();
            setCurrentDateTime(DateTime.Now);
        }

        public void setCurrentDateTime(DateTime dateTime)
        {
            _value = dateTime;
            TxtDate.Text = PersianDate.Parse(dateTime).ToString("yyyy/MM/dd");
            TxtTime.Text = dateTime.ToString("HH:mm");
        }

        public DateTime getMiladiDateTime()
        {
            ReadText();
            return _value;
        }

        public string getShamsiDateString()
        {
            ReadText();
            return PersianDate.Parse(_value).ToString("yyyy/MM/dd");
        }

        private void Txt_LostFocus(object sender, RoutedEventArgs e)
        {
            ReadText();
        }

        private void ReadText()
        {
            var date = TxtDate.Text.Trim().Split('/', '-');
            var time = TxtTime.Text.Trim().Split(':');
            try
            {
                var read = Calendar.ToDateTime(int.Parse(date[0]), int.Parse(date[1]), int.Parse(date[2]),
                    int.Parse(time[0]), time.Length > 1 ? int.Parse(time[1]) : 0, 0, 0);
                // Unchanged text keeps the seconds of the value it shows (23:59:59 ends a range).
                if (read != _value.Date.AddHours(_value.Hour).AddMinutes(_value.Minute))
                    _value = read;
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is IndexOutOfRangeException || ex is ArgumentOutOfRangeException)
            {
            }
            setCurrentDateTime(_value);
        }
    }
}
