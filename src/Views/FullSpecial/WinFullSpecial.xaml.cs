/*
 * Window for entering a full-special weighing, opened with a scale reading. On load it checks
 * permission, sets up the field helpers, applies the settings, and fills the lists and the next
 * row number. Leaving the machine number fills the driver, machine type and empty weight, and
 * weight, product and fee changes recalculate net weight and transport. Every save goes through
 * InsertFullSpecial, which checks the three required combos, builds the DTO and calls the
 * FullSpecial use case. Accept only saves, while each report item saves and then prints. A receipt
 * taken before saving reaches the DTO through its entry ids and group id. One context, created on
 * load, serves every later handler.
 */
using Dapper;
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
using TozinProject.Views.Customer;

namespace TozinProject.Views.FullSpecial
{
    /// <summary>
    /// Records a full-special weighing: the scale reading against an empty weight, sold to or
    /// bought from a customer, optionally with money received from that customer.
    /// </summary>
    public partial class WinFullSpecial : Window
    {
        /// <summary>
        /// Created in Window_Loaded before the permission check, and used by the load queries and
        /// by the LostFocus handlers.
        /// </summary>
        private ApplicationDbContext _dbContext;
        /// <summary>
        /// Id of the saved record and the SMS choice, read by the caller after DialogResult true.
        /// </summary>
        public int tozinId;
        /// <summary>
        /// Kept in step with ChkSendSms by its Checked and Unchecked handlers, and copied into the
        /// DTO.
        /// </summary>
        public bool SendSMS = false;
        /// <summary>
        /// The scale reading from the constructor, written into the full weight at the end of
        /// Window_Loaded.
        /// </summary>
        private int InputWeight;

        /// <summary>
        /// Set by the receipt dialog: the entries it booked and their group, which the sale entry
        /// of this weighing then joins.
        /// </summary>
        private List<int>? ReceiptFinancialDetailIds;
        /// <summary>
        /// Stays null until the first receipt. It is passed back to ReceiveCustomer so that later
        /// receipts join the same group.
        /// </summary>
        private int? FinancialDetailGroupId;

        /// <summary>
        /// Created in Window_Loaded. The weight fields are built with "'" and the money fields with
        /// ",".
        /// </summary>
        private TextBoxFormatNumberHelper _TxtFullWeight;
        private TextBoxFormatNumberHelper _TxtEmptyWeight;
        private TextBoxFormatNumberHelper _TxtNetWeight;
        private TextBoxFormatNumberHelper _TxtFee;
        private TextBoxFormatNumberHelper _TxtTariff;
        private TextBoxFormatNumberHelper _TxtTransport;
        private TextBoxFormatNumberHelper _TxtTax;
        private TextBoxFormatNumberHelper _TxtDiscountAmount;

        public WinFullSpecial(int inputWeight)
        {
            InitializeComponent();
            this.InputWeight = inputWeight;
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                _dbContext = new ApplicationDbContext();

                // The manager flag or the new full-special permission is needed. Otherwise the
                // window closes before any field is set up.
                if (!(AppConfiguration.myPermissions.ChkManager || AppConfiguration.myPermissions.ChkFullSpecialWeightNew))
                {
                    MessageBox.Show("شما دسترسی به این صفحه را ندارید");
                    Close();
                    return;
                }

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

                // Each field is editable only when its setting allows it. A fixed weight keeps the
                // scale reading.
                TxtFullSpecialRow.IsEnabled = AppConfiguration.mySetting.ChkFullSpecialRow;
                TxtFullSpecialDate.IsEnabled = AppConfiguration.mySetting.ChkFullSpecialDateTime;
                // The full weight can be typed only when its setting allows it and the
                // fixed-weight setting is off.
                TxtFullWeight.IsEnabled = AppConfiguration.mySetting.ChkFullSpecialWeight && !AppConfiguration.mySetting.ChkFullSpecial_Fix_Wieght;
                TxtDriver.IsEnabled = AppConfiguration.mySetting.ChkFullSpecialDriver;
                CmbMachineType.IsEnabled = AppConfiguration.mySetting.ChkFullSpecialMachineType;
                CmbComment.IsEnabled = AppConfiguration.mySetting.ChkFullSpecialComment;
                TxtFee.IsEnabled = AppConfiguration.mySetting.ChkFullSpecialFee;
                CmbTakhlieh.IsEnabled = AppConfiguration.mySetting.ChkFullSpecialTakhlieh;
                TxtTariff.IsEnabled = AppConfiguration.mySetting.ChkFullSpecialTariff;
                TxtTransport.IsEnabled = AppConfiguration.mySetting.ChkFullSpecialTransport;
                // The transport checkbox shares the transport field's setting.
                ChkUseTransport.IsEnabled = AppConfiguration.mySetting.ChkFullSpecialTransport;
                TxtTax.IsEnabled = AppConfiguration.mySetting.ChkFullSpecialTax;
                TxtDiscountAmount.IsEnabled = AppConfiguration.mySetting.ChkFullSpecialDiscountAmount;

                // Default amounts from the settings; the number helpers read their group separators.
                TxtTariff.Text = AppConfiguration.mySetting.TxtTariffFullSpecial;
                TxtTax.Text = AppConfiguration.mySetting.TxtTaxFullSpecial;
                // In percent mode the setting holds a percent, not an amount, so the field is left
                // for Calculate to fill.
                if (!AppConfiguration.mySetting.ChkTransportInPercentFullSpecial)
                    TxtTransport.Text = AppConfiguration.mySetting.TxtTransportFullSpecial;
                if (!string.IsNullOrEmpty(AppConfiguration.mySetting.TxtFullSpecialCommentSuggest))
                    CmbComment.ItemsSource = AppConfiguration.mySetting.TxtFullSpecialCommentSuggest.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

                // The next row number comes from the use case, through the shared context.
                TxtFullSpecialRow.Text = (await new UseCases.Weighing.FullSpecial().GetNextFullSpecialRow(_dbContext)).ToString();

                CmbMachineType.isSelectedFirstRow = true;
                CmbMachineType.DisplayColumns = new List<object>
                {
                    new { FieldName = "Name", Header = "نام نوع ماشین" },
                    new { FieldName = "Price", Header = "حق توزین" },
                    new { FieldName = "Code", Header = "کد" }
                };
                CmbMachineType.DisplayMemberPath = "Name";
                CmbMachineType.FilterableColumns = ["Name", "Code"];
                // The Id, Name, Price and Code projected here are the members read later from the
                // selected machine type.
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
                // Only products with ProductStatus 1 are offered. Their Id and Price are read
                // later in CmbProduct_LostFocus and InsertFullSpecial.
                CmbProduct.ItemsSource = await _dbContext.Products.Where(p => p.ProductStatus == 1).Select(p => new { p.Id, p.Name, p.ProductCode, p.Price }).ToListAsync();

                // Earlier unloading addresses are offered; a new one can be typed.
                CmbTakhlieh.isSelectedFirstRow = false;
                CmbTakhlieh.DisplayColumns = new List<object> { new { FieldName = "TakhliehAddress", Header = "آدرس تخلیه" } };
                CmbTakhlieh.DisplayMemberPath = "TakhliehAddress";
                CmbTakhlieh.FilterableColumns = ["TakhliehAddress"];
                // Distinct over the one-column projection leaves each non-empty address once.
                CmbTakhlieh.ItemsSource = await _dbContext.FullSpecials.Where(f => f.TakhliehAddress != null && f.TakhliehAddress != "").Select(f => new { f.TakhliehAddress }).Distinct().ToListAsync();

                // Each receipt report of this group saves and then prints with that report.
                var reports = await _dbContext.Reports.Where(r => r.GroupName == GroupNameReport.FullSpecialWeightList && r.IsReciept == true).ToListAsync();
                // Each item's Tag holds an Action bound to that report's own id, which is passed
                // on to Report_Clicked.
                reports.ForEach(r => SelbebexDropDownButton.Items.Add(new ListBoxItem { Content = r.Name, Tag = new Action(() => Report_Clicked(r.Id)) }));
                SelbebexDropDownButton.setContentButtonWithListItemText = true;
                SelbebexDropDownButton.setListWidthDropDownButton = true;

                new SetControlBackColorIsFocused().SetControlBackColor(this);
                App.SetFocusToFirstEnabledControlByTabIndex(this);

                // Calculate is not called here, so the net weight fills only on a later LostFocus.
                _TxtFullWeight.setValue(InputWeight);
            }
            catch (Exception ex)
            {
                // A failure anywhere in loading is shown, and the window stays open with whatever
                // was loaded before it.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Saves first, then prints the saved record with the chosen report and keeps it as the
        /// user's last receipt. A failure after the save closes the window as saved.
        /// </summary>
        private async void Report_Clicked(Guid reportId)
        {
            try
            {
                // Validation or a save failure throws here and leaves tozinId at 0, so the catch
                // below keeps the window open.
                tozinId = await InsertFullSpecial(reportId);

                // The saved record is read back through the list query, filtered to its TozinId,
                // and turned into the report's DataSet.
                var response = await new UseCases.Weighing.FullSpecial().GetFullSpecialListData(new FullSpecialFilterDTO { TozinId = tozinId });
                ReportHelper reportHelper = new ReportHelper();
                DataSet ds = reportHelper.GenerateDsReport(response.Data, new FullSpecialDTO());
                reportHelper.StartWinFormsReportApp(ds, false, reportId);

                // Records this report, this record and the form type under the current user as
                // that user's last receipt.
                await AppConfiguration.SavePrintLastReceiptSetting(new DTOs.Requests.MyConfigs.PrintLastReceipt { ReportId = reportId, TozinId = tozinId, printLastReceiptFormType = PrintLastReceiptFormType.FullSpecial }, Properties.Settings.Default.CurrentUserId);

                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                // A failure after the save still closes the window as saved, so a second click
                // cannot save the weighing again.
                if (tozinId != 0)
                {
                    DialogResult = true;
                    Close();
                }
            }
        }

        private async void BtnAccept_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A null report id saves without printing.
                tozinId = await InsertFullSpecial(null);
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
            // Right-to-left confirmation with Yes as the default. Only Yes closes the window.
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
                    // Unlike the customer window, a focused DataGrid also keeps its Enter.
                    if (focused == null || focused is Button || focused is DataGrid || focused is ListBoxItem) break;
                    if (Keyboard.Modifiers == ModifierKeys.Shift)
                    {
                        // Shift+Enter is marked handled only when focus moved.
                        if (focused.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous))) e.Handled = true;
                    }
                    else
                        focused.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    break;
                case Key.Escape:
                    // Escape asks the same confirmation as Cancel.
                    CloseWin();
                    break;
            }
        }

        /// <summary>
        /// Fills driver and machine type from the machine, and the empty weight from its newest
        /// empty weighing within TxtTozinValidDays before the weighing date, as the full weighing
        /// form does.
        /// </summary>
        private async void TxtMachineNumber_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // An unknown number clears the driver and passes null to setSelectedItem.
                var machin = await _dbContext.Machines.FirstOrDefaultAsync(m => m.Number == TxtMachineNumber.Text);
                TxtDriver.Text = machin?.Driver ?? "";
                CmbMachineType.setSelectedItem(machin?.MachineTypeId);

                // Takes the newest empty weighing linked through tozins to a machine with this
                // number and created on or after the cutoff. An empty weighing with no tozins row
                // is not found.
                string sql = @"SELECT
                                        empties.Id AS EmptyId,
                                        empties.Weight AS EmptyWeight,
                                        pdate(empties.CreatedAt) AS fa_CreatedAt,
                                        empties.EmptyRow
                                    FROM
                                        tozins
                                        INNER JOIN machines ON (tozins.MachinId = machines.Id)
                                        INNER JOIN empties ON (tozins.EmptyId = empties.Id)
                                    WHERE
                                        machines.Number = @MachineNumber AND
                                        empties.CreatedAt >= @TozinValidDays
                                    ORDER BY
                                        empties.CreatedAt DESC
                                    LIMIT 1";
                // Runs the query through Dapper on the context's connection. The cutoff is the
                // weighing date minus TxtTozinValidDays, sent as text: with 3 days, a weighing at
                // 08:00 on the 10th accepts empties from 08:00 on the 7th.
                var emptyRecord = _dbContext.Database.GetDbConnection().QueryFirstOrDefault(sql, new
                {
                    MachineNumber = TxtMachineNumber.Text,
                    TozinValidDays = TxtFullSpecialDate.getMiladiDateTime().AddDays(-AppConfiguration.mySetting.TxtTozinValidDays).ToString("yyyy-MM-dd HH:mm:ss")
                });

                // With ChkEmptyOnce an empty weighing already linked to a loaded one is not offered
                // again.
                bool used = false;
                if (emptyRecord != null && AppConfiguration.mySetting.ChkEmptyOnce)
                {
                    int emptyId = emptyRecord.EmptyId;
                    // An empty weighing counts as used when any tozin with it also has a full,
                    // full-special or beton id.
                    used = await _dbContext.Tozins.AnyAsync(t => t.EmptyId == emptyId && (t.FullId != null || t.FullSpecialId != null || t.BetonId != null));
                }

                // When an unused empty weighing is found, its weight and its date and row are
                // shown. Otherwise the weight is cleared. The label then shows the
                // driver's-statement text when nothing was found, and is blank when the match was
                // already used.
                if (emptyRecord != null && !used)
                {
                    _TxtEmptyWeight.setValue(Convert.ToDecimal(emptyRecord.EmptyWeight));
                    LblEmptyWeightSpecification.Text = $"تاریخ: {emptyRecord.fa_CreatedAt} \r\n ردیف توزین خالی :  {emptyRecord.EmptyRow} ";
                }
                else
                {
                    TxtEmptyWeight.Text = "";
                    LblEmptyWeightSpecification.Text = emptyRecord == null ? "طبق اظهار راننده" : "";
                }
                // Recomputes net weight, and transport in percent mode, from the new empty weight.
                Calculate();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void TxtWeight_LostFocus(object sender, RoutedEventArgs e)
        {
            Calculate();
        }

        /// <summary>
        /// The fee offered for a product is its price, or with ChkLastFee the fee of its newest
        /// full-special weighing.
        /// </summary>
        private async void CmbProduct_LostFocus(object sender, RoutedEventArgs e)
        {
            // With no product chosen, the fee is left as it was.
            var product = CmbProduct.SelectedItem();
            if (product == null)
                return;
            int productId = product.Id;
            decimal fee = product.Price;
            if (AppConfiguration.mySetting.ChkLastFee)
                fee = await _dbContext.FullSpecials.Where(f => f.ProductId == productId).OrderByDescending(f => f.Id).Select(f => (decimal?)f.Fee).FirstOrDefaultAsync() ?? fee;
            _TxtFee.setValue(fee);
            Calculate();
        }

        /// <summary>
        /// Net weight is full minus empty. With ChkTransportInPercentFullSpecial the transport
        /// setting is a percent of net weight times fee: net 8000, fee 5 and 10 percent give 4000.
        /// </summary>
        private void Calculate()
        {
            // Net is not clamped, so an empty weight above the full weight gives a negative net,
            // and a negative transport in percent mode.
            decimal net = _TxtFullWeight.getDecimalValue() - _TxtEmptyWeight.getDecimalValue();
            _TxtNetWeight.setValue(net);
            if (AppConfiguration.mySetting.ChkTransportInPercentFullSpecial
                && decimal.TryParse(AppConfiguration.mySetting.TxtTransportFullSpecial?.Replace(",", ""), out decimal percent))
                _TxtTransport.setValue(Math.Round(net * _TxtFee.getDecimalValue() * percent / 100));
        }

        /// <summary>
        /// Books money received from the chosen customer at once; the weighing stores the entry
        /// ids, and its sale entry joins their group. A second receipt joins the same group.
        /// </summary>
        private void BtnReceive_Click(object sender, RoutedEventArgs e)
        {
            var customer = CmbCustomer.SelectedItem();
            if (customer == null)
            {
                MessageBox.Show("لطفا یک طرف حساب را انتخاب کنید");
                return;
            }
            // The current group id goes to the dialog; it is null for the first receipt.
            var win = new ReceiveCustomer(new DTOs.Responses.Customer.CustomerDTO { Id = customer.Id, Name = customer.Name }, FinancialDetailGroupId);
            if (win.ShowDialog() == true)
            {
                // New entry ids are appended to earlier ones. Cancelling the dialog leaves both
                // fields as they were.
                ReceiptFinancialDetailIds = (ReceiptFinancialDetailIds ?? new List<int>()).Concat(win._financialDetailIds).ToList();
                FinancialDetailGroupId = win._GroupId;
            }
        }

        private void ChkSendSms_Checked(object sender, RoutedEventArgs e)
        {
            SendSMS = true;
        }

        private void ChkSendSms_Unchecked(object sender, RoutedEventArgs e)
        {
            SendSMS = false;
        }

        /// <summary>
        /// Customer and product are required, since the weighing is a sale or purchase of that
        /// product. Throws with the message the callers show.
        /// </summary>
        private async Task<int> InsertFullSpecial(Guid? ReportId)
        {
            var machinType = CmbMachineType.SelectedItem();
            var customer = CmbCustomer.SelectedItem();
            var product = CmbProduct.SelectedItem();
            var takhlieh = CmbTakhlieh.SelectedItem();

            // Checked in this order, and the first missing one throws before anything is saved.
            // The unloading address is optional.
            if (machinType == null) throw new Exception("لطفا نوع ماشین را انتخاب کنید");
            if (customer == null) throw new Exception("لطفا یک طرف حساب را انتخاب کنید");
            if (product == null) throw new Exception("لطفا یک کالا را انتخاب کنید");

            var model = new FullSpecialForCreateDTO
            {
                FullSpecialDateTime = TxtFullSpecialDate.getMiladiDateTime(),
                FullWeight = _TxtFullWeight.getDecimalValue(),
                MachineNumber = TxtMachineNumber.Text,
                MachinetypeId = machinType.Id,
                EmptyWeight = _TxtEmptyWeight.getDecimalValue(),
                Driver = TxtDriver.Text,
                SendSms = SendSMS,
                Comment = CmbComment.Text,
                UserId = Properties.Settings.Default.CurrentUserId,
                CustomerId = customer.Id,
                ProductId = product.Id,
                Fee = _TxtFee.getDecimalValue(),
                Tariff = _TxtTariff.getDecimalValue(),
                Transport = _TxtTransport.getDecimalValue(),
                Tax = _TxtTax.getDecimalValue(),
                DiscountAmount = _TxtDiscountAmount.getDecimalValue(),
                // A typed address that is not in the list is saved as typed.
                TakhliehAddress = takhlieh != null ? takhlieh.TakhliehAddress : CmbTakhlieh.GetText(),
                InOut = (InOut)CmbInOut.SelectedIndex,
                Use_Transport_In_FinancialDetail = ChkUseTransport.IsChecked == true,
                ReportId = ReportId,
                ReceiptFinancialDetailIds = ReceiptFinancialDetailIds,
                FinancialDetailGroupId = FinancialDetailGroupId
            };
            // Returns the new record's id, which the callers keep in tozinId.
            return await new UseCases.Weighing.FullSpecial().InsertFullSpecial(model);
        }
    }
}
