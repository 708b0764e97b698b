/*
 * Calls Bukalapak's REST API for the agent: it fetches the seller, a chat partner and
 * transactions, and it posts text and image messages. Every call goes through BukalapakRequest,
 * which adds the current session's Bearer token and deserializes a success body with
 * Newtonsoft.Json. That method turns any failed request into a logged null. The message senders
 * pick one of four body shapes, depending on whether IdAlias is set and on replyType. Images are
 * first fetched, measured with ImageSharp and uploaded, and the returned URL is what gets sent.
 * RabbitContact forwards a customer's message to RabbitAccount with a contact attached.
 */
using System.Net.Http.Headers;
using System.Text;
using ChatManagerShared;
using Newtonsoft.Json;
using Serilog;
using SixLabors.ImageSharp;
using static AlteRen.BukalapakData;

namespace AlteRen
{
    /// <summary>
    /// Bukalapak's REST API at ApiUrl (images at ApiUrlImage), called with the session's
    /// access_token as a Bearer token.
    /// </summary>
    public partial class Program
    {
        /// <summary>
        /// Shared by every call here, including the image download; a call that runs past 30
        /// seconds is cancelled and ends in the catch below.
        /// </summary>
        private static readonly HttpClient BukalapakHttp = new HttpClient() { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>
        /// Sends one request and reads the answer as T. A failure is logged and gives null.
        /// </summary>
        private static async Task<T> BukalapakRequest<T>(HttpMethod method, string url, HttpContent content = null)
        {
            try
            {
                using var request = new HttpRequestMessage(method, url) { Content = content };
                // The token is read on every call, so a replaced session token applies to the next
                // request without rebuilding the client.
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", BukalapakSession.access_token);
                using var response = await BukalapakHttp.SendAsync(request);
                // The body is read before the status is checked, so that an error answer's body
                // can go into the log.
                var body = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    // With T as object or dynamic this yields a Newtonsoft token tree. A body of
                    // the literal null yields null, which callers cannot tell apart from a
                    // failure.
                    return JsonConvert.DeserializeObject<T>(body);
                }
                Log.Error("{0} {1}: {2} {3}", method, url, (int)response.StatusCode, body);
            }
            catch (Exception ex)
            {
                Log.Error("{0} {1}: {2}", method, url, ex.Message);
            }
            // Reached after a logged error status or exception; for object and dynamic this
            // default is null, which callers should treat as failure.
            return default;
        }

        /// <summary>The seller's own profile.</summary>
        public static Task<cUser> GetInfo(string accountId)
        {
            return BukalapakRequest<cUser>(HttpMethod.Get, ApiUrl + "me");
        }

        /// <summary>The conversation with a partner; its data.users[0] is the partner.</summary>
        public static Task<BukalapakData.GetName> GetName(string accountId, long partnerId)
        {
            // partnerId goes into the path, so partner 123 requests messages/123.
            return BukalapakRequest<BukalapakData.GetName>(HttpMethod.Get, ApiUrl + "messages/" + partnerId);
        }

        /// <summary>
        /// The seller's transaction with that id (an InvoicePenjual), or with buyer true the
        /// partner's transactions as buyer (an InvoicePembeli).
        /// </summary>
        public static async Task<dynamic> GetInvoice(long id, string accountId, long partnerId, bool buyer)
        {
            // The result is dynamic because the two branches deserialize into different types. A
            // caller must know from buyer which shape it got, and null means the request failed.
            if (buyer)
            {
                return await BukalapakRequest<InvoicePembeli>(HttpMethod.Get, ApiUrl + "transactions?buyer_id=" + partnerId);
            }
            return await BukalapakRequest<InvoicePenjual>(HttpMethod.Get, ApiUrl + "transactions/" + id);
        }

        private static Task<object> PostMessage(object message)
        {
            // The message is serialized with default Newtonsoft settings, so its field names and
            // null members follow the message class as written.
            return BukalapakRequest<object>(HttpMethod.Post, ApiUrl + "messages", new StringContent(JsonConvert.SerializeObject(message), Encoding.UTF8, "application/json"));
        }

        private static string ClientTime()
        {
            // Unix time in milliseconds as decimal text, taken fresh for each message.
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString();
        }

        /// <summary>The sender of the message replied to: the seller's own, or the partner's.</summary>
        private static string ReplySender(bool isFromAccount, string partner_id)
        {
            return isFromAccount ? sndr_idvalidasi : partner_id;
        }

        private static long? ReplyId(string IdAlias)
        {
            // Text that is not a whole number, null included, gives null: "98765" gives 98765 and
            // "abc" gives null.
            return long.TryParse(IdAlias, out var id) ? id : null;
        }

        /// <summary>
        /// Sends a text, as a reply when IdAlias names the message replied to (replyMsg its
        /// content, replyType its type).
        /// </summary>
        public static Task<object> SendMessageText(string msg, string partner_id, string id_akun, long CampaignId = 0, long CampaignResultId = 0, long SenderAccountId = 0, string IdAlias = null, bool isFromAccount = false, string replyMsg = null, string replyType = null)
        {
            string sender = ReplySender(isFromAccount, partner_id);
            // There are four shapes. With no IdAlias the text goes out plain. Otherwise replyType
            // "image" or "products" picks the matching reply, and any other value, null included,
            // falls through to the plain text reply at the end. With IdAlias "42" and replyType
            // "sticker", the text goes out as a reply to message 42.
            if (string.IsNullOrEmpty(IdAlias))
            {
                return PostMessage(new BukalapakMsgText { content = msg, client_time = ClientTime(), partner_id = partner_id });
            }
            if (replyType == "image")
            {
                return PostMessage(new BukalapakMsgReplyTextFromImage
                {
                    content = msg, client_time = ClientTime(), partner_id = partner_id,
                    types = new List<BukalapakMsgReplyTextFromImageTypes>
                    {
                        new BukalapakMsgReplyTextFromImageTypes
                        {
                            // The reply entry carries the quoted message's text, id and sender,
                            // and it marks the quoted message itself as an image.
                            type = "reply",
                            referenced_message = new BukalapakMsgReplyTextFromImageRefrencedMsg
                            {
                                content = replyMsg, id = ReplyId(IdAlias), sender = sender,
                                types = new List<BukalapakMsgReplyTextFromImageRefrencedMsgTypes> { new BukalapakMsgReplyTextFromImageRefrencedMsgTypes { type = "image" } }
                            }
                        }
                    }
                });
            }
            if (replyType == "products")
            {
                return PostMessage(new BukalapakMsgReplyTextFromProducts
                {
                    content = msg, client_time = ClientTime(), partner_id = partner_id,
                    types = new List<BukalapakMsgReplyTextFromProductsTypes>
                    {
                        new BukalapakMsgReplyTextFromProductsTypes
                        {
                            // The quoted message is marked as products but carries an empty
                            // products list, so no product details are repeated in the reply.
                            type = "reply",
                            referenced_message = new BukalapakMsgReplyTextFromProductsReferencedMsg
                            {
                                content = replyMsg, id = ReplyId(IdAlias), sender = sender,
                                types = new List<BukalapakMsgReplyTextFromProductsReferencedMsgTypes> { new BukalapakMsgReplyTextFromProductsReferencedMsgTypes { type = "products", products = new List<BukalapakMsgReplyTextFromProductsReferencedMsgProduct>() } }
                            }
                        }
                    }
                });
            }
            return PostMessage(new BukalapakMsgReplyText
            {
                content = msg, client_time = ClientTime(), partner_id = partner_id,
                types = new List<BukalapakMsgReplyTextTypes>
                {
                    new BukalapakMsgReplyTextTypes
                    {
                        // The quoted message here carries no types list, unlike in the image and
                        // products replies.
                        type = "reply",
                        referenced_message = new BukalapakMsgReplyTextRefrencedMsg { content = replyMsg, id = ReplyId(IdAlias), sender = sender }
                    }
                }
            });
        }

        /// <summary>
        /// Fetches the image at UrlImage, measures it, uploads it to ApiUrlImage and sends the
        /// uploaded URL with its size, as a reply when IdAlias names the message replied to.
        /// </summary>
        public static async Task<object> SendMessageImage(string UrlImage, string partner_id, string id_akun, long CampaignId = 0, long CampaignResultId = 0, long SenderAccountId = 0, string IdAlias = null, bool isFromAccount = false, string replyMsg = null, string replyType = null)
        {
            // Step records how far the send got (1 fetching and measuring, 2 uploading, 3
            // posting), so the error log names the stage that failed.
            int Step = 0;
            try
            {
                Step = 1;
                var bytes = await BukalapakHttp.GetByteArrayAsync(UrlImage);
                // ImageSharp reads the dimensions without decoding the pixels; an unreadable or
                // unknown format throws and is logged as step 1.
                var info = Image.Identify(bytes);
                // Kept as text because the message types take width and height as strings, so an
                // 800 by 600 image sends "800" and "600".
                string width = info.Width.ToString();
                string height = info.Height.ToString();
                Step = 2;
                var form = new MultipartFormDataContent();
                // The upload's file name is the last segment of the URL path without its query, so
                // a URL ending in /img/cat.jpg?v=2 uploads as cat.jpg.
                form.Add(new ByteArrayContent(bytes), "file", Path.GetFileName(new Uri(UrlImage).LocalPath));
                dynamic uploaded = await BukalapakRequest<dynamic>(HttpMethod.Post, ApiUrlImage, form);
                // A failed upload gives null from BukalapakRequest; reading data from it then
                // throws, and that is logged as step 2.
                string url = uploaded.data.url;
                Step = 3;
                string sender = ReplySender(isFromAccount, partner_id);
                if (string.IsNullOrEmpty(IdAlias))
                {
                    // A plain image has one types entry holding the image's size. Each reply form
                    // below adds a second entry, of type reply, after it.
                    return await PostMessage(new BukalapakMsgImage
                    {
                        content = url, client_time = ClientTime(), partner_id = partner_id,
                        types = new List<BukalapakMsgTypeImage> { new BukalapakMsgTypeImage { type = "image", height = height, width = width } }
                    });
                }
                if (replyType == "image")
                {
                    return await PostMessage(new BukalapakMsgReplyImageFromImage
                    {
                        content = url, client_time = ClientTime(), partner_id = partner_id,
                        types = new List<object>
                        {
                            new BukalapakMsgReplyImageFromImageTypes1 { type = "image", height = height, width = width },
                            new BukalapakMsgReplyImageFromImageTypes2
                            {
                                type = "reply",
                                referenced_message = new BukalapakMsgReplyImageFromImageTypesReferencedMsg
                                {
                                    content = replyMsg, id = ReplyId(IdAlias), sender = sender,
                                    types = new List<BukalapakMsgReplyImageFromImageTypesReferencedMsgtypes> { new BukalapakMsgReplyImageFromImageTypesReferencedMsgtypes { type = "image" } }
                                }
                            }
                        }
                    });
                }
                if (replyType == "products")
                {
                    return await PostMessage(new BukalapakMsgReplyImageFromProducts
                    {
                        content = url, client_time = ClientTime(), partner_id = partner_id,
                        types = new List<object>
                        {
                            new BukalapakMsgReplyImageFromProductsTypes1 { type = "image", height = height, width = width },
                            new BukalapakMsgReplyImageFromProductsTypes2
                            {
                                type = "reply",
                                referenced_message = new BukalapakMsgReplyImageFromProductsReferencedMsg
                                {
                                    content = replyMsg, id = ReplyId(IdAlias), sender = sender,
                                    types = new List<BukalapakMsgReplyImageFromProductsReferencedMsgTypes> { new BukalapakMsgReplyImageFromProductsReferencedMsgTypes { type = "products", products = new List<BukalapakMsgReplyImageFromProductsReferencedMsgTypesProduct>() } }
                                }
                            }
                        }
                    });
                }
                // Unlike the other reply forms, a non-numeric IdAlias here sends id 0 instead of
                // null, because of the ?? 0.
                return await PostMessage(new BukalapakMsgReplyImage
                {
                    content = url, client_time = ClientTime(), partner_id = partner_id,
                    types = new List<object>
                    {
                        new BukalapakMsgReplyImageTypes { type = "image", height = height, width = width },
                        new BukalapakMsgReplyImageTypesImage
                        {
                            type = "reply",
                            referenced_message = new BuakalapakMsgReplyImageTypeRefrencedMessage { content = replyMsg, id = ReplyId(IdAlias) ?? 0, sender = sender }
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                // Every failure in the three steps ends here with null. A failed post also returns
                // null, from BukalapakRequest, without passing through this catch.
                Log.Error("SendMessageImage step {0}: {1}", Step, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// RabbitAccount's counterpart for a customer's message: the same record, with Cmd
        /// "Contact" and the customer's name, avatar and profile URL on its contact.
        /// </summary>
        public static Task RabbitContact(BukalapakDatas message, Account account, string PesanProduk, string PesanTransaksi, string senderName, string senderProfile, string senderUrl)
        {
            // The customer's Bukalapak id becomes the contact's ExtId, and the product and
            // transaction texts pass through to RabbitAccount unchanged.
            return RabbitAccount(message, account, PesanProduk, PesanTransaksi, contact: new CampaignContact
            {
                Name = senderName,
                ExtId = message.sndr_id,
                Avatar = senderProfile,
                Url = senderUrl
            });
        }
    }
}
