/*
 * Builds text messages for weighing tickets, queues them in the sms table, and later sends them
 * through an HTTP pattern-SMS gateway, recording the result of each send.
 * InsertSmsAsyncFullSpecial and InsertSmsAsyncBeton each supply a reader for their kind of ticket.
 * InsertSmsAsync turns what the reader returns into a queued row with status 0 and links that row
 * to the weighing. RunAsyncSendSMS first expires old unsent rows, then posts each waiting row and
 * stores the gateway's answer. RunAsyncCheckDeliverySMS later reads the message id back out of
 * that stored answer. The gateway settings and company info are read once per instance and shared
 * by all methods, and the send and delivery paths update an LED on the main window.
 */
using TozinProject.Models;
using TozinProject.UseCases.Weighing;
using TozinProject.Views.MySetting;
using TozinProject.Common;
using TozinProject.Helpers;
using System.Windows;
using System.Windows.Media;
using System.Net;
using System.Text.Json;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using System.Net.Http;
using Dapper;
using TozinProject.DTOs.Requests;
using TozinProject.DTOs.Responses.Weighing.FullSpecial;
using TozinProject.DTOs.Responses.Weighing.Beton;

namespace TozinProject.UseCases.Sms
{
    public class Sms
    {
        /// <summary>
        /// Both values are loaded when the instance is created, so settings changed afterwards are
        /// not seen by an instance that already exists.
        /// </summary>
        SmsSetting SmsSetting = AppConfiguration.GetSmsSetting();
        CompanyInfo myCompanyInfo = AppConfiguration.GetCompanyInfo();

        /// <summary>
        /// Only an empty string counts as unset. Queuing, the credit lookup and the delivery lookup
        /// all check this, while RunAsyncSendSMS does not.
        /// </summary>
        private bool CheckSmsSender()
        {
            string FromNumber = SmsSetting.FromNumber;
            string ApiKey = SmsSetting.ApiKey;
            if (FromNumber == "" || ApiKey == "")
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The reader fetches the special-sale ticket through FullSpecial's list query, filtered to
        /// this weighing, and uses the first row. An empty result makes the reader return null, so
        /// no message is queued and the call still returns true.
        /// </summary>
        public Task<bool> InsertSmsAsyncFullSpecial(int tozinId)
        {
            return InsertSmsAsync(tozinId, TemplateCategory.فروش_خشک, async () =>
            {
                Weighing.FullSpecial myFullSpecial = new Weighing.FullSpecial();
                FullSpecialFilterDTO filter = new FullSpecialFilterDTO()
                {
                    TozinId = tozinId
                };

                var query = await myFullSpecial.GetFullSpecialListData(filter);

                if (query == null || query.Data.Count == 0)
                    return null;

                FullSpecialDTO Tozin = query.Data[0];
                Dictionary<string, string> values = new Dictionary<string, string>();
                // These keys are the template placeholders; the same keys are read back when the
                // text is built in InsertSmsAsync, so a renamed key would make that lookup throw.
                values.Add("row", Convert.ToString(Tozin.FullSpecialRow));
                // Every '-' in the date string becomes '/'.
                values.Add("date", Tozin.FullSpecialDate.Replace('-', '/'));
                values.Add("name", Tozin.CustomerName);
                values.Add("plate", Tozin.MachinNumber);
                values.Add("driver_name", Tozin.FullSpecialDriver);
                values.Add("netweight", Convert.ToString(Tozin.NetWeight));
                values.Add("product_name", Tozin.ProductName);
                values.Add("total_price", Tozin.FullTotal.ThousandSeparator(2));
                // The recipient is the customer's mobile as stored; it is copied to the sms row
                // without any check.
                return (Tozin.CustomerMobile, values);
            });
        }

        /// <summary>
        /// The concrete twin of InsertSmsAsyncFullSpecial: the ticket is loaded through Beton and
        /// sent with the concrete category's template and the values the concrete row has (no
        /// product and no total price).
        /// </summary>
        public Task<bool> InsertSmsAsyncBeton(int tozinId)
        {
            return InsertSmsAsync(tozinId, TemplateCategory.بتن, async () =>
            {
                var query = await new Weighing.Beton().GetBetonListData(new BetonFilterDTO() { TozinId = tozinId });

                if (query == null || query.Data.Count == 0)
                    return null;

                BetonDTO Tozin = query.Data[0];
                Dictionary<string, string> values = new Dictionary<string, string>();
                values.Add("row", Convert.ToString(Tozin.BetonRow));
                values.Add("date", Tozin.BetonDate.Replace('-', '/'));
                values.Add("name", Tozin.CustomerName);
                values.Add("plate", Tozin.MachinNumber);
                values.Add("driver_name", Tozin.Driver);
                values.Add("netweight", Convert.ToString(Tozin.NetWeight));
                return (Tozin.CustomerMobile, values);
            });
        }

        /// <summary>
        /// Returns false without opening a context when the sender is not configured. Otherwise it
        /// works in its own context and transaction, and returns true whether or not a message was
        /// actually queued (no ticket or no active template still commits and returns true).
        /// </summary>
        private async Task<bool> InsertSmsAsync(int tozinId, TemplateCategory category, Func<Task<(string? PhoneNumber, Dictionary<string, string> Values)?>> readTicket)
        {
            if (CheckSmsSender())
            {
                var _dbContext = new Data.ApplicationDbContext();
                using var transaction = _dbContext.Database.BeginTransaction();

                try
                {
                    // The reader runs inside the try, so an exception while loading the ticket
                    // also rolls back and is rethrown.
                    var ticket = await readTicket();

                    if (ticket != null)
                    {
                        // Uses the first active template in the weighing's category. With none
                        // active, the weighing gets no message and no error.
                        var smsTemplate = await _dbContext.SmsTemplates.FirstOrDefaultAsync(t =>
                            t.Category == (int)category &&
                            t.TemplateStatus == (int)TemplateStatusEnum.Active);

                        if (smsTemplate != null)
                        {
                            Dictionary<string, string> values = ticket.Value.Values;
                            // Added to the reader's own dictionary, so it becomes one of the
                            // gateway values; Add throws if a reader had already supplied this
                            // key.
                            values.Add("company_name", myCompanyInfo.Name);

                            // JsonParams is what gets sent: RunAsyncSendSMS posts it as the
                            // pattern values together with the template code.
                            string JsonParams = Newtonsoft.Json.JsonConvert.SerializeObject(values);

                            // The readable text is stored with the row but is not part of what
                            // RunAsyncSendSMS selects or posts.
                            string SmsMessage = "بارنامه: " + values["row"] + Environment.NewLine;
                            SmsMessage += "در تاریخ: " + values["date"] + " به نام " + values["name"] + " با شماره پلاک: " + values["plate"] + " ،راننده:" + values["driver_name"] +
                            Environment.NewLine;
                            // Only the special-sale reader supplies product_name and total_price,
                            // so a concrete ticket's text ends after the net weight and goes
                            // straight to the company name.
                            SmsMessage += "خالص " + values["netweight"] + (values.ContainsKey("product_name") ? " ،کالا : " + values["product_name"] : "") + Environment.NewLine;
                            if (values.ContainsKey("total_price"))
                                SmsMessage += "به مبلغ : " + values["total_price"] + " صادر شد" + Environment.NewLine;
                            SmsMessage += values["company_name"] + Environment.NewLine;
                            SmsMessage += "نرم افزار نوا";

                            Models.Sms sms = new Models.Sms()
                            {
                                SmsMessage = SmsMessage,
                                PhoneNumber = ticket.Value.PhoneNumber,
                                JsonParams = JsonParams,
                                PatternCode = smsTemplate.TemplateCode
                            };

                            // The first save gives sms its database Id, which the weighing needs
                            // for the link below.
                            _dbContext.Sms.Add(sms);
                            await _dbContext.SaveChangesAsync();

                            var tozin = await _dbContext.Tozins.FirstOrDefaultAsync(t => t.Id == tozinId);
                            // If the weighing row is missing, the message stays queued but
                            // unlinked.
                            if (tozin != null)
                            {
                                tozin.SmsId = sms.Id;
                            }

                            await _dbContext.SaveChangesAsync();
                        }
                    }

                    // The sms insert and the link commit together, so a failure in the second save
                    // also removes the queued message.
                    transaction.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    // The rethrown exception carries only the message text, not the original type
                    // or stack trace.
                    transaction.Rollback();
                    throw new Exception(ex.Message);
                }
            }
            return false;
        }

        /// <summary>
        /// Runs in two separate transactions: the expiry commits before any sending starts, so
        /// expired rows stay expired even if the send phase later rolls back.
        /// </summary>
        public async Task RunAsyncSendSMS()
        {
            var expiryContext = new Data.ApplicationDbContext();

            using (var expiryTransaction = expiryContext.Database.BeginTransaction())
            {
                try
                {
                    var expiryConnection = expiryContext.Database.GetDbConnection();

                    // A waiting, unsent row becomes status 2 once it is more than 30 minutes old.
                    // A row created 31 minutes before the run is expired; one created 29 minutes
                    // before is still sent in this pass. The syntax (backticks, DATE_SUB, NOW())
                    // is MySQL's.
                    string query = @"UPDATE `sms` SET `SmsStatus` = '2' 
                                                WHERE 
                                                    SentAt IS NULL AND
                                                    SmsStatus = 0 AND
                                                    DATE_SUB( NOW(), INTERVAL 30 MINUTE ) > CreatedAt";

                    // Dapper runs on the context's own connection, and the EF transaction must be
                    // passed explicitly, or the command would run outside it.
                    expiryConnection.Execute(query, transaction: expiryTransaction.GetDbTransaction());

                    expiryTransaction.Commit();
                }
                catch (Exception ex)
                {
                    expiryTransaction.Rollback();
                    throw new Exception(ex.Message);
                }
            }

            var _dbContext = new Data.ApplicationDbContext();
            using var transaction = _dbContext.Database.BeginTransaction();

            try
            {
                var connection = _dbContext.Database.GetDbConnection();
                string FromNumber = SmsSetting.FromNumber;
                string ApiKey = SmsSetting.ApiKey;
                string ServerURL = SmsSetting.ServerURL;

                // Picks up every row still at status 0, newest first. Each one is posted and
                // awaited in turn within one transaction.
                string sql = "SELECT Id,JsonParams,PatternCode,PhoneNumber FROM sms WHERE SmsStatus = 0 ORDER BY CreatedAt DESC";
                var sms = connection.Query<dynamic>(sql, transaction: transaction.GetDbTransaction()).AsList();
                foreach (var item in sms)
                {
                    int SmsId = item.Id;
                    // Turns JsonParams back into the name/value map the template fills in.
                    var dict = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>((string)item.JsonParams);

                    // The body names the pattern, the sender number from settings, the row's
                    // recipient and the values.
                    var req = Newtonsoft.Json.JsonConvert.SerializeObject(new
                    {
                        pattern_code = item.PatternCode,
                        originator = FromNumber,
                        recipient = item.PhoneNumber,
                        values = dict,
                    });

                    // A new client is created and disposed for each message, each with the apikey
                    // header.
                    using (HttpClient client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Add("accept", "*/*");
                        client.DefaultRequestHeaders.Add("apikey", ApiKey);

                        HttpContent content = new StringContent(req, System.Text.Encoding.UTF8, "application/json");

                        // A network exception here jumps to the catch, which rolls back the status
                        // updates already made in this pass, so those rows are still at 0 on the
                        // next run.
                        HttpResponseMessage response = await client.PostAsync(ServerURL, content);
                        string responseBody = await response.Content.ReadAsStringAsync();

                        int SmsStatus;

                        // A message counts as sent only when both the HTTP status is 200 and the
                        // gateway's own body code is 200. Any other combination is recorded as
                        // Failed, with the raw body kept in ResponseProvider; the body is parsed
                        // only for a 200, since an error answer may carry no JSON.
                        if (response.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            ApiResponse apiResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<ApiResponse>(responseBody);
                            if (apiResponse?.code == 200)
                            {
                                SmsStatus = (int)TozinProject.Common.SmsStatus.Sent;

                                DateTime lastDate = DateTime.Now;
                                App.MainWindow_LEDSmSModem.Fill = new SolidColorBrush(Colors.Green);
                                App.MainWindow_LEDSmSModem.ToolTip = "ارسال آخرین پیامک به پنل پیامک انجام شد" + "[" + lastDate.ToString("HH:mm:ss") + "]";
                            }
                            else
                            {
                                SmsStatus = (int)TozinProject.Common.SmsStatus.Failed;
                                App.MainWindow_LEDSmSModem.Fill = new SolidColorBrush(Colors.Red);
                                App.MainWindow_LEDSmSModem.ToolTip = "ارسال پیامک به پنل پیامکی انجام نشد : " + responseBody;
                            }
                        }
                        else
                        {
                            SmsStatus = (int)TozinProject.Common.SmsStatus.Failed;
                            App.MainWindow_LEDSmSModem.Fill = new SolidColorBrush(Colors.Red);
                            App.MainWindow_LEDSmSModem.ToolTip = "ارسال پیامک به پنل پیامکی انجام نشد : " + responseBody;

                        }

                        // SentAt is stamped on failure as well as on success. Failed rows
                        // leave the waiting status 0 for Failed and are not retried on the next pass.
                        string sqlUpdate = @"UPDATE sms SET SmsStatus = @SmsStatus, ResponseProvider = @ResponseProvider, SentAt = NOW() WHERE Id = @Id";
                        // Status is written as a string and the raw body is stored whatever the
                        // outcome; RunAsyncCheckDeliverySMS later reads message_id from that body.
                        connection.Execute(sqlUpdate, new { SmsStatus = SmsStatus.ToString(), ResponseProvider = responseBody, Id = SmsId }, transaction: transaction.GetDbTransaction());
                    }
                }

                // Commits only after every waiting row has been handled.
                transaction.Commit();
            }
            catch (Exception ex)
            {
                // On any failure the LED turns red with the exception text before the rollback and
                // rethrow.
                App.MainWindow_LEDSmSModem.Fill = new SolidColorBrush(Colors.Red);
                App.MainWindow_LEDSmSModem.ToolTip = "Exception : " + ex.Message;

                transaction.Rollback();
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Returns the credit formatted with "N0", which rounds to whole units and groups digits by
        /// the current culture, so 1234567.8 shows as "1,234,568" with comma separators. An
        /// unconfigured sender gives "0" without any request.
        /// </summary>
        public async Task<string> RunAsyncCreditSMSAsync()
        {
            try
            {
                decimal creditAmount = 0;

                if (CheckSmsSender())
                {
                    decimal? _Credit = 0;
                    // The credit and delivery lookups go to the host of ServerURL, the setting that
                    // sending uses.
                    string Url = new Uri(new Uri(SmsSetting.ServerURL), "/api/v1/sms/accounting/credit/show").ToString();

                    using (HttpClient client = new HttpClient())
                    {
                        var ApiKey = SmsSetting.ApiKey;

                        client.DefaultRequestHeaders.Add("accept", "application/json");
                        client.DefaultRequestHeaders.Add("apikey", ApiKey);

                        HttpResponseMessage response = await client.GetAsync(Url);
                        string responseBody = await response.Content.ReadAsStringAsync();
                        ApiResponse_Credit apiResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<ApiResponse_Credit>(responseBody);

                        // A body without a Data object throws here, and the catch rethrows it as a
                        // plain Exception.
                        _Credit = apiResponse.Data.Credit;
                    }

                    creditAmount = Convert.ToDecimal(_Credit);
                    return creditAmount.ToString("N0");
                }

                return creditAmount.ToString("N0");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Looks up the delivery state of one sent row and returns a message to display. When the
        /// gateway answer is a 2, it also stores the price as the row's Cost.
        /// </summary>
        public async Task<string> RunAsyncCheckDeliverySMS(int Id)
        {
            var _dbContext = new Data.ApplicationDbContext();
            using var transaction = _dbContext.Database.BeginTransaction();

            try
            {
                Models.Sms RowSms = _dbContext.Sms.FirstOrDefault(t => t.Id == Id);
                if (RowSms == null)
                {
                    throw new Exception("Sms Id Invalid");
                }

                // This runs before the configuration check, so a row whose ResponseProvider is not
                // a send answer with data throws even when the sender is unconfigured.
                string MessageId = Newtonsoft.Json.JsonConvert.DeserializeObject<ApiResponse>(RowSms.ResponseProvider).data.message_id.ToString();

                // This stays the answer when the sender is unconfigured, the gateway code is not
                // 200, the list has no deliveries, or the status is outside 0 to 4.
                string returned = "خطا در ارسال";

                if (CheckSmsSender())
                {
                    string Url = new Uri(new Uri(SmsSetting.ServerURL), "/api/v1/sms/message/show-recipient/message-id/" + MessageId + "?page=1&per_page=10").ToString();

                    using (HttpClient client = new HttpClient())
                    {
                        var ApiKey = SmsSetting.ApiKey;

                        client.DefaultRequestHeaders.Add("accept", "application/json");
                        client.DefaultRequestHeaders.Add("apikey", ApiKey);

                        HttpResponseMessage response = await client.GetAsync(Url);
                        string responseBody = await response.Content.ReadAsStringAsync();

                        ApiResponseDelivery apiResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<ApiResponseDelivery>(responseBody);

                        if (apiResponse.code == 200)
                        {
                            if (apiResponse.data != null && apiResponse.data.deliveries != null && apiResponse.data.deliveries.Count > 0)
                            {
                                // Only the first delivery in the first page (page 1, 10 per page)
                                // is read.
                                Delivery delivery = apiResponse.data.deliveries[0];

                                switch (delivery.status)
                                {
                                    // Status 2 reports delivery to the recipient and saves the
                                    // price. The save runs inside the transaction and becomes
                                    // permanent at the commit below.
                                    case 2:
                                        returned = " پیامک با موفقیت به " + delivery.recipient + " رسیده. ";
                                        RowSms.Cost = delivery.price;
                                        _dbContext.SaveChanges();
                                        break;
                                    case 1:
                                    case 0:
                                        returned = "منتظر ارسال به تلفن";
                                        break;
                                    case 4:
                                    case 3:
                                        returned = "خطا در ارسال";
                                        break;
                                }
                            }
                        }
                    }
                }

                transaction.Commit();

                return returned;
            }
            catch (Exception ex)
            {
                transaction.Rollback();
                throw new Exception(ex.Message);
            }
        }
    }

    /// <summary>
    /// Shape of the gateway's send answer: code decides Sent versus Failed, and data.message_id is
    /// what the delivery lookup needs.
    /// </summary>
    public class ApiResponse
    {
        public string? status { get; set; }
        public int code { get; set; }
        public string? error_message { get; set; }
        public ResponseData data { get; set; }
    }

    public class ResponseData
    {
        public long message_id { get; set; }
    }

    /// <summary>
    /// Credit answer. The PascalCase names still bind to the gateway's JSON because Newtonsoft
    /// matches property names case-insensitively by default; only Data.Credit is used.
    /// </summary>
    public class ApiResponse_Credit
    {
        public ResponseData_Credit Data { get; set; }
        public string Status { get; set; }
        public int Code { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class ResponseData_Credit
    {
        public decimal Credit { get; set; }
        public decimal Gift { get; set; }
    }

    /// <summary>
    /// Delivery lookup answer. This code reads only code and data.deliveries.
    /// </summary>
    public class ApiResponseDelivery
    {
        public string status { get; set; }
        public int code { get; set; }
        public string message { get; set; }
        public ResponseDataDelivery data { get; set; }
        public MetaDelivery meta { get; set; }
    }

    /// <summary>
    /// Holds the deliveries list for one message; the lookup uses only its first entry.
    /// </summary>
    public class ResponseDataDelivery
    {
        public List<Delivery> deliveries { get; set; }
    }

    /// <summary>
    /// The lookup reads status, recipient and price from this entry; the other fields are mapped
    /// but unused here.
    /// </summary>
    public class Delivery
    {
        public long id { get; set; } // شناسه تحویل پیام
        public long bulk_id { get; set; } // شناسه ارسال گروهی
        public object random_id { get; set; } // شناسه تصادفی
        public string user_id { get; set; } // کاربر ارسال‌کننده
        public string operator_name { get; set; } // نام اپراتور
        public string operator_id { get; set; } // شماره اپراتور
        public int priority { get; set; } // اولویت سرعت
        public string recipient_operator { get; set; } // نام اپراتور گیرنده
        public string send_number { get; set; } // شماره فرستنده
        public string recipient { get; set; } // شماره گیرنده
        public string message { get; set; } // پیام ارسالی
        public DateTime created_at { get; set; } // تاریخ ایجاد رکورد
        public DateTime updated_at { get; set; } // آخرین تغییرات
        public DateTime next_time { get; set; } // زمان استعلام بعدی
        public int step { get; set; } // مرحله تحویل
        public int status { get; set; } // وضعیت ارسال
        public string gateway_status { get; set; } // وضعیت گیت‌وی
        public string self_id { get; set; } // شماره ردیابی
        public string tracking_code { get; set; } // کد پیگیری
        public string gateway_send_status { get; set; } // وضعیت ارسال گیت‌وی
        public int msg_parts { get; set; } // تعداد بخش‌های پیام
        public int is_hidden { get; set; } // مخفی‌سازی پیام
        public decimal price { get; set; } // هزینه ارسال
        public int type { get; set; } // نوع پیامک
        public string charset { get; set; } // کدگذاری متن
    }

    /// <summary>
    /// Paging details of the delivery list; nothing in this code reads them.
    /// </summary>
    public class MetaDelivery
    {
        public int total { get; set; } // تعداد کل
        public int pages { get; set; } // تعداد صفحات
        public int limit { get; set; } // محدودیت هر صفحه
        public int page { get; set; } // شماره صفحه فعلی
    }

}
