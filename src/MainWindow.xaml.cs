/*
 * Runs the application's main window. On load it identifies the user from the saved JWT, sets up
 * the toolbar from the settings, checks activation, opens the serial indicator and starts an RPC
 * connection; on close it deletes the session token from the database. Bytes from the indicator
 * arrive on a SerialPort thread in serial_DataReceived, are buffered under a lock, cut into frames
 * by start byte and length, decoded to an integer weight and handed to WriteData on the UI thread,
 * which moves the gauge needle and updates the text. The decoded value is kept in Weight and
 * passed to the weighing dialogs that take a weight. Menu items, buttons and hotkeys all lead to
 * the same handlers, which either blur the window while a modal dialog is open or ask for a date
 * range that is remembered across reports.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO.Ports;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using TozinProject.Data;
using TozinProject.Helpers;
using TozinProject.Models;
using TozinProject.Services;
using TozinProject.Views;
using TozinProject.Views.Beton;
using TozinProject.Views.Customer;
using TozinProject.Views.DataBase;
using TozinProject.Views.Empty;
using TozinProject.Views.Financial;
using TozinProject.Views.Fullweight;
using TozinProject.Views.FullSpecial;
using TozinProject.Views.MachineType;
using TozinProject.Views.MySetting;
using TozinProject.Views.Sms;
using TozinProject.Views.User;
using TozinProject.Views.WinProduct;
using TozinProject.UseCases.Weighing;

namespace TozinProject
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Draws the needle on GaugeCanvas. It is created in Window_Loaded and used by WriteData
        /// for every decoded frame, so it must exist before OpenPort runs.
        /// </summary>
        IndicatorHelper gauge;
        /// <summary>
        /// Guards receivedBytes between the serial receive thread and OpenPort, which clears it.
        /// </summary>
        object locker = new object();
        /// <summary>
        /// When true, SetGauge never opens the port and shows dashes instead of a weight.
        /// </summary>
        bool NoIndicator;
        /// <summary>
        /// Bytes read from the port and not yet consumed as frames. Whole frames are removed from
        /// the front after decoding, and stray bytes before a start byte are dropped.
        /// </summary>
        List<byte> receivedBytes = new List<byte>();
        /// <summary>
        /// One port object is reused across open and close cycles, and OpenPort writes its settings
        /// anew each time.
        /// </summary>
        SerialPort serial = new SerialPort();
        /// <summary>
        /// Length of one frame in bytes, read from Indicator:WordCount; a frame is decoded only
        /// once this many bytes are buffered.
        /// </summary>
        int TxtWordCount;
        /// <summary>
        /// Integer divisor applied to each decoded reading; 0 counts as 1.
        /// </summary>
        int TxtDivide;
        int x = 100;
        /// <summary>
        /// When true, the digit string of a text frame is reversed before parsing.
        /// </summary>
        bool ReverseData;
        /// <summary>
        /// Indicator port from the settings; when it is empty, SetGauge does not open the port.
        /// </summary>
        string PortName = string.Empty;
        /// <summary>
        /// Hex text of the byte that starts a text frame.
        /// </summary>
        string StartWord = "";
        /// <summary>
        /// "Binary" selects the bit-packed decoding; any other value is read as text digits.
        /// </summary>
        string DataType = "";
        /// <summary>
        /// Last decoded weight after division. It is written on the serial thread and read by the
        /// dialogs that take a starting weight, and it is 0 when no indicator is in use.
        /// </summary>
        public int Weight;
        /// <summary>
        /// Foreground of TxtWeight, taken from Indicator:IndicatorColor.
        /// </summary>
        SolidColorBrush brush;

        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Ends the process when more than one process with the current process name is running, so
        /// only one copy keeps working. The port is opened only later, from SetGauge during
        /// Window_Loaded, so ClosePort finds it closed here; Environment.Exit ends the process
        /// without going through the normal window close.
        /// </summary>
        private void MainWin_Initialized(object sender, EventArgs e)
        {
            try
            {
                if (System.Diagnostics.Process.GetProcessesByName(System.Diagnostics.Process.GetCurrentProcess().ProcessName).Length > 1)
                    throw new Exception("این برنامه در حال اجرا می باشد");

            }
            catch (Exception ex)
            {

                ClosePort();
                System.Windows.MessageBox.Show(ex.Message);
                System.Environment.Exit(0);
            }
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var _dbContext = new ApplicationDbContext();
            
            // The user id comes from the saved JWT through the same context, and the user row is
            // then loaded for its name and its permissions.
            int UserId = new JwtHelper(_dbContext).getUserId();
            
            User myuser = await _dbContext.Users.FirstOrDefaultAsync(u => u.Id == UserId);
            // Permissions are set for this user before the rest of loading reads AppConfiguration.
            AppConfiguration.InitializePermission(myuser.Id);
            LblCompanyName.Content = AppConfiguration.myCompanyInfo.Name;
            
            PersianDate mypersiandate = new PersianDate();
            LblCurrentDate.Content = mypersiandate.DateToString(PersianDate.Now);
            // A red version label marks inspection mode, with the same colours that
            // LblVersion_MouseDoubleClick uses when it toggles the mode.
            if (Properties.Settings.Default.ModeInspection)
            {
                LblVersion.Foreground = Brushes.Red;
            }
            else
            {
                LblVersion.Foreground = (Brush)new BrushConverter().ConvertFromString("#FF8A2BE2");
            }
            
            // Publishes the SMS modem LED element through App.
            App.MainWindow_LEDSmSModem = LEDSmSModem;
            LblVersion.Content = "Version : " + AppConfiguration.CurrentAppVersion;
            // With no workshop saved, the settings dialog opens modally, and the rest of loading
            // waits until it closes.
            if (AppConfiguration.mySetting.Txtworkshop == null)
            {
                Mnu_Setting_Click(sender, e);

            }
            // Each weighing kind has a button and a report button, shown or hidden together by one
            // setting. When shown, any saved hotkey is appended to the tooltip: a hotkey "F2"
            // gives the text block's caption followed by " [F2]".
            if (AppConfiguration.mySetting.ChkShowBtnEmptyTozinWeightReport)
            {
                if (AppConfiguration.mySetting.TxtHotKeyEmptyWieght != string.Empty)
                {
                    BtnEmpty.ToolTip = EmptyTextBlock.Text + " [" + AppConfiguration.mySetting.TxtHotKeyEmptyWieght + "]";
                }
                if (AppConfiguration.mySetting.TxtHotKeyEmptyWieghtReport != string.Empty)
                {
                    BtnReportEmpty.ToolTip = EmptyReportTextBlock.Text + " [" + AppConfiguration.mySetting.TxtHotKeyEmptyWieghtReport + "]";
                }
            }
            else
            {
                BtnEmpty.Visibility = Visibility.Hidden;
                BtnReportEmpty.Visibility = Visibility.Hidden;
            }

            if (AppConfiguration.mySetting.ChkShowBtnFullTozinWeightReport)
            {
                if (AppConfiguration.mySetting.TxtHotKeyFullWieght != string.Empty)
                {
                    BtnFull.ToolTip = FullTextBlock.Text + " [" + AppConfiguration.mySetting.TxtHotKeyFullWieght + "]";
                }
                if (AppConfiguration.mySetting.TxtHotKeyFullWieghtReport != string.Empty)
                {
                    BtnReportFull.ToolTip = FullReportTextBlock.Text + " [" + AppConfiguration.mySetting.TxtHotKeyFullWieghtReport + "]";
                }
            }
            else
            {
                BtnFull.Visibility = Visibility.Hidden;
                BtnReportFull.Visibility = Visibility.Hidden;
            }

            if (AppConfiguration.mySetting.ChkShowBtnFullSpecialWeightReport)
            {
                if (AppConfiguration.mySetting.TxtHotKeyFullSpecialWieght != string.Empty)
                {
                    BtnFullSpecial.ToolTip = FullSpecialTextBlock.Text + " [" + AppConfiguration.mySetting.TxtHotKeyFullSpecialWieght + "]";
                }
                if (AppConfiguration.mySetting.TxtHotKeyFullSpecialWieghtReport != string.Empty)
                {
                    BtnReportFullSpecial.ToolTip = FullSpecialReportTextBlock.Text + " [" + AppConfiguration.mySetting.TxtHotKeyFullSpecialWieghtReport + "]";
                }
            }
            else
            {
                BtnFullSpecial.Visibility = Visibility.Hidden;
                BtnReportFullSpecial.Visibility = Visibility.Hidden;

            }

            if (AppConfiguration.mySetting.ChkShowBtnBetonReport)
            {
                if (AppConfiguration.mySetting.TxtHotKeyBeton != string.Empty)
                {
                    BtnBeton.ToolTip = BetonTextBlock.Text + " [" + AppConfiguration.mySetting.TxtHotKeyBeton + "]";
                }
                if (AppConfiguration.mySetting.TxtHotKeyBetonReport != string.Empty)
                {
                    BtnReportBeton.ToolTip = BetonReportTextBlock.Text + " [" + AppConfiguration.mySetting.TxtHotKeyBetonReport + "]";
                }
            }
            else
            {

                BtnBeton.Visibility = Visibility.Hidden;
                BtnReportBeton.Visibility = Visibility.Hidden;

            }

            MnuUserNameFam.Header = "کاربر : " + myuser.Name;

            // Activation values fall back to these defaults when missing from the settings. The
            // current number of Tozins rows is passed to ActivateHelper along with the record
            // limit.
            long Eserial = Convert.ToInt64(AppConfiguration.GetSetting("Activator:Eserial", "1"));
            string TempSerial = AppConfiguration.GetSetting("Activator:TempSerial", "0000000000");
            string MaxTozinRecord = AppConfiguration.GetSetting("Activator:MaxTozinRecord", "10");
            uint TozinCount = Convert.ToUInt32(_dbContext.Tozins.Count());
            ActivateHelper myActivateHelper = new ActivateHelper(Eserial,TempSerial, MaxTozinRecord,TozinCount);
            myActivateHelper.CheckActiveApp();

            // Indicator settings must be read before SetGauge, which decides from them whether to
            // open the port.
            ReadIndicatorSettings();
            brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(AppConfiguration.GetSetting("Indicator:IndicatorColor", "#FF008000")));
            TxtWeight.Foreground = brush;

            // Gauge scale comes from the settings, with a default full scale of 60000 and a
            // default accuracy of 9.
            int MaximumWeight = AppConfiguration.GetSetting<int>("Indicator:MaximumWeight", 60000);
            int GaugeDivideValue = AppConfiguration.GetSetting<int>("Indicator:Accuracy", 9);

            // The gauge is built and zeroed before SetGauge opens the port, since every frame
            // moves its needle.
            gauge = new IndicatorHelper(GaugeCanvas, MaximumWeight, GaugeDivideValue);
            gauge.UpdateNeedle(0);
            SetGauge();

            // CheckLasteAppVersion is async void and is not awaited, so loading carries on while
            // it waits for the release feed.
            if (AppConfiguration.mySetting.ChkCheckLasteAppVersion)
            {
                CheckLasteAppVersion();
            }

            var users = _dbContext.Users.ToList();

            // The LED element is handed to the RPC service, and the load handler finishes when
            // Connect completes.
            var signalRService = new RPCService(LEDSendDataToServer);
            // Connect to the SignalR Hub
            await signalRService.Connect();
        }
        
        
        /// <summary>
        /// Alt combinations arrive as Key.System with the real key in SystemKey, so both plain keys
        /// and keys pressed with Alt are matched against the saved hotkeys.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            var key = e.Key == System.Windows.Input.Key.System ? e.SystemKey : e.Key;
            var converter = new System.Windows.Input.KeyConverter();
            
            // Hotkeys are checked in this order, and the first match opens its dialog and stops. A
            // hotkey not yet saved in the settings is null and reads as no key.
            if (key == (System.Windows.Input.Key)converter.ConvertFromString(AppConfiguration.mySetting.TxtHotKeyEmptyWieght ?? ""))
            {
                Mnu_EmptyWeight_Click(sender, e);
                return;
            }

            if (key == (System.Windows.Input.Key)converter.ConvertFromString(AppConfiguration.mySetting.TxtHotKeyFullWieght ?? ""))
            {
                Mnu_FullWeight_Click(sender, e);
                return;
            }

            if (key == (System.Windows.Input.Key)converter.ConvertFromString(AppConfiguration.mySetting.TxtHotKeyFullSpecialWieght ?? ""))
            {
                Mnu_FullSpecial_Click(sender, e);
                return;
            }
            if (key == (System.Windows.Input.Key)converter.ConvertFromString(AppConfiguration.mySetting.TxtHotKeyEmptyWieghtReport ?? ""))
            {
                Mnu_EmptyWeightReport_Click(sender, e);
                return;
            }

            if (key == (System.Windows.Input.Key)converter.ConvertFromString(AppConfiguration.mySetting.TxtHotKeyFullWieghtReport ?? ""))
            {
                Mnu_FullWeightReport_Click(sender, e);
                return;
            }

            if (key == (System.Windows.Input.Key)converter.ConvertFromString(AppConfiguration.mySetting.TxtHotKeyFullSpecialWieghtReport ?? ""))
            {
                Mnu_FullSpecialReport_Click(sender, e);
                return;
            }

            if (key == (System.Windows.Input.Key)converter.ConvertFromString(AppConfiguration.mySetting.TxtHotKeyBeton ?? ""))
            {
                Mnu_Beton_Click(sender, e);
                return;
            }

            if (key == (System.Windows.Input.Key)converter.ConvertFromString(AppConfiguration.mySetting.TxtHotKeyBetonReport ?? ""))
            {
                Mnu_BetonReport_Click(sender, e);
                return;
            }

        }

        /// <summary>
        /// Closing this window shuts down the whole application, even if other windows are still
        /// open.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Shut down the application when the window is closed
            System.Windows.Application.Current.Shutdown();
        }
        /// <summary>
        /// Removes the token row whose value equals the JWT saved in the settings, ending the
        /// session in the database. SingleOrDefault throws if more than one row holds that value.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            using (var context = new ApplicationDbContext())
            {
                // Find the token you want to delete
                var token = context.Tokens.SingleOrDefault(t => t.TokenValue == Properties.Settings.Default.JwtToken);
                if (token != null)
                {
                    // Remove the token from the context
                    context.Tokens.Remove(token);
                    context.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Blurs the main window for the length of the modal dialog. ShowDialog blocks until the
        /// dialog closes, and the effect is then removed; most dialog handlers below follow this
        /// pattern.
        /// </summary>
        private void Mnu_EmptyWeight_Click(object sender, RoutedEventArgs e)
        {
            MainWin.Effect = new BlurEffect
            {
                Radius = 15
            };

            WinEmptyWeight win = new WinEmptyWeight();
            win.ShowDialog();

            MainWin.Effect = null;
        }

        private void Mnu_FullWeight_Click(object sender, RoutedEventArgs e)
        {
            MainWin.Effect = new BlurEffect
            {
                Radius = 15
            };
            WinFullweight win = new WinFullweight();
            win.ShowDialog();
            MainWin.Effect = null;
        }

        /// <summary>
        /// The current Weight is passed as the starting weight. An SMS is queued for the saved
        /// tozinId and sending is started only when the dialog returns true and asked for an SMS.
        /// </summary>
        private async void Mnu_FullSpecial_Click(object sender, RoutedEventArgs e)
        {
            MainWin.Effect = new BlurEffect
            {
                Radius = 15
            };
            WinFullSpecial win = new WinFullSpecial(Weight);


            var dialogResult = win.ShowDialog();
            MainWin.Effect = null;
            // GetValueOrDefault treats a null result as false, so a dialog closed without a result
            // sends nothing.
            if (dialogResult.GetValueOrDefault())
            {
                if (win.SendSMS)
                {
                    // The weighing is already saved; a queueing or sending failure is shown, not
                    // left to end the program.
                    try
                    {
                        var _sms = new TozinProject.UseCases.Sms.Sms();

                        await _sms.InsertSmsAsyncFullSpecial(win.tozinId);
                        await _sms.RunAsyncSendSMS();
                    }
                    catch (Exception ex)
                    {
                        System.Windows.MessageBox.Show(ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as Mnu_FullSpecial_Click, with the Beton dialog and the Beton SMS insert.
        /// </summary>
        private async void Mnu_Beton_Click(object sender, RoutedEventArgs e)
        {
            MainWin.Effect = new BlurEffect
            {
                Radius = 15
            };
            BetonWeight win = new BetonWeight(Weight);


            var dialogResult = win.ShowDialog();
            MainWin.Effect = null;
            if (dialogResult.GetValueOrDefault())
            {
                if (win.SendSMS)
                {
                    // The weighing is already saved; a queueing or sending failure is shown, not
                    // left to end the program.
                    try
                    {
                        var _sms = new TozinProject.UseCases.Sms.Sms();

                        await _sms.InsertSmsAsyncBeton(win.tozinId);
                        await _sms.RunAsyncSendSMS();
                    }
                    catch (Exception ex)
                    {
                        System.Windows.MessageBox.Show(ex.Message);
                    }
                }
            }
        }
     
        /// <summary>
        /// The default range is today from 00:00:00 to 23:59:59, that is, midnight of the next day
        /// minus one second. A range picked earlier in any report, kept in App.FromDateTime and
        /// App.ToDateTime, takes its place. The new choice is saved back only when the date dialog
        /// returns true, so a cancel leaves the remembered range unchanged.
        /// </summary>
        private void Mnu_EmptyWeightReport_Click(object sender, RoutedEventArgs e)
        {
            DateTime from = DateTime.Now.Date, to = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
            if (App.FromDateTime.HasValue) from = App.FromDateTime.Value;
            if (App.ToDateTime.HasValue) to = App.ToDateTime.Value;
            WinSelectedDate dateWindow = new WinSelectedDate(from, to);
            dateWindow.ShowDialog();

            if (dateWindow.DialogResult.GetValueOrDefault())
            {
                App.FromDateTime = dateWindow.myFromDateTime.getMiladiDateTime();
                App.ToDateTime = dateWindow.myToDateTime.getMiladiDateTime();
                var dialog = new EmptyWeightList(dateWindow.myFromDateTime.getMiladiDateTime(), dateWindow.myToDateTime.getMiladiDateTime());
                dialog.ShowDialog();
            }
        }

        /// <summary>
        /// Same as Mnu_EmptyWeightReport_Click, but opens FullweightList.
        /// </summary>
        private void Mnu_FullWeightReport_Click(object sender, RoutedEventArgs e)
        {
            DateTime from = DateTime.Now.Date, to = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
            if (App.FromDateTime.HasValue) from = App.FromDateTime.Value;
            if (App.ToDateTime.HasValue) to = App.ToDateTime.Value;
            WinSelectedDate dateWindow = new WinSelectedDate(from, to);
            dateWindow.ShowDialog();

            if (dateWindow.DialogResult.GetValueOrDefault())
            {
                App.FromDateTime = dateWindow.myFromDateTime.getMiladiDateTime();
                App.ToDateTime = dateWindow.myToDateTime.getMiladiDateTime();
                var dialog = new FullweightList(
                    dateWindow.myFromDateTime.getMiladiDateTime(), 
                    dateWindow.myToDateTime.getMiladiDateTime()
                    );
                dialog.ShowDialog();
            }
        }

        /// <summary>
        /// Same as Mnu_EmptyWeightReport_Click, but opens FullSpecialweightList.
        /// </summary>
        private void Mnu_FullSpecialReport_Click(object sender, RoutedEventArgs e)
        {
            DateTime from = DateTime.Now.Date, to = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
            if (App.FromDateTime.HasValue) from = App.FromDateTime.Value;
            if (App.ToDateTime.HasValue) to = App.ToDateTime.Value;
            WinSelectedDate dateWindow = new WinSelectedDate(from, to);
            dateWindow.ShowDialog();

            if (dateWindow.DialogResult.GetValueOrDefault())
            {
                App.FromDateTime = dateWindow.myFromDateTime.getMiladiDateTime();
                App.ToDateTime = dateWindow.myToDateTime.getMiladiDateTime();
                var dialog = new FullSpecialweightList(dateWindow.myFromDateTime.getMiladiDateTime(), dateWindow.myToDateTime.getMiladiDateTime());
                dialog.ShowDialog();
            }
        }

        /// <summary>
        /// Same as Mnu_EmptyWeightReport_Click, but opens BetonWeightList.
        /// </summary>
        private void Mnu_BetonReport_Click(object sender, RoutedEventArgs e)
        {
            DateTime from = DateTime.Now.Date, to = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
            if (App.FromDateTime.HasValue) from = App.FromDateTime.Value;
            if (App.ToDateTime.HasValue) to = App.ToDateTime.Value;
            WinSelectedDate dateWindow = new WinSelectedDate(from, to);
            dateWindow.ShowDialog();

            if (dateWindow.DialogResult.GetValueOrDefault())
            {
                App.FromDateTime = dateWindow.myFromDateTime.getMiladiDateTime();
                App.ToDateTime = dateWindow.myToDateTime.getMiladiDateTime();
                var dialog = new BetonWeightList(dateWindow.myFromDateTime.getMiladiDateTime(), dateWindow.myToDateTime.getMiladiDateTime());
                dialog.ShowDialog();
            }
        }

        private void Mnu_ListMachineType_Click(object sender, RoutedEventArgs e)
        {
            MainWin.Effect = new BlurEffect
            {
                Radius = 15
            };
            MachineTypeList win = new MachineTypeList();
            win.ShowDialog();
            MainWin.Effect = null;
        }

        private void Mnu_ListProduct_Click(object sender, RoutedEventArgs e)
        {
            MainWin.Effect = new BlurEffect
            {
                Radius = 15
            };
            ProductList win = new ProductList();
            win.ShowDialog();
            MainWin.Effect = null;
        }

        /// <summary>
        /// Unlike the other list dialogs, this one opens without blurring the main window.
        /// </summary>
        private void Mnu_ListCustomer_Click(object sender, RoutedEventArgs e)
        {
         
            CustomerList win = new CustomerList();
            win.ShowDialog();
          
        }

        private void Mnu_FinancialAccount_Click(object sender, RoutedEventArgs e)
        {
            MainWin.Effect = new BlurEffect
            {
                Radius = 15
            };
            FinancialAccountList win = new FinancialAccountList();
            win.ShowDialog();
            MainWin.Effect = null;
        }

        private void Mnu_ListUser_Click(object sender, RoutedEventArgs e)
        {
            MainWin.Effect = new BlurEffect
            {
                Radius = 15
            };

            UserList win = new UserList();
            win.ShowDialog();

            MainWin.Effect = null;
        }

        /// <summary>
        /// Also opened from Window_Loaded when no workshop is saved.
        /// </summary>
        private void Mnu_Setting_Click(object sender, RoutedEventArgs e)
        {
            MainWin.Effect = new BlurEffect
            {
                Radius = 15
            };
            WinSetting win = new WinSetting();

            win.ShowDialog();

            MainWin.Effect = null;
        }

        #region SMS 
        private void Mnu_ListSmsTemplate_Click(object sender, RoutedEventArgs e)
        {
            MainWin.Effect = new BlurEffect
            {
                Radius = 15
            };
            SmsTemplateList win = new SmsTemplateList();
            win.ShowDialog();

            MainWin.Effect = null;
        }

        /// <summary>
        /// Shares the remembered date range with the weighing reports, so a range chosen here is
        /// offered to them next.
        /// </summary>
        private void Mnu_Sms_Click(object sender, RoutedEventArgs e)
        {
            DateTime from = DateTime.Now.Date, to = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
            if (App.FromDateTime.HasValue) from = App.FromDateTime.Value;
            if (App.ToDateTime.HasValue) to = App.ToDateTime.Value;
            WinSelectedDate dateWindow = new WinSelectedDate(from, to);
            dateWindow.ShowDialog();

            if (dateWindow.DialogResult.GetValueOrDefault())
            {
                App.FromDateTime = dateWindow.myFromDateTime.getMiladiDateTime();
                App.ToDateTime = dateWindow.myToDateTime.getMiladiDateTime();
                var dialog = new SmsList(dateWindow.myFromDateTime.getMiladiDateTime(), dateWindow.myToDateTime.getMiladiDateTime());
                dialog.ShowDialog();
            }
        }
        #endregion

        private void Mnu_Setting_Indicator_Click(object sender, RoutedEventArgs e)
        {
            MainWin.Effect = new BlurEffect
            {
                Radius = 15
            };
            // The wizard scans the indicator port, so it must not stay open here.
            ClosePort();
            WinIndicator win = new WinIndicator();

            win.ShowDialog();
            MainWin.Effect = null;
            // Reopened with the settings the window may have saved, as at start.
            ReadIndicatorSettings();
            SetGauge();
        }

        private void Mnu_RepairRemain_Click(object sender, RoutedEventArgs e)
        {
            MainWin.Effect = new BlurEffect
            {
                Radius = 15
            };
            RepairRemains win = new RepairRemains();

            win.ShowDialog();
            MainWin.Effect = null;
        }

        private void Mnu_BackUpDataBase_Click(object sender, RoutedEventArgs e)
        {
            MainWin.Effect = new BlurEffect
            {
                Radius = 15
            };
            var backupWindow = new BackUpDataBase();
            backupWindow.ShowDialog();
            MainWin.Effect = null;
        }

        /// <summary>
        /// The check runs only when Updater.exe is present in the Assets\Updater folder under the
        /// program's base directory.
        /// </summary>
        private async void CheckLasteAppVersion()
        {
            // Any failure, such as no network, a missing field or a tag that Version.Parse
            // rejects, ends the check without a message, because the catch below does nothing.
            try
            {
                var Updaterpath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"Assets", "Updater", "Updater.exe");
                if (System.IO.File.Exists(Updaterpath))
                {
                    var httpClient = new HttpClient();
                    // GitHub Personal Access Token
                    string gitHubToken = "YOUR_GITHUB_TOKEN";

                    // Required GitHub API headers
                    httpClient.DefaultRequestHeaders.UserAgent.ParseAdd("TozinProject");
                    httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", gitHubToken);

                    // The setting can point the check at another release feed.
                    string url = AppConfiguration.GetSetting("Update:ReleasesUrl", "https://api.github.com/repos/example-owner/TozinProject/releases/latest");
                    // The feed must return a release object that has a tag_name and an assets
                    // array.
                    var response = await httpClient.GetStringAsync(url);
                    var jsonDocument = JsonDocument.Parse(response);
                    // Every "v" in the tag is removed, so "v1.4.2" becomes "1.4.2" for
                    // Version.Parse, which needs two to four numeric parts.
                    string ServerAppVersion = jsonDocument.RootElement.GetProperty("tag_name").GetString().Replace("v", "") ?? "1.0";
                    // Compared part by part as versions, so "1.2.11" is newer than "1.2.9".
                    if (Version.Parse(ServerAppVersion) > Version.Parse(AppConfiguration.CurrentAppVersion))
                    {
                        if ((System.Windows.MessageBox.Show("ورژن جدید برنامه در دسترس است" + " " + ServerAppVersion + " " + "آیا مایل به دانلود و نصب آن هستید؟", "تایید عملیات", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, System.Windows.MessageBoxOptions.RightAlign)) == MessageBoxResult.Yes)
                        {
                            // Only the first asset of the release is used. Its browser URL and its
                            // API URL both go to the download window, together with the token.
                            string? downloadUrl = jsonDocument.RootElement.GetProperty("assets")[0].GetProperty("browser_download_url").GetString();
                            string? assetAPiUrl = jsonDocument.RootElement.GetProperty("assets")[0].GetProperty("url").GetString();

                            MainWin.Effect = new BlurEffect
                            {
                                Radius = 15
                            };
                            WinDownloadApp winDownloadApp = new WinDownloadApp(gitHubToken,assetAPiUrl,downloadUrl);
                            winDownloadApp.ShowDialog();


                            MainWin.Effect = null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }

        }

        private void StatusBarItem_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        private void StatusBarItem_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Toggles inspection mode, recolours the version label to match and saves the setting, so
        /// the mode holds on the next start.
        /// </summary>
        private void LblVersion_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (Properties.Settings.Default.ModeInspection)
            {
                Properties.Settings.Default.ModeInspection = false;
                LblVersion.Foreground = (Brush)new BrushConverter().ConvertFromString("#FF8A2BE2");
            }
            else
            {
                Properties.Settings.Default.ModeInspection = true;
                LblVersion.Foreground = Brushes.Red;
            }

            Properties.Settings.Default.Save();

        }



        #region Indicator
        /// <summary>
        /// Signature of WriteData, used to marshal a weight from the serial thread to the UI
        /// thread.
        /// </summary>
        public delegate void UpdateUiTextDelegate(double weight);
        /// <summary>
        /// Returns at once when no network interface is up; otherwise it waits for IsValidUrl.
        /// </summary>
        async void LoadWebContent(string url)
        {
            if (!IsInternetAvailable())
            {
                return;
            }
            bool isValid = await IsValidUrl(url);

        }
        /// <summary>
        /// GetIsNetworkAvailable reports whether any network interface is up, not whether a given
        /// server can be reached.
        /// </summary>
        bool IsInternetAvailable()
        {
            // CHEKING FOR INTERNT CONNECTION
            return NetworkInterface.GetIsNetworkAvailable();
        }
        /// <summary>
        /// Returns true only for a success status code (2xx); any exception, such as a name lookup
        /// failure or a timeout, gives false.
        /// </summary>
        async Task<bool> IsValidUrl(string url)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var response = await client.GetAsync(url);
                    return response.IsSuccessStatusCode;
                }
            }
            catch
            {
                return false;
            }
        }


        #endregion

        /// <summary>
        /// The toolbar buttons route to the menu handlers, so a button, its menu item and its
        /// hotkey share one path.
        /// </summary>
        private void BtnEmpty_Click(object sender, RoutedEventArgs e)
        {
            Mnu_EmptyWeight_Click(sender, e);
        }

        private void BtnFull_Click(object sender, RoutedEventArgs e)
        {
            Mnu_FullWeight_Click(sender, e);
        }

        private void BtnFullSpecial_Click(object sender, RoutedEventArgs e)
        {
            Mnu_FullSpecial_Click(sender, e);
        }

        private void BtnBeton_Click(object sender, RoutedEventArgs e)
        {
            Mnu_Beton_Click(sender, e);
        }

        private void BtnListCustomer_Click(object sender, RoutedEventArgs e)
        {
            Mnu_ListCustomer_Click(sender, e);
        }

        /// <summary>
        /// Reads the current user's last-receipt setting, which holds the weighing kind, the tozin
        /// id and the report id. Each kind loads that tozin's list data, turns it into a DataSet
        /// shaped by a new DTO of the matching type, and starts the report with the stored report
        /// id. Empty and Full load synchronously; FullSpecial and Beton use a filter and an awaited
        /// call whose Data is reported. Any error, including an unknown kind, is shown in a message
        /// box.
        /// </summary>
        private async void BtnPrintLastReceipt_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var reportHelper = new ReportHelper();

                var printLastReceipt =  await AppConfiguration.GetPrintLastReceiptSetting(Properties.Settings.Default.CurrentUserId); 

                DataSet myDataSet;

                switch (printLastReceipt.printLastReceiptFormType)
                {

                    case Common.PrintLastReceiptFormType.Empty:
                        UseCases.Weighing.Empty _EmptyWeighing = new UseCases.Weighing.Empty();
                        var LastEmptyTozin = _EmptyWeighing.GetEmptyListData(printLastReceipt.TozinId);
                        myDataSet = reportHelper.GenerateDsReport(LastEmptyTozin, new DTOs.Responses.Weighing.Empty.EmptyDTO());
                        reportHelper.StartWinFormsReportApp(myDataSet, false, printLastReceipt.ReportId);
                        break;
                    case Common.PrintLastReceiptFormType.Full:
                        UseCases.Weighing.Full _FullWeighing = new UseCases.Weighing.Full();
                        var LastFullTozin =  _FullWeighing.GetFullListData(printLastReceipt.TozinId);
                        myDataSet = reportHelper.GenerateDsReport(LastFullTozin, new DTOs.Responses.Weighing.Full.FullDTO());
                        reportHelper.StartWinFormsReportApp(myDataSet, false, printLastReceipt.ReportId);

                        break;
                    case Common.PrintLastReceiptFormType.FullSpecial:
                        UseCases.Weighing.FullSpecial _FullspecialWeighing = new UseCases.Weighing.FullSpecial();
                        var fullSpecialFilter = new DTOs.Responses.Weighing.FullSpecial.FullSpecialFilterDTO()
                        {
                            TozinId = printLastReceipt.TozinId
                        };
                        var LastFullspecialTozin = await _FullspecialWeighing.GetFullSpecialListData(fullSpecialFilter);
                        myDataSet = reportHelper.GenerateDsReport(LastFullspecialTozin.Data, new DTOs.Responses.Weighing.FullSpecial.FullSpecialDTO());
                        reportHelper.StartWinFormsReportApp(myDataSet, false, printLastReceipt.ReportId);

                        break;
                    case Common.PrintLastReceiptFormType.Beton:
                        UseCases.Weighing.Beton _BetonWeighing = new UseCases.Weighing.Beton();
                        
                        var betonFilter = new DTOs.Responses.Weighing.Beton.BetonFilterDTO()
                        {
                            TozinId = printLastReceipt.TozinId
                        };
                        var LastBetonTozin = await _BetonWeighing.GetBetonListData(betonFilter);
                        myDataSet = reportHelper.GenerateDsReport(LastBetonTozin.Data,new DTOs.Responses.Weighing.Beton.BetonDTO());
                        reportHelper.StartWinFormsReportApp(myDataSet, false, printLastReceipt.ReportId);

                        break;
                    default:
                        throw new Exception("PrintLastReceiptFormType Not Valid");
                }

                
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void BtnReportEmpty_Click(object sender, RoutedEventArgs e)
        {
            Mnu_EmptyWeightReport_Click(sender, e);
        }

        private void BtnReportFull_Click(object sender, RoutedEventArgs e)
        {
            Mnu_FullWeightReport_Click(sender, e);
        }

        private void BtnReportFullSpecial_Click(object sender, RoutedEventArgs e)
        {
            Mnu_FullSpecialReport_Click(sender, e);
        }

        private void BtnReportBeton_Click(object sender, RoutedEventArgs e)
        {
            Mnu_BetonReport_Click(sender, e);
        }

        #region Serial
        /// <summary>
        /// Configures and opens the port only when it is not already open, so calling this on an
        /// open port changes nothing.
        /// </summary>
        private void OpenPort()
        {
            try
            {


                if (serial != null && !serial.IsOpen)
                {
                    serial.PortName = PortName;
                    // A non-numeric baud rate throws here; the catch below then closes the port
                    // and shows the full exception.
                    serial.BaudRate = int.Parse(AppConfiguration.GetSetting("Indicator:BaudRate", "9600"));
                    serial.Handshake = Handshake.None;

                    // حل مشکل Parity
                    Parity parity;
                    // Names are matched ignoring case, so "none" and "Even" both work; anything
                    // unknown falls back to None.
                    if (Enum.TryParse(AppConfiguration.GetSetting("Indicator:Parity", "None"), true, out parity))
                        serial.Parity = parity;
                    else
                        serial.Parity = Parity.None;

                    // حل مشکل DataBit
                    int dataBit;
                    if (int.TryParse(AppConfiguration.GetSetting("Indicator:DataBit", "8"), out dataBit))
                        serial.DataBits = dataBit;
                    else
                        serial.DataBits = 8;

                    // حل مشکل StopBit
                    StopBits stopBit;
                    // Enum.TryParse also accepts numeric strings, so the default "1" maps to
                    // StopBits.One, and names such as "Two" work as well.
                    if (Enum.TryParse(AppConfiguration.GetSetting("Indicator:StopBit", "1"), true, out stopBit))
                        serial.StopBits = stopBit;
                    else
                        serial.StopBits = StopBits.One;

                    // Reads time out after 200 ms and writes after 50 ms.
                    serial.ReadTimeout = 200;
                    serial.WriteTimeout = 50;
                    // Stale bytes from an earlier session are dropped, so the first frame starts
                    // clean.
                    lock (locker)
                    {
                        receivedBytes.Clear();
                    }

                    // بررسی پورت موجود
                    string desiredPortName = serial.PortName;
                    string[] availablePorts = SerialPort.GetPortNames();

                    // Port names are compared ignoring case. If the port is missing, it stays
                    // closed and a warning is shown, and no weight will arrive.
                    if (availablePorts.Contains(desiredPortName, StringComparer.OrdinalIgnoreCase))
                    {
                        // The handler is added on each open and removed in ClosePort, so an open
                        // port has one handler.
                        serial.DataReceived += new SerialDataReceivedEventHandler(serial_DataReceived);
                        SerialPortFixer.Execute(serial.PortName);
                        serial.Open();
                    }
                    else
                    {
                        System.Windows.MessageBox.Show(
                            $"پورت سریال {desiredPortName} در سیستم یافت نشد. لطفاً دستگاه را وصل کنید.",
                            "خطا",
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                    }
                }
            }
            catch (Exception ex)
            {
                ClosePort();
                System.Windows.MessageBox.Show(
                    "خطایی رخ داده متن پیغام خطا به شرح ذیل است:\n" + ex.ToString(),
                    "خطا",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Detaches the handler first so no more frames are parsed, then discards pending input and
        /// output until both buffers are empty, then closes the port. Does nothing when the port is
        /// already closed.
        /// </summary>
        private void ClosePort()
        {
            if (serial != null && serial.IsOpen)
            {
                // Removing a newly created delegate works because delegates compare equal by
                // target and method.
                serial.DataReceived -= new SerialDataReceivedEventHandler(serial_DataReceived);
                while (serial.BytesToRead > 0 || serial.BytesToWrite > 0)
                {
                    serial.DiscardInBuffer();
                    serial.DiscardOutBuffer();
                  
                }
                serial.Close();
            }
        }

        /// <summary>
        /// Runs on a SerialPort worker thread, not on the UI thread. It reads everything waiting,
        /// appends it to the buffer and cuts frames while at least TxtWordCount bytes are buffered.
        /// Exceptions, such as a StartWord that is not hex or a digit string too long for int, end
        /// the call silently, and the unconsumed bytes stay for the next call.
        /// </summary>
        private void serial_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                int availableBytes = serial.BytesToRead;
                byte[] readBuffer = new byte[availableBytes];

                serial.Read(readBuffer, 0, availableBytes);

                lock (locker)
                {
                    receivedBytes.AddRange(readBuffer);
                }

                // Once 10000 or more bytes are buffered, a message box shows the count, opened
                // from this worker thread.
                if (receivedBytes.Count >= 10000)
                {
                    System.Windows.MessageBox.Show("Long DATA" + receivedBytes.Count.ToString());

                }

                // A frame length of 0 or less would consume nothing and loop for ever, so no frame
                // is cut then.
                while (TxtWordCount > 0 && receivedBytes.Count >= TxtWordCount)
                {
                    // Drops bytes until the buffer begins with a start byte. In text mode that is
                    // a byte equal to StartWord read as hex, so "0A" matches a byte of value 10;
                    // in Binary mode it is any byte with its top bit 0x80 set.
                    while (receivedBytes.Count > 0 &&
                          ((DataType != "Binary" && receivedBytes[0] != int.Parse(StartWord, System.Globalization.NumberStyles.HexNumber)) ||
                           (DataType == "Binary" && (receivedBytes[0] & 0x80) != 0x80)))
                    {
                        receivedBytes.RemoveAt(0);
                    }

                    // After skipping, the buffer may hold less than a full frame; the outer loop
                    // then stops and waits for more bytes.
                    if (receivedBytes.Count >= TxtWordCount)
                    {
                        string receivedText = string.Empty;

                        if (DataType == "Binary")
                        {
                            // Binary frames use bytes 1 to 4 after the start byte, so at least
                            // five bytes must be buffered.
                            byte HighB = receivedBytes[1];
                            byte Middle1 = receivedBytes[2];
                            byte Middle2 = receivedBytes[3];
                            byte LowB = receivedBytes[4];

                            // The top bit of Middle1 is cleared. The low three bits of HighB and
                            // the bits of Middle1 go through nNum1 and nSymbol and are ORed in at
                            // bit 14 and bit 16 upward. Middle2 and LowB form the low part as
                            // (Middle2 << 8 | LowB << 1) >> 1. For example, with HighB and Middle1
                            // both 0, Middle2 0x01 and LowB 0x10, nTemp = (0x100 | 0x20) >> 1 =
                            // 0x90, and the text is "144".
                            Middle1 &= 0x7F;
                            int nTemp = (HighB & 0x07) << 8;
                            int nNum1 = nTemp | (Middle1 << 1);
                            nNum1 >>= 1;
                            int nSymbol = nNum1;//符号值
                            nNum1 >>= 2;
                            int nTemp1 = Middle2 << 8;// 把值前移动8位
                            nTemp = nTemp1 | (LowB << 1);
                            nTemp >>= 1;
                            nSymbol <<= 14;
                            nTemp |= nSymbol;
                            nTemp |= nNum1 << 16;
                            receivedText = nTemp.ToString();

                        }
                        else
                        {

                            // Only the ASCII digits 48 to 57 among the first TxtWordCount bytes
                            // are kept; the start byte, signs, spaces and points are dropped. For
                            // example, the 8-byte frame 0x0A,'+','0','1','2','5','0',' ' gives
                            // "01250".
                            for (int itemp = 0; itemp < TxtWordCount; itemp++)
                            {
                                char transferDataToASCII = Convert.ToChar(receivedBytes[itemp]);
                                if (receivedBytes[itemp] >= 48 && receivedBytes[itemp] <= 57)
                                {

                                    receivedText += transferDataToASCII;
                                }
                            }
                        }
                        // The whole frame is removed whether or not any digits were found, and a
                        // frame without digits sets no weight.
                        receivedBytes.RemoveRange(0, TxtWordCount);
                        if (receivedText != string.Empty)
                        {
                            
                            // For example, "0521" read in reverse gives "1250".
                            if (ReverseData)
                            {
                                char[] charArray = receivedText.ToCharArray();
                                Array.Reverse(charArray);
                                receivedText = new string(charArray);
                            }
                            
                            // Integer division truncates: with TxtDivide 10, "01250" gives 1250 /
                            // 10 = 125. A divisor of 0 counts as 1.
                            Weight = int.Parse(receivedText) / (TxtDivide != 0 ? TxtDivide : 1);
                            
                            // Controls can only be touched on the UI thread, so the weight goes to
                            // WriteData through the window's dispatcher at Send priority.
                            // BeginInvoke returns without waiting for WriteData to run.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new UpdateUiTextDelegate(WriteData), Weight);
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Moves the needle and shows the weight with group separators, so 12500 becomes "12,500"
        /// in a culture that uses commas. The weight always holds a whole number, so
        /// weight.ToString() has no decimal part and int.Parse accepts it.
        /// </summary>
        public void WriteData(double weight)
        {
            gauge.UpdateNeedle(int.Parse(weight.ToString()));
            this.TxtWeight.Text = weight.ToString("N0");
        }
        /// <summary>
        /// Loads the indicator options, with these defaults: start byte "0A", frame length 8,
        /// divisor 0, text data and no port. A non-numeric WordCount or Divide makes int.Parse
        /// throw here.
        /// </summary>
        private void ReadIndicatorSettings()
        {
            NoIndicator = AppConfiguration.GetSetting<bool>("Indicator:NoIndicator", false);
            StartWord = AppConfiguration.GetSetting("Indicator:StartWord", "0A");
            TxtWordCount = int.Parse(AppConfiguration.GetSetting("Indicator:WordCount", "8"));
            TxtDivide = int.Parse(AppConfiguration.GetSetting("Indicator:Divide", "0"));
            ReverseData = AppConfiguration.GetSetting<bool>("Indicator:ReverseData", false);
            DataType = AppConfiguration.GetSetting("Indicator:DataType", "Text");
            PortName = AppConfiguration.GetSetting("Indicator:Port", "");
        }
        /// <summary>
        /// With an indicator and a port name, the port is opened. Otherwise the weight shows dashes
        /// and Weight is set to 0, which the weighing dialogs then receive.
        /// </summary>
        private void SetGauge()
        {
            if (!NoIndicator && PortName != string.Empty)
            {
                OpenPort();
            }
            else
            {
                TxtWeight.Text = "-----";
                Weight = 0;
            }
        }
        #endregion
    }
}
