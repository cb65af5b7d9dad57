using System;
using System.Windows;

namespace TozinProject.Views
{
    /// <summary>
    /// Asks for a date range; the caller reads myFromDateTime and myToDateTime when DialogResult is
    /// true.
    /// </summary>
    public partial class WinSelectedDate : Window
    {
        public WinSelectedDate(DateTime from, DateTime to)
        {
            InitializeComponent();
            myFromDateTime.setCurrentDateTime(from);
            myToDateTime.setCurrentDateTime(to);
        }

        private void BtnAccept_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
