/*
 * Shows the customer list in a searchable grid and lets the user add, edit, delete and refresh
 * customers, filter them by status, record payments to or from a customer, and print reports.
 * LoadData is the central step: it asks the customer use case for the list matching the current
 * status filter, then rebuilds the grid helper over the result. Most actions that change data call
 * it again afterwards, passing the affected row so that row is found by UId and selected again.
 * LoadData is async void and callers never await it, so anything a caller does right after the
 * call may run before the new rows arrive.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.EntityFrameworkCore;
using TozinProject.Data;
using TozinProject.Enums;
using TozinProject.Helpers;
using TozinProject.Models;
using TozinProject.Views.ExtraView;
using TozinProject.Views.Financial;
using TozinProject.Views.Report;

namespace TozinProject.Views.Customer
{
    public partial class CustomerList : Window
    {
        /// <summary>
        /// Replaced with a new helper on every LoadData, so the search box and filter are rebound
        /// to the fresh data each time.
        /// </summary>
        private MyDataGridHelper<DTOs.Responses.Customer.CustomerDTO> MDG;
        /// <summary>
        /// One context for the life of the window; here it is only used to read the report
        /// definitions for the print menu.
        /// </summary>
        private readonly ApplicationDbContext _dbContext = new ApplicationDbContext();
        private GroupNameReport ReportGroupName = GroupNameReport.CustomerList;
        /// <summary>
        /// True asks for customers with status 1 and false for status 0; changed from the status
        /// menu in CustomerStatus_Click.
        /// </summary>
        private bool _CustomerStatus = true;
        public CustomerList()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The row passed in is only used to find the same customer again by UId once the new list
        /// is loaded; null skips reselection and leaves the grid with no restored selection.
        /// </summary>
        private async void LoadData(DTOs.Responses.Customer.CustomerDTO isSelectedRow)
        {
            UseCases.Customer.Customer ucCustomers = new UseCases.Customer.Customer();
            DTOs.Requests.Customer.CustomerFilterDTO request = new DTOs.Requests.Customer.CustomerFilterDTO
            {
                CustomerStatus = _CustomerStatus == true ? 1 : 0,
            };
            var dtoResult = await ucCustomers.GetCustomerList(request);

            // پس از اتمام async، دیگر در ترد اصلی هستیم
            MDG = new MyDataGridHelper<DTOs.Responses.Customer.CustomerDTO>(CustomerDataGrid, dtoResult.Data);
            MDG.SetSearchTextBox(TxtAllSearch);            
            // Reapplies whatever search text is already typed, so a reload does not drop the
            // user's current filter.
            MDG.ApplyFilterAllColumns(TxtAllSearch.Text);
            if (isSelectedRow != null)
            {
                // The search is over the grid's visible items after filtering, so a customer
                // hidden by the search text is not selected even if it was reloaded.
                var item = CustomerDataGrid.Items.Cast<DTOs.Responses.Customer.CustomerDTO>().FirstOrDefault(x => x.UId == isSelectedRow.UId);
                if (item != null)
                {
                    CustomerDataGrid.SelectedItem = item;
                    CustomerDataGrid.CurrentItem = item;
                    CustomerDataGrid.ScrollIntoView(item);
                    CustomerDataGrid.Focus();
                }
            }
        }
        /// <summary>
        /// LoadData is started but not awaited, so the report menu is built while the customer list
        /// is still loading.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadData(null);
            var reports =await _dbContext.Reports.Where(r => r.GroupName == ReportGroupName).ToListAsync();
            // Each report becomes a menu item whose Tag holds the action to print it, capturing
            // that report's Id.
            reports.ForEach(r => PrintDropDownButton.Items.Add(new ListBoxItem { Content = r.Name, Tag = new Action(() => Report_Clicked(r.Id))}));
            // The last item always opens report management for this window's report group.
            PrintDropDownButton.Items.Add(new ListBoxItem { Content = "مدیریت گزارش ها" , Tag = new Action(() => ManageReport_Clicked(ReportGroupName))});
            PrintDropDownButton.setContentButtonWithListItemText = false;
            PrintDropDownButton.setListWidthDropDownButton = false;
            // Restores the grid layout saved per user by BtnSaveGridConfig_Click.
            AppConfiguration.LoadGridConfig(this.CustomerDataGrid, Properties.Settings.Default.CurrentUserId);
        }
        public void Report_Clicked(Guid ReportId)
        {
            ReportHelper reportHelper = new ReportHelper();
            // The dataset is built from the selected rows only, so printing with nothing selected
            // gives an empty dataset.
            var ds = reportHelper.GenerateDsReport<DTOs.Responses.Customer.CustomerDTO>(CustomerDataGrid.SelectedItems, new DTOs.Responses.Customer.CustomerDTO() { });
            reportHelper.StartWinFormsReportApp(ds, false, ReportId);
        }
        private void ManageReport_Clicked(GroupNameReport GroupName)
        {
            ReportHelper reportHelper = new ReportHelper();
            var ds = reportHelper.GenerateDsReport<DTOs.Responses.Customer.CustomerDTO>(CustomerDataGrid.SelectedItems, new DTOs.Responses.Customer.CustomerDTO() { });
            // A fixed, very wide date range is passed so report management is not limited by date;
            // both ends go through PersianDate and are formatted as yyyy-MM-dd strings.
            var fromDateString= PersianDate.Parse("1990-01-01").ToString("yyyy-MM-dd");
            var toDateString=PersianDate.Parse("2050-01-01").ToString("yyyy-MM-dd");
            ReportList reportList = new ReportList(ds, GroupName, fromDateString, toDateString, null);
            reportList.ShowDialog();
        }
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The function keys raise the buttons' Click events, so shortcuts take the same checks
            // and dialogs as clicking.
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
                    // Escape sets DialogResult to false before closing.
                    this.DialogResult = false;
                    this.Close();
                    break;
            }
        }
        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            var win = new WinCustomer();
            var dialogResult = win.ShowDialog();
            if (dialogResult == true)
            {
                LoadData(null);
                // Queued at Loaded priority so the selection runs after the grid has processed
                // pending layout; it selects whichever row is last at the moment the action runs.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (CustomerDataGrid.Items.Count == 0) return;

                    // 🔹 آخرین سطر
                    int lastIndex = CustomerDataGrid.Items.Count - 1;

                    // 🔹 انتخاب سطر آخر
                    CustomerDataGrid.SelectedIndex = lastIndex;

                    var last = CustomerDataGrid.SelectedItem;

                    // 🔹 رفتن به آخرین سطر
                    CustomerDataGrid.ScrollIntoView(last);

                    // 🔹 فوکوس
                    CustomerDataGrid.Focus();

                }), System.Windows.Threading.DispatcherPriority.Loaded);
            }
        }
        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            if (CustomerDataGrid.SelectedItem != null)
            {
                // The selected row is copied field by field into a new customer model for the edit
                // dialog.
                DTOs.Responses.Customer.CustomerDTO rowvalue = (DTOs.Responses.Customer.CustomerDTO)CustomerDataGrid.SelectedItem;
                WinCustomer win = new WinCustomer(new Models.Customer { 
                    UId = rowvalue.UId,
                    Credit = rowvalue.Credit,
                    CustomerCode= rowvalue.CustomerCode,
                    CustomerStatus = rowvalue.CustomerStatus,
                    ExtraCode = rowvalue.ExtraCode,
                    Fax = rowvalue.Fax,
                    Id = rowvalue.Id,
                    IsSendSms = rowvalue.IsSendSms,
                    Mobile = rowvalue.Mobile,
                    Name = rowvalue.Name,
                    NationalCode = rowvalue.NationalCode,
                    Phone = rowvalue.Phone,
                    Phone2 = rowvalue.Phone2,
                    Remain =rowvalue.Remain,
                    SyncedAt = rowvalue.SyncedAt,
                    Address = rowvalue.Address,
                    BankCardNumber = rowvalue.BankCardNumber,
                    CustomerType = rowvalue.CustomerType,
                });
                if (win.ShowDialog() == true)
                {
                    // Passing the edited row makes LoadData find it again by UId and reselect and
                    // scroll to it after the reload.
                    LoadData(rowvalue);
                }
            }
            else
            {
                MessageBox.Show("لطفا یک رکورد را برای ویرایش انتخاب کنید");
            }
        }
        private async void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (CustomerDataGrid.SelectedItem == null)
            {
                MessageBox.Show("لطفا یک رکورد را برای حذف انتخاب کنید");
                return;
            }
            // The default button is Yes, and anything other than Yes cancels the delete.
            if (MessageBox.Show("آیا از حذف ایتم انتخاب شده مطمئن هستید؟", "تایید عملیات", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) != MessageBoxResult.Yes)
                return;
            try
            {
                var customer = (DTOs.Responses.Customer.CustomerDTO)CustomerDataGrid.SelectedItem;
                // False means the user lacks the delete right; the use case has already said so.
                if (await new UseCases.Customer.Customer().DeleteCustomer(customer.Id))
                    LoadData(null);
            }
            catch (Exception ex)
            {
                // Any exception from the delete is shown as a message and the list is left as it
                // was.
                MessageBox.Show(ex.Message);
            }
        }
        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // SelectedItem may be null here, in which case LoadData reloads without restoring a
            // selection.
            DTOs.Responses.Customer.CustomerDTO rowSelected = (DTOs.Responses.Customer.CustomerDTO)CustomerDataGrid.SelectedItem;
            LoadData(rowSelected);
        }

        private void BtnSaveGridConfig_Click(object sender, RoutedEventArgs e)
        {
            AppConfiguration.SaveGridConfig(this.CustomerDataGrid, Properties.Settings.Default.CurrentUserId);
        }

        private void BtnReceiveOfCustomer_Click(object sender, RoutedEventArgs e)
        {
            // With no row selected nothing happens and no message is shown.
            if (CustomerDataGrid.SelectedItem != null)
            {
                var customer = (DTOs.Responses.Customer.CustomerDTO)CustomerDataGrid.SelectedItem;
                var dialogResult = new ReceiveCustomer(customer, null).ShowDialog();
                if (dialogResult == true)
                {
                    // Reloads so the customer's balance columns reflect the new transaction,
                    // keeping the same customer selected.
                    LoadData(customer);
                }
            }
        }

        private async void BtnPayToCustomer_Click(object sender, RoutedEventArgs e)
        {
            if (CustomerDataGrid.SelectedItem != null)
            {
                var customer = (DTOs.Responses.Customer.CustomerDTO)CustomerDataGrid.SelectedItem;
                var dialogResult =  new PayToCustomer(customer).ShowDialog();
                if (dialogResult == true)
                {
                    LoadData(customer);
                }
            }
        }

        private void BtnFinanceReport_Click(object sender, RoutedEventArgs e)
        {
            DateTime fromDate;
            DateTime toDate;

            // The default range runs from midnight today to one second before the next midnight; a
            // range chosen earlier in the session overrides either end.
            fromDate=DateTime.Now.Date;
            toDate=DateTime.Now.Date.AddDays(1).AddSeconds(-1);

            if (App.FromDateTime != null)
            {
                fromDate = (DateTime)App.FromDateTime;
            }

            if (App.ToDateTime != null)
            {
                toDate = (DateTime)App.ToDateTime;
            }

            WinSelectedDate win = new WinSelectedDate(fromDate, toDate);

            win.ShowDialog();
            if (win.DialogResult==true)
            {
                // The chosen range is stored on App so the next opening of this dialog starts from
                // it.
                App.FromDateTime = win.myFromDateTime.getMiladiDateTime();
                App.ToDateTime = win.myToDateTime.getMiladiDateTime();
                // The detail window receives the selected customer, which may be null if no row is
                // selected.
                FinancialDetailList win2 = new FinancialDetailList((DTOs.Responses.Customer.CustomerDTO)CustomerDataGrid.SelectedItem, win.myFromDateTime.getMiladiDateTime(), win.myToDateTime.getMiladiDateTime());
                win2.ShowDialog();
            }
        }

        private void BtnSetFontGrid_Click(object sender, RoutedEventArgs e)
        {
            var currentFont = CustomerDataGrid.FontFamily;
            var currentSize = CustomerDataGrid.FontSize;

            var dialog = new FontSelectionDialog(currentFont, currentSize);

            bool? result = dialog.ShowDialog();

            // The font changes only when the dialog is confirmed, and only for this grid; it is
            // not saved here.
            if (result == true)
            {
                CustomerDataGrid.FontFamily = new FontFamily(dialog.SelectedFontFamily);
                CustomerDataGrid.FontSize = dialog.SelectedFontSize;
            }


        }

        private void BtnCustomerStatus_Click(object sender, RoutedEventArgs e)
        {
            var btn = (Button)sender;
            // The status menu opens directly below the button on a normal click rather than
            // needing a right click.
            btn.ContextMenu.PlacementTarget = btn;
            btn.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            btn.ContextMenu.IsOpen = true;
        }

        private void CustomerStatus_Click(object sender, RoutedEventArgs e)
        {
            var item = (MenuItem)sender;
            // The button text shows the chosen status with a down arrow so it still reads as a
            // dropdown.
            BtnCustomerStatus.Content = $"{item.Header} ▼";
            BtnCustomerStatus.ContextMenu.IsOpen = false;
            // Each menu item's Tag holds the status as a value Convert.ToBoolean can read; the
            // list reloads with no row to reselect.
            _CustomerStatus = Convert.ToBoolean(item.Tag);
            LoadData(null);
        }
    }
}
