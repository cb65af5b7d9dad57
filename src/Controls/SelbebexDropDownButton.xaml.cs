/*
 * A drop-down button control whose button toggles a popup list of caller-supplied ListBoxItem
 * entries. Clicking the button, or giving it focus without the left mouse button held, toggles the
 * popup. Pressing Enter on an entry, or releasing the left mouse button over one, runs the Action
 * stored in its Tag and closes the popup. Each selection change records its index, so the next
 * opening reselects and focuses that entry.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace TozinProject.Controls
{
    /// <summary>
    /// Interaction logic for SelbebexDropDownButton.xaml
    /// </summary>
    public partial class SelbebexDropDownButton : UserControl
    {
        #region PropertyDependency

        //for change ItemsSource
        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register(
            nameof(Items), typeof(ObservableCollection<ListBoxItem>), typeof(SelbebexDropDownButton), new PropertyMetadata(null));

        #endregion PropertyDependency

        #region CustomProperty

        /// <summary>
        /// When true, every selection change copies the selected item's Content into the button;
        /// when false, the button keeps its content.
        /// </summary>
        public bool setContentButtonWithListItemText { get; set; }

        /// <summary>
        /// Setter only: true binds the list width one-way to the button's ActualWidth, while false
        /// does nothing and leaves any earlier binding in place.
        /// </summary>
        public bool setListWidthDropDownButton
        {
            set
            {
                if (value)
                {
                    Binding b = new Binding
                    {
                        Path = new PropertyPath("ActualWidth"),
                        Source = this.DropDownButton,
                        Mode = BindingMode.OneWay
                    };
                    this.MenuListBox.SetBinding(ListBox.WidthProperty, b);
                }
            }
        }

        public ObservableCollection<ListBoxItem> Items
        {
            get { return (ObservableCollection<ListBoxItem>)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        public string myButtonContent { get; set; }

        public string myListItemFontSize { get; set; }

        public object myListItemFontFamily { get; set; }

        #endregion CustomProperty

        /// <summary>
        /// Holds MenuListBox.SelectedIndex from the last SelectionChanged, so it is -1 after the
        /// selection is cleared.
        /// </summary>
        private int _selectedCurrentItemIndex;

        public SelbebexDropDownButton()
        {
            InitializeComponent();
            // ItemsSource is assigned once, on the next line, so entries must be added to this
            // collection; a collection assigned to Items later does not reach the list.
            this.Items = new ObservableCollection<ListBoxItem>();
            this.MenuListBox.ItemsSource = this.Items;
            this.myButtonContent = "انتخاب ایتم";
            // DataContext is set to the control itself so the XAML bindings to myButtonContent,
            // the control's own TabIndex and the font properties resolve here; all but TabIndex
            // are plain properties, so their changes after load do not reach the UI.
            this.DataContext = this;
        }

        /// <summary>
        /// Both branches set SelectedIndex to the stored index; for example, a stored 2 reselects
        /// the third entry, while a stored -1 clears the selection and no entry gets focus.
        /// </summary>
        private void MenuPopupStatus()
        {
            MenuPopup.IsOpen = !MenuPopup.IsOpen;
            if (MenuPopup.IsOpen)
            {
                MenuListBox.Focus();
                if (MenuListBox.Items.Count > 0)
                {
                    if (_selectedCurrentItemIndex == 0)
                    {
                        MenuListBox.SelectedIndex = 0;
                        if (MenuListBox.SelectedItem is ListBoxItem selectedItem)
                        {
                            selectedItem.Focus();
                        }
                    }
                    else
                    {
                        MenuListBox.SelectedIndex = _selectedCurrentItemIndex;
                        if (MenuListBox.SelectedItem is ListBoxItem selectedItem)
                        {
                            selectedItem.Focus();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Click toggles, so a second click closes an open popup.
        /// </summary>
        private void DropDownButton_Click(object sender, RoutedEventArgs e)
        {
            this.MenuPopupStatus();
        }

        private void MenuListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (MenuListBox.SelectedItem is ListBoxItem selectedItem && this.setContentButtonWithListItemText)
            {
                DropDownButton.Content = selectedItem.Content;
            }

            // The index is stored even when the text is not copied, so reopening restores the
            // position.
            this._selectedCurrentItemIndex = MenuListBox.SelectedIndex;
        }

        private void MenuListBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter with nothing selected falls through to the list box; otherwise the key is
            // marked handled and the popup closes even if the item has no Action.
            if (e.Key == Key.Enter && MenuListBox.SelectedItem != null)
            {
                if (MenuListBox.SelectedItem is ListBoxItem selectedItem)
                {
                    this.HandelAction(selectedItem);
                }

                e.Handled = true;
                MenuPopup.IsOpen = false;
            }
        }

        private void ListBoxItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is ListBoxItem listBoxItem)
            {
                // Only entries whose Content is a string react to the mouse; other entries are
                // neither selected nor run here.
                if (listBoxItem.Content is string content)
                {
                    MenuListBox.SelectedItem = listBoxItem;

                    this.HandelAction(listBoxItem);

                    e.Handled = true;
                    MenuPopup.IsOpen = false;
                }
            }
        }

        private void DropDownButton_GotFocus(object sender, RoutedEventArgs e)
        {
            // A mouse press that gives the button focus opens the popup through Click, so only
            // focus from the keyboard opens it here.
            if (Mouse.LeftButton != MouseButtonState.Pressed)
                this.MenuPopupStatus();
        }

        private void HandelAction(ListBoxItem listBoxItem)
        {
            // Any Tag that is not an Action is ignored, so the entry only updates the selection.
            if (listBoxItem.Tag is Action action)
            {
                action?.Invoke();
            }
        }
    }
}
