/*
 * Loads one stored concrete weighing by its tozin id into an edit window and sends the edited
 * values back through the Beton use case. Window_Loaded first fills the pick lists from settings
 * and from earlier records, then overwrites the fields with the stored record. The lost-focus
 * handlers keep the derived fields in step: net weight, the metraj and mix amounts from Mohasebi,
 * and the water/afzoodani and shen/maseh pairs, each held to a shared total in liquid or
 * shenomaseh. Accept and each receipt item both save through EditBeton. A receipt item then also
 * prints, remembers the receipt and closes the window.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Effects;

using TozinProject.Common;
using TozinProject.Controls;
using TozinProject.Data;
using TozinProject.DTOs;
using TozinProject.DTOs.Requests;
using TozinProject.DTOs.Responses.Weighing.Beton;
using TozinProject.Helpers;
using TozinProject.Models;
using TozinProject.UseCases.Weighing;
using TozinProject.Views.Customer;

namespace TozinProject.Views.Beton;

/// <summary>
/// Interaction logic for BetonWeightEdit.xaml
/// </summary>
public partial class BetonWeightEdit : Window
{
    /// <summary>
    /// Created once in Window_Loaded and reused by the later history lookup in
    /// CmbCustomer_GotFocus, so any handler using it before load finishes would find it null.
    /// </summary>
    ApplicationDbContext _dbContext;

    /// <summary>
    /// Mirrors ChkSendSms through its Checked and Unchecked handlers; EditBeton reads the checkbox
    /// itself, not this field.
    /// </summary>
    public bool SendSMS = false;
    int InputWeight;
    /// <summary>
    /// Id of the tozin being edited, read on load; both save paths replace it with the id returned
    /// by EditBeton before closing.
    /// </summary>
    public int _TozinId;
    /// <summary>
    /// Empty-weighing id of the loaded record, taken from tozin.EmptyId after it is checked for
    /// null.
    /// </summary>
    int _TozinEmptyId;
    /// <summary>
    /// Set by Mohasebi, and on load from the stored water and afzoodani; it caps TxtWater and TxtAfzoodani.
    /// </summary>
    int liquid;
    /// <summary>
    /// Set by Mohasebi, and on load from the stored shen and maseh; it caps TxtShen and TxtMaseh.
    /// </summary>
    int shenomaseh;
    /// <summary>
    /// Null until Mohasebi_Beton_Price parses a non-empty price setting; TxtAyar_LostFocus skips
    /// the grade lookup while it is null.
    /// </summary>
    List<(string RadehMoghavemati, int Ayar, decimal Price)>? listRadehMoghavematiAndAyarAndPrice;


    /// <summary>
    /// Each box gets a number helper in Window_Loaded; the helpers are unusable before then, so
    /// every handler below relies on load having run.
    /// </summary>
    TextBoxFormatNumberHelper _TxtEmptyWeight;
    TextBoxFormatNumberHelper _TxtNetWeight;
    TextBoxFormatNumberHelper _TxtMachineNumber;
    TextBoxFormatNumberHelper _TxtFullWeight;
    TextBoxFormatNumberHelper _TxtWeightSpecial;
    TextBoxFormatNumberHelper _TxtCiment;
    TextBoxFormatNumberHelper _TxtBetonFee;

    /// <summary>
    /// The two metraj helpers are built with 2 as their last argument, and Mohasebi rounds metraj
    /// to two places; the other helpers get 0.
    /// </summary>
    TextBoxFormatNumberHelper _TxtMetraj;
    TextBoxFormatNumberHelper _TxtAyar;
    TextBoxFormatNumberHelper _TxtWater;
    TextBoxFormatNumberHelper _TxtShen;
    TextBoxFormatNumberHelper _TxtMaseh;
    TextBoxFormatNumberHelper _TxtAfzoodani;
    TextBoxFormatNumberHelper _TxtSlamp;
    TextBoxFormatNumberHelper _TxtTonajErsali;
    TextBoxFormatNumberHelper _TxtMetrajErsali;
    TextBoxFormatNumberHelper _TxtCreditCustomer;


    /// <summary>
    /// Only stores the id; all data loading waits for Window_Loaded, where the controls and
    /// database context exist.
    /// </summary>
    public BetonWeightEdit(int tozinId)
    {
        InitializeComponent();
        _TozinId = tozinId;
    }

    /// <summary>
    /// Fills CmbCustomer with customers of type Normal; reused after a customer is added so the new
    /// one becomes selectable.
    /// </summary>
    private async Task FillCmbCustomer()
    {
        TozinProject.UseCases.Customer.Customer customer = new TozinProject.UseCases.Customer.Customer();
        await customer.FillCmbCustomer(CmbCustomer, Enums.CustomerType.Normal);
    }


    /// <summary>
    /// Any exception in loading, including a missing record, a missing machine or empty weighing,
    /// or a non-numeric setting, stops the remaining steps and is only shown in a message box,
    /// leaving the fields set so far.
    /// </summary>
    private async void Window_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            _dbContext = new ApplicationDbContext();//بارگزاری اولیه دیتابیس

            if (!AppConfiguration.myPermissions.ChkManager && !AppConfiguration.myPermissions.ChkBetonEdit)
            {
                MessageBox.Show("شما دسترسی به این صفحه را ندارید");
                this.Close();
            }

            // The helpers must exist before any setValue below and before any lost-focus handler
            // runs.
            _TxtEmptyWeight = new TextBoxFormatNumberHelper(TxtEmptyWeight, "'", 3, 0);
            _TxtMachineNumber = new TextBoxFormatNumberHelper(TxtMachineNumber, "", 3, 0);
            _TxtFullWeight = new TextBoxFormatNumberHelper(TxtFullWeight, "'", 3, 0);
            _TxtNetWeight = new TextBoxFormatNumberHelper(TxtNetWeight, "'", 3, 0);
            _TxtBetonFee = new TextBoxFormatNumberHelper(TxtBetonFee, ",", 3, 0);

            _TxtWeightSpecial = new TextBoxFormatNumberHelper(TxtWeightSpecial, "'", 3, 0);
            _TxtCiment = new TextBoxFormatNumberHelper(TxtCiment, "'", 3, 0);
            _TxtMetraj = new TextBoxFormatNumberHelper(TxtMetraj, "", 3, 2);
            _TxtAyar = new TextBoxFormatNumberHelper(TxtAyar, "", 3, 0);
            _TxtWater = new TextBoxFormatNumberHelper(TxtWater, "'", 3, 0);
            _TxtShen = new TextBoxFormatNumberHelper(TxtShen, "'", 3, 0);
            _TxtMaseh = new TextBoxFormatNumberHelper(TxtMaseh, "'", 3, 0);
            _TxtAfzoodani = new TextBoxFormatNumberHelper(TxtAfzoodani, "'", 3, 0);
            _TxtSlamp = new TextBoxFormatNumberHelper(TxtSlamp, "'", 3, 0);

            _TxtTonajErsali = new TextBoxFormatNumberHelper(TxtTonajErsali, "'", 3, 0);
            _TxtMetrajErsali = new TextBoxFormatNumberHelper(TxtMetrajErsali, "'", 3, 2);

            if (!string.IsNullOrEmpty(AppConfiguration.mySetting.ColorPickerBackColorBeton))
                this.Background = App.ConvertStringToBrush(AppConfiguration.mySetting.ColorPickerBackColorBeton);

            TxtBetonRow.IsEnabled = AppConfiguration.mySetting.ChkBetonRow;
            TxtBetonDate.IsEnabled = AppConfiguration.mySetting.ChkBetonDateTime;
            TxtDriver.IsEnabled = AppConfiguration.mySetting.ChkBetonDriver;
            TxtFullWeight.IsEnabled = AppConfiguration.mySetting.ChkBetonWeight;
            TxtComment.IsEnabled = AppConfiguration.mySetting.ChkBetonComment;
            TxtBetonFee.IsEnabled = AppConfiguration.mySetting.ChkBetonPrice;
            TxtSlamp.Text = AppConfiguration.mySetting.TxtBetonSlamp;
            // Convert.ToInt16 throws on a non-numeric or too large setting, which ends loading at
            // the catch; the stored WeightMakhsoos set further down replaces this default anyway.
            _TxtWeightSpecial.setValue(Convert.ToInt16(AppConfiguration.mySetting.TxtBetonSpecialWeight));



            //بارگزاری اولیه ردیف بتن روی فرم 
            TxtBetonRow.Text = (await new TozinProject.UseCases.Weighing.Beton().GetNextBetonRow(_dbContext)).ToString();
            //---------------------------------------------------------------------------------------------------------------

            //بارگزاری اولیه جدول نوع ماشین ها
            List<object> displayColumnsForMachineType = new List<object>
            {
                new {FieldName="Name", Header="نام نوع ماشین"},
                                new {FieldName="Price", Header="حق توزین"},
                new {FieldName="Code", Header="کد"}
            };
            // Projected to Id, Name, Price and Code so the grid columns and filter above can bind
            // by field name.
            var MachineTypeInDb = await _dbContext.MachineTypes.Select(mt => new { mt.Id, mt.Name, mt.Price, mt.Code }).ToListAsync();

            CmbMachineType.isSelectedFirstRow = true;
            CmbMachineType.DisplayColumns = displayColumnsForMachineType;
            CmbMachineType.DisplayMemberPath = "Name";
            CmbMachineType.FilterableColumns = new List<string> { "Name", "Code" };
            CmbMachineType.ItemsSource = MachineTypeInDb;
            //---------------------------------------------------------------------------------------------------------------

            //بارگزاری اولیه جدول طرف حساب ها
            //---------------------------------------------------------------------------------------------------------------
            await FillCmbCustomer();

            //بارگزاری اولیه جدول آدرس تخلیه
            List<object> displayColumnsForTakhlieh = new List<object>
                {
                    new {FieldName="TakhliehAddress", Header="آدرس تخلیه"}
                };
            // Distinct non-blank addresses from earlier concrete records are offered as
            // suggestions; EditBeton also accepts free text that matches none of them.
            var takhliehAddresses = await _dbContext.Betons.Where(b => b.TakhliehAddress != null && b.TakhliehAddress != "").Select(t => new { t.TakhliehAddress }).Distinct().ToListAsync();
            CmbTakhlieh.isSelectedFirstRow = false;
            CmbTakhlieh.DisplayColumns = displayColumnsForTakhlieh;
            CmbTakhlieh.DisplayMemberPath = "TakhliehAddress";
            CmbTakhlieh.FilterableColumns = new List<string> { "TakhliehAddress" };
            CmbTakhlieh.ItemsSource = takhliehAddresses;
            //---------------------------------------------------------------------------------------------------------------

            //بارگزاری اولیه پمپ
            var pompFromBeton = await _dbContext.Betons.Where(b => b.Pomp != null && b.Pomp != "").Select(b => b.Pomp).Distinct().OrderBy(p => p).ToListAsync();
            CmbPomp.ItemsSource = pompFromBeton;
            // WinSetting keeps each list as one line of text, its entries separated by commas.
            CmbCimentType.ItemsSource = AppConfiguration.mySetting.TxtCimentType?.Split(new[] { ',', '،' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            // A null setting leaves the list without a source; entries are split on either the
            // Latin or the Arabic comma, trimmed, and blanks dropped.
            CmbBetonType.ItemsSource = AppConfiguration.mySetting.TxtBetonType?.Split(new[] { ',', '،' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            CmbSefareshType.ItemsSource = AppConfiguration.mySetting.TxtSefareshType?.Split(new[] { ',', '،' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            CmbSharayetMohiti.ItemsSource = AppConfiguration.mySetting.TxtSharayetMohiti?.Split(new[] { ',', '،' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            //---------------------------------------------------------------------------------------------------------------

            var lastBetonWithAyarAndMahalPompAndMahalBetonRizi = await _dbContext.Betons.OrderByDescending(b => b.Id).Select(b => new { b.Ayar, b.MahalBetonRizi, b.Pomp }).FirstOrDefaultAsync();
            // Defaults taken from the newest concrete record; the stored values of the edited
            // record assigned below replace them.
            if (lastBetonWithAyarAndMahalPompAndMahalBetonRizi != null)
            {
                _TxtAyar.setValue(Convert.ToInt16(lastBetonWithAyarAndMahalPompAndMahalBetonRizi.Ayar));
                CmbPomp.Text = lastBetonWithAyarAndMahalPompAndMahalBetonRizi.Pomp;
                CmbMahalBetonRizi.Text = lastBetonWithAyarAndMahalPompAndMahalBetonRizi.MahalBetonRizi;
            }

            new SetControlBackColorIsFocused().SetControlBackColor(this);

            App.SetFocusToFirstEnabledControlByTabIndex(this);

            // Must run before the ayar box can look up a grade, since it fills the grade list and
            // the CmbRadehMoghavemati items.
            Mohasebi_Beton_Price();

            // Lists only reports of the concrete list's group that are marked as receipts. Each
            // item runs Report_Clicked with its own report id.
            var reportlist = await _dbContext.Reports.Where(r => r.GroupName == Enums.GroupNameReport.BetonWeightList && r.IsReciept == true).ToListAsync();
            reportlist.ForEach(r =>
            {
                SelbebexDropDownButton.Items.Add(
                new System.Windows.Controls.ListBoxItem
                {
                    Content = r.Name,
                    Tag = new Action(() =>
                    {
                        Report_Clicked(r.Id);
                    })
                });
            });

            // Flags on the dropdown button for the receipt list built above.
            SelbebexDropDownButton.setContentButtonWithListItemText = true;
            SelbebexDropDownButton.setListWidthDropDownButton = true;


            // Looked up synchronously; if no tozin has this id, reading tozin.BetonId throws and
            // the catch shows the message.
            var tozin = _dbContext.Tozins.Where(t => t.Id == _TozinId).FirstOrDefault();

            var beton = _dbContext.Betons.Where(t => t.Id == tozin.BetonId).FirstOrDefault();

            var curempty = _dbContext.Empties.Where(t => t.Id == tozin.EmptyId).FirstOrDefault();

            var machin = _dbContext.Machines.Where(t => t.Id == tozin.MachinId).FirstOrDefault();

            // Checked after curempty is queried; a null EmptyId stops loading here before
            // _TozinEmptyId or the fields are set.
            if (tozin.EmptyId == null) throw new Exception("tozin.EmptyId Is Null");

            _TozinEmptyId = tozin.EmptyId.Value;

            CmbMachineType.setSelectedItem(machin.MachineTypeId);
            CmbCustomer.setSelectedItem(beton.CustomerId);
            CmbTakhlieh.setTextInput(beton.TakhliehAddress);
            TxtBetonRow.Text = beton.BetonRow.ToString();
            TxtBetonDate.setCurrentDateTime(beton.CreatedAt);
            TxtDriver.Text = beton.Driver;

            TxtMachineNumber.Text = machin.Number;
            _TxtFullWeight.setValue(beton.Weight);

            _TxtEmptyWeight.setValue(curempty.Weight);
            _TxtSlamp.setValue(beton.Slamp);
            _TxtWeightSpecial.setValue(beton.WeightMakhsoos);

            _TxtMetraj.setValue(beton.Metraj);
            _TxtAyar.setValue(beton.Ayar);
            CmbRadehMoghavemati.Text = beton.RadehMoghavemati;
            CmbCimentType.Text = beton.CimentType;
            CmbBetonType.Text = beton.BetonType;

            _TxtCiment.setValue(beton.Ciment);
            _TxtShen.setValue(beton.Shen);
            _TxtMaseh.setValue(beton.Maseh);
            _TxtWater.setValue(beton.Water);
            _TxtAfzoodani.setValue(beton.Afzoodani);
            // The totals the water/afzoodani and shen/maseh boxes split, as stored.
            liquid = beton.Water + beton.Afzoodani;
            shenomaseh = beton.Shen + beton.Maseh;

            CmbSefareshType.Text = beton.SefareshType;
            CmbSharayetMohiti.Text = beton.SharayetMohiti;

            TxtCimentFactory.Text = beton.CimentFactory;
            TxtShenFactory.Text = beton.ShenFactory;
            TxtMasehFactory.Text = beton.MasehFactory;
            CmbPomp.Text = beton.Pomp;
            CmbMahalBetonRizi.Text = beton.MahalBetonRizi;

            _TxtBetonFee.setValue(beton.BetonFee.GetValueOrDefault());
            TxtComment.Text = tozin.Comment;

            // Setting IsChecked raises the Checked or Unchecked handler, so SendSMS follows the
            // stored SMS state too.
            ChkSendSms.IsChecked = tozin.SmsId.HasValue;

            // Net weight is full minus empty; for example 32,000 full and 12,000 empty gives
            // 20,000.
            _TxtNetWeight.setValue(_TxtFullWeight.getDecimalValue() - _TxtEmptyWeight.getDecimalValue());
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
        }
    }

    /// <summary>
    /// Saves first, so the report reads the edited values. It then loads the list data for the
    /// returned tozin id, builds a dataset and opens the report app. It stores this report and
    /// tozin as the user's last printed receipt and closes with DialogResult true. If a later step
    /// throws, the save has already happened, the window stays open and the message is shown.
    /// </summary>
    private async void Report_Clicked(Guid reportId)
    {
        try
        {
            _TozinId = await EditBeton(reportId);

            var betonFilterDTO = new BetonFilterDTO() { TozinId = _TozinId };
            TozinProject.UseCases.Weighing.Beton beton = new TozinProject.UseCases.Weighing.Beton();
            var listReport = await beton.GetBetonListData(betonFilterDTO);

            ReportHelper reportHelper = new ReportHelper();
            var ds = reportHelper.GenerateDsReport(listReport.Data, new BetonDTO());
            reportHelper.StartWinFormsReportApp(ds, false, reportId);


            await AppConfiguration.SavePrintLastReceiptSetting(new DTOs.Requests.MyConfigs.PrintLastReceipt()
            {
                ReportId = reportId,
                TozinId = this._TozinId,
                printLastReceiptFormType = PrintLastReceiptFormType.Beton
            }, Properties.Settings.Default.CurrentUserId);

            DialogResult = true;
            Close();
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
        }
    }

    /// <summary>
    /// Row shape for the metraj history tooltip; PersianCreatedAt and Time are derived from
    /// CreatedAt for display only.
    /// </summary>
    private class MetrajHistoryItem
    {
        public int BetonRow { get; set; }
        public DateTime CreatedAt { get; set; }
        public string? PersianCreatedAt => Helpers.PersianDate.Parse(CreatedAt).ToString("yyyy-MM-dd") ?? "";
        public string? Time => CreatedAt.ToString("HH:mm:ss") ?? "";
        public decimal Metraj { get; set; }
    }

    /// <summary>
    /// Recomputes the mix only when net weight and special weight are both non-zero. Example: net
    /// 24,000 and special 2,400 give metraj 10.00; with ayar 350 that is ciment 3,500, leaving
    /// 20,500. With water at 10% and shen at 40%, water is 2,050 and shen 8,200, and maseh takes
    /// the rest, 10,250. Afzoodani is not touched, so liquid becomes the water alone.
    /// </summary>
    private void Mohasebi()
    {
        if (_TxtNetWeight.getDecimalValue() != 0 && _TxtWeightSpecial.getDecimalValue() != 0)
        {
            _TxtMetraj.setValue(Math.Round((_TxtNetWeight.getDecimalValue() / _TxtWeightSpecial.getDecimalValue()), 2));

            _TxtCiment.setValue(_TxtMetraj.getDecimalValue() * _TxtAyar.getDecimalValue());

            var maneMaseh = _TxtNetWeight.getDecimalValue() - _TxtCiment.getDecimalValue();

            _TxtWater.setValue(Convert.ToInt32((maneMaseh) * Convert.ToDecimal(AppConfiguration.mySetting.TxtPercentWater) / 100));
            liquid = Convert.ToInt32(_TxtWater.getDecimalValue());

            _TxtShen.setValue(((maneMaseh) * Convert.ToDecimal(AppConfiguration.mySetting.TxtPercentShen)) / 100);
            // Maseh is the remainder rather than a percentage, so ciment, water, shen and maseh
            // always add back to the net weight.
            _TxtMaseh.setValue((_TxtNetWeight.getDecimalValue() - _TxtCiment.getDecimalValue() - _TxtWater.getDecimalValue()) - _TxtShen.getDecimalValue());

            shenomaseh = Convert.ToInt32(_TxtShen.getDecimalValue() + _TxtMaseh.getDecimalValue());
        }
    }

    /// <summary>
    /// Escape asks to close. Enter moves focus to the next control, and Shift+Enter to the previous
    /// one. Buttons and DataGrids are left out so Enter still acts on them. ListBoxItems let Enter
    /// through so dropdown items can be chosen.
    /// </summary>
    private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        UIElement? focused = Keyboard.FocusedElement as UIElement;

        switch (e.Key)
        {
            case Key.Escape:
                CloseWin();
                break;
            case Key.Enter:
                if (focused != null && !(focused is System.Windows.Controls.Button or System.Windows.Controls.DataGrid))
                {
                    if (!(focused is ListBoxItem))
                    {
                        if (Keyboard.Modifiers == ModifierKeys.Shift)
                        {
                            if (focused.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous)))
                            {
                                e.Handled = true;
                                return;
                            }
                        }
                        else
                        {
                            if (focused.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next)))
                            {
                                // Focus moves forward but the key stays unhandled, unlike the
                                // Shift case, so the control that had focus can still see the
                                // Enter.
                                e.Handled = false;
                                return;
                            }
                        }
                    }
                    else
                    {
                        e.Handled = false;
                    }
                }
                break;
        }
    }

    private void CloseWin()
    {
        // Right-to-left layout for the Persian prompt; Yes is the default button.
        MessageBoxOptions options = MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading;
        MessageBoxResult result = MessageBox.Show("آیا از بستن فرم مطمئن هستید؟", "تایید عملیات",
                                              MessageBoxButton.YesNo, MessageBoxImage.Question,
                                              MessageBoxResult.Yes, options);
        if (result == MessageBoxResult.Yes)
        {
            this.Close();
            return;
        }
    }

    private async void TxtMachineNumber_LostFocus(object sender, RoutedEventArgs e)
    {
    }

    private void CmbCustomer_LostFocus(object sender, RoutedEventArgs e)
    {
    }

    private void BtnCancel_Click(object sender, RoutedEventArgs e)
    {
        CloseWin();
    }

    /// <summary>
    /// Saves without a report; any validation or save exception keeps the window open and is shown.
    /// </summary>
    private async void BtnAccept_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            _TozinId = await EditBeton(null);

            DialogResult = true;
            Close();
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
        }
    }

    /// <summary>
    /// Collects the form into a BetonForEditDTO and saves it through the Beton use case, returning
    /// the id the use case gives back. It throws with a user-facing message if no machine type or
    /// customer is selected. Callers catch that and show it. Integer fields are read with
    /// getIntValue, and the weights and fee with getDecimalValue.
    /// </summary>
    private async Task<int> EditBeton(Guid? ReportId)
    {
        var machineType = CmbMachineType.SelectedItem();
        var customer = CmbCustomer.SelectedItem();
        var takhliehAddress = CmbTakhlieh.SelectedItem();

        // A suggested address picked from the list is used as stored; otherwise the typed text is
        // sent, which may be empty.
        string takhlieh;
        if (takhliehAddress != null)
        {
            takhlieh = takhliehAddress.TakhliehAddress;
        }
        else
        {
            //اگر آدرس تخلیه همان شکلی که در جدول است نیست یعنی خود کاربر همان شکلی که او می خواهد مینویسد
            takhlieh = CmbTakhlieh.GetText();
        }

        if (machineType == null) throw new Exception("لطفا نوع ماشین را انتخاب کنید");
        if (customer == null) throw new Exception("لطفا یک طرف حساب را انتخاب کنید");

        TozinProject.DTOs.Requests.Weighing.Beton.BetonForEditDTO betonDto = new()
        {
            TozinId = _TozinId,
            EmptyWeight = _TxtEmptyWeight.getDecimalValue(),
            Driver = TxtDriver.Text,
            Comment = TxtComment.Text,
            BetonDateTime = TxtBetonDate.getMiladiDateTime(),
            Weight = _TxtFullWeight.getDecimalValue(),
            MachineNumber = TxtMachineNumber.Text,
            SendSms = Convert.ToBoolean(ChkSendSms.IsChecked),

            MachinetypeId = machineType.Id,
            TakhliehAddress = takhlieh,
            CustomerId = customer.Id,
            UserId = Properties.Settings.Default.CurrentUserId,

            BetonFee = _TxtBetonFee.getDecimalValue(),
            Ayar = _TxtAyar.getIntValue(),

            CimentFactory = TxtCimentFactory.Text,
            MasehFactory = TxtMasehFactory.Text,
            ShenFactory = TxtShenFactory.Text,
            CimentType = CmbCimentType.Text,
            BetonType = CmbBetonType.Text,
            Ciment = _TxtCiment.getIntValue(),
            Maseh = _TxtMaseh.getIntValue(),
            Shen = _TxtShen.getIntValue(),
            Afzoodani = _TxtAfzoodani.getIntValue(),
            MahalBetonRizi = CmbMahalBetonRizi.Text,
            Water = _TxtWater.getIntValue(),
            Pomp = CmbPomp.Text,
            RadehMoghavemati = CmbRadehMoghavemati.Text,
            SefareshType = CmbSefareshType.Text,
            SharayetMohiti = CmbSharayetMohiti.Text,
            Slamp = _TxtSlamp.getIntValue(),
            WeightMakhsoos = _TxtWeightSpecial.getIntValue(),
            ReportId = ReportId
        };

        TozinProject.UseCases.Weighing.Beton beton = new TozinProject.UseCases.Weighing.Beton();
        return await beton.EditBeton(betonDto);
    }

    /// <summary>
    /// Only net weight is refreshed here; the mix is recomputed when ayar or special weight lose
    /// focus.
    /// </summary>
    private void TxtEmptyWeight_LostFocus(object sender, RoutedEventArgs e)
    {
        _TxtNetWeight.setValue(_TxtFullWeight.getDecimalValue() - _TxtEmptyWeight.getDecimalValue());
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
    /// Blurs the window while the add-customer dialog is open and reloads the customer list only
    /// when that dialog returns true.
    /// </summary>
    private void BtnAddCustomer_Click(object sender, RoutedEventArgs e)
    {
        var custWin = new WinCustomer();

        Window_Beton.Effect = new BlurEffect() { Radius = 15 };
        if (custWin.ShowDialog() == true)
        {
            FillCmbCustomer();
        }
        Window_Beton.Effect = null;
    }

    private void CmbMachineType_LostFocus(object sender, RoutedEventArgs e)
    {
    }

    /// <summary>
    /// Recomputes the mix, then selects the first grade in settings order whose ayar is at least
    /// the entered one. With rows C20=300 and C25=350, an ayar of 320 selects C25. If no row
    /// qualifies, the default tuple has a null grade and the selection is left unchanged.
    /// </summary>
    private void TxtAyar_LostFocus(object sender, RoutedEventArgs e)
    {
        Mohasebi();

        if (listRadehMoghavematiAndAyarAndPrice != null)
        {
            var result = listRadehMoghavematiAndAyarAndPrice.Where(t => _TxtAyar.getIntValue() <= t.Ayar).FirstOrDefault();
            if (result.RadehMoghavemati != null)
                CmbRadehMoghavemati.SelectedItem = result.RadehMoghavemati;
        }
    }

    private void TxtWeightSpecial_LostFocus(object sender, RoutedEventArgs e)
    {
        Mohasebi();
    }

    /// <summary>
    /// Caps shen at the shen+maseh total and gives maseh the rest. With a total of 18,450, entering
    /// 9,000 leaves maseh at 9,450; entering 20,000 sets shen to 18,450 and maseh to 0.
    /// </summary>
    private void TxtShen_LostFocus(object sender, RoutedEventArgs e)
    {
        if (_TxtShen.getDecimalValue() > shenomaseh)
        {
            _TxtShen.setValue(shenomaseh);
        }

        _TxtMaseh.setValue(shenomaseh - _TxtShen.getIntValue());
    }

    /// <summary>
    /// Mirror of the shen handler: caps maseh at the total and gives the remainder to shen.
    /// </summary>
    private void TxtMaseh_LostFocus(object sender, RoutedEventArgs e)
    {
        if (_TxtMaseh.getDecimalValue() > shenomaseh)
        {
            _TxtMaseh.setValue(shenomaseh);
        }

        _TxtShen.setValue(shenomaseh - _TxtMaseh.getIntValue());
    }

    /// <summary>
    /// Each settings line must read "grade=ayar=price". Blank lines are skipped; a line with fewer
    /// than three parts throws, and Window_Loaded then stops loading at its catch.
    /// </summary>
    private void Mohasebi_Beton_Price()
    {
        if (!String.IsNullOrEmpty(AppConfiguration.mySetting.TxtBetonPriceAyar))
        {
            string priceList = AppConfiguration.mySetting.TxtBetonPriceAyar;

            listRadehMoghavematiAndAyarAndPrice = new List<(string RadehMoghavemati, int Ayar, decimal Price)>();

            // Rows are split on the platform's newline, then each row is split on "=" into grade,
            // ayar and price.
            var rows = priceList.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

            foreach (var row in rows)
            {
                var cellsRow = row.Split("=");

                // The ayar part is read as a 16-bit integer and the price as a decimal; a
                // non-numeric value throws like a short row does.
                listRadehMoghavematiAndAyarAndPrice.Add((cellsRow[0], Convert.ToInt16(cellsRow[1]), Convert.ToDecimal(cellsRow[2])));
                // Grades are appended to the combo on each call, in the same order as the list the
                // ayar lookup walks.
                CmbRadehMoghavemati.Items.Add(cellsRow[0]);
            }
        }
    }

    private async void CmbTakhlieh_LostFocus(object sender, RoutedEventArgs e)
    {
    }

    /// <summary>
    /// When the customer box gets focus and an unloading address is present, this sums the metraj
    /// and tonnage already sent to that address. Only non-deleted records count, created within the
    /// configured hours before this record's date. The end of the window is exclusive. For 24 hours
    /// and a date of 10:00, the window runs from 10:00 the day before up to but not including
    /// 10:00. So the edited record, if its date is unchanged, is not counted.
    /// </summary>
    private async void CmbCustomer_GotFocus(object sender, RoutedEventArgs e)
    {
        try
        {
            if (CmbTakhlieh.GetText() != string.Empty)
            {
                var betonDate = TxtBetonDate.getMiladiDateTime();
                var fromDate = betonDate.AddHours(Convert.ToInt16(AppConfiguration.mySetting.TxtMetrajHistoryHours) * -1);

                // Grouping on a constant makes one aggregate row in a single query. With no
                // matching rows there is no group and the result is null, which the next lines
                // turn into zero.
                var result = await _dbContext.Tozins.Where(t =>
                    t.Beton != null &&
                    t.Beton.TakhliehAddress == CmbTakhlieh.GetText() &&
                    !t.IsDeleted &&
                    t.Beton.CreatedAt >= fromDate &&
                    t.Beton.CreatedAt < betonDate
                ).GroupBy(g => 1)
                .Select(g =>
                    new
                    {
                        TotalMetraj = g.Sum(x => x.Beton.Metraj),
                        TotalTonaj = g.Sum(x => x.Beton.Weight - x.Empty.Weight)
                    }
                ).FirstOrDefaultAsync();

                decimal totalMetraj = result?.TotalMetraj ?? 0;
                decimal totalTonaj = result?.TotalTonaj ?? 0;

                TxtTonajErsali.Text = totalTonaj.ToString();
                TxtMetrajErsali.Text = totalMetraj.ToString();

                // Same filter as the totals, listed per record for the tooltip.
                var modelData = await _dbContext.Tozins
                    .Where(t =>
                        t.Beton != null &&
                        t.Beton.TakhliehAddress == CmbTakhlieh.GetText() &&
                        !t.IsDeleted &&
                        t.Beton.CreatedAt >= fromDate &&
                        t.Beton.CreatedAt < betonDate
                    )
                    .Select(t => new MetrajHistoryItem
                    {
                        BetonRow = t.Beton.BetonRow,
                        CreatedAt = t.Beton.CreatedAt,
                        Metraj = t.Beton.Metraj
                    }).ToListAsync();


                var dataGrid = new DataGrid
                {
                    AutoGenerateColumns = false,
                    IsReadOnly = true,
                    HeadersVisibility = DataGridHeadersVisibility.Column,
                    Width = 300,
                    Height = 200,
                    FlowDirection = FlowDirection.RightToLeft
                };

                dataGrid.Columns.Add(new DataGridTextColumn { Header = "ردیف بتن", Binding = new Binding("BetonRow") });
                dataGrid.Columns.Add(new DataGridTextColumn { Header = "تاریخ", Binding = new Binding("PersianCreatedAt") });
                dataGrid.Columns.Add(new DataGridTextColumn { Header = "ساعت", Binding = new Binding("Time") });
                dataGrid.Columns.Add(new DataGridTextColumn { Header = "متراژ", Binding = new Binding("Metraj") });

                dataGrid.ItemsSource = modelData;

                // تنظیم به عنوان Tooltip
                TxtMetrajErsali.ToolTip = dataGrid;
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
        }
    }

    private void CmbCimentType_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        // Opening through the dispatcher runs after focus handling finishes, so the drop-down
        // stays open when the combo is entered by keyboard.
        this.Dispatcher.BeginInvoke(() => this.CmbCimentType.IsDropDownOpen = true);
    }

    private void CmbBetonType_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        this.Dispatcher.BeginInvoke(() => this.CmbBetonType.IsDropDownOpen = true);
    }

    private void CmbSefareshType_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        this.Dispatcher.BeginInvoke(() => this.CmbSefareshType.IsDropDownOpen = true);
    }

    private void CmbSharayetMohiti_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        this.Dispatcher.BeginInvoke(() => this.CmbSharayetMohiti.IsDropDownOpen = true);
    }

    /// <summary>
    /// Caps afzoodani at liquid and sets water to what remains. With liquid 2,050, entering 50
    /// gives water 2,000; entering 3,000 is cut to 2,050, leaving water 0.
    /// </summary>
    private void TxtAfzoodani_LostFocus(object sender, RoutedEventArgs e)
    {
        decimal TxtAfzoodaniDecimalValue = _TxtAfzoodani.getDecimalValue();

        if (TxtAfzoodaniDecimalValue > liquid)
        {
            TxtAfzoodaniDecimalValue = liquid;
            _TxtAfzoodani.setValue(TxtAfzoodaniDecimalValue);
        }

        _TxtWater.setValue(liquid - TxtAfzoodaniDecimalValue);
    }

    /// <summary>
    /// Mirror of the afzoodani handler: caps water at liquid and gives the remainder to afzoodani.
    /// </summary>
    private void TxtWater_LostFocus(object sender, RoutedEventArgs e)
    {
        if (_TxtWater.getDecimalValue() > liquid)
        {
            _TxtWater.setValue(liquid);
        }

        _TxtAfzoodani.setValue(liquid - _TxtWater.getIntValue());
    }
}
