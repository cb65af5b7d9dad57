/*
 * Shows a read-only grid of SMS records created between two dates fixed at construction, plus the
 * remaining SMS credit and a per-message delivery check. Window_Loaded must create the database
 * context before LoadData, because LoadData takes its connection string from that context to run a
 * raw Dapper query. Each load or refresh replaces the grid helper with one built on the new result
 * set, then reapplies the current user's saved grid layout. The credit lookup runs on a background
 * task and hands its result back to the UI thread through the dispatcher.
 */
using Dapper;
using Microsoft.EntityFrameworkCore;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using TozinProject.Common;
using TozinProject.Data;
using TozinProject.Helpers;
using TozinProject.UseCases.Sms;

namespace TozinProject.Views.Sms
{
    /// <summary>
    /// Interaction logic for SmsList.xaml
    /// </summary>
    public partial class SmsList : Window
    {
        /// <summary>
        /// Assigned in Window_Loaded, not in the constructor, so it is null until the window loads;
        /// only its connection string is used here.
        /// </summary>
        private ApplicationDbContext _dbContext;
        /// <summary>
        /// Rebuilt on every LoadData call, so the search window always works on the most recent
        /// query result.
        /// </summary>
        private MyDataGridHelper<SmsListModel> MDG;
        /// <summary>
        /// Both bounds are kept for the window's lifetime, so a refresh re-runs the same date
        /// range.
        /// </summary>
        private DateTime FromDate;
        private DateTime ToDate;
        public SmsList(DateTime fromDate, DateTime toDate)
        {
            InitializeComponent();

            FromDate = fromDate;
            ToDate = toDate;
        }
      
        private void LoadData()
        {
            // The "0 = 0" clause lets further conditions be appended with a leading AND. A null
            // SentAt becomes an empty string and a null Cost becomes 8000, so the non-nullable
            // decimal Cost in the model never receives a null. Column aliases match SmsListModel
            // property names for Dapper's mapping.
            string sql = @"SELECT
                          Id,
                          SmsMessage,
                          PhoneNumber,
                          `JsonParams`,
                          `SyncedAt`,
                           pdate(`CreatedAt`) AS CreatedAt,
                          `SmsStatus`,
                          `PatternCode`,
                          `ResponseProvider`,
                           IF(SentAt IS NULL , '' ,pdate(`SentAt`)) AS SentAt,
                           IF(Cost IS NULL , 8000 ,Cost) AS Cost
                        FROM
                          `sms` 
                        WHERE
                            0 = 0 ";

            // Both bounds are sent as formatted strings, and BETWEEN includes both ends of the
            // range.
            string _fromDate = FromDate.ToString("yyyy-MM-dd HH:mm:ss");
            string _toDate = ToDate.ToString("yyyy-MM-dd HH:mm:ss");
            sql += " AND sms.CreatedAt BETWEEN  @FromDate AND  @ToDate ";

            List<SmsListModel> data = null;
            using (MySqlConnection conn = new MySqlConnection(_dbContext.Database.GetDbConnection().ConnectionString))
            {
                // The values are bound as the @FromDate and @ToDate parameters by matching
                // property names on the anonymous object.
                data = conn.Query<SmsListModel>(sql, new { FromDate = _fromDate, ToDate = _toDate }).ToList();
            }

            MDG = new MyDataGridHelper<SmsListModel>(SmsListDataGrid, data);

            //بارگذاری تنظیمات نمایشی
            AppConfiguration.LoadGridConfig(SmsListDataGrid, Properties.Settings.Default.CurrentUserId);

        }
        /// <summary>
        /// The context must exist before LoadData reads its connection string.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _dbContext = new ApplicationDbContext();

            LoadData();

            // Runs the credit lookup off the UI thread, so loading the grid does not wait for it.
            Task.Run(() => {

                //نمایش اعتبار پیامک
                GetCreditSMS();
            });
        }
      
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.DialogResult = false;
                this.Close();
            }
        }

        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            LoadData();
        }

        private void BtnSaveGridConfig_Click(object sender, RoutedEventArgs e)
        {
            AppConfiguration.SaveGridConfig(SmsListDataGrid, Properties.Settings.Default.CurrentUserId);
        }

       
        private void BtnOpenSearchPage_Click(object sender, RoutedEventArgs e)
        {
            MDG.showSearchWindow(TozinReportFormType.Sms);
        }

        private void SmsListDataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // NaN lets each row size to its content, so multi-line status labels are not clipped.
            e.Row.Height = double.NaN;
        }

        /// <summary>
        /// The label is updated through BeginInvoke because this method is started from a
        /// background task. Any exception leaves the label unchanged.
        /// </summary>
        private async void GetCreditSMS()
        {
            try
            {
                TozinProject.UseCases.Sms.Sms useCase = new TozinProject.UseCases.Sms.Sms();
                string remain = await useCase.RunAsyncCreditSMSAsync();

                TxtRemainSms.Dispatcher.BeginInvoke(new Action(() =>
                {
                    TxtRemainSms.Text = remain;
                }));
             }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Sends the selected row's Id to the delivery check and shows the returned text; any
        /// exception's message is shown instead.
        /// </summary>
        private async void BtnDelivered_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (SmsListDataGrid.SelectedItem != null)
                {
                    var selectedRow = (SmsListModel)SmsListDataGrid.SelectedItem;

                    TozinProject.UseCases.Sms.Sms useCase = new TozinProject.UseCases.Sms.Sms();
                    MessageBox.Show(await useCase.RunAsyncCheckDeliverySMS(selectedRow.Id));
                }
                else
                {
                    MessageBox.Show("لطفا یک رکورد را برای برسی انتخاب کنید");
                }
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
        }

        private void BtnSetFontGrid_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Views.ExtraView.FontSelectionDialog(SmsListDataGrid.FontFamily, SmsListDataGrid.FontSize);
            // ShowDialog returns a nullable bool, so only an explicit true applies the chosen
            // font.
            if (dialog.ShowDialog() == true)
            {
                SmsListDataGrid.FontFamily = new System.Windows.Media.FontFamily(dialog.SelectedFontFamily);
                SmsListDataGrid.FontSize = dialog.SelectedFontSize;
            }
        }
    }
    /// <summary>
    /// Row shape for the Dapper query; CreatedAt and SentAt are strings because the query already
    /// formats them with pdate.
    /// </summary>
    public class SmsListModel
    {
        public int Id { get; set; }

        //متن پیام ارسالی
        public string SmsMessage { get; set; }

        //پارامترهای استفاده شده در محتوای پیام ارسالی - به فرمت جيسون
        public string JsonParams { get; set; }

        //آیا اطلاعات استخراج شده از طریق دستگاه مکانیزه با موفقیت با سایت همگام شده یا خیر  برای درج مجدد در سایت
        public string SyncedAt { get; set; }

        //زمان ثبت پیام در سایت
        public string CreatedAt { get; set; }

        //وضیعت ارسال 0:منتظر ارسال 1:ارسال شده 2:ارسال نشده و خارج شده از صف برای یک پیامک خاص هر شماره موبایل به عنوان گیرنده یک وضعیت در نظر گرفته شود
        public int SmsStatus { get; set; }

        public string ResponseProvider { get; set; }

        //زمان ارسال پیامک
        public string SentAt { get; set; }

        //شماره تماس گیرنده
        public string PhoneNumber { get; set; }

        //هزینه ارسال پیامک
        public decimal Cost { get; set; }

        //کد پترن
        public string PatternCode { get; set; }

        /// <summary>
        /// Computed for display only; maps SmsStatus through the SmsStatusType values, and any
        /// value without a case falls back to the default label.
        /// </summary>
        [NotMapped]
        public string LblSmsStatus
        {
            get
            {
                switch (SmsStatus)
                {
                    case (int)SmsStatusType.Waiting:
                        return "منتظر ارسال";

                    case (int)SmsStatusType.Sent:
                        return "تحویل داده شده";

                    case (int)SmsStatusType.Cancel:
                        return "از زمان ثبت پیامک \n بیش از 30 دقیقه گذشته \n و پیامک از مدار خارج شده";

                    case (int)SmsStatusType.Error:
                        return "شارژ پنل پیامکی تمام شده \n یا اینترنت قطع شده \n با خطا مواجه شده";

                    default:
                        return "خطا";
                }
            }
        }
    }
}
