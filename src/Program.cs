/*
 * Runs one chat agent process for a single account, started with account JSON, session JSON and a
 * local port as arguments, or, under a debugger, from session files on disk. It first connects to
 * a coordinator over a loopback websocket and sends "init". The coordinator's reply fills ChatM
 * settings and the API session by reflection and then calls Start. StartWithCookies opens a second
 * websocket to the account URL with session cookies, tracks IsConnected, and on disconnection
 * starts a retry loop with growing delays that StopReconnectWebsocketClient can cancel. All shared
 * state is static: Account, Session, the parsed session data, both clients, and the reconnect
 * flags and counters.
 */
using static AlteRen.BukalapakData;
using ChatManagerShared;
using static ChatManagerShared.ChatM;
using ChatManagerShared.Models.WebsocketAgent;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Websocket.Client;

namespace AlteRen
{
    public partial class Program
    {
        /// <summary>
        /// Current account; UpdateSession, UpdateBotAndRestart, Stop and the "updateAccount"
        /// command replace it, and every message to the coordinator takes its Id from here.
        /// </summary>
        public static Account Account;
        public static string ApiUrl;
        public static string ApiUrlImage;
        public static string sndr_idvalidasi = "";
        /// <summary>
        /// Connection to the account URL; StartWithCookies builds it once, and later calls only
        /// restart it when it is not running.
        /// </summary>
        public static IWebsocketClient client;
        /// <summary>
        /// Loopback connection to the coordinator; when it drops, the whole process exits.
        /// </summary>
        public static WebsocketClient clientAgent;

        private static async Task Main(string[] args)
        {
            // Under a debugger, the coordinator's three arguments are rebuilt from a session file,
            // so the normal start path below runs unchanged.
            if (Debugger.IsAttached)
            {
                // Walks up from the executable folder to the ancestor with this name; see
                // GetDirectoryPath for the null case.
                string pathRoot = GetDirectoryPath(AppDomain.CurrentDomain.BaseDirectory, "ObsalinChatManager");

                var sessionFiles = Directory.GetFiles(pathRoot + @"\NoboxChatManagerApp\Sessions", "*Bukalapak*.json", SearchOption.TopDirectoryOnly);
                if (sessionFiles.Length > 0)
                {
                    try
                    {
                        var sessionConfig = new ChatSessions();
                        
                        var index = 0;
                        // With several matching files, the user picks one by index. The index
                        // counts only files that parsed, so a file that fails to read shifts the
                        // numbers of the files after it.
                        if (sessionFiles.Length > 1)
                        {
                            var listSession = new List<ChatSessions>();
                            Console.WriteLine("Avaible Session '{index}. {accountId}-{accountName}':\n");
                            foreach (var file in sessionFiles)
                            {
                                try
                                {
                                    string jsonString = File.ReadAllText(file);
                                    ChatSessions cSession = JsonConvert.DeserializeObject<ChatSessions>(jsonString);
                                    listSession.Add(cSession);
                                    Console.WriteLine($"{index}. {cSession.account.Id}-{cSession.account.Name}");
                                    index++;
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine(ex.Message);
                                }
                            }
                            Console.WriteLine("\nPlease choose session to debugging. by inputing index:");
                            var selectedIndex = Console.ReadLine();
                            
                            try
                            {
                                // A non-numeric or out-of-range entry throws here and ends the
                                // process with exit code 0.
                                sessionConfig = listSession[int.Parse(selectedIndex)];
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("Session json Index is invalid");
                                System.Environment.Exit(0);
                            }
                            
                            

                        }
                        else
                        {
                            string jsonString = File.ReadAllText(sessionFiles[0]);
                            sessionConfig = JsonConvert.DeserializeObject<ChatSessions>(jsonString);
                        }
                        // The order must match what the start path reads: args[0] is the account
                        // JSON, args[1] is the whole session JSON, and args[2] is the port.
                        var listConfig = new List<string>();
                        listConfig.Add(JsonConvert.SerializeObject(sessionConfig.account));
                        listConfig.Add(JsonConvert.SerializeObject(sessionConfig));
                        listConfig.Add("6431");
                        args = listConfig.ToArray();

                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"Session Agent BlibliCom Error {ex.Message}");
                    }
                }
                else
                {
                    Console.WriteLine($"Agent Bukalapak not found");
                }
            }
            #region Start from the coordinator's arguments
            // All three arguments are required; with fewer, nothing starts and Main returns.
            if (args.Length > 2)
            {
                try
                {
                    //get Account
                    Account = JsonConvert.DeserializeObject<Account>(args[0]);
                    
                    
                    // ChatM.Accounts may not exist yet in a fresh process, so it is created before
                    // this account is added.
                    if (ChatM.Accounts == null)
                    {
                        ChatM.Accounts = new List<Account>();
                    }

                    ChatM.Accounts.Add(Account);
                    
                    Console.Title = $"#{Account.TenantId} {Assembly.GetExecutingAssembly().GetName()} - {Account.Id} - {Account.Name}";

                    //get session
                    Session = JsonConvert.DeserializeObject<ChatSessions>(args[1]);
                    // Session.data is itself a JSON string, so it is parsed a second time into the
                    // site session data that StartWithCookies reads its cookies from.
                    BukalapakSession = JsonConvert.DeserializeObject<BukalapakSessionData>(Session.data);

                    int port = int.Parse(args[2]);
                    // This only connects to the coordinator and sends "init". The site connection
                    // starts later, when the coordinator's "init" reply reaches MsgWebsocketAgent.
                    await StartWebsocketAgent(port);
                    Console.CancelKeyPress += Program_CancelKeyPress;
                    AppDomain.CurrentDomain.ProcessExit += new EventHandler(CurrentDomain_ProcessExit);
                    // Blocks the main thread so the process stays alive while websocket callbacks
                    // do the work.
                    Console.ReadLine();
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Agent Bukalapak error init {ex.Message}");
                }
            }
            else
            {
                Console.WriteLine($"Agent Bukalapak don't have argument");
            }
            #endregion
        }

        /// <summary>
        /// The agent object is serialized to a JSON string and then placed inside data, so the
        /// payload is JSON nested in JSON. clientAgent must already be started.
        /// </summary>
        public static void SendChangeStatus(ObsalinAgent agent)
        {
            MessageAgent msgAgent = new MessageAgent()
            {
                accountId = Account.Id,
                cmd = "changeStatus",
                data = new Dictionary<string, object>() { { "agent", JsonConvert.SerializeObject(agent) } }
            };
            clientAgent.Send(JsonConvert.SerializeObject(msgAgent));
        }

        public static async Task StartWebsocketAgent(int port)
        {
            // Step records how far setup got, so the catch block can say where it failed.
            int Step = 0;
            try
            {
                Console.WriteLine("Getting info from ChatManager...");


                var url = new Uri($"ws://127.0.0.1:{port}");
                var cookieAgent = new System.Net.CookieContainer();
                // The coordinator tells agents apart by this accountId cookie, which is sent on
                // the handshake.
                var loginCookie = new System.Net.Cookie("accountId", $"{Account.Id}", "/", "127.0.0.1");
                cookieAgent.Add(loginCookie);
                var factory = new Func<ClientWebSocket>(() =>
                {
                    var client = new ClientWebSocket()
                    {
                        Options =
                        {
                            KeepAliveInterval = TimeSpan.FromSeconds(5),
                            Cookies = cookieAgent
                        }
                    };
                    return client;
                });
                clientAgent = new WebsocketClient(url, factory) { Name = "Agent" };
                // Library reconnection is off, so a dropped coordinator link is never retried; the
                // disconnect handler below ends the process instead.
                clientAgent.IsReconnectionEnabled = false;
                clientAgent.LostReconnectTimeout = null;
                clientAgent.ErrorReconnectTimeout = null;


                clientAgent.ReconnectionHappened.Subscribe(info =>
                {
                    Console.WriteLine($"\x1b[32mConnected to Agent Server");
                });
                Step = 7;
                clientAgent.DisconnectionHappened.Subscribe(async info =>
                {
                    Console.WriteLine($"Agent Disconnection happened, type: {info.Type}, error: {info.Exception?.Message}");
                    // The agent cannot work without the coordinator, so it exits rather than run
                    // without one.
                    Environment.Exit(0);
                });
                Step = 8;
                clientAgent.MessageReceived.Subscribe(msg => MsgWebsocketAgent(msg));
                Step = 9;
                // StartOrFail throws when the first connection fails, so neither message below is
                // sent and the catch block reports the step.
                await clientAgent.StartOrFail();

                if (Debugger.IsAttached)
                {
                    var dbgMsg = new MessageAgent()
                    {
                        accountId = Account.Id,
                        cmd = "debug",
                        data = new Dictionary<string, object>() { { "Account", JsonConvert.SerializeObject(Account) } }
                    };
                    clientAgent.Send(JsonConvert.SerializeObject(dbgMsg));
                }

                // The coordinator answers with an "init" command that carries configuration;
                // MsgWebsocketAgent handles it.
                var initMsg = new MessageAgent()
                {
                    accountId = Account.Id,
                    cmd = "init",
                    data = null
                };
                clientAgent.Send(JsonConvert.SerializeObject(initMsg));

            }
            catch (Exception ex)
            {
                // Failures whose message contains "code '404'" are not logged.
                if (!String.IsNullOrEmpty(ex.Message) && !ex.Message.Contains("code '404'"))
                {
                    Console.WriteLine($"StartWebsocketAgent step {Step}: {ex.Message}");
                }
            }
        }

        #region Helper
        /// <summary>
        /// Assigns a public static field by name. The value is serialized and then parsed as the
        /// field's own type, so nested values that arrive as generic JSON objects from the message
        /// dictionary become the declared type. A missing type or field is logged and skipped
        /// without throwing.
        /// </summary>
        private static void SetStaticField(System.Type classType, string fieldName, object value)
        {
            if (classType == null)
            {
                Console.WriteLine($"Class '{classType}' not found.");
                return;
            }

            FieldInfo field = classType.GetField(fieldName, BindingFlags.Static | BindingFlags.Public);
            if (field == null)
            {
                Console.WriteLine($"Field '{fieldName}' not found in class '{classType}'.");
                return;
            }

            try
            {
                var json = JsonConvert.SerializeObject(value);
                object convertedValue = JsonConvert.DeserializeObject(json, field.FieldType);
                field.SetValue(null, convertedValue);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error setting value for field '{fieldName}' in class '{classType}': {ex.Message}");
            }
        }


        #endregion Helper

        #region internal message
        /// <summary>
        /// Handles every coordinator command. Messages with empty text, or with an accountId other
        /// than the current Account.Id, are ignored. Unknown commands fall through the switch and
        /// do nothing.
        /// </summary>
        public static void MsgWebsocketAgent(ResponseMessage msg)
        {
            if (!String.IsNullOrEmpty(msg.Text))
            {
                var msgAgent = JsonConvert.DeserializeObject<MessageAgent>(msg.Text);
                if (Account.Id == msgAgent.accountId)
                {
                    switch (msgAgent.cmd)
                    {
                        case "init":
                            if (msgAgent.data != null)
                            {
                                msgAgent.data.Keys.ToList().ForEach(key =>
                                {
                                    // The "Cfg" branch replaces ChatM.ApiSession with a new
                                    // instance built from Cfg.BaseUrl. The "ApiSession" entry must
                                    // therefore be processed after "Cfg", or its values are
                                    // written to the instance that is then replaced.
                                    if (key == "Cfg")
                                    {
                                        SetStaticField(typeof(ChatM), key, msgAgent.data[key]);
                                        ChatM.ApiSession = new ApiSession(ChatM.Cfg.BaseUrl);
                                    }
                                    else if (key == "ApiSession")
                                    {
                                        var sAS = JsonConvert.SerializeObject(msgAgent.data[key]);
                                        // The entry arrives as a generic JSON object, so it is
                                        // turned into a dictionary to read single properties. Null
                                        // properties are skipped and keep their current values,
                                        // and keys not listed in the switch are ignored.
                                        var dicAS = JsonConvert.DeserializeObject<Dictionary<string, object>>(sAS);
                                        dicAS.Keys.ToList().ForEach(keyAS =>
                                        {
                                            if (dicAS[keyAS] != null)
                                            {
                                                switch (keyAS)
                                                {
                                                    case "SdhLogin":
                                                        // The direct casts work because JSON booleans and
                                                        // strings come back as bool and string. A value of
                                                        // another JSON type would throw an invalid cast.
                                                        ChatM.ApiSession.SdhLogin = (Boolean)dicAS[keyAS];
                                                        break;
                                                    case "Cookie":
                                                        ChatM.ApiSession.Cookie = (String)dicAS[keyAS];
                                                        break;
                                                    case "csrfToken":
                                                        ChatM.ApiSession.csrfToken = (String)dicAS[keyAS];
                                                        break;
                                                    case "cvafName":
                                                        ChatM.ApiSession.cvafName = (String)dicAS[keyAS];
                                                        break;
                                                    case "cvafValue":
                                                        ChatM.ApiSession.cvafValue = (String)dicAS[keyAS];
                                                        break;
                                                    case "cvanaName":
                                                        ChatM.ApiSession.cvanaName = (String)dicAS[keyAS];
                                                        break;
                                                    case "cvanaValue":
                                                        ChatM.ApiSession.cvanaValue = (String)dicAS[keyAS];
                                                        break;
                                                    case "ResponseCookie":
                                                        // A cookie array arrives as a generic JSON array, so
                                                        // it is serialized again and parsed as a list of
                                                        // cookies.
                                                        var Cookies = JsonConvert.SerializeObject(dicAS[keyAS]);
                                                        ChatM.ApiSession.ResponseCookie = JsonConvert.DeserializeObject<List<Cookie>>(Cookies);
                                                        break;
                                                }
                                            }

                                        });
                                    }
                                    else
                                    {
                                        // Any other key is treated as the name of a public static
                                        // field on ChatM; a key with no matching field only logs a
                                        // message.
                                        SetStaticField(typeof(ChatM), key, msgAgent.data[key]);
                                    }
                                });

                            }
                            Console.WriteLine("Getting info done. Starting...");
                            // Start is called even when init carries no data, and then runs with
                            // whatever settings ChatM already holds.
                            Start();
                            break;
                        case "rabbitMQBasicPublish":
                            if (msgAgent.data != null)
                            {
                                if (msgAgent.data.ContainsKey("isError"))
                                {
                                    // "isError" must be a JSON boolean, and "errorMsg" must be
                                    // present when it is true, because the indexer throws on a
                                    // missing key.
                                    if ((bool)msgAgent.data["isError"])
                                    {
                                        var errorMsg = msgAgent.data["errorMsg"];

                                        Log.Error($"rabbitMQBasicPublish Error {errorMsg}");
                                    }
                                }
                            }
                            break;
                        case "SessionExpired":
                            if (msgAgent.data != null)
                            {
                                if (msgAgent.data.ContainsKey("isError"))
                                {
                                    if ((bool)msgAgent.data["isError"])
                                    {
                                        var errorMsg = msgAgent.data["errorMsg"];

                                        Log.Error($"SessionExpired Error {errorMsg}");
                                    }
                                }
                            }
                            break;
                        case "rabbitMQMsgQueues":
                            if (msgAgent.data != null)
                            {
                                if (msgAgent.data.ContainsKey("message"))
                                {
                                    // The message value is itself a JSON string, so it is parsed
                                    // on its own before being handed to OnTimerSendMessage.
                                    var vRabbitMsg = JsonConvert.DeserializeObject<RabbitMsg>((string)msgAgent.data["message"]);
                                    OnTimerSendMessage(vRabbitMsg);
                                }
                            }
                            break;
                        case "updateSession":
                            if (msgAgent.data != null)
                            {
                                if (msgAgent.data.ContainsKey("session"))
                                {
                                    var vSession = JsonConvert.DeserializeObject<ChatSessions>((string)msgAgent.data["session"]);
                                    UpdateSession(vSession);
                                }
                            }
                            break;
                        case "updateAccount":
                            if (msgAgent.data != null)
                            {
                                if (msgAgent.data.ContainsKey("account"))
                                {
                                    var vAccount = JsonConvert.DeserializeObject<Account>((string)msgAgent.data["account"]);
                                    // Only the Account reference changes; no connection is
                                    // restarted, unlike UpdateSession.
                                    Account = vAccount;
                                }
                            }
                            break;
                        case "updateBot":
                            if (msgAgent.data != null)
                            {
                                if (msgAgent.data.ContainsKey("account"))
                                {
                                    var vAccount = JsonConvert.DeserializeObject<Account>((string)msgAgent.data["account"]);
                                    UpdateBot(vAccount);
                                }
                            }
                            break;
                    }
                }

            }
        }

        /// <summary>
        /// Disposes the site connection for the given account. The client field keeps the disposed
        /// object.
        /// </summary>
        public static void Stop(Account account)
        {
            int Step = 0;
            try
            {
                Account = account;
                Step = 1;
                client.Dispose();
                Step = 2;
                Console.WriteLine("Stop Account {0}", Account.Name);
            }
            catch (Exception ex)
            {
                Log.Error($"Stop step {Step}: {ex.Message}");
            }
        }
        /// <summary>
        /// Being async void, the caller cannot await this method, so every failure is caught and
        /// logged here. The session, account and parsed session data are all replaced before the
        /// restart, because Start and StartWithCookies read them.
        /// </summary>
        public static async void UpdateSession(ChatSessions session)
        {
            int Step = 0;
            try
            {
                Session = session;
                Account = session.account;
                BukalapakSession = JsonConvert.DeserializeObject<BukalapakSessionData>(Session.data);
                Step = 1;
                Serilog.Log.Information("Updating Session...");
                Step = 2;
                // The pending retry loop is cancelled first, so it does not call Start at the same
                // time as the restart below.
                StopReconnectWebsocketClient();
                await Start();
            }
            catch (Exception ex)
            {
                Log.Error($"UpdateSession step {Step}: {ex.Message}");
            }
        }
        
        /// <summary>
        /// Same flow as UpdateSession, but only the account changes; the session and its cookies
        /// stay as they are.
        /// </summary>
        public static async void UpdateBotAndRestart(Account account)
        {
            int Step = 0;

            try
            {
                Account = account;
                Step = 2;
                StopReconnectWebsocketClient();
                await Start();
                Step = 3;
            }
            catch (Exception ex)
            {
                Log.Error($"UpdateBotAndRestart step {Step}: {ex.Message}");
            }
        }
        /// <summary>
        /// Returns the first ancestor of initialPath, or initialPath itself, whose folder name
        /// equals the target, with a trailing separator. Returns null when no ancestor matches. For
        /// example, starting at C:\x\App\bin\Debug with target App returns C:\x\App\.
        /// </summary>
        private static string GetDirectoryPath(string initialPath, string targetDirectoryName)
        {
            DirectoryInfo currentDirectory = new DirectoryInfo(initialPath);

            while (currentDirectory != null && currentDirectory.Name != targetDirectoryName)
            {
                currentDirectory = currentDirectory.Parent;
            }

            if (currentDirectory != null && currentDirectory.Name == targetDirectoryName)
            {
                return currentDirectory.FullName + Path.DirectorySeparatorChar;
            }
            else
            {
                return null;
            }
        }
        #endregion


        #region ReconnectWebsocketClient

        /// <summary>
        /// Cancelling the token ends a pending delay in ReconnectWebsocketClient, whose
        /// cancellation handler then clears IsRunningReconnect; it is cleared here too, so that a
        /// new loop can start before the cancelled one has ended.
        /// </summary>
        public static void StopReconnectWebsocketClient()
        {
            try
            {
                // Resetting the count makes the next retry loop start again from the shortest
                // delay.
                CountReconnected = 0;
                IsRunningReconnect = false;
                // Before the first disconnection the token source has not been created yet; the
                // exception that Cancel throws then is swallowed by the empty catch.
                cancellationTokenSourceReconnect.Cancel();
            }
            catch (Exception ex)
            {

            }
            
        }
        /// <summary>
        /// Retries while IsConnected is false. The delay grows by TimeReconnected for each attempt,
        /// and the count wraps once it exceeds MaxReconnected. With a base of 5 and a maximum of 3,
        /// the waits are 5, 10, 15, 20 and then 5 seconds again. The loop ends when the
        /// ReconnectionHappened handler sets IsConnected, or when the token is cancelled.
        /// </summary>
        public static async Task ReconnectWebsocketClient(CancellationToken cancellationToken)
        {
            int Step = 0;
            try
            {
                // This guard keeps at most one retry loop running per process. The flag is cleared
                // in the cancellation handler, by StopReconnectWebsocketClient, and by Start when
                // its socket connects.
                if (!IsRunningReconnect)
                {
                    Step = 1;
                    IsRunningReconnect = true;
                    while (!IsConnected)
                    {
                        if (CountReconnected > MaxReconnected)
                        {
                            CountReconnected = 0;
                        }
                        CountReconnected++;
                        int timeReconnect = TimeReconnected * CountReconnected;
                        Step = 2;
                        if (!IsConnected)
                        {
                            try
                            {
                                // The loop starts only from the client's own disconnect handler,
                                // so client is not null here. Start is attempted only while the
                                // socket is stopped, and its exceptions are swallowed so the loop
                                // keeps retrying.
                                if (!client.IsRunning)
                                {
                                    Serilog.Log.Warning("Trying Reconnect Websocket..., Reconnect again in {0} seconds", timeReconnect);
                                    await Start();
                                }
                                else
                                {
                                    IsConnected = false;
                                }
                                
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                        Step = 3;
                        // A cancelled token ends this wait with an OperationCanceledException,
                        // which the handler below catches.
                        await Task.Delay(TimeSpan.FromSeconds(timeReconnect), cancellationToken);
                    }
                }
            }
            catch (OperationCanceledException ex)
            {
                CountReconnected = 0;
                IsRunningReconnect = false;
            }
            catch (Exception ex)
            {

                Log.Error("ReconnectWebsocketClient Step = {0}, {1}", Step, ex.Message);
            }
        }
        #endregion ReconnectWebsocketClient

        #region Start

        /// <summary>
        /// Tells the coordinator that the session has expired, every time it is called. An email
        /// notice goes out on the first call, and after that only when more than six hours have
        /// passed since the last one. The method has no await, so it runs to completion
        /// synchronously.
        /// </summary>
        public static async Task SendInfoExpired()
        {
            Serilog.Log.Warning($"Session Expired");
            var initMsg = new MessageAgent()
            {
                accountId = Account.Id,
                cmd = "SessionExpired",
                data = new Dictionary<string, object>() { { "Account", JsonConvert.SerializeObject(Account) } }
            };
            clientAgent.Send(JsonConvert.SerializeObject(initMsg));

            if (emailCount == 0)
            {
                emailCount++;
                lastEmail = DateTime.Now;
                EmailHelper.SendNotifSessionExpire(ChatM.CurrentUser.Email, ChatM.CurrentUser, Account);
            }
            else
            {
                var vTime = lastEmail.AddHours(6);
                if (vTime < DateTime.Now)
                {
                    emailCount++;
                    lastEmail = DateTime.Now;
                    EmailHelper.SendNotifSessionExpire(ChatM.CurrentUser.Email, ChatM.CurrentUser, Account);
                }
            }
        }

        /// <summary>
        /// Creates the site websocket on the first call only. Later calls restart the existing
        /// client if it has stopped, using the cookies captured when it was created.
        /// </summary>
        public static async Task StartWithCookies()
        {
            int Step = 0;
            try
            {
                Serilog.Log.Information("Starting...");
                Serilog.Log.Information("CookiesHelper loaded");
                //jika blm di buat maka buat
                if (client == null)
                {
                    Step = 1;
                    Step = 2;
                    var url = new Uri(Account.Url);
                    var cookie = new System.Net.CookieContainer();

                    #region ws
                    Step = 3;
                    #region stringBuilder

                    // Builds a single Cookie header from the account cookie and three session
                    // cookies, joined as "a=1; b=2; c=3; d=4".
                    StringBuilder cookieBuilder = new StringBuilder();
                    cookieBuilder.Append($"{Account.info.Cookie.name}={Account.info.Cookie.value}");
                    cookieBuilder.Append($"; {BukalapakSession.Cookies.TxxdsCookie.Name}={BukalapakSession.Cookies.TxxdsCookie.Value}");
                    cookieBuilder.Append($"; {BukalapakSession.Cookies.CtId.Name}={BukalapakSession.Cookies.CtId.Value}");
                    cookieBuilder.Append($"; {BukalapakSession.Cookies.contactor.Name}={BukalapakSession.Cookies.contactor.Value}");

                    Step = 4;
                    #endregion
                    // The library calls this factory for each connection attempt, so the cookies
                    // and headers are applied again on every restart. The factory also updates
                    // Step, so a failure inside it reports step 5 or 6.
                    var factory = new Func<ClientWebSocket>(() =>
                    {
                        
                        cookie.Add(new Uri(ChatM.Cfg.BaseUrl), new Cookie($"{Account.info.Cookie.name}", $"{Account.info.Cookie.value}"));
                        cookie.Add(new Uri(ChatM.Cfg.BaseUrl), new Cookie($"{BukalapakSession.Cookies.TxxdsCookie.Name}", $"{BukalapakSession.Cookies.TxxdsCookie.Value}"));
                        cookie.Add(new Uri(ChatM.Cfg.BaseUrl), new Cookie($"{BukalapakSession.Cookies.CtId.Name}", $"{BukalapakSession.Cookies.CtId.Value}"));
                        cookie.Add(new Uri(ChatM.Cfg.BaseUrl), new Cookie($"{BukalapakSession.Cookies.contactor.Name}", $"{BukalapakSession.Cookies.contactor.Value}"));
                        

                        ClientWebSocket clientWeb = new ClientWebSocket()
                        {
                            Options =
                        {
                            KeepAliveInterval = TimeSpan.FromSeconds(5),
                            Cookies = cookie
                        }
                        };
                        
                        
                        Step = 5;
                        clientWeb.Options.SetRequestHeader("Cookie", $"{cookieBuilder.ToString()}");
                        
                        clientWeb.Options.SetRequestHeader("user-agent", $"{ChatM.ApiSession.UserAgent}");
                        
                        Step = 6;
                        return clientWeb;
                    });
                    Step = 7;
                    client = new WebsocketClient(url, factory) { Name = "Client" };
                    Step = 8;
                    // Library reconnection is off; ReconnectWebsocketClient does the retrying
                    // instead, using the delays it computes.
                    client.IsReconnectionEnabled = false;
                    client.LostReconnectTimeout = null;
                    client.ErrorReconnectTimeout = null;

                    client.ReconnectionHappened.Subscribe(info =>
                    {
                        // The library raises this on the first connection as well as on later
                        // ones, so IsConnected becomes true whenever the socket comes up.
                        IsConnected = true;
                        Console.WriteLine($"\x1b[32m#{Account.TenantId} ({Account.Id}) Start ReconnectionHappened");
                    });
                    Step = 9;
                    client.DisconnectionHappened.Subscribe(async info =>
                    {
                        IsConnected = false;
                        Console.WriteLine($"\x1b[90m#{Account.TenantId} ({Account.Id}) Start DisconnectionHappened");
                        // One token source is shared by all retry loops, so
                        // StopReconnectWebsocketClient can cancel whichever loop is running; a
                        // cancelled one is replaced.
                        if (cancellationTokenSourceReconnect == null || cancellationTokenSourceReconnect.IsCancellationRequested)
                        {
                            cancellationTokenSourceReconnect = new CancellationTokenSource();
                        }

                        // Started without awaiting, so the disconnect callback returns at once.
                        // The guard inside ReconnectWebsocketClient turns a second start into a
                        // no-op while a loop is already running.
                        Task.Run(async () => await ReconnectWebsocketClient(cancellationTokenSourceReconnect.Token), cancellationTokenSourceReconnect.Token);

                        Serilog.Log.Warning($"Disconnection happened, type: {info.Type}, error: {info.Exception?.Message}");
                    });
                    Step = 10;
                    #endregion

                    client.MessageReceived.Subscribe(msg =>
                    {
                        // A close frame only marks the socket as down; the disconnect handler is
                        // what starts the retries.
                        if (msg.MessageType == WebSocketMessageType.Close)
                        {
                            IsConnected = false;
                            return;
                        }
                        if (!String.IsNullOrEmpty(msg.Text))
                        {
                            var vJObj = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(msg.Text);
                            if (vJObj.ContainsKey("status"))
                            {
                                // Every text frame is expected to be a JSON object. A status of
                                // 403 means the session has expired; any other status is logged as
                                // an error, and frames without a status are logged as information.
                                if (vJObj["status"] == 403)
                                {
                                    Log.Error($"Session Expired");
                                    IsConnected = false;
                                    // Blocks this receive callback until the coordinator message
                                    // and any email have been sent.
                                    Task.WaitAll(SendInfoExpired());
                                    
                                }
                                else {
                                    Log.Error($"Another Error {msg.Text}");
                                }
                            }
                            else
                            {
                                Log.Information($"Other status {msg.Text}");
                            }
                            
                        }
                    });
                    Step = 11;
                    await client.StartOrFail();
                    Step = 12;

                    // Reached only on the first successful connection, since StartOrFail throws
                    // otherwise.
                    Console.WriteLine($"\x1b[32mSession {Account.TenantId} '{Session.name}-{Account.Id}-{Account.Name}' connected!!");

                }
                else
                {
                    if (!client.IsRunning)
                    {
                        await client.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                if (!String.IsNullOrEmpty(ex.Message))
                {
                    // Failures whose message contains one of these codes are not logged; expiry is
                    // reported through the 403 message path instead.
                    string[] cannotError = { "code '404'", "code '403'", "code 'Forbidden'" };
                    if (!cannotError.Any(e => ex.Message.Contains(e)))
                    {
                        Log.Error("StartWithCookies step {0}: {1}", Step, ex.Message);
                    }
                }
            }
        }
        #endregion Start
    }
}
