/*
 * Backs up the application's database to a file the user picks, showing progress per table while
 * it runs. The window creates its database context on load, and the accept handler reads the
 * connection string from that context to build the backup service. The default file name comes
 * from the current Persian date, and the service reports table names and progress values through a
 * Progress callback that updates the label and progress bar.
 */
using Microsoft.EntityFrameworkCore;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TozinProject.Data;
using TozinProject.Helpers;
using TozinProject.Services;

namespace TozinProject.Views.DataBase
{
    public partial class BackUpDataBase : Window
    {
        /// <summary>
        /// Assigned in Window_Loaded, so BtnAccept_Click depends on the window having loaded before
        /// it runs.
        /// </summary>
        private ApplicationDbContext _dbContext;


        public BackUpDataBase()
        {
            InitializeComponent();

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _dbContext = new ApplicationDbContext();


        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {

        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private async void BtnAccept_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The short date contains '/' separators, which are not allowed in file names, so
                // they are replaced with '-'.
                string fileName = "BackUp_" + PersianDate.Now.ToShortDateString().Replace('/', '-');

                var saveFileDialog = new System.Windows.Forms.SaveFileDialog
                {
                    Title = "Select Backup File Location",
                    Filter = "SQL Files (*.sql)|*.sql|All Files (*.*)|*.*",
                    DefaultExt = ".sql",
                    AddExtension = true,
                    FileName = fileName

                };

                // When the dialog is cancelled, nothing is backed up and no message is shown.
                if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    string backupFile = saveFileDialog.FileName;

                    MySqlBackupService backupService = new MySqlBackupService(_dbContext.Database.GetDbConnection().ConnectionString);

                    // Progress<T> runs this callback on the context where it was created, here the
                    // UI thread, so the label and bar can be updated directly.
                    var progress = new Progress<(string TableName, int Progress)>(report =>
                    {
                        LblTableName.Text = report.TableName ?? "";
                        progressBar.Value = report.Progress;
                    });

                    // The shown success message uses the path returned by the service rather than
                    // the dialog's path.
                    var savedPath = await backupService.CreateBackupAsync(progress, backupFile);

                    LblBackUpComplete.Content = "پشتیبان گیری با موفقیت انجام شد";
                    MessageBox.Show("بک‌آپ ذخیره شد در:\n" + savedPath, "موفقیت");
                }
            }
            catch (Exception ex)
            {
                // Because the handler is async void, this catch is what keeps a failed backup from
                // escaping as an unhandled exception; the user only sees the message text.
                MessageBox.Show(ex.Message);
            }
        }
    }
}
