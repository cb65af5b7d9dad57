/*
 * Lists the empty weighings between two dates and lets the user add, edit, delete, search, print
 * and adjust the grid. The constructor stores the date range, appends it to the title in Persian
 * yyyy-MM-dd form and calls LoadData, which fetches the rows and rebinds the grid helper. On load,
 * the print drop-down gets one item per saved report of this window's report group, plus a report
 * management item. Add, edit and delete reload the list only when their dialog or deletion reports
 * success, and F2, F3 and F8 raise the matching buttons' Click events.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using TozinProject.Common;
using TozinProject.Controls;
using TozinProject.Data;
using TozinProject.DTOs.Responses.Weighing.Empty;
using TozinProject.Enums;
using TozinProject.Helpers;
using TozinProject.Models;
using TozinProject.UseCases.Weighing;
using TozinProject.Views.Report;

namespace TozinProject.Views.Empty
{
    public partial class EmptyWeightList : Window
    {
        private ApplicationDbContext _dbContext;

        private MyDataGridHelper<EmptyDTO> MDG;

        /// <summary>
        /// Selects which saved reports appear in the print drop-down and which group the report
        /// manager opens.
        /// </summary>
        private GroupNameReport ReportGroupName = GroupNameReport.EmptyWeightList;

        /// <summary>
        /// Kept so every reload and report call reuses the range the window was opened with.
        /// </summary>
        private DateTime FromDate;

        private DateTime ToDate;


        public EmptyWeightList(DateTime fromDate , DateTime toDate)
        {
            InitializeComponent();
            FromDate = fromDate;
            ToDate = toDate;

            Title += " از تاریخ : " + PersianDate.Parse(fromDate).ToString("yyyy-MM-dd") + " تا تاریخ : " + PersianDate.Parse(toDate).ToString("yyyy-MM-dd");
            LoadData(FromDate, ToDate);
        }

        /// <summary>
        /// Each call builds a new MyDataGridHelper over freshly fetched rows and replaces MDG. The
        /// saved grid layout for the current user is then applied, and the search box is wired to
        /// the new helper.
        /// </summary>
        public void LoadData(DateTime fromDate, DateTime toDate)
        {

            TozinProject.UseCases.Weighing.Empty empty = new();
            var emptyList = empty.GetEmptyListData(fromDate, toDate);
            MDG = new MyDataGridHelper<EmptyDTO>(EmptyWeightListDataGrid, emptyList);
            AppConfiguration.LoadGridConfig(EmptyWeightListDataGrid, Properties.Settings.Default.CurrentUserId);

            MDG.SetSearchTextBox(TxtAllSearch);

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Only this handler uses the context, to read the report list.
            _dbContext = new ApplicationDbContext();

            //لیست را برای نمایش اطلاعات گزارش برای دکمه مربوط به گزارشات را پر میکند
            _dbContext.Reports.Where(r => r.GroupName == ReportGroupName).ToList()
                                       .ForEach(r => PrintDropDownButton.Items.Add(
                                           new ListBoxItem() { Content = r.Name, Tag = new Action(() => Report_Clicked(r.Id)) }
                            ));

            PrintDropDownButton.Items.Add(new ListBoxItem() { Content = "مدیریت گزارش ها", Tag = new Action(() => ManageReport_Clicked(ReportGroupName)) });

            PrintDropDownButton.setContentButtonWithListItemText = false;
            PrintDropDownButton.setListWidthDropDownButton = false;
        }

        public void Report_Clicked(Guid ReportId)
        {
            ReportHelper reportHelper = new();
            // Only the selected rows are put into the report data, so printing with nothing
            // selected gives a report with no rows.
            var dsReport = reportHelper.GenerateDsReport(EmptyWeightListDataGrid.SelectedItems, new EmptyDTO());

            reportHelper.StartWinFormsReportApp(dsReport, false, ReportId);
        }


        private void ManageReport_Clicked(GroupNameReport GroupName)
        {
            ReportHelper reportHelper = new();
            var dsReport = reportHelper.GenerateDsReport(EmptyWeightListDataGrid.SelectedItems, new EmptyDTO());

            // The dates are passed in the same Persian yyyy-MM-dd form used in the window title.
            new ReportList(dsReport, GroupName, fromDate: PersianDate.Parse(FromDate).ToString("yyyy-MM-dd"), toDate: PersianDate.Parse(ToDate).ToString("yyyy-MM-dd")).ShowDialog();
        }


        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F2:
                    BtnAdd.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                    break;
                case Key.F3:
                    BtnEdit.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                    break;
                case Key.F8:
                    BtnDelete.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                    break;
                case Key.Escape:
                    // Setting DialogResult is only allowed when the window was opened with
                    // ShowDialog, and it also closes the window.
                    DialogResult = false;
                    Close();
                    break;
                default:
                    break;
            }
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (new WinEmptyWeight().ShowDialog() == true)
                LoadData(FromDate, ToDate);
        }

        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            // Editing requires exactly one selected row; zero or several rows only show a message.
            if (EmptyWeightListDataGrid.SelectedItems.Count != 1)
            {
                MessageBox.Show("لطفا یک رکورد را برای ویرایش انتخاب کنید");
                return;
            }
            var row = (EmptyDTO)EmptyWeightListDataGrid.SelectedItems[0];
            // The empty of a full-special or concrete weighing is edited in that weighing's own
            // window, as its list does, so its ledger entry and history follow the change.
            Window edit = (TozinMyFullType)row.TozinMyFullType switch
            {
                TozinMyFullType.FullSpecial => new Views.FullSpecial.WinFullSpecialEdit(row.Id),
                TozinMyFullType.Beton => new Views.Beton.BetonWeightEdit(row.Id),
                _ => new WinEmptyWeightEdit(row.EmptyId)
            };
            if (edit.ShowDialog() == true)
                LoadData(FromDate, ToDate);
        }

        private async void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (EmptyWeightListDataGrid.SelectedItems.Count != 1)
            {
                MessageBox.Show("لطفا یک رکورد را برای حذف انتخاب کنید");
                return;
            }
            // The && short-circuits, so DeleteTozin runs only after the user answers Yes. No is
            // the default button, so pressing Enter cancels. The list reloads only when the
            // deletion returns true.
            if (MessageBox.Show("آیا از حذف رکورد مطمئن هستید؟", "تایید عملیات", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes
                && await new UseCases.Weighing.Tozin().DeleteTozin(((EmptyDTO)EmptyWeightListDataGrid.SelectedItems[0]).Id))
            {
                MessageBox.Show("حذف رکورد با موفقیت انجام شد");
                LoadData(FromDate, ToDate);
            }
        }

        private void BtnSetFontGrid_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Views.ExtraView.FontSelectionDialog(EmptyWeightListDataGrid.FontFamily, EmptyWeightListDataGrid.FontSize);
            // The chosen font applies to this grid only, and nothing is saved here.
            if (dialog.ShowDialog() == true)
            {
                EmptyWeightListDataGrid.FontFamily = new System.Windows.Media.FontFamily(dialog.SelectedFontFamily);
                EmptyWeightListDataGrid.FontSize = dialog.SelectedFontSize;
            }
        }

        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            LoadData(FromDate, ToDate);
        }

        private void BtnSaveGridConfig_Click(object sender, RoutedEventArgs e)
        {
            AppConfiguration.SaveGridConfig(EmptyWeightListDataGrid, Properties.Settings.Default.CurrentUserId);
        }

        private void BtnOpenSearchPage_Click(object sender, RoutedEventArgs e)
        {
            // MDG always exists here, because the constructor's LoadData call assigns it before
            // the window can be used.
            MDG.showSearchWindow(TozinReportFormType.Empty);
        }

    }
}
