/*
 * Runs the agent in this process against local apps that play Bukalapak and the coordinator, plus
 * an SMTP sink, and gives tests helpers to drive and observe it. The constructor writes the
 * settings the coordinator answers "init" with, starts the coordinator on a free port, calls the
 * agent's Main by reflection and waits for its first "changeStatus". Tests feed input through the
 * coordinator's /send and Bukalapak's stub endpoints, then read results by polling /received,
 * /stub/sent, /stub/frames or the agent's log through Until. The agent's state is static, so test
 * parallelization is off and every class in the "agent" collection shares one fixture.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using ChatManagerShared;
using Microsoft.AspNetCore.Builder;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlteRen.Tests
{
    /// <summary>
    /// Ties the name "agent" to AgentFixture, so xUnit builds one fixture for all classes marked
    /// [Collection("agent")].
    /// </summary>
    [CollectionDefinition("agent")]
    public class AgentCollection : ICollectionFixture<AgentFixture>
    {
    }

    /// <summary>
    /// The agent started as the coordinator starts it, against the Bukalapak and coordinator
    /// stand-ins and a mail sink on this machine. The agent's state is static, so all tests share
    /// this one; reconnects wait 1 second, and Start does not hold its thread.
    /// </summary>
    public class AgentFixture
    {
        /// <summary>
        /// Its Id 1001 is the seller: ToAgent sends accountId 1001, and the tests' DELIVER frames
        /// use 1001 as rcvr_id or sndr_id.
        /// </summary>
        public const string AccountJson = "{\"Id\":1001,\"TenantId\":7,\"Name\":\"TokoContoh\",\"Code\":\"BL\",\"Channel\":\"Bukalapak\",\"BotActive\":0,\"BotId\":\"42\",\"BotName\":\"Asisten\"}";
        public readonly HttpClient Http = new HttpClient();
        public readonly SmtpSink Mail = new SmtpSink();
        /// <summary>
        /// Ends in "/"; the settings file is named by trimming that slash and adding ".json", so it
        /// lands beside the directory, not inside it.
        /// </summary>
        public readonly string Sessions = Path.Combine(Path.GetTempPath(), "alteren-tests-" + Guid.NewGuid().ToString("N")) + "/";
        public readonly string BukalapakUrl;
        public readonly string CoordinatorUrl;
        public WebApplication Bukalapak;
        public string Token = "seller-token-1";

        public AgentFixture()
        {
            // Port 0 lets the server pick a free port, and Urls.First() then reads the bound
            // address.
            Bukalapak = StartBukalapak("http://127.0.0.1:0");
            BukalapakUrl = Bukalapak.Urls.First() + "/";
            // BaseUrl must hold the coordinator's port before the settings are written, so a free
            // port is found by binding to port 0 and releasing it; nothing holds the port until
            // the coordinator binds it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            CoordinatorUrl = $"http://127.0.0.1:{port}/";
            var settings = new JsonObject
            {
                ["Cfg"] = new JsonObject { ["BaseUrl"] = CoordinatorUrl, ["Rabbit_Domain"] = "test", ["Mail_Host"] = "127.0.0.1", ["Mail_Port"] = Mail.Port, ["Mail_From"] = "agent@localhost" },
                ["CurrentUser"] = new JsonObject { ["Email"] = "owner@localhost", ["TenantId"] = 7, ["Secret"] = "s" },
                ["PathSessions"] = Sessions,
                ["Queue_Web"] = "web-7",
                ["RabbitExpired"] = 60000,
                ["BukalapakApiUrl"] = BukalapakUrl,
                ["BukalapakApiUrlImage"] = BukalapakUrl + "images",
                ["BukalapakSocketUrl"] = BukalapakUrl.Replace("http", "ws") + "palaver/websocket"
            };
            var file = Sessions.TrimEnd('/') + ".json";
            File.WriteAllText(file, settings.ToJsonString());
            // Awaited here so the websocket endpoint is listening before the agent dials it.
            CoordinatorStandIn.Program.Create(new[] { "--urls", CoordinatorUrl.TrimEnd('/'), "--settings", file }).StartAsync().Wait();
            Set("TimeReconnected", 1);
            Program.ExitEvent.Set();
            // Main gets the account JSON, the session JSON and the coordinator port, all as
            // strings and in that order.
            Call("Main", (object)new[] { AccountJson, SessionJson(Token), port.ToString() });
            // Until returns after 15 seconds even without a "changeStatus", so the constructor
            // does not fail on a slow start; later waits and asserts show it.
            Until(Received, l => l.Any(m => (string)m["cmd"] == "changeStatus")).Wait();
        }

        public static WebApplication StartBukalapak(string url)
        {
            var app = BukalapakStandIn.Program.Create(new[] { "--urls", url });
            app.StartAsync().Wait();
            return app;
        }

        /// <summary>
        /// The account goes in as a JSON object but data as a JSON string holding the token and
        /// user id, so data is encoded twice.
        /// </summary>
        public static string SessionJson(string token, string name = "Bukalapak")
        {
            return new JsonObject
            {
                ["name"] = name, ["IntervalMin"] = 1, ["IntervalMax"] = 1,
                ["account"] = JsonNode.Parse(AccountJson),
                ["data"] = new JsonObject { ["access_token"] = token, ["user_id"] = "1001" }.ToJsonString()
            }.ToJsonString();
        }

        /// <summary>
        /// GetMethod returns null for an unknown name, and Invoke then throws
        /// NullReferenceException.
        /// </summary>
        public static object Call(string name, params object[] args)
        {
            return typeof(Program).GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        /// <summary>
        /// The value must fit the field's type, as the int 1 does for TimeReconnected.
        /// </summary>
        public static void Set(string name, object value)
        {
            typeof(Program).GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
        }

        /// <summary>Reads get until done holds or seconds pass, and returns the last read.</summary>
        public static async Task<T> Until<T>(Func<Task<T>> get, Func<T, bool> done, int seconds = 15)
        {
            // The first read comes before any check, so get runs at least once even with seconds
            // 0. The loop then polls every 200 ms and returns the last value whether or not done
            // holds, leaving the failure to the caller's asserts.
            var end = DateTime.Now.AddSeconds(seconds);
            var value = await get();
            while (!done(value) && DateTime.Now < end)
            {
                await Task.Delay(200);
                value = await get();
            }
            return value;
        }

        private async Task<List<JsonNode>> GetList(string url)
        {
            // The endpoint must answer with a JSON array; any other JSON throws in AsArray.
            return JsonNode.Parse(await Http.GetStringAsync(url)).AsArray().ToList();
        }

        /// <summary>What the agent sent the coordinator.</summary>
        public Task<List<JsonNode>> Received() => GetList(CoordinatorUrl + "received");

        /// <summary>The records the agent published to the queue, in order.</summary>
        public async Task<List<JsonNode>> Published()
        {
            // Each publish carries its record as a JSON string in data.body; Received keeps
            // arrival order, so the list is in publish order.
            return (await Received()).Where(m => (string)m["cmd"] == "rabbitMQBasicPublish").Select(m => JsonNode.Parse((string)m["data"]["body"])).ToList();
        }

        /// <summary>The messages the seller sent through Bukalapak's API, in order.</summary>
        public Task<List<JsonNode>> Sent() => GetList(BukalapakUrl + "stub/sent");

        /// <summary>The frames the agent sent on the chat socket.</summary>
        public async Task<List<string>> Frames()
        {
            return (await GetList(Bukalapak.Urls.First() + "/stub/frames")).Select(f => (string)f).ToList();
        }

        public Task ToAgent(string cmd, string key, JsonNode value) => ToAgent(cmd, new JsonObject { [key] = value });

        /// <summary>Sends the agent a message, as the coordinator does.</summary>
        public async Task ToAgent(string cmd, JsonObject data)
        {
            // The coordinator turns each object value in data into its JSON string, so the agent
            // receives message as a string.
            var message = new JsonObject { ["accountId"] = 1001, ["cmd"] = cmd, ["data"] = data };
            (await Http.PostAsync(CoordinatorUrl + "send", new StringContent(message.ToJsonString()))).EnsureSuccessStatusCode();
        }

        /// <summary>Hands the agent a queued message, as the coordinator relays it.</summary>
        public Task Queue(string source, string toId, string body, long dataId = 0, string note = null, string attachment = null, JsonObject data = null, long botId = 0)
        {
            // Id is always overwritten with dataId. Attachment is set only when the given data
            // lacks it: "sample.png" becomes
            // [{"Filename":"sample.png","OriginalName":"sample.png"}], and a null attachment stays
            // null.
            data ??= new JsonObject();
            data["Id"] = dataId;
            data["Attachment"] ??= attachment == null ? null : $"[{{\"Filename\":\"{attachment}\",\"OriginalName\":\"{attachment}\"}}]";
            return ToAgent("rabbitMQMsgQueues", "message", new JsonObject
            {
                ["Id"] = 1, ["Cmd"] = "Account", ["Source"] = source, ["ToId"] = toId, ["ToName"] = "Pembeli",
                ["Data"] = data,
                ["Detail"] = new JsonObject { ["Id"] = 77, ["Body"] = body, ["ProcessBy"] = 1001, ["Note"] = note, ["BotId"] = botId },
                ["Created"] = "2026-12-13T10:00:00Z"
            });
        }

        /// <summary>A customer writes to the seller; gives the DELIVER frame's msg_sv_ts.</summary>
        public async Task<string> Customer(long id, JsonObject body)
        {
            // The Bukalapak app answers with the DELIVER frame's msg_sv_ts, which tests match
            // against a record's Data.BodyText.
            var response = await Http.PostAsync(BukalapakUrl + $"stub/customers/{id}/messages", new StringContent(body.ToJsonString()));
            return JsonNode.Parse(await response.Content.ReadAsStringAsync())["msg_sv_ts"].ToString();
        }

        public async Task Frame(string frame)
        {
            (await Http.PostAsync(Bukalapak.Urls.First() + "/stub/frames", new StringContent(frame))).EnsureSuccessStatusCode();
        }

        /// <summary>Waits until the chat socket is open, after a test that closed it.</summary>
        public Task EnsureConnected()
        {
            // A null client counts as closed.
            return Until(() => Task.FromResult(Program.client?.IsRunning == true), open => open);
        }

        public static string LogPath => Path.Combine(AppContext.BaseDirectory, "Logs", "Bukalapak", "TokoContoh.log");

        /// <summary>
        /// Gives 0 before the log exists, so LogSince(0) then reads the whole log.
        /// </summary>
        public static long LogLength() => File.Exists(LogPath) ? new FileInfo(LogPath).Length : 0;

        /// <summary>The agent's log from offset on.</summary>
        public static async Task<string> LogSince(long offset)
        {
            // FileShare.ReadWrite lets this read go on while the agent keeps the log open for
            // writing.
            using var stream = new FileStream(LogPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            stream.Seek(offset, SeekOrigin.Begin);
            return await new StreamReader(stream).ReadToEndAsync();
        }
    }

    /// <summary>A test of the running agent, starting with its chat socket open.</summary>
    public abstract class AgentTests
    {
        protected readonly AgentFixture f;

        /// <summary>
        /// The wait gives up after 15 seconds without throwing, so a test can start with the socket
        /// still closed.
        /// </summary>
        protected AgentTests(AgentFixture fixture)
        {
            f = fixture;
            f.EnsureConnected().Wait();
        }
    }

    /// <summary>A mail server that keeps what it is sent.</summary>
    public class SmtpSink
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        public readonly ConcurrentQueue<string> Messages = new ConcurrentQueue<string>();

        public SmtpSink()
        {
            listener.Start();
            // Serve runs in the background for the life of the process, one connection at a time.
            _ = Task.Run(Serve);
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        private async Task Serve()
        {
            while (true)
            {
                using var tcp = await listener.AcceptTcpClientAsync();
                var reader = new StreamReader(tcp.GetStream());
                var writer = new StreamWriter(tcp.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
                await writer.WriteLineAsync("220 sink");
                var data = new StringBuilder();
                bool inData = false;
                string line;
                // Each command line gets "250 ok" and DATA gets "354 go on". Lines after DATA are
                // collected up to a lone ".", then queued as one message and answered with 250.
                // QUIT gets "221 bye" and ends the connection.
                while ((line = await reader.ReadLineAsync()) != null)
                {
                    if (inData && line != ".")
                    {
                        data.AppendLine(line);
                        continue;
                    }
                    if (inData)
                    {
                        inData = false;
                        Messages.Enqueue(data.ToString());
                        data.Clear();
                    }
                    else if (line.StartsWith("DATA"))
                    {
                        inData = true;
                        await writer.WriteLineAsync("354 go on");
                        continue;
                    }
                    else if (line.StartsWith("QUIT"))
                    {
                        await writer.WriteLineAsync("221 bye");
                        break;
                    }
                    await writer.WriteLineAsync("250 ok");
                }
            }
        }
    }
}
