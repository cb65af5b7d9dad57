/*
 * Shows the full-special weighing records for a fixed date range in a WPF window, and lets the
 * user add, edit, delete, print and inspect them. The constructor stores the range and starts
 * LoadData. LoadData fetches the rows through the FullSpecial use case, honouring the show-deleted
 * flag. It then rebuilds the grid helper, restores the user's saved column layout and reapplies
 * the search text. Window_Loaded fills the print drop-down with stored reports for this group and
 * a management entry. Add, edit, refresh and the show-deleted checkbox all call LoadData again
 * afterwards. F2, F3 and F8 fire the add, edit and delete buttons, and Escape closes the window
 * with a false result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TozinProject.Common;
using TozinProject.Data;
using TozinProject.Enums;
using TozinProject.Helpers;
using TozinProject.Views.Report;
using TozinProject.DTOs.Responses.Weighing.FullSpecial;
using TozinProject.Properties;
using TozinProject.UseCases.Weighing;
using TozinProject.Views.ExtraView;
using System.Windows.Controls.Primitives;
using System.Threading.Tasks;
namespace TozinProject.Views.FullSpecial
{
    /// <summary>
    /// Interaction logic for FullSpecialweightList.xaml
    /// </summary>
    public partial class FullSpecialweightList : Window
    {
        /// <summary>
        /// Created in Window_Loaded and used only there, to read the report definitions.
        /// </summary>
        private ApplicationDbContext _dbContext;
        /// <summary>
        /// The same group key selects which stored reports appear in the print menu and is passed
        /// to the report manager.
        /// </summary>
        GroupNameReport ReportGroupName = GroupNameReport.FullSpecialWeightList;
        /// <summary>
        /// Replaced on every LoadData call, so it stays null until the first load completes.
        /// </summary>
        MyDataGridHelper<FullSpecialDTO> MDG;
        /// <summary>
        /// Holds the rows from the most recent load and is replaced wholesale each time.
        /// </summary>
        List<FullSpecialDTO> fullSpecialWeightListModel;
        ReportHelper reportHelper = new ReportHelper();
        DateTime FromDate;
        DateTime ToDate;
        /// <summary>
        /// Sent with every load request; only the checkbox handlers change it.
        /// </summary>
        private bool _ShowDeletedRows = false;
        public FullSpecialweightList(DateTime fromDate, DateTime toDate)
        {
            InitializeComponent();
            FromDate = fromDate;
            ToDate = toDate;
            this.Title += $" از تاریخ : {PersianDate.Parse(fromDate).ToString("yyyy-MM-dd")} تا تاریخ : {PersianDate.Parse(toDate).ToString("yyyy-MM-dd")}";
            // The constructor returns while the request is still running; any error is shown by
            // LoadData's own catch block.
            LoadData(FromDate, ToDate);
        }

        /// <summary>
        /// If the request throws, only the message is shown and the grid keeps whatever it showed
        /// before.
        /// </summary>
        public async Task LoadData(DateTime fromDate, DateTime toDate)
        {
            try
            {
                UseCases.Weighing.FullSpecial fullSpecial = new UseCases.Weighing.FullSpecial();
                FullSpecialFilterDTO FullSpecialFilter = new FullSpecialFilterDTO
                {
                    FromDate = fromDate,
                    ToDate = toDate,
                    ShowDeletedRows = _ShowDeletedRows
                };

                var response = await fullSpecial.GetFullSpecialListData(FullSpecialFilter);
                fullSpecialWeightListModel = response.Data;
                // A new helper is built over the fresh list each time, rather than the old one
                // being updated.
                MDG = new MyDataGridHelper<FullSpecialDTO>(FullSpecialWeightListDataGrid, fullSpecialWeightListModel);
                // The layout is applied after the helper has bound the grid and is keyed by the
                // current user id.
                AppConfiguration.LoadGridConfig(FullSpecialWeightListDataGrid, Settings.Default.CurrentUserId);
                MDG.SetSearchTextBox(TxtAllSearch);
                // Reapplying the existing search text means a filter the user typed still holds
                // after a refresh or an edit.
                MDG.ApplyFilterAllColumns(TxtAllSearch.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _dbContext = new ApplicationDbContext();
            // Each report's id is captured in a closure that is stored as an Action in the item's
            // Tag.
            _dbContext.Reports.Where(r => r.GroupName == ReportGroupName).ToList().ForEach(r =>
            {
                PrintDropDownButton.Items.Add(new ListBoxItem { Content = r.Name, Tag = new Action(() => Report_Clicked(r.Id)) });
            });
            // The management entry is added after all stored reports, so it is always the last
            // item.
            PrintDropDownButton.Items.Add(new ListBoxItem { Content = "مدیریت گزارش ها", Tag = (Action)(() => ManageReport_Clicked(ReportGroupName)) });
            PrintDropDownButton.setContentButtonWithListItemText = false;
            PrintDropDownButton.setListWidthDropDownButton = false;
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {

            // Any other key passes through unhandled.
            switch (e.Key)
            {

                case Key.F2:
                    // Raising Click sends the key press through the same handler as a mouse click.
                    BtnAdd.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;

                case Key.F3:
                    BtnEdit.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;

                case Key.F8:
                    BtnDelete.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;

                case Key.Escape:
                    this.DialogResult = false;
                    this.Close();
                    break;
            }
        }

        public void Report_Clicked(Guid ReportId)
        {
            // The dataset is built only from the selected rows, with a new FullSpecialDTO instance
            // passed alongside them.
            var ds = reportHelper.GenerateDsReport(FullSpecialWeightListDataGrid.SelectedItems, new FullSpecialDTO());
            reportHelper.StartWinFormsReportApp(ds, false, ReportId);
        }

        private void ManageReport_Clicked(GroupNameReport GroupName)
        {
            var ds = reportHelper.GenerateDsReport(FullSpecialWeightListDataGrid.SelectedItems, new FullSpecialDTO());
            // The range reaches the report list as Persian-calendar strings, and the last argument
            // is null.
            var reportList = new ReportList(ds, GroupName,
                PersianDate.Parse(FromDate).ToString("yyyy-MM-dd"),
                PersianDate.Parse(ToDate).ToString("yyyy-MM-dd"),
                null);
            reportList.ShowDialog();
        }

        private async void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            // As from the main window, but without a live reading: the weight is typed in.
            var win = new WinFullSpecial(0);
            if (win.ShowDialog() == true)
            {
                // An SMS is queued and sent only when the dialog was confirmed and the user chose
                // to send one.
                if (win.SendSMS)
                {
                    var _sms = new TozinProject.UseCases.Sms.Sms();
                    // The message for this record is inserted first so that the following send run
                    // includes it.
                    await _sms.InsertSmsAsyncFullSpecial(win.tozinId);
                    await _sms.RunAsyncSendSMS();
                }
                await LoadData(FromDate, ToDate);
            }
        }

        private async void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            // Exactly one row must be selected; both zero and several rows fall to the message
            // below.
            if (FullSpecialWeightListDataGrid.SelectedItems.Count == 1)
            {
                int Id = ((FullSpecialDTO)FullSpecialWeightListDataGrid.SelectedItems[0]).TozinId;
                WinFullSpecialEdit winFullSpecialEdit = new WinFullSpecialEdit(Id);
                winFullSpecialEdit.ShowDialog();
                if (winFullSpecialEdit.DialogResult == true)
                {
                    await LoadData(FromDate, ToDate);
                    // After the reload the rows are new objects, so the edited row is found again
                    // by TozinId to restore selection, scrolling and focus. If the row no longer
                    // appears, for example because the search filter hides it, nothing is
                    // selected.
                    var editedItem = FullSpecialWeightListDataGrid.Items.Cast<FullSpecialDTO>().FirstOrDefault(x => x.TozinId == Id);
                    if (editedItem != null)
                    {
                        FullSpecialWeightListDataGrid.SelectedItem = editedItem;
                        FullSpecialWeightListDataGrid.CurrentItem = editedItem;
                        FullSpecialWeightListDataGrid.ScrollIntoView(editedItem);
                        FullSpecialWeightListDataGrid.Focus();
                    }
                }
            }
            else
            {
                MessageBox.Show("لطفا یک رکورد را برای ویرایش انتخاب کنید");
            }
        }

        private async void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (FullSpecialWeightListDataGrid.SelectedItems.Count == 1)
            {
                int tozinId = ((FullSpecialDTO)FullSpecialWeightListDataGrid.SelectedItems[0]).TozinId;
                // No is the default button, so pressing Enter does not delete.
                if (MessageBox.Show("آیا از حذف رکورد مطمئن هستید؟", "تایید عملیات", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    Tozin tozin = new Tozin();
                    // False means the user may not delete; DeleteTozin has said so itself.
                    if (await tozin.DeleteTozin(tozinId))
                    {
                        MessageBox.Show("حذف رکورد با موفقیت انجام شد");
                        LoadData(FromDate, ToDate);
                        MDG.ApplyFilterAllColumns(TxtAllSearch.Text);
                    }
                }
            }
            else
            {
                MessageBox.Show("لطفا یک رکورد را برای ویرایش انتخاب کنید");
            }
        }

        private async void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            await LoadData(FromDate, ToDate);
        }

        private void BtnSaveGridConfig_Click(object sender, RoutedEventArgs e)
        {
            // Saved under the current user id, the same key LoadGridConfig reads on every load.
            AppConfiguration.SaveGridConfig(FullSpecialWeightListDataGrid, Settings.Default.CurrentUserId);
        }

        private void BtnOpenSearchPage_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing until the first load has created the helper.
            MDG?.showSearchWindow(TozinReportFormType.FullSpecial);
        }

        private void BtnSetFontGrid_Click(object sender, RoutedEventArgs e)
        {
            var fontDialog = new FontSelectionDialog(
                                  this.FullSpecialWeightListDataGrid.FontFamily,
                                  this.FullSpecialWeightListDataGrid.FontSize
                              );

            // Font changes are applied to the grid only when the dialog returns true.
            if (fontDialog.ShowDialog() == true)
            {
                this.FullSpecialWeightListDataGrid.FontFamily = new System.Windows.Media.FontFamily(fontDialog.SelectedFontFamily);
                this.FullSpecialWeightListDataGrid.FontSize = fontDialog.SelectedFontSize;
            }
        }

        private async void BtnShowLog_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                // With no selection this index throws, and the catch below shows that exception's
                // message.
                int tozinId = ((FullSpecialDTO)FullSpecialWeightListDataGrid.SelectedItems[0]).TozinId;
                Tozin tozin = new Tozin();
                var logTozin = await tozin.GetLogTozin(tozinId);
                // Table index 1 holds the edit entries; when it is empty the exception routes a
                // notice through the same catch.
                if (logTozin.Tables[1].Rows.Count == 0)
                {
                    throw new Exception("تا کنون هیچ ویرایشی روی این توزین انجام نشده است");
                }
                // Holding F7 or F8 while clicking opens the log report in design mode.
                bool IsDesignMode = Keyboard.IsKeyDown(Key.F7) || Keyboard.IsKeyDown(Key.F8);
                // The log uses a fixed report id instead of one chosen from the print menu.
                reportHelper.StartWinFormsReportApp(logTozin, IsDesignMode, Guid.Parse("00000000-1111-2222-3333-444444444444"));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private async void ChkShowDeletedRows_Checked(object sender, RoutedEventArgs e)
        {
            _ShowDeletedRows = true;
            // Toggling the checkbox queries the data again rather than filtering the rows already
            // loaded.
            await LoadData(FromDate, ToDate);
        }

        private async void ChkShowDeletedRows_Unchecked(object sender, RoutedEventArgs e)
        {
            _ShowDeletedRows = false;
            await LoadData(FromDate, ToDate);
        }
    }
}
