// Stand-in for the outside servers TozinProject talks to, for use on one machine: start it with
// --urls http://127.0.0.1:5080 so that it listens on 127.0.0.1 only.
// SMS gateway (/api/v1/sms): the pattern send, credit and delivery calls of UseCases/Sms/Sms.cs in
// the IPPanel form that code builds and parses. Each accepted message is kept (in memory) under
// the apikey that sent it; credit and delivery are answered from the kept messages. Options:
// --Sms:Credit (starting credit of each apikey, 100000), --Sms:Price (cost of one message, 120),
// --Sms:DeliverySeconds (after this a sent message counts as delivered, 5).
// Sync hub (/hub): the SignalR hub that Services/RPCService.cs connects to with ?clientId=. It
// sends each connecting client a "Request" with a new id and takes the client's "Response"
// (a ClientResponseDTO); POST /sync/request/{clientId} asks a connected client again and returns
// its answer, GET /sync/clients lists the connected clients.
// Update feed: the releases answer that MainWindow.CheckLasteAppVersion and WinDownloadApp read,
// at /repos/{owner}/{repo}/releases/latest, with one zip asset made from a folder. Options:
// --Feed:Version (the release, e.g. 1.2.12; without it there is no release) and --Feed:Folder
// (the files the zip holds).
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Text.Json;
using Microsoft.AspNetCore.SignalR;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddSignalR();
var app = builder.Build();

var startCredit = app.Configuration.GetValue("Sms:Credit", 100000m);
var price = app.Configuration.GetValue("Sms:Price", 120m);
var deliverySeconds = app.Configuration.GetValue("Sms:DeliverySeconds", 5);
var messages = new ConcurrentDictionary<long, KeptSms>();
long lastId = 0;

decimal CreditOf(string apiKey) => startCredit - messages.Values.Where(m => m.ApiKey == apiKey).Sum(m => m.Price);
IResult Error(int code, string text) => Results.Json(new { status = "ERROR", code, error_message = text, message = text, data = (object?)null }, statusCode: code);

var sms = app.MapGroup("/api/v1/sms");

sms.MapPost("/pattern/normal/send", (HttpRequest request, SendRequest body) =>
{
    string apiKey = request.Headers["apikey"].ToString();
    if (apiKey == "") return Error(401, "apikey is missing");
    if (string.IsNullOrWhiteSpace(body.pattern_code)) return Error(400, "pattern_code is required");
    if (string.IsNullOrWhiteSpace(body.originator)) return Error(400, "originator is required");
    if (string.IsNullOrWhiteSpace(body.recipient)) return Error(400, "recipient is required");
    lock (messages)
    {
        if (CreditOf(apiKey) < price) return Error(402, "not enough credit");
        long id = ++lastId;
        messages[id] = new KeptSms(id, apiKey, body.pattern_code, body.originator, body.recipient,
            body.values ?? new Dictionary<string, string>(), price, DateTime.Now);
        app.Logger.LogInformation("SMS {Id} to {Recipient} with pattern {Pattern}: {Values}", id, body.recipient, body.pattern_code, string.Join(", ", body.values ?? new()));
        return Results.Json(new { status = "OK", code = 200, error_message = "", data = new { message_id = id } });
    }
});

sms.MapGet("/accounting/credit/show", (HttpRequest request) =>
{
    string apiKey = request.Headers["apikey"].ToString();
    if (apiKey == "") return Error(401, "apikey is missing");
    return Results.Json(new { status = "OK", code = 200, error_message = "", data = new { credit = CreditOf(apiKey), gift = 0 } });
});

sms.MapGet("/message/show-recipient/message-id/{id:long}", (HttpRequest request, long id) =>
{
    string apiKey = request.Headers["apikey"].ToString();
    if (apiKey == "") return Error(401, "apikey is missing");
    if (!messages.TryGetValue(id, out var m) || m.ApiKey != apiKey) return Error(404, "message not found");
    // 1: handed to the operator; 2: delivered to the phone.
    int status = DateTime.Now >= m.SentAt.AddSeconds(deliverySeconds) ? 2 : 1;
    var delivery = new { id = m.Id, recipient = m.Recipient, send_number = m.Originator, status, price = m.Price, created_at = m.SentAt, updated_at = DateTime.Now, next_time = DateTime.Now };
    // Each message has one recipient, so the first page holds it all.
    return Results.Json(new { status = "OK", code = 200, message = "", data = new { deliveries = new[] { delivery } } });
});

app.MapHub<SyncHub>("/hub");

app.MapGet("/sync/clients", () => SyncHub.ClientIds.Values.Distinct());

app.MapPost("/sync/request/{clientId}", async (string clientId, IHubContext<SyncHub> hub) =>
{
    var connection = SyncHub.ClientIds.FirstOrDefault(c => c.Value == clientId).Key;
    if (connection == null) return Results.NotFound();
    var answer = await SyncHub.Ask(hub.Clients.Client(connection));
    return answer is null ? Results.StatusCode(504) : Results.Json(answer);
});

var feedVersion = app.Configuration["Feed:Version"];
var feedFolder = app.Configuration["Feed:Folder"];

app.MapGet("/repos/{owner}/{repo}/releases/latest", (HttpRequest request, string owner, string repo) =>
{
    if (string.IsNullOrEmpty(feedVersion)) return Results.NotFound();
    string root = $"{request.Scheme}://{request.Host}";
    return Results.Json(new
    {
        tag_name = "v" + feedVersion,
        assets = new[] { new { url = $"{root}/repos/{owner}/{repo}/releases/assets/1", browser_download_url = $"{root}/download/TozinProject.zip" } }
    });
});

// As the real feed does, the asset's API address redirects to the file.
app.MapGet("/repos/{owner}/{repo}/releases/assets/1", (HttpRequest request) => Results.Redirect($"{request.Scheme}://{request.Host}/download/TozinProject.zip"));

app.MapGet("/download/TozinProject.zip", () =>
{
    if (string.IsNullOrEmpty(feedFolder) || !Directory.Exists(feedFolder)) return Results.NotFound();
    var zip = new MemoryStream();
    ZipFile.CreateFromDirectory(feedFolder, zip);
    return Results.File(zip.ToArray(), "application/zip", "TozinProject.zip");
});

app.Run();

class SyncHub : Hub
{
    public static readonly ConcurrentDictionary<string, string> ClientIds = new();
    private static readonly ConcurrentDictionary<Guid, TaskCompletionSource<JsonElement>> Pending = new();

    /// <summary>Sends a "Request" with a new id and waits up to ten seconds for its Response.</summary>
    public static async Task<JsonElement?> Ask(IClientProxy client)
    {
        var requestId = Guid.NewGuid();
        var answer = new TaskCompletionSource<JsonElement>(TaskCreationOptions.RunContinuationsAsynchronously);
        Pending[requestId] = answer;
        try
        {
            await client.SendAsync("Request", requestId);
            return await answer.Task.WaitAsync(TimeSpan.FromSeconds(10));
        }
        catch (TimeoutException)
        {
            return null;
        }
        finally
        {
            Pending.TryRemove(requestId, out _);
        }
    }

    public override Task OnConnectedAsync()
    {
        string clientId = Context.GetHttpContext()?.Request.Query["clientId"].ToString() ?? "";
        ClientIds[Context.ConnectionId] = clientId;
        var client = Clients.Caller;
        var logger = Context.GetHttpContext()!.RequestServices.GetRequiredService<ILogger<SyncHub>>();
        _ = Task.Run(async () => logger.LogInformation("Client {ClientId} answered: {Answer}", clientId, await Ask(client)));
        return base.OnConnectedAsync();
    }

    public override Task OnDisconnectedAsync(Exception? exception)
    {
        ClientIds.TryRemove(Context.ConnectionId, out _);
        return base.OnDisconnectedAsync(exception);
    }

    /// <summary>The client's ClientResponseDTO; it completes the request with the same id.</summary>
    public void Response(JsonElement response)
    {
        if (response.TryGetProperty("requestId", out var id) && Pending.TryGetValue(id.GetGuid(), out var answer))
            answer.TrySetResult(response);
    }
}

record SendRequest(string? pattern_code, string? originator, string? recipient, Dictionary<string, string>? values);
record KeptSms(long Id, string ApiKey, string PatternCode, string Originator, string Recipient, Dictionary<string, string> Values, decimal Price, DateTime SentAt);
