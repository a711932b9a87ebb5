// Stand-in for the Enterprise Manager (EM) server. Usage: EMServer <state.json> [--urls ...]
// Answers the client library's calls from the JSON state file, read on each request, and writes the upload
// settings that components send back into it; prints each state report; serves the SignalR 2 hub
// "CentralManagement" over serverSentEvents and pushes PushNotification(type, body) on POST /push/{type};
// saves uploaded log files under Uploads beside the state file.
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Channels;

string stateFile = Path.GetFullPath(args[0]);
string uploadFolder = Path.Combine(Path.GetDirectoryName(stateFile), "Uploads");
var connections = new ConcurrentDictionary<string, (string Machine, string Role, Channel<string> Messages)>();
int messageId = 0;

WebApplication app = WebApplication.CreateBuilder(args[1..]).Build();

JsonNode State() => JsonNode.Parse(File.ReadAllText(stateFile));
IResult Found(JsonNode node) => node == null ? Results.NotFound() : Results.Text(node.ToJsonString(), "application/json");
bool Matches(JsonNode component, string machine, string role) => (string)component["MachineName"] == machine && (string)component["ComponentRole"] == role;

app.MapGet("/api/DBTime", () => DateTimeOffset.Now);
app.MapGet("/api/SSL", () => (bool?)State()["UseSSL"] ?? false);
app.MapPost("/api/{report}", async (string report, HttpRequest request) =>
{
    Console.WriteLine(report + ": " + await new StreamReader(request.Body).ReadToEndAsync());
    return true;
});
app.MapGet("/api/Loggers", (string role) => Found(State()["Loggers"]?[role]));
app.MapGet("/api/Configuration/{key}", (string key) => Found(State()["Configurations"]?[key]));
app.MapGet("/api/CmObjects/{key}", (string key) =>
    Found(State()["CmObjects"]?[key] is JsonNode value ? new JsonObject { ["Key"] = key, ["Value"] = value.DeepClone() } : null));
app.MapGet("/api/UploadComponent/{machine}/{role}", (string machine, string role) =>
    Found(State()["UploadComponents"]?.AsArray().FirstOrDefault(component => Matches(component, machine, role))));
app.MapPut("/api/UploadComponent", async (HttpRequest request) =>
{
    JsonNode state = State(), sent = await JsonNode.ParseAsync(request.Body);
    JsonArray components = state["UploadComponents"].AsArray();
    components[components.IndexOf(components.First(component => Matches(component, (string)sent["MachineName"], (string)sent["ComponentRole"])))] = sent;
    File.WriteAllText(stateFile, state.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
    Console.WriteLine("UploadComponent stored: " + sent.ToJsonString());
});
app.MapPost("/{env}/api/UploadFiles", async (string env, HttpRequest request) =>
{
    IFormCollection form = await request.ReadFormAsync();
    string folder = Path.Combine(uploadFolder, form["folder"]);
    Directory.CreateDirectory(folder);
    foreach (IFormFile file in form.Files)
    {
        using (FileStream stream = File.Create(Path.Combine(folder, file.FileName)))
        {
            await file.CopyToAsync(stream);
        }
        Console.WriteLine("Received for " + env + ": " + Path.Combine(folder, file.FileName));
    }
});

// A SignalR 2 server offers WebSockets where it can; this stub always answers TryWebSockets false
// and KeepAliveTimeout null, so no keep-alive messages are expected.
app.MapGet("/signalr/negotiate", () => Results.Text($$"""
    {"Url":"/signalr","ConnectionToken":"{{Guid.NewGuid()}}","ConnectionId":"{{Guid.NewGuid()}}","KeepAliveTimeout":null,
    "DisconnectTimeout":30.0,"ConnectionTimeout":110.0,"TryWebSockets":false,"ProtocolVersion":"2.1","TransportConnectTimeout":5.0,"LongPollDelay":0.0}
    """, "application/json"));
app.MapGet("/signalr/connect", async (HttpContext context, string connectionToken, string machineName, string componentRole) =>
{
    Channel<string> messages = Channel.CreateUnbounded<string>();
    connections[connectionToken] = (machineName, componentRole, messages);
    Console.WriteLine("Connected: " + machineName + " as " + componentRole);
    context.Response.ContentType = "text/event-stream";
    try
    {
        CancellationToken stop = CancellationTokenSource.CreateLinkedTokenSource(context.RequestAborted, app.Lifetime.ApplicationStopping).Token;
        await context.Response.WriteAsync("data: {\"C\":\"0\",\"S\":1,\"M\":[]}\n\n", stop);
        await foreach (string message in messages.Reader.ReadAllAsync(stop))
        {
            await context.Response.WriteAsync("data: " + message + "\n\n", stop);
        }
    }
    catch (OperationCanceledException)
    {
    }
    finally
    {
        connections.TryRemove(connectionToken, out _);
        Console.WriteLine("Disconnected: " + machineName + " as " + componentRole);
    }
});
// A SignalR 2 server checks the connection token on start; this stub answers started to any
// request, and the tokens from negotiate are never kept.
app.MapGet("/signalr/start", () => Results.Text("{\"Response\":\"started\"}", "application/json"));
app.MapPost("/signalr/abort", (string connectionToken) =>
    connections.TryGetValue(connectionToken, out var connection) && connection.Messages.Writer.TryComplete());
app.MapPost("/push/{type}", async (string type, HttpRequest request) =>
{
    JsonNode data = await JsonNode.ParseAsync(request.Body);
    string message = new JsonObject
    {
        ["C"] = Interlocked.Increment(ref messageId).ToString(),
        ["M"] = new JsonArray(new JsonObject { ["H"] = "CentralManagement", ["M"] = "PushNotification", ["A"] = new JsonArray(type, data) })
    }.ToJsonString();
    foreach (var connection in connections.Values)
    {
        connection.Messages.Writer.TryWrite(message);
        Console.WriteLine("Pushed " + type + " to " + connection.Machine + " as " + connection.Role);
    }
    return connections.Count;
});

app.Run();
