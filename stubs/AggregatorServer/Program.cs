// Stand-in for the Aggregator server, which belongs to the host. It speaks just enough of the
// SignalR 2 long-polling protocol for the ping utility's HubConnection. Its hub SignalRHelper has
// the one method the utility calls, SendPingSignal(token), which writes the token into the GUID
// file (--guidfile, default /home/Aggregator/GUID.txt). It listens where --urls says.
using System.Text.Json;
using Microsoft.AspNetCore.WebUtilities;

var app = WebApplication.Create(args);
var guidFile = app.Configuration["guidfile"] ?? "/home/Aggregator/GUID.txt";
Directory.CreateDirectory(Path.GetDirectoryName(guidFile)!);
var id = Guid.NewGuid().ToString();
// --unavailable N answers the first N negotiations with 503, as a server that is still starting does.
var unavailable = int.Parse(app.Configuration["unavailable"] ?? "0");

// The client reads these keys case-sensitively, so they are written as named.
IResult Json(object value) => Results.Content(JsonSerializer.Serialize(value), "application/json");

// The client appends "/signalr" to the hub URL itself, so only the last segment is matched.
app.Map("{**path}", async (HttpContext context) =>
{
    var query = context.Request.Query;
    switch (context.Request.Path.Value!.Split('/').Last())
    {
        case "negotiate" when unavailable-- > 0:
            return Results.StatusCode(503);
        case "negotiate":
            return Json(new
            {
                Url = "/signalr", ConnectionToken = id, ConnectionId = id, KeepAliveTimeout = (double?)null,
                DisconnectTimeout = 30.0, TryWebSockets = false, ProtocolVersion = query["clientProtocol"].ToString(),
                TransportConnectTimeout = 5.0, LongPollDelay = 0.0
            });
        case "connect" when query["transport"] == "longPolling":
            return Json(new { C = id, S = 1, M = Array.Empty<object>() });
        case "start":
            return Json(new { Response = "started" });
        case "poll":
            await Task.Delay(3000);
            return Json(new { C = id, M = Array.Empty<object>() });
        case "send":
            // The client sends the form without a Content-Type, so the body is parsed here.
            var form = QueryHelpers.ParseQuery(await new StreamReader(context.Request.Body).ReadToEndAsync());
            var call = JsonDocument.Parse(form["data"].ToString()).RootElement;
            if (call.GetProperty("H").GetString() == "SignalRHelper" && call.GetProperty("M").GetString() == "SendPingSignal")
                File.WriteAllText(guidFile, call.GetProperty("A")[0].GetString());
            return Json(new { I = call.GetProperty("I").GetString() });
    }
    return Results.NotFound();
});

app.Run();
