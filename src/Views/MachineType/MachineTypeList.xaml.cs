/*
 * Shows all machine types in a grid, where the user can add, edit, delete and refresh them, save
 * the grid layout and change the grid font. LoadData is the one path that fills the grid. It
 * creates a new database context, reads every machine type into the grid helper and applies the
 * current user's saved grid settings. It runs when the window loads, after an add or edit dialog
 * returns true, after every delete attempt and on refresh. The delete handler works through the
 * context that the last load created.
 */
using System;
using System.Linq;
using System.Windows;
using TozinProject.Data;
using TozinProject.Helpers;

namespace TozinProject.Views.MachineType;

public partial class MachineTypeList : Window
{
    /// <summary>
    /// Replaced on every load. It is the context the grid's rows were read from and the one delete
    /// uses.
    /// </summary>
    private ApplicationDbContext _dbContext;
    private MyDataGridHelper<Models.MachineType> MDG;

    public MachineTypeList()
    {
        InitializeComponent();
    }



    private void LoadData()
    {
        // Disposing the previous context before making a new one keeps only one context open.
        // Entities tracked by an earlier load do not carry over.
        _dbContext?.Dispose();
        _dbContext = new ApplicationDbContext();

        var machineTypes = _dbContext.MachineTypes.ToList();
        MDG = new(MachineTypeDataGrid, machineTypes);
        // Runs after the helper is built, so the saved user settings apply to the newly bound
        // grid.
        AppConfiguration.LoadGridConfig(MachineTypeDataGrid, Properties.Settings.Default.CurrentUserId);


    }
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        LoadData();
    }

    private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        switch (e.Key)
        {
            case System.Windows.Input.Key.F2:
                // Raising ClickEvent runs the same handler as clicking the button. F2, F3 and F8
                // therefore behave exactly like Add, Edit and Delete.
                BtnAdd.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                break;
            case System.Windows.Input.Key.F3:
                BtnEdit.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                break;
            case System.Windows.Input.Key.F8:
                BtnDelete.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                break;
            case System.Windows.Input.Key.Escape:
                DialogResult = false;
                this.Close();
                break;
            default:
                break;
        }

    }

    private void BtnAdd_Click(object sender, RoutedEventArgs e)
    {
        WinMachineType win = new();
        // Only a true dialog result triggers a reload. Cancelling leaves the grid and context as
        // they are.
        if (win.ShowDialog() == true)
        {
            LoadData();
        }
    }

    private void BtnEdit_Click(object sender, RoutedEventArgs e)
    {
        // With no row selected, a message is shown and no dialog opens.
        if (MachineTypeDataGrid.SelectedItem != null)
        {
            var selectedMachineType = (Models.MachineType)MachineTypeDataGrid.SelectedItem;
            WinMachineType win = new(selectedMachineType);
            if (win.ShowDialog() == true)
            {
                LoadData();
            }
        }
        else
        {
            MessageBox.Show("لطفا یک رکورد را برای ویرایش انتخاب کنید");
        }
    }

    private void BtnDelete_Click(object sender, RoutedEventArgs e)
    {
        if (MessageBox.Show("آیا از حذف ایتم انتخاب شده مطمئن هستید؟", "تایید عملیات", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
        {
            // The transaction covers the lookup, remove and save. A throw anywhere in the try
            // block rolls it back.
            using var tr = _dbContext.Database.BeginTransaction();
            try
            {


                var selectedMachineType = (Models.MachineType)MachineTypeDataGrid.SelectedItem;
                // Looks the row up again by Id in the current context. A row that no longer exists
                // gives null, which leads to the throw below.
                var machineType = _dbContext.MachineTypes.FirstOrDefault(c => c.Id == selectedMachineType.Id);
                if (machineType == null)
                {
                    throw new Exception("ای دی نوع ماشین برای حذف اشتباه است");
                }

                _dbContext.MachineTypes.Remove(machineType);
                _dbContext.SaveChanges();
                tr.Commit();

            }
            catch (Exception ex)
            {
                tr.Rollback();
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Reloads whether the delete committed or rolled back, so the grid shows what the
                // database now holds.
                LoadData();
            }
        }

    }

    private void BtnRefresh_Click(object sender, RoutedEventArgs e)
    {
        LoadData();
    }

    private void BtnSaveGridConfig_Click(object sender, RoutedEventArgs e)
    {
        AppConfiguration.SaveGridConfig(MachineTypeDataGrid, Properties.Settings.Default.CurrentUserId);
    }

    private void BtnSetFontGrid_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new Views.ExtraView.FontSelectionDialog(MachineTypeDataGrid.FontFamily, MachineTypeDataGrid.FontSize);
        // The grid font changes only when the dialog returns true. Cancelling keeps the current
        // family and size.
        if (dialog.ShowDialog() == true)
        {
            MachineTypeDataGrid.FontFamily = new System.Windows.Media.FontFamily(dialog.SelectedFontFamily);
            MachineTypeDataGrid.FontSize = dialog.SelectedFontSize;
        }
    }
}
