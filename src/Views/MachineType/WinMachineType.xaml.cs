/*
 * A dialog that adds a new machine type or edits an existing one, depending on which constructor
 * runs. Both constructors build the number-formatting helpers for the price, weight and volume
 * boxes, and the edit constructor also fills the fields from the given entity. The database
 * context is created only in Window_Loaded, so the accept handler relies on the window having
 * loaded first. On accept, the inputs are saved inside a transaction and DialogResult is set to
 * true, while errors are shown in a message box and leave the dialog open.
 */
using System;
using Microsoft.EntityFrameworkCore;
using TozinProject.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TozinProject.Helpers;
using TozinProject.Models;
using System.Linq;

namespace TozinProject.Views.MachineType;

public partial class WinMachineType : Window
{
    /// <summary>
    /// Add inserts a new row after a duplicate check, and Edit updates the row whose Id matches the
    /// entity passed to the edit constructor.
    /// </summary>
    private enum Mod { Add, Edit }
    private Mod WindowsMod;
    private ApplicationDbContext? _dbContext;
    private TextBoxFormatNumberHelper _TxtPrice;
    private TextBoxFormatNumberHelper _TxtEmptyMax;
    private TextBoxFormatNumberHelper _TxtFullMax;
    private TextBoxFormatNumberHelper _TxtMetrajBeton;
    private Models.MachineType myMachineType;
    public WinMachineType()
    {
        InitializeComponent();
        myAfterInitializeComponent();
        WindowsMod = Mod.Add;

    }
    public WinMachineType(Models.MachineType machineType)
    {
        InitializeComponent();
        // This must follow InitializeComponent because the helpers wrap text boxes it creates, and
        // it must precede the setValue calls below, which use those helpers.
        myAfterInitializeComponent();
        WindowsMod = Mod.Edit;
        myMachineType = machineType;
        TxtMachineTypeName.Text = myMachineType.Name;
        TxtMachineTypeCode.Text = myMachineType.Code;
        _TxtPrice.setValue(myMachineType.Price);
        _TxtEmptyMax.setValue(myMachineType.MaxEmptyWeight);
        _TxtFullMax.setValue(myMachineType.MaxFullWeight);
        _TxtMetrajBeton.setValue(myMachineType.MinBetonVolume);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        // There is one context per window, so the lookup and the save in BtnAccept_Click share it.
        _dbContext = new ApplicationDbContext();
        SetControlBackColorIsFocused setControlBackColor = new SetControlBackColorIsFocused();
        setControlBackColor.SetControlBackColor(this);
        TxtMachineTypeName.Focus();
        // The units are padded with spaces to set them apart from the numbers, and the concrete
        // volume box gets no unit label.
        TxtPriceUnit.Text = " " + AppConfiguration.mySetting.TxtMoneyUnit + " ";
        TxtEmptyMaxUnit.Text = " " + AppConfiguration.mySetting.TxtUnit + " ";
        TxtFullMaxUnit.Text = " " + AppConfiguration.mySetting.TxtUnit + " ";
    }
    /// <summary>
    /// Each helper is bound to one text box, and the code writes and reads that box's decimal value
    /// only through it.
    /// </summary>
    private void myAfterInitializeComponent()
    {
        _TxtPrice = new TextBoxFormatNumberHelper(TxtPrice, ",", 3, 0);
        _TxtEmptyMax = new TextBoxFormatNumberHelper(TxtEmptyMax, "'", 3, 0);
        _TxtFullMax = new TextBoxFormatNumberHelper(TxtFullMax, "'", 3, 0);
        _TxtMetrajBeton = new TextBoxFormatNumberHelper(TxtMetrajBeton, "'", 3, 0);
    }
    private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        UIElement focusedControl = Keyboard.FocusedElement as UIElement;
        switch (e.Key)
        {
            case Key.Enter:
                // Enter is left alone on buttons and data grids so that they keep their own Enter
                // behaviour.
                if (focusedControl is not null && focusedControl is not Button && focusedControl is not DataGrid)
                {
                    if (focusedControl is ListBoxItem)
                    {
                        e.Handled = false; // Do nothing
                    }
                    else
                    {
                        if (Keyboard.Modifiers == ModifierKeys.Shift) // easy to focus in next controls with Enter
                        {
                            // Handled is set only when the move succeeds, so when there is no
                            // control to move to, Enter passes through as usual.
                            if (focusedControl.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous)))
                                e.Handled = true;
                        }
                        else
                        {
                            if (focusedControl.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next)))
                                e.Handled = true;
                        }
                    }
                }
                break;
            case Key.Escape:
                // Escape goes through the same confirmation as the Cancel button.
                CloseWin();
                break;
            default:
                break;
        }
    }
    private void CloseWin()
    {
        // Yes is the default button, so pressing Enter on this prompt closes the window.
        MessageBoxResult result = System.Windows.MessageBox.Show("آیا از بستن فرم مطمئن هستید؟", "تایید عملیات", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
        if (result == MessageBoxResult.Yes)
        {
            this.Close();
        }
    }

    private void BtnAccept_Click(object sender, RoutedEventArgs e)
    {
        // If any step throws, the transaction is disposed without Commit, and EF Core rolls it
        // back.
        using (var transaction = _dbContext.Database.BeginTransaction())
        {
            try
            {
                Models.MachineType MachineType;
                if (WindowsMod == Mod.Add)
                {
                    //validation
                    if (TxtMachineTypeName.Text.Length == 0)
                    {
                        throw new Exception("نام کالا را وارد کنید");
                    }
                    // Matches on name or code, so an add is rejected if either one already exists;
                    // the code is optional, so an empty code is not compared.
                    MachineType = _dbContext.MachineTypes.FirstOrDefault(c => (c.Name == TxtMachineTypeName.Text ||
                        (TxtMachineTypeCode.Text != "" && c.Code == TxtMachineTypeCode.Text)
                        ));
                        
                    if (MachineType is not null)
                    {
                        throw new Exception("نام یا کد نوع ماشین تکراری است");
                    }
                    //Save
                    MachineType = new Models.MachineType()
                    {
                        Name = TxtMachineTypeName.Text,
                        Code = TxtMachineTypeCode.Text,
                        Price = _TxtPrice.getDecimalValue(),
                        MaxEmptyWeight = _TxtEmptyMax.getDecimalValue(),
                        MaxFullWeight = _TxtFullMax.getDecimalValue(),
                        MinBetonVolume = _TxtMetrajBeton.getDecimalValue()
                    };
                    _dbContext.MachineTypes.Add(MachineType);
                    _dbContext.SaveChanges();
                }
                else
                {
                    // The row is reloaded through this window's context and every field is copied
                    // over it, so change tracking turns the assignments into an update on
                    // SaveChanges.
                    MachineType = _dbContext.MachineTypes.FirstOrDefault(c => c.Id == myMachineType.Id);
                    MachineType.Name = TxtMachineTypeName.Text;
                    MachineType.Code = TxtMachineTypeCode.Text;
                    MachineType.Price = _TxtPrice.getDecimalValue();
                    MachineType.MaxEmptyWeight = _TxtEmptyMax.getDecimalValue();
                    MachineType.MaxFullWeight = _TxtFullMax.getDecimalValue();
                    MachineType.MinBetonVolume = _TxtMetrajBeton.getDecimalValue();
                    _dbContext.SaveChanges();
                }
                transaction.Commit();
                // This tells the caller of ShowDialog that a row was saved.
                this.DialogResult = true;
                this.Close();
            }
            catch(Exception err)
            {
                // Validation failures arrive here too, so the message thrown above is what the
                // user sees, and the dialog stays open for correction.
                System.Windows.MessageBox.Show(err.Message);
            }
        }
    }

    private void BtnCancel_Click(object sender, RoutedEventArgs e)
    {
        CloseWin();
    }
}
