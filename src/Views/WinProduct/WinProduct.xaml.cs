/*
 * Creates a new product or edits an existing one in a dialog window; which of the two it does
 * depends on the constructor used. Both constructors first build the fee text box helper, and the
 * edit constructor then fills the fields from the passed product. When the window loads, it opens
 * the database context that the accept handler later uses inside a transaction. Accepting trims
 * the fields, saves them, commits and closes with a true dialog result; a thrown error is shown in
 * a message box instead. Enter and Shift+Enter move focus between fields, and Escape closes the
 * window.
 */
using Microsoft.EntityFrameworkCore.Storage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TozinProject.Data;
using TozinProject.Helpers;
using TozinProject.Models;

namespace TozinProject.Views.WinProduct;


public partial class WinProduct : Window
{
    private enum Mod {Add, Edit }
    /// <summary>
    /// Created in Window_Loaded rather than in a constructor, so BtnAccept_Click depends on the
    /// window having loaded first.
    /// </summary>
    private ApplicationDbContext _dbContext;
    private TextBoxFormatNumberHelper _TxtFee;
    /// <summary>
    /// In Add mode this is a fresh, unsaved Product. In Edit mode it is the caller's product, and
    /// only its Id is used on save to find the row to update.
    /// </summary>
    private Product myProduct;
    private Mod WindowsMod;

    public WinProduct()
    {
        InitializeComponent();
        myAfterInitializeComponent();
        WindowsMod = Mod.Add;
        myProduct = new Product();
    }
    public WinProduct(Product product)
    {
        InitializeComponent();
        // Must run before the fields are filled below, because _TxtFee.setValue needs the helper
        // that this call creates.
        myAfterInitializeComponent();

        myProduct = product;
        WindowsMod = Mod.Edit;

        TxtName.Text = myProduct.Name;
        TxtCode.Text = myProduct.ProductCode;
        _TxtFee.setValue(myProduct.Price);
        TxtExtraCode.Text = myProduct.ExtraCode;
       
    }
    private void myAfterInitializeComponent()
    {
        _TxtFee = new TextBoxFormatNumberHelper(TxtFee, ",", 3, 2);
    }
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        _dbContext = new ApplicationDbContext();

        // تنظیم رنگ پس زمینه
        SetControlBackColorIsFocused setControlBackColorIsFocused = new SetControlBackColorIsFocused();
        setControlBackColorIsFocused.SetControlBackColor(this);

        TxtName.Focus();
        TxtPriceUnit.Text = AppConfiguration.mySetting.TxtMoneyUnit;
    }
    

    private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        var focusedElement = Keyboard.FocusedElement as UIElement;

        switch (e.Key)
        {
            case Key.Enter:

                // اگر فوکوس روی خود دکمه است یا هیچ کنترل خاصی نیست:
                if (focusedElement == null || focusedElement is Button || focusedElement is DataGrid)
                    return; // حرکت فوکوس را به سیستم واگذار می‌کنیم

                if (focusedElement is ListBoxItem)
                {
                    e.Handled = false;
                    return; // واگذار کردن فوکوس به سیستم
                }

                // Shift+Enter walks focus backward and plain Enter walks it forward. The key is
                // marked handled only when the move succeeds.
                if (Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    if (focusedElement.MoveFocus(
                    new TraversalRequest(FocusNavigationDirection.Previous)))
                    {
                        e.Handled = true;
                        return;
                    }

                }
                else
                {
                    if (focusedElement.MoveFocus(
                        new TraversalRequest(FocusNavigationDirection.Next)))
                    {
                        e.Handled = true;
                        return;
                    }
                }

                // When no element accepts focus in that direction, Enter is left unhandled and
                // reaches the focused control.
                break;

            case Key.Escape: // ESC

                this.Close();
              
                break;
        }
    }


   
    private void BtnAccept_Click(object sender, RoutedEventArgs e)
    {
        // Both the insert and the update run in this transaction. If anything throws before
        // Commit, disposing the uncommitted transaction at the end of the using block rolls the
        // work back.
        using (IDbContextTransaction transaction = _dbContext.Database.BeginTransaction())
        {
             Product record;
            try
            {
              
                // Only Add mode requires a name and checks for a repeated name or code.
                if (WindowsMod == Mod.Add)
                {
                    // بررسی لازم  که یک کالا با کد انتخاب شده قبلا ثبت نشده باشد
                    if (TxtName.Text.Length == 0)
                        throw new Exception("ناک کالا را وارد کنید");

                    // The duplicate check compares the trimmed text, the same form that is saved
                    // below, so the unique index on Name is never the one to refuse a repeat. The
                    // code is optional, so an empty code is not compared.
                    record = _dbContext.Products.FirstOrDefault(c => c.Name == TxtName.Text.Trim() || (TxtCode.Text.Trim() != "" && c.ProductCode == TxtCode.Text.Trim()));
                    if (record != null)
                        throw new Exception("نام یا کد کالا تکراری است");


                     record = new Product
                     {
                         Name = TxtName.Text.Trim(),
                         ProductCode = TxtCode.Text.Trim(),
                         Price = _TxtFee.getDecimalValue(),
                         ExtraCode = TxtExtraCode.Text.Trim()
                         
                     };
                    _dbContext.Products.Add(record);
                    _dbContext.SaveChanges();

                }
                else
                {
                    // Finds the row by the original product's Id and overwrites all four fields
                    // with the trimmed text box values.
                    record = _dbContext.Products.FirstOrDefault(c => c.Id == myProduct.Id);
                    record.Name = TxtName.Text.Trim();
                    record.Price = _TxtFee.getDecimalValue();
                    record.ExtraCode = TxtExtraCode.Text.Trim();
                    record.ProductCode = TxtCode.Text.Trim();
                    _dbContext.SaveChanges();

                }


                // Reached only after SaveChanges succeeded, so a failed save never commits.
                transaction.Commit();

                this.DialogResult = true;

                this.Close();
            }
            catch (Exception error)
            {
                // Validation messages and database errors both end up here, and the window stays
                // open so the user can correct the input.
                MessageBox.Show(error.Message);
            }
        }

    }

    private void BtnCancel_Click(object sender, RoutedEventArgs e)
    {
        // مشخص  کردن که کاربر قصد دارد فرم جاری بسته شود
        this.DialogResult = false;

        //بستن فرم چاری
        this.Close();

    }



}
