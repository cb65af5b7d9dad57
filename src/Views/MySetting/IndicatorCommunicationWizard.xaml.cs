/*
 * Scans the port names found when the window is built for a weighing indicator that is sending the
 * number typed into TxtIndicator. Each attempt opens one port at one baud rate and lets
 * serial_DataReceived collect bytes into receivedBytes under locker until timer1 fires.
 * timer1_Tick then closes the port, logs the bytes in hex and looks for the number framed by a
 * start byte. If that fails, the tick moves on to the next baud rate or port, reopens and restarts
 * the timer, so the scan runs until a match or the last port. The scan position lives in fields,
 * so BtnSearch_Click resets them before the first OpenPort.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;
using System.Windows;
using System.Windows.Input;
using TozinProject.Helpers;

namespace TozinProject.Views.MySetting
{
    public partial class IndicatorCommunicationWizard : Window
    {
        /// <summary>
        /// A WinForms timer whose Tick ends one attempt; it is stopped at each tick and restarted
        /// only when another attempt follows.
        /// </summary>
        private System.Windows.Forms.Timer timer1 = new System.Windows.Forms.Timer();
        /// <summary>
        /// Guards receivedBytes, which the port's event thread appends to while OpenPort clears it.
        /// </summary>
        private object locker = new object();
        private SerialPort serial = new SerialPort();
        private List<byte> receivedBytes = new List<byte>();
        /// <summary>
        /// Read once in the field initializer, so a port that appears later is not scanned until a
        /// new window is created.
        /// </summary>
        private string[] myports = SerialPort.GetPortNames();
        /// <summary>
        /// Doubled after each failed attempt: 600, 1200, 2400, 4800, 9600, 19200, 38400, giving
        /// seven rates per port.
        /// </summary>
        private int myBaudrate = 600;
        private int CounterMyports;
        /// <summary>
        /// Set true only when timer1_Tick finds a framed match; during matching it also serves as a
        /// scratch flag for each offset.
        /// </summary>
        public bool success;
        /// <summary>
        /// ASCII bytes of the typed number, the pattern searched for in receivedBytes.
        /// </summary>
        private List<byte> indicatorNumberBytes = new List<byte>();
        /// <summary>
        /// Records whether any attempt received bytes and picks which failure message the end of
        /// the scan shows.
        /// </summary>
        private bool is_DataReceived = false;
        /// <summary>
        /// Becomes true after a successful test; BtnCancel_Click returns it as the DialogResult.
        /// </summary>
        private bool isConnectet = false;

        public IndicatorCommunicationWizard()
        {
            InitializeComponent();

            // Enum.GetNames lists names in value order, so SelectedIndex equals the enum value
            // that BtnSearch_Click casts back; index 0 is None.
            CmbParity.ItemsSource = Enum.GetNames(typeof(Parity));
            CmbParity.SelectedIndex = 0;
            CmbStopBit.ItemsSource = Enum.GetNames(typeof(StopBits));
            // Index 1 is StopBits.One for the same value-order reason.
            CmbStopBit.SelectedIndex = 1;
            CmbDataBit.ItemsSource = new int[] { 7, 8 };
            CmbDataBit.SelectedItem = 8;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            serial.Handshake = Handshake.None;
            serial.ReadTimeout = 500;
            serial.WriteTimeout = 500;
            // Subscribed once here, not per search, so each tick runs the handler once.
            timer1.Tick += new EventHandler(timer1_Tick);
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (isConnectet == true)
            {
                this.DialogResult = true;
            }
            else
            {
                this.DialogResult = false;
            }
            Close();
        }

        private void BtnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The checks throw so the catch below shows the message and no attempt starts.
                if (string.IsNullOrEmpty(TxtIndicator.Text))
                    throw new IndexOutOfRangeException("عدد روی نشاندهنده را در ورودی وارد کنید");
                // Both bounds are exclusive: 1000 and 5000 are rejected and 1500 passes.
                // Non-numeric text makes Convert throw a FormatException, which is also shown.
                if (Convert.ToInt32(TxtTestTime.Text) >= 5000 || Convert.ToInt32(TxtTestTime.Text) <= 1000)
                    throw new IndexOutOfRangeException(" زمان تست باید بین 1000 تا 5000 باشد ");

                // Clears the previous search's results before the scan starts.
                LblPortName.Text = "-----";
                LblBaudrate.Text = "-----";
                LblStartWord.Text = "-----";
                LblWordCount.Text = "-----";
                LblResult.Text = "------";
                TxtReceivedData.Text = "";
                BtnStop.IsEnabled = true;
                BtnSave.IsEnabled = false;
                BtnSearch.IsEnabled = false;
                BtnSearch.Content = "در حال تست ارتباط ...";
                TxtIndicator.IsEnabled = false;
                // Every port and baud rate gets this many milliseconds to receive data.
                timer1.Interval = Convert.ToInt32(TxtTestTime.Text);
                serial.Parity = (Parity)CmbParity.SelectedIndex;
                serial.DataBits = Convert.ToInt32(CmbDataBit.SelectedItem);
                serial.StopBits = (StopBits)CmbStopBit.SelectedIndex;
                // Resets the scan to the first port at 600 baud with an empty pattern, as
                // timer1_Tick expects.
                success = false;
                myBaudrate = 600;
                CounterMyports = 0;
                is_DataReceived = false;
                indicatorNumberBytes.Clear();
                indicatorNumberBytes.AddRange(Encoding.ASCII.GetBytes(TxtIndicator.Text));
                serial.BaudRate = myBaudrate;
                // With no port names, index 0 throws and the catch shows that message.
                serial.PortName = myports[CounterMyports];
                // Called with the port name before every open, here and in timer1_Tick.
                SerialPortFixer.Execute(serial.PortName);
                OpenPort();
                timer1.Start();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Does nothing if the port is already open. The buffer is cleared before the handler is
        /// attached, and ClosePort detaches it, so each open port has exactly one handler.
        /// </summary>
        public void OpenPort()
        {
            if (serial != null && !serial.IsOpen)
            {
                lock (locker)
                {
                    receivedBytes.Clear();
                }
                serial.DataReceived += new SerialDataReceivedEventHandler(serial_DataReceived);
                serial.Open();
            }
        }

        /// <summary>
        /// Detaches the handler first so no bytes are appended after the tick has started reading.
        /// It then discards both buffers until they are empty and closes the port.
        /// </summary>
        public void ClosePort()
        {
            if (serial != null && serial.IsOpen)
            {
                serial.DataReceived -= new SerialDataReceivedEventHandler(serial_DataReceived);
                while (serial.BytesToRead != 0 || serial.BytesToWrite != 0)
                {
                    serial.DiscardInBuffer();
                    serial.DiscardOutBuffer();
                }
                serial.Close();
            }
        }

        /// <summary>
        /// Runs on a SerialPort worker thread, not the UI thread, so it only reads what is waiting
        /// and appends it under the lock.
        /// </summary>
        private void serial_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            byte[] receivedbyte = new Byte[serial.BytesToRead];
            serial.Read(receivedbyte, 0, receivedbyte.Length);
            lock (locker)
            {
                receivedBytes.AddRange(receivedbyte);
            }
        }

        /// <summary>
        /// Ends one attempt. It closes the port and logs the settings and bytes, then searches for
        /// two occurrences of the number with a unique non-digit byte between them. If none is
        /// found, it advances to the next baud rate or port.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            timer1.Stop();
            ClosePort();
            LblPortName.Text = serial.PortName;
            // The assignment replaces the log, so the box and a saved file hold only the latest
            // attempt.
            TxtReceivedData.Text = "PORT: " + serial.PortName + "     Baud Rate: " + serial.BaudRate + "     Time: " + TxtTestTime.Text + "     Indicator: " + TxtIndicator.Text + "\r\n" + "Parity: " + serial.Parity + "     StopBits: " + serial.StopBits + "      DataBits: " + serial.DataBits + "\r\n";
            LblBaudrate.Text = serial.BaudRate.ToString();
            for (int i = 0; i < receivedBytes.Count; i++)
            {
                // Each byte is written as two uppercase hex digits, for example 13 becomes 0D.
                TxtReceivedData.Text += Convert.ToString(receivedBytes[i], 16).ToUpper().PadLeft(2, '0') + " ";
            }
            if (receivedBytes.Count > 0)
            {
                is_DataReceived = true;
                int previousMatch, lastMatch = 0;

                // Tries each offset where the whole number still fits; with fewer bytes than the
                // number, the loop does not run.
                for (int i = 0; i <= receivedBytes.Count - indicatorNumberBytes.Count; i++)
                {
                    success = true;
                    for (int j = 0; j < indicatorNumberBytes.Count; j++)
                    {
                        if (indicatorNumberBytes[j] != receivedBytes[i + j])
                        {
                            success = false;
                            break;
                        }
                    }
                    if (success)
                    {
                        // Cleared so that success only means a framed match was found, not just
                        // one occurrence.
                        success = false;
                        previousMatch = lastMatch;
                        lastMatch = i;

                        // previousMatch is 0 for the first match, so a match at offset 0 can never be the
                        // earlier one of a pair.
                        if (previousMatch > 0)
                        {
                            // Walks backward through the gap between the end of the previous match
                            // and the start of the current one. Example: indicator "123" and bytes
                            // 02 31 32 33 0D 02 31 32 33 0D give matches at 1 and 6, so j runs
                            // from 5 down to 4.
                            for (int j = (lastMatch - 1); j >= (previousMatch + indicatorNumberBytes.Count); j--)
                            {
                                // Bytes 48 to 57 are ASCII '0' to '9', so only a non-digit can act
                                // as the start byte.
                                if (receivedBytes[j] > 57 || receivedBytes[j] < 48)
                                {
                                    int counter = 0;
                                    // Counts how often the candidate byte occurs in the same gap;
                                    // a start byte must appear there once.
                                    for (int k = (previousMatch + indicatorNumberBytes.Count); k < lastMatch; k++)
                                    {
                                        if (receivedBytes[k] == receivedBytes[j])
                                        {
                                            counter += 1;
                                        }
                                    }
                                    // In the example, byte 02 at j = 5 occurs once among 0D 02, so
                                    // it is accepted.
                                    if (counter == 1)
                                    {
                                        LblStartWord.Text = Convert.ToString(receivedBytes[j], 16).ToUpper().PadLeft(2, '0');
                                        // The count covers the start byte through the end of the
                                        // number: 6 + 3 - 5 = 4 in the example.
                                        LblWordCount.Text = (lastMatch + indicatorNumberBytes.Count - j).ToString();
                                        success = true;
                                        TxtIndicator.IsEnabled = true;
                                        BtnSearch.IsEnabled = true;
                                        BtnSearch.Content = "جستجو";
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    // Stops scanning offsets at the first framed match.
                    if (success) break;
                }
            }
            if (!success)
            {
                // At 38400 the rate wraps to 600 and the next port name is used.
                if (myBaudrate < 38400)
                    myBaudrate = myBaudrate * 2;
                else
                {
                    myBaudrate = 600;
                    CounterMyports += 1;
                }
                if (CounterMyports < myports.Length)
                {
                    // A port that is in use or fails to open ends the scan with its message, as
                    // in BtnSearch_Click; Stop makes the search button usable again.
                    try
                    {
                        serial.BaudRate = myBaudrate;
                        serial.PortName = myports[CounterMyports];
                        SerialPortFixer.Execute(serial.PortName);
                        OpenPort();
                        timer1.Start();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                }
                else
                {
                    // Every port and rate has failed, so the controls are re-enabled and the
                    // message depends on whether any bytes arrived.
                    TxtIndicator.IsEnabled = true;
                    BtnSearch.IsEnabled = true;
                    BtnSearch.Content = "جستجو";
                    // Save is enabled only after a failed scan, so the last attempt's log can be
                    // written out.
                    BtnSave.IsEnabled = true;
                    BtnStop.IsEnabled = false;
                    if (is_DataReceived == true)
                    {
                        LblResult.Text = "اطلاعاتی دریافت شد ولی نامعتبر می باشد";
                        MessageBox.Show(@"اطلاعاتی دریافت شد ولی نامعتبر می باشد
                        دقت کنید:
                        عدد روی نشاندهنده با عددکادر جستجو دقیقا برابر باشد 
                        درصورتی که عدد نشاندهنده در زمان تست تغییر کرد عملیات جستجو را یکبار دیگر تکرار کنید 
                        در صورتی که مورد فوق چند بار تکرار شد با برنامه نویس تماس بگیرید");
                    }
                    else
                    {
                        LblResult.Text = "هیچ اطلاعاتی دریافت نشد";
                        MessageBox.Show(@"هیچ اطلاعاتی دریافت نشد
                        دقت کنید:
                        نشاندهنده به کامپیوتر متصل و روشن باشد         
                        کابل ارتباط نشاندهنده به کامپیوتر سالم باشد 
                        در مواردی نشاندهنده اطلاعات را برای کامپیوتر ارسال نمی نماید که باید تنظیم شود در این خصوص با سازنده یا نصاب نشاندهنده
                        تماس بگیرید              
                        در صورتی که موارد فوق را برسی کردید و درست بود احتمال سوختن پورت سریال کامپیوتر وجود دارد که 
                        در اینصورت می توانید از مبدل های یو اس بی (USB) به سریال استفاده نموده یا کامپیوتر را تعویض نمایید");
                    }
                }
            }
            else
            {
                // The port was already closed at the start of the tick and the timer is not
                // restarted, so the scan ends here.
                MessageBox.Show("تست ارتباط با موفقیت انجام شد");
                LblResult.Text = "تست ارتباط با موفقیت انجام شد";
                BtnStop.IsEnabled = false;
                isConnectet = true;
            }
        }

        /// <summary>
        /// Writes the log text to Communication.txt in the chosen folder; WriteAllText replaces an
        /// existing file. Cancelling the dialog writes nothing.
        /// </summary>
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
                {
                    dialog.Description = "لطفا پوشه‌ای که می‌خواهید فایل در آن ذخیره شود را مشخص کنید";

                    if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        string folderPath = dialog.SelectedPath;
                        string filePath = System.IO.Path.Combine(folderPath, "Communication.txt");
                        string content = TxtReceivedData.Text;

                        System.IO.File.WriteAllText(filePath, content);

                        System.Windows.MessageBox.Show("متن با موفقیت ذخیره شد.", "موفقیت", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information, System.Windows.MessageBoxResult.OK, System.Windows.MessageBoxOptions.RtlReading | System.Windows.MessageBoxOptions.RightAlign);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("خطایی رخ داد:\n" + ex.Message, "خطا", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error, System.Windows.MessageBoxResult.OK, System.Windows.MessageBoxOptions.RtlReading | System.Windows.MessageBoxOptions.RightAlign);
            }
        }

        /// <summary>
        /// Ends the scan in progress by stopping the timer before the next tick and closing the
        /// current port.
        /// </summary>
        private void BtnStop_Click(object sender, RoutedEventArgs e)
        {
            timer1.Stop();
            ClosePort();
            BtnSearch.IsEnabled = true;
            BtnSearch.Content = "جستجو";
            BtnStop.IsEnabled = false;
        }
    }
}
