/*
 * Lets a permitted user view and change another user's permission flags, with each CheckBox in the
 * window's visual tree standing for one flag keyed by its Name. On load it turns away callers who
 * are neither user id 1 nor hold ChkManager, then sets the boxes from
 * AppConfiguration.GetPermissionConfig for the edited user. Accept walks the same boxes, turns
 * them into a name-to-bool map, serializes it as indented JSON and passes it to
 * SavePermissionConfig. FindVisualChildren supplies the boxes to both steps, so it is only called
 * once the window's visual tree exists.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using TozinProject.Data;
using TozinProject.Models;

namespace TozinProject.Views.User
{
    public partial class UserPermissions : Window
    {
        private readonly ApplicationDbContext _dbContext = new ApplicationDbContext();
        /// <summary>
        /// User whose permissions are shown and saved; its Id keys both the load and the save.
        /// </summary>
        private readonly Models.User _User;
        /// <summary>
        /// Flags read on load, keyed by check box Name; when null, every box keeps its XAML state.
        /// </summary>
        Dictionary<string, bool> _Permissions;
        public UserPermissions(Models.User user)
        {
            InitializeComponent();
            _User = user;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The access check runs before any permissions are read, and the early return keeps
            // the boxes from being filled.
            if (TozinProject.Properties.Settings.Default.CurrentUserId != 1 && !AppConfiguration.myPermissions.ChkManager)
            {
                MessageBox.Show("شما دسترسی به این صفحه را ندارید");
                this.DialogResult = false;
                this.Close();
                return;
            }
            _Permissions = AppConfiguration.GetPermissionConfig(_User.Id);
            if (_Permissions != null)
            {
                foreach (var chk in FindVisualChildren<CheckBox>(this))
                {
                    // Boxes with no stored entry keep their XAML state, and stored entries with no
                    // matching box are ignored.
                    if (_Permissions.ContainsKey(chk.Name))
                    {
                        chk.IsChecked = _Permissions[chk.Name];
                    }
                }
            }
        }
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var focusedElement = Keyboard.FocusedElement as UIElement;
            switch (e.Key)
            {
                // As in the other dialogs, Enter moves focus like Tab; it is handled here only when
                // MoveFocus succeeds. Buttons and grids keep their own handling.
                case Key.Enter:
                    if (focusedElement != null)
                    {
                        if (focusedElement is Button || focusedElement is DataGrid)
                        {
                            break;
                        }
                        else if (focusedElement is ListBoxItem)
                        {
                            e.Handled = false;
                            return;
                        }
                        else if (Keyboard.Modifiers == ModifierKeys.Shift)
                        {
                            if (focusedElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous)))
                                e.Handled = true;
                            break;
                        }
                        else
                        {
                            if (focusedElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next)))
                                e.Handled = true;
                            break;
                        }
                    }
                    break;
                // Escape closes the dialog as a cancel, without saving.
                case Key.Escape:
                    this.DialogResult = false;
                    this.Close();
                    break;
            }
        }
        private void BtnAccept_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Every CheckBox in the tree is saved, not just those that had a stored entry, and
                // an indeterminate box is saved as false; for example checked A, unchecked B and
                // indeterminate C give {A: true, B: false, C: false}. ToDictionary throws if two
                // boxes share a Name, which lands in the catch below.
                var myPermission = this.FindVisualChildren<CheckBox>(this).ToDictionary(chk => chk.Name, chk => chk.IsChecked ?? false);
                AppConfiguration.SavePermissionConfig(JsonConvert.SerializeObject(myPermission, Newtonsoft.Json.Formatting.Indented), _User.Id);
                // Only when editing the signed-in user are the live flags in AppConfiguration
                // reloaded, so checks such as the one on load see the new values.
                if (TozinProject.Properties.Settings.Default.CurrentUserId == _User.Id)
                {
                    AppConfiguration.InitializePermission(_User.Id);
                }
                MessageBox.Show("سطح دسترسی ها برای " + _User.Name + " انجام شد.");
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                // Any failure while building, saving or reloading is shown and the dialog stays
                // open, so Accept can be tried again.
                MessageBox.Show(ex.Message);
            }
        }
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
        /// <summary>
        /// Depth-first and lazy: each matching child is yielded before its own descendants, and
        /// matching elements are searched further too; a null root yields nothing.
        /// </summary>
        public IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }
    }
}
