/*
 * Records an empty (tare) weighing for a vehicle and, where it can, links it to that vehicle's
 * latest full or special-full weighing. On load the window checks permissions, attaches number
 * formatters, enables fields from settings, fills the machine-type list and the next empty row
 * number, and lists the printable reports. Leaving the machine-number box looks the vehicle up and
 * runs a raw SQL query for its newest full record inside the valid-days window. That query sets
 * TozinFullId and tozinMyFullType, which InsertEmpty later sends with the form values. Saving runs
 * through InsertEmpty, either from the accept button or from a report item that also prints and
 * stores the receipt before closing with DialogResult true.
 */
using Dapper;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TozinProject.Common;
using TozinProject.Controls;
using TozinProject.Data;
using TozinProject.DTOs.Requests.Weighing.Empty;
using TozinProject.DTOs.Responses.Weighing.Empty;
using TozinProject.Enums;
using TozinProject.Helpers;
using TozinProject.Models;
using TozinProject.UseCases.Weighing;
using UserControl = System.Windows.Controls.UserControl;

namespace TozinProject.Views.Empty
{
    /// <summary>
    /// Interaction logic for EmptyWeight.xaml
    /// </summary>
    public partial class WinEmptyWeight : Window
    {

        /// <summary>
        /// Created in Window_Loaded and used by the machine-number lookup, so every handler that
        /// queries it depends on the load having run first.
        /// </summary>
        private ApplicationDbContext _dbContext;
        /// <summary>
        /// Formatter helpers wrap the text boxes. The code reads numbers through getDecimalValue
        /// and writes them through setValue instead of parsing the raw Text, which holds group
        /// separators.
        /// </summary>
        TextBoxFormatNumberHelper _TxtEmptyWeight;
        TextBoxFormatNumberHelper _TxtFullDate;
        TextBoxFormatNumberHelper _TxtMachineNumber;
        TextBoxFormatNumberHelper _TxtFullWeight;
        TextBoxFormatNumberHelper _TxtNetWeight;
        TextBoxFormatNumberHelper _TxtOft;

        public WinEmptyWeight()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Holds the id that InsertEmpty returns on the report path. The catch in
        /// Report_ClickedAsync treats a nonzero value as proof that the save already happened.
        /// </summary>
        public int tozinId = 0;
        public bool SendSMS = false;
        /// <summary>
        /// The full weight as loaded from the database. Calculate_NetWeight_Oft compares the box
        /// against it to tell whether the user has edited the full weight by hand.
        /// </summary>
        decimal FullWeight = 0;

        /// <summary>
        /// Link to the matched full record, sent with the save. Both fields are null when no record
        /// was found, or when ChkFullOnce finds the record already tied to an empty weighing.
        /// </summary>
        int? TozinFullId = null;
        TozinMyFullType? tozinMyFullType = null;
        /// <summary>
        /// Any exception during setup is shown in a message box and the window stays open with
        /// whatever had been filled so far.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                _dbContext = new ApplicationDbContext();
                //-----Check Permission
                if (AppConfiguration.myPermissions.ChkManager == false && AppConfiguration.myPermissions.ChkEmptyweightNew == false)
                {
                    MessageBox.Show("شما دسترسی به این صفحه را ندارید");
                    Close();
                }
                // Weight boxes group digits in threes with an apostrophe, the machine number has
                // no separator, and oft uses a comma. None of them allow decimal places.
                _TxtEmptyWeight = new TextBoxFormatNumberHelper(TxtEmptyWeight, "'", GroupSize: 3, DecimalPlaces: 0);
                _TxtMachineNumber = new TextBoxFormatNumberHelper(TxtMachineNumber, "", GroupSize: 3, DecimalPlaces: 0);
                _TxtFullWeight = new TextBoxFormatNumberHelper(TxtFullWeight, "'", GroupSize: 3, DecimalPlaces: 0);
                _TxtNetWeight = new TextBoxFormatNumberHelper(TxtNetWeight, "'", GroupSize: 3, DecimalPlaces: 0);
                _TxtOft = new TextBoxFormatNumberHelper(TxtOft, ",", GroupSize: 3, DecimalPlaces: 0);

                //رنگ صفحه
                if (!string.IsNullOrEmpty(AppConfiguration.mySetting.ColorPickerBackColorEmpty))
                    this.Background = App.ConvertStringToBrush(AppConfiguration.mySetting.ColorPickerBackColorEmpty);

                //فعال بودن
                TxtEmptyRow.IsEnabled = AppConfiguration.mySetting.ChkEmptyRow;
                // Each input is enabled or locked by its own setting, so locked fields keep their
                // default or computed values.
                TxtEmptyDate.IsEnabled = AppConfiguration.mySetting.ChkEmptyDateTime;
                TxtDriver.IsEnabled = AppConfiguration.mySetting.ChkEmptyDriver;
                TxtEmptyWeight.IsEnabled = AppConfiguration.mySetting.ChkEmptyWeight;
                TxtComment.IsEnabled = AppConfiguration.mySetting.ChkEmptyComment;
                TxtOft.IsEnabled = AppConfiguration.mySetting.ChkOft;
                ChkSendSms.IsEnabled = AppConfiguration.mySetting.ChkEmptySendSms;

                // The oft unit follows the calculation mode. In kilogram mode it shows the
                // configured unit, otherwise it shows percent, matching the two formulas in
                // Calculate_NetWeight_Oft and InsertEmpty.
                if (AppConfiguration.mySetting.Chk_Calculation_Oft_Kg)
                    LblUnitOft.Text = AppConfiguration.mySetting.TxtUnit;
                else
                    LblUnitOft.Text = "درصد";


                //پر شدن لیست نوع دستگاه
                List<object> machineTypeColumns = new List<object>
                            {
                                new { FieldName = "Name", Header = "نام نوع ماشین" },
                                new { FieldName = "Price", Header = "حق توزین" },
                                new { FieldName = "Code", Header = "کد" }
                            };

                // The combo's items are an anonymous projection carrying Id, Name, Price and Code.
                // InsertEmpty later reads Id from the selected item, and setSelectedItem is called
                // with a machine's MachineTypeId.
                var machineTypes = _dbContext.MachineTypes.Select(mt => new
                {
                    mt.Id,
                    mt.Name,
                    mt.Price,
                    mt.Code
                }).ToList();

                CmbMachineType.isSelectedFirstRow = true;
                CmbMachineType.DisplayColumns = machineTypeColumns;
                CmbMachineType.DisplayMemberPath = "Name";
                // Typing in the combo filters on name and code only, not on price.
                CmbMachineType.FilterableColumns = new List<string> { "Name", "Code" };
                CmbMachineType.ItemsSource = machineTypes;


                //پر شدن ردیف توزین خالی
                TxtEmptyRow.Text = (await new UseCases.Weighing.Empty().GetNextEmptyRow(_dbContext)).ToString();


                //----------------------------------------------
                //---------------------------------------Report
                _dbContext.Reports
                .Where(r => r.GroupName == GroupNameReport.EmptyWeightList && r.IsReciept == true)
                .ToList()
                .ForEach(r => AddReportItem(r));

                //تنظیم عرض آیتم ها برابر عرض باکس مادر
                SelbebexDropDownButton.setContentButtonWithListItemText = true;
                SelbebexDropDownButton.setListWidthDropDownButton = true;

                // Runs after all controls exist, so focus colouring and initial focus apply to the
                // final enabled state of each field.
                new SetControlBackColorIsFocused().SetControlBackColor(this);
                App.SetFocusToFirstEnabledControlByTabIndex(this);

            }
            catch (Exception ex)
            {
                // Errors from the database or the row-number query end up here.
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// The list item's Tag stores an Action that starts Report_ClickedAsync for this report.
        /// The returned Task is discarded, so that method's own catch is what reports its failures.
        /// </summary>
        void AddReportItem(Models.Report r)
        {
            SelbebexDropDownButton.Items.Add(new ListBoxItem()
            {
                Content = r.Name,
                Tag = new Action(() =>
                { Report_ClickedAsync(r.Id); })
            });
        }


        /// <summary>
        /// The steps run in a fixed order: save first to obtain tozinId, then load print data by
        /// that id, print, record it as the last receipt, and close. Printing cannot come before
        /// the save because the data is fetched by the new id.
        /// </summary>
        async Task Report_ClickedAsync(Guid reportId)
        {

            try
            {
                //------------------------------
                //------------------------------
                tozinId = await InsertEmpty(reportId);


                //------------------------------
                //چاپ توزین خالی
                var empty = new UseCases.Weighing.Empty();
                // Reads the just-saved weighing back as a list of EmptyDTO rows for the report.
                var EmptyList = empty.GetEmptyListData(tozinId);
                var reportHelper = new ReportHelper();
                // Turns the row list into a DataSet shaped after EmptyDTO, which is then handed to
                // the report viewer together with the chosen report id.
                System.Data.DataSet ds = reportHelper.GenerateDsReport<EmptyDTO>(EmptyList, new EmptyDTO());
                reportHelper.StartWinFormsReportApp(ds, false, reportId);

                // Stores the report and weighing ids per current user, with the form type Empty,
                // so the last receipt can be printed again later.
                await AppConfiguration.SavePrintLastReceiptSetting(new DTOs.Requests.MyConfigs.PrintLastReceipt
                {
                    ReportId = reportId,
                    TozinId = tozinId,
                    printLastReceiptFormType = PrintLastReceiptFormType.Empty

                }, Properties.Settings.Default.CurrentUserId);

                //------------------------------
                DialogResult = true;
                //------------------------------
                Close();
                //------------------------------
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

        /// <summary>
        /// Enter moves focus forward like Tab on inputs other than buttons and data grids, and
        /// Shift+Enter moves it back. Escape goes through the close confirmation.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var focusedElement = Keyboard.FocusedElement as UIElement;

            switch (e.Key)
            {
                case Key.Enter:
                    if (focusedElement is not null and not Button and not DataGrid)
                    {
                        // On a list item Enter is left unhandled, so drop-down items still receive
                        // it.
                        if (focusedElement is ListBoxItem)
                        {
                            e.Handled = false;
                            return;
                        }
                        else if (Keyboard.Modifiers == ModifierKeys.Shift)
                        {
                            // The key is marked handled only when the backward move succeeded.
                            if (focusedElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous)))
                                e.Handled = true;
                            return;
                        }
                        else if (focusedElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next)) == false)
                            return;

                        // After a successful forward move the key is still left unhandled and
                        // continues its normal routing.
                        e.Handled = false;
                    }
                    break;

                case Key.Escape:
                    CloseWin();
                    break;
            }
        }

        /// <summary>
        /// Closing from Escape or Cancel needs a Yes, which is also the default button. The dialog
        /// uses right-to-left reading.
        /// </summary>
        private void CloseWin()
        {
            //نمایش پیعام تایید خروج
            MessageBoxResult res = MessageBox.Show("آیا از بستن فرم مطمئن هستید؟",
                                                "تایید عملیات",
                                                System.Windows.MessageBoxButton.YesNo,
                                                System.Windows.MessageBoxImage.Question,
                                                System.Windows.MessageBoxResult.Yes,
                                                System.Windows.MessageBoxOptions.RightAlign | System.Windows.MessageBoxOptions.RtlReading);
            if (res == System.Windows.MessageBoxResult.Yes)
            {
                Close();
            }
        }


        /// <summary>
        /// Fills the driver and machine type from the machines table, then looks for the newest
        /// full or special-full weighing of this number. Depending on the result and on
        /// ChkFullOnce, it either fills the full weight, net weight, comment and label and keeps
        /// the link, or clears them.
        /// </summary>
        private async void TxtMachineNumber_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                //دریافت داده آخرین توزین پر یا توزین پر ویژه 
                //----جدول فول پر و فول پر ویژه
                DateTime miladiDate = TxtEmptyDate.getMiladiDateTime();

                //-------------------------
                var machin = _dbContext.Machines.FirstOrDefault(e => e.Number == TxtMachineNumber.Text);
                // Matching is on the exact text of the number box. An unknown number clears the
                // driver and the machine type.
                if (machin is not null)
                {
                    TxtDriver.Text = machin.Driver;
                    CmbMachineType.setSelectedItem(machin.MachineTypeId);
                }
                else
                {
                    TxtDriver.Text = "";
                    CmbMachineType.setSelectedItem(null);
                }

                //--------------------

                var dbConnection = _dbContext.Database.GetDbConnection();
                // Two branches are joined: normal fulls tagged 1 and special fulls tagged 2. Each
                // is limited to this machine number and to records created at or after the cutoff,
                // and only the newest row is kept. pdate is a database function whose result,
                // fa_CreatedAt, is shown in the label.
                string sql = @"
                            
                                    SELECT  
                                           a.`Comment`,
                                           a.TozinFullId,
                                           a.TozinMyFullType,
                                           a.FullWeight,
                                           a.CreatedAt,
                                           a.fa_CreatedAt,
                                           a.DescriptionFullRow,
                                           a.FullRow
                                    FROM  (
					            	            SELECT
                                                    tozins.`Comment`,
			                                        fulls.Id AS TozinFullId,
                                                    1 AS TozinMyFullType,
			                                        fulls.Weight AS FullWeight,
			                                        fulls.CreatedAt,
			                                        pdate(fulls.CreatedAt) AS fa_CreatedAt,
                                                    'ردیف توزین پر:' AS DescriptionFullRow,
                                                    fulls.FullRow AS FullRow
                                                   
		                                        FROM
			                                        tozins
			                                        INNER JOIN machines ON (tozins.MachinId = machines.Id)
			                                        INNER JOIN fulls ON (tozins.FullId = fulls.Id)
		                                        WHERE
			                                        machines.Number = @MachineNumber AND
			                                        fulls.CreatedAt >= @TozinValidDays

					                         UNION

						                       SELECT
                                                    tozins.`Comment`,
			                                        fullspecials.Id AS TozinFullId,
			                                        2 AS TozinMyFullType,
			                                        fullspecials.Weight AS FullWeight,
			                                        fullspecials.CreatedAt,
			                                        pdate(fullspecials.CreatedAt) AS fa_CreatedAt,
                                                    'ردیف توزین پر ویژه:' AS DescriptionFullRow,
                                                    fullspecials.FullSpecialRow AS FullRow
		                                        FROM
			                                        tozins
			                                        INNER JOIN machines ON (tozins.MachinId = machines.Id)
			                                        INNER JOIN fullspecials ON (tozins.FullSpecialId = fullspecials.Id)
		                                        WHERE
			                                        machines.Number = @MachineNumber AND
			                                        fullspecials.CreatedAt >= @TozinValidDays
                                            ) AS a
                                            ORDER BY
	                                            a.CreatedAt DESC
                                            LIMIT 1";

                // Dapper returns one dynamic row or null. The cutoff is the empty date minus
                // TxtTozinValidDays days, sent as a "yyyy-MM-dd HH:mm:ss" string. For example,
                // with 3 days the window starts three days before the empty date and time.
                var tozinFull = dbConnection.QueryFirstOrDefault(sql,
                                                                                   new
                                                                                   {
                                                                                       MachineNumber = TxtMachineNumber.Text,
                                                                                       TozinValidDays = miladiDate.AddDays(-AppConfiguration.mySetting.TxtTozinValidDays).ToString("yyyy-MM-dd HH:mm:ss"),
                                                                                   });
                if (tozinFull != null)
                {
                    // The label shows the record's date and row number with the text chosen in the
                    // SQL for each type.
                    LblFullWeightSpecification.Text = "تاریخ: " + tozinFull.fa_CreatedAt + "\r\n" + tozinFull.DescriptionFullRow + " " + tozinFull.FullRow;

                    _TxtFullWeight.setValue(tozinFull.FullWeight);

                    // Net is computed from the empty weight as it stands now. With full 30000 and
                    // empty 12000 it becomes 18000.
                    _TxtNetWeight.setValue(_TxtFullWeight.getDecimalValue() - _TxtEmptyWeight.getDecimalValue());

                    TxtComment.Text = tozinFull.Comment;

                    // Remembered so that a later manual change to the full-weight box can be
                    // detected.
                    FullWeight = _TxtFullWeight.getDecimalValue();

                    // With ChkFullOnce, a full record may be linked to only one empty weighing. A
                    // weighing that already has this full or special-full id and a non-null
                    // EmptyId means the record is taken.
                    if (AppConfiguration.mySetting.ChkFullOnce)
                    {
                        Models.Tozin FirstTozin = null;
                        // Full and FullSpecial match the constants 1 and 2 of the TozinMyFullType
                        // column in the query. Any other value leaves FirstTozin null, so the link is
                        // kept.
                        switch ((int)tozinFull.TozinMyFullType)
                        {
                            case (int)TozinMyFullType.Full:
                                // The dynamic value is copied into a typed local first, because an
                                // expression-tree lambda such as the EF query below cannot contain
                                // dynamic operations.
                                int FullId = tozinFull.TozinFullId;
                                FirstTozin = await _dbContext.Tozins.FirstOrDefaultAsync(t => t.FullId == FullId && t.EmptyId != null);
                                break;
                            case (int)TozinMyFullType.FullSpecial:
                                int FullSpecialId = tozinFull.TozinFullId;
                                FirstTozin = await _dbContext.Tozins.FirstOrDefaultAsync(t => t.FullSpecialId == FullSpecialId && t.EmptyId != null);
                                break;
                        }


                        // The record is already used, so the filled values and the link are
                        // cleared, leaving the full weight to be entered by hand.
                        if (FirstTozin != null)
                        {
                            TozinFullId = null;
                            tozinMyFullType = null;
                            TxtFullWeight.Text = "";
                            TxtNetWeight.Text = "";
                            LblFullWeightSpecification.Text = "";
                            TxtComment.Text = "";

                            return;
                        }
                        else
                        {
                            // The record is unused, so the link is kept for InsertEmpty.
                            TozinFullId = tozinFull.TozinFullId;
                            tozinMyFullType = (TozinMyFullType?)tozinFull.TozinMyFullType;

                            return;
                        }
                    }
                    else
                    {
                        TozinFullId = tozinFull.TozinFullId;
                        tozinMyFullType = (TozinMyFullType?)tozinFull.TozinMyFullType;
                    }
                }
                else
                {
                    // No record in the window: the link is cleared and the label says the weight
                    // is as declared by the driver.
                    TozinFullId = null;
                    tozinMyFullType = null;

                    TxtFullWeight.Text = "";
                    TxtNetWeight.Text = "";
                    LblFullWeightSpecification.Text = "طبق اظهار راننده";
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void TxtFullWeight_LostFocus(object sender, RoutedEventArgs e)
        {
            Calculate_NetWeight_Oft();
        }

        private void TxtOft_LostFocus(object sender, RoutedEventArgs e)
        {
            Calculate_NetWeight_Oft();
        }

        /// <summary>
        /// Net weight is full minus empty when a full weight is present, otherwise the net box is
        /// cleared. After-loss weight subtracts oft directly in kilogram mode, or net/100*oft in
        /// percent mode. For net 18000, oft 50 kg gives 17950, and oft 2 percent gives 18000-180*2
        /// = 17640.
        /// </summary>
        void Calculate_NetWeight_Oft()
        {
            //محاسبه وزن خالص
            if (_TxtFullWeight.getDecimalValue() > 0)
                _TxtNetWeight.setValue(_TxtFullWeight.getDecimalValue() - _TxtEmptyWeight.getDecimalValue());
            else
                TxtNetWeight.Text = "";


            //محاسبه وزن خالص بعد از افت
            //محاسبه افت با توجه به تنظیمات
            decimal LastNetWeightOft = 0;
            if (AppConfiguration.mySetting.Chk_Calculation_Oft_Kg)
                LastNetWeightOft = (_TxtNetWeight.getDecimalValue() - _TxtOft.getDecimalValue());
            else
                LastNetWeightOft = (_TxtNetWeight.getDecimalValue() - (_TxtNetWeight.getDecimalValue()) / 100 * _TxtOft.getDecimalValue());


            //اگر افت وارد شده باشد
            if (_TxtOft.getDecimalValue() > 0)
            {
                //نشان دادن تغییرات
                Parent_LblLastNetWeightOft_Border.BorderBrush = Brushes.Green;
                Parent_LblLastNetWeightOft_Border.BorderThickness = new Thickness(2);
            }
            else
            {
                //reset
                Parent_LblLastNetWeightOft_Border.BorderBrush = null;
                Parent_LblLastNetWeightOft_Border.BorderThickness = new Thickness(0);

            }

            //اگر وزن پر وجود داشته باشد
            if (_TxtFullWeight.getDecimalValue() > 0)
            {
                // A full weight that differs from the loaded one is treated as entered by hand, so
                // the source label switches to the driver-declared text. The stored link fields
                // are not touched here.
                if (_TxtFullWeight.getDecimalValue() == FullWeight)
                {
                    LblLastNetWeightOft.Text = LastNetWeightOft + " " + AppConfiguration.mySetting.TxtUnit + " بعد از افت";
                }
                else
                {
                    LblFullWeightSpecification.Text = "طبق اظهار راننده";

                    LblLastNetWeightOft.Text = LastNetWeightOft + " " + AppConfiguration.mySetting.TxtUnit + " بعد از افت";
                }
            }
        }

        /// <summary>
        /// Saves without a report id and closes with DialogResult true. A failed save shows the
        /// message and leaves the window open for correction.
        /// </summary>
        private async void BtnAccept_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //------------------------------
                //درج توزین خالی
                await InsertEmpty(null);
                //------------------------------
                //ثبت اطلاعات در صفحه نخست
                //------------------------------

                DialogResult = true;
                //------------------------------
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

        /// <summary>
        /// Converts oft to kilograms before saving. Kilogram mode uses the typed value, and percent
        /// mode uses net*oft/100, so 18000 with 2 percent stores 360. A negative net weight is
        /// rejected only in percent mode.
        /// </summary>
        private async Task<int> InsertEmpty(Guid? ReportId)
        {
            //محاسبه مقدار افت
            decimal oft;
            if (AppConfiguration.mySetting.Chk_Calculation_Oft_Kg)
                oft = _TxtOft.getDecimalValue();
            else
            {
                if (_TxtNetWeight.getDecimalValue() < 0)
                    throw new Exception("وزن خالص نباید کوچکتر از صفر شود");

                oft = _TxtNetWeight.getDecimalValue() * _TxtOft.getDecimalValue() / 100;
            }

            //ثبت اطلاعات
                var EmptyForCreateDTO = new EmptyForCreateDTO
                {
                    EmptyWeight = _TxtEmptyWeight.getDecimalValue(),
                    Driver = TxtDriver.Text,
                    Comment = TxtComment.Text,
                    EmptyDateTime = TxtEmptyDate.getMiladiDateTime(),
                    FullWeight = _TxtFullWeight.getDecimalValue(),
                    MachinetypeId = CmbMachineType.SelectedItem().Id,
                    MachineNumber = TxtMachineNumber.Text,
                    Oft = oft,
                    SendSms = Convert.ToBoolean(ChkSendSms.IsChecked),
                    TozinMyFullId = TozinFullId,
                    TozinMyFullType = tozinMyFullType,
                    WorkShop = AppConfiguration.mySetting.Txtworkshop,
                    UserId = Properties.Settings.Default.CurrentUserId,
                    ReportId = ReportId
                };

            // The DTO carries the form values, the full-record link from the lookup, the workshop
            // and user from settings, and ReportId, which is null from the accept button. A null
            // checkbox state becomes false through Convert.ToBoolean. The use case's result is the
            // new weighing id.
            var empty = new UseCases.Weighing.Empty();

            return await empty.InsertEmpty(EmptyForCreateDTO);

        }
    }
}
