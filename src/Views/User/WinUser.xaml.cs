/*
 * Serves one dialog for both creating a user and editing an existing one, with the constructor
 * used deciding the mode kept in WindowsMod. The edit constructor fills the fields from the given
 * User; the add constructor starts from a blank one. Accept checks the name and user name, then
 * applies mode-specific password rules and hands the form values to UseCases.User.CreateUser or
 * UpdateUser. Validation failures are thrown as exceptions and caught in the same handler, so
 * every error shows in a message box and leaves the dialog open.
 */
using System;
using System.Windows;
using System.Windows.Input;
using TozinProject.Data;
using TozinProject.Helpers;
using TozinProject.Models;
using TozinProject.UseCases;

namespace TozinProject.Views.User;

    /// <summary>
    /// Interaction logic for WinUser.xaml
    /// </summary>
    public partial class WinUser : Window
    {
        /// <summary>
        /// Chooses which path Accept takes: Add calls CreateUser, Edit calls UpdateUser with the
        /// existing user's Id.
        /// </summary>
        enum Mod
        {
            Add,
            Edit
        }
        Mod WindowsMod;
        private ApplicationDbContext _dbContext;
        Models.User myUser;
        public WinUser()
        {
            InitializeComponent();
            WindowsMod = Mod.Add;
            myUser = new Models.User();
        }
        public WinUser(Models.User user)
        {
            InitializeComponent();
            myUser = user;
            WindowsMod = Mod.Edit;
            this.Title = "ویرایش کاربر " + myUser.Name;
            TxtName.Text = user.Name;
            TxtCodeMeli.Text = user.NationalCode;
            TxtMobile.Text = user.Mobile;
            TxtAddress.Text = user.Address;
            TxtUserName.Text = user.UserName;
            // Accept stores the status as 1 or 0, and this conversion turns it back into checked
            // or unchecked.
            ChkUserStatus.IsChecked = Convert.ToBoolean(user.UserStatus);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _dbContext = new ApplicationDbContext();
            //بک گرند کنترل هایی که نیاز است هنگام فوکوس رنگ تغییر کند
            SetControlBackColorIsFocused setControlBackColor = new SetControlBackColorIsFocused();
            setControlBackColor.SetControlBackColor(this);
            // فوکوس کنترل نام
            TxtName.Focus();
        }
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var focusedElement = Keyboard.FocusedElement as UIElement;
            switch (e.Key)
            {
                // As in the other dialogs, Enter moves to the next field and Shift+Enter back.
                case Key.Enter:
                    if (focusedElement != null)
                    {
                        if (focusedElement is System.Windows.Controls.Button || focusedElement is System.Windows.Controls.DataGrid)
                        {
                            break;
                        }
                        else if (focusedElement is System.Windows.Controls.ListBoxItem)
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
                // Escape cancels without saving.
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
                // The checks compare with the empty string exactly, so a value made only of spaces
                // passes.
                if (TxtName.Text == "") { throw new Exception("لطفا یک نام برای کاربر انتخاب کنید"); }
                if (TxtUserName.Text == "") { throw new Exception("لطفا یک نام کاربری برای کاربر انتخاب کنید"); }
                UseCases.User myUserAddEdit = new UseCases.User();
                if (WindowsMod == Mod.Add)
                {
                    // A new user must have a password, and it must equal the confirmation field.
                    if (TxtPassword.Text == "") { throw new Exception("لطفا رمز عبور برای کاربر وارد کنید"); }
                    if (TxtPassword.Text != TxtPassword2.Text) { throw new Exception("تکرار رمز عبور اشتباه است"); }
                    // Convert.ToInt16 turns IsChecked into 1 for true and 0 for false or null.
                    myUserAddEdit.CreateUser(TxtName.Text, TxtCodeMeli.Text, TxtMobile.Text, TxtAddress.Text, TxtUserName.Text, TxtPassword.Text, Convert.ToInt16(ChkUserStatus.IsChecked));
                }
                else
                {
                    // When editing, a blank password skips the confirmation check and is still
                    // passed on to UpdateUser; for example a blank password with confirmation
                    // "abc" is accepted.
                    if (TxtPassword.Text != "" && TxtPassword.Text != TxtPassword2.Text) { throw new Exception("تکرار رمز عبور اشتباه است"); }
                    myUserAddEdit.UpdateUser(myUser.Id, TxtName.Text, TxtCodeMeli.Text, TxtMobile.Text, TxtAddress.Text, TxtUserName.Text, TxtPassword.Text, Convert.ToInt16(ChkUserStatus.IsChecked));
                }
                // DialogResult true is set only after the create or update call returns, so the
                // caller sees true only on success.
                this.DialogResult = true;
                this.Close();
            }
            catch (Exception ex)
            {
                // Both the validation messages above and any exception from the use case end up
                // here.
                MessageBox.Show(ex.Message);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
