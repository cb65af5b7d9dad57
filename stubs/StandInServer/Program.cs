// Stand-in for the outside servers TozinProject talks to, for use on one machine: start it with
// --urls http://127.0.0.1:5080 so that it listens on 127.0.0.1 only.
// SMS gateway (/api/v1/sms): the pattern send, credit and delivery calls of UseCases/Sms/Sms.cs in
// the IPPanel form that code builds and parses. Each accepted message is kept (in memory) under
// the apikey that sent it; credit and delivery are answered from the kept messages. Options:
// --Sms:Credit (starting credit of each apikey, 100000), --Sms:Price (cost of one message, 120),
// --Sms:DeliverySeconds (after this a sent message counts as delivered, 5).
using System.Collections.Concurrent;

var builder = WebApplication.CreateBuilder(args);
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

app.Run();

record SendRequest(string? pattern_code, string? originator, string? recipient, Dictionary<string, string>? values);
record KeptSms(long Id, string ApiKey, string PatternCode, string Originator, string Recipient, Dictionary<string, string> Values, decimal Price, DateTime SentAt);
