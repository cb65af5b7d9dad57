/*
 * Shows the Beton weighings recorded between two dates in a grid, with add, edit, delete, log and
 * print actions. The constructor stores the date range and starts LoadData, which fetches the rows
 * through the Beton use case, wraps the grid in a MyDataGridHelper and restores the current user's
 * saved column layout. Window_Loaded fills the print drop-down from stored report definitions of
 * one group. Add, edit and delete open dialogs or call use cases, then reload with the same stored
 * dates. FromDate, ToDate, the row list and the grid helper are shared by every handler.
 */
using AutoMapper;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TozinProject.Common;
using TozinProject.Controls;
using TozinProject.Data;
using TozinProject.DTOs.Responses.Weighing.Beton;
using TozinProject.Enums;
using TozinProject.Helpers;
using TozinProject.Models;
using TozinProject.UseCases.Weighing;
using TozinProject.Views.ExtraView;
using TozinProject.Views.Report;

namespace TozinProject.Views.Beton
{
    public partial class BetonWeightList : Window
    {

        /// <summary>
        /// Created in Window_Loaded and used there only to read report definitions.
        /// </summary>
        private ApplicationDbContext _dbContext;
        /// <summary>
        /// Selects which stored reports appear in the print menu, and is handed to the report
        /// manager.
        /// </summary>
        private GroupNameReport ReportGroupName = GroupNameReport.BetonWeightList;

        /// <summary>
        /// Assigned by LoadData and replaced on each reload; it stays null until the first load
        /// finishes.
        /// </summary>
        private MyDataGridHelper<BetonDTO> MDG;
        private List<BetonDTO> betonWeightListModel;
        private ReportHelper reportHelper = new ReportHelper();

        /// <summary>
        /// Fixed at construction; every reload and the report manager reuse these two dates.
        /// </summary>
        private DateTime FromDate;
        private DateTime ToDate;
        public BetonWeightList(DateTime fromDate, DateTime toDate)
        {
            InitializeComponent();

            FromDate = fromDate;
            ToDate = toDate;

            // Each date goes through Parse and is formatted as year-month-day before being
            // appended to the title.
            this.Title += " از تاریخ : " + fromDate.Parse().ToString("yyyy-MM-dd") + " تا تاریخ : " + toDate.Parse().ToString("yyyy-MM-dd");

            // The returned task is not awaited, so the window can appear before the grid is
            // filled.
            LoadData(FromDate, ToDate);
        }



        /// <summary>
        /// Any exception is shown as a message box and is not rethrown, so the grid and helper keep
        /// whatever the previous load left.
        /// </summary>
        public async Task LoadData(DateTime fromDate, DateTime toDate)
        {
            try
            {

                TozinProject.UseCases.Weighing.Beton _BetonUseCases = new TozinProject.UseCases.Weighing.Beton();

                BetonFilterDTO betonFilterDTO = new BetonFilterDTO()
                {
                    FromDate = fromDate,
                    ToDate = toDate,
                };



                // Only the Data rows of the response are used here.
                var betonWeightListpaginatedResponse = await _BetonUseCases.GetBetonListData(betonFilterDTO);
                betonWeightListModel = betonWeightListpaginatedResponse.Data;

                // A new helper is built on each load, so the search box is attached to it again
                // below.
                MDG = new(BetonWeightListDataGrid, betonWeightListModel);

                // The layout is applied after the rows are bound, keyed by the current user's id.
                AppConfiguration.LoadGridConfig(BetonWeightListDataGrid, TozinProject.Properties.Settings.Default.CurrentUserId);
                MDG.SetSearchTextBox(TxtAllSearch);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _dbContext = new ApplicationDbContext();

            // Each matching report adds an item whose Tag holds an Action that opens that report's
            // id; the lambda captures the report of its own iteration.
            _dbContext.Reports.Where(r => r.GroupName == ReportGroupName).ToList().ForEach(r =>
            {
                PrintDropDownButton.Items.Add(new ListBoxItem()
                {
                    Content = r.Name,
                    Tag = new Action(() => Report_Clicked(r.Id))
                });
            });
            // Added after the reports, so the manager entry is always last.
            PrintDropDownButton.Items.Add(new ListBoxItem()
            {
                Content = "مدیریت گزارش ها",
                Tag = new Action(() => ManageReport_Clicked(ReportGroupName))
            });

            PrintDropDownButton.setContentButtonWithListItemText = false;

            PrintDropDownButton.setListWidthDropDownButton = false;
        }
        /// <summary>
        /// The dataset holds only the rows selected in the grid, and the report opens without the
        /// designer.
        /// </summary>
        public void Report_Clicked(Guid ReportId)
        {
            var reportDs = reportHelper.GenerateDsReport(BetonWeightListDataGrid.SelectedItems, new BetonDTO());
            reportHelper.StartWinFormsReportApp(reportDs, OpenDesign: false, ReportId: ReportId);
        }

        private void ManageReport_Clicked(GroupNameReport GroupName)
        {
            var reportDs = reportHelper.GenerateDsReport(BetonWeightListDataGrid.SelectedItems, new BetonDTO());

            // The manager receives the selected rows, the group and both dates as year-month-day
            // strings.
            var Report = new Report.ReportList(reportDs, GroupName, fromDate: FromDate.Parse().ToString("yyyy-MM-dd"), toDate: ToDate.Parse().ToString("yyyy-MM-dd"));

            Report.ShowDialog();
        }


        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // F2, F3 and F8 raise Click on the buttons, so the shortcuts run the same handlers as
            // the mouse.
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
                    // WPF allows setting DialogResult only when the window was opened with
                    // ShowDialog.
                    DialogResult = false;
                    this.Close();
                    break;



                default:
                    break;
            }
        }



        private void BtnSaveGridConfig_Click(object sender, RoutedEventArgs e)
        {
            // Stores the current column layout under the user's id; LoadData restores it.
            AppConfiguration.SaveGridConfig(BetonWeightListDataGrid, TozinProject.Properties.Settings.Default.CurrentUserId);
        }
        private void BtnSetFontGrid_Click(object sender, RoutedEventArgs e)
        {
            FontSelectionDialog fontSelectionDialog = new FontSelectionDialog(BetonWeightListDataGrid.FontFamily, BetonWeightListDataGrid.FontSize);
            // Font changes apply only when the dialog returns true.
            if (fontSelectionDialog.ShowDialog() == true)
            {
                BetonWeightListDataGrid.FontFamily = new System.Windows.Media.FontFamily(fontSelectionDialog.SelectedFontFamily);
                BetonWeightListDataGrid.FontSize = fontSelectionDialog.SelectedFontSize;
            }
        }

        #region Search
        private void BtnOpenSearchPage_Click(object sender, RoutedEventArgs e)
        {
            // Before the first load finishes MDG is null, and the button does nothing.
            MDG?.showSearchWindow(TozinReportFormType.Beton);
        }

        #endregion

        #region Operations

        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Not awaited; failures are reported inside LoadData.
            LoadData(FromDate, ToDate);
        }

        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            // Exactly one selected row is required; zero or several show the message instead.
            if (BetonWeightListDataGrid.SelectedItems.Count == 1)
            {
                var BetonWeightId = ((BetonDTO)BetonWeightListDataGrid.SelectedItems[0]).TozinId;
                var BetonUpdatePage = new BetonWeightEdit(BetonWeightId);

                BetonUpdatePage.ShowDialog();
                // The list is reloaded only when the edit dialog returns true.
                if (BetonUpdatePage.DialogResult == true)
                {
                    LoadData(FromDate, ToDate);
                }
            }
            else
                MessageBox.Show("لطفا یک رکورد را برای ویرایش انتخاب کنید");
        }
        private async void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            // As from the main window, but without a live reading: the weight is typed in.
            var win = new BetonWeight(0);
            // SMS and reload happen only when the dialog is confirmed; the SMS is first queued for
            // the dialog's tozinId, then sending runs.
            if (win.ShowDialog() == true)
            {
                if (win.SendSMS)
                {
                    var _sms = new TozinProject.UseCases.Sms.Sms();
                    await _sms.InsertSmsAsyncBeton(win.tozinId);
                    await _sms.RunAsyncSendSMS();
                }
                await LoadData(FromDate, ToDate);
            }
        }
        private async void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            // The same single-row rule as editing applies, with the same message.
            if (BetonWeightListDataGrid.SelectedItems.Count == 1)
            {
                int tozinId = ((BetonDTO)BetonWeightListDataGrid.SelectedItems[0]).TozinId;
                if (MessageBox.Show("آیا از حذف رکورد مطمئن هستید؟", "تایید عملیات", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    TozinProject.UseCases.Weighing.Tozin tozinUseCases = new TozinProject.UseCases.Weighing.Tozin();
                    // The delete is awaited before the success message and the reload. False means
                    // the user may not delete; DeleteTozin has said so itself.
                    if (await tozinUseCases.DeleteTozin(tozinId))
                    {
                        MessageBox.Show("حذف رکورد با موفقیت انجام شد");
                        await LoadData(FromDate, ToDate);
                        // The helper was rebuilt by LoadData, so the current search text is
                        // applied again to keep the filtered view.
                        MDG.ApplyFilterAllColumns(TxtAllSearch.Text);
                    }
                }
            }
            else
                MessageBox.Show("لطفا یک رکورد را برای ویرایش انتخاب کنید");
        }


        #endregion


        #region MyRegion
        private async void BtnShowLog_Click(object sender, RoutedEventArgs e)
        {
            // With several rows selected, only the first one's log is shown.
            if (BetonWeightListDataGrid.SelectedItems.Count == 0)
                return;

            int tozinId = ((BetonDTO)BetonWeightListDataGrid.SelectedItems[0]).TozinId;

            TozinProject.UseCases.Weighing.Tozin tozinCases = new TozinProject.UseCases.Weighing.Tozin();
            // The log rows are passed to the report app under a fixed report id.
            var dataRows = await tozinCases.GetLogTozin(tozinId);

            // Holding either Ctrl key while clicking opens the log report in the designer.
            bool openDesign = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
            reportHelper.StartWinFormsReportApp(dataRows, OpenDesign: openDesign, ReportId: Guid.Parse("00000000-1111-2222-3333-444444444444"));

        }
        #endregion
    }
}
