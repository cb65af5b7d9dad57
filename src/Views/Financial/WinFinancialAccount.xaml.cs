/*
 * Dialog that creates or edits a financial account. The parameterless constructor sets Add mode,
 * while the other sets Edit mode, keeps the given account and fills in its name. Window_Loaded
 * opens a database context, fills the fixed account-type list and the user list, and in Edit mode
 * selects the account's own type and user. Accepting passes the name, type and optional user to
 * the financial-account use case, then closes with DialogResult true. Any exception is shown in a
 * message box and leaves the window open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TozinProject.Data;
using TozinProject.Helpers;
using TozinProject.Models;
using TozinProject.Models.Financial;
using Keyboard = System.Windows.Input.Keyboard;
using MessageBox = System.Windows.MessageBox;

namespace TozinProject.Views.Financial
{
    /// <summary>
    /// Interaction logic for WinFinancialAccount.xaml
    /// </summary>
    public partial class WinFinancialAccount : Window
    {
        /// <summary>
        /// Created in Window_Loaded rather than in a constructor, and used here only to read the
        /// user list.
        /// </summary>
        ApplicationDbContext _dbContext;
        FinancialAccount _FinancialAccount;
        /// <summary>
        /// Set by whichever constructor ran; Window_Loaded and the accept handler use it to choose
        /// between preselecting the account's values and calling create or update.
        /// </summary>
        private Mod WindowsMod;
        public WinFinancialAccount()
        {
            InitializeComponent();
            WindowsMod = Mod.Add;
        }

        public WinFinancialAccount(FinancialAccount financialAccount)
        {
            InitializeComponent();
            WindowsMod = Mod.Edit;
            _FinancialAccount = financialAccount;
            Title = "ویرایش حساب " + _FinancialAccount.Name;

            TxtName.Text = _FinancialAccount.Name;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _dbContext = new ApplicationDbContext();
            SetControlBackColorIsFocused setControlBackColorIsFocused = new SetControlBackColorIsFocused();
            setControlBackColorIsFocused.SetControlBackColor(this);
            TxtName.Focus();
            // Each entry pairs a display name with the enum value cast to int, which matches the
            // (int) cast used when Edit mode selects the account's own type.
            List<FinancialAccountType> financialAccountTypes = new List<FinancialAccountType>()
            {
                new FinancialAccountType(){ Name = "صندوق" , Value = (int)Enums.FinancialAccountType.CashBox },
                new FinancialAccountType(){ Name = "بانک نقدی" , Value = (int)Enums.FinancialAccountType.BankCash },
                new FinancialAccountType(){ Name = "بانک غیر نقدی" , Value = (int)Enums.FinancialAccountType.BankNonCash },
                new FinancialAccountType(){ Name = "صندوق غیر نقدی" , Value = (int)Enums.FinancialAccountType.NonCashBox },
                new FinancialAccountType(){ Name = "کارت به کارت (کش لس)" , Value = (int)Enums.FinancialAccountType.TransferCashless }
            };
            CmbAccountType.ItemsSource = financialAccountTypes;
            // The cash box is preselected, so the accept handler's (int) cast on SelectedValue
            // gets a value instead of null; an edit selects the account's own type below.
            CmbAccountType.SelectedIndex = 0;
            List<Models.User> users = _dbContext.Users.ToList();
            CmbUser.ItemsSource = users;
            if (WindowsMod == Mod.Edit)
            {
                CmbAccountType.SelectedValue = (int)_FinancialAccount.AccountType;
                CmbUser.SelectedValue = _FinancialAccount.UserId;
            }
        }

        /// <summary>
        /// Display item for the account-type combo, pairing a shown Name with an int Value.
        /// </summary>
        private class FinancialAccountType
        {
            public string Name { get; set; }
            public int Value { get; set; }
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Becomes null when the focused element is not a UIElement, and the Enter case then
            // returns without moving focus.
            UIElement focusedControl = Keyboard.FocusedElement as UIElement;
            switch (e.Key)
            {
                case Key.Enter:
                    // Enter stays unhandled on buttons and data grids, so those controls get the
                    // key as usual.
                    if (focusedControl == null || focusedControl is System.Windows.Controls.Button || focusedControl is DataGrid)
                        return;
                    if (focusedControl is System.Windows.Controls.ListBoxItem)
                    {
                        e.Handled = false;
                        return;
                    }
                    // Only Shift alone counts here, so Ctrl+Shift+Enter moves forward. The key is
                    // marked handled only when focus actually moved; otherwise Enter reaches the
                    // control.
                    if (Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Shift)
                    {
                        if (focusedControl.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous)))
                        {
                            e.Handled = true;
                        }
                    }
                    else
                    {
                        if (focusedControl.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next)))
                        {
                            e.Handled = true;
                        }
                    }
                    break;

                case Key.Escape:
                    DialogResult = false;
                    Close();
                    break;
            }
        }

        private void BtnAccept_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                TozinProject.UseCases.Financial.FinancialAccount financialAccountUseCase = new TozinProject.UseCases.Financial.FinancialAccount();
                if (WindowsMod == Mod.Add)
                {
                    // Casting a null SelectedValue to int throws, and the catch below shows that
                    // error. The user is optional, so no selection passes null.
                    financialAccountUseCase.CreateFinancialAccount(TxtName.Text, (int)CmbAccountType.SelectedValue, (int?)CmbUser.SelectedValue);
                }
                else
                {
                    // The update is keyed by the Id of the account given to the edit constructor.
                    financialAccountUseCase.UpdateFinancialAccount(_FinancialAccount.Id, TxtName.Text, (int)CmbAccountType.SelectedValue, (int?)CmbUser.SelectedValue);
                }
                // Reached only when the use-case call did not throw, so true tells the caller the
                // account was saved.
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                // The inputs stay as entered, so the user can correct them and accept again.
                MessageBox.Show(ex.Message);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private enum Mod
        {
            Add, Edit
        }
    }
}
