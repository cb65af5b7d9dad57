/*
 * Downloads an update package and hands it to an external updater program. The constructor only
 * stores the token and the two URLs; nothing happens until the start button is clicked. That
 * handler then asks the first URL for the package with the token and, only on a 302 redirect,
 * streams the redirect target into a fixed temp zip while updating a progress bar. After that it
 * launches the updater and shuts the application down. The cancel button and the download loop
 * share `_Cts`, and a cancel deletes the partial zip and closes the window.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Navigation;

namespace TozinProject.Views
{
    public partial class WinDownloadApp : Window
    {
        /// <summary>
        /// Created fresh on each start click and null before the first one, which is why the cancel
        /// handler uses a null-conditional call.
        /// </summary>
        private CancellationTokenSource _Cts;
        /// <summary>
        /// Fixed path in the user's temp folder, and it is also passed to the updater as its first
        /// argument, so both sides use the same file.
        /// </summary>
        private string _TempZip = Path.Combine(Path.GetTempPath(), "TozinProject.zip");
        private string _Token;
        private string _DownloadUrl;
        private string _browserDownloadUrl;
        /// <summary>
        /// The token authorizes the first request, `downloadUrl` is that request's target, and
        /// `browserDownloadUrl` is only used by the link for a manual download.
        /// </summary>
        public WinDownloadApp(string token, string downloadUrl, string browserDownloadUrl)
        {
            InitializeComponent();
            _DownloadUrl = downloadUrl;
            _browserDownloadUrl = browserDownloadUrl;
            _Token = token;
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
           
        }

        private void Lnk_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true; // از باز شدن پنجره داخلی جلوگیری می‌کند
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            _Cts?.Cancel();
        }

        private async void BtnStartDownload_Click(object sender, RoutedEventArgs e)
        {
            BtnStartDownload.IsEnabled = false;
            // The updater is expected under Assets\Updater beside the running application's files.
            string updaterPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "Updater", "Updater.exe");
            _Cts = new CancellationTokenSource();

            try
            {
                var psi = new ProcessStartInfo
                {
                    FileName = updaterPath,
                    UseShellExecute = true
                };
                psi.ArgumentList.Add(_TempZip);
                // Trailing backslash is removed, so the updater receives the application folder as
                // a plain directory path.
                psi.ArgumentList.Add(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\'));
                psi.ArgumentList.Add("TozinProject.exe");

                // A zip left in the temp folder may be cut short by a failed download or be an
                // older release, so it is removed and the update is always downloaded afresh.
                if (File.Exists(_TempZip))
                    File.Delete(_TempZip);
                Lnk.NavigateUri = new Uri(_browserDownloadUrl);


                // Redirects are not followed automatically, so the 302 target can be fetched by a
                // second client that carries no token.
                var handler = new HttpClientHandler
                {
                    AllowAutoRedirect = false
                };
                var client = new HttpClient(handler);
                client.DefaultRequestHeaders.UserAgent.ParseAdd("TozinProject");
                client.DefaultRequestHeaders.Authorization =
                    new AuthenticationHeaderValue("token", _Token);
                client.DefaultRequestHeaders.Accept
                    .Add(new MediaTypeWithQualityHeaderValue("application/octet-stream"));

                var headResp = await client.GetAsync(_DownloadUrl, HttpCompletionOption.ResponseHeadersRead);

                // Only a 302 leads to a download; any other status falls through without saving
                // anything, and the finally block re-enables the button.
                if (headResp.StatusCode == HttpStatusCode.Found)
                {
                    var actualUrl = headResp.Headers.Location;
                    var downloadClient = new HttpClient();
                    downloadClient.DefaultRequestHeaders.UserAgent.ParseAdd("TozinProject");

                    using (var response = await downloadClient.GetAsync(actualUrl, HttpCompletionOption.ResponseHeadersRead))
                    {
                        // An error page is not a package: it must not be saved as the zip.
                        response.EnsureSuccessStatusCode();
                        // A missing Content-Length becomes 0, which skips the progress updates
                        // below but not the download.
                        long totalBytes = response.Content.Headers.ContentLength ?? 0L;
                        using (var contentStream = await response.Content.ReadAsStreamAsync())
                        using (var fileStream = new FileStream(_TempZip, FileMode.Create, FileAccess.Write, FileShare.None, 81920, true))
                        {
                            var buffer = new byte[81920];
                            long totalRead = 0L;
                            int read;
                            while ((read = await contentStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                            {
                                // Cancellation is checked after each chunk is read and before it
                                // is written.
                                _Cts.Token.ThrowIfCancellationRequested();

                                await fileStream.WriteAsync(buffer, 0, read);
                                totalRead += read;

                                if (totalBytes > 0L)
                                {
                                    // For example, 819200 of 8192000 bytes gives 10.0 percent.
                                    var percent = (double)totalRead / totalBytes * 100;
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        pbDownload.Value = percent;
                                        LblPercent.Content = $"{percent:F1}%";
                                    });
                                }
                            }
                        }


                        // By now the zip's file stream has been closed, so the updater can open
                        // the finished file.
                        await Task.Delay(500);
                        Process.Start(psi);
                        Application.Current.Shutdown();
                    }
                }

            }
            catch (OperationCanceledException)
            {
                // A cancelled download leaves a partial zip, so it is removed.
                if (File.Exists(_TempZip)) File.Delete(_TempZip);
                MessageBox.Show("دانلود برنامه متوقف شد");
                this.Close();
            }
            catch (Exception ex)
            {
                // Other errors only show their message, and the window stays open for another
                // attempt.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                BtnStartDownload.IsEnabled = true;
            }
        }

    }

}
