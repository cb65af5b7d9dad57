/*
 * Records a payment received from one customer, split across up to three forms: a check, cash into
 * a cash-box account, and a card-to-card transfer to another customer. On load the window fills
 * the account combos with cash-box accounts and the counterpart combo with customers, and offers
 * receipt reports as print entries. The accept button and each report entry both call
 * ReceiveCustomerCash. It validates the amounts, books each nonzero one through
 * CreateFinancialDocument and passes the returned group id on to the next booking. The created
 * detail ids end up in _financialDetailIds, and a report entry prints from them. The remaining
 * handlers drive Enter-key navigation, focus on tab switches and dash-grouped card-number display.
 */
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System.ComponentModel.Design;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using TozinProject.Controls;
using TozinProject.Data;
using TozinProject.DTOs.Responses.Customer;
using TozinProject.DTOs.Responses.Financial;
using TozinProject.Enums;
using TozinProject.Helpers;
using TozinProject.Models.Financial;
using TozinProject.Properties;
using TozinProject.UseCases.Customer;
using TozinProject.UseCases.Financial;
using TozinProject.Views.Financial;
using System;
using System.Collections.Generic;

using System.Threading.Tasks;
using System.Windows.Media;
using FinancialAccount = TozinProject.Models.Financial.FinancialAccount;

namespace TozinProject.Views.Customer
{
    /// <summary>
    /// Interaction logic for ReceiveCustomer.xaml
    /// </summary>
    public partial class ReceiveCustomer : Window
    {
        /// <summary>
        /// Created in Window_Loaded and used there for the account and report queries, so it is
        /// null before the window has loaded.
        /// </summary>
        ApplicationDbContext _dbContext;
        /// <summary>
        /// These three helpers format their text boxes with a comma every three digits, and
        /// getDecimalValue reads each amount back as a number.
        /// </summary>
        TextBoxFormatNumberHelper _TxtAmountCash;
        TextBoxFormatNumberHelper _TxtAmountCheck;
        TextBoxFormatNumberHelper _TxtAmountCardToCard;
        CustomerDTO _Customer;
        /// <summary>
        /// Public so the caller can read the ids booked by the last successful ReceiveCustomerCash
        /// after the dialog closes with DialogResult true.
        /// </summary>
        public List<int> _financialDetailIds;
        /// <summary>
        /// Starts as the caller's group id and is replaced by the GroupId each booking returns, so
        /// all entries of one receipt share a group that the caller can read afterwards.
        /// </summary>
        public int? _GroupId = null;
        public ReceiveCustomer(CustomerDTO customer, int? groupId)
        {
            InitializeComponent();
            // The helpers wrap text boxes that exist only after InitializeComponent has run.
            myAfterInitializeComponent();
            _Customer = customer;
            // _Customer is dereferenced here, so a null customer fails in the constructor.
            Title = "دریافت وجه از : " + _Customer.Name;
            _GroupId = groupId;
        }
        private void myAfterInitializeComponent()
        {
            _TxtAmountCash = new TextBoxFormatNumberHelper(TxtAmountCash, ",", 3);
            _TxtAmountCheck = new TextBoxFormatNumberHelper(TxtAmountCheck, ",", 3);
            _TxtAmountCardToCard = new TextBoxFormatNumberHelper(TxtAmountCardToCard, ",", 3);
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _dbContext = new ApplicationDbContext();

            TxtAmountCash.Focus();

            // Only cash-box accounts are offered, and the same list backs both the cash combo and
            // the check combo.
            var cashAccounts = await _dbContext.FinancialAccounts.Where(c => c.AccountType == FinancialAccountType.CashBox).ToListAsync();

            CmbReceiverAccountCash.ItemsSource = cashAccounts;
            CmbReceiverAccountCheck.ItemsSource = cashAccounts;

            // An account is preselected only for cash and only when exactly one exists; in every
            // other case the user must choose.
            if (cashAccounts.Count == 1)
            {
                CmbReceiverAccountCash.SelectedIndex = 0;
            }

            UseCases.Customer.Customer Customer_obj = new UseCases.Customer.Customer();
            // Lists normal and temporary customers as possible recipients of the card-to-card
            // transfer.
            await Customer_obj.FillCmbCustomer(CmbCustomerCardToCard, CustomerType.NormalAndTemporary);

            var reports = await _dbContext.Reports.Where(r => r.GroupName == GroupNameReport.FinancialDetail && r.IsReciept == true)
                 .ToListAsync();
            // Only receipt reports whose file name contains "receive", case-insensitively, become
            // entries. Each Tag carries an Action bound to that report's own Id, captured
            // separately on each iteration.
            reports.ForEach(r =>
            {
                if (r.FileName.ToLower().Contains("receive"))
                {
                    SelbebexDropDownButton.Items.Add(new ListBoxItem { Content = r.Name, Tag = new Action(() => Report_Clicked(r.Id)) });
                }

            });
            SelbebexDropDownButton.setContentButtonWithListItemText = true;
            SelbebexDropDownButton.setListWidthDropDownButton = true;

            // All three amount fields show the configured money unit padded with a space on each
            // side.
            TxtPriceUnit.Text = " " + AppConfiguration.mySetting.TxtMoneyUnit + " ";
            TxtPriceUnit1.Text = " " + AppConfiguration.mySetting.TxtMoneyUnit + " ";
            TxtPriceUnit2.Text = " " + AppConfiguration.mySetting.TxtMoneyUnit + " ";

        }
        /// <summary>
        /// An async void handler, so every failure must be caught here; an exception escaping it
        /// would not return to any caller.
        /// </summary>
        private async void Report_Clicked(Guid reportId)
        {
            try
            {
                // The amounts are booked first; the report is built from the ids that booking
                // returns. If booking throws, nothing is printed and the dialog stays open; if
                // only printing throws, the dialog still closes, so the booked amounts cannot be
                // booked a second time.
                _financialDetailIds = await ReceiveCustomerCash();
                FinancialDetailList FinancialDetailList_obj = new FinancialDetailList();
                // Reloads the just-booked details by their ids, so the printout shows what was
                // actually stored.
                List<FinancialDetailDTO> results = await FinancialDetailList_obj.CustomerRecieptPrintQuery(_financialDetailIds);
                ReportHelper _reportHelper = new ReportHelper();
                // An empty FinancialDetailDTO is passed alongside the results, so the DataSet is
                // built even when the result list is empty.
                DataSet ds = _reportHelper.GenerateDsReport(results, new FinancialDetailDTO());
                _reportHelper.StartWinFormsReportApp(ds, false, reportId);

                this.DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                if (_financialDetailIds != null)
                {
                    this.DialogResult = true;
                    Close();
                }
            }
        }
        /// <summary>
        /// Escape cancels the dialog, and Enter moves focus like Tab while Shift+Enter moves it
        /// back. Buttons and DataGrids keep their own Enter behaviour, and on a ListBoxItem Enter
        /// is left unhandled so a dropdown entry can still be chosen.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var focusedElement = Keyboard.FocusedElement as UIElement;

            switch (e.Key)
            {
                case Key.Escape:
                    this.DialogResult = false;
                    this.Close();
                    break;
                case Key.Enter:
                    if (focusedElement == null || focusedElement is System.Windows.Controls.Button || focusedElement is DataGrid)
                        return;
                    else if (focusedElement is ListBoxItem)
                    {
                        e.Handled = false;
                        return;
                    }

                    // The test is for Shift alone, so Ctrl+Shift+Enter moves forward.
                    if (Keyboard.Modifiers == ModifierKeys.Shift)
                    {
                        if (focusedElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous)))
                            e.Handled = true;
                    }
                    else
                    {
                        // The key is marked handled only when focus actually moved, so at the end
                        // of the tab order Enter reaches the focused control.
                        if (focusedElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next)))
                            e.Handled = true;
                    }
                    break;
            }
        }
        /// <summary>
        /// On failure the message is shown and the dialog stays open with its values, so the user
        /// can correct them and press again.
        /// </summary>
        private async void BtnAccept_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _financialDetailIds = await ReceiveCustomerCash();

                this.DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Returns the created ids in booking order: check, then cash, then card-to-card. Each
        /// booking after the check is dated one second later than the previous one, so the entries
        /// of one receipt sort distinctly. For example, with a date of 10:00:00 and all three
        /// amounts, they get 10:00:00, 10:00:01 and 10:00:02, while cash alone gets 10:00:01.
        /// </summary>
        async Task<List<int>> ReceiveCustomerCash()
        {
            int _user_id = Settings.Default.CurrentUserId;
            List<int> financialDetailIds = new List<int>();

            // Each amount may be zero on its own, but at least one must be nonzero.
            if (_TxtAmountCash.getDecimalValue() == 0 && _TxtAmountCheck.getDecimalValue() == 0  && _TxtAmountCardToCard.getDecimalValue() == 0)
            {
                throw new Exception("مبلغ را نباید خالی یا صفر وارد کنید");
            }

            // The cash account and the card-to-card counterpart are checked before anything is
            // booked, so a refused receipt leaves no earlier entry behind to be booked again on
            // retry.
            if (_TxtAmountCash.getDecimalValue() != 0 && CmbReceiverAccountCash.SelectedValue == null)
                throw new Exception("حساب دریافت کننده را مشخص کنید");
            // Read once and reused below, where its Id names the card-to-card recipient.
            var selected = CmbCustomerCardToCard.SelectedItem();
            if (_TxtAmountCardToCard.getDecimalValue() != 0 && selected == null)
                throw new Exception("لطفا یک طرف حساب را که پول به آن کارت به کارت شده را انتخاب کنید");

            DateTime currentDateTime = FinancialDetailDate.getMiladiDateTime();
            CreateFinancialDocument CreateFinancialDocument_obj = new CreateFinancialDocument();

            string json = null;


            if (_TxtAmountCheck.getDecimalValue() != 0)
            {
                // The check details are stored twice: as indented JSON for structured reading and
                // as a readable multi-line Persian description.
                var jsonObj = new { PaymentType = "Check", CheckDate = TxtCheckDate.getShamsiDateString(), CheckSerialNumber = TxtSerial.Text.Trim(), BankName = TxtBankName.Text.Trim(), BranchName = TxtBranch.Text.Trim(), DarVajh = TxtDarVajh.Text.Trim(), BabatDariaft = TxtBabat.Text.Trim() };

                var Description = "پرداخت به : " + CmbReceiverAccountCheck.Text + Environment.NewLine +
                    $"یک فقره چک به مبلغ {_TxtAmountCheck.getDecimalValue()} به تاریخ {TxtCheckDate.getShamsiDateString()}  " + Environment.NewLine +
                       $"و به شماره سریال {TxtSerial.Text.Trim()} از بانک {TxtBankName.Text.Trim()} شعبه {TxtBranch.Text.Trim()} در وجه {TxtDarVajh.Text.Trim()} " + Environment.NewLine +
                       $"بابت : {TxtBabat.Text.Trim()}";


                json = JsonConvert.SerializeObject(jsonObj, Formatting.Indented);

                // The first booking passes the caller's group id, which may be null; the returned
                // GroupId then links the later bookings.
                var result = await CreateFinancialDocument_obj.ReceiveCustomerCash(
                              _Customer.Id,
                              Convert.ToInt32(CmbReceiverAccountCheck.SelectedValue),
                              _TxtAmountCheck.getDecimalValue(),
                              currentDateTime,
                              Description,
                              json,
                              _user_id,
                              _GroupId
                              );
                // If a later booking throws, this one has already been stored and _GroupId keeps
                // its group.
                _GroupId = result.GroupId;
                financialDetailIds.AddRange(result.FinancialDetailIds);
            }

            if (_TxtAmountCash.getDecimalValue() != 0)
            {
                currentDateTime = currentDateTime.AddSeconds(1);

                // Cash bookings carry the free comment as their description and no JSON payload.
                var result = await CreateFinancialDocument_obj.ReceiveCustomerCash(
                              _Customer.Id,
                              Convert.ToInt32(CmbReceiverAccountCash.SelectedValue),
                              _TxtAmountCash.getDecimalValue(),
                              currentDateTime,
                              TxtComment.Text,
                              null,
                              _user_id,
                              _GroupId
                              );
                _GroupId = result.GroupId;
                financialDetailIds.AddRange(result.FinancialDetailIds);
            }

            if(_TxtAmountCardToCard.getDecimalValue() != 0)
            {
                currentDateTime = currentDateTime.AddSeconds(1);
                ReturnedAddFinancialDetailDTO result = await CreateFinancialDocument_obj.ReceiveCustomerCashCardToCard(
                    _Customer.Id,
                    selected.Id,
                    TxtDepositorCardNumber.Text.Replace("-",""),
                    _TxtAmountCardToCard.getDecimalValue(),
                    currentDateTime,
                    TxtCommentCardToCard.Text,
                    _user_id,
                    _GroupId
                    );
                _GroupId = result.GroupId;
                financialDetailIds.AddRange(result.FinancialDetailIds);
            }

            return financialDetailIds;
        }

        /// <summary>
        /// Closing with DialogResult false tells the caller that nothing was booked in this dialog.
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// On a tab's first activation its Tag is set to 1, so SetControlBackColor is queued only
        /// once per tab. A tab whose Tag is already set in markup never gets it. Focus is moved at
        /// ContextIdle priority so the new tab's content exists in the visual tree before it is
        /// searched.
        /// </summary>
        private void myTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is TabControl tabControl && tabControl.SelectedItem is TabItem selectedTab)
            {
                // بررسی اینکه آیا این تب برای بار اول فعال شده یا نه
                if (selectedTab.Tag == null)
                {
                    selectedTab.Tag = 1; // مشخص کردن اینکه این تب قبلاً یک بار اول فعال شده

                    var BackFocuse = new SetControlBackColorIsFocused();
                    // اجرای SetControlBackColor
                    Dispatcher.InvokeAsync(() => BackFocuse.SetControlBackColor(this));

                }

                // تأخیر برای واگذاری فوکوس
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    var firstControl = FindFirstFocusableControl(selectedTab);
                    if (firstControl != null)
                    {
                        firstControl.Focus();
                    }
                }), DispatcherPriority.ContextIdle);



            }
            
          
       



        }
        /// <summary>
        /// Searches depth-first in visual-tree order and tests each child before its descendants.
        /// It returns the first element that is both focusable and enabled, or null when none is
        /// found.
        /// </summary>
        private IInputElement FindFirstFocusableControl(DependencyObject parent)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is UIElement element && element.Focusable && element.IsEnabled)
                {
                    return element;
                }

                var result = FindFirstFocusableControl(child);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }



        private void CmbReceiverAccountCash_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void CmbReceiverAccountCheck_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Ctrl+Down is the way to break a line here, because the window's PreviewKeyDown turns
        /// Enter into a focus move.
        /// </summary>
        private void TxtComment_PreviewKeyDown(object sender, KeyEventArgs e)
        {
             

            // تشخیص Ctrl + Down
            if (e.Key == Key.Down && Keyboard.Modifiers == ModifierKeys.Control)
            {
                // محل مکان نما
                int caretIndex = TxtComment.CaretIndex;

                // افزودن کاراکتر خط جدید در محل مکان نما
                TxtComment.Text = TxtComment.Text.Insert(caretIndex, Environment.NewLine);

                // قرار دادن مکان نما بعد از کاراکتر جدید
                TxtComment.CaretIndex = caretIndex + Environment.NewLine.Length;

                e.Handled = true; // جلوگیری از رفتار پیش‌فرض
            }
           

        }

        /// <summary>
        /// Same Ctrl+Down line break as the cash comment box, for the card-to-card comment.
        /// </summary>
        private void TxtCommentCardToCard_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // تشخیص Ctrl + Down
            if (e.Key == Key.Down && Keyboard.Modifiers == ModifierKeys.Control)
            {
                // محل مکان نما
                int caretIndex = TxtCommentCardToCard.CaretIndex;

                // افزودن کاراکتر خط جدید در محل مکان نما
                TxtCommentCardToCard.Text = TxtCommentCardToCard.Text.Insert(caretIndex, Environment.NewLine);

                // قرار دادن مکان نما بعد از کاراکتر جدید
                TxtCommentCardToCard.CaretIndex = caretIndex + Environment.NewLine.Length;

                e.Handled = true; // جلوگیری از رفتار پیش‌فرض
            }

        }

        /// <summary>
        /// Rejects any typed text that contains a non-digit. Pasted text does not pass through this
        /// handler, which is why TextChanged filters as well.
        /// </summary>
        private void TxtDepositorCardNumber_PreviewTextInput(
            object sender,
            TextCompositionEventArgs e)
        {
            // فقط اعداد قبول
            e.Handled = !e.Text.All(char.IsDigit);
        }

        /// <summary>
        /// Keeps at most 16 digits, grouped in fours with dashes. For example, typing 12345 gives
        /// (5+3)/4 = 2 groups and shows "1234-5". The handler detaches itself while it sets Text,
        /// because that assignment raises TextChanged again. The caret always moves to the end,
        /// even after an edit in the middle.
        /// </summary>
        private void TxtDepositorCardNumber_TextChanged(
            object sender,
            TextChangedEventArgs e)
        {
            var tb = (TextBox)sender;

            // جلوگیری از لوپ بی‌نهایت
            tb.TextChanged -= TxtDepositorCardNumber_TextChanged;

            // فقط رقم‌ها را جدا کن
            string digits = new string(tb.Text.Where(char.IsDigit).ToArray());

            // محدودتر از ۱۶ رقم
            if (digits.Length > 16)
                digits = digits.Substring(0, 16);

            // گروه‌بندی ۴‌تاییِ‌–
            var parts = Enumerable.Range(0, (digits.Length + 3) / 4)
                                  .Select(i => digits.Substring(
                                      i * 4,
                                      Math.Min(4, digits.Length - i * 4)));

            // تنظیم متن جدید
            tb.Text = string.Join("-", parts);

            // موقعیت مکاننما در آخر
            tb.CaretIndex = tb.Text.Length;

            // بازگذاری هندلر
            tb.TextChanged += TxtDepositorCardNumber_TextChanged;
        }

        /// <summary>
        /// On leaving the recipient combo, shows that customer's bank card number with the same
        /// 16-digit, four-per-group formatting as the depositor field.
        /// </summary>
        private void CmbCustomerCardToCard_LostFocus(object sender, RoutedEventArgs e)
        {
            var selectedItem = CmbCustomerCardToCard.SelectedItem();
            if (selectedItem != null && selectedItem.BankCardNumber!= null)
            {
                var text = (string)selectedItem.BankCardNumber;

                // فقط رقم‌ها را جدا کن
                string digits = new string(text.Where(char.IsDigit).ToArray());

                // محدودتر از ۱۶ رقم
                if (digits.Length > 16)
                    digits = digits.Substring(0, 16);

                // گروه‌بندی ۴‌تاییِ‌–
                var parts = Enumerable.Range(0, (digits.Length + 3) / 4)
                                      .Select(i => digits.Substring(
                                          i * 4,
                                          Math.Min(4, digits.Length - i * 4)));

                // تنظیم متن جدید
                LblRecipientCardNumber.Text = string.Join("-", parts);

            }
            else
            {
                // Cleared when no recipient is selected or the recipient has no card number, so no
                // stale number from an earlier choice stays visible.
                LblRecipientCardNumber.Text = "" ;
            }
        }
    }
}
