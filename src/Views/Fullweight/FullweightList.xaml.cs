/*
 * Shows the weighing records between two dates in a searchable grid and drives the add, edit,
 * delete, refresh and report actions on them. The constructor stores the range and loads it
 * through LoadData, which every successful add, edit or delete calls again to rebuild the grid.
 * Window_Loaded fills the print drop-down from the database, and each report action is built from
 * the rows currently selected in the grid. Function keys are routed to the same button handlers
 * that clicks use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TozinProject.Data;
using TozinProject.Enums;
using TozinProject.Models;
using TozinProject.Helpers;
using TozinProject.UseCases.Weighing;
using TozinProject.DTOs.Responses.Weighing.Full;
using TozinProject.Common;
using TozinProject.Views.ExtraView;

namespace TozinProject.Views.Fullweight
{
    public partial class FullweightList : Window
    {
        /// <summary>
        /// Created in Window_Loaded, so it is null until the window has loaded.
        /// </summary>
        private ApplicationDbContext _dbContext;
        /// <summary>
        /// Replaced on every LoadData call; the search window in BtnOpenSearchPage_Click uses
        /// whichever instance is current.
        /// </summary>
        private MyDataGridHelper<FullDTO> MDG;
        /// <summary>
        /// Selects which stored reports appear in the print drop-down and which group the report
        /// manager opens with.
        /// </summary>
        GroupNameReport ReportGroupName = GroupNameReport.FullWeightList;
        /// <summary>
        /// Kept so that reloads and the report manager use the same range the window was opened
        /// with.
        /// </summary>
        DateTime FromDate;
        DateTime ToDate;

        public FullweightList(DateTime fromDate, DateTime toDate)
        {
            InitializeComponent();
            FromDate = fromDate;
            ToDate = toDate;
            // Both dates are converted to the Persian calendar and appended to the window title in
            // year-month-day form.
            Title += " از تاریخ : " + PersianDate.Parse(fromDate).ToString("yyyy-MM-dd") + " تا تاریخ : " + PersianDate.Parse(toDate).ToString("yyyy-MM-dd");
            LoadData(FromDate, ToDate);
        }

        public void LoadData(DateTime fromDate, DateTime toDate)
        {
            // Builds a new helper around fresh data on each call, then reapplies the current
            // user's saved grid configuration and rebinds the search box to the new helper.
            UseCases.Weighing.Full UCFull = new UseCases.Weighing.Full();
            List<FullDTO> data = UCFull.GetFullListData(fromDate, toDate);
            MDG = new MyDataGridHelper<FullDTO>(FullWeightListDataGrid, data);
            AppConfiguration.LoadGridConfig(FullWeightListDataGrid, Properties.Settings.Default.CurrentUserId);
            MDG.SetSearchTextBox(TxtAllSearch);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _dbContext = new ApplicationDbContext();

            var reports = _dbContext.Reports
                .Where(r => r.GroupName == ReportGroupName)
                .ToList();

            // Each lambda captures its own report, so an item's Action opens that item's report
            // id.
            reports.ForEach(r =>
            {
                PrintDropDownButton.Items.Add(new ListBoxItem()
                {
                    Content = r.Name,
                    Tag = new Action(() => Report_Clicked(r.Id))
                });
            });

            // Added after the stored reports, so the management entry always comes last in the
            // list.
            PrintDropDownButton.Items.Add(new ListBoxItem()
            {
                Content = "مدیریت گزارش ها",
                Tag = new Action(() => ManageReport_Clicked(ReportGroupName))
            });

            PrintDropDownButton.setContentButtonWithListItemText = false;
            PrintDropDownButton.setListWidthDropDownButton = false;
        }

        public void Report_Clicked(Guid ReportId)
        {
            var RH = new ReportHelper();
            // Only the rows selected in the grid go into the report dataset; with nothing
            // selected, the dataset has no rows.
            var ds = RH.GenerateDsReport<FullDTO>(FullWeightListDataGrid.SelectedItems, new FullDTO());
            RH.StartWinFormsReportApp(ds,false, ReportId);
        }

        private void ManageReport_Clicked(GroupNameReport GroupName)
        {
            var RH = new ReportHelper();
            var ds = RH.GenerateDsReport<FullDTO>(FullWeightListDataGrid.SelectedItems, new FullDTO());
            // Dates are passed as Persian-calendar strings in the same format as the window title.
            var RL = new Report.ReportList(ds: ds,
                                           groupName: GroupName,
                                           fromDate: PersianDate.Parse(FromDate).ToString("yyyy-MM-dd"),
                                           toDate: PersianDate.Parse(ToDate).ToString("yyyy-MM-dd"),
                                           myExtraVariables: null);
            RL.ShowDialog();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // F2, F3 and F8 raise the Click event on the Add, Edit and Delete buttons, so the
            // keyboard follows the same checks as clicking.
            switch (e.Key)
            {
                case Key.F2:
                    BtnAdd.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;
                case Key.F3:
                    BtnEdit.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;
                case Key.F8:
                    BtnDelete.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;
                case Key.Escape:
                    DialogResult = false;
                    this.Close();
                    break;
            }
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            // The list reloads only when the add dialog returns true; a cancel leaves the grid
            // unchanged.
            if (new WinFullweight().ShowDialog() == true)
                LoadData(FromDate, ToDate);
        }

        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            // Editing needs exactly one selected row; selecting none or several shows a message
            // instead.
            if (FullWeightListDataGrid.SelectedItems.Count == 1)
            {
                FullweightEdit fullweightEdit = new FullweightEdit(tozinId: ((FullDTO)FullWeightListDataGrid.SelectedItems[0]).Id);
                fullweightEdit.ShowDialog();
                if(fullweightEdit.DialogResult.GetValueOrDefault())
                {
                    LoadData(FromDate, ToDate);
                }
            }
            else
            {
                MessageBox.Show("لطفا یک رکورد را برای ویرایش انتخاب کنید");
                return;
            }
        }

        private async void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (FullWeightListDataGrid.SelectedItems.Count != 1)
            {
                MessageBox.Show("لطفا یک رکورد را برای حذف انتخاب کنید");
                return;
            }
            // Because of the &&, the delete call runs only after the user answers Yes, and the
            // grid reloads only when the delete returns true.
            if (MessageBox.Show("آیا از حذف رکورد مطمئن هستید؟", "تایید عملیات", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes
                && await new UseCases.Weighing.Tozin().DeleteTozin(((FullDTO)FullWeightListDataGrid.SelectedItems[0]).Id))
            {
                MessageBox.Show("حذف رکورد با موفقیت انجام شد");
                LoadData(FromDate, ToDate);
            }
        }

        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            LoadData(FromDate, ToDate);
        }

        private void BtnSaveGridConfig_Click(object sender, RoutedEventArgs e)
        {
            AppConfiguration.SaveGridConfig(FullWeightListDataGrid, Properties.Settings.Default.CurrentUserId);
        }

        private void BtnOpenSearchPage_Click(object sender, RoutedEventArgs e)
        {
            // Relies on LoadData having already created the grid helper.
            MDG.showSearchWindow(TozinReportFormType.Full);
        }

        private void BtnSetFontGrid_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new FontSelectionDialog(FullWeightListDataGrid.FontFamily , FullWeightListDataGrid.FontSize);

            // The font is applied only to the grid on screen; BtnSaveGridConfig_Click is the
            // separate step that saves the grid configuration.
            if (dialog.ShowDialog() == true)
            {
                FullWeightListDataGrid.FontFamily = new System.Windows.Media.FontFamily(dialog.SelectedFontFamily);
                FullWeightListDataGrid.FontSize = dialog.SelectedFontSize;
            }
        }
    }
}
