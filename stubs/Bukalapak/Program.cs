// Stand-in for Bukalapak's servers, for running and testing the agent on this machine. It is not
// Bukalapak: it holds a seller, customers, products and transactions from bukalapak.json and
// serves
//   - the palaver chat socket (/palaver/websocket?access_token=): an unknown or revoked token
//     gets 404 on the upgrade; on connect it sends ROOMSERVER, VALUESERVER and ONLINESERVER
//     frames, then HEARTBEATSERVER every heartbeatSeconds, and prints every frame the agent sends;
//   - the REST paths the agent calls, with the token as Bearer: GET me, GET messages/{partner},
//     GET transactions/{id}, GET transactions?buyer_id=, POST messages (kept, and echoed back to
//     the seller as a DELIVER frame with the seller as sndr_id), POST images (multipart, served
//     back at images/{name});
//   - a customer side and controls under /stub/: POST customers/{id}/messages with
//     {"content", "image", "product", "transaction"} sends the seller a DELIVER frame;
//     POST frames sends a raw frame; POST revoke/{token} revokes a token and closes its sockets;
//     GET sent lists the messages the seller sent, GET frames the frames the agent sent.
using System.Collections.Concurrent;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace BukalapakStandIn
{
    public class Program
    {
        public static void Main(string[] args)
        {
            var app = Create(args);
            Console.WriteLine("Bukalapak stand-in: POST /stub/customers/{id}/messages to write to the seller");
            app.Run();
        }

        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();
            var data = JsonNode.Parse(File.ReadAllText(builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "bukalapak.json")));
            var state = new State(data);
            app.UseWebSockets();

            app.Map("/palaver/websocket", async context =>
            {
                string token = context.Request.Query["access_token"];
                if (!context.WebSockets.IsWebSocketRequest || !state.Tokens.Contains(token))
                {
                    context.Response.StatusCode = 404;
                    return;
                }
                using var socket = await context.WebSockets.AcceptWebSocketAsync();
                var seller = new Seller(socket, token);
                state.Sockets.TryAdd(seller, 0);
                Console.WriteLine($"seller connected with token {token}");
                try
                {
                    await seller.Send(Frame("ROOMSERVER", new JsonObject { ["last_rm_sv_ts"] = state.Now() }));
                    await seller.Send(Frame("VALUESERVER", new JsonObject { ["key"] = "last_seen_by_prtnr", ["last_value_sv_ts"] = state.Now() }));
                    await seller.Send(Frame("ONLINESERVER", new JsonObject { ["last_ol_sv_ts"] = state.Now() }));
                    _ = Task.Run(async () =>
                    {
                        while (socket.State == WebSocketState.Open)
                        {
                            await Task.Delay(TimeSpan.FromSeconds((int)data["heartbeatSeconds"]));
                            await seller.Send(Frame("HEARTBEATSERVER", new JsonObject()));
                        }
                    });
                    var buffer = new byte[64 * 1024];
                    while (socket.State == WebSocketState.Open)
                    {
                        var result = await socket.ReceiveAsync(buffer, app.Lifetime.ApplicationStopping);
                        if (result.MessageType == WebSocketMessageType.Close)
                        {
                            break;
                        }
                        var text = Encoding.UTF8.GetString(buffer, 0, result.Count);
                        state.Frames.Enqueue(text);
                        Console.WriteLine($"agent -> {text}");
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"seller socket: {ex.Message}");
                }
                state.Sockets.TryRemove(seller, out _);
                Console.WriteLine("seller disconnected");
            });

            // The REST paths answer only a valid access token, given as Bearer.
            var api = app.MapGroup("").AddEndpointFilter(async (context, next) =>
                state.Authorized(context.HttpContext.Request) ? await next(context) : Results.Unauthorized());

            api.MapGet("/me", () => Results.Json(new JsonObject { ["data"] = data["seller"].DeepClone(), ["meta"] = new JsonObject { ["http_status"] = 200 } }));

            api.MapGet("/messages/{partner}", (long partner) =>
            {
                var user = state.Customer(partner);
                if (user == null)
                {
                    return Results.NotFound();
                }
                var messages = new JsonArray(state.Sent.Where(m => (string)m["partner_id"] == partner.ToString()).Select(m => m.DeepClone()).ToArray());
                return Results.Json(new JsonObject { ["data"] = new JsonObject { ["users"] = new JsonArray(user.DeepClone()), ["messages"] = messages }, ["meta"] = new JsonObject { ["http_status"] = 200 } });
            });

            api.MapGet("/transactions/{id}", (long id) =>
            {
                var transaction = data["transactions"].AsArray().FirstOrDefault(t => (long)t["id"] == id);
                if (transaction == null)
                {
                    return Results.NotFound();
                }
                return Results.Json(new JsonObject { ["data"] = transaction.DeepClone(), ["meta"] = new JsonObject { ["http_status"] = 200 } });
            });

            api.MapGet("/transactions", (long buyer_id) =>
            {
                var list = data["transactions"].AsArray().Where(t => (long)t["buyer"]["id"] == buyer_id).Select(t => t.DeepClone()).ToArray();
                return Results.Json(new JsonObject { ["data"] = new JsonArray(list), ["meta"] = new JsonObject { ["http_status"] = 200, ["total"] = list.Length } });
            });

            api.MapPost("/messages", async (HttpRequest request) =>
            {
                var message = JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync()).AsObject();
                message["id"] = state.Now();
                state.Sent.Enqueue(message);
                Console.WriteLine($"seller sent {message.ToJsonString()}");
                await state.Deliver(data["seller"]["id"].ToString(), message["partner_id"].ToString(), message);
                return Results.Json(new JsonObject { ["data"] = message.DeepClone(), ["meta"] = new JsonObject { ["http_status"] = 201 } });
            });

            api.MapPost("/images", async (HttpRequest request) =>
            {
                if (!request.HasFormContentType)
                {
                    return Results.BadRequest();
                }
                var file = (await request.ReadFormAsync()).Files[0];
                using var bytes = new MemoryStream();
                await file.CopyToAsync(bytes);
                var name = $"{state.Now()}-{file.FileName}";
                state.Images[name] = bytes.ToArray();
                var url = $"{request.Scheme}://{request.Host}/images/{name}";
                return Results.Json(new JsonObject { ["data"] = new JsonObject { ["url"] = url }, ["meta"] = new JsonObject { ["http_status"] = 201 } });
            });

            app.MapGet("/images/{name}", (string name) => state.Images.TryGetValue(name, out var bytes) ? Results.Bytes(bytes, "image/" + Path.GetExtension(name).TrimStart('.')) : Results.NotFound());

            app.MapPost("/stub/customers/{id}/messages", async (long id, HttpRequest request) =>
            {
                var body = JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync());
                var types = new JsonArray();
                string content = (string)body["content"] ?? "";
                if (body["image"] != null)
                {
                    content = (string)body["image"];
                    types.Add(new JsonObject { ["type"] = "image", ["height"] = "", ["width"] = "" });
                }
                if (body["product"] != null)
                {
                    var product = data["products"].AsArray().First(p => (string)p["id"] == (string)body["product"]);
                    types.Add(new JsonObject { ["type"] = "products", ["products"] = new JsonArray(product.DeepClone()) });
                }
                if (body["transaction"] != null)
                {
                    var transaction = data["transactions"].AsArray().First(t => (long)t["id"] == (long)body["transaction"]);
                    types.Add(new JsonObject { ["type"] = "transaction", ["id"] = transaction["id"].DeepClone(), ["invoice_id"] = transaction["invoice_id"].ToString(), ["transaction_id"] = transaction["transaction_id"].DeepClone() });
                }
                var message = new JsonObject { ["content"] = content, ["types"] = types };
                var sv_ts = await state.Deliver(id.ToString(), data["seller"]["id"].ToString(), message);
                return Results.Json(new JsonObject { ["msg_sv_ts"] = sv_ts });
            });

            app.MapPost("/stub/frames", async (HttpRequest request) =>
            {
                var frame = await new StreamReader(request.Body).ReadToEndAsync();
                await state.SendAll(frame);
                return Results.Ok();
            });

            app.MapPost("/stub/revoke/{token}", async (string token) =>
            {
                state.Tokens.Remove(token);
                foreach (var seller in state.Sockets.Keys.Where(s => s.Token == token))
                {
                    await seller.Socket.CloseAsync(WebSocketCloseStatus.PolicyViolation, "token revoked", CancellationToken.None);
                }
                Console.WriteLine($"token {token} revoked");
                return Results.Ok();
            });

            app.MapGet("/stub/sent", () => Results.Json(new JsonArray(state.Sent.Select(m => m.DeepClone()).ToArray())));
            app.MapGet("/stub/frames", () => Results.Json(state.Frames.ToArray()));
            return app;
        }

        private static string Frame(string cmd, JsonObject data, long? sv_ts = null)
        {
            var frame = new JsonObject { ["cmd"] = cmd, ["data"] = data };
            if (sv_ts != null)
            {
                frame["sv_ts"] = sv_ts;
            }
            return new JsonArray(frame).ToJsonString();
        }

        private class Seller
        {
            public readonly WebSocket Socket;
            public readonly string Token;
            private readonly SemaphoreSlim sending = new SemaphoreSlim(1, 1);

            public Seller(WebSocket socket, string token)
            {
                Socket = socket;
                Token = token;
            }

            public async Task Send(string frame)
            {
                await sending.WaitAsync();
                try
                {
                    await Socket.SendAsync(Encoding.UTF8.GetBytes(frame), WebSocketMessageType.Text, true, CancellationToken.None);
                }
                finally
                {
                    sending.Release();
                }
            }
        }

        private class State
        {
            private readonly JsonNode data;
            private long last;
            public readonly HashSet<string> Tokens;
            public readonly ConcurrentDictionary<Seller, byte> Sockets = new();
            public readonly ConcurrentQueue<JsonObject> Sent = new();
            public readonly ConcurrentQueue<string> Frames = new();
            public readonly ConcurrentDictionary<string, byte[]> Images = new();

            public State(JsonNode data)
            {
                this.data = data;
                Tokens = data["tokens"].AsArray().Select(t => (string)t).ToHashSet();
            }

            /// <summary>A server timestamp in microseconds, unique and increasing.</summary>
            public long Now()
            {
                lock (Tokens)
                {
                    last = Math.Max(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() * 1000, last + 1);
                    return last;
                }
            }

            public bool Authorized(HttpRequest request)
            {
                string authorization = request.Headers.Authorization;
                return authorization != null && authorization.StartsWith("Bearer ") && Tokens.Contains(authorization.Substring(7));
            }

            public JsonNode Customer(long id)
            {
                return data["customers"].AsArray().FirstOrDefault(c => (long)c["id"] == id);
            }

            public async Task SendAll(string frame)
            {
                foreach (var seller in Sockets.Keys)
                {
                    await seller.Send(frame);
                }
            }

            /// <summary>Sends the seller a DELIVER frame of a message from sender to receiver.</summary>
            public async Task<long> Deliver(string sender, string receiver, JsonObject message)
            {
                long sv_ts = Now();
                var deliver = new JsonObject
                {
                    ["content"] = WebUtility.HtmlEncode((string)message["content"] ?? ""),
                    ["is_prpnd"] = false,
                    ["msg"] = "",
                    ["msg_cl_ts"] = message["client_time"]?.DeepClone(),
                    ["msg_sv_ts"] = sv_ts,
                    ["rcvr_id"] = receiver,
                    ["sndr_id"] = sender,
                    ["trigger"] = "",
                    ["types"] = message["types"]?.DeepClone() ?? new JsonArray()
                };
                await SendAll(Frame("DELIVER", deliver, sv_ts));
                return sv_ts;
            }
        }
    }
}
