/*
 * Handles sign-in: a click checks the trimmed user name and password, then looks the user up,
 * stores a token and the user's id in persisted settings, loads the shared configuration and
 * replaces this window with the main one. Any exception along the way is shown in the message
 * label.
 */
using Microsoft.EntityFrameworkCore;
using System.Windows;
using TozinProject.Data;
using TozinProject.Helpers;

namespace TozinProject.Views
{
    /// <summary>
    /// The start window: checks the user name and password, stores the session token and the
    /// user, loads the shared settings and opens the main window.
    /// </summary>
    public partial class LoginWindow : Window
    {
        public LoginWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            TxtUserName.Focus();
        }

        private async void BtnLogin_Click(object sender, RoutedEventArgs e)
        {
            // Kept disabled while the awaits run, so a second click cannot start another login;
            // the finally block turns it back on, even after a failed check returns early.
            BtnLogin.IsEnabled = false;
            try
            {
                // The same trimmed name is used for the check and for the lookup below, but the
                // password is passed untrimmed.
                string userName = TxtUserName.Text.Trim();
                if (!await new UseCases.User().LoginCheke(userName, TxtPassword.Password))
                {
                    LblMessage.Text = "نام کاربری یا رمز عبور اشتباه است";
                    TxtPassword.Clear();
                    TxtPassword.Focus();
                    return;
                }

                using (var _dbContext = new ApplicationDbContext())
                {
                    // FirstAsync throws when no user matches, and the catch then shows that error
                    // text.
                    var user = await _dbContext.Users.FirstAsync(u => u.UserName == userName);
                    Properties.Settings.Default.JwtToken = new JwtHelper(_dbContext).CreateToken(user.Id);
                    Properties.Settings.Default.CurrentUserId = user.Id;
                    Properties.Settings.Default.Save();

                    // Nothing else loads these at start, and the main window reads them at once.
                    AppConfiguration.InitializeSetting(user.Id);
                    AppConfiguration.InitializeCompanyInfo();
                    AppConfiguration.InitializeSmsSetting();
                    AppConfiguration.InitializeServerSetting();
                }

                new MainWindow().Show();
                Close();
            }
            catch (Exception ex)
            {
                LblMessage.Text = ex.Message;
            }
            finally
            {
                BtnLogin.IsEnabled = true;
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
