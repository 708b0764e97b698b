/*
 * Defines the data shapes the agent passes around: accounts with their bot settings, the
 * coordinator's web session, queue records with their campaign, result and contact, sent-message
 * bookkeeping, files, the outbox item and the message between agent and coordinator. Apart from a
 * few property defaults and the Outbox record, which copies its lists and counts its items, these
 * types hold data without behaviour.
 */
using System.Net;

namespace ChatManagerShared
{
    public class Account
    {
        public long Id { get; set; }
        public long TenantId { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public string Url { get; set; }
        public AccountInfo info { get; set; }
        public string Channel { get; set; }
        public int BotActive { get; set; }
        public string BotId { get; set; }
        public string BotName { get; set; }
        public string BotEngine { get; set; }
        public string BotEndpoint { get; set; }
        public string BotChannel { get; set; }
        public string BotUsername { get; set; }
        public string BotPassword { get; set; }
        public string BotOptions { get; set; }

        public class AccountInfo
        {
            public AccountCookie Cookie { get; set; }
        }

        public class AccountCookie
        {
            public string name { get; set; }
            public string value { get; set; }
        }
    }

    /// <summary>
    /// The coordinator's web session, overlaid field by field by the "ApiSession" init key.
    /// </summary>
    public class ApiSession
    {
        public string BaseUrl { get; set; }
        public bool SdhLogin { get; set; }
        public string Cookie { get; set; }
        public string csrfToken { get; set; }
        public string cvafName { get; set; }
        public string cvafValue { get; set; }
        public string cvanaName { get; set; }
        public string cvanaValue { get; set; }
        /// <summary>
        /// Starts empty rather than null, so callers can add cookies without creating the list
        /// first.
        /// </summary>
        public List<Cookie> ResponseCookie { get; set; } = new List<Cookie>();
        public string UserAgent { get; set; } = "Mozilla/5.0";

        /// <summary>
        /// Only BaseUrl is set here; the other strings stay null until assigned.
        /// </summary>
        public ApiSession(string baseUrl)
        {
            BaseUrl = baseUrl;
        }
    }

    /// <summary>
    /// One record on the message queue: Data is the message, Detail its result and Contact the
    /// other party.
    /// </summary>
    public class RabbitMsg
    {
        public long Id { get; set; }
        public long TenantId { get; set; }
        public string Secret { get; set; }
        public string Cmd { get; set; }
        public string Source { get; set; }
        public string SenderId { get; set; }
        public string SenderName { get; set; }
        public string ToId { get; set; }
        public string ToName { get; set; }
        public Campaign Data { get; set; }
        public CampaignResult Detail { get; set; }
        public CampaignContact Contact { get; set; }
        public DateTime Created { get; set; }
    }

    public class Campaign
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Desc { get; set; }
        public int Status { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public int ChannelId { get; set; }
        public string ChannelNm { get; set; }
        public string AccountIds { get; set; }
        public string ListIds { get; set; }
        public string Tags { get; set; }
        public string Subject { get; set; }
        public int ShortLink { get; set; }
        public int BodyType { get; set; }
        public string Body { get; set; }
        public string BodyText { get; set; }
        public string BodyHtml { get; set; }
        public string Attachment { get; set; }
        public string DataExcel { get; set; }
        public string DataLookupBy { get; set; }
        public string ColumnExcel { get; set; }
    }

    public class CampaignResult
    {
        public long Id { get; set; }
        public long CampaignId { get; set; }
        public long ContactId { get; set; }
        public string Subject { get; set; }
        public int BodyType { get; set; }
        public int Status { get; set; }
        public string Body { get; set; }
        public string Tags { get; set; }
        public int IsRead { get; set; }
        /// <summary>
        /// Nullable, unlike Created and Up, so a result that has not yet been read can leave
        /// ReadDate empty; the same holds for Sent on a result not yet sent.
        /// </summary>
        public DateTime? ReadDate { get; set; }
        public DateTime Created { get; set; }
        public DateTime? Sent { get; set; }
        public DateTime Up { get; set; }
        public long ProcessBy { get; set; }
        public string Note { get; set; }
        public long BotId { get; set; }
    }

    public class CampaignContact
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string ExtId { get; set; }
        public string Username { get; set; }
        public string AccesHash { get; set; }
        public string Avatar { get; set; }
        public string Url { get; set; }
    }

    /// <summary>
    /// A message the agent sent, kept until Bukalapak echoes it back so the echo is reported
    /// with the agent and message that sent it.
    /// </summary>
    public class ListRabbit
    {
        public string IdTo { get; set; }
        public string IdFrom { get; set; }
        public string IdAgent { get; set; }
        public long IdPesan { get; set; }
        public string Pesan { get; set; }
        public bool dariCRM { get; set; }
    }

    public record IdNama(string Id, string Nama);

    public class ObsalinFile
    {
        public string Filename { get; set; }
        public string Caption { get; set; }
    }

    public class UploadFile
    {
        public string Filename { get; set; }
        public string OriginalName { get; set; }
    }

    /// <summary>
    /// One recipient's item in the outbox. It keeps its own copies of the lists it is given.
    /// </summary>
    public record Outbox(long Id, string ToId, string ToName, List<string> Messages, List<ObsalinFile> Files, bool IsUrgent, long Priority, long CampaigId, long CampaignResultId, long SenderAccountId, string client_time)
    {
        /// <summary>
        /// A record's property initializers see the constructor's parameter, so this copies the
        /// list it is given, and later changes to the caller's list leave the outbox untouched. A
        /// null list throws ArgumentNullException.
        /// </summary>
        public List<string> Messages { get; } = new List<string>(Messages);
        /// <summary>
        /// Files are copied the same way. Record equality compares list references, so two outboxes
        /// built from identical arguments are unequal. A with-expression, however, copies the
        /// references, so the copy shares both lists with the original.
        /// </summary>
        public List<ObsalinFile> Files { get; } = new List<ObsalinFile>(Files);
        /// <summary>
        /// Read from the list on each access; null when there are no texts.
        /// </summary>
        public string FirstMessage => Messages.FirstOrDefault();
        /// <summary>
        /// Counted once at construction from the given lists, so 2 texts and 1 file give 3. It is
        /// settable and does not follow later changes to either list.
        /// </summary>
        public int MessageCount { get; set; } = Messages.Count + Files.Count;
    }
}

namespace ChatManagerShared.Models.WebsocketAgent
{
    /// <summary>
    /// A message between the agent and the coordinator.
    /// </summary>
    public class MessageAgent
    {
        public long accountId { get; set; }
        /// <summary>
        /// Names the action; a queue publish, for example, uses "rabbitMQBasicPublish".
        /// </summary>
        public string cmd { get; set; }
        /// <summary>
        /// Holds whatever the sender puts in. RabbitMQAgent, for example, fills it with the queue
        /// name, declare flags, arguments, exchange, routing key and body, each under its own key.
        /// </summary>
        public Dictionary<string, object> data { get; set; }
    }
}
