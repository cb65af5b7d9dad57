/*
 * Loads one weighing by TozinId into an edit window for its full weighing, lets the user change
 * the fields that settings enable, and saves the result through the Full use case. Window_Loaded
 * checks permission and fills the four lookup combos from the database context. It then fills the
 * fields from the Tozin row and the Full, Empty and Machine rows it links to. Accept and each
 * report item both save through EditFulls, which checks required selections, builds a
 * FullForEditDTO and hands it to Full.EditFull. The report path then loads list data for the
 * returned id and starts the report app.
 */
using AutoMapper;
using TozinProject.Data;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TozinProject.Controls;
using TozinProject.DTOs.Requests.Weighing.Full;
using TozinProject.DTOs.Responses.Weighing.Full;
using TozinProject.Helpers;
using TozinProject.UseCases.Weighing;
using TozinProject.Properties;

namespace TozinProject.Views.Fullweight
{
    /// <summary>
    /// Interaction logic for FullweightEdit.xaml
    /// </summary>
    public partial class FullweightEdit : Window
    {
        /// <summary>
        /// Created in Window_Loaded and read again by EditFulls, so the load must run before any
        /// save.
        /// </summary>
        private ApplicationDbContext _dbContext;
        /// <summary>
        /// Set by the constructor, then replaced after a save by the id that Full.EditFull returns.
        /// Report_Clicked loads its report data by that id.
        /// </summary>
        public int TozinId;
        public bool SendSMS;
        /// <summary>
        /// Number-format helpers wrapping the text boxes. The three weight boxes use an apostrophe
        /// separator, while the machine number box gets an empty one.
        /// </summary>
        private TextBoxFormatNumberHelper _TxtEmptyWeight;
        private TextBoxFormatNumberHelper _TxtFullWeight;
        private TextBoxFormatNumberHelper _TxtMachineNumber;
        private TextBoxFormatNumberHelper _TxtNetWeight;
        private int? TozinEmptyId;

        public FullweightEdit(int tozinId)
        {
            InitializeComponent();
            // Only the id is kept here. All loading waits for Window_Loaded, when the controls and
            // settings can be read.
            this.TozinId = tozinId;
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                _dbContext = new ApplicationDbContext();

                // Either the manager flag or the full-weight-edit flag grants access.
                if (!AppConfiguration.myPermissions.ChkManager && !AppConfiguration.myPermissions.ChkFullWeightEdit)
                {
                    System.Windows.MessageBox.Show("شما دسترسی به این صفحه را ندارید");
                    this.Close();
                }

                _TxtEmptyWeight = new TextBoxFormatNumberHelper(TxtEmptyWeight, "'", 3, 0);
                _TxtFullWeight = new TextBoxFormatNumberHelper(TxtFullWeight, "'", 3, 0);
                _TxtMachineNumber = new TextBoxFormatNumberHelper(TxtMachineNumber, "", 3, 0);
                _TxtNetWeight = new TextBoxFormatNumberHelper(TxtNetWeight, "'", 3, 0);
                // The background comes from settings only when a colour string is stored;
                // otherwise the window keeps its XAML background.
                if (!string.IsNullOrEmpty(AppConfiguration.mySetting.ColorPickerBackColorFull))
                    this.Background = App.ConvertStringToBrush(AppConfiguration.mySetting.ColorPickerBackColorFull);
                // Each field is editable only when its setting is on. A disabled field still shows
                // its loaded value, and EditFulls still reads it into the saved DTO.
                TxtFullRow.IsEnabled = AppConfiguration.mySetting.ChkFullRow;
                TxtFullDate.IsEnabled = AppConfiguration.mySetting.ChkFullDateTime;
                TxtDriver.IsEnabled = AppConfiguration.mySetting.ChkFullDriver;
                TxtFullWeight.IsEnabled = AppConfiguration.mySetting.ChkFullWeight;
                TxtComment.IsEnabled = AppConfiguration.mySetting.ChkFullComment;
                ChkSendSms.IsEnabled = AppConfiguration.mySetting.ChkFullSendSms;
                CmbProduct.IsEnabled = AppConfiguration.mySetting.ChkFullProduct;
                CmbCustomer.IsEnabled = AppConfiguration.mySetting.ChkFullCustomer;
                CmbTakhlieh.IsEnabled = AppConfiguration.mySetting.ChkFull_Takhlieh_Address;

                // The FieldName values must match the property names of the anonymous projection below,
                // or the column shows nothing.
                var machineTypeColumns = new List<object>
        {
            new { FieldName = "Name", Header = "نام نوع ماشین" },
            new { FieldName = "Price", Header = "حق توزین" },
            new { FieldName = "Code", Header = "کد" }
        };

                // Id is kept in every projection because EditFulls reads the Id of the selected
                // row.
                var machineTypes = _dbContext.MachineTypes
                .Select(mt => new { mt.Id, mt.Name, mt.Price, mt.Code })
                .ToList();

                CmbMachineType.isSelectedFirstRow = true;
                CmbMachineType.DisplayColumns = machineTypeColumns;
                CmbMachineType.DisplayMemberPath = "Name";
                CmbMachineType.FilterableColumns = new List<string> { "Name", "Code" };
                CmbMachineType.ItemsSource = machineTypes;

                var customerColumns = new List<object>
        {
            new { FieldName = "Name", Header = "نام طرف حساب" },
            new { FieldName = "CustomerCode", Header = "کد " },
            new { FieldName = "Remain", Header = "مانده" }
        };
                // Only customers whose CustomerStatus equals 1 are offered.
                var customer =
                                _dbContext.Customers.Where(mt => mt.CustomerStatus == 1)
                    .Select(mt => new { mt.Id, mt.Name, mt.CustomerCode, mt.Remain })
                    .ToList();

                CmbCustomer.isSelectedFirstRow = true;

                CmbCustomer.DisplayColumns = customerColumns;
                CmbCustomer.DisplayMemberPath = "Name";
                CmbCustomer.FilterableColumns = new List<string> { "Name", "CustomerCode" };
                CmbCustomer.ItemsSource = customer;

                var productColumns = new List<object>
        {
            new { FieldName = "Name", Header = "نام کالا" },
            new { FieldName = "ProductCode", Header = "کد " },
            new { FieldName = "Price", Header = "فی کالا" }
        };
                // Only products whose ProductStatus equals 1 are offered.
                var products = _dbContext.Products.Where(mt => mt.ProductStatus == 1)
                    .Select(mt => new { mt.Id, mt.Name, mt.ProductCode, mt.Price })
                    .ToList();

                CmbProduct.isSelectedFirstRow = true;
                CmbProduct.DisplayColumns = productColumns;
                CmbProduct.DisplayMemberPath = "Name";
                CmbProduct.FilterableColumns = new List<string> { "Name", "ProductCode" };
                CmbProduct.ItemsSource = products;

                var takhliehColumns = new List<object>
        {
            new { FieldName = "TakhliehAddress", Header = "آدرس تخلیه" }
        };
                // Choices come from earlier full records, with null and empty TakhliehAddress
                // values dropped. Distinct leaves each text once, so three rows with "A" and one
                // with "B" give two items.
                var takhlieh = _dbContext.Fulls.Where(mt =>
                    mt.TakhliehAddress != null &&
                    mt.TakhliehAddress != ""
                                    )
                    .Select(mt => new { mt.TakhliehAddress })
                    .Distinct()
                    .ToList();

                // No first row is preselected, so the field starts from the saved text set below
                // rather than from an unrelated earlier address.
                CmbTakhlieh.isSelectedFirstRow = false;
                CmbTakhlieh.DisplayColumns = takhliehColumns;
                CmbTakhlieh.DisplayMemberPath = "TakhliehAddress";
                CmbTakhlieh.FilterableColumns = new List<string> { "TakhliehAddress" };
                CmbTakhlieh.ItemsSource = takhlieh;

                // The Tozin row links the other rows through FullId, EmptyId and MachinId, and
                // each of them is fetched by its own query.
                var tozin = await _dbContext.Tozins.Where(t => t.Id == this.TozinId).FirstOrDefaultAsync();

                var full = await _dbContext.Fulls.Where(t => t.Id == tozin.FullId).FirstOrDefaultAsync();
                var empty = await _dbContext.Empties.Where(t => t.Id == tozin.EmptyId).FirstOrDefaultAsync();
                var machin = await _dbContext.Machines.Where(t => t.Id == tozin.MachinId).FirstOrDefaultAsync();

                CmbMachineType.setSelectedItem(machin.MachineTypeId);
                CmbCustomer.setSelectedItem(full.CustomerId);
                CmbProduct.setSelectedItem(full.ProductId);
                // Text is set instead of a row being selected, so an address missing from the list
                // still shows. EditFulls falls back to this text when no row is selected.
                CmbTakhlieh.setTextInput(full.TakhliehAddress);
                TxtFullRow.Text = full.FullRow.ToString();
                TxtFullDate.setCurrentDateTime(full.CreatedAt);
                TxtDriver.Text = full.Driver;
                // The machine number is stored as text and shown as it is, letters included.
                TxtMachineNumber.Text = machin.Number;
                // The net weight is not filled here; it is computed only when the empty weight box
                // loses focus.
                _TxtFullWeight.setValue(full.Weight);
                // A full weighing saved without an empty weight has no empty row.
                if (empty != null)
                    _TxtEmptyWeight.setValue(empty.Weight);
                TxtComment.Text = tozin.Comment;

                // Only receipt reports of the full-weight list's group are offered. Each item's Tag
                // holds the action that saves and then prints with that report.
                _dbContext.Reports.Where(r => r.GroupName == Enums.GroupNameReport.FullWeightList && r.IsReciept == true).ToList().ForEach(r =>
                {
                    // The cast is needed because Tag is typed object and a lambda has no type of
                    // its own. Each item captures its own report r.
                    SelbebexDropDownButton.Items.Add(new ListBoxItem { Content = r.Name, Tag = (Action)(() => Report_Clicked(r.Id)) });
                });

                SelbebexDropDownButton.setContentButtonWithListItemText = true;
                this.SelbebexDropDownButton.setListWidthDropDownButton = true;
                SetControlBackColorIsFocused setControlBackColorIsFocused = new SetControlBackColorIsFocused();
                setControlBackColorIsFocused.SetControlBackColor(this);
                App.SetFocusToFirstEnabledControlByTabIndex(this);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Saves first, passing the report id, then builds the report data from the id the save
        /// returned, so the printout shows the edited values. On any failure the message is shown
        /// and the window stays open.
        /// </summary>
        private async Task Report_Clicked(Guid ReportId)
        {
            try
            {
                TozinId = await this.EditFulls(ReportId);

                var fullService = new Full();
                var data = fullService.GetFullListData(this.TozinId);

                ReportHelper reportHelper = new();
                var ds = reportHelper.GenerateDsReport(data, new FullDTO());

                reportHelper.StartWinFormsReportApp(ds, false, ReportId);

                // DialogResult true tells the opener that a save happened.
                this.DialogResult = true;
                this.Close();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var element = Keyboard.FocusedElement as UIElement;

            switch (e.Key)
            {
                case Key.Tab:
                    // With no focused element, a button or a grid, the switch breaks and WPF's own
                    // Tab handling runs.
                    if (element == null || element is Button || element is DataGrid) break;
                    if (element is ListBoxItem)
                    {
                        // خاموش کردن مدیریت Tab از سمت ما
                        e.Handled = false;
                        return;
                    }
                    // Shift+Tab moves backward. If MoveFocus fails, the break leaves the key to
                    // the default handling.
                    if (Keyboard.Modifiers == ModifierKeys.Shift)
                    {
                        if (!element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous))) break;
                        e.Handled = true;
                        return;
                    }

                    if (!element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next))) break;
                    // Handled, or the default Tab moves focus once more and skips a control.
                    e.Handled = true;
                    return;
                // Enter does not save. It asks for confirmation and closes, the same as Cancel.
                case Key.Enter:
                    CloseWin();
                    break;
                default:

                    break;
            }
        }

        private async void BtnAccept_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // On a validation or save exception the message is shown and the window stays open
                // with the user's input kept.
                this.TozinId = await this.EditFulls();

                this.DialogResult = true;
                this.Close();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            CloseWin();
        }

        /// <summary>
        /// The window closes only on Yes, which is also the default button. The RTL options lay the
        /// right-to-left text out correctly.
        /// </summary>
        private void CloseWin()
        {

            MessageBoxOptions messageBoxOptions = MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading;

            MessageBoxResult result = System.Windows.MessageBox.Show("آیا از بستن فرم مطمئن هستید؟", "تایید عملیات", MessageBoxButton.YesNo,
            MessageBoxImage.Question,
            MessageBoxResult.Yes,
            messageBoxOptions);
            if (result == MessageBoxResult.Yes)
            {
                this.Close();
                return;
            }
        }

        /// <summary>
        /// Net is full minus empty from the current boxes, so 32000 full and 12000 empty give
        /// 20000. Changing the full weight later does not update net until the empty box loses
        /// focus again.
        /// </summary>
        private void TxtEmptyWeight_LostFocus(object sender, RoutedEventArgs e)
        {
            _TxtNetWeight.setValue(_TxtFullWeight.getDecimalValue() - _TxtEmptyWeight.getDecimalValue());
        }

        private void TxtMachineNumber_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Checks settings-driven requirements, builds the edit DTO and returns the id from
        /// Full.EditFull. Failed checks throw an Exception whose message each caller shows.
        /// ReportId stays null on the Accept path.
        /// </summary>
        private async Task<int> EditFulls(Guid? ReportId = null)
        {

            var selectedMachineType = CmbMachineType.SelectedItem();
            var selectedProduct = CmbProduct.SelectedItem();
            var selectedCustomer = CmbCustomer.SelectedItem();
            var selectedTakhlieh = CmbTakhlieh.SelectedItem();

            // The selected row's address wins; with no selection, whatever was typed is saved, so
            // a new address can be entered.
            string TakhliehAddress = (selectedTakhlieh != null ? selectedTakhlieh.TakhliehAddress : CmbTakhlieh.GetText());

            // A customer is required only while the customer field setting is on; with it off, a
            // null CustomerId is allowed.
            if (AppConfiguration.mySetting.ChkFullCustomer == true)
            {
                if (selectedCustomer == null)
                {
                    throw new Exception("لطفا یک طرف حساب را انتخاب کنید");
                }
            }

            // The same rule applies to the product and its setting.
            if (AppConfiguration.mySetting.ChkFullProduct == true)
            {
                if (selectedProduct == null)
                {
                    throw new Exception("لطفا یک کالا را انتخاب کنید");
                }
            }

            // Re-reads the Tozin row for the Id that goes into the DTO.
            var tozin = _dbContext.Tozins.Where(t => t.Id == this.TozinId).FirstOrDefault();

            // Every value is read from its box whether or not the box is enabled.
            // Convert.ToBoolean turns a null IsChecked into false.
            FullForEditDTO fullForEdit = new FullForEditDTO
            {
                TozinId = tozin.Id,
                EmptyWeight = _TxtEmptyWeight.getDecimalValue(),
                Driver = TxtDriver.Text,
                Comment = TxtComment.Text,
                FullDateTime = TxtFullDate.getMiladiDateTime(),
                FullWeight = _TxtFullWeight.getDecimalValue(),
                MachinetypeId = selectedMachineType.Id,
                MachineNumber = TxtMachineNumber.Text,
                TakhliehAddress = TakhliehAddress,
                SendSms = Convert.ToBoolean(ChkSendSms.IsChecked),
                TozinEmptyId = this.TozinEmptyId,
                CustomerId = selectedCustomer?.Id,
                ProductId = selectedProduct?.Id,
                WorkShop = AppConfiguration.mySetting.Txtworkshop,
                UserId = Properties.Settings.Default.CurrentUserId,
                ReportId = ReportId
            };

            var fullService = new Full();
            // The returned id is what both callers store in TozinId.
            return await fullService.EditFull(fullForEdit);
        }

    }
}
