/*
 * Records the loaded ("full") weighing of a vehicle and links it to that vehicle's most recent
 * empty weighing when one exists. Window_Loaded checks permissions, wraps the weight text boxes in
 * number helpers, enables fields according to settings, and fills searchable combos from the
 * database. When the machine number loses focus, a Dapper query finds the latest empty weighing
 * inside the configured validity window and fills the empty weight, net weight, comment and
 * TozinEmptyId. The empty-weight handler and InsertFulls read that state. Saving runs through
 * InsertFulls, from either the accept button or a receipt report item, which also prints.
 */
using AutoMapper;
using Dapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System.Data;
using System.Data.Common;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TozinProject.Controls;
using TozinProject.Data;
using TozinProject.DTOs.Requests.Customer;
using TozinProject.DTOs.Requests.Weighing.Full;
using TozinProject.DTOs.Responses.Weighing.Full;
using TozinProject.Helpers;
using TozinProject.UseCases.Customer;
using TozinProject.UseCases.Weighing;

namespace TozinProject.Views.Fullweight;

public partial class WinFullweight
{
    /// <summary>
    /// Created in Window_Loaded and reused by the machine lookup and the Dapper query, so handlers
    /// that fire before loading has run would find it null.
    /// </summary>
    private ApplicationDbContext _dbContext;
    /// <summary>
    /// Holds the id returned by InsertFulls. It stays 0 until a save succeeds, which the catch in
    /// Report_ClickedAsync relies on to tell whether the record was saved.
    /// </summary>
    public int tozinId;
    public bool SendSMS = false;

    /// <summary>
    /// Number helpers that give the text boxes decimal get/set access. They are created in
    /// Window_Loaded, and the LostFocus handlers assume they already exist.
    /// </summary>
    private TextBoxFormatNumberHelper _TxtEmptyWeight;
    private TextBoxFormatNumberHelper _TxtFullWeight;
    private TextBoxFormatNumberHelper _TxtMachineNumber;
    private TextBoxFormatNumberHelper _TxtNetWeight;

    /// <summary>
    /// Id of the empty weighing this full weighing will be linked to. Null means the empty weight
    /// is not tied to a stored record and is shown as the driver's statement.
    /// </summary>
    private int? TozinEmptyId = null;
    /// <summary>
    /// Row returned by the Dapper query, with columns EmptyId, EmptyWeight, fa_CreatedAt, EmptyRow
    /// and Comment. It is null when no empty weighing matched, and it is kept so later edits of the
    /// empty weight can be compared against it.
    /// </summary>
    private dynamic EmptyRecord;
    public WinFullweight()
    {
        InitializeComponent();
    }

    private async void Window_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            _dbContext = new ApplicationDbContext();

            // Access is granted if the user has either the manager flag or the new-full-weight
            // permission.
            if (!AppConfiguration.myPermissions.ChkManager && !AppConfiguration.myPermissions.ChkFullWeightNew)
            {
                MessageBox.Show("شما دسترسی به این صفحه را ندارید");
                Close();
            }

            // All three weight boxes share one set of formatting arguments. The machine-number box
            // differs only in its empty second argument.
            _TxtEmptyWeight = new TextBoxFormatNumberHelper(TxtEmptyWeight, "'", 3, 0);
            _TxtFullWeight = new TextBoxFormatNumberHelper(TxtFullWeight, "'", 3, 0);
            _TxtMachineNumber = new TextBoxFormatNumberHelper(TxtMachineNumber, "", 3, 0);
            _TxtNetWeight = new TextBoxFormatNumberHelper(TxtNetWeight, "'", 3, 0);

            if (!string.IsNullOrEmpty(AppConfiguration.mySetting.ColorPickerBackColorFull))
                this.Background = App.ConvertStringToBrush(AppConfiguration.mySetting.ColorPickerBackColorFull);

            // Each field is editable only when its setting is on. The customer and product flags
            // also decide in InsertFulls whether a selection is required.
            TxtFullRow.IsEnabled = AppConfiguration.mySetting.ChkFullRow;
            TxtFullDate.IsEnabled = AppConfiguration.mySetting.ChkFullDateTime;
            TxtDriver.IsEnabled = AppConfiguration.mySetting.ChkFullDriver;
            TxtFullWeight.IsEnabled = AppConfiguration.mySetting.ChkFullWeight;
            TxtComment.IsEnabled = AppConfiguration.mySetting.ChkFullComment;
            ChkSendSms.IsEnabled = AppConfiguration.mySetting.ChkFullSendSms;
            CmbProduct.IsEnabled = AppConfiguration.mySetting.ChkFullProduct;
            CmbCustomer.IsEnabled = AppConfiguration.mySetting.ChkFullCustomer;
            CmbTakhlieh.IsEnabled = AppConfiguration.mySetting.ChkFull_Takhlieh_Address;

            // Loads TxtFullRow
            Full fullService = new Full();
            // The row number shown is fetched before saving, so it is only what the use case
            // reports as the next row at load time.
            TxtFullRow.Text = (await fullService.GetNextFullRow(_dbContext)).ToString();

            //Load MachineType List
            List<object> MachineTypeColumns = new()
            {
                new { Header = "نام نوع ماشین", FieldName = "Name" },
                new { Header = "حق توزین", FieldName = "Price" },
                new { Header = "کد", FieldName = "Code" }
            };

            // The projection keeps Id because InsertFulls reads SelectedItem()?.Id. Removing it
            // would make the selected type always null.
            var ListDataMachineType = await _dbContext.MachineTypes
                .Select(mt => new
                {
                    mt.Id,
                    mt.Name,
                    mt.Price,
                    mt.Code
                })
                .ToListAsync();

            CmbMachineType.isSelectedFirstRow = true;
            CmbMachineType.DisplayColumns = MachineTypeColumns;
            CmbMachineType.DisplayMemberPath = "Name";
            CmbMachineType.FilterableColumns = ["Name", "Code"];
            CmbMachineType.ItemsSource = ListDataMachineType;

            //Load Customer List
            List<object> CustomerColumns = new()
            {
                new { Header = "نام طرف حساب", FieldName = "Name" },
                new { Header = "کد ", FieldName = "CustomerCode" },
                new { Header = "مانده", FieldName = "Remain" }
            };

            // Only customers whose status is 1 are offered.
            var ListDataCustomers = await _dbContext.Customers
                .Where(mt => mt.CustomerStatus == 1)
                .Select(mt => new
                {
                    mt.Id,
                    mt.Name,
                    mt.CustomerCode,
                    mt.Remain
                })
                .ToListAsync();

            CmbCustomer.isSelectedFirstRow = true;
            CmbCustomer.DisplayColumns = CustomerColumns;
            CmbCustomer.DisplayMemberPath = "Name";
            CmbCustomer.FilterableColumns = ["Name", "CustomerCode"];
            CmbCustomer.ItemsSource = ListDataCustomers;

            //Load Product List
            List<object> ProductColumns = new()
            {
                new { Header = "نام کالا", FieldName = "Name" },
                new { Header = "کد ", FieldName = "ProductCode" },
                new { Header = "فی کالا", FieldName = "Price" }
            };

            var ListDataproduct = await _dbContext.Products
                .Where(mt => mt.ProductStatus == 1)
                .Select(mt => new
                {
                    mt.Id,
                    mt.Name,
                    mt.ProductCode,
                    mt.Price
                })
                .ToListAsync();

            CmbProduct.isSelectedFirstRow = true;
            CmbProduct.DisplayColumns = ProductColumns;
            CmbProduct.DisplayMemberPath = "Name";
            CmbProduct.FilterableColumns = ["Name", "ProductCode"];
            CmbProduct.ItemsSource = ListDataproduct;

            // Load Takhlieh List
            List<object> TakhliehColumns = new()
            {
                new { Header = "آدرس تخلیه", FieldName = "TakhliehAddress" }
            };

            // Suggests unloading addresses by collecting the distinct non-empty addresses from
            // earlier full weighings.
            var ListDataTakhlieh = await _dbContext.Fulls
                .Where(mt => mt.TakhliehAddress != null && mt.TakhliehAddress != "")
                .Select(mt => new
                {
                    mt.TakhliehAddress
                }).Distinct().ToListAsync();

            // Nothing is preselected here, so the address starts empty and the user can type a new
            // one; InsertFulls then falls back to the typed text.
            CmbTakhlieh.isSelectedFirstRow = false;
            CmbTakhlieh.DisplayColumns = TakhliehColumns;
            CmbTakhlieh.DisplayMemberPath = "TakhliehAddress";
            CmbTakhlieh.FilterableColumns = ["TakhliehAddress"];
            CmbTakhlieh.ItemsSource = ListDataTakhlieh;

            // Loads Reports
            var reports = await _dbContext.Reports
                    .Where(r => r.GroupName == Enums.GroupNameReport.FullWeightList && r.IsReciept == true)
                    .ToListAsync();
            // Each receipt report becomes a dropdown item whose Tag holds an action that saves and
            // prints with that report's id. The lambda captures r separately on each iteration, so
            // every item keeps its own id.
            reports.ForEach(r =>
            {
                SelbebexDropDownButton.Items.Add(new ListBoxItem
                {
                    Content = r.Name,
                    Tag = new Action(() => Report_ClickedAsync(r.Id))
                });
            });

            SelbebexDropDownButton.setContentButtonWithListItemText = true;
            SelbebexDropDownButton.setListWidthDropDownButton = true;

            var ChangedControlcolor = new SetControlBackColorIsFocused();
            ChangedControlcolor.SetControlBackColor(this);

            // Runs after all combos are filled, so the first enabled control by tab order receives
            // focus on an already populated form.
            App.SetFocusToFirstEnabledControlByTabIndex(this);
        }
        catch (Exception ex)
        {
            // Any load failure is only shown in a message; the window stays open with whatever was
            // loaded up to that point.
            MessageBox.Show(ex.Message);
        }
    }

    private void AddReportItem(Models.Report r)
    {
        // Builds the same kind of item as the loop in Window_Loaded: the report name as content
        // and a save-and-print action in Tag.
        SelbebexDropDownButton.Items.Add(new ListBoxItem
        {
            Content = r.Name,
            Tag = new Action(() => Report_ClickedAsync(r.Id))
        });
    }

    /// <summary>
    /// Saves first, because the receipt is built by reading back the new record's id. If saving
    /// fails, nothing is printed and the window stays open; a later failure closes it as saved.
    /// </summary>
    private async Task Report_ClickedAsync(Guid reportId)
    {
        try
        {
            // Passes the report id into the saved record, then reuses the returned id to read the
            // row back.
            tozinId = await InsertFulls(reportId);

            Full fullService = new Full();
            List<FullDTO> FullData = fullService.GetFullListData(tozinId);

            ReportHelper ReportHelper = new ReportHelper();
            DataSet ds = ReportHelper.GenerateDsReport(FullData, new FullDTO());
            ReportHelper.StartWinFormsReportApp(ds, false, reportId);

            // Stores the report id, the new record's id and the form type under the current user
            // id, so the last receipt can be identified later.
            await AppConfiguration.SavePrintLastReceiptSetting(new() { ReportId = reportId, TozinId = tozinId, printLastReceiptFormType = Common.PrintLastReceiptFormType.Full }, Properties.Settings.Default.CurrentUserId);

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

    #region Form Shortcut Keys
    private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Enter moves focus forward and Shift+Enter moves it backward. Buttons and data grids keep
        // their normal Enter behaviour, and list items are left unhandled so Enter still reaches
        // the dropdown list.
        var focusedElement = Keyboard.FocusedElement as UIElement;

        switch (e.Key)
        {
            case Key.Enter:
                if (focusedElement != null && !(focusedElement is Button || focusedElement is DataGrid))
                {
                    if (focusedElement is ListBoxItem)
                    {
                        e.Handled = false;
                        break;
                    }

                    if (Keyboard.Modifiers == ModifierKeys.Shift)
                    {
                        if (focusedElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous)))
                            e.Handled = true;
                        else
                            goto default;
                    }
                    else
                    {
                        // On a forward move, Handled stays false, so the Enter key still reaches
                        // the element after focus has moved.
                        if (focusedElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next)))
                            e.Handled = false;
                        else
                            goto default;
                    }
                    break;
                }
                // When nothing is focused, or the focused element is a button or grid, the key
                // falls through unhandled.
                goto default;

            case Key.Escape:
                // Escape goes through the same confirmation as the cancel button.
                CloseWin();
                break;

            default:
                break;
        }
    }
    #endregion Form Shortcut Keys

    #region Handle buttons click
    #region BtnAccept
    private async void BtnAccept_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Saves without a report id and closes with a true dialog result. On failure the
            // message is shown and the window stays open for correction.
            tozinId = await InsertFulls();
            DialogResult = true;
            Close();
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
        }
    }
    #endregion BtnAccept

    #region BtnCancel
    private void BtnCancel_Click(object sender, RoutedEventArgs e)
    {
        CloseWin();
    }
    #endregion BtnCancel

    private void CloseWin()
    {
        MessageBoxOptions options = MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign;
        // The dialog defaults to Yes and uses right-to-left reading; the window closes only when
        // the user answers Yes.
        var res = MessageBox.Show("آیا از بستن فرم مطمئن هستید؟", "تایید عملیات", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes, options);

        if (res == MessageBoxResult.Yes)
        {
            Close();
        }
    }
    #endregion Handle buttons click

    #region Methods
    private async void TxtMachineNumber_LostFocus(object sender, RoutedEventArgs e)
    {
        try
        {
            // The full date is read first because it sets the end point of the validity window for
            // the empty-weighing search.
            var FullDateTime = TxtFullDate.getMiladiDateTime();

            // Fills the driver and machine type from the stored machine. If no machine matches,
            // both are cleared, so a new number never keeps the previous vehicle's values.
            var machine = await this._dbContext.Machines.FirstOrDefaultAsync(e => e.Number == TxtMachineNumber.Text);

            if (machine != null)
            {
                TxtDriver.Text = machine.Driver;
                CmbMachineType.setSelectedItem(machine.MachineTypeId);
            }
            else
            {
                TxtDriver.Text = "";
                CmbMachineType.setSelectedItem(null);
            }

            // Uses the context's own connection so the Dapper query runs against the same database
            // as EF.
            DbConnection cnn = _dbContext.Database.GetDbConnection();

            // Picks the single most recent empty weighing for this machine number created at or
            // after the cutoff. pdate formats the creation time for the label.
            string sql = @"SELECT
                                        empties.Id AS EmptyId,
			                            empties.Weight AS EmptyWeight,
			                            pdate(empties.CreatedAt) AS fa_CreatedAt,
                                        empties.EmptyRow,
                                        tozins.`Comment`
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

            // Worked example: full date day 10 at 14:00 with TxtTozinValidDays of 3 gives a cutoff
            // of day 7 at 14:00, so an empty weighing from day 6 is ignored.
            EmptyRecord = cnn.QueryFirstOrDefault(sql, new
            {
                MachineNumber = TxtMachineNumber.Text,
                TozinValidDays = FullDateTime.AddDays(-AppConfiguration.mySetting.TxtTozinValidDays).ToString("yyyy-MM-dd HH:mm:ss")
            });

            if (EmptyRecord != null)
            {
                _TxtEmptyWeight.setValue(Convert.ToDecimal(EmptyRecord.EmptyWeight));

                LblEmptyWeightSpecification.Text = $"تاریخ: {EmptyRecord.fa_CreatedAt} \r\n ردیف توزین خالی :  {EmptyRecord.EmptyRow} ";

                // Net weight is the full weight minus the empty weight; for example, 30,000 minus
                // 12,000 gives 18,000.
                _TxtNetWeight.setValue(_TxtFullWeight.getDecimalValue() - _TxtEmptyWeight.getDecimalValue());
                TxtComment.Text = EmptyRecord.Comment;

                // With ChkEmptyOnce, an empty weighing may back only one completed weighing. The
                // check looks for any tozin row with this EmptyId that already has a full, special
                // full or beton id.
                if (AppConfiguration.mySetting.ChkEmptyOnce)
                {
                    // The dynamic value is copied into a typed int first, because an EF expression
                    // tree cannot contain dynamic operations.
                    int emptyId = EmptyRecord.EmptyId;
                    var tozin = await _dbContext.Tozins
                        .Where(t => t.EmptyId == emptyId && (t.FullId != null || t.FullSpecialId != null || t.BetonId != null))
                        .Select(t => new
                        {
                            t.Id,
                            t.EmptyId
                        })
                        .FirstOrDefaultAsync();

                    // If the empty weighing is already used, the fetched values are cleared and
                    // the link is dropped, so the record is saved without a linked empty weighing.
                    if (tozin != null)
                    {
                        LblEmptyWeightSpecification.Text = "";
                        TxtEmptyWeight.Text = "";
                        TxtNetWeight.Text = "";
                        TxtComment.Text = "";
                        TozinEmptyId = null;
                    }
                    else
                    {
                        TozinEmptyId = EmptyRecord.EmptyId;
                    }
                }
                else
                {
                    TozinEmptyId = EmptyRecord.EmptyId;
                }
            }
            else
            {
                // With no matching empty weighing, nothing is linked and the label shows that the
                // empty weight is the driver's statement.
                TozinEmptyId = null;
                TxtEmptyWeight.Text = "";
                TxtNetWeight.Text = "";
                LblEmptyWeightSpecification.Text = "طبق اظهار راننده";
            }
        }
        catch (Exception er)
        {
            MessageBox.Show(er.Message);
        }
    }

    /// <summary>
    /// Validates and then delegates to the Full use case, returning the new record's id. Validation
    /// failures are thrown as exceptions whose messages the callers show.
    /// </summary>
    private async Task<int> InsertFulls(Guid? ReportId = null)
    {
        try
        {
            var MachinetypeId = CmbMachineType.SelectedItem()?.Id;
            var ProductId = CmbProduct.SelectedItem()?.Id;
            var CustomerId = CmbCustomer.SelectedItem()?.Id;

            var Takhlieh = CmbTakhlieh.SelectedItem();

            // An address picked from the list wins; otherwise whatever text was typed is used,
            // which may be empty.
            string TakhliehAddress = Takhlieh != null ? Takhlieh.TakhliehAddress : CmbTakhlieh.GetText();

            // A customer is required only when the customer combo is enabled by this same setting;
            // the product check below follows the same rule.
            if (AppConfiguration.mySetting.ChkFullCustomer)
            {
                if (CustomerId is null)
                {
                    throw new Exception("لطفا یک طرف حساب را انتخاب کنید");
                }
            }

            if (AppConfiguration.mySetting.ChkFullProduct)
            {
                if (ProductId is null)
                {
                    throw new Exception("لطفا یک کالا را انتخاب کنید");
                }
            }

            // The weights come from the number helpers, so formatted text such as separators does
            // not reach the DTO. TozinEmptyId carries the link decided by the machine-number
            // lookup and any later edit.
            var FullForCreate = new FullForCreateDTO
            {
                EmptyWeight = _TxtEmptyWeight.getDecimalValue(),
                Driver = TxtDriver.Text,
                Comment = TxtComment.Text,
                FullDateTime = TxtFullDate.getMiladiDateTime(),
                FullWeight = _TxtFullWeight.getDecimalValue(),
                MachinetypeId = MachinetypeId,
                MachineNumber = TxtMachineNumber.Text,
                SendSms = Convert.ToBoolean(ChkSendSms.IsChecked),
                TakhliehAddress = TakhliehAddress,
                CustomerId = CustomerId,
                ProductId = ProductId,
                TozinEmptyId = TozinEmptyId,
                WorkShop = AppConfiguration.mySetting.Txtworkshop,
                UserId = Properties.Settings.Default.CurrentUserId,
                ReportId = ReportId
            };

            Full fullService = new Full();
            return await fullService.InsertFull(FullForCreate);
        }
        catch (Exception er)
        {
            throw;
        }

    }

    /// <summary>
    /// Typing an empty weight different from the fetched record drops the link, so the saved
    /// weighing no longer claims that stored empty weighing.
    /// </summary>
    private void TxtEmptyWeight_LostFocus(object sender, RoutedEventArgs e)
    {
        if (EmptyRecord != null)
        {
            // EmptyWeight is dynamic, so this comparison is resolved at run time.
            if (_TxtEmptyWeight.getDecimalValue() != EmptyRecord.EmptyWeight)
            {
                LblEmptyWeightSpecification.Text = "طبق اظهار راننده";
                TozinEmptyId = null;
            }
        }

        // Net weight is recalculated only when both weights are non-zero; otherwise it is set to
        // 0. For example, full 30,000 with empty 0 gives a net of 0, not 30,000.
        if (_TxtFullWeight.getDecimalValue() == 0)
        {
            _TxtNetWeight.setValue(0);
        }

        if (_TxtEmptyWeight.getDecimalValue() == 0)
        {
            _TxtNetWeight.setValue(0);
        }

        if (_TxtFullWeight.getDecimalValue() != 0 && _TxtEmptyWeight.getDecimalValue() != 0)
        {
            _TxtNetWeight.setValue(_TxtFullWeight.getDecimalValue() - _TxtEmptyWeight.getDecimalValue());
        }
    }
    #endregion Methods
}
