/*
 * A window that either creates a customer or edits the one passed in, and picks the use-case call
 * from the mode its constructor sets. Both constructors run InitializeComponent and then
 * myAfterInitializeComponent, and the edit constructor then copies the customer into the controls.
 * Accept builds one DTO from the controls, calls InsertCustomer or EditCustomer, and closes with
 * DialogResult true. Any exception is shown in a message box and leaves the window open. Cancel
 * and Escape close it with DialogResult false.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TozinProject.DTOs.Requests.Customer;
using TozinProject.Enums;
using TozinProject.Extensions;
using TozinProject.Helpers;

namespace TozinProject.Views.Customer;

/// <summary>
/// Adds a customer, or edits the given one, through the customer use case.
/// </summary>
public partial class WinCustomer : Window
{
    /// <summary>
    /// myCustomer is set only in Edit mode and stays null in Add mode, which BtnAccept_Click allows
    /// for with myCustomer?.UId.
    /// </summary>
    private enum Mod { Add, Edit }
    private Mod WindowsMod;
    private Models.Customer myCustomer;
    private TextBoxFormatNumberHelper _TxtCredit;

    public WinCustomer()
    {
        InitializeComponent();
        myAfterInitializeComponent();
        WindowsMod = Mod.Add;
        ChkCustomerStatus.IsChecked = true;
        // New customers start out active and of the Normal type.
        CmbCustomerType.SelectedValue = CustomerType.Normal;
    }
    public WinCustomer(Models.Customer customer)
    {
        InitializeComponent();
        // This must run before _TxtCredit.setValue below, because it creates _TxtCredit.
        myAfterInitializeComponent();
        WindowsMod = Mod.Edit;
        myCustomer = customer;
        Title = "ویرایش طرف حساب " + myCustomer.Name;

        TxtName.Text = myCustomer.Name;
        TxtCustomerCode.Text = myCustomer.CustomerCode;
        TxtMobile.Text = myCustomer.Mobile;
        TxtNationalCode.Text = myCustomer.NationalCode;
        TxtPhone.Text = myCustomer.Phone;
        TxtPhone2.Text = myCustomer.Phone2;
        TxtFax.Text = myCustomer.Fax;
        _TxtCredit.setValue(myCustomer.Credit);
        TxtAddress.Text = myCustomer.Address;
        TxtBankCardNumber.Text = myCustomer.BankCardNumber;
        TxtExtraCode.Text = myCustomer.ExtraCode;
        CmbCustomerType.SelectedValue = myCustomer.CustomerType;
        // CustomerStatus is an int, and only 1 checks the box. For IsSendSms only a true value
        // checks it.
        ChkCustomerStatus.IsChecked = myCustomer.CustomerStatus == 1;
        ChkIsSendSms.IsChecked = myCustomer.IsSendSms == true;
    }
    /// <summary>
    /// Wraps TxtCredit in the number helper that the edit constructor and Accept use for Credit. It
    /// also fills the type combo with one item per CustomerType, pairing the display name with the
    /// enum value.
    /// </summary>
    private void myAfterInitializeComponent()
    {
        _TxtCredit = new TextBoxFormatNumberHelper(TxtCredit, ",", 3, 0);
        CmbCustomerType.ItemsSource = Enum.GetValues<CustomerType>().Select(t => new { Name = t.GetDisplayName(), Value = t }).ToList();
    }
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        // Sets up the focus background colours before the first field gets focus.
        SetControlBackColorIsFocused setControlBackColorIsFocused = new SetControlBackColorIsFocused();
        setControlBackColorIsFocused.SetControlBackColor(this);
        TxtName.Focus();
    }
    /// <summary>
    /// Enter moves to the next field and Shift+Enter back, except on buttons; Escape cancels.
    /// </summary>
    private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        var focusedElement = Keyboard.FocusedElement as UIElement;
        switch (e.Key)
        {
            case Key.Enter:
                // Enter on a button or list item is left alone, so it still activates that
                // control. With nothing focused, Enter does nothing here.
                if (focusedElement == null || focusedElement is Button || focusedElement is ListBoxItem)
                    return;
                var direction = Keyboard.Modifiers == ModifierKeys.Shift ? FocusNavigationDirection.Previous : FocusNavigationDirection.Next;
                // Handled is set only when focus actually moved, so at the end of the tab order
                // Enter reaches the focused control.
                if (focusedElement.MoveFocus(new TraversalRequest(direction)))
                    e.Handled = true;
                break;
            case Key.Escape:
                // Escape closes at once, without a confirmation.
                this.DialogResult = false;
                this.Close();
                break;
        }
    }
    private void BtnAccept_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Text boxes give "" rather than null, which the use case trims. The edit DTO adds
            // nothing to the create DTO, so one model serves both; only an edit reads its UId.
            var model = new CustomerForEditDTO
            {
                UId = myCustomer?.UId ?? Guid.Empty,
                Name = TxtName.Text,
                CustomerCode = TxtCustomerCode.Text,
                Mobile = TxtMobile.Text,
                NationalCode = TxtNationalCode.Text,
                Phone = TxtPhone.Text,
                Phone2 = TxtPhone2.Text,
                Fax = TxtFax.Text,
                Credit = _TxtCredit.getDecimalValue(),
                Address = TxtAddress.Text,
                BankCardNumber = TxtBankCardNumber.Text,
                ExtraCode = TxtExtraCode.Text,
                CustomerType = (CustomerType)CmbCustomerType.SelectedValue,
                CustomerStatus = ChkCustomerStatus.IsChecked == true ? 1 : 0,
                IsSendSms = ChkIsSendSms.IsChecked == true,
            };
            // A new use case object is made on each click.
            UseCases.Customer.Customer ucCustomer = new UseCases.Customer.Customer();
            if (WindowsMod == Mod.Add)
                ucCustomer.InsertCustomer(model);
            else
                ucCustomer.EditCustomer(model);
            // These lines are reached only after the use case call returns. A throw skips them, so
            // the window stays open for correction.
            this.DialogResult = true;
            this.Close();
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
        }
    }
    private void BtnCancel_Click(object sender, RoutedEventArgs e)
    {
        this.DialogResult = false;
        this.Close();
    }
}
