/*
 * Lists every financial account in a grid and runs add, edit, delete, transfer, report and display
 * actions on them. LoadData reads all accounts through a new ApplicationDbContext, wraps them in
 * MyDataGridHelper bound to the grid, and can reselect a row from before the reload by its Id.
 * Handlers that open a modal dialog reload the grid only when that dialog returns true. The F2, F3
 * and F8 keys raise Click on the add, edit and delete buttons, so shortcuts run exactly the same
 * handlers. The report action keeps the chosen date range in App.FromDateTime and App.ToDateTime,
 * so the next date dialog opens with it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using TozinProject.Controls;
using TozinProject.Data;
using TozinProject.Enums;
using TozinProject.Models;
using TozinProject.Models.Financial;
using TozinProject.Helpers;
using TozinProject.Views.ExtraView;
using TozinProject.DTOs.Responses.Financial;
using Microsoft.EntityFrameworkCore;
using TozinProject.DTOs.Requests.Financial;
using TozinProject.DTOs.Responses.Customer;
using TozinProject.DTOs.Responses;

namespace TozinProject.Views.Financial
{
    public partial class FinancialAccountList : Window
    {
        /// <summary>
        /// Replaced with a new context on each LoadData call, so every reload reads the database as
        /// it stands then.
        /// </summary>
        private ApplicationDbContext _dbContext;
        private int UserId = 0;
        /// <summary>
        /// Recreated on each load over the freshly read rows.
        /// </summary>
        MyDataGridHelper<FinancialAccount> MDG;
        public FinancialAccountList()
        {
            InitializeComponent();
        }
        private void LoadData(FinancialAccount? isSelectedRow)
        {
            _dbContext = new ApplicationDbContext();
            List<FinancialAccount> _FinancialAccountModel = _dbContext.FinancialAccounts.ToList();

            MDG = new MyDataGridHelper<FinancialAccount>(
                FinancialAccountDataGrid,
                _FinancialAccountModel
            );

            if (isSelectedRow != null)
            {
                // Matches by Id, not by reference, because the reloaded list holds new instances;
                // after editing account 7, the new instance with Id 7 is selected, and if that
                // account no longer exists nothing is selected.
                var itemRow = FinancialAccountDataGrid.Items.Cast<FinancialAccount>()
                                      .FirstOrDefault(x => x.Id == isSelectedRow.Id);
                if (itemRow != null)
                {
                    FinancialAccountDataGrid.SelectedItem = itemRow;
                    FinancialAccountDataGrid.CurrentItem = itemRow;
                    FinancialAccountDataGrid.ScrollIntoView(itemRow);
                    // Focus moves to the grid so the keyboard works from the reselected row.
                    FinancialAccountDataGrid.Focus();
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadData(null);
            // Column layout is restored per user, keyed by the stored CurrentUserId setting.
            AppConfiguration.LoadGridConfig(FinancialAccountDataGrid, Properties.Settings.Default.CurrentUserId);
        }
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F2:
                    // Raising Click runs the same handler as a mouse click, so the shortcut gets
                    // the same selection checks and dialogs.
                    BtnAdd.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;
                case Key.F3:
                    BtnEdit.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;
                case Key.F8:
                    BtnDelete.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;
                case Key.Escape:
                    Close();
                    break;
            }
        }
        private void BtnSaveGridConfig_Click(object sender, RoutedEventArgs e)
        {
            AppConfiguration.SaveGridConfig(FinancialAccountDataGrid, Properties.Settings.Default.CurrentUserId);
        }
        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            LoadData(null);
        }
        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            WinFinancialAccount OpenWindow = new WinFinancialAccount();
            // A cancelled dialog leaves the grid as it was, with no reload.
            if (OpenWindow.ShowDialog() == true)
                LoadData(null);
        }
        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            if (FinancialAccountDataGrid.SelectedItem != null)
            {
                // The cast holds because the grid is filled only with FinancialAccount items.
                FinancialAccount SelectedRow = (FinancialAccount)FinancialAccountDataGrid.SelectedItem;

                WinFinancialAccount OpenWindow = new WinFinancialAccount(SelectedRow);
                // The edited row is passed back so the updated account is reselected and scrolled
                // into view.
                if (OpenWindow.ShowDialog() == true)
                    LoadData(SelectedRow);
            }
            else
                MessageBox.Show("لطفا یک رکورد را برای ویرایش انتخاب کنید");
        }
        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The confirmation comes before the selection check, so with no row selected the
                // user confirms first and then sees the selection message.
                if (MessageBox.Show("آیا از حذف ایتم انتخاب شده مطمئن هستید؟", "تایید عملیات", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
                {
                    if (FinancialAccountDataGrid.SelectedItem != null)
                    {
                        FinancialAccount SelectedRow = (FinancialAccount)FinancialAccountDataGrid.SelectedItem;

                        // Fully qualified because the bare name FinancialAccount here means the
                        // model type.
                        var DeleteRow = new TozinProject.UseCases.Financial.FinancialAccount();
                        DeleteRow.DeleteFinancialAccount(SelectedRow.Id);

                        LoadData(null);
                    }
                    else
                        MessageBox.Show("لطفا یک رکورد را برای حذف انتخاب کنید");
                }
            }
            catch (Exception ex)
            {
                // Any exception from the delete or the reload is shown as a message, and the grid
                // is not reloaded.
                MessageBox.Show(ex.Message);
            }
        }
        private void BtnFinanceReport_Click(object sender, RoutedEventArgs e)
        {
            if (FinancialAccountDataGrid.SelectedItem == null)
            {
                MessageBox.Show("لطفا یک رکورد را برای گزارش انتخاب کنید");
                return;
            }

            // Both ends default to the current time unless an earlier report stored a range in
            // App.
            DateTime fdatetime = DateTime.Now;
            DateTime todatetime = DateTime.Now;
            if (App.FromDateTime != null)
                fdatetime = (DateTime)App.FromDateTime;

            if (App.ToDateTime != null)
                todatetime = (DateTime)App.ToDateTime;

            WinSelectedDate winSelectedDate = new WinSelectedDate(fdatetime, todatetime);
            winSelectedDate.ShowDialog();
            if (winSelectedDate.DialogResult == true)
            {
                // Stores the chosen range app-wide so the next report dialog opens with it.
                App.FromDateTime = winSelectedDate.myFromDateTime.getMiladiDateTime();
                App.ToDateTime = winSelectedDate.myToDateTime.getMiladiDateTime();

                // The selected account and the Gregorian forms of the chosen dates are passed to
                // the detail window.
                FinancialDetailList cashBoxMovement = new FinancialDetailList((FinancialAccount)FinancialAccountDataGrid.SelectedItem ,winSelectedDate.myFromDateTime.getMiladiDateTime(), winSelectedDate.myToDateTime.getMiladiDateTime());
                cashBoxMovement.ShowDialog();
            }
        }
        private void BtnSetFontGrid_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new FontSelectionDialog(FinancialAccountDataGrid.FontFamily, FinancialAccountDataGrid.FontSize);
            if (dialog.ShowDialog() == true)
            {
                // The dialog returns a font family name, which is turned into a FontFamily here.
                FinancialAccountDataGrid.FontFamily = new System.Windows.Media.FontFamily(dialog.SelectedFontFamily);
                FinancialAccountDataGrid.FontSize = dialog.SelectedFontSize;
            }
        }
        private void BtnTransferAccountToAccount_Click(object sender, RoutedEventArgs e)
        {
            // The selection is captured before the dialog so it can be restored after the reload;
            // with none selected, LoadData selects no row.
            FinancialAccount? SelectedRow = null;
            if (FinancialAccountDataGrid.SelectedItem != null)
                SelectedRow = (FinancialAccount)FinancialAccountDataGrid.SelectedItem;

            WinTransferAccountToAccount OpenWindow = new WinTransferAccountToAccount();
            if (OpenWindow.ShowDialog() == true)
                LoadData(SelectedRow);
        }
    }
}
