/*
 * Wraps HTTP calls to an account's bot endpoint and returns them as RsApi, which pairs an error
 * flag and message with an output. Chatbot builds each request with optional Basic credentials.
 * BotInit probes the endpoint with a GET, and BotProcess posts the customer's text and reads back
 * a list of bot replies. Neither method throws: any failure comes back with IsError set and ErrMsg
 * filled. AxInbox groups an account with delegates, such as botProcess, that are assigned after
 * construction.
 */
using System.Net.Http.Headers;
using System.Text;
using ChatManagerShared.Data;
using Newtonsoft.Json;

namespace ChatManagerShared.Data
{
    public class RsApi<T>
    {
        public bool IsError { get; set; }
        public string ErrMsg { get; set; }
        public T Output { get; set; }
    }

    public class BotResponse
    {
        public string type { get; set; }
        public dynamic payload { get; set; }
    }
}

namespace ChatManagerShared
{
    /// <summary>
    /// The account's chat bot, reached at its endpoint. The bot engine itself is a server of its
    /// own.
    /// </summary>
    public class Chatbot
    {
        /// <summary>
        /// One client is shared by every Chatbot; a call that runs past 30 seconds is cancelled and
        /// raises an exception, which both methods turn into an error result.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient() { Timeout = TimeSpan.FromSeconds(30) };
        private readonly string name;
        private readonly string engine;
        private readonly string endpoint;
        private readonly string botChannel;
        private readonly string username;
        private readonly string password;
        private readonly string channel;

        public Chatbot(string name, string engine, string endpoint, string botChannel, string username, string password, string options, string channel)
        {
            this.name = name;
            this.engine = engine;
            this.endpoint = endpoint;
            this.botChannel = botChannel;
            this.username = username;
            this.password = password;
            this.channel = channel;
        }

        private HttpRequestMessage Request(HttpMethod method)
        {
            // A fresh message is built for each call, since an HttpRequestMessage can be sent only
            // once.
            var request = new HttpRequestMessage(method, endpoint);
            if (!string.IsNullOrEmpty(username))
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password)));
            return request;
        }

        /// <summary>Checks that the bot's endpoint answers.</summary>
        public async Task<RsApi<string>> BotInit()
        {
            try
            {
                using var response = await Http.SendAsync(Request(HttpMethod.Get));
                if (!response.IsSuccessStatusCode)
                    return new RsApi<string> { IsError = true, ErrMsg = $"Bot {name} ({engine}) at {endpoint} answered {(int)response.StatusCode}" };
                return new RsApi<string> { Output = $"Bot {name} ({engine}) at {endpoint} is ready" };
            }
            catch (Exception ex)
            {
                return new RsApi<string> { IsError = true, ErrMsg = $"Bot {name} ({engine}) at {endpoint}: {ex.Message}" };
            }
        }

        /// <summary>Hands a customer's text to the bot and returns its replies.</summary>
        public async Task<RsApi<List<BotResponse>>> BotProcess(string from, string text)
        {
            try
            {
                var request = Request(HttpMethod.Post);
                // The JSON body takes the anonymous type's member names as keys: channel,
                // botChannel, from and text.
                request.Content = new StringContent(JsonConvert.SerializeObject(new { channel, botChannel, from, text }), Encoding.UTF8, "application/json");
                using var response = await Http.SendAsync(request);
                response.EnsureSuccessStatusCode();
                // A success body of the literal null gives a null Output with IsError false, so
                // callers must check Output as well as IsError.
                return new RsApi<List<BotResponse>> { Output = JsonConvert.DeserializeObject<List<BotResponse>>(await response.Content.ReadAsStringAsync()) };
            }
            catch (Exception ex)
            {
                return new RsApi<List<BotResponse>> { IsError = true, ErrMsg = ex.Message };
            }
        }
    }

    /// <summary>
    /// The account's inbox: how it sends, reports bot messages and hands text to the bot.
    /// </summary>
    public class AxInbox
    {
        public Account Account;
        /// <summary>
        /// Only Account is set by the constructor; these delegates stay null until someone assigns
        /// them.
        /// </summary>
        public AlteRen.BukalapakOutbox.SendMessageText sendMessage;
        public Func<string, dynamic, Account, string, string, Task<RsApi<List<BotResponse>>>> rabbitAccountBOT;
        /// <summary>
        /// Has the same shape as Chatbot.BotProcess, so that method can be assigned here directly.
        /// </summary>
        public Func<string, string, Task<RsApi<List<BotResponse>>>> botProcess;

        public AxInbox(Account account)
        {
            Account = account;
        }
    }
}
