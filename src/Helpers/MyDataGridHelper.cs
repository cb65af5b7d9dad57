using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using TozinProject.Common;
using TozinProject.Views.ExtraView;

namespace TozinProject.Helpers
{
    /// <summary>
    /// Shows a list in a DataGrid whose rows stay the T objects, and filters it from a search box
    /// (every property) and from the search window (one property per key).
    /// </summary>
    public class MyDataGridHelper<T> where T : class
    {
        private readonly DataGrid _grid;
        private readonly ICollectionView _view;
        private readonly PropertyInfo[] _properties = typeof(T).GetProperties();
        private string _allColumnsText = "";
        private Dictionary<string, string> _columnFilters = new Dictionary<string, string>();

        public MyDataGridHelper(DataGrid grid, List<T> data)
        {
            _grid = grid;
            _grid.IsReadOnly = true;
            // A grid without columns of its own gets one per property, headed and bound by the
            // property name, so the saved layouts and the search window's keys find them.
            if (_grid.Columns.Count == 0)
            {
                _grid.AutoGenerateColumns = false;
                foreach (var property in _properties)
                    _grid.Columns.Add(new DataGridTextColumn { Header = property.Name, Binding = new Binding(property.Name), SortMemberPath = property.Name });
            }
            _grid.ItemsSource = data;
            _view = CollectionViewSource.GetDefaultView(data);
            _view.Filter = item => Matches((T)item);
        }

        public void SetSearchTextBox(TextBox searchTextBox)
        {
            searchTextBox.TextChanged += (s, e) => ApplyFilterAllColumns(searchTextBox.Text);
        }

        public void ApplyFilterAllColumns(string text)
        {
            _allColumnsText = text?.Trim() ?? "";
            _view.Refresh();
        }

        public void showSearchWindow(TozinReportFormType tozinReportFormType)
        {
            var dialog = new FindGridDialog(new ObservableCollection<DataGridColumn>(_grid.Columns), tozinReportFormType)
            {
                Owner = Window.GetWindow(_grid),
                OnSearchChanged = filter =>
                {
                    _columnFilters = filter;
                    _view.Refresh();
                }
            };
            dialog.ShowDialog();
        }

        private bool Matches(T item)
        {
            if (_allColumnsText != "" && !_properties.Any(p => Contains(p.GetValue(item), _allColumnsText)))
                return false;

            foreach (var (propertyName, text) in _columnFilters)
            {
                // A key that names no property of T filters nothing out.
                var property = typeof(T).GetProperty(propertyName);
                if (property != null && !Contains(property.GetValue(item), text))
                    return false;
            }
            return true;
        }

        private static bool Contains(object? value, string text) =>
            (value?.ToString() ?? "").Contains(text, StringComparison.OrdinalIgnoreCase);
    }
}
