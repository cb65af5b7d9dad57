/*
 * Lets the user pick which DataGrid columns are shown. The constructor wraps each given column in
 * a ColumnViewModel that holds its header text, whether it is currently visible, and the column
 * itself. The window binds to itself, and the accept handler writes each IsVisible flag back onto
 * its column before closing.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace TozinProject.Views.ExtraView
{
    /// <summary>
    /// Interaction logic for DataGridColumnsSettingsDialog.xaml
    /// </summary>
    public partial class DataGridColumnsSettingsDialog : Window
    {
        public ObservableCollection<ColumnViewModel> Columns { get; set; }

        public DataGridColumnsSettingsDialog(ObservableCollection<DataGridColumn> columns)
        {
            InitializeComponent();

            Columns = new ObservableCollection<ColumnViewModel>();
            foreach (var column in columns)
            {
                Columns.Add(new ColumnViewModel
                {
                    Header = column.Header?.ToString(),
                    IsVisible = column.Visibility == Visibility.Visible,
                    Column = column
                });
            }

            // The window is its own data context, so bindings in its XAML resolve against this
            // instance and its Columns collection.
            DataContext = this;
        }

        private void BtnAccept_Click(object sender, RoutedEventArgs e)
        {
            foreach (var columnVm in Columns)
            {
                if (columnVm.Column != null)
                {
                    // An unchecked column becomes Collapsed, not Hidden, so it also gives up its
                    // space in the grid.
                    columnVm.Column.Visibility = columnVm.IsVisible ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            Close();
        }
    }

    public class ColumnViewModel
    {
        public string Header { get; set; }
        public bool IsVisible { get; set; }
        public DataGridColumn Column { get; set; }
    }
}
