/*
 * Holds the agent's process-wide settings as mutable static fields and hands out Serilog loggers
 * cached per channel and account, while the nested classes are plain data shapes for config, user,
 * sessions and webhooks. Because every field is static, a value written on one thread is seen by
 * all others, and fields without an initializer, such as Accounts, stay null until something
 * assigns them.
 */
using System.Collections.Concurrent;
using Serilog;

namespace ChatManagerShared
{
    /// <summary>
    /// The settings the coordinator hands the agent in its "init" reply. Every field is public
    /// static, since Program.SetStaticField looks them up by name.
    /// </summary>
    public class ChatM
    {
        public static Config Cfg = new Config();
        /// <summary>
        /// Starts with a null BaseUrl, and keeps it until the field or its properties are assigned.
        /// </summary>
        public static ApiSession ApiSession = new ApiSession(null);
        public static User CurrentUser = new User();
        public static List<Account> Accounts;
        public static string PathSessions = "";
        public static string Queue_Web = "";
        public static long RabbitExpired;
        public static string BukalapakApiUrl = "https://api.bukalapak.com/";
        public static string BukalapakApiUrlImage = "https://api.bukalapak.com/images";
        public static string BukalapakSocketUrl = "wss://c5.bukalapak.com/palaver/websocket";

        private static readonly ConcurrentDictionary<string, ILogger> SerilogsAgent = new();

        /// <summary>
        /// One logger for each channel and account, writing to the console and to
        /// Logs/{channel}/{accountName}.log beside the program.
        /// </summary>
        public static ILogger GetSerilogsAgent(string channel, string accountName)
        {
            // The cache key joins channel and account with a slash, so channel "bukalapak" and
            // account "shop1" use the key "bukalapak/shop1" and the file Logs/bukalapak/shop1.log.
            // A repeat call with the same pair returns the cached logger rather than opening the
            // file again, though under a race GetOrAdd may run the factory twice and keep one
            // result.
            return SerilogsAgent.GetOrAdd(channel + "/" + accountName, _ => new LoggerConfiguration()
                .MinimumLevel.Debug()
                .WriteTo.Console()
                .WriteTo.File(Path.Combine(AppContext.BaseDirectory, "Logs", channel, accountName + ".log"))
                .CreateLogger());
        }

        public class Config
        {
            public string BaseUrl { get; set; }
            public string Rabbit_Domain { get; set; }
            public string Mail_Host { get; set; }
            /// <summary>
            /// Stays 25 when nothing sets the port.
            /// </summary>
            public int Mail_Port { get; set; } = 25;
            public bool Mail_Ssl { get; set; }
            public string Mail_User { get; set; }
            public string Mail_Key { get; set; }
            public string Mail_From { get; set; }
        }

        public class User
        {
            public string Email { get; set; }
            public long TenantId { get; set; }
            public string Secret { get; set; }
        }

        public class ChatSessions
        {
            public Account account { get; set; }
            public string name { get; set; }
            /// <summary>The marketplace session, as a JSON string.</summary>
            public string data { get; set; }
            public int IntervalMin { get; set; }
            public int IntervalMax { get; set; }
        }

        public class ObsalinAgent
        {
            public bool IsReady { get; set; }
            public bool IsExpired { get; set; }
        }

        public class BotCloudWebhook
        {
            public string type { get; set; }
            public dynamic payload { get; set; }
        }
    }
}
