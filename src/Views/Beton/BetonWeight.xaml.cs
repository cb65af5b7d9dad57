/*
 * A WPF window records one Beton weighing ticket and saves it through the Beton use case.
 * Window_Loaded sets up the form: it checks permissions, wraps the numeric boxes in formatting
 * helpers, fills the pickers from the database and settings, and writes the weight passed to the
 * constructor into the full weight box. Leaving the machine number box looks up that machine's
 * latest empty weighing to get the net weight. Net weight, special weight and ayar feed Mohasebi,
 * which splits the load into metraj, ciment, water, shen and maseh, and the edit handlers keep the
 * shen/maseh and water/afzoodani pairs summing to the totals it stores. Saving goes through
 * InsertBeton, either plainly from the accept button or from a report item that also prints the
 * stored ticket.
 */
using TozinProject;
using TozinProject.Common;
using TozinProject.Data;
using TozinProject.DTOs.Requests.Weighing.Beton;
using TozinProject.Enums;
using TozinProject.Helpers;
using TozinProject.Models;
using TozinProject.UseCases.Customer;
using TozinProject.UseCases.Weighing;
using TozinProject.Views.Customer;
using Dapper;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Effects;

namespace TozinProject.Views.Beton
{
    public partial class BetonWeight : Window
    {
        /// <summary>
        /// Created in Window_Loaded and shared by the later lookups (machine number, unload
        /// history), so those handlers depend on loading having run first.
        /// </summary>
        private  ApplicationDbContext _dbContext;
        public bool SendSMS;
        /// <summary>
        /// Weight given to the constructor; it is written into the full weight box only as the last
        /// step of Window_Loaded.
        /// </summary>
        private  int InputWeight;
        /// <summary>
        /// Id returned by InsertBeton. It is public, so the caller can read it after a true
        /// DialogResult, and Report_Clicked treats a non-zero value as proof that the save went
        /// through.
        /// </summary>
        public int tozinId;
        /// <summary>
        /// Empty weighing id from the machine number lookup; null when none was found or when
        /// ChkEmptyOnce finds that empty already used.
        /// </summary>
        private int? TozinEmptyId;
        /// <summary>
        /// Water total from the last Mohasebi run; the water and afzoodani handlers cap at it and
        /// keep their sum equal to it.
        /// </summary>
        private  int liquid;
        /// <summary>
        /// Shen plus maseh from the last Mohasebi run; the shen and maseh handlers cap at it and
        /// keep their sum equal to it.
        /// </summary>
        private  int shenomaseh;
        /// <summary>
        /// Strength tiers parsed from TxtBetonPriceAyar as (tier, ayar, price), kept in setting
        /// order; null when that setting is empty.
        /// </summary>
        private  List<(string, int, decimal)> listRadehMoghavematiAndAyarAndPrice;
        /// <summary>
        /// Each helper wraps the text box of the same name and is how the handlers read and write
        /// its numeric value; they are created in Window_Loaded.
        /// </summary>
        private TextBoxFormatNumberHelper _TxtEmptyWeight;
        private TextBoxFormatNumberHelper _TxtNetWeight;
        private TextBoxFormatNumberHelper _TxtMachineNumber;
        private TextBoxFormatNumberHelper _TxtFullWeight;
        private TextBoxFormatNumberHelper _TxtWeightSpecial;
        private TextBoxFormatNumberHelper _TxtCiment;
        private TextBoxFormatNumberHelper _TxtBetonFee;
        private TextBoxFormatNumberHelper _TxtMetraj;
        private TextBoxFormatNumberHelper _TxtAyar;
        private TextBoxFormatNumberHelper _TxtWater;
        private TextBoxFormatNumberHelper _TxtShen;
        private TextBoxFormatNumberHelper _TxtMaseh;
        private TextBoxFormatNumberHelper _TxtAfzoodani;
        private TextBoxFormatNumberHelper _TxtSlamp;
        private TextBoxFormatNumberHelper _TxtTonajErsali;
        private TextBoxFormatNumberHelper _TxtMetrajErsali;
        private TextBoxFormatNumberHelper _TxtCreditCustomer;

        /// <summary>
        /// Only stores the weight; everything that needs the database or the helpers waits for
        /// Window_Loaded.
        /// </summary>
        public BetonWeight(int inputWeight)
        {
            InitializeComponent();
            this.InputWeight = inputWeight;
        }

        /// <summary>
        /// Fills the customer picker with Normal customers through the customer use case; runs on
        /// load and again after a customer is added.
        /// </summary>
        private async Task FillCmbCustomer()
        {
            UseCases.Customer.Customer customer = new UseCases.Customer.Customer();
            await customer.FillCmbCustomer(CmbCustomer, CustomerType.Normal);
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // One context for the window's lifetime, used by every query below and by the
                // later event handlers.
                _dbContext = new ApplicationDbContext();

                // A manager or a user with the new-Beton permission may open the form.
                if (!(AppConfiguration.myPermissions.ChkManager || AppConfiguration.myPermissions.ChkBetonNew))
                {
                    _ = MessageBox.Show($"شما دسترسی به این صفحه را ندارید");
                    Close();
                }

                // Weight boxes use "'" as the group separator and the fee uses ",", while the
                // machine number and ayar boxes get no separator.
                _TxtEmptyWeight = new TextBoxFormatNumberHelper(TxtEmptyWeight, "'", 3);
                _TxtMachineNumber = new TextBoxFormatNumberHelper(TxtMachineNumber, "", 3);
                _TxtFullWeight = new TextBoxFormatNumberHelper(TxtFullWeight, "'", 3);
                _TxtNetWeight = new TextBoxFormatNumberHelper(TxtNetWeight, "'", 3);
                _TxtBetonFee = new TextBoxFormatNumberHelper(TxtBetonFee, ",", 3);
                _TxtWeightSpecial = new TextBoxFormatNumberHelper(TxtWeightSpecial, "'", 3);
                _TxtCiment = new TextBoxFormatNumberHelper(TxtCiment, "'", 3);
                _TxtMetraj = new TextBoxFormatNumberHelper(TxtMetraj, "", 3, 2);
                _TxtAyar = new TextBoxFormatNumberHelper(TxtAyar, "", 3);
                _TxtWater = new TextBoxFormatNumberHelper(TxtWater, "'", 3);
                _TxtShen = new TextBoxFormatNumberHelper(TxtShen, "'", 3);
                _TxtMaseh = new TextBoxFormatNumberHelper(TxtMaseh, "'", 3);
                _TxtAfzoodani = new TextBoxFormatNumberHelper(TxtAfzoodani, "'", 3);
                _TxtSlamp = new TextBoxFormatNumberHelper(TxtSlamp, "'", 3);
				_TxtTonajErsali = new TextBoxFormatNumberHelper(TxtTonajErsali, "'", 3);
				_TxtMetrajErsali = new TextBoxFormatNumberHelper(TxtMetrajErsali, "'", 3, 2);

				if (!string.IsNullOrEmpty(AppConfiguration.mySetting.ColorPickerBackColorBeton))
					this.Background = App.ConvertStringToBrush(AppConfiguration.mySetting.ColorPickerBackColorBeton);

                // Settings decide which fields the operator may edit by hand.
                TxtBetonRow.IsEnabled = AppConfiguration.mySetting.ChkBetonRow;
                TxtBetonDate.IsEnabled = AppConfiguration.mySetting.ChkBetonDateTime;
                TxtDriver.IsEnabled = AppConfiguration.mySetting.ChkBetonDriver;
                TxtFullWeight.IsEnabled = AppConfiguration.mySetting.ChkBetonWeight;
                TxtComment.IsEnabled = AppConfiguration.mySetting.ChkBetonComment;
                TxtBetonFee.IsEnabled = AppConfiguration.mySetting.ChkBetonPrice;
                TxtSlamp.Text = AppConfiguration.mySetting.TxtBetonSlamp;
                // Convert.ToInt16 throws if the setting is not a number in Int16 range; the catch
                // below then shows the message and every later loading step is skipped.
                _TxtWeightSpecial.setValue(Convert.ToInt16(AppConfiguration.mySetting.TxtBetonSpecialWeight));

                //Fill Row
                UseCases.Weighing.Beton betonUseCase = new UseCases.Weighing.Beton();
                // Row number suggested for the new ticket, as given by the use case.
                int MaxRow = await betonUseCase.GetNextBetonRow(_dbContext);
                TxtBetonRow.Text = MaxRow.ToString();

                //Fill cmb
                var machineTypeColumns = new List<object>
                {
                    new { FieldName = "Name", Header = "نام نوع ماشین"},//0
                    new { FieldName = "Price", Header = "حق توزین"},//1
                    new { FieldName = "Code", Header = "کد"},//2
                };
                // Id is kept in the projection because InsertBeton reads machinType.Id as
                // MachinetypeId.
                var machineTypes = await _dbContext.MachineTypes
                .Select(mt => new { mt.Id, mt.Name, mt.Price, mt.Code })
                .ToListAsync();
                CmbMachineType.isSelectedFirstRow = true;
                CmbMachineType.DisplayColumns = machineTypeColumns;
                CmbMachineType.DisplayMemberPath = "Name";
                CmbMachineType.FilterableColumns = new List<string>()
                {
                    "Name",
                    "Code",
                };
                CmbMachineType.ItemsSource = machineTypes;

                await FillCmbCustomer();

                var takhliehColumns = new List<object>
                {
                    new { FieldName = "TakhliehAddress", Header = "آدرس تخلیه"},//0
                };
                // Distinct earlier unload addresses become suggestions. Each item is an object
                // with a TakhliehAddress property, which InsertBeton reads from the selected item;
                // typed text not in the list is still accepted.
                var takhliehAddresses = await _dbContext.Betons.Where(mt => mt.TakhliehAddress != null && mt.TakhliehAddress != "").Select(mt => new { mt.TakhliehAddress })
               .Distinct().ToListAsync();
                CmbTakhlieh.isSelectedFirstRow = false;
                CmbTakhlieh.DisplayColumns = takhliehColumns;
                CmbTakhlieh.DisplayMemberPath = "TakhliehAddress";
                CmbTakhlieh.FilterableColumns = new List<string>()
                {
                    "TakhliehAddress",
                };
                CmbTakhlieh.ItemsSource = takhliehAddresses;

                // Pump names used before, without blanks, listed once each in sorted order.
                var pomps = await _dbContext.Betons.Where(b => b.Pomp != null && b.Pomp != "")
               .Select(b => b.Pomp)
               .Distinct()
               .OrderBy(p => p)
               .ToListAsync();
                CmbPomp.ItemsSource = pomps;
                // WinSetting keeps each list as one line of text, its entries separated by commas.
                CmbCimentType.ItemsSource = AppConfiguration.mySetting.TxtCimentType?.Split(new[] { ',', '،' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                CmbBetonType.ItemsSource = AppConfiguration.mySetting.TxtBetonType?.Split(new[] { ',', '،' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                CmbSefareshType.ItemsSource = AppConfiguration.mySetting.TxtSefareshType?.Split(new[] { ',', '،' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                CmbSharayetMohiti.ItemsSource = AppConfiguration.mySetting.TxtSharayetMohiti?.Split(new[] { ',', '،' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

                // The newest ticket by Id prefills ayar, pump and pour place, so repeated loads
                // keep the same values.
                var lastBeton = await _dbContext.Betons
                .OrderByDescending(b => b.Id)
                .Select(b => new { b.Ayar, b.MahalBetonRizi, b.Pomp })
                .FirstOrDefaultAsync();
                if (lastBeton != null)
                {
                    _TxtAyar.setValue(Convert.ToInt16(lastBeton.Ayar));
                    CmbPomp.Text = lastBeton.Pomp;
                    CmbMahalBetonRizi.Text = lastBeton.MahalBetonRizi;
                }


                // Focus colouring and first focus are set before the tier parsing, so they still
                // apply if that parsing throws.
                new SetControlBackColorIsFocused().SetControlBackColor(this);
                App.SetFocusToFirstEnabledControlByTabIndex(this);
                // If this throws, the factory fields, the report menu and the full weight are
                // never filled.
                Mohasebi_Beton_Price();


                string CimentFactory_Beton = AppConfiguration.mySetting.TxtCimentFactory;
                string ShenFactory_Beton = AppConfiguration.mySetting.TxtShenFactory;
                string MasehFactory_Beton = AppConfiguration.mySetting.TxtMasehFactory;
                // The factory grid is shown only when at least one of the three factory settings
                // is empty, so the missing names can be typed; the boxes are filled from the
                // settings either way.
                if (string.IsNullOrEmpty(CimentFactory_Beton) ||
                    string.IsNullOrEmpty(ShenFactory_Beton) ||
                    string.IsNullOrEmpty(MasehFactory_Beton))
                {
                    GridCimentShenMasehFactory.Visibility = Visibility.Visible;
                }
                else
                {
                    GridCimentShenMasehFactory.Visibility = Visibility.Collapsed;
                }


                TxtCimentFactory.Text = CimentFactory_Beton;
                TxtShenFactory.Text = ShenFactory_Beton;
                TxtMasehFactory.Text = MasehFactory_Beton;




                //Reports
                var reports = await _dbContext.Reports.Where(r => r.GroupName == GroupNameReport.BetonWeightList && r.IsReciept == true).ToListAsync();
                // Each receipt report of the Beton list group becomes a drop-down item whose Tag
                // carries the action that runs Report_Clicked with that report's id.
                reports.ForEach(r =>
                {
                    this.SelbebexDropDownButton.Items.Add(new System.Windows.Controls.ListBoxItem
                    {
                        Content = r.Name,
                        Tag = new Action(() =>
                        {
                            Report_Clicked(r.Id);
                        }),
                    });
                });

                this.SelbebexDropDownButton.setContentButtonWithListItemText = true;
                this.SelbebexDropDownButton.setListWidthDropDownButton = true;

                // Only the full weight is set here; the net weight is not worked out until the
                // machine number or the empty weight box loses focus.
                _TxtFullWeight.setValue(InputWeight);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The ticket is saved first, with the chosen report id. It is then reloaded by its id, so
        /// the receipt prints what was stored. If a step after InsertBeton fails, the ticket stays
        /// saved and the window closes as saved after the message.
        /// </summary>
        private async void Report_Clicked(Guid reportId)
        {
            try
            {
                // tozinId is set before printing, so the catch can tell a completed save from a
                // failed one.
                tozinId = await InsertBeton(reportId);

                //Print
                DTOs.Responses.Weighing.Beton.BetonFilterDTO betonFilterDTO = new DTOs.Responses.Weighing.Beton.BetonFilterDTO
                {
                    TozinId = tozinId,
                };
                UseCases.Weighing.Beton betonUseCase = new UseCases.Weighing.Beton();
                // Filtering by TozinId reloads just the ticket that was saved, in the same shape
                // as the Beton list.
                var tozinsPaginatedResponse = await betonUseCase.GetBetonListData(betonFilterDTO);
                ReportHelper reportHelper = new ReportHelper();
				// Builds the report data set from the reloaded rows, with BetonDTO as the row
				// shape.
				DataSet resultReport = reportHelper.GenerateDsReport(tozinsPaginatedResponse.Data, new TozinProject.DTOs.Responses.Weighing.Beton.BetonDTO());


				reportHelper.StartWinFormsReportApp(resultReport, false, reportId);

                // Records this report and ticket as the current user's last Beton receipt.
                await AppConfiguration.SavePrintLastReceiptSetting(new TozinProject.DTOs.Requests.MyConfigs.PrintLastReceipt { ReportId = reportId, TozinId = tozinId, printLastReceiptFormType = Common.PrintLastReceiptFormType.Beton }, Properties.Settings.Default.CurrentUserId);

                this.DialogResult = true;
                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                // A failure after the save still closes the window as saved, so a second click
                // cannot save the weighing again.
                if (tozinId != 0)
                {
                    this.DialogResult = true;
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Runs only when both net weight and special weight are non-zero; otherwise the earlier
        /// values stay. Example: net 24000 and special weight 2400 give metraj 10.00; ayar 350
        /// gives ciment 3500, leaving 20500. With 10% water and 40% shen, water is 2050 and shen is
        /// 8200, so maseh is 20500 − 2050 − 8200 = 10250. That sets liquid to 2050 and shenomaseh
        /// to 18450.
        /// </summary>
        private void Mohasebi()
        {
            if (_TxtNetWeight.getDecimalValue() != 0
                && _TxtWeightSpecial.getDecimalValue() != 0)
            {
                _TxtMetraj.setValue(Math.Round((_TxtNetWeight.getDecimalValue() / _TxtWeightSpecial.getDecimalValue()), 2));
                // Ciment uses the metraj read back from its box, which has already been rounded to
                // two places.
                _TxtCiment.setValue(_TxtMetraj.getDecimalValue() * _TxtAyar.getDecimalValue());

                decimal remainder = _TxtNetWeight.getDecimalValue() - _TxtCiment.getDecimalValue();

                // Water is turned into a whole number here, and maseh is taken as the remainder
                // below, so the rounding lands in maseh.
                _TxtWater.setValue(Convert.ToInt32((remainder * Convert.ToDecimal(AppConfiguration.mySetting.TxtPercentWater)) / 100));
                liquid = Convert.ToInt32(_TxtWater.getDecimalValue());
                _TxtShen.setValue((remainder * Convert.ToDecimal(AppConfiguration.mySetting.TxtPercentShen)) / 100);
                _TxtMaseh.setValue((_TxtNetWeight.getDecimalValue() - _TxtCiment.getDecimalValue()) - _TxtWater.getDecimalValue() - _TxtShen.getDecimalValue());
                shenomaseh = Convert.ToInt32((_TxtShen.getDecimalValue() + _TxtMaseh.getDecimalValue()));
            }
        }

        /// <summary>
        /// Enter moves focus like Tab and Shift+Enter moves it back. Buttons and grids keep Enter
        /// for themselves, and list items let it pass so a drop-down choice can be picked; Escape
        /// asks to close.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var focused = Keyboard.FocusedElement as UIElement;
            switch (e.Key)
            {
                case Key.Enter:
                    if (focused == null || focused is Button || focused is DataGrid) break;

                    if (focused is ListBoxItem)
                    {
                        e.Handled = false;
                    }
                    else if (Keyboard.Modifiers == ModifierKeys.Shift)
                    {
                        if (focused.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous))) e.Handled = true;
                    }
                    else
                    {
                        if (focused.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next))) e.Handled = false;
                    }
                    break;

                case Key.Escape:
                    CloseWin();
                    break;
            }
        }

        private void CloseWin()
        {
            // Right-to-left message box with Yes as the default answer.
            MessageBoxOptions options = MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading;
            MessageBoxResult result = MessageBox.Show("آیا از بستن فرم مطمئن هستید؟", "تایید عملیات", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes, options);
            if (result == MessageBoxResult.Yes)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Fills the driver and machine type from the machines table, or clears them for an unknown
        /// number. It then takes this machine's latest empty weighing within the valid-days setting
        /// before the ticket date: with a setting of 3, an empty weighed more than 3 days before
        /// that date is ignored.
        /// </summary>
        private async void TxtMachineNumber_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                DateTime fromDate = TxtBetonDate.getMiladiDateTime();

                var machine = await _dbContext.Machines.FirstOrDefaultAsync(e => e.Number == TxtMachineNumber.Text);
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

            

                var connection = _dbContext.Database.GetDbConnection();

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

                // Dapper runs this query synchronously on the context's connection and returns a
                // dynamic row, or null when nothing matches.
                var result = connection.QueryFirstOrDefault(sql, new { MachineNumber = TxtMachineNumber.Text, TozinValidDays = fromDate.AddDays(-AppConfiguration.mySetting.TxtTozinValidDays).ToString("yyyy-MM-dd HH:mm:ss") });

                if (result != null)
                {
                    _TxtEmptyWeight.setValue(Convert.ToDecimal(result.EmptyWeight));
                    LblEmptyWeightSpecification.Text = "تاریخ: " + result.fa_CreatedAt + "\r\n" +
                                                        "ردیف توزین خالی : " + " " +
                                                        result.EmptyRow;
                    // Net weight is the full weight minus the empty weight just found.
                    _TxtNetWeight.setValue(_TxtFullWeight.getDecimalValue() - _TxtEmptyWeight.getDecimalValue());



                    // With ChkEmptyOnce on, an empty already linked to a full, full-special or
                    // Beton tozin counts as used, and its weight is cleared instead of reused.
                    if (AppConfiguration.mySetting.ChkEmptyOnce)
                    {
                        var emptyId = (int)result.EmptyId;
                        var t = await _dbContext.Tozins.Where(t => t.EmptyId == emptyId && ((t.FullId != null || t.FullSpecialId != null || t.BetonId != null))).Select(t => new { t.Id, t.EmptyId }).FirstOrDefaultAsync();

                        if (t != null)
                        {
                            LblEmptyWeightSpecification.Text = "";
                            TxtEmptyWeight.Text = "";
                            TxtNetWeight.Text = "";
                            TozinEmptyId = null;
                        }
                        else
                        {
                            TozinEmptyId = (int?)result.EmptyId;
                        }
                    }
                    else
                    {
                        TozinEmptyId = (int?)result.EmptyId;
                    }
                }
                else
                {
                    // With no recent empty weighing, the weight fields are cleared and the label
                    // shows its notice text.
                    TozinEmptyId = null;
                    TxtEmptyWeight.Text = "";
                    TxtNetWeight.Text = "";
                    LblEmptyWeightSpecification.Text = "طبق اظهار راننده";
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void CmbCustomer_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            CloseWin();
        }

        /// <summary>
        /// Saves without a report. A validation message from InsertBeton is shown and the window
        /// stays open for correction.
        /// </summary>
        private async void BtnAccept_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                tozinId = await InsertBeton(null);

                this.DialogResult = true;
                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Recomputes only the net weight; the mix split is redone when special weight or ayar
        /// loses focus.
        /// </summary>
        private void TxtEmptyWeight_LostFocus(object sender, RoutedEventArgs e)
        {
            _TxtNetWeight.setValue(_TxtFullWeight.getDecimalValue() - _TxtEmptyWeight.getDecimalValue());
        }

        /// <summary>
        /// Mirrors the check box into the public field; InsertBeton reads the check box itself.
        /// </summary>
        private void ChkSendSms_Checked(object sender, RoutedEventArgs e)
        {
            SendSMS = true;
        }

        private void ChkSendSms_Unchecked(object sender, RoutedEventArgs e)
        {
            SendSMS = false;
        }

        /// <summary>
        /// Blurs this window while the customer dialog is open, and refills the customer picker
        /// only when that dialog returns true.
        /// </summary>
        private void BtnAddCustomer_Click(object sender, RoutedEventArgs e)
        {
            WinCustomer custWin = new WinCustomer();
            this.Effect = new BlurEffect { Radius = 15 };
            if (custWin.ShowDialog().GetValueOrDefault() == true)
            {
                FillCmbCustomer();
            }
            this.Effect = null;



        }

        private void CmbMachineType_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// After recomputing the mix, it picks the first tier in setting order whose ayar is at
        /// least the entered value, so tiers should be listed by rising ayar. With "C20=300=…" then
        /// "C25=350=…", an ayar of 320 picks C25 and its price. When no tier matches, the default
        /// tuple has a null name and nothing changes.
        /// </summary>
        private void TxtAyar_LostFocus(object sender, RoutedEventArgs e)
        {
            Mohasebi();

            if (listRadehMoghavematiAndAyarAndPrice != null)
            {
                (string, int, decimal) r = listRadehMoghavematiAndAyarAndPrice.Where(t => _TxtAyar.getIntValue() <= t.Item2).FirstOrDefault();
                if (r.Item1 != null)
                {
                    CmbRadehMoghavemati.SelectedItem = r.Item1;
                    _TxtBetonFee.setValue(r.Item3);
                }
            }

        }

        private void TxtWeightSpecial_LostFocus(object sender, RoutedEventArgs e)
        {
            Mohasebi();
        }

        private void TxtShen_LostFocus(object sender, RoutedEventArgs e)
        {
            // Shen is capped at the shen+maseh total and maseh takes the rest: with a total of
            // 18450, entering 20000 gives shen 18450 and maseh 0, and entering 9000 gives maseh
            // 9450.
            if (_TxtShen.getDecimalValue() > shenomaseh)
            {
                _TxtShen.setValue(shenomaseh);
            }
            _TxtMaseh.setValue(shenomaseh - _TxtShen.getIntValue());
        }

        private void TxtMaseh_LostFocus(object sender, RoutedEventArgs e)
        {
            // Same rule with the roles swapped: maseh is capped and shen takes the rest.
            if (_TxtMaseh.getDecimalValue() > shenomaseh)
            {
                _TxtMaseh.setValue(shenomaseh);
            }
            _TxtShen.setValue(shenomaseh - _TxtMaseh.getIntValue());
        }

        /// <summary>
        /// Blank lines are skipped. Each other line of the setting must be "tier=ayar=price", and
        /// ayar must fit in Int16. Any other line throws. The exception is caught in Window_Loaded, so the steps after this
        /// call there do not run.
        /// </summary>
        private void Mohasebi_Beton_Price()
        {
            if (!string.IsNullOrEmpty(AppConfiguration.mySetting.TxtBetonPriceAyar))
            {
                string rowsStr = AppConfiguration.mySetting.TxtBetonPriceAyar;
                // Rows are split on Environment.NewLine, so "C25=350=1200000" becomes ("C25", 350,
                // 1200000). The price is parsed with Convert.ToDecimal in the current culture.
                listRadehMoghavematiAndAyarAndPrice = new List<(string, int, decimal)>();
                var rows = rowsStr.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                foreach (var row in rows)
                {
                    var RadehMoghavematiAndAyarAndPrice = row.Split("=");
                    listRadehMoghavematiAndAyarAndPrice.Add((RadehMoghavematiAndAyarAndPrice[0], Convert.ToInt16(RadehMoghavematiAndAyarAndPrice[1]), Convert.ToDecimal(RadehMoghavematiAndAyarAndPrice[2])));
                    // Tier names are added to the picker without clearing it first; this runs
                    // once, during loading.
                    CmbRadehMoghavemati.Items.Add(RadehMoghavematiAndAyarAndPrice[0]);
                }
            }
        }

        private async void CmbTakhlieh_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// When an unload address is entered, it shows how much was sent there in the last
        /// TxtMetrajHistoryHours hours, ignoring deleted tozins. The window counts back from the
        /// current clock, not from the ticket date. With 24 hours, only Beton tickets created since
        /// this time yesterday count.
        /// </summary>
        private async void CmbCustomer_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (CmbTakhlieh.GetText() != string.Empty)
                {
                    DateTime fromDate = DateTime.Now.AddHours(Convert.ToInt16(AppConfiguration.mySetting.TxtMetrajHistoryHours) * -1);

                    // Grouping on a constant gives one row of sums; tonnage is each Beton weight
                    // minus its empty weight.
                    var totals = await _dbContext.Tozins.Where(t => t.Beton != null &&
                                                        t.Beton.TakhliehAddress == CmbTakhlieh.GetText() && 
                                                        !t.IsDeleted && 
                                                        t.Beton.CreatedAt >= fromDate 
    								                    ).GroupBy(t => 1).Select(g =>
                                                 new
                                                 {
                                                     TotalMetraj = g.Sum(x => x.Beton.Metraj),
    											     TotalTonaj = g.Sum(x => x.Beton.Weight - x.Empty.Weight),
    										     }).FirstOrDefaultAsync();
                    // With no matching tickets the query returns null, and both totals show as 0.
                    decimal totalMetraj = totals?.TotalMetraj ?? 0;
                    decimal totalTonaj = totals != null ? totals.TotalTonaj : 0;
                    TxtTonajErsali.Text = totalTonaj.ToString();
                    TxtMetrajErsali.Text = totalMetraj.ToString();

    			    var result = await _dbContext.Tozins.Where(t => t.Beton != null &&
    													    t.Beton.TakhliehAddress == CmbTakhlieh.GetText() &&
    													    !t.IsDeleted &&
    													    t.Beton.CreatedAt >= fromDate
    								                    ).Select(t => new MetrajHistoryItem
                                                    {
                                                        BetonRow = t.Beton.BetonRow,
                                                        CreatedAt = t.Beton.CreatedAt,
                                                        Metraj = t.Beton.Metraj
                                                    }).ToListAsync();

                    // The history is shown as a read-only grid set as the tooltip of the
                    // sent-metraj box; its columns bind to MetrajHistoryItem properties.
                    DataGrid dataGrid = new DataGrid
                    {
                        AutoGenerateColumns = false,
                        IsReadOnly = true,
                        HeadersVisibility = DataGridHeadersVisibility.Column,
                        Width = 300,
                        Height = 200,
                        FlowDirection = System.Windows.FlowDirection.RightToLeft
                    };

                    // Define columns
                    dataGrid.Columns.Add(new DataGridTextColumn { Header = "ردیف بتن", Binding = new System.Windows.Data.Binding("BetonRow") });
    			    dataGrid.Columns.Add(new DataGridTextColumn { Header = "تاریخ", Binding = new System.Windows.Data.Binding("PersianCreatedAt") });
    			    dataGrid.Columns.Add(new DataGridTextColumn { Header = "ساعت", Binding = new System.Windows.Data.Binding("Time") });
    			    dataGrid.Columns.Add(new DataGridTextColumn { Header = "متراژ", Binding = new System.Windows.Data.Binding("Metraj") });
           
                    dataGrid.ItemsSource = result;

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
            // Opens the drop-down after the focus change finishes, since BeginInvoke queues the
            // call on the dispatcher.
            Dispatcher.BeginInvoke(() =>
            {
                CmbCimentType.IsDropDownOpen = true;
            });
        }

        private void CmbBetonType_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(() =>
            {
                CmbBetonType.IsDropDownOpen = true;
            });
        }

        private void CmbSefareshType_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(() =>
            {
                CmbSefareshType.IsDropDownOpen = true;
            });
        }

        private void CmbSharayetMohiti_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(() =>
            {
                CmbSharayetMohiti.IsDropDownOpen = true;
            });
        }

        private void TxtAfzoodani_LostFocus(object sender, RoutedEventArgs e)
        {
            decimal AfzoodaniDecimal = _TxtAfzoodani.getDecimalValue();
            // Afzoodani is capped at the water total from Mohasebi, and water takes the rest: with
            // liquid 2050, afzoodani 300 leaves water 1750.
            if (AfzoodaniDecimal > liquid)
            {
                AfzoodaniDecimal = liquid;
                _TxtAfzoodani.setValue(AfzoodaniDecimal);
            }
            _TxtWater.setValue(liquid - AfzoodaniDecimal);
        }

        private void TxtWater_LostFocus(object sender, RoutedEventArgs e)
        {
            // Water is capped at the same total, and afzoodani takes the rest.
            if (_TxtWater.getDecimalValue() > liquid)
            {
                _TxtWater.setValue(liquid);
            }
            _TxtAfzoodani.setValue(liquid - _TxtWater.getIntValue());
        }

        /// <summary>
        /// Builds the create request from the form and returns the new id from the use case. It
        /// throws with a message when no machine type or customer is selected, before anything is
        /// saved. The unload address is the selected suggestion, or else the typed text, and
        /// ReportId is null for a plain save.
        /// </summary>
        private async Task<int> InsertBeton(Guid? ReportId)
        {
            var machinType = CmbMachineType.SelectedItem();
            var cmbCustomer = CmbCustomer.SelectedItem();
            var cmbTakhlieh = CmbTakhlieh.SelectedItem();
            string takhliehAdd;
            if (cmbTakhlieh != null)
            {
                takhliehAdd = cmbTakhlieh.TakhliehAddress;
            }
            else
            {
                takhliehAdd = CmbTakhlieh.GetText();
            }

            if (machinType == null)
            {
                throw new Exception("لطفا نوع ماشین را انتخاب کنید");
            }

            if (cmbCustomer == null)
            {
                throw new Exception("لطفا یک طرف حساب را انتخاب کنید");
            }

            BetonForCreateDTO betonForCreate = new()
            {
                EmptyWeight = _TxtEmptyWeight.getDecimalValue(),
                Driver = TxtDriver.Text,
                Comment = TxtComment.Text,
                BetonDateTime = TxtBetonDate.getMiladiDateTime(),
                Weight = this._TxtFullWeight.getDecimalValue(),
                MachineNumber = TxtMachineNumber.Text,
                SendSms = Convert.ToBoolean(ChkSendSms.IsChecked),
                MachinetypeId = machinType.Id,
                TakhliehAddress = takhliehAdd,
                CustomerId = cmbCustomer.Id,
                UserId = Properties.Settings.Default.CurrentUserId,
                BetonFee = this._TxtBetonFee.getDecimalValue(),
                Ayar = this._TxtAyar.getIntValue(),
                CimentFactory = TxtCimentFactory.Text,
                MasehFactory = TxtMasehFactory.Text,
                ShenFactory = TxtShenFactory.Text,
                CimentType = CmbCimentType.Text,
                BetonType = CmbBetonType.Text,
                Ciment = this._TxtCiment.getIntValue(),
                Maseh = this._TxtMaseh.getIntValue(),
                Shen = this._TxtShen.getIntValue(),
                Afzoodani = this._TxtAfzoodani.getIntValue(),
                MahalBetonRizi = CmbMahalBetonRizi.Text,
                Water = this._TxtWater.getIntValue(),
                Pomp = CmbPomp.Text,
                RadehMoghavemati = CmbRadehMoghavemati.Text,
                SefareshType = CmbSefareshType.Text,
                SharayetMohiti = CmbSharayetMohiti.Text,
                Slamp = this._TxtSlamp.getIntValue(),
                WeightMakhsoos = this._TxtWeightSpecial.getIntValue(),
                ReportId = ReportId
            };
            UseCases.Weighing.Beton betonUseCase = new UseCases.Weighing.Beton();
            return await betonUseCase.InsertBeton(betonForCreate);
        }

        /// <summary>
        /// One row of the unload-history tooltip grid; the date and time columns are derived from
        /// CreatedAt.
        /// </summary>
        private class MetrajHistoryItem
        {
            public int BetonRow { get; set; }
            public DateTime CreatedAt { get; set; }
            /// <summary>
            /// Date shown in the Persian calendar as year-month-day.
            /// </summary>
            public string PersianCreatedAt => PersianDate.Parse(CreatedAt).ToString("yyyy-MM-dd") ?? "";
            public string Time => CreatedAt.ToString("HH:mm:ss") ?? "";
            public decimal Metraj { get; set; }
        }

    }
}
