using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Security.Claims;
using System.Web;
using ChatManagerShared;
using ChatManagerShared.Data;
using ChatManagerShared.Helpers;
using Websocket.Client;
using System.Net.WebSockets;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Reactive.Linq;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Serilog;
using System.Threading;
using Serilog.Extensions.Logging;
using Serilog.Events;
using Microsoft.Extensions.Logging;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Processing;
using System.Collections.Concurrent;
using Serilog.Core;

namespace AlteRen
{
    public partial class Program
    {
        public static ChatM.ChatSessions Session = new ChatM.ChatSessions();
        public static BukalapakData.BukalapakSessionData BukalapakSession = new BukalapakData.BukalapakSessionData();
        public static BukalapakOutbox Outbox = null;
        public static Chatbot Bot = null;
        public static Chatbot Bot2 = null;
        public static AxInbox Inbox = null;
        public static readonly ManualResetEvent ExitEvent = new ManualResetEvent(false);
        public static List<ListRabbit> ListPsnRbt = new List<ListRabbit>();
        private static HashSet<string> processedTimestamps = new HashSet<string>();
        public static DateTime lastEmail = DateTime.Now;
        public static int emailCount = 0;
        public static string currentName = "";
        public static bool IsExpired = true;
        public static async Task RabbitAccount(
            BukalapakData.BukalapakDatas message,
            Account account,
            string PesanProduk,
            string PesanTransaksi,
            string AgentId = "0",
            long msgId = 0,
            bool dariCRM = false
        )
        {
            int Step = 0;
            try
            {
                Step = 4;
                // The per-message TTL argument has to match what the queue was declared with on
                // the broker. A mismatch in x-message-ttl makes the declare fail with a
                // precondition error.
                var argm = new Dictionary<string, object>(); argm.Add("x-message-ttl", ChatM.RabbitExpired);
                var rabbitMQAgent = new ChatManagerShared.Helpers.RabbitMQAgent(clientAgent, Account, ChatM.Queue_Web + "-" + ChatM.Cfg.Rabbit_Domain, true, false, false, argm);
                Step = 5;
                var LstQueue = new RabbitMsg();
                var Data = new Campaign();
                var Detail = new CampaignResult();
                var Contact = new CampaignContact();
                // If building the record fails, the exception is logged and publishing still goes
                // ahead at step 99. That means a partially filled record can be sent to the queue.
                try
                {
                    Step = 6;
                    Data.Id = msgId;
                    Data.Name = null;
                    Data.Desc = "";
                    Data.Status = 0;
                    Data.Start = DateTime.Now.ToUniversalTime();
                    Data.End = DateTime.Now.ToUniversalTime();
                    Data.ChannelId = 1492;
                    // Records that come from CRM are always labelled "Bukalapak". Otherwise the
                    // agent's display name is used once MessageReceived has fetched it;
                    // currentName is cleared on every reconnect, so until the next message arrives
                    // the generic label is used.
                    Data.ChannelNm = (dariCRM
                        ? "Bukalapak"
                        : (currentName != "" ? currentName : "Bukalapak"));
                    Data.AccountIds = "0";
                    Data.ListIds = "0";
                    Data.Tags = "";
                    Data.Subject = "";
                    Data.ShortLink = 0;
                    Data.BodyType = 0;
                    Data.Body = "";
                    // The raw server timestamp is used as the alias for this message. When a reply
                    // reference exists, it is joined to the referenced message id with the
                    // "[-|<=IdAlias=>|-]" separator, so whatever reads BodyText must split on that
                    // exact token.
                    String idAlias = $"{message.msg_sv_ts}";
                    // Only types[0] and types[1] are examined for a reply marker. A reply type at
                    // index 2 or later is ignored, and BodyText falls back to the bare alias.
                    if (message.types.Count > 0)
                    {
                        if (message.types[0].type == "reply")
                        {
                            Data.BodyText = $"{idAlias}[-|<=IdAlias=>|-]{message.types[0].referenced_message.id}";
                        }
                        else if (message.types.Count > 1)
                        {
                            if (message.types[1].type == "reply")
                            {
                                Data.BodyText = $"{idAlias}[-|<=IdAlias=>|-]{message.types[1].referenced_message.id}";
                            }
                            else
                            {
                                Data.BodyText = idAlias;
                            }
                        }
                        else
                        {
                            Data.BodyText = idAlias;
                        }
                    }
                    else
                    {
                        Data.BodyText = idAlias;
                    }
                    Data.BodyHtml = "";
                    Data.Attachment = "[]";
                    Data.DataExcel = null;
                    Data.DataLookupBy = null;
                    Data.ColumnExcel = "";
                    Step = 7;
                    Detail.Id = 0;
                    Detail.CampaignId = 0;
                    Detail.ContactId = 0;
                    Detail.Subject = "";
                    Detail.BodyType = 1;
                    Detail.Status = 1;
                    var types = message.types;

                    if (types.Count > 0)
                    {
                        string typeKeuar = types[0].type;
                        string reference_type = types[0].reference_type;
                        // With two or more types, the status is forced to 11 and the body type
                        // comes from types[0] alone. Anything other than image or products is
                        // treated as a transaction, so a text reply paired with another type gets
                        // body type 14.
                        if (types.Count > 1)
                        {
                            var referenced_message_types1 = types[1].referenced_message.types;

                            Detail.Status = 11; // sent
                            string typeReply = message.types[0].type;
                            if (typeReply == "image") // img
                            {
                                // Images carry no text body. Detail.Body is a JSON object such as
                                // {"Filename":"<content>"}, and message.content is taken to be the
                                // image file reference.
                                Detail.BodyType = 3;
                                var ImgContact = new Dictionary<string, Object>();
                                ImgContact.Add("Filename", message.content);
                                Detail.Body = JsonConvert.SerializeObject(ImgContact);
                            }
                            else if (typeReply == "products")
                            {
                                Detail.BodyType = 11;
                                Data.BodyHtml = PesanProduk;
                            }
                            else
                            {
                                Detail.BodyType = 14;
                                Data.BodyHtml = PesanTransaksi;
                            }
                        }
                        else
                        {
                            // With a single type, only image, products, transaction, reply and
                            // gray set anything. Any other type string leaves Detail.Body unset,
                            // with body type 1 and status 1.
                            if (typeKeuar == "image") // img
                            {
                                Detail.BodyType = 3;
                                var ImgContact = new Dictionary<string, Object>();
                                ImgContact.Add("Filename", message.content);
                                Detail.Body = JsonConvert.SerializeObject(ImgContact);
                            }
                            else if (typeKeuar == "products")
                            {
                                Detail.BodyType = 11;
                                Data.BodyHtml = PesanProduk;
                            }
                            else if (typeKeuar == "transaction") // trs
                            {
                                Detail.BodyType = 14;
                                Data.BodyHtml = PesanTransaksi;
                            }
                            else if (typeKeuar == "reply") // reply
                            {
                                Detail.Status = 11;// sent
                                Detail.Body = message.content;
                            }
                            else if (typeKeuar == "gray")
                            {
                                Detail.Body = message.content;
                            }
                        }
                    }
                    else
                    {
                        Detail.Body = message.content;
                    }
                    Detail.Tags = "";
                    Detail.IsRead = 0;
                    Detail.ReadDate = null;
                    Detail.Created = DateTime.Now.ToUniversalTime();
                    Detail.Sent = null;
                    Detail.Up = DateTime.Now.ToUniversalTime();
                    // ProcessBy holds the account id, and the agent id goes into Note. Consumers
                    // of the web queue treat a non-null Note as a record to forward over the
                    // socket.
                    Detail.ProcessBy = account.Id;
                    Detail.Note = AgentId;
                    Step = 8;
                    Contact.Id = 0;
                    Contact.Name = message.rcvr_id;
                    Contact.Phone = null;
                    Contact.Email = null;
                    Contact.ExtId = null;
                    Contact.Username = null;
                    Contact.AccesHash = null;
                    Step = 9;
                    // Each queued record gets a fresh generated id, so publishing the same
                    // marketplace message twice produces two distinct records.
                    LstQueue.Id = ChatManagerShared.IdGenerator2.NextId();
                    LstQueue.TenantId = ChatM.CurrentUser.TenantId;
                    LstQueue.Secret = ChatM.CurrentUser.Secret;
                    LstQueue.Cmd = "Account";
                    LstQueue.Source = "Success";
                    LstQueue.SenderId = message.sndr_id;
                    LstQueue.SenderName = null;
                    LstQueue.ToId = message.rcvr_id;
                    LstQueue.ToName = null;
                    LstQueue.Data = Data;
                    LstQueue.Detail = Detail;
                    var dateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    // msg_sv_ts is divided by 1000 before being added as milliseconds, so the
                    // server timestamp is treated as microseconds since the Unix epoch. For
                    // example, 1700000000000000 becomes 1700000000000 ms, which lands in November
                    // 2023 UTC.
                    dateTime = dateTime.AddMilliseconds(message.msg_sv_ts / 1000d).ToUniversalTime();
                    LstQueue.Created = dateTime;
                    LstQueue.Contact = Contact;
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"RabbitAccount step {Step}: {ex.Message}", "Error");
                }
                Step = 99;
                rabbitMQAgent.BasicPublish("", ChatM.Queue_Web + "-" + ChatM.Cfg.Rabbit_Domain, null, Newtonsoft.Json.JsonConvert.SerializeObject(LstQueue));
            }
            catch (Exception ex)
            {
                Console.WriteLine($"RabbitAccount step {Step}: {ex.Message}", "Error");
            }
        }

        /// <summary>
        /// This currently returns an empty response and does nothing with its arguments.
        /// </summary>
        public static async Task<RsApi<List<BotResponse>>> RabbitAccountBOT(
        string to,
        dynamic msg,
        Account account,
        string TipeMsg = "text",
        string urlFile = "https://id.chatapp.example/Inbox/img/product-not-found.png"
        )
        {
            return new RsApi<List<BotResponse>>();
        }

        public static async Task Main(string[] args)
        {
            try
            {
                CloudflareAPI.Secret = ChatM.Cfg.MercS;

                var F4B_Phone_this = ChatM.CurrentUser.ChatId;
                Session =  LoadSession();
                Log.Information($"F4B_Phone_this {F4B_Phone_this}");

                // The folder is worked out from the loaded ChatManagerShared assembly, with the
                // file name stripped for both Windows and Linux builds. If that assembly is not
                // loaded, FirstOrDefault returns null and this throws.
                string getfllocation = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(p => p.GetName().Name == "ChatManagerShared")
                .Location.Replace("ChatManagerShared.dll", "").Replace("ChatManagerShared.so", "");
                Log.Information($"Your folder location:: {getfllocation}");
                Log.Information($"First Check App in:: {AppContext.BaseDirectory}");
                Log.Information("========= Merchant Account =========");
                Log.Information($"Sid :: {Session.Fr?.F4b_Sid}");
                Log.Information($"Server :: {Session.Fr?.F4b_Dc}");
                Log.Information($"Phone :: {F4B_Phone_this}");
                Log.Information($"HP :: {BukalapakSession.Device_Id}");
                Console.CancelKeyPress += Program_CancelKeyPress;
                AppDomain.CurrentDomain.ProcessExit += new EventHandler(CurrentDomain_ProcessExit);

                // Queues and the socket are set up only when a session and a chat id both exist.
                // Otherwise Main returns right away without waiting on ExitEvent.
                if (Session.Fr != null && !String.IsNullOrEmpty(F4B_Phone_this))
                {
                    DateTime date = DateTime.UtcNow;
                    DateTime utcTime = new DateTimeOffset(date).UtcDateTime;
                    try
                    {
                        var exchange = ChatM.Cfg.Rabbit_User;
                        var queue = ChatM.Queue_Web;
                        var routingKey = ChatM.Queue_Web;
                        Log.Information("========= Info Rabbit =========");
                        Log.Information($"Connecting to:: {ChatM.Cfg.Rabbit_Host}:5672");
                        Log.Information($"Exchange:: {exchange}");
                        Log.Information($"Queue:: {ChatM.Queue_Web}");
                        var factory = new ConnectionFactory() { 
                            UserName = ChatM.Cfg.Rabbit_User, 
                            Password = ChatM.Cfg.Rabbit_Key, 
                            VirtualHost = ChatM.Cfg.Rabbit_User, 
                            HostName = ChatM.Cfg.Rabbit_Host,
                            AutomaticRecoveryEnabled = true,
                            RequestedHeartbeat = TimeSpan.FromSeconds(60),
                            Port = 5672
                        };
                        var connection = factory.CreateConnection();
                        var channel = connection.CreateModel();

                        //reset queue
                        channel.QueueDeclare(queue: queue,
                                            durable: true,
                                            exclusive: false,
                                            autoDelete: false,
                                            arguments: null);

                        // Every start purges the web queue, so messages that piled up while the
                        // process was down are discarded rather than replayed.
                        channel.PurgeQueue(queue);
                        var consumer = new EventingBasicConsumer(channel);
                        consumer.Received += (model, ea) =>
                        {
                            try
                            {
                                Log.Information("========= Rabbit Query =========");
                                var body = ea.Body.ToArray();
                                var message = Encoding.UTF8.GetString(body);
                                var itm = JsonConvert.DeserializeObject<ChatManagerShared.RabbitMsg>(message);

                                Log.Information("Queue: " + message);
                                if (itm.Data.Body != null)
                                {
                                    // Eula notices that this process sent itself are dropped.
                                    // Because of the early return, the BasicAck at the end of the
                                    // handler is skipped, and those messages stay unacknowledged
                                    // on the channel.
                                    if (itm.Data.Body.Contains("eula-trial") && itm.Source == "Send")
                                    {
                                        return;
                                    }

                                    if (itm.Data.Body.Contains("eula-end") && itm.Source == "Send")
                                    {
                                        return;
                                    }
                                }

                                // Records carrying a Note, or whose Imported flag is missing,
                                // count as pending, but only those with Imported set are actually
                                // forwarded over the socket.
                                if ((itm.Data.Note != null) || (itm.Imported ?? true))
                                {
                                    if(itm.Imported != null){
                                        clientAgent.Send(JsonConvert.SerializeObject(new
                                        {
                                            action = ObsalinSession.wsRabbitPending, 
                                            data = new
                                            {
                                                cmd = itm.Cmd,
                                                source = itm.Source,
                                                taskId = 0,
                                                schedule = itm.Schedule,
                                                stateCode = EnumStateCode.Success,
                                                contact = itm.Contact,
                                                message = itm.Data,
                                                detail = itm.Detail
                                            }
                                        }));
                                    }
                                }
                                else
                                {
                                    Log.Information("\n============ Rabbit Data ===========");
                                    Log.Information("Agent: " + itm.Detail.ProcessBy);
                                    Log.Information("Body:" + itm.Detail.Body);
                                    Log.Information("==========================\n");
                                    if (itm.Detail.ProcessBy != ChatM.CurrentUser.UserID)
                                    {
                                        Task.Delay(300);
                                    }
                                    // The cache list is trimmed from the front once it reaches
                                    // ChatM.ListCacheRbt entries, keeping it at a bounded size,
                                    // oldest first out.
                                    if (ListPsnRbt.Count >= ChatM.ListCacheRbt)
                                    {
                                        ListPsnRbt.Remove(ListPsnRbt[0]);
                                    }
                                }
                            }
                            catch (Exception er)
                            {
                                Log.Information($"Rabbit Event Error: {er.Message}");
                            }
                            // Acknowledgement comes after the try/catch, so a message that fails
                            // to parse is still acked and never redelivered.
                            channel.BasicAck(ea.DeliveryTag, false);
                        };
                        channel.QueueBind(queue: queue,
                                   exchange: exchange,
                                   routingKey: queue);
                        // autoAck is false, so delivery depends on the explicit BasicAck calls
                        // inside the handlers.
                        channel.BasicConsume(queue, false, consumer);

                        Log.Information("Rabbit Connected");
                    }
                    catch (Exception ex)
                    {
                        Log.Error($"Rabbit Error > {ex.Message}");
                    }

                    try
                    {
                        var exchange2 = ChatM.Cfg.Rabbit_User;
                        var queue2 = ChatM.Queue_Web + "-" + ChatM.Cfg.Rabbit_Domain;
                        // The routing key matches the queue name, the same queue that
                        // RabbitAccount publishes to.
                        var routingKey2 = ChatM.Queue_Web + '-' + ChatM.Cfg.Rabbit_Domain;
                        var factory2 = new ConnectionFactory() {
                            UserName = ChatM.Cfg.Rabbit_User,
                            Password = ChatM.Cfg.Rabbit_Key,
                            VirtualHost = ChatM.Cfg.Rabbit_User,
                            HostName = ChatM.Cfg.Rabbit_Host,
                            AutomaticRecoveryEnabled = true,
                            RequestedHeartbeat = TimeSpan.FromSeconds(60),
                            Port = 5672
                        };
                        var connection2 = factory2.CreateConnection();
                        var channel2 = connection2.CreateModel();

                        channel2.QueueDeclare(queue: queue2,
                                            durable: true,
                                            exclusive: false,
                                            autoDelete: false);

                        var consumer2 = new EventingBasicConsumer(channel2);
                        consumer2.Received += (model, ea) =>
                        {
                            try
                            {
                                var body = ea.Body.ToArray();
                                var message = Encoding.UTF8.GetString(body);
                                var itm = JsonConvert.DeserializeObject<ObsalinAccount.RabbitAccountMsg>(message);

                                Log.Information("Queue: " + message);

                                Log.Information("\n============ Rabbit Data ===========");
                                Log.Information("Agent: " + itm.Detail.ProcessBy);
                                Log.Information("Body:" + itm.Data.BodyText);
                                Log.Information("==========================\n");
                                // This compares against ChatId, whereas the first consumer
                                // compares ProcessBy with UserID.
                                if (itm.Detail.ProcessBy != ChatM.CurrentUser.ChatId)
                                {
                                    Task.Delay(300);
                                }
                            }
                            catch (Exception er)
                            {
                                Log.Information($"Rabbit Event Error: {er.Message}");
                            }
                            channel2.BasicAck(ea.DeliveryTag, false);
                        };
                        channel2.QueueBind(queue: queue2,
                                   exchange: exchange2,
                                   routingKey: queue2);
                        channel2.BasicConsume(queue2, false, consumer2);

                        Log.Information("Rabbit2  Connected");
                    }
                    catch
                    {
                        Log.Information("Rabbit Error");
                    }

                    await LoadTokenCampaign();

                    var exitCode = new ManualResetEvent(false);

                    if (BukalapakSession != null)
                    {
                        try
                        {
                            var url = "wss://api-integrations.chatapp.example";
                            var exitEvent = new ManualResetEvent(false);

                            // IsConnected starts out true, which lets the first disconnection
                            // start the reconnect loop. Any earlier reconnect loop is cancelled
                            // before a new token is created.
                            IsConnected = true;

                            if (cancellationTokenSourceReconnnect != null)
                                cancellationTokenSourceReconnnect.Cancel();
                            cancellationTokenSourceReconnnect = new CancellationTokenSource();

                            StopReconnectWebsocketClient();
                            ReconnectWebsocketClient(cancellationTokenSourceReconnnect.Token);

                            var desc = "Obsalin ChatManager API 2024 05 09";
                            var client = new WebsocketClient(new Uri(url), () => {
                                var websocket = new ClientWebSocket() {
                                    Options = { KeepAliveInterval = TimeSpan.FromSeconds(5) }
                                };
                                return websocket;
                            });

                            client.Name = desc;

                            // Every (re)connection marks the agent as ready and not expired, and
                            // clears the cached name so it is fetched again on the next message.
                            client.ReconnectionHappened.Subscribe(async (info) => {
                                IsRunningReconnect = false;
                                IsExpired = false;
                                currentName = "";
                                SendChangeStatus(new ChatM.ObsalinAgent
                                {
                                    IsReady = true,
                                    IsExpired = false
                                });
                                Log.Information($"\u001b[92mConnected to Socket \u001b[97m");
                            });

                            client.DisconnectionHappened.Subscribe(async (info) => {
                                Log.Warning("\u001b[91mSocket Disconnected,\u001b[97m type: {type} {1}", info.Type, info.Exception?.Message);
                                // The status is reported as expired before checking the disconnect
                                // type, so even a disconnect the user asked for reports expired.
                                IsExpired = true;
                                SendChangeStatus(new ChatM.ObsalinAgent
                                {
                                    IsReady = true,
                                    IsExpired = true
                                });

                                if (info.Type == DisconnectionType.ByUser) return;
                                // IsConnected acts as a one-shot guard: only the first
                                // disconnection after a received message restarts the reconnect
                                // loop. Later disconnections wait until a message sets it back.
                                if (IsConnected)
                                {
                                    IsConnected = false;
                                    StopReconnectWebsocketClient();

                                    cancellationTokenSourceReconnnect = new CancellationTokenSource();
                                    ReconnectWebsocketClient(cancellationTokenSourceReconnnect.Token);
                                }
                                if (info.Exception != null)
                                {
                                    // A 404 returned in place of the 101 upgrade response is read
                                    // as an expired session, and expiry info is sent. The match
                                    // depends on the exact wording of the exception message.
                                    if (info.Exception.Message.Contains("The server returned status code '404' when status code '101' was expected."))
                                    {
                                        await SendInfoExpired();
                                    }
                                }
                            });

                            client.MessageReceived.Subscribe(async msg =>
                            {
                                IsConnected = true;
                                if (String.IsNullOrEmpty(currentName))
                                {
                                    // The account name is fetched lazily on the first message
                                    // after it has been cleared, so there is one lookup per
                                    // reconnect.
                                    var getMe = (BukalapakData.cUser)await GetInfo(Account.Id.ToString());
                                    if (getMe != null)
                                    {
                                        currentName = getMe.data.name;
                                    }
                                }
                                PesanMasuk(msg, Account);
                            });
                        }
                        catch (Exception ex)
                        {
                            Log.Warning("Request Error Websocket: " + ex.Message);
                        }
                    }

                    // This blocks the main thread until ProcessExit sets ExitEvent. All of the
                    // work runs on the callbacks.
                    ExitEvent.WaitOne();
                }
            }
            catch (JsonReaderException ex)
            {
                Log.Error("Error: " + ex.Message);
                Console.BackgroundColor = ConsoleColor.Red;

                Console.WriteLine("[Error] " + ex.Message);
                Console.ReadLine();
            }
        }

        public static void Program_CancelKeyPress(object sender, ConsoleCancelEventArgs args)
        {
            Log.Information("Exiting Program");
            SendChangeStatus(new ChatM.ObsalinAgent
            {
                IsReady = true,
                IsExpired = true
            });
            Log.Information($"\u001b[91mWait a seconds to exit...\u001b[97m");
            Log.Information($"\u001b[92mWait a seconds to exit...\u001b[97m");
            // The six two-second waits hold off exit for about 12 seconds, which gives the status
            // change time to be sent before Environment.Exit.
            Task.Delay(2000).Wait();
            Log.Information($"\u001b[91mWait a seconds to exit...\u001b[97m");
            Log.Information($"\u001b[92mWait a seconds to exit...\u001b[97m");
            Task.Delay(2000).Wait();
            Log.Information($"\u001b[91mWait a seconds to exit...\u001b[97m");
            Log.Information($"\u001b[92mWait a seconds to exit...\u001b[97m");
            Task.Delay(2000).Wait();
            Log.Information($"\u001b[91mWait a seconds to exit...\u001b[97m");
            Log.Information($"\u001b[92mWait a seconds to exit...\u001b[97m");
            Task.Delay(2000).Wait();
            Log.Information($"\u001b[91mWait a seconds to exit...\u001b[97m");
            Log.Information($"\u001b[92mWait a seconds to exit...\u001b[97m");
            Task.Delay(2000).Wait();
            Log.Information($"\u001b[91mWait a seconds to exit...\u001b[97m");
            Log.Information($"\u001b[92mWait a seconds to exit...\u001b[97m");
            Task.Delay(2000).Wait();
            Environment.Exit(0);
        }

        static void CurrentDomain_ProcessExit(object sender, EventArgs e)
        {
            SendChangeStatus(new ChatM.ObsalinAgent
            {
                IsReady = true,
                IsExpired = true
            });
            Log.Information($"\u001b[91mShutting Down...\u001b[97m");
            Log.Information($"\u001b[92mShutting Down...\u001b[97m");
            // Releases the WaitOne in Main so that it can return.
            ExitEvent.Set();
        }
        /// <summary>
        /// Reconnect timing settings, read by the reconnect loop.
        /// </summary>
        private static int TimeReconnected = 15; // seconds
        private static int MaxReconnected = 3;

        private static int CountReconnected = 0;
        private static bool IsRunningReconnect = false;
        private static bool IsConnected = true;
        private static CancellationTokenSource cancellationTokenSourceReconnnect = new CancellationTokenSource();

    }
}
