// Stand-in for the coordinator program that starts the agent, for running and testing the agent
// on this machine. It serves
//   - the websocket the agent connects back to (ws://127.0.0.1:port, with the accountId cookie):
//     it answers "init" with the settings in coordinator.json (or --settings FILE), answers
//     "rabbitMQBasicPublish" and "SessionExpired" with isError false, and prints every message;
//   - each line typed into it, a MessageAgent JSON, sent on to the agent (a data value given as
//     a JSON object is sent as its JSON string, as the agent reads message, session and account);
//     POST /send does the same with the line as its body;
//   - GET /received, the messages the agent sent; GET /file/{name}, the attachments in files/.
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;

namespace CoordinatorStandIn
{
    public class Program
    {
        private static WebSocket agent;
        private static readonly SemaphoreSlim sending = new SemaphoreSlim(1, 1);

        public static void Main(string[] args)
        {
            var app = Create(args);
            app.Start();
            Console.WriteLine($"Coordinator stand-in at {string.Join(", ", app.Urls)}; type a MessageAgent JSON line to send it to the agent");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() != "")
                {
                    SendToAgent(line).Wait();
                }
            }
            app.WaitForShutdown();
        }

        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();
            var settings = JsonNode.Parse(File.ReadAllText(builder.Configuration["settings"] ?? Path.Combine(AppContext.BaseDirectory, "coordinator.json")));
            var files = builder.Configuration["files"] ?? Path.Combine(AppContext.BaseDirectory, "files");
            var received = new ConcurrentQueue<JsonNode>();
            Directory.CreateDirectory((string)settings["PathSessions"]);
            app.UseWebSockets();

            app.Map("/", async context =>
            {
                if (!context.WebSockets.IsWebSocketRequest)
                {
                    context.Response.StatusCode = 400;
                    return;
                }
                using var socket = await context.WebSockets.AcceptWebSocketAsync();
                agent = socket;
                Console.WriteLine($"agent connected, accountId {context.Request.Cookies["accountId"]}");
                var buffer = new byte[1024 * 1024];
                try
                {
                    while (socket.State == WebSocketState.Open)
                    {
                        var result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                        if (result.MessageType == WebSocketMessageType.Close)
                        {
                            break;
                        }
                        var text = Encoding.UTF8.GetString(buffer, 0, result.Count);
                        var message = JsonNode.Parse(text);
                        received.Enqueue(message);
                        if ((string)message["cmd"] != "rabbitMQBasicPublish")
                        {
                            Console.WriteLine($"agent -> {text}");
                        }
                        var reply = new JsonObject { ["accountId"] = message["accountId"]?.DeepClone(), ["cmd"] = message["cmd"]?.DeepClone() };
                        switch ((string)message["cmd"])
                        {
                            case "init":
                                reply["data"] = settings.DeepClone();
                                break;
                            case "rabbitMQBasicPublish":
                                Console.WriteLine($"published to {message["data"]["queue"]}: {message["data"]["body"]}");
                                reply["data"] = new JsonObject { ["isError"] = false };
                                break;
                            case "SessionExpired":
                                reply["data"] = new JsonObject { ["isError"] = false };
                                break;
                            default:
                                continue;
                        }
                        await SendToAgent(reply.ToJsonString());
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"agent socket: {ex.Message}");
                }
                Console.WriteLine("agent disconnected");
            });

            app.MapPost("/send", async (HttpRequest request) =>
            {
                await SendToAgent(await new StreamReader(request.Body).ReadToEndAsync());
                return Results.Ok();
            });
            app.MapGet("/received", () => Results.Json(new JsonArray(received.Select(m => m.DeepClone()).ToArray())));
            app.MapGet("/file/{name}", (string name) =>
            {
                var path = Path.Combine(files, Path.GetFileName(name));
                return File.Exists(path) ? Results.File(path) : Results.NotFound();
            });
            return app;
        }

        /// <summary>Sends a MessageAgent JSON to the agent, its object data values as JSON strings.</summary>
        public static async Task SendToAgent(string line)
        {
            var message = JsonNode.Parse(line);
            if (message["data"] is JsonObject data)
            {
                foreach (var key in data.Select(pair => pair.Key).ToList())
                {
                    if (data[key] is JsonObject value && (string)message["cmd"] != "init")
                    {
                        data[key] = value.ToJsonString();
                    }
                }
            }
            await sending.WaitAsync();
            try
            {
                await agent.SendAsync(Encoding.UTF8.GetBytes(message.ToJsonString()), WebSocketMessageType.Text, true, CancellationToken.None);
            }
            finally
            {
                sending.Release();
            }
        }
    }
}
