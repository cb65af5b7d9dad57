/*
 * Builds a searchable multi-column drop-down as a WPF user control: a text box filters a data grid
 * shown in a popup. Assigning ItemsSource copies the items into a list and builds one text column
 * per public property of the first item, with visibility, header, width and format taken from
 * DisplayColumns. Typing restarts a 300 ms timer, and its tick fills the grid with the items whose
 * property text contains the input, opening the popup only when something matches. Arrow keys,
 * Enter and mouse clicks pick a row through SelectItem_MouseOrEnter, which stores the item and
 * writes its display text back into the box. Callers read the result with SelectedItem() and
 * preselect by Id with setSelectedItem.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace TozinProject.Controls
{
    public partial class SelbebexMultiColumnComboBox : UserControl
    {
        /// <summary>
        /// Typed as IEnumerable&lt;object&gt;, so the elements must be reference types; a
        /// List&lt;int&gt;, for example, is not an IEnumerable&lt;object&gt;.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable<object>),
                typeof(SelbebexMultiColumnComboBox), new PropertyMetadata(null, OnItemsSourceChanged));

        public IEnumerable<object> ItemsSource
        {
            get => (IEnumerable<object>)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is SelbebexMultiColumnComboBox control)
            {
                // A null new value fails this pattern, so clearing ItemsSource leaves the previous
                // data, columns and rows in place.
                if (e.NewValue is IEnumerable<object> newItemsSource)
                {
                    // ToList takes a snapshot, so items added to the source collection later are
                    // not seen until ItemsSource is assigned again.
                    control.data = newItemsSource.ToList();
                    // Columns are built only here, so DisplayColumns must be set before
                    // ItemsSource for its headers and widths to apply.
                    control.CreateColumnsDynamically(control.data);
                    control.dataGrid.ItemsSource = control.data;
                }
            }
        }

        /// <summary>
        /// Full unfiltered snapshot; the filter, Enter handling and setSelectedItem all read from
        /// it.
        /// </summary>
        private List<object> data;
        /// <summary>
        /// Property names the filter searches, matched case-sensitively; null means every property
        /// is searched.
        /// </summary>
        public List<string> FilterableColumns;
        public string DisplayMemberPath;
        /// <summary>
        /// Entries are read dynamically for FieldName, Header and the optional Width and Format;
        /// null leaves every column visible under its property name.
        /// </summary>
        public List<object> DisplayColumns;
        private DispatcherTimer filterTimer;
        private object selectedItem;
        /// <summary>
        /// When true, an Enter with no highlighted row highlights row 0; when false, that Enter
        /// commits nothing.
        /// </summary>
        public bool isSelectedFirstRow = true;

        /// <summary>
        /// Null until the first non-empty filter has run, and the Enter handler does nothing while
        /// it is null or empty.
        /// </summary>
        private List<object> filteredData;
        public double DataGridWidth { get; set; }
        public double DataGridHeight { get; set; }
        public int InputTabIndex { get; set; }
        public int InputFontSize { get; set; }

        public SelbebexMultiColumnComboBox()
        {
            InitializeComponent();

            DataGridWidth = 100;
            DataGridHeight = 50;
            InputTabIndex = 1;
            InputFontSize = 14;

            // Makes bindings that use the inherited data context inside this control resolve
            // against its own properties, such as DataGridWidth.
            this.DataContext = this;
            // data is still null here, so the grid starts with no source and no columns until
            // ItemsSource is set.
            dataGrid.ItemsSource = data;
            CreateColumnsDynamically(data);

            // Each keystroke restarts the timer, so the filter runs once, 300 ms after typing
            // pauses.
            filterTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(300) };
            filterTimer.Tick += FilterTimer_Tick;

            // Wired here as well as in XAML on purpose, so one Enter runs the handler twice: the
            // first timer highlights row 0 and the second commits it. The windows move focus on
            // Enter, so a second Enter never reaches this box.
            txtInput.PreviewKeyDown += TxtInput_PreviewKeyDown;
            dataGrid.KeyDown += DataGrid_KeyDown;
            dataGrid.MouseLeftButtonUp += DataGrid_MouseLeftButtonUp;

        }

        /// <summary>
        /// Columns follow the runtime type of the first item and bind by property name, so items of
        /// other types only show values for properties whose names match.
        /// </summary>
        private void CreateColumnsDynamically(IEnumerable<object> data)
        {
            dataGrid.Columns.Clear();

            if (data == null || !data.Any())
                return;

            var properties = data.First().GetType().GetProperties();

            foreach (var property in properties)
            {

                var column = new DataGridTextColumn
                {
                    Header = property.Name,
                    Binding = new System.Windows.Data.Binding(property.Name),
                    Width = new DataGridLength(1, DataGridLengthUnitType.Star)
                };

                if (DisplayColumns != null)
                {
                    // Entries are checked in order until one matches, and each entry reached must
                    // expose FieldName or the dynamic call throws; with duplicates the first wins.
                    dynamic displayColumn = DisplayColumns.FirstOrDefault(dc => ((dynamic)dc).FieldName == property.Name);
                    if (displayColumn != null)
                    {
                        column.Visibility = Visibility.Visible;
                        column.Header = displayColumn.Header;

                        // Width must be a string. For example "2*" becomes 2 star, "*" becomes 1
                        // star, and "120" becomes 120 pixels; text that Convert.ToInt16 cannot
                        // parse throws.
                        var widthProp = displayColumn.GetType().GetProperty("Width");
                        if (widthProp != null)
                        {
                            if (((string)displayColumn.Width).Contains("*"))
                            {
                                String sVal = ((string)displayColumn.Width).Replace("*", "");
                                if (string.IsNullOrEmpty(sVal))
                                    sVal = "1";

                                int starCount = Convert.ToInt16(sVal);
                                column.Width = new DataGridLength(starCount, DataGridLengthUnitType.Star);
                            }
                            else
                            {
                                int width = Convert.ToInt16(displayColumn.Width);
                                column.Width = new DataGridLength(width);
                            }
                        }

                        var formatProp = displayColumn.GetType().GetProperty("Format");
                        if (formatProp != null)
                        {
                            // Applied as the binding's StringFormat, so a value such as "N2" shows
                            // 3.14159 as 3.14.
                            string format = formatProp.GetValue(displayColumn) as string;
                            if (!string.IsNullOrWhiteSpace(format))
                            {
                                column.Binding.StringFormat = format;
                            }
                        }
                    }
                    else
                    {
                        // Unlisted properties stay in the grid as collapsed columns, and with
                        // FilterableColumns null they are still searched.
                        column.Visibility = Visibility.Collapsed;
                    }
                }

                dataGrid.Columns.Add(column);
            }
        }

        private void TxtInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            filterTimer.Stop();
            filterTimer.Start();
        }

        private void FilterTimer_Tick(object sender, EventArgs e)
        {
            // Stopped first so one pause in typing yields exactly one filter pass.
            filterTimer.Stop();

            // Trimmed and lowercased, so " AB " matches a property whose text is "cabin".
            string filterText = txtInput.Text.Trim().ToLower();
            // Empty input restores the full list and closes the popup, but filteredData keeps its
            // previous result.
            if (string.IsNullOrEmpty(filterText))
            {
                dataGrid.ItemsSource = data;
                popupDataGrid.IsOpen = false;
                return;
            }

            // With no ItemsSource yet there is nothing to match, so the list comes out empty.
            filteredData = (data ?? new List<object>()).Where(item =>
            {
                // Properties are taken from each item's own runtime type. Indexers and getters
                // that throw are skipped by the empty catch.
                foreach (var property in item.GetType().GetProperties())
                {
                    if (FilterableColumns == null)
                    {
                        try
                        {
                            string propertyValue = property.GetValue(item)?.ToString()?.ToLower() ?? string.Empty;
                            if (!string.IsNullOrEmpty(propertyValue) && propertyValue.Contains(filterText))
                                return true;
                        }
                        catch { }
                    }
                    else
                    {
                        if (FilterableColumns.Contains(property.Name))
                        {
                            try
                            {
                                string propertyValue = property.GetValue(item)?.ToString()?.ToLower() ?? string.Empty;
                                if (!string.IsNullOrEmpty(propertyValue) && propertyValue.Contains(filterText))
                                    return true;
                            }
                            catch { }
                        }
                    }
                }
                return false;
            }).ToList();

            dataGrid.ItemsSource = filteredData;

            // Together with the next check, this leaves the popup open only when the text is
            // non-empty and at least one item matches.
            if (!popupDataGrid.IsOpen && !string.IsNullOrEmpty(filterText))
            {
                popupDataGrid.IsOpen = true;
            }

            if (filteredData.Count == 0 || string.IsNullOrEmpty(filterText))
            {
                popupDataGrid.IsOpen = false;
            }

            // Clearing the selection makes the next Enter highlight row 0 instead of committing a
            // row from an earlier filter.
            dataGrid.SelectedItem = null;
        }

        private void TxtInput_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down)
            {
                // Marked handled so the caret does not move, and focus goes to the grid with its
                // first row highlighted.
                e.Handled = true;
                dataGrid.Focus();
                dataGrid.SelectedIndex = 0;
                return;
            }

            if (e.Key == Key.Escape)
            {
                popupDataGrid.IsOpen = false;
                return;
            }

            if (e.Key == Key.Enter)
            {
                // Enter is handled after a 100 ms delay, and the timer stops itself. With no
                // highlighted row, isSelectedFirstRow only highlights row 0 without committing;
                // the second run of this handler (see the constructor) then commits it.
                var timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromMilliseconds(100);

                timer.Tick += (s, args) =>
                {
                    if (filteredData != null && filteredData.Count >= 1)
                    {
                        // The grid's selection is stored even when it is null, so a first Enter
                        // with no highlighted row clears the previously committed item until row 0
                        // is committed.
                        selectedItem = dataGrid.SelectedItem;
                        if (selectedItem == null)
                        {
                            if (isSelectedFirstRow)
                            {
                                dataGrid.SelectedIndex = 0;
                            }
                        }
                        else
                        {
                            SelectItem_MouseOrEnter();
                        }
                    }
                    timer.Stop();
                };

                timer.Start();
            }
        }

        /// <summary>
        /// Returns the last stored item; it is null after setSelectedItem(null) or after an Id with
        /// no match.
        /// </summary>
        public dynamic SelectedItem() => selectedItem;

        public string GetText() => txtInput.Text;

        private void DataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down)
            {
                // Bounded: Down stops at the last row and Up stops at row 0.
                if (dataGrid.SelectedIndex < dataGrid.Items.Count - 1)
                    dataGrid.SelectedIndex++;
            }
            else if (e.Key == Key.Up)
            {
                if (dataGrid.SelectedIndex > 0)
                    dataGrid.SelectedIndex--;
            }
            else if (e.Key == Key.Escape)
            {
                popupDataGrid.IsOpen = false;
                // Escape returns focus to the box without changing its text or the stored item.
                txtInput.Focus();
            }
        }

        private void DataGrid_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                SelectItem_MouseOrEnter();
                txtInput.Focus();
            }
        }

        private void DataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Commits whatever row is selected when the button is released over the grid; with no
            // selection, only focus returns to the box.
            SelectItem_MouseOrEnter();
            txtInput.Focus();
        }

        private void SelectItem_MouseOrEnter()
        {
            selectedItem = dataGrid.SelectedItem;
            if (selectedItem != null)
            {
                // Detached while the text is written so the display text does not restart the
                // filter timer and reopen the popup.
                txtInput.TextChanged -= TxtInput_TextChanged;
                // Without a DisplayMemberPath the record's own text is shown; a null value shows
                // as empty text.
                txtInput.Text = (string.IsNullOrEmpty(DisplayMemberPath) ? selectedItem : selectedItem.GetType().GetProperty(DisplayMemberPath).GetValue(selectedItem))?.ToString() ?? "";
                txtInput.TextChanged += TxtInput_TextChanged;
                popupDataGrid.IsOpen = false;

                // Raises LostFocus as a bubbling routed event without moving keyboard focus, so
                // LostFocus handlers on the box or its ancestors run after each commit.
                txtInput.RaiseEvent(new RoutedEventArgs(LostFocusEvent));

            }
        }

        private void txtInput_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The drop-down stays open only when focus moves into the grid or one of its cells,
            // as a click on a row does. Any other target closes it.
            if (!(e.NewFocus is UIElement newFocus && dataGrid.IsAncestorOf(newFocus)))
            {
                popupDataGrid.IsOpen = false;

            }
        }

        private void txtInput_GotFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                // Deferred to Background priority so it runs after pending input handling that
                // could otherwise collapse the selection.
                textBox.Dispatcher.BeginInvoke(new Action(() => textBox.SelectAll()), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        private void txtInput_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                // Marked handled so the TextBox never places the caret; every click, even on an
                // already focused box, selects all of the text.
                e.Handled = true;
                textBox.Focus();
                textBox.SelectAll();
            }
        }

        private void txtInput_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        public void setSelectedItem(int? id)
        {
            if (id == null)
            {
                // TextChanged is still attached, so this starts the timer, and its empty-text
                // branch closes the popup.
                txtInput.Text = "";
                selectedItem = null;
                return;
            }

            // Find item with matching ID in the whole source, not only the rows the current
            // filter shows, and select it
            selectedItem = data?.FirstOrDefault(item =>
            {
                // Every item must have an Id property. For example, id 7 matches an Id of 7 or of
                // "7", and the first match wins.
                var idProp = item.GetType().GetProperty("Id");
                return Convert.ToInt32(idProp.GetValue(item)) == id;
            });


            // With no match, selectedItem is now null while the box keeps its previous text.
            if (selectedItem != null)
            {
                // The full list is restored first so an item hidden by the current filter can
                // still be selected. SelectItem_MouseOrEnter then reads that selection back and
                // writes its text.
                dataGrid.ItemsSource = data;
                dataGrid.SelectedItem = selectedItem;

                SelectItem_MouseOrEnter();
            }
        }

        public void setTextInput(string mytext)
        {
            // TextChanged stays attached, so 300 ms later the filter runs on this text and may
            // open the popup.
            txtInput.Text = mytext;
        }

        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (dataGrid.SelectedItem != null)
            {
                // Keeps the highlighted row visible whether arrow keys, the Enter timer or
                // setSelectedItem changed it.
                dataGrid.ScrollIntoView(dataGrid.SelectedItem);
            }
        }
    }
}
