using Microsoft.AspNetCore.SignalR.Client;
using System.Windows.Media;
using System.Windows.Shapes;
using TozinProject.DTOs.Requests.RPC;

namespace TozinProject.Services
{
    /// <summary>
    /// The live link to the sync server: a SignalR connection to ServerSetting.ServerURL that
    /// names this client by ServerSetting.ClientId and shows its state on a status light.
    /// Failures are shown on the light and never thrown, since the caller is async void.
    /// </summary>
    public class RPCService
    {
        private readonly Ellipse _led;
        private HubConnection _connection;

        public RPCService(Ellipse led)
        {
            _led = led;
        }

        public async Task Connect()
        {
            try
            {
                string url = AppConfiguration.myServerSetting.ServerURL;
                string clientId = AppConfiguration.myServerSetting.ClientId ?? string.Empty;
                _connection = new HubConnectionBuilder()
                    .WithUrl(url + (url.Contains('?') ? "&" : "?") + "clientId=" + Uri.EscapeDataString(clientId))
                    .WithAutomaticReconnect()
                    .Build();
                _connection.Reconnecting += ex => { ShowState(false, "اتصال به سرور قطع شد : " + ex?.Message); return Task.CompletedTask; };
                _connection.Reconnected += id => { ShowState(true, null); return Task.CompletedTask; };
                _connection.Closed += ex => { ShowState(false, "اتصال به سرور بسته شد : " + ex?.Message); return Task.CompletedTask; };
                // The hub asks as soon as the client connects, so the handler must exist first.
                await listen();
                await _connection.StartAsync();
                ShowState(true, null);
            }
            catch (Exception ex)
            {
                _connection = null;
                ShowState(false, "اتصال به سرور انجام نشد : " + ex.Message);
            }
        }

        /// <summary>
        /// Answers each request the hub sends ("Request", with its id) by calling "Response" with
        /// a ClientResponseDTO that carries the same RequestId.
        /// </summary>
        public Task listen()
        {
            _connection?.On<Guid>("Request", async requestId =>
            {
                try
                {
                    await _connection.InvokeAsync("Response", new ClientResponseDTO
                    {
                        RequestId = requestId,
                        IsSuccess = true,
                        Data = new { AppConfiguration.myServerSetting.ClientId, Version = AppConfiguration.CurrentAppVersion }
                    });
                }
                catch (Exception ex)
                {
                    ShowState(false, "پاسخ به سرور ارسال نشد : " + ex.Message);
                }
            });
            return Task.CompletedTask;
        }

        private void ShowState(bool connected, string error)
        {
            _led.Dispatcher.Invoke(() =>
            {
                _led.Fill = new SolidColorBrush(connected ? Colors.Green : Colors.Red);
                _led.ToolTip = connected ? "اتصال به سرور برقرار است" + " [" + DateTime.Now.ToString("HH:mm:ss") + "]" : error;
            });
        }
    }
}
