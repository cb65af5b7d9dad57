/*
 * Records a cash payment to one customer from a chosen cash box account, optionally printing a
 * receipt for it at once. Window_Loaded fills the cash account list and a print menu of receipt
 * reports, then myPayToCustomer validates the amount and creates the financial document through
 * the financial use case, returning the new detail id. BtnAccept_Click only saves, while choosing
 * a receipt saves and then prints using the returned id. The dialog closes with DialogResult true
 * once a payment has been saved, so the opener knows to reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TozinProject.DTOs.Responses;
using TozinProject.Enums;
using TozinProject.Helpers;
using TozinProject.Models;
using TozinProject.Models.Financial;
using TozinProject.Data;
using TozinProject.DTOs.Responses.Financial;
using TozinProject.UseCases.Financial;
using TozinProject.Views.Financial;
using System.Threading.Tasks;

namespace TozinProject.Views.Customer
{
    public partial class PayToCustomer : Window
    {
        private ApplicationDbContext _dbContext;
        /// <summary>
        /// Wraps TxtAmount to format it with comma grouping every 3 digits and no decimals, and is
        /// the only way the amount is read back as a decimal.
        /// </summary>
        private TextBoxFormatNumberHelper _TxtAmountCash;
        private TextBoxFormatNumberHelper _TxtAmountCheck;
        /// <summary>
        /// Set in the constructor and used for the window title and as the customer id of the
        /// payment, so it must not be null.
        /// </summary>
        private DTOs.Responses.Customer.CustomerDTO _Customer;
        public PayToCustomer(DTOs.Responses.Customer.CustomerDTO customer)
        {
            InitializeComponent();
            // Must run after InitializeComponent because it wraps TxtAmount, which exists only
            // after the XAML is loaded.
            myAfterInitializeComponent();
            _Customer = customer;
            this.Title = "پرداخت وجه به : " +  _Customer.Name;
        }
        private void myAfterInitializeComponent()
        {
            _TxtAmountCash = new TextBoxFormatNumberHelper(TxtAmount, ",", 3, 0);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _dbContext = new ApplicationDbContext();
            SetControlBackColorIsFocused ControlBackColorIsFocused = new SetControlBackColorIsFocused();
            ControlBackColorIsFocused.SetControlBackColor(this);
            TxtAmount.Focus();
            var CashAccounts = _dbContext.FinancialAccounts.Where(c => c.AccountType == FinancialAccountType.CashBox).ToList();
            CmbPayAccountCash.ItemsSource = CashAccounts;
            // With exactly one cash box it is preselected; with several the user must choose.
            if (CashAccounts.Count == 1)
            {
                CmbPayAccountCash.SelectedIndex = 0;
            }
            _dbContext.Reports.Where(r => r.GroupName == GroupNameReport.FinancialDetail && r.IsReciept == true).ToList().ForEach(r => { 
                // Only receipt reports of the financial detail group whose file name contains
                // "pay" in any letter case are offered here.
                if (r.FileName.ToLower().Contains("pay")==true)
                {
                    SelbebexDropDownButton.Items.Add(new ListBoxItem { Content = r.Name, Tag = new Action(() => Report_Clicked(r.Id)) });
                }
            });
            // Unlike the customer list's print menu, this dropdown shows the chosen item's text on
            // the button and sizes its list to the button.
            SelbebexDropDownButton.setContentButtonWithListItemText = true;
            SelbebexDropDownButton.setListWidthDropDownButton = true;
            TxtPriceUnit.Text = " " + AppConfiguration.mySetting.TxtMoneyUnit + " ";
        }
        private async void Report_Clicked(Guid reportId)
        {
            int FinancialDetailId = 0;
            try
            {
                // Choosing a receipt first records the payment, then prints it using the id that
                // comes back. If printing throws, the payment is already saved, so the message is
                // shown and the dialog closes, and the payment cannot be recorded a second time.
                FinancialDetailId = await myPayToCustomer();
                // The receipt query takes a list of detail ids, so the single new id is wrapped in
                // one.
                var myArrayListId = new List<int>();
                myArrayListId.Add(FinancialDetailId);
                var financialDetail = new FinancialDetailList();
                var queryDto = await financialDetail.CustomerRecieptPrintQuery(myArrayListId);
                
                ReportHelper reportHelper = new ReportHelper();
                var ds = reportHelper.GenerateDsReport<FinancialDetailDTO>(queryDto, new FinancialDetailDTO() { });
                reportHelper.StartWinFormsReportApp(ds, false, reportId);

                this.DialogResult = true;
                this.Close();
            }
            catch (Exception ex)
            {                
                MessageBox.Show(ex.Message);
                if (FinancialDetailId != 0)
                {
                    this.DialogResult = true;
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Enter moves focus to the next control like Tab, and Shift+Enter to the previous one;
        /// buttons and the data grid keep Enter for themselves.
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
                        e.Handled = false;  // اجازه بده ListBox متن رو بخونه
                        break;
                    }
                    else if (Keyboard.Modifiers == ModifierKeys.Shift)
                    {
                        // پرش به کنترل قبلی
                        if (!focused.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous)))
                            break;
                        e.Handled = true;
                    }
                    else if (focused.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next)) == false)
                        break;
                    // Enter is marked handled only when focus actually moved; at the end of the
                    // tab order it passes through unchanged.
                    e.Handled = true;
                    break;
                case Key.Escape:
                    // Closing without setting DialogResult makes ShowDialog return false, so the
                    // opener does not reload.
                    this.Close();
                    break;
            }
        }

        private async void BtnAccept_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await myPayToCustomer();
                this.DialogResult = true;
                this.Close();
            }
            catch (Exception ex)
            {
                // A failed save, including a zero amount, shows the message and keeps the dialog
                // open for correction.
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Returns the id of the created financial detail; any amount of zero, including an empty
        /// box, throws instead, and callers show that message.
        /// </summary>
        private async Task<int> myPayToCustomer()
        {
            CreateFinancialDocument ucFinancialDocument = new CreateFinancialDocument();
            if (_TxtAmountCash.getDecimalValue() != 0)
            {                
                var date = FinancialDetailDate.getMiladiDateTime();
                var userId = Properties.Settings.Default.CurrentUserId;

                // The account id comes from the combo's SelectedValue and the date from the date
                // picker converted to the Gregorian calendar.
                return await ucFinancialDocument.PayToCustomer(_Customer.Id, Convert.ToInt32(CmbPayAccountCash.SelectedValue), _TxtAmountCash.getDecimalValue(), date, TxtComment.Text, userId);
            }
            throw new Exception("مبلغ را نباید خالی یا صفر وارد کنید");
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // False tells the opener that nothing was recorded.
            this.DialogResult = false;
            this.Close();
        }

        private void CmbPayAccountCash_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void TxtComment_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+Down inserts a line break at the caret instead of Enter, because Enter is used
            // to move focus.
            if (e.Key == Key.Down && Keyboard.Modifiers == ModifierKeys.Control)
            {
                int caretIndex = TxtComment.CaretIndex;
                TxtComment.Text = TxtComment.Text.Insert(caretIndex, Environment.NewLine);
                // The caret is moved past the inserted break; with the caret at 5 and the
                // two-character Windows newline it ends at 7.
                TxtComment.CaretIndex = caretIndex + Environment.NewLine.Length;
                e.Handled = true;
            }
        }
    }
}
