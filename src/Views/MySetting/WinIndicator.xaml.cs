/*
 * Edits and stores the serial-port and display settings for a weighing indicator. Window_Loaded
 * fills the combo boxes with their choices and then loads saved values through
 * AppConfiguration.GetSetting, each with a default. BtnAccept_Click writes every field back to the
 * Global settings file under the same "Indicator:" keys. BtnCommunicationWizard_Click can copy
 * detected port settings from a wizard dialog into the fields, but nothing is saved until Accept
 * is pressed. Escape and Cancel both go through CloseWin, which asks for confirmation before
 * closing.
 */
using System;
using System.IO.Ports;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace TozinProject.Views.MySetting
{
    public partial class WinIndicator : Window
    {
        /// <summary>
        /// Controls keep their XAML defaults until Window_Loaded runs.
        /// </summary>
        public WinIndicator()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Selects value if it is among the items. A null or empty value leaves the current
        /// selection unchanged. Items.Contains compares with Equals, so a string such as "9600"
        /// won't match the int items of CmbBaudRate.
        /// </summary>
        private void SelectComboBoxItem(System.Windows.Controls.ComboBox comboBox, string value)
        {
            if (string.IsNullOrEmpty(value))
                return;

            if (comboBox.Items.Contains(value))
            {
                comboBox.SelectedItem = value;
            }
            else if (comboBox.Items.Count > 0)
            {
                comboBox.SelectedIndex = 0; // انتخاب پیش‌فرض اولین آیتم
            }
        }

        // این متد هنگام بارگذاری پنجره فراخوانی می‌شود
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // پر کردن لیست‌های کشویی
            CmbParity.ItemsSource = Enum.GetNames(typeof(Parity));
            // Parity and StopBits items are the enum names as strings, such as "None" or "One".
            // That is why the saved values on the lines below are read back as strings.
            CmbStopBit.ItemsSource = Enum.GetNames(typeof(StopBits));
            // Baud rates and data bits are boxed ints, so the values selected later must also be
            // ints to match an item.
            CmbBaudRate.ItemsSource = new int[] { 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200 };
            CmbDataBit.ItemsSource = new int[] { 7, 8 };
            CmbDataType.ItemsSource = new string[] { "Text", "Binary" };

            // Ports are added to Items directly. The list only holds the ports that exist when the
            // window loads.
            foreach (string port in SerialPort.GetPortNames())
            {
                CmbPortName.Items.Add(port);
            }
            // بارگذاری مقادیر ذخیره‌شده
            CmbPortName.SelectedItem = AppConfiguration.GetSetting<string>("Indicator:Port", "");
            // Read as int so that, for example, 8 equals the boxed 8 in the list. A string "8"
            // would not match.
            CmbDataBit.SelectedItem = AppConfiguration.GetSetting<int>("Indicator:DataBit", 8);
            CmbBaudRate.SelectedItem = AppConfiguration.GetSetting<int>("Indicator:BaudRate", 9600);
            CmbStopBit.SelectedItem = AppConfiguration.GetSetting<string>("Indicator:StopBit", "One");
            CmbParity.SelectedItem = AppConfiguration.GetSetting<string>("Indicator:Parity", "None");
            
            CmbDataType.SelectedItem = AppConfiguration.GetSetting<string>("Indicator:DataType", "Text");
            TxtStartWord.Text = AppConfiguration.GetSetting<string>("Indicator:StartWord", "0A");
            TxtEndword.Text = AppConfiguration.GetSetting<string>("Indicator:Endword", "0D");
            TxtWordCount.Text = AppConfiguration.GetSetting<string>("Indicator:WordCount", "8");
            TxtDivide.Text = AppConfiguration.GetSetting<string>("Indicator:Divide", "1");
            ChkReverseData.IsChecked = AppConfiguration.GetSetting<bool>("Indicator:ReverseData", false);
            ChkNoIndicator.IsChecked = AppConfiguration.GetSetting<bool>("Indicator:NoIndicator", false);
            
            
            TxtMinimumWeight.Text = AppConfiguration.GetSetting<string>("Indicator:MinimumWeight", "0");
            TxtMaximumWeight.Text = AppConfiguration.GetSetting<string>("Indicator:MaximumWeight", "60000");
            TxtAccuracy.Text = AppConfiguration.GetSetting<string>("Indicator:Accuracy", "9");

            TxtIndicatorName.Text = AppConfiguration.GetSetting<string>("Indicator:IndicatorName", "نشاندهنده 1");
            // The default "#4608ad" parses to an opaque color. Once saved, it comes back in
            // #AARRGGBB form as "#FF4608AD", which ColorConverter also accepts.
            string colorHex = AppConfiguration.GetSetting<string>("Indicator:IndicatorColor", "#4608ad");
            if (colorHex != null)
            {
                this.TxtIndicatorColorPicker.SelectedColor = (Color)ColorConverter.ConvertFromString(colorHex);
            }
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var focusedItem = Keyboard.FocusedElement as UIElement;

            // Enter acts like Tab to move between fields, and Shift+Enter moves backward. Buttons
            // and DataGrid are skipped so that Enter keeps its normal meaning there.
            switch (e.Key)
            {
                case Key.Enter:
                    if (focusedItem is null || focusedItem is System.Windows.Controls.Button || focusedItem is System.Windows.Controls.DataGrid)
                    {
                        // Do Nothing
                    }
                    else if (focusedItem is System.Windows.Controls.ListBoxItem)
                    {
                        // Leaves ListBoxItem's own Enter handling in place.
                        e.Handled = false;
                    }
                    else if (Keyboard.Modifiers == ModifierKeys.Shift)
                    {
                        // Handled is set only if focus actually moved. At the end of the tab
                        // order, Enter passes through unchanged.
                        if (focusedItem.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous)))
                            e.Handled = true;
                    }
                    else if (focusedItem.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next)))
                        e.Handled = true;
                    break;

                case Key.Escape:
                    // Escape closes only after the user confirms.
                    CloseWin();
                    break;
            }

        }

        /// <summary>
        /// Every field is saved as a string to the Global file. An empty combo box is stored as "".
        /// If a call throws, its message is shown and the window stays open, but the SaveSetting
        /// calls before it have already run.
        /// </summary>
        private void BtnAccept_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AppConfiguration.SaveSetting(TozinProject.Enums.SettingsFile.Global, "Indicator:Port", CmbPortName.SelectedItem?.ToString() ?? "");
                AppConfiguration.SaveSetting(TozinProject.Enums.SettingsFile.Global, "Indicator:Parity", CmbParity.SelectedItem?.ToString() ?? "");
                AppConfiguration.SaveSetting(TozinProject.Enums.SettingsFile.Global, "Indicator:StopBit", CmbStopBit.SelectedItem?.ToString() ?? "");
                AppConfiguration.SaveSetting(TozinProject.Enums.SettingsFile.Global, "Indicator:BaudRate", CmbBaudRate.SelectedItem?.ToString() ?? "");
                AppConfiguration.SaveSetting(TozinProject.Enums.SettingsFile.Global, "Indicator:DataBit", CmbDataBit.SelectedItem?.ToString() ?? "");
                AppConfiguration.SaveSetting(TozinProject.Enums.SettingsFile.Global, "Indicator:DataType", CmbDataType.SelectedItem?.ToString() ?? "");

                AppConfiguration.SaveSetting(TozinProject.Enums.SettingsFile.Global, "Indicator:StartWord", TxtStartWord.Text);
                AppConfiguration.SaveSetting(TozinProject.Enums.SettingsFile.Global, "Indicator:Endword", TxtEndword.Text);
                AppConfiguration.SaveSetting(TozinProject.Enums.SettingsFile.Global, "Indicator:WordCount", TxtWordCount.Text);
                AppConfiguration.SaveSetting(TozinProject.Enums.SettingsFile.Global, "Indicator:Divide", TxtDivide.Text);

                // IsChecked is bool?, so this stores "True" or "False", or "" when the state is
                // indeterminate.
                AppConfiguration.SaveSetting(TozinProject.Enums.SettingsFile.Global, "Indicator:ReverseData", ChkReverseData.IsChecked.ToString()); 
                AppConfiguration.SaveSetting(TozinProject.Enums.SettingsFile.Global, "Indicator:NoIndicator", ChkNoIndicator.IsChecked.ToString());
                
                AppConfiguration.SaveSetting(TozinProject.Enums.SettingsFile.Global, "Indicator:MinimumWeight", TxtMinimumWeight.Text);
                AppConfiguration.SaveSetting(TozinProject.Enums.SettingsFile.Global, "Indicator:MaximumWeight", TxtMaximumWeight.Text);
                AppConfiguration.SaveSetting(TozinProject.Enums.SettingsFile.Global, "Indicator:Accuracy", TxtAccuracy.Text);

                AppConfiguration.SaveSetting(TozinProject.Enums.SettingsFile.Global, "Indicator:IndicatorName", TxtIndicatorName.Text);
                AppConfiguration.SaveSetting(TozinProject.Enums.SettingsFile.Global, "Indicator:IndicatorColor", TxtIndicatorColorPicker.SelectedColor.Value.ToString());

                // The window is closed before the success message appears, so the message shows
                // with no dialog behind it.
                DialogResult = true;
                this.Close();
                System.Windows.MessageBox.Show("اطلاعات با موفقیت ذخیره شد");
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

        private void TxtIndicatorColorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
        {

        }

        private void BtnCommunicationWizard_Click(object sender, RoutedEventArgs e)
        {
            // The wizard is modal. Its controls are read only after it closes with DialogResult
            // true, and a cancelled wizard changes nothing.
            IndicatorCommunicationWizard indicatorCommunicationWizard = new();
            indicatorCommunicationWizard.ShowDialog();
            if (indicatorCommunicationWizard.DialogResult == true)
            {
                CmbPortName.SelectedItem = indicatorCommunicationWizard.LblPortName.Text;
                // The label text is parsed to int so it can match the int baud-rate items.
                // Non-numeric text throws a FormatException.
                CmbBaudRate.SelectedItem = int.Parse(indicatorCommunicationWizard.LblBaudrate.Text);
                CmbDataBit.SelectedItem = indicatorCommunicationWizard.CmbDataBit.SelectedItem;
                CmbParity.SelectedItem = indicatorCommunicationWizard.CmbParity.SelectedItem;
                CmbStopBit.SelectedItem = indicatorCommunicationWizard.CmbStopBit.SelectedItem;
                // Only the start word and word count come from the wizard. The end word, divide
                // and weight fields keep their values.
                TxtStartWord.Text = indicatorCommunicationWizard.LblStartWord.Text;
                TxtWordCount.Text = indicatorCommunicationWizard.LblWordCount.Text;
            }



        }

        private void CloseWin()
        {
            // RtlReading lays out the Persian prompt right to left. Yes is the default button.
            MessageBoxOptions messageBoxOptions = MessageBoxOptions.RtlReading;

            MessageBoxResult msg = System.Windows.MessageBox.Show("آیا از بستن فرم مطمئن هستید؟", "تایید عملیات", MessageBoxButton.YesNo, MessageBoxImage.Warning,
                                                  MessageBoxResult.Yes, messageBoxOptions);
            // Answering No leaves the window open with all edits intact. DialogResult false tells
            // a caller that used ShowDialog that nothing was accepted.
            if (msg == MessageBoxResult.Yes)
            {
                DialogResult = false;
                Close();
                return;
            }
        }

    }

}
