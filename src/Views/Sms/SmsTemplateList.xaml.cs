/*
 * Lists SMS templates from the database in a data grid and lets the user add, edit, delete and
 * refresh them, with F2, F3 and F8 as shortcuts for the add, edit and delete buttons. Every change
 * made through a dialog or a delete ends in LoadData, which rebuilds the context and the grid.
 * Column layout is stored per current user: it is applied when the window loads and saved only on
 * request.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using TozinProject.Data;
using TozinProject.Helpers;
using TozinProject.Models;
using TozinProject.Services;

namespace TozinProject.Views.Sms
{
    public partial class SmsTemplateList : Window
    {
        /// <summary>
        /// Replaced on every LoadData; delete depends on it being the same context that produced
        /// the rows now shown in the grid.
        /// </summary>
        private ApplicationDbContext _dbContext;
        private MyDataGridHelper<SmsTemplate> MDG;
        public SmsTemplateList()
        {
            InitializeComponent();
        }
        private void LoadData()
        {
            // A new context on every load makes Refresh read the current rows instead of reusing
            // entities tracked by an earlier query; the one it replaces is disposed.
            _dbContext?.Dispose();
            _dbContext = new ApplicationDbContext();
            var dataList = _dbContext.SmsTemplates.ToList();
            MDG = new MyDataGridHelper<SmsTemplate>(SmsTemplateListDataGrid, dataList);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadData();
            AppConfiguration.LoadGridConfig(SmsTemplateListDataGrid, Properties.Settings.Default.CurrentUserId);
        }
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F2:
                    // Raising Click sends each shortcut through the same handler as a mouse click
                    // on that button.
                    BtnAdd.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Button.ClickEvent));
                    break;
                case Key.F3:
                    BtnEdit.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Button.ClickEvent));
                    break;
                case Key.F8:
                    BtnDelete.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Button.ClickEvent));
                    break;
                case Key.Escape:
                    // Setting DialogResult requires the window to have been opened with
                    // ShowDialog.
                    this.DialogResult = false;
                    this.Close();
                    break;
            }
        }
        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            // The list is reloaded only when the dialog returns true; closing or cancelling it
            // leaves the grid as it is.
            if (new WinSmsTemplate().ShowDialog() == true)
                LoadData();
        }
        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            if (SmsTemplateListDataGrid.SelectedItem is SmsTemplate smsTemplate)
            {
                if (new WinSmsTemplate(smsTemplate).ShowDialog() == true)
                    LoadData();
            }
            else
                MessageBox.Show("لطفا یک رکورد را برای ویرایش انتخاب کنید");
        }
        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (SmsTemplateListDataGrid.SelectedItem is not SmsTemplate smsTemplate)
            {
                MessageBox.Show("لطفا یک رکورد را برای حذف انتخاب کنید");
                return;
            }
            // Yes is the default button, and any answer other than Yes stops the delete.
            if (MessageBox.Show("آیا از حذف ایتم انتخاب شده مطمئن هستید؟", "تایید عملیات", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) != MessageBoxResult.Yes)
                return;
            try
            {
                // The row comes from this window's context, which LoadData made, so it is removed as is.
                _dbContext.SmsTemplates.Remove(smsTemplate);
                _dbContext.SaveChanges();
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            // This reload also runs after a failed save, so the grid shows the stored rows again.
            // It also disposes the context that still tracks the failed Remove.
            LoadData();
        }
        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            LoadData();
        }
        private void BtnSaveGridConfig_Click(object sender, RoutedEventArgs e)
        {
            AppConfiguration.SaveGridConfig(SmsTemplateListDataGrid, Properties.Settings.Default.CurrentUserId);
        }
        private void BtnSetFontGrid_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Views.ExtraView.FontSelectionDialog(SmsTemplateListDataGrid.FontFamily, SmsTemplateListDataGrid.FontSize);
            if (dialog.ShowDialog() == true)
            {
                // SelectedFontFamily is passed to the FontFamily constructor as a family name.
                SmsTemplateListDataGrid.FontFamily = new System.Windows.Media.FontFamily(dialog.SelectedFontFamily);
                SmsTemplateListDataGrid.FontSize = dialog.SelectedFontSize;
            }
        }
    }
}
