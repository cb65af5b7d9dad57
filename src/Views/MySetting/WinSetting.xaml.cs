/*
 * Lets a user view and edit the application settings, then stores them through AppConfiguration.
 * On load, it checks permissions and locks most fields for non-managers. It then fills each named
 * TextBox, CheckBox and ColorPicker from the settings dictionary, and fills the company, SMS and
 * server fields from their own objects. Saving walks the same controls with GetAllControls,
 * serializes them to JSON and writes four separate blocks. Each block is then re-initialized, so
 * the rest of the program sees the new values. Keyboard handlers make Enter move focus, let
 * hot-key boxes capture a key name, and focus the first enabled control of each tab.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TozinProject.Data;
using TozinProject.Properties;

namespace TozinProject.Views.MySetting
{
    /// <summary>
    /// Interaction logic for WinSetting.xaml
    /// </summary>
    public partial class WinSetting : Window
    {
        // Made with the window, so both constructors share it and the JwtHelper gets it.
        private ApplicationDbContext _dbContext = new ApplicationDbContext();
        /// <summary>
        /// Null when the window is built with the parameterless constructor; BtnAccept_Click uses
        /// that null to decide how many times SaveSetting runs.
        /// </summary>
        private Models.User _User;
        /// <summary>
        /// Filled by the constructors, from the JWT helper or from the given user's Id.
        /// </summary>
        private int UserId;
        /// <summary>
        /// Settings read in Window_Loaded, keyed by control name; BtnAccept_Click builds its own
        /// local dictionary instead of reusing this one.
        /// </summary>
        Dictionary<string, object> _Setting;
        /// <summary>
        /// Number-formatting helpers bound to their text boxes in myAfterInitializeComponent;
        /// BtnAccept_Click reads the water, gravel and sand percentages back through them.
        /// </summary>
        private Helpers.TextBoxFormatNumberHelper _TxtTozinValidDays;
        private Helpers.TextBoxFormatNumberHelper _TarazCountArray;
        private Helpers.TextBoxFormatNumberHelper _TxtTaxFullSpecial;
        private Helpers.TextBoxFormatNumberHelper _TxtVATPercentFullSpecial;
        private Helpers.TextBoxFormatNumberHelper _TxtTariffFullSpecial;
        private Helpers.TextBoxFormatNumberHelper _TxtTransportFullSpecial;
        private Helpers.TextBoxFormatNumberHelper _TxtMetrajHistoryHours;
        private Helpers.TextBoxFormatNumberHelper _TxtBetonSpecialWeight;
        private Helpers.TextBoxFormatNumberHelper _TxtBetonAyar;
        private Helpers.TextBoxFormatNumberHelper _TxtBetonSlamp;
        private Helpers.TextBoxFormatNumberHelper _TxtBetonTemperature;
        private Helpers.TextBoxFormatNumberHelper _TxtBetonAccuracy;
        private Helpers.TextBoxFormatNumberHelper _TxtPercentShen;
        private Helpers.TextBoxFormatNumberHelper _TxtPercentMaseh;
        private Helpers.TextBoxFormatNumberHelper _TxtPercentWater;

        /// <summary>
        /// Opens the window for the user found by the JWT helper, so a save later runs SaveSetting
        /// once per Users row.
        /// </summary>
        public WinSetting()
        {
            InitializeComponent();

            Helpers.JwtHelper jwtService = new Helpers.JwtHelper(_dbContext);
            UserId = jwtService.getUserId();
        }

        /// <summary>
        /// Opens the window for a given user; the title shows that user's name, and a save runs
        /// SaveSetting once.
        /// </summary>
        public WinSetting(Models.User user)
        {
            InitializeComponent();

            _User = user;
            UserId = _User.Id;

            this.Title = "ست کردن تنظیمات برای کاربر : " + _User.Name;
        }

        /// <summary>
        /// Binds a number helper to each numeric text box; it is called from Window_Loaded before
        /// saved values are written into the boxes.
        /// </summary>
        private void myAfterInitializeComponent()
        {
            _TxtTozinValidDays = new Helpers.TextBoxFormatNumberHelper(TxtTozinValidDays, "", 3, 0);
            _TarazCountArray = new Helpers.TextBoxFormatNumberHelper(TarazCountArray, ",", 3, 2);
            _TxtTaxFullSpecial = new Helpers.TextBoxFormatNumberHelper(TxtTaxFullSpecial, ",", 3, 0);
            _TxtVATPercentFullSpecial = new Helpers.TextBoxFormatNumberHelper(TxtVATPercentFullSpecial, "", 3, 2);
            _TxtTariffFullSpecial = new Helpers.TextBoxFormatNumberHelper(TxtTariffFullSpecial, ",", 3, 0);
            _TxtTransportFullSpecial = new Helpers.TextBoxFormatNumberHelper(TxtTransportFullSpecial, ",", 3, 0);
            _TxtMetrajHistoryHours = new Helpers.TextBoxFormatNumberHelper(TxtMetrajHistoryHours, ",", 3, 0);
            _TxtBetonSpecialWeight = new Helpers.TextBoxFormatNumberHelper(TxtBetonSpecialWeight, ",", 3, 0);
            _TxtBetonAyar = new Helpers.TextBoxFormatNumberHelper(TxtBetonAyar, ",", 3, 0);
            _TxtBetonSlamp = new Helpers.TextBoxFormatNumberHelper(TxtBetonSlamp, ",", 3, 0);
            _TxtBetonAccuracy = new Helpers.TextBoxFormatNumberHelper(TxtBetonAccuracy, ",", 3, 2);
            _TxtPercentShen = new Helpers.TextBoxFormatNumberHelper(TxtPercentShen, ",", 3, 2);
            _TxtPercentMaseh = new Helpers.TextBoxFormatNumberHelper(TxtPercentMaseh, ",", 3, 2);
            _TxtPercentWater = new Helpers.TextBoxFormatNumberHelper(TxtPercentWater, ",", 3, 2);
        }

        /// <summary>
        /// Runs once the window is shown. It checks permissions, fills every control from the
        /// stored settings, then puts default text into a few boxes that are still empty.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A user needs either the settings permission or the manager permission; with neither,
            // a message is shown and the window is closed with a false result.
            if (!AppConfiguration.myPermissions.ChkSeting && !AppConfiguration.myPermissions.ChkManager)
            {
                MessageBox.Show("شما دسترسی به این صفحه را ندارید");
                this.DialogResult = false;
                this.Close();
            }

            // Holders of the settings permission without the manager permission can still open the
            // window, but every field listed here is disabled.
            if (!AppConfiguration.myPermissions.ChkManager)
            {
                TxtTozinValidDays.IsEnabled = false;
                TarazCountArray.IsEnabled = false;
                TxtMoneyUnit.IsEnabled = false;
                Txtworkshop.IsEnabled = false;
                TxtUnit.IsEnabled = false;
                ChkPlakStandard.IsEnabled = false;
                ChkPublicDateTime.IsEnabled = false;
                ChkPublicWeight.IsEnabled = false;
                ChkPublicCustomer.IsEnabled = false;
                ChkPublic_Fix_Wieght.IsEnabled = false;
                TxtHotKeyPublicWieght.IsEnabled = false;
                ChkEmptyRow.IsEnabled = false;
                ChkEmptyWeight.IsEnabled = false;
                TxtHotKeyEmptyWieght.IsEnabled = false;
                TxtHotKeyEmptyWieghtReport.IsEnabled = false;
                ChkEmptyOnce.IsEnabled = false;
                Chk_Calculation_Oft_Kg.IsEnabled = false;
                ChkFullRow.IsEnabled = false;
                ChkFullWeight.IsEnabled = false;
                ChkFullDateTime.IsEnabled = false;
                ChkFullProduct.IsEnabled = false;
                ChkFull_Takhlieh_Address.IsEnabled = false;
                ChkFullCustomer.IsEnabled = false;
                TxtHotKeyFullWieght.IsEnabled = false;
                TxtHotKeyFullWieghtReport.IsEnabled = false;
                ChkFullOnce.IsEnabled = false;
                ChkFullSendSms.IsEnabled = false;
                ChkFullSpecialRow.IsEnabled = false;
                ChkFullSpecialDateTime.IsEnabled = false;
                ChkFullSpecialFee.IsEnabled = false;
                TxtHotKeyFullSpecialWieght.IsEnabled = false;
                TxtHotKeyFullSpecialWieghtReport.IsEnabled = false;
                TxtTaxFullSpecial.IsEnabled = false;
                TxtVATPercentFullSpecial.IsEnabled = false;
                TxtTariffFullSpecial.IsEnabled = false;
                TxtTransportFullSpecial.IsEnabled = false;
                ChkTransportInPercentFullSpecial.IsEnabled = false;
                ChkFullSpecia1lInsertFinancialDetail.IsEnabled = false;
                ChkLastFee.IsEnabled = false;
                ChkBetonRow.IsEnabled = false;
                ChkBetonWeight.IsEnabled = false;
                ChkBetonDateTime.IsEnabled = false;
                TxtHotKeyBeton.IsEnabled = false;
                TxtHotKeyBetonReport.IsEnabled = false;
                TxtMetrajHistoryHours.IsEnabled = false;
                ChkBetonInsertFinancialDetail.IsEnabled = false;
                TxtBetonSpecialWeight.IsEnabled = false;
                TxtBetonAyar.IsEnabled = false;
                TxtBetonSlamp.IsEnabled = false;
                TxtBetonTemperature.IsEnabled = false;
                TxtBetonAccuracy.IsEnabled = false;
                TxtPercentShen.IsEnabled = false;
                TxtPercentMaseh.IsEnabled = false;
                TxtPercentWater.IsEnabled = false;
                TxtCimentType.IsEnabled = false;
                TxtCimentFactory.IsEnabled = false;
                TxtShenFactory.IsEnabled = false;
                TxtMasehFactory.IsEnabled = false;
                TxtBetonType.IsEnabled = false;
                TxtSefareshType.IsEnabled = false;
                TxtSharayetMohiti.IsEnabled = false;
                TxtRadehMoghavemati.IsEnabled = false;
                TxtMahalBetonRizi.IsEnabled = false;
                TxtSmsUserName.IsEnabled = false;
                TxtSmsPassword.IsEnabled = false;
                TxtSmsFromNumber.IsEnabled = false;
                TxtCompanyName.IsEnabled = false;
                TxtCompanyManager.IsEnabled = false;
                TxtCompanyAddress.IsEnabled = false;
                TxtCompanyTel1.IsEnabled = false;
                TxtCompanyTel2.IsEnabled = false;
                TxtCompanyTel3.IsEnabled = false;
                TxtCompanyEconomicCode.IsEnabled = false;
                TxtCompanyName2.IsEnabled = false;
            }

            // Runs before any stored text is written, so the helpers are attached before the boxes
            // receive their values.
            myAfterInitializeComponent();

            // When no settings exist, the whole fill step below is skipped, and only the empty-box
            // defaults further down apply.
            _Setting = AppConfiguration.GetSetting();

            if (_Setting != null)
            {
                // Only tabs whose Content is a Grid are searched, and a control is filled only
                // when its Name is a key in the dictionary; unmatched controls keep their XAML
                // values.
                foreach (var item in myTabControl.Items)
                {
                    if (item is TabItem tabItem)
                    {
                        if (tabItem.Content is Grid parent)
                        {
                            var controls = GetAllControls(parent);
                            foreach (var control in controls)
                            {
                                if (_Setting.ContainsKey(control.Name))
                                {
                                    if (control is TextBox txt)
                                    {
                                        // Text boxes get the stored value's string form, which is
                                        // the same text BtnAccept_Click saved.
                                        txt.Text = _Setting[txt.Name].ToString();
                                    }
                                    else if (control is CheckBox chk)
                                    {
                                        // The stored value goes through Convert.ToBoolean, so a
                                        // saved true or false restores the check state, and a null
                                        // stored value becomes false.
                                        chk.IsChecked = Convert.ToBoolean(_Setting[chk.Name]);
                                    }
                                    else if (control is Xceed.Wpf.Toolkit.ColorPicker color)
                                    {
                                        // An empty string is what BtnAccept_Click writes when no
                                        // color was picked, so the picker is left unchanged; any
                                        // other string is parsed by ColorConverter.
                                        if (_Setting[color.Name] != "")
                                        {
                                            if (_Setting[color.Name] is string val)
                                                color.SelectedColor = (Color)ColorConverter.ConvertFromString(val);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // These three objects are kept apart from the settings dictionary and are copied
                // field by field into their boxes.
                CompanyInfo _CompanyInfo = AppConfiguration.GetCompanyInfo();
                SmsSetting _SmsSetting = AppConfiguration.GetSmsSetting();
                ServerSetting _ServerSetting = AppConfiguration.GetServerSetting();
                TxtCompanyName.Text = _CompanyInfo.Name;
                TxtCompanyManager.Text = _CompanyInfo.Manager;
                TxtCompanyAddress.Text = _CompanyInfo.Address;
                TxtCompanyTel1.Text = _CompanyInfo.Tel1;
                TxtCompanyTel2.Text = _CompanyInfo.Tel2;
                TxtCompanyTel3.Text = _CompanyInfo.Tel3;
                TxtCompanyEconomicCode.Text = _CompanyInfo.EconomicCode;
                TxtCompanyName2.Text = _CompanyInfo.Name2;

                TxtSmsUserName.Text = _SmsSetting.UserName;
                TxtSmsPassword.Text = _SmsSetting.Password;
                TxtSmsFromNumber.Text = _SmsSetting.FromNumber;
                TxtApiKeySms.Text = _SmsSetting.ApiKey;
                TxtSMSServerURL.Text = _SmsSetting.ServerURL;

                TxtServerAddress.Text = _ServerSetting.ServerURL;
                TxtClientId.Text = _ServerSetting.ClientId;
            }

            // Default price lines are written only when the box is still empty after loading, so
            // saved content is never replaced; the eight lines are joined with
            // Environment.NewLine.
            if (string.IsNullOrEmpty(TxtBetonPriceAyar.Text))
            {
                TxtBetonPriceAyar.Text = "C12=200=0" + Environment.NewLine +
                                          "C16=250=0" + Environment.NewLine +
                                          "C20=300=0" + Environment.NewLine +
                                          "C25=350=0" + Environment.NewLine +
                                          "C30=400=0" + Environment.NewLine +
                                          "C35=450=0" + Environment.NewLine +
                                          "C40=500=0" + Environment.NewLine +
                                          "C45=550=0";
            }

            // Each default below applies only when the loaded value is empty, and it is saved as
            // typed text on the next accept.
            if (string.IsNullOrEmpty(TxtSmsFromNumber.Text))
            {
                TxtSmsFromNumber.Text = "+983000505";
            }

            if (string.IsNullOrEmpty(TxtSMSServerURL.Text))
            {
                TxtSMSServerURL.Text = "https://api2.ippanel.com/api/v1/sms/pattern/normal/send";
            }

            if (string.IsNullOrEmpty(TxtServerAddress.Text))
            {
                TxtServerAddress.Text = "https://api.weighing-server.example";
            }
        }

        /// <summary>
        /// Escape asks before closing. Enter moves focus to the next control, or to the previous
        /// one with Shift.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            UIElement focusedElement = Keyboard.FocusedElement as UIElement;
            switch (e.Key)
            {
                case Key.Escape:
                    CloseWin();
                    return;
                case Key.Enter:
                    // On a button or a DataGrid, and when nothing is focused, Enter keeps its
                    // normal behavior.
                    if (focusedElement == null || focusedElement is Button || focusedElement is DataGrid)
                        break;
                    // List items also get Enter unhandled, so selection in a list works as usual.
                    if (focusedElement is ListBoxItem)
                    {
                        e.Handled = false;
                    }
                    else
                    {
                        // If focus cannot move, e.Handled stays false and the Enter key reaches
                        // the control as usual.
                        if (Keyboard.Modifiers == ModifierKeys.Shift)
                        {
                            if (!focusedElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous)))
                                break;
                            e.Handled = true;
                            break;
                        }
                        if (!focusedElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next)))
                            break;
                        e.Handled = true;
                        break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Checks the three percentages, saves the settings dictionary and then the company, SMS
        /// and server blocks, reloads all four, and closes with a true result. If any step throws,
        /// its message is shown and the window stays open; any block saved before the failure stays
        /// saved.
        /// </summary>
        private void BtnAccept_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Local dictionary that hides the field of the same name, so only values read from
                // the controls now are written.
                Dictionary<string, object> _Setting = new Dictionary<string, object>();

                // Any total other than 100 is rejected, and this is checked before anything is
                // collected or written, so a rejected total leaves every stored setting untouched.
                // Values come from the number helpers, so 40 + 45 + 10 = 95 and 40 + 50 + 20 = 110
                // fail while 40 + 50 + 10 = 100 passes.
                if (_TxtPercentWater.getDecimalValue() + _TxtPercentShen.getDecimalValue() + _TxtPercentMaseh.getDecimalValue() != 100)
                {
                    throw new Exception("لطفا در تب بتن مقادیر درصد شن و درصد ماسه و درصد آب باید مجموع آنه 100 شود.");
                }

                // Collects every TextBox, CheckBox and ColorPicker by Name from each tab except
                // the SMS and company tabs, because those are saved below as their own objects.
                foreach (var item in myTabControl.Items)
                {
                    if (item is TabItem tabItem)
                    {
                        if (tabItem.Name != "TabSMS" && tabItem.Name != "TabCompanyInfo")
                        {
                            if (tabItem.Content is Grid parent)
                            {
                                var controls = GetAllControls(parent);
                                foreach (var control in controls)
                                {
                                    if (control is TextBox txt)
                                    {
                                        _Setting[control.Name] = txt.Text;
                                    }
                                    else if (control is CheckBox chk)
                                    {
                                        // IsChecked is a nullable bool, so a three-state box can
                                        // store null here.
                                        _Setting[control.Name] = chk.IsChecked;
                                    }
                                    else if (control is Xceed.Wpf.Toolkit.ColorPicker color)
                                    {
                                        // A picked color is stored as a Color value; no pick is
                                        // stored as an empty string, and loading skips that empty
                                        // string.
                                        if (color.SelectedColor.HasValue)
                                        {
                                            _Setting[control.Name] = color.SelectedColor.Value;
                                        }
                                        else
                                        {
                                            _Setting[control.Name] = "";
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                string jsonString = JsonConvert.SerializeObject(_Setting, Formatting.Indented);

                if (jsonString != null)
                {
                    // With no user given, SaveSetting runs once per row of the Users table, each
                    // time with the same JSON; with a user given, it runs once.
                    if (_User == null)
                    {
                        foreach (var item in _dbContext.Users.ToList())
                        {
                            AppConfiguration.SaveSetting(jsonString);
                        }
                    }
                    else
                    {
                        AppConfiguration.SaveSetting(jsonString);
                    }
                }

                // Company, SMS and server settings are each serialized and saved on their own, in
                // this order, after the main settings.
                AppConfiguration.SaveCompanyInfo(JsonConvert.SerializeObject(new CompanyInfo
                {
                    Name = TxtCompanyName.Text,
                    Manager = TxtCompanyManager.Text,
                    Address = TxtCompanyAddress.Text,
                    Tel1 = TxtCompanyTel1.Text,
                    Tel2 = TxtCompanyTel2.Text,
                    Tel3 = TxtCompanyTel3.Text,
                    EconomicCode = TxtCompanyEconomicCode.Text,
                    Name2 = TxtCompanyName2.Text
                }, Formatting.Indented));

                AppConfiguration.SaveSmsSetting(JsonConvert.SerializeObject(new SmsSetting
                {
                    UserName = TxtSmsUserName.Text,
                    Password = TxtSmsPassword.Text,
                    FromNumber = TxtSmsFromNumber.Text,
                    ApiKey = TxtApiKeySms.Text,
                    ServerURL = TxtSMSServerURL.Text,
                }, Formatting.Indented));

                // Both server values are trimmed, so "  abc " is saved as "abc".
                AppConfiguration.SaveServerSetting(JsonConvert.SerializeObject(new ServerSetting
                {
                    ClientId = TxtClientId.Text.Trim(),
                    ServerURL = TxtServerAddress.Text.Trim(),
                }, Formatting.Indented));

                // Reloads all four blocks, so code that reads AppConfiguration after this window
                // closes sees the new values.
                AppConfiguration.InitializeSetting(Properties.Settings.Default.CurrentUserId);
                AppConfiguration.InitializeCompanyInfo();
                AppConfiguration.InitializeSmsSetting();
                AppConfiguration.InitializeServerSetting();

                MessageBox.Show("تنظیمات با موفقیت ذخیره شد");
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                // Covers the percentage check and any save failure alike; DialogResult is not set,
                // so the window stays open.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Yields every Control under parent, depth first. A GroupBox's Content is walked directly,
        /// because for a tab that has not been shown yet, the GroupBox template may not be applied,
        /// and its content would not be reachable as a visual child.
        /// </summary>
        private System.Collections.Generic.IEnumerable<Control> GetAllControls(DependencyObject parent)
        {
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);

                // If the content is also reachable as a visual child, its controls are yielded a
                // second time; both callers write by name, so a repeat only writes the same value
                // again.
                if (child is GroupBox groupBox)
                {
                    if (groupBox.Content is DependencyObject groupBoxContent)
                    {
                        foreach (var control in GetAllControls(groupBoxContent))
                        {
                            yield return control;
                        }
                    }
                }

                // A control is yielded first, then its own visual children are searched too, so
                // controls inside template parts are also returned.
                if (child is Control control1)
                {
                    yield return control1;
                }

                foreach (var control in GetAllControls(child))
                {
                    yield return control;
                }
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            CloseWin();
        }

        /// <summary>
        /// Asks a Yes/No question laid out right to left, with Yes as the default; only Yes closes
        /// the window, with a false result.
        /// </summary>
        private void CloseWin()
        {
            MessageBoxOptions options = MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading;
            MessageBoxResult result = MessageBox.Show("آیا از بستن فرم مطمئن هستید؟", "تایید عملیات", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes, options);
            if (result == MessageBoxResult.Yes)
            {
                DialogResult = false;
                Close();
            }
        }

        private void BtnActivFieldColor_Click(object sender, RoutedEventArgs e)
        {

        }

        private void ActivFieldColorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
        {
        }

        /// <summary>
        /// Turns the box into a key capture: the key press is swallowed so no character is typed,
        /// and the box shows the Key name, for example "F5" or "LeftCtrl".
        /// </summary>
        private void TxtHotKey_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;

            if (sender is TextBox textBox)
            {
                textBox.Text = e.Key.ToString();
            }
        }

        /// <summary>
        /// On the first visit to a tab, its Tag is set to 1, and the focus-color helper runs once
        /// over the whole window. Every visit then focuses the first enabled, focusable element in
        /// the tab.
        /// </summary>
        private void myTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is TabControl tabControl)
            {
                TabItem? selectedTab = tabControl.SelectedItem as TabItem;
                if (selectedTab != null)
                {
                    // Tag works only as a first-visit marker, so a tab whose Tag is set in XAML
                    // never triggers the color helper.
                    if (selectedTab.Tag == null)
                    {
                        selectedTab.Tag = 1;

                        Helpers.SetControlBackColorIsFocused BackFocuse = new Helpers.SetControlBackColorIsFocused();
                        Dispatcher.InvokeAsync(() =>
                        {
                            BackFocuse.SetControlBackColor(this);
                        });
                    }

                    // Runs at ContextIdle, after layout, so the newly shown tab's controls exist
                    // before the search runs.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        var firstControl = FindFirstFocusableControl(selectedTab);
                        firstControl?.Focus();
                    }), System.Windows.Threading.DispatcherPriority.ContextIdle);
                }
            }
        }

        /// <summary>
        /// Searches depth first in visual-child order and returns the first UIElement that is both
        /// focusable and enabled; it returns null when none is found, and the caller's null check
        /// then skips focusing.
        /// </summary>
        private IInputElement FindFirstFocusableControl(DependencyObject parent)
        {
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);

                if (child is UIElement element && element.Focusable && element.IsEnabled)
                {
                    return element;
                }

                IInputElement result = FindFirstFocusableControl(child);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Ctrl+Down inserts a line break at the caret in the price box. For example, with the
        /// caret at index 9 and a two-character Environment.NewLine, the caret moves to 11.
        /// </summary>
        private void TxtBetonPriceAyar_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down && Keyboard.Modifiers == ModifierKeys.Control)
            {
                // ذخیره موقعیت فعلی مکان‌نما
                int caretIndex = TxtBetonPriceAyar.CaretIndex;

                // افزودن سطر جدید در موقعیت مکان‌نما
                TxtBetonPriceAyar.Text = TxtBetonPriceAyar.Text.Insert(caretIndex, Environment.NewLine);

                // تنظیم مجدد موقعیت مکان‌نما به بعد از سطر جدید اضافه شده
                TxtBetonPriceAyar.CaretIndex = caretIndex + Environment.NewLine.Length;

                // جلوگیری از رفتار پیش‌فرض کلید
                e.Handled = true;
            }
        }
    }
}
