/*
 * Moves an amount from one financial account to another. Loading sets up focus colouring, the
 * money unit label and a number-formatting helper on the amount box, then fills both account lists
 * from the database. The two SelectionChanged handlers reload the opposite list without the
 * account just picked, steering the user away from using one account on both sides. Accept passes
 * both account ids, the parsed amount, the comment and the current user id to
 * CreateFinancialDocument.TransferAccountToAccount. It closes with a true DialogResult only when
 * that call completes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using TozinProject.Data;
using TozinProject.Helpers;
using TozinProject.Models.Financial;
using TozinProject.UseCases.Financial;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using TozinProject.Properties;
using FinancialAccount = TozinProject.Models.Financial.FinancialAccount;

namespace TozinProject.Views.Financial
{
    /// <summary>
    /// Interaction logic for WinTransferAccountToAccount.xaml
    /// </summary>
    public partial class WinTransferAccountToAccount : Window
    {
        /// <summary>
        /// Wraps TxtAmount and is created in Window_Loaded. BtnAccept_Click reads the amount
        /// through its getDecimalValue instead of parsing the box text, so it must exist before
        /// Accept is pressed.
        /// </summary>
        private TextBoxFormatNumberHelper _TxtAmount;

        public WinTransferAccountToAccount()
        {

            InitializeComponent();
        }
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetControlBackColorIsFocused setControlBackColorIsFocused = new SetControlBackColorIsFocused();
            setControlBackColorIsFocused.SetControlBackColor(this);
            TxtAmount.Focus();
            // The unit text comes from the shared settings object and is padded with a space on
            // each side.
            TxtPriceUnit.Text = $" {AppConfiguration.mySetting.TxtMoneyUnit} ";
            _TxtAmount = new TextBoxFormatNumberHelper(TxtAmount, ",", 3, 0);
            // The two fills run one after the other, each with its own context. Passing null makes
            // both lists start with every account.
            await FillCmbFromAccount(null);
            await FillCmbToAccount(null);           
            
        }
        /// <summary>
        /// Loads all accounts, or all except exceptAccountId when it is set. AsNoTracking is used
        /// because the rows only fill the list. Each call has a context of its own, because a
        /// selection change can start a fill while an earlier one still runs, and one context
        /// allows one query at a time.
        /// </summary>
        private async Task FillCmbFromAccount(int? exceptAccountId)
        {
            using var dbContext = new ApplicationDbContext();
            List<FinancialAccount> accounts;
            if (exceptAccountId != null)
                accounts = await dbContext.FinancialAccounts.AsNoTracking().Where(c => c.Id != exceptAccountId).ToListAsync();
            else
                accounts = await dbContext.FinancialAccounts.AsNoTracking().ToListAsync();

            CmbFromAccount.ItemsSource = accounts;
        }
        /// <summary>
        /// Runs the same query as FillCmbFromAccount for the destination list: null loads every
        /// account, and an id loads all the others. Each fill sets newly queried objects as
        /// ItemsSource, so the handlers below compare the two lists by Id, not by reference.
        /// </summary>
        private async Task FillCmbToAccount(int? exceptAccountId)
        {
            using var dbContext = new ApplicationDbContext();
            List<FinancialAccount> accounts;
            if (exceptAccountId != null)
                accounts = await dbContext.FinancialAccounts.AsNoTracking().Where(c => c.Id != exceptAccountId).ToListAsync();
            else
                accounts = await dbContext.FinancialAccounts.AsNoTracking().ToListAsync();

            CmbToAccount.ItemsSource = accounts;
        }
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var focusedControl = Keyboard.FocusedElement as System.Windows.UIElement;

            switch (e.Key)
            {
                case Key.Escape:
                        // Escape here reports false to the caller, the same as Cancel.
                        this.DialogResult = false;
                        Close();
                    break;
                case Key.Enter:
                    // Enter acts as Tab. Buttons, grids and empty focus are left alone, a
                    // ListBoxItem keeps default handling, Shift+Enter goes back, and Handled is
                    // set only when focus actually moved.
                    if (focusedControl == null || focusedControl is System.Windows.Controls.Button || focusedControl is System.Windows.Controls.DataGrid)
                        break;
                    if (focusedControl is ListBoxItem)
                    {
                        e.Handled = false;
                        break;
                    }
                    if (Keyboard.Modifiers == ModifierKeys.Shift)
                    {
                        if (focusedControl.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous)))
                            e.Handled = true;
                        break;
                    }
                    if (focusedControl.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next)))
                        e.Handled = true;
                    break;
                default:
                    break;
            }
        }
        private void TxtComment_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+Down is the way to start a new line in the comment, because the window handler
            // above turns plain Enter into focus movement.
            if (e.Key == Key.Down && Keyboard.Modifiers == ModifierKeys.Control)
            {
                // Cache the caret index
                int caretIndex = TxtComment.CaretIndex;

                // Insert "\n" at the cached caret position
                TxtComment.Text = TxtComment.Text.Insert(caretIndex, Environment.NewLine);

                // Put the caret where it should go
                TxtComment.CaretIndex = caretIndex + Environment.NewLine.Length;

                // For example, with the caret at 5 and the two-character line break on Windows,
                // the caret ends at 7. Marking the key handled keeps Down from also moving the
                // caret.
                e.Handled = true;
            }          
        }   
        private async void BtnAccept_Click(object sender, RoutedEventArgs e)
        {            
            try
            {                
                     var financialAccountTransformation = new CreateFinancialDocument();
                     // The casts give null when a list has no selection, and reading Id then
                     // throws. The catch shows that message and the window stays open.
                     var sourceAccount = (FinancialAccount)CmbFromAccount.SelectedItem;
                     var desAccount = (FinancialAccount)CmbToAccount.SelectedItem;

                    // The transfer is recorded against the user id held in application settings.
                    int CurrentUserId = Settings.Default.CurrentUserId;
                    await financialAccountTransformation.TransferAccountToAccount(sourceAccount.Id,
                                                                                  desAccount.Id,
                                                                                  _TxtAmount.getDecimalValue(),
                                                                                  TxtComment.Text,
                                                                                  CurrentUserId);
                       // This is set only after the awaited transfer returns, so a failed transfer
                       // never reports true to the ShowDialog caller.
                       this.DialogResult = true;
                       this.Close();
                
                
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            Close();
        }
        private async void CmbFromAccount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no destination chosen yet, the destination list is reloaded without the new
            // source account, so that account cannot be picked there.
            if (CmbToAccount.SelectedItem == null)
            {
                FinancialAccount financialAccount = CmbFromAccount.SelectedItem as FinancialAccount;
                if (financialAccount != null)
                     await FillCmbToAccount(financialAccount.Id);
            }
            else
            {
                FinancialAccount financialAccount = CmbToAccount.SelectedItem as FinancialAccount;
                if (financialAccount != null)
                {
                    FinancialAccount cmbFromFinancialAccount = CmbFromAccount.SelectedItem as FinancialAccount;
                    if (cmbFromFinancialAccount != null)
                        if (financialAccount.Id == cmbFromFinancialAccount.Id)
                        {
                            await FillCmbToAccount(cmbFromFinancialAccount.Id);
                            CmbToAccount.SelectedItem = null;
                        }
                }     
            }
           
        }
        private async void CmbToAccount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // This mirrors the source handler: with no source chosen, the source list is reloaded
            // without the picked destination.
            if (CmbFromAccount.SelectedItem == null)
            {
                FinancialAccount financialAccount = CmbToAccount.SelectedItem as FinancialAccount;
                if (financialAccount != null)
                    await FillCmbFromAccount(financialAccount.Id);
            }
            else
            {
                FinancialAccount financialAccount = CmbFromAccount.SelectedItem as FinancialAccount;
                if (financialAccount != null)
                {
                    // On a match only the source list is reloaded, and no selection is cleared here.
                    FinancialAccount cmbToFinancialAccount = CmbToAccount.SelectedItem as FinancialAccount;
                    if (cmbToFinancialAccount != null)
                        if (cmbToFinancialAccount.Id == financialAccount.Id)
                        {
                            await FillCmbFromAccount(cmbToFinancialAccount.Id);
                        }
                }
            }
           
        }
    }
}
