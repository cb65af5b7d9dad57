/*
 * Wraps an existing WPF DataGrid and fills it from TozinColumn descriptors and a list of T items.
 * Headers can carry a filter text box, and an external box can act as a global search. SetColumns
 * turns each descriptor into a template column: its header is parsed from XAML and its cell is a
 * bound TextBlock. SetData puts the list behind a CollectionViewSource whose view the grid shows.
 * Header boxes exist only after WPF renders the headers, so they are found by walking the visual
 * tree and wired once each. Every text change installs one combined predicate on the view and
 * refreshes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace TozinProject.Controls
{
    /// <summary>
    /// A highly customizable DataGrid control with inline column filtering,
    /// global search, multi-select, double-click actions, and template columns.
    /// </summary>
    public class TozinDataGrid<T> where T : class
    {
        /// <summary>
        /// The wrapped grid is styled, hooked and filled in place rather than replaced.
        /// </summary>
        private readonly DataGrid _grid;
        /// <summary>
        /// Replaced on each SetData. Until then it has no source, so the filter step finds no view
        /// and skips.
        /// </summary>
        private System.Windows.Data.CollectionViewSource _cvs = new();
        /// <summary>
        /// The list last given to SetData, never null. TotalCount counts it regardless of filters.
        /// </summary>
        private List<T> _originalData = [];
        /// <summary>
        /// Filter text per column, keyed by the property name the header box carries in its Tag.
        /// Empty entries can remain but are ignored.
        /// </summary>
        private readonly Dictionary<string, string> _columnFilters = [];
        private string _globalFilter = "";
        private TextBox? _globalSearchBox;
        private List<TozinColumn> _columns = [];

        /// <summary>Raised when a row is double-clicked. Returns the selected entity.</summary>
        public event Action<T>? RowDoubleClicked;

        /// <summary>Raised when selection changes. Returns null if nothing selected.</summary>
        public event Action<T?>? SelectionChanged;

        // ─── Constructor ─────────────────────────────────────────────
        public TozinDataGrid(DataGrid dataGrid)
        {
            _grid = dataGrid;
            ApplyDefaultGridStyle();

            _grid.MouseDoubleClick += OnRowDoubleClick;
            _grid.SelectionChanged  += OnSelectionChanged;
            // Filter boxes appear only when headers are rendered, so every layout pass re-runs the
            // wire-up to catch boxes created later, such as after columns are rebuilt.
            _grid.LayoutUpdated += OnLayoutUpdated;
        }

        /// <summary>
        /// WireUpFilterBoxes runs on every layout pass, so this set records boxes that already have
        /// handlers. Without it the same handlers would be added again and each keystroke applied
        /// more than once.
        /// </summary>
        private readonly HashSet<TextBox> _wiredBoxes = [];
        // ─── Public API ──────────────────────────────────────────────

        /// <summary>Set columns and rebuilds the grid columns.</summary>
        public TozinDataGrid<T> SetColumns(IEnumerable<TozinColumn> columns)
        {
            _columns = columns.ToList();
            // Rebuilding columns creates new header templates and new, empty filter boxes, so the
            // old set of wired boxes must be dropped or the new ones would count as already wired,
            // and the old filter texts with them, or rows would stay hidden by filters no box shows.
            _wiredBoxes.Clear();
            _columnFilters.Clear();
            RebuildColumns();
            // With no data yet this does nothing. With data already set, it removes the effect of
            // the dropped filters at once.
            ApplyCombinedFilter();
            return this;
        }

        /// <summary>Set the data source. Call after SetColumns.</summary>
        public TozinDataGrid<T> SetData(List<T> data)
        {
            // A null list becomes an empty one, so TotalCount and the filter never see null.
            _originalData = data ?? [];
            // A new view is made for every list, so the predicate must be installed on it again
            // below. Column filter texts survive in _columnFilters and therefore still apply to
            // the new data.
            _cvs = new System.Windows.Data.CollectionViewSource { Source = _originalData };
            _grid.ItemsSource = _cvs.View;
            ApplyCombinedFilter();
            // BeginInvoke returns at once; the wire-up runs later from the dispatcher queue at
            // Render priority.
            ScheduleWireUp();
            return this;
        }

        /// <summary>Attach the global search TextBox control.</summary>
        public TozinDataGrid<T> SetGlobalSearchBox(TextBox searchBox)
        {
            // Unhooks the previous box so only one box drives _globalFilter. The new box's current
            // text does not filter until it next changes.
            if (_globalSearchBox != null)
                _globalSearchBox.TextChanged -= OnGlobalSearchChanged;

            _globalSearchBox = searchBox;
            _globalSearchBox.TextChanged += OnGlobalSearchChanged;
            return this;
        }

        /// <summary>Gets the currently selected entity (single select).</summary>
        public T? SelectedItem => _grid.SelectedItem as T;

        /// <summary>Gets all selected entities (multi-select support).</summary>
        public IEnumerable<T> SelectedItems => _grid.SelectedItems.Cast<T>();

        /// <summary>Current filtered count.</summary>
        public int FilteredCount
        {
            get
            {
                var view = _cvs.View;
                // Enumerates the filtered view item by item, so the cost grows with the data.
                // Returns 0 before SetData.
                return view == null ? 0 : view.Cast<object>().Count();
            }
        }

        /// <summary>Total data count (unfiltered).</summary>
        public int TotalCount => _originalData.Count;

        /// <summary>Clears all column filters and global search.</summary>
        public void ClearAllFilters()
        {
            _columnFilters.Clear();
            _globalFilter = "";

            // Setting Text raises TextChanged only if the text was not already empty. That re-runs
            // the filter through OnGlobalSearchChanged, and each header box below does the same
            // through its handler, which stores an empty entry.
            if (_globalSearchBox != null)
                _globalSearchBox.Text = "";

            // Clear the actual visible TextBoxes inside the DataGrid headers
            foreach (var tb in _wiredBoxes)
                tb.Text = "";

            // Covers the case where no text actually changed, so no handler ran and the cleared
            // fields would otherwise not reach the view.
            ApplyCombinedFilter();
        }

        /// <summary>Refresh the grid with new data.</summary>
        public void RefreshData(List<T> newData) => SetData(newData);

        // ─── Column Building ─────────────────────────────────────────

        private void RebuildColumns()
        {
            // Clearing first means each call fully replaces the columns rather than adding to
            // them.
            _grid.Columns.Clear();
            foreach (var col in _columns)
                _grid.Columns.Add(BuildDataGridColumn(col));
        }

        private DataGridTemplateColumn BuildDataGridColumn(TozinColumn col)
        {
            // Template columns have no binding the grid can sort by, so SortMemberPath names the
            // property used for sorting.
            var dgCol = new DataGridTemplateColumn
            {
                Header       = col.Header,
                Width        = col.Width,
                MinWidth     = col.MinWidth,
                MaxWidth     = col.MaxWidth,
                Visibility   = col.IsVisible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed,
                CanUserResize   = col.CanUserResize,
                CanUserSort     = col.CanUserSort,
                CanUserReorder  = col.CanUserReorder,
                SortMemberPath  = col.PropertyName,
                HeaderTemplate  = BuildHeaderTemplate(col)
            };

            dgCol.CellTemplate = BuildCellTemplate(col);
            return dgCol;
        }

        private DataTemplate BuildHeaderTemplate(TozinColumn col)
        {
            // Without a filter the header is only the title, leaving nothing for WireUpFilterBoxes
            // to find.
            if (!col.ShowColumnFilter)
            {
                // Plain header — no filter box
                var plainXaml = $"""
                <DataTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'>
                    <TextBlock Text='{EscapeXml(col.Header)}'
                               FontWeight='SemiBold'
                               TextAlignment='{col.TextAlignment}'
                               VerticalAlignment='Center'
                               Margin='4,0,4,0'/>
                </DataTemplate>
                """;
                // Header text goes through EscapeXml because it sits inside a quoted XAML
                // attribute; a header such as A&B would otherwise make Parse fail.
                return (DataTemplate)System.Windows.Markup.XamlReader.Parse(plainXaml);
            }

            // The TextBox is named PART_FilterBox so FindChild can locate it in each header. Its
            // Tag holds the property name that OnColumnFilterChanged uses as the filter key, and
            // TextAlignment is inserted by its enum name, e.g. Center.
            string headerXaml = $"""
            <DataTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'
                          xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>
                <StackPanel Orientation='Vertical' Margin='2,2,2,2'>
             
                    <TextBlock Text='{EscapeXml(col.Header)}'
                               FontWeight='SemiBold'
                               TextAlignment='{col.TextAlignment}'
                               Margin='2,0,2,2'/>
             
                    <Border Background='White'
                            BorderBrush='#AAAAAA'
                            BorderThickness='1'
                            CornerRadius='2'>
                        <TextBox x:Name='PART_FilterBox'
                                 Tag='{EscapeXml(col.PropertyName)}'
                                 Height='22'
                                 FontSize='11'
                                 FontWeight='Normal'
                                 BorderThickness='0'
                                 Background='Transparent'
                                 VerticalContentAlignment='Center'
                                 Padding='4,0,4,0'
                                 ToolTip='{EscapeXml(col.FilterPlaceholder)}'/>
                    </Border>
             
                </StackPanel>
            </DataTemplate>
            """;

            return (DataTemplate)System.Windows.Markup.XamlReader.Parse(headerXaml);
        }


        /// <summary>
        /// Fires after every layout pass, so the whole grid tree is walked often. _wiredBoxes
        /// reduces the work for boxes already wired to a lookup.
        /// </summary>
        private void OnLayoutUpdated(object? sender, EventArgs e)
        {
            WireUpFilterBoxes(); // ← works even if template wasn't ready at ScheduleWireUp time
        }

        private void ScheduleWireUp()
        {
            // Also run after rendering in case OnLayoutUpdated doesn't catch it
            _grid.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Render,
                new Action(WireUpFilterBoxes));
        }

        private void WireUpFilterBoxes()
        {
            foreach (var header in FindChildren<System.Windows.Controls.Primitives.DataGridColumnHeader>(_grid))
            {
                var tb = FindChild<TextBox>(header, "PART_FilterBox");
                // A box is wired once; later passes find it in _wiredBoxes and skip it.
                if (tb != null && !_wiredBoxes.Contains(tb))
                {
                    // Steal mouse before sort button sees it
                    tb.PreviewMouseDown += FilterBox_PreviewMouseDown;
                    // The left-button preview goes to the same handler, which again focuses the
                    // box and marks the event handled.
                    tb.PreviewMouseLeftButtonDown += FilterBox_PreviewMouseDown;
                    tb.TextChanged += OnColumnFilterChanged;
                    _wiredBoxes.Add(tb);
                }
            }
        }


        /// <summary>
        /// Marking the preview handled stops the routed mouse event before the header acts on it,
        /// so clicking the box does not sort the column. The box is focused explicitly so typing
        /// still goes into it.
        /// </summary>
        private void FilterBox_PreviewMouseDown(object? sender, MouseButtonEventArgs e)
        {
            if (sender is TextBox tb)
            {
                tb.Focus();
                e.Handled = true;
            }
        }

        private DataTemplate BuildCellTemplate(TozinColumn col)
        {
            // Cells are built with FrameworkElementFactory rather than XAML text, so bindings and
            // brushes are set as objects and need no escaping.
            var cellTextBlockFc = new FrameworkElementFactory(typeof(TextBlock));

            // The binding path is the column's property name, resolved against each row's item.
            // OneWay means values flow from the item to the cell only.
            var bind = new System.Windows.Data.Binding(col.PropertyName)
            {
                Mode = System.Windows.Data.BindingMode.OneWay
            };

            // StringFormat applies only when given; e.g. N0 shows 12345.6 as 12,346 under en-US
            // formatting.
            if (!string.IsNullOrEmpty(col.StringFormat))
                bind.StringFormat = col.StringFormat;

            cellTextBlockFc.SetBinding(TextBlock.TextProperty, bind);
            cellTextBlockFc.SetValue(TextBlock.TextAlignmentProperty, col.TextAlignment);
            cellTextBlockFc.SetValue(FrameworkElement.MarginProperty, new Thickness(4, 2, 4, 2));
            cellTextBlockFc.SetValue(FrameworkElement.VerticalAlignmentProperty, System.Windows.VerticalAlignment.Center);

            // A FontSize of 0 or less leaves the inherited size in place.
            if (col.FontSize > 0)
                cellTextBlockFc.SetValue(TextBlock.FontSizeProperty, col.FontSize);

            cellTextBlockFc.SetValue(TextBlock.FontWeightProperty, col.FontWeight);

            // A null CellForeground keeps the inherited brush, and a foreground selector below can
            // still override it per cell.
            if (col.CellForeground != null)
                cellTextBlockFc.SetValue(TextBlock.ForegroundProperty, col.CellForeground);

            // Conditional color via Loaded event on the cell's DataContext
            if (col.CellBackgroundSelector != null || col.CellForegroundSelector != null)
            {
                // Colours depend on each row's value, so they are set as each cell's TextBlock
                // loads rather than in the shared template.
                cellTextBlockFc.AddHandler(FrameworkElement.LoadedEvent,
                    new System.Windows.RoutedEventHandler((s, e) =>
                    {
                        if (s is not TextBlock tb) return;
                        if (tb.DataContext is not T entity) return;

                        // The value is read by reflection from the property the column names. If T
                        // has no such property, the selectors receive null.
                        var prop = typeof(T).GetProperty(col.PropertyName);
                        var value = prop?.GetValue(entity);

                        // Background — set directly on parent DataGridCell
                        if (col.CellBackgroundSelector != null)
                        {
                            var bg = col.CellBackgroundSelector(value);
                            // A null brush from a selector leaves the current colour unchanged.
                            if (bg != null)
                            {
                                // The background goes on the enclosing DataGridCell so the whole
                                // cell is coloured, not just the text area.
                                var cell = FindParent<System.Windows.Controls.DataGridCell>(tb);
                                if (cell is not null)
                                    cell.Background = bg;
                            }
                        }

                        // Foreground — set on TextBlock (text color)
                        if (col.CellForegroundSelector != null)
                        {
                            var fg = col.CellForegroundSelector(value);
                            if (fg != null)
                                tb.Foreground = fg;
                        }
                    }));
            }

            var cellTemplate = new System.Windows.DataTemplate();
            cellTemplate.VisualTree = cellTextBlockFc;
            return cellTemplate;
        }

        // ─── Filtering ───────────────────────────────────────────────

        private void ApplyCombinedFilter()
        {
            // No view exists before data is set, so there is nothing to filter.
            if (_cvs?.View == null) return;

            // Public properties are fetched once per call and reused for every item the predicate
            // checks.
            var props = typeof(T).GetProperties();

            // The predicate reads _globalFilter and _columnFilters when it runs, not when it was
            // made, so a later Refresh sees the current texts.
            _cvs.View.Filter = item =>
            {
                // Items that are not T are hidden.
                if (item is not T entity) return false;

                // Global filter
                if (!string.IsNullOrEmpty(_globalFilter))
                {
                    // An item passes if any public property's text contains the search, ignoring
                    // case; null values count as empty text. For example, the search ab matches an
                    // item whose Name is XABc.
                    bool match = props.Any(p =>
                        (p.GetValue(entity)?.ToString() ?? "")
                        .Contains(_globalFilter, StringComparison.OrdinalIgnoreCase));
                    if (!match) return false;
                }

                // Column filters
                foreach (var (column, filterText) in _columnFilters)
                {
                    // Every non-empty column filter must match its own property, so filters on two
                    // columns must both hold. Empty texts, as left by ClearAllFilters, are
                    // skipped.
                    if (string.IsNullOrEmpty(filterText)) continue;
                    var prop = typeof(T).GetProperty(column);
                    // A key that names no property of T is ignored rather than hiding rows.
                    if (prop == null) continue;

                    var val = prop.GetValue(entity)?.ToString() ?? "";
                    if (!val.Contains(filterText, StringComparison.OrdinalIgnoreCase))
                        return false;
                }

                return true;
            };

            // Refresh re-runs the predicate over the source list so the grid shows the new result
            // at once.
            _cvs.View.Refresh();
        }

        private void OnColumnFilterChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (sender is not TextBox tb) return;
            // The Tag set in the header XAML is the column's property name; a box without one is
            // ignored.
            var columnName = tb.Tag?.ToString() ?? "";
            if (string.IsNullOrEmpty(columnName)) return;

            _columnFilters[columnName] = tb.Text;
            ApplyCombinedFilter();

            // TextChanged is a bubbling routed event, and marking it handled keeps it from
            // handlers further up the tree.
            e.Handled = true;
        }

        private void OnGlobalSearchChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Reads from the attached box rather than the sender.
            _globalFilter = _globalSearchBox?.Text ?? "";
            ApplyCombinedFilter();
        }

        // ─── Events ──────────────────────────────────────────────────

        private void OnRowDoubleClick(object? sender, MouseButtonEventArgs e)
        {
            // Uses the current selection rather than what was clicked. A double-click anywhere on
            // the grid raises the event while a row is selected, and nothing happens when none is.
            if (_grid.SelectedItem is T entity)
                RowDoubleClicked?.Invoke(entity);
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Passes null when the selection is empty or is not a T.
            SelectionChanged?.Invoke(_grid.SelectedItem as T);
        }

        // ─── Style ───────────────────────────────────────────────────

        private void ApplyDefaultGridStyle()
        {
            // Without this, WPF would add its own column for every public property alongside those
            // from SetColumns.
            _grid.AutoGenerateColumns = false;
            _grid.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            System.Windows.Controls.ScrollViewer.SetHorizontalScrollBarVisibility(_grid, System.Windows.Controls.ScrollBarVisibility.Auto);
            _grid.CanUserResizeColumns = true;
        }

        /// <summary>
        /// Depth-first search below parent that returns the first element of the type whose Name
        /// matches, or null.
        /// </summary>
        private static TChild? FindChild<TChild>(System.Windows.DependencyObject? parent, string name)
            where TChild : System.Windows.FrameworkElement
        {
            if (parent is null) return null;

            int count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
                if (child is TChild result && result.Name == name)
                    return result;

                var found = FindChild<TChild>(child, name);
                if (found is not null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Yields every descendant of the type, depth-first and lazily, including ones nested
        /// inside an earlier match.
        /// </summary>
        private static IEnumerable<TChild> FindChildren<TChild>(System.Windows.DependencyObject? parent)
    where TChild : System.Windows.DependencyObject
        {
            if (parent is null) yield break;

            int count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
                if (child is TChild typed)
                    yield return typed;

                foreach (var result in FindChildren<TChild>(child))
                    yield return result;
            }
        }

        /// <summary>
        /// Walks visual parents upward and returns the nearest of the type, or null once the root
        /// is passed.
        /// </summary>
        private static TParent? FindParent<TParent>(System.Windows.DependencyObject child)
            where TParent : System.Windows.DependencyObject
        {
            var parent = System.Windows.Media.VisualTreeHelper.GetParent(child);
            while (parent is not null)
            {
                if (parent is TParent result) return result;
                parent = System.Windows.Media.VisualTreeHelper.GetParent(parent);
            }
            return null;
        }

        /// <summary>
        /// &amp; is replaced first so the ampersands added by later replacements are not escaped
        /// again; e.g. a&lt;b becomes a&amp;lt;b, not a&amp;amp;lt;b.
        /// </summary>
        private static string EscapeXml(string text)
            => text.Replace("&", "&amp;").Replace("<", "&lt;")
                   .Replace(">", "&gt;").Replace("\"", "&quot;")
                   .Replace("'", "&apos;");
    }
}
