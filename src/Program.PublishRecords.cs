/*
 * Builds chat message records, publishes them as JSON to a RabbitMQ queue, and handles process
 * shutdown for the console program. RabbitAccount turns an incoming chat message into a RabbitMsg
 * that carries a Campaign, a CampaignResult and a contact. It picks the body type and status from
 * the message's type list, then publishes to the queue named from the web queue prefix and the
 * configured Rabbit domain. Both shutdown handlers first send a status update with IsReady and
 * IsExpired set. The Ctrl+C path then waits about twelve seconds and exits, while the process-exit
 * path signals ExitEvent.
 */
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
        /// <summary>
        /// Starts unsignaled; CurrentDomain_ProcessExit sets it, so any thread blocked waiting on
        /// it is released at shutdown.
        /// </summary>
        public static readonly ManualResetEvent ExitEvent = new ManualResetEvent(false);
        public static List<ListRabbit> ListPsnRbt = new List<ListRabbit>();
        private static HashSet<string> processedTimestamps = new HashSet<string>();
        public static DateTime lastEmail = DateTime.Now;
        public static int emailCount = 0;
        /// <summary>
        /// RabbitAccount uses this as the channel name only when it is non-empty and the message
        /// did not come from the CRM; the empty default makes it fall back to "Bukalapak".
        /// </summary>
        public static string currentName = "";
        public static bool IsExpired = true;
        /// <summary>
        /// Maps one chat message to a queue envelope and publishes it; failures are only printed to
        /// the console, never thrown to the caller.
        /// </summary>
        public static async Task RabbitAccount(
            BukalapakData.BukalapakDatas message,
            Account account,
            string PesanProduk,
            string PesanTransaksi,
            string AgentId = "0",
            long msgId = 0,
            bool dariCRM = false,
            CampaignContact contact = null
        )
        {
            // Both catch blocks print Step, so a failure line shows which stage threw: 4 queue
            // argument setup, 5 object creation, 6 to 9 record filling, 99 publishing.
            int Step = 0;
            try
            {
                Step = 4;
                // x-message-ttl is the RabbitMQ queue argument for message expiry in milliseconds,
                // taken here from ChatM.RabbitExpired.
                var argm = new Dictionary<string, object>(); argm.Add("x-message-ttl", ChatM.RabbitExpired);
                // The queue name built here is also the routing key used when publishing at the
                // end, so the two expressions must stay identical.
                var rabbitMQAgent = new ChatManagerShared.Helpers.RabbitMQAgent(clientAgent, Account, ChatM.Queue_Web + "-" + ChatM.Cfg.Rabbit_Domain, true, false, false, argm);
                Step = 5;
                var LstQueue = new RabbitMsg();
                var Data = new Campaign();
                var Detail = new CampaignResult();
                var Contact = new CampaignContact();
                // If building the record fails, the exception is logged and nothing is published,
                // so a partially filled record never reaches the queue.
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
                    // The server timestamp becomes the alias for the message; a message with
                    // timestamp 123 that replies to message "abc" gets BodyText
                    // "123[-|<=IdAlias=>|-]abc".
                    String idAlias = $"{message.msg_sv_ts}";
                    // Only the first two type entries are checked for a reply, and types[0] takes
                    // precedence. A reply entry whose referenced_message is null throws here, and
                    // the inner catch then drops the record.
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

                    // With no types, the body is the plain content. A single type selects its own
                    // layout, and several types mark the record as sent and use the first type.
                    if (types.Count > 0)
                    {
                        string type = types[0].type;
                        // With more than one type, status is always 11. Only image and products
                        // match by name; any other first type, including reply or transaction,
                        // gets body type 14 with PesanTransaksi.
                        if (types.Count > 1)
                        {
                            Detail.Status = 11; // sent
                            if (type == "image") // img
                            {
                                Detail.BodyType = 3;
                                var ImgContact = new Dictionary<string, Object>();
                                // Image bodies are JSON with one Filename key, e.g. content
                                // "a.jpg" gives {"Filename":"a.jpg"}.
                                ImgContact.Add("Filename", message.content);
                                Detail.Body = JsonConvert.SerializeObject(ImgContact);
                            }
                            else if (type == "products")
                            {
                                Detail.BodyType = 11;
                                // Product and transaction layouts put the prepared text into the
                                // campaign's BodyHtml and leave Detail.Body unset.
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
                            // A single type not listed below keeps body type 1, status 1 and an
                            // unset body.
                            if (type == "image") // img
                            {
                                Detail.BodyType = 3;
                                var ImgContact = new Dictionary<string, Object>();
                                ImgContact.Add("Filename", message.content);
                                Detail.Body = JsonConvert.SerializeObject(ImgContact);
                            }
                            else if (type == "products")
                            {
                                Detail.BodyType = 11;
                                Data.BodyHtml = PesanProduk;
                            }
                            else if (type == "transaction") // trs
                            {
                                Detail.BodyType = 14;
                                Data.BodyHtml = PesanTransaksi;
                            }
                            else if (type == "reply") // reply
                            {
                                Detail.Status = 11;// sent
                                Detail.Body = message.content;
                            }
                            else if (type == "gray")
                            {
                                Detail.Body = message.content;
                            }
                        }
                    }
                    else
                    {
                        // A message with no type entries is stored as plain text with the defaults
                        // set above, body type 1 and status 1.
                        Detail.Body = message.content;
                    }
                    Detail.Tags = "";
                    Detail.IsRead = 0;
                    Detail.ReadDate = null;
                    Detail.Created = DateTime.Now.ToUniversalTime();
                    Detail.Sent = null;
                    Detail.Up = DateTime.Now.ToUniversalTime();
                    // ProcessBy records the handling account, and Note carries AgentId, which is
                    // "0" unless the caller passes one.
                    Detail.ProcessBy = account.Id;
                    Detail.Note = AgentId;
                    Step = 8;
                    Contact.Id = 0;
                    // The receiver id stands in as the contact name; this contact is replaced when
                    // a customer contact is passed in.
                    Contact.Name = message.rcvr_id;
                    Contact.Phone = null;
                    Contact.Email = null;
                    Contact.ExtId = null;
                    Contact.Username = null;
                    Contact.AccesHash = null;
                    Step = 9;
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
                    // msg_sv_ts is in microseconds, so dividing by 1000 gives milliseconds since
                    // the Unix epoch. For example, 1,700,000,000,123,456 becomes
                    // 1,700,000,000,123.456 ms. UnixEpoch is already UTC, so ToUniversalTime
                    // leaves it unchanged.
                    LstQueue.Created = DateTime.UnixEpoch.AddMilliseconds(message.msg_sv_ts / 1000d).ToUniversalTime();
                    LstQueue.Contact = Contact;
                    // A customer's message is reported as a Contact record, with the customer
                    // on its contact.
                    if (contact != null)
                    {
                        LstQueue.Cmd = "Contact";
                        LstQueue.SenderName = contact.Name;
                        LstQueue.Contact = contact;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"RabbitAccount step {Step}: {ex.Message}");
                    return;
                }
                Step = 99;
                // The empty exchange name is RabbitMQ's default exchange, which routes by queue
                // name, so the JSON lands directly in the queue declared above. A publish failure
                // reaches the outer catch with Step 99.
                rabbitMQAgent.BasicPublish("", ChatM.Queue_Web + "-" + ChatM.Cfg.Rabbit_Domain, null, Newtonsoft.Json.JsonConvert.SerializeObject(LstQueue));
            }
            catch (Exception ex)
            {
                Console.WriteLine($"RabbitAccount step {Step}: {ex.Message}");
            }
        }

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

        public static void Program_CancelKeyPress(object sender, ConsoleCancelEventArgs args)
        {
            // Ctrl+C handler: reports the agent status first, then logs and sleeps six times for 2
            // seconds each, about 12 seconds in total, before forcing exit code 0.
            Log.Information("Exiting Program");
            SendChangeStatus(new ChatM.ObsalinAgent
            {
                IsReady = true,
                IsExpired = true
            });
            // The ANSI codes 91 and 92 switch the console to bright red and bright green, and 97
            // returns it to bright white, so each pair prints the notice once in each colour.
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
            Log.Information($"\u001b[91mWait a seconds to exit...\u001b[97m");
            Log.Information($"\u001b[92mWait a seconds to exit...\u001b[97m");
            Task.Delay(2000).Wait();
            Environment.Exit(0);
        }

        static void CurrentDomain_ProcessExit(object sender, EventArgs e)
        {
            // Runs when the process is ending and sends the same status update as the Ctrl+C path,
            // without the delay.
            SendChangeStatus(new ChatM.ObsalinAgent
            {
                IsReady = true,
                IsExpired = true
            });
            Log.Information($"\u001b[91mShutting Down...\u001b[97m");
            Log.Information($"\u001b[92mShutting Down...\u001b[97m");
            // Releases anything blocked on ExitEvent so it can finish before the process ends.
            ExitEvent.Set();
        }
        private static int TimeReconnected = 15; // seconds
        private static int MaxReconnected = 3;

        private static int CountReconnected = 0;
        private static bool IsRunningReconnect = false;
        private static bool IsConnected = true;
        /// <summary>
        /// Created once when the class is initialized, so every user of this field shares the same
        /// token source and sees any cancellation made through it.
        /// </summary>
        private static CancellationTokenSource cancellationTokenSourceReconnect = new CancellationTokenSource();

    }
}
