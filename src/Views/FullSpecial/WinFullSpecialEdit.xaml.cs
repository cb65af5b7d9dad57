using Microsoft.EntityFrameworkCore;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TozinProject.Common;
using TozinProject.Data;
using TozinProject.DTOs.Requests.Weighing.FullSpecial;
using TozinProject.DTOs.Responses.Weighing.FullSpecial;
using TozinProject.Enums;
using TozinProject.Helpers;

namespace TozinProject.Views.FullSpecial
{
    /// <summary>
    /// Edits a full-special weighing by its tozin id. DialogResult true tells the list that it was
    /// saved.
    /// </summary>
    public partial class WinFullSpecialEdit : Window
    {
        private ApplicationDbContext _dbContext;
        /// <summary>
        /// Replaced by the id the save returns, so the caller can read it after a true
        /// DialogResult.
        /// </summary>
        public int TozinId;
        /// <summary>
        /// Zero when the weighing has no empty; it is sent back unchanged on save.
        /// </summary>
        private int TozinEmptyId;

        private TextBoxFormatNumberHelper _TxtFullWeight;
        private TextBoxFormatNumberHelper _TxtEmptyWeight;
        private TextBoxFormatNumberHelper _TxtNetWeight;
        private TextBoxFormatNumberHelper _TxtFee;
        private TextBoxFormatNumberHelper _TxtTariff;
        private TextBoxFormatNumberHelper _TxtTransport;
        private TextBoxFormatNumberHelper _TxtTax;
        private TextBoxFormatNumberHelper _TxtDiscountAmount;

        public WinFullSpecialEdit(int tozinId)
        {
            InitializeComponent();
            TozinId = tozinId;
        }

        /// <summary>
        /// Any exception here, including a missing weighing, is shown as a message and leaves the
        /// window open with whatever was filled so far.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                _dbContext = new ApplicationDbContext();

                if (!AppConfiguration.myPermissions.ChkManager && !AppConfiguration.myPermissions.ChkFullSpecialWeightEdit)
                {
                    MessageBox.Show("شما دسترسی به این صفحه را ندارید");
                    Close();
                    return;
                }

                // Weights use "'" as the separator and money amounts ",".
                _TxtFullWeight = new TextBoxFormatNumberHelper(TxtFullWeight, "'", 3, 0);
                _TxtEmptyWeight = new TextBoxFormatNumberHelper(TxtEmptyWeight, "'", 3, 0);
                _TxtNetWeight = new TextBoxFormatNumberHelper(TxtNetWeight, "'", 3, 0);
                _TxtFee = new TextBoxFormatNumberHelper(TxtFee, ",", 3, 0);
                _TxtTariff = new TextBoxFormatNumberHelper(TxtTariff, ",", 3, 0);
                _TxtTransport = new TextBoxFormatNumberHelper(TxtTransport, ",", 3, 0);
                _TxtTax = new TextBoxFormatNumberHelper(TxtTax, ",", 3, 0);
                _TxtDiscountAmount = new TextBoxFormatNumberHelper(TxtDiscountAmount, ",", 3, 0);

                if (!string.IsNullOrEmpty(AppConfiguration.mySetting.ColorPickerBackColorFullSpecial))
                    this.Background = App.ConvertStringToBrush(AppConfiguration.mySetting.ColorPickerBackColorFullSpecial);

                TxtFullSpecialRow.IsEnabled = AppConfiguration.mySetting.ChkFullSpecialRow;
                TxtFullSpecialDate.IsEnabled = AppConfiguration.mySetting.ChkFullSpecialDateTime;
                // Full weight can be typed only when the weight field is enabled and the
                // fixed-weight setting is off.
                TxtFullWeight.IsEnabled = AppConfiguration.mySetting.ChkFullSpecialWeight && !AppConfiguration.mySetting.ChkFullSpecial_Fix_Wieght;
                TxtDriver.IsEnabled = AppConfiguration.mySetting.ChkFullSpecialDriver;
                CmbMachineType.IsEnabled = AppConfiguration.mySetting.ChkFullSpecialMachineType;
                CmbComment.IsEnabled = AppConfiguration.mySetting.ChkFullSpecialComment;
                TxtFee.IsEnabled = AppConfiguration.mySetting.ChkFullSpecialFee;
                CmbTakhlieh.IsEnabled = AppConfiguration.mySetting.ChkFullSpecialTakhlieh;
                TxtTariff.IsEnabled = AppConfiguration.mySetting.ChkFullSpecialTariff;
                TxtTransport.IsEnabled = AppConfiguration.mySetting.ChkFullSpecialTransport;
                // The transport check box follows the same setting as the transport amount.
                ChkUseTransport.IsEnabled = AppConfiguration.mySetting.ChkFullSpecialTransport;
                TxtTax.IsEnabled = AppConfiguration.mySetting.ChkFullSpecialTax;
                TxtDiscountAmount.IsEnabled = AppConfiguration.mySetting.ChkFullSpecialDiscountAmount;
                if (!string.IsNullOrEmpty(AppConfiguration.mySetting.TxtFullSpecialCommentSuggest))
                    CmbComment.ItemsSource = AppConfiguration.mySetting.TxtFullSpecialCommentSuggest.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

                CmbMachineType.isSelectedFirstRow = true;
                CmbMachineType.DisplayColumns = new List<object>
                {
                    new { FieldName = "Name", Header = "نام نوع ماشین" },
                    new { FieldName = "Price", Header = "حق توزین" },
                    new { FieldName = "Code", Header = "کد" }
                };
                CmbMachineType.DisplayMemberPath = "Name";
                CmbMachineType.FilterableColumns = ["Name", "Code"];
                // EditFullSpecial reads Id from the selected item, so this projection must keep
                // Id.
                CmbMachineType.ItemsSource = await _dbContext.MachineTypes.Select(mt => new { mt.Id, mt.Name, mt.Price, mt.Code }).ToListAsync();

                await new UseCases.Customer.Customer().FillCmbCustomer(CmbCustomer, CustomerType.Normal);

                CmbProduct.isSelectedFirstRow = true;
                CmbProduct.DisplayColumns = new List<object>
                {
                    new { FieldName = "Name", Header = "نام کالا" },
                    new { FieldName = "ProductCode", Header = "کد " },
                    new { FieldName = "Price", Header = "فی کالا" }
                };
                CmbProduct.DisplayMemberPath = "Name";
                CmbProduct.FilterableColumns = ["Name", "ProductCode"];
                // Only products with status 1 are listed, so a stored product with another status
                // is not among the choices.
                CmbProduct.ItemsSource = await _dbContext.Products.Where(p => p.ProductStatus == 1).Select(p => new { p.Id, p.Name, p.ProductCode, p.Price }).ToListAsync();

                CmbTakhlieh.isSelectedFirstRow = false;
                CmbTakhlieh.DisplayColumns = new List<object> { new { FieldName = "TakhliehAddress", Header = "آدرس تخلیه" } };
                CmbTakhlieh.DisplayMemberPath = "TakhliehAddress";
                CmbTakhlieh.FilterableColumns = ["TakhliehAddress"];
                // Earlier non-empty addresses, each listed once. A typed address that is not in
                // the list is still saved through GetText.
                CmbTakhlieh.ItemsSource = await _dbContext.FullSpecials.Where(f => f.TakhliehAddress != null && f.TakhliehAddress != "").Select(f => new { f.TakhliehAddress }).Distinct().ToListAsync();

                // Only receipt reports of the full-special list group become print choices. Each
                // item's Tag saves and then prints with that report.
                var reports = await _dbContext.Reports.Where(r => r.GroupName == GroupNameReport.FullSpecialWeightList && r.IsReciept == true).ToListAsync();
                reports.ForEach(r => SelbebexDropDownButton.Items.Add(new ListBoxItem { Content = r.Name, Tag = new Action(() => Report_Clicked(r.Id)) }));
                SelbebexDropDownButton.setContentButtonWithListItemText = true;
                SelbebexDropDownButton.setListWidthDropDownButton = true;

                // The stored weighing overwrites the defaults above.
                var tozin = await _dbContext.Tozins.Include(t => t.FullSpecial).Include(t => t.Empty).Include(t => t.Machin).FirstOrDefaultAsync(t => t.Id == TozinId);
                // A missing weighing and one without a FullSpecial both fail here.
                if (tozin?.FullSpecial == null) throw new Exception("FullSpecialId Not Found");
                var fullSpecial = tozin.FullSpecial;
                TozinEmptyId = tozin.EmptyId ?? 0;

                TxtFullSpecialRow.Text = fullSpecial.FullSpecialRow.ToString();
                TxtFullSpecialDate.setCurrentDateTime(fullSpecial.CreatedAt);
                TxtMachineNumber.Text = tozin.Machin.Number;
                TxtDriver.Text = fullSpecial.Driver;
                CmbMachineType.setSelectedItem(tozin.Machin.MachineTypeId);
                CmbCustomer.setSelectedItem(fullSpecial.CustomerId);
                CmbProduct.setSelectedItem(fullSpecial.ProductId);
                CmbTakhlieh.setTextInput(fullSpecial.TakhliehAddress);
                _TxtFullWeight.setValue(fullSpecial.Weight);
                // With no empty record the empty weight field is left as the helper had it.
                if (tozin.Empty != null)
                    _TxtEmptyWeight.setValue(tozin.Empty.Weight);
                // Net is derived from the fields, not read from storage. For example, 32000 full
                // minus 12000 empty gives 20000.
                _TxtNetWeight.setValue(_TxtFullWeight.getDecimalValue() - _TxtEmptyWeight.getDecimalValue());
                _TxtFee.setValue(fullSpecial.Fee);
                _TxtTariff.setValue(fullSpecial.Tariff);
                _TxtTransport.setValue(fullSpecial.Transport);
                _TxtTax.setValue(fullSpecial.Tax);
                _TxtDiscountAmount.setValue(fullSpecial.DiscountAmount);
                // The item order of CmbInOut must follow the InOut values, because the index is
                // cast back to InOut on save.
                CmbInOut.SelectedIndex = (int)fullSpecial.InOut;
                ChkUseTransport.IsChecked = fullSpecial.UseTransportInFinancialDetail;
                CmbComment.Text = tozin.Comment;
                // The SMS box is checked when the weighing already has an SMS id.
                ChkSendSms.IsChecked = tozin.SmsId.HasValue;

                new SetControlBackColorIsFocused().SetControlBackColor(this);
                App.SetFocusToFirstEnabledControlByTabIndex(this);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Saves first, then prints the saved record with the chosen report and keeps it as the
        /// user's last receipt.
        /// </summary>
        private async void Report_Clicked(Guid reportId)
        {
            try
            {
                // Saving comes first, so the report shows the saved data. If the save throws,
                // nothing is printed or stored as the last receipt.
                TozinId = await EditFullSpecial(reportId);

                // Filtering by TozinId alone returns just the record that was saved.
                var response = await new UseCases.Weighing.FullSpecial().GetFullSpecialListData(new FullSpecialFilterDTO { TozinId = TozinId });
                ReportHelper reportHelper = new ReportHelper();
                DataSet ds = reportHelper.GenerateDsReport(response.Data, new FullSpecialDTO());
                reportHelper.StartWinFormsReportApp(ds, false, reportId);

                // The last receipt is stored per user, under the current user id.
                await AppConfiguration.SavePrintLastReceiptSetting(new DTOs.Requests.MyConfigs.PrintLastReceipt { ReportId = reportId, TozinId = TozinId, printLastReceiptFormType = PrintLastReceiptFormType.FullSpecial }, Properties.Settings.Default.CurrentUserId);

                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private async void BtnAccept_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                TozinId = await EditFullSpecial(null);
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            CloseWin();
        }

        private void CloseWin()
        {
            MessageBoxOptions options = MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading;
            // Yes is the default answer. The right-align and RTL options suit the Persian text.
            if (MessageBox.Show("آیا از بستن فرم مطمئن هستید؟", "تایید عملیات", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes, options) == MessageBoxResult.Yes)
                Close();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var focused = Keyboard.FocusedElement as UIElement;
            switch (e.Key)
            {
                // Enter moves focus like Tab and Shift+Enter moves back; buttons, grids and list
                // items keep their own Enter.
                case Key.Enter:
                    // Breaking without Handled leaves Enter to buttons, grids and list items.
                    if (focused == null || focused is Button || focused is DataGrid || focused is ListBoxItem) break;
                    if (Keyboard.Modifiers == ModifierKeys.Shift)
                    {
                        if (focused.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous))) e.Handled = true;
                    }
                    else
                        focused.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    break;
                case Key.Escape:
                    // Escape goes through the same confirmation as Cancel.
                    CloseWin();
                    break;
            }
        }

        private void TxtWeight_LostFocus(object sender, RoutedEventArgs e)
        {
            // Net weight is recomputed from the current field values whenever this handler runs.
            _TxtNetWeight.setValue(_TxtFullWeight.getDecimalValue() - _TxtEmptyWeight.getDecimalValue());
        }

        /// <summary>
        /// ReportId is null for a plain save and holds the chosen report when saving before a
        /// print.
        /// </summary>
        private async Task<int> EditFullSpecial(Guid? ReportId)
        {
            var machinType = CmbMachineType.SelectedItem();
            var customer = CmbCustomer.SelectedItem();
            var product = CmbProduct.SelectedItem();
            // An address may be typed without being picked, so takhlieh may be null.
            var takhlieh = CmbTakhlieh.SelectedItem();

            // The first missing selection is reported; the address is optional.
            if (machinType == null) throw new Exception("لطفا نوع ماشین را انتخاب کنید");
            if (customer == null) throw new Exception("لطفا یک طرف حساب را انتخاب کنید");
            if (product == null) throw new Exception("لطفا یک کالا را انتخاب کنید");

            var model = new FullSpecialForEditDTO
            {
                TozinId = TozinId,
                FullSpecialDateTime = TxtFullSpecialDate.getMiladiDateTime(),
                FullWeight = _TxtFullWeight.getDecimalValue(),
                MachineNumber = TxtMachineNumber.Text,
                MachinetypeId = machinType.Id,
                TozinEmptyId = TozinEmptyId,
                EmptyWeight = _TxtEmptyWeight.getDecimalValue(),
                Driver = TxtDriver.Text,
                SendSms = ChkSendSms.IsChecked == true,
                Comment = CmbComment.Text,
                UserId = Properties.Settings.Default.CurrentUserId,
                CustomerId = customer.Id,
                ProductId = product.Id,
                Fee = _TxtFee.getDecimalValue(),
                Tariff = _TxtTariff.getDecimalValue(),
                Transport = _TxtTransport.getDecimalValue(),
                Tax = _TxtTax.getDecimalValue(),
                DiscountAmount = _TxtDiscountAmount.getDecimalValue(),
                TakhliehAddress = takhlieh != null ? takhlieh.TakhliehAddress : CmbTakhlieh.GetText(),
                InOut = (InOut)CmbInOut.SelectedIndex,
                Use_Transport_In_FinancialDetail = ChkUseTransport.IsChecked == true,
                ReportId = ReportId
            };
            // The returned tozin id becomes TozinId for printing and for the caller.
            return await new UseCases.Weighing.FullSpecial().EditFullSpecial(model);
        }
    }
}
