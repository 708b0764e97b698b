/*
 * Handles one text frame received on an account's chat socket. It parses the frame as a JSON
 * array, reads the cmd of the first element, and answers keep-alive and sync commands by sending a
 * one-element acknowledgement array back through the shared client. A DELIVER frame is
 * acknowledged first, then checked against the shared processedTimestamps collection so each
 * msg_sv_ts is handled once, then turned into a typed message and routed by comparing its sender
 * with sndr_idvalidasi. Messages from other senders get the sender's name and avatar and go to
 * RabbitContact, while messages from sndr_idvalidasi go to RabbitAccount, which may consume a
 * matching entry from the shared ListPsnRbt list. Product and transaction attachments become JSON
 * payloads built either from the attachment itself or from a fetched invoice, and a running Step
 * value is logged with any exception to mark the failing stage.
 */
using static AlteRen.BukalapakData;
using ChatManagerShared;
using Newtonsoft.Json;
using PriorityQueues;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using Serilog;
using System.Security.Cryptography;
using static System.Net.Mime.MediaTypeNames;
using Websocket.Client;
using System.Web;

namespace AlteRen
{
    public partial class Program
    {
        /// <summary>
        /// Being async void, the method cannot be awaited by its caller, so every failure has to be
        /// caught inside it. The try block wraps the whole body, and the catch only logs. The
        /// account supplies the Id that is passed to GetName, GetInvoice and the forwarding calls,
        /// and that is matched against IdFrom in ListPsnRbt.
        /// </summary>
        private static async void PesanMasuk(ResponseMessage message, Account account)
        {
            // Declared outside the try so the catch can read it. Each stage overwrites it, so the
            // logged value is the last checkpoint reached before the exception, not a full trace.
            int Step = 0;
            try
            {
                Step = 1;
                var msg = message.Text;
                Step = 2;
                // A frame that is not valid JSON throws here, and the catch logs it with step 2.
                var JsonMsgArray = JsonConvert.DeserializeObject<dynamic>(msg);
                // Only the first element of the array is examined, and any further elements are
                // ignored. The null-conditional index means a JSON null frame leaves cmd null, so
                // no branch below matches and the method simply returns.
                dynamic JsonMsg = JsonMsgArray?[0];
                // The cmd checks below are separate ifs rather than else-ifs, but cmd holds one
                // value, so at most one branch runs for a frame.
                string cmd = JsonMsg?.cmd;
                // The reply to a server heartbeat is delayed by a random whole number of seconds
                // before it is sent.
                if (cmd == "HEARTBEATSERVER")
                {
                    Random random = new Random();
                    // Random.Next(1, 6) returns 1 to 5 because the upper bound is exclusive.
                    // Multiplied by 1000, this gives 1000 to 5000, which Task.Delay treats as
                    // milliseconds, so the reply waits between one and five seconds.
                    int delayInSeconds = random.Next(1, 6) * 1000;
                    await Task.Delay(delayInSeconds);
                    // Each reply is wrapped in a list so it serializes as a JSON array, the same
                    // shape as incoming frames. For example, this one becomes an array holding one
                    // object whose cmd is HEARTBEATCLIENT.
                    List<object> storageMsgResponeServer = new List<object>();
                    Step = 50;
                    var BukalapakPingHeartBeatServer = new BukalapakPing()
                    {
                        cmd = "HEARTBEATCLIENT",
                    };
                    storageMsgResponeServer.Add(BukalapakPingHeartBeatServer);
                    var pesan = JsonConvert.SerializeObject(storageMsgResponeServer);
                    Step = 51;
                    client.Send(pesan);
                }
                // ROOMSERVER is answered by echoing its last_rm_sv_ts back in an ACKROOMSERVER
                // message.
                if (cmd == "ROOMSERVER")
                {
                    // If the frame has no data object, JsonMsgData is null. Reading last_rm_sv_ts
                    // from it then throws inside the initializer, and the catch logs step 52.
                    dynamic JsonMsgData = JsonMsgArray?[0].data;
                    List<object> storageMsgResponeServer = new List<object>();
                    Step = 52;
                    var BukalapakPingRoomServer = new BukalapakPingRoomServer()
                    {
                        cmd = "ACKROOMSERVER",
                        data = new BukalapakPingRoomServerData()
                        {
                            last_rm_sv_ts = JsonMsgData.last_rm_sv_ts,
                        },
                    };
                    storageMsgResponeServer.Add(BukalapakPingRoomServer);
                    var pesan = JsonConvert.SerializeObject(storageMsgResponeServer);
                    Step = 53;
                    client.Send(pesan);
                }
                // VALUESERVER is answered after a fixed 500 ms pause, and only for the six keys
                // listed in the condition below.
                if (cmd == "VALUESERVER")
                {
                    await Task.Delay(500);
                    List<object> jsonMessages = new List<object>();
                    dynamic JsonMsgData = JsonMsgArray?[0].data;

                    // A key outside this list leaves jsonMessages empty, so the frame is neither
                    // acknowledged nor reported.
                    if (JsonMsgData?.key == "num_unseen_by_prtnr" || JsonMsgData?.key == "last_dlvrd_to_prtnr" || JsonMsgData?.key == "last_seen_by_prtnr" || JsonMsgData?.key == "num_unseen_by_user" || JsonMsgData?.key == "last_dlvrd_to_user" || JsonMsgData?.key == "last_seen_by_user")
                    {
                        if (JsonMsgData.key == "num_unseen_by_prtnr") Step = 54;
                        else if (JsonMsgData.key == "last_dlvrd_to_prtnr") Step = 55;
                        else if (JsonMsgData.key == "last_seen_by_prtnr") Step = 57;
                        else if (JsonMsgData.key == "num_unseen_by_user") Step = 58;
                        else if (JsonMsgData.key == "last_dlvrd_to_user") Step = 59;
                        else if (JsonMsgData.key == "last_seen_by_user") Step = 60;

                        Step = 61;

                        // The acknowledgement echoes both the key and its last_value_sv_ts, so the
                        // reply names exactly which value it confirms.
                        var BukalapakPingValueServer = new BukalapakPingValueServer()
                        {
                            cmd = "ACKVALUESERVER",
                            data = new BukalapakPingValueServerData()
                            {
                                key = JsonMsgData.key,
                                last_value_sv_ts = JsonMsgData.last_value_sv_ts,
                            },
                        };
                        jsonMessages.Add(BukalapakPingValueServer);
                    }
                    // At most one entry can be present, because one frame yields at most one
                    // acknowledgement in the block above.
                    if (jsonMessages.Count() > 0)
                    {
                        var combinedMessages = JsonConvert.SerializeObject(jsonMessages);
                        Step = 61;
                        client.Send(combinedMessages);
                        jsonMessages.Clear();
                    }
                }
                // ONLINESERVER is answered by echoing last_ol_sv_ts back in an ACKONLINESERVER
                // message.
                if (cmd == "ONLINESERVER")
                {
                    dynamic JsonMsgData = JsonMsgArray?[0].data;
                    List<object> storageMsgResponeServer = new List<object>();
                    Step = 62;
                    var BukalapakPingOnlineServer = new BukalapakPingOnlineServer()
                    {
                        cmd = "ACKONLINESERVER",
                        data = new BukalapakPingOnlineServerData()
                        {
                            last_ol_sv_ts = JsonMsgData.last_ol_sv_ts,
                        },
                    };
                    storageMsgResponeServer.Add(BukalapakPingOnlineServer);
                    var pesan = JsonConvert.SerializeObject(storageMsgResponeServer);
                    Step = 63;
                    client.Send(pesan);
                }
                // Reaching step 3 means the control-frame replies are past. A failure logged with
                // step 3 or above therefore belongs to message delivery.
                Step = 3;
                // DELIVER carries a chat message. It is acknowledged before the duplicate check,
                // so a repeated delivery is still acknowledged to the server but is forwarded only
                // once.
                if (cmd == "DELIVER")
                {
                    List<object> storageMsgResponeServer = new List<object>();
                    Step = 4;
                    dynamic JsonMsgData = JsonMsgArray?[0].data;
                    Step = 5;
                    // The acknowledgement uses the top-level sv_ts of the frame element, not the
                    // msg_sv_ts inside data, which serves as the duplicate key below.
                    var BukalapakPingServer = new BukalapakPingServer()
                    {
                        cmd = "ACKSERVER",
                        data = new BukalapakPingServerData
                        {
                            last_acksv = JsonMsgArray?[0].sv_ts,
                        },
                    };
                    storageMsgResponeServer.Add(BukalapakPingServer);
                    var pesanPing = JsonConvert.SerializeObject(storageMsgResponeServer);
                    Step = 6;
                    client.Send(pesanPing);
                    string msg_sv_ts = JsonMsgArray?[0].data.msg_sv_ts;
                    // processedTimestamps is static, so it is shared across every account handled
                    // by this process, and its entries are never removed in this method.
                    if (processedTimestamps.Contains(msg_sv_ts)) // Pastikan untuk tidak memproses ulang.
                        return;
                    // The timestamp is recorded before any forwarding. If forwarding later throws,
                    // a redelivery of the same message is still skipped rather than retried.
                    processedTimestamps.Add(msg_sv_ts); // Tandai sebagai telah diproses segera.

                    // types is read from the raw dynamic data rather than from the typed pesan,
                    // because the routing below reads fields such as type, products, id and
                    // transaction_id straight from the JSON.
                    dynamic types = JsonMsgData.types;
                    string content = JsonMsgData.content;
                    // The content arrives HTML-encoded. It is decoded and written back into the
                    // dynamic object before re-serializing, so the typed pesan carries plain text,
                    // for example &amp; becomes &.
                    var teks = HttpUtility.HtmlDecode(content);
                    JsonMsgData.content = teks;
                    // Serializing the dynamic object and deserializing it again converts it into
                    // the typed BukalapakDatas. Any JSON field that the class does not declare is
                    // dropped along the way.
                    string json = JsonConvert.SerializeObject(JsonMsgData);
                    var pesan = JsonConvert.DeserializeObject<BukalapakDatas>(json);
                    // This starting instance is never forwarded, because each product loop
                    // replaces it before use.
                    var PesanProduk = new Produk();

                    // The branch is chosen by sender. Any sender other than sndr_idvalidasi takes
                    // the "from customer" path through RabbitContact, and sndr_idvalidasi itself
                    // takes the "from agent" path through RabbitAccount.
                    if (pesan?.sndr_id != sndr_idvalidasi)
                    {
                        var senderName = "";
                        var senderProfile = "";
                        var senderUrl = "";
                        // long.Parse throws on a non-numeric sndr_id. No Step is set between here
                        // and the acknowledgement, so such a failure is logged as step 6.
                        var nm = await GetName(account.Id.ToString(), long.Parse(pesan.sndr_id));
                        // When GetName returns null, the three sender fields stay empty strings
                        // and the message is still forwarded without them.
                        if (nm != null)
                        {
                            // Only the first entry of users is read. Name, avatar and profile link
                            // all come from that same user.
                            senderName = nm.data.users[0].name;
                            senderProfile = nm.data.users[0].avatar.url;
                            senderUrl = "https://www.bukalapak.com/u/" + nm.data.users[0].username;
                        }

                        #region from customer
                        // Null types or an empty types list both fail this test, so the message
                        // goes out as plain text under step 11.
                        if (types?.Count > 0)
                        {
                            string type = types[0].type;
                            // Only types[0] is inspected, even when more types are present. The
                            // count only chooses between this multi-type path and the single-type
                            // path below, and in this path product cards are not followed by the
                            // message text.
                            if (types.Count > 1)
                            {
                                if (type == "products")
                                {
                                    var products = types[0].products;
                                    if (products != null)
                                    {
                                        // Each product is forwarded in its own RabbitContact call.
                                        // The serialized Produk goes in the third argument, the
                                        // fourth stays empty, Image and Stock are null, and Price
                                        // and Notes are empty.
                                        foreach (var item in products)
                                        {
                                            Log.Debug($"From: {pesan.sndr_id} - Product [{item.name}]");
                                            PesanProduk = new Produk();
                                            PesanProduk.Id = item.id;
                                            PesanProduk.Name = item.name;
                                            PesanProduk.Image = null;
                                            PesanProduk.Url = item.url;
                                            PesanProduk.Price = "";
                                            PesanProduk.Stock = null;
                                            PesanProduk.Notes = "";
                                            Step = 7;
                                            await RabbitContact(pesan, account, JsonConvert.SerializeObject(PesanProduk), "", senderName, senderProfile, senderUrl);
                                        }
                                    }
                                }
                                else if (type == "transaction")
                                {
                                    // On this path the invoice is addressed by the numeric id of
                                    // the attachment. The explicit cast fails if id is missing or
                                    // not a number.
                                    long idInv = (long)types[0].id;
                                    // The last argument is false here and the result is read as
                                    // InvoicePenjual. The sndr_idvalidasi path passes true and
                                    // reads InvoicePembeli instead.
                                    InvoicePenjual? inv = await GetInvoice(idInv, account.Id.ToString(), long.Parse(pesan.sndr_id), false);
                                    if (inv != null)
                                    {
                                        // The invoice is forwarded only when the returned id
                                        // equals the requested one. On a mismatch or a null
                                        // invoice nothing is forwarded for this message, not even
                                        // its text.
                                        if (idInv == inv.data.id)
                                        {
                                            var ProductList = new List<Dictionary<string, object>>();
                                            // Every invoice item becomes one dictionary with the
                                            // keys Jumlah, Nama, harga, img and url. The whole
                                            // list is later stored as a string.
                                            inv.data.items.ForEach(product =>
                                            {
                                                var productDetail = new Dictionary<string, object>();
                                                productDetail.Add("Jumlah", product.quantity);
                                                productDetail.Add("Nama", product.name);
                                                productDetail.Add("harga", product.price);
                                                // An item with no image, or an empty image list,
                                                // gets "".
                                                productDetail.Add("img", product.stuff.image.large_urls?.FirstOrDefault() ?? "");
                                                productDetail.Add("url", product.stuff.product.url ?? "");
                                                ProductList.Add(productDetail);
                                            });

                                            // items[0] throws on an invoice with no items.
                                            string gbr = inv.data.items[0].stuff.image.large_urls != null ? inv.data.items[0].stuff.image.large_urls.FirstOrDefault() : "";

                                            var ImgContact = new Dictionary<string, object>();
                                            ImgContact.Add("Filename", gbr ?? "");
                                            ImgContact.Add("OriginalName", "");
                                            ImgContact.Add("FileSize", "");
                                            var OrderObjObsalin = new Dictionary<string, object>();
                                            // foto and items are serialized on their own and
                                            // stored as strings, so the final payload contains
                                            // JSON inside JSON strings. An example is an items
                                            // value of "[{\"Jumlah\":1,...}]".
                                            OrderObjObsalin.Add("foto", JsonConvert.SerializeObject(ImgContact));
                                            OrderObjObsalin.Add("items", JsonConvert.SerializeObject(ProductList));
                                            // nama_produk and jumlah_produk come from the first
                                            // item only, while items lists them all. For an
                                            // invoice with items of quantity 1 and 3,
                                            // jumlah_produk is 1.
                                            OrderObjObsalin.Add("nama_produk", inv.data.items[0].name);
                                            OrderObjObsalin.Add("id_pesanan", idInv);
                                            // The total is the buyer's total from the invoice
                                            // amounts. diskon is always null and pajak is always
                                            // the string "0".
                                            OrderObjObsalin.Add("total_harga", inv.data.amount.buyer.total);
                                            OrderObjObsalin.Add("diskon", null);
                                            OrderObjObsalin.Add("jumlah_produk", inv.data.items[0].quantity);
                                            OrderObjObsalin.Add("status_order", inv.data.state);
                                            OrderObjObsalin.Add("mata_uang", "Rp ");
                                            OrderObjObsalin.Add("ongkir", inv.data.amount.buyer.details.delivery);
                                            OrderObjObsalin.Add("pajak", "0");
                                            OrderObjObsalin.Add("url_invoice", $"https://www.bukalapak.com/payment/invoices/{inv.data.invoice_id}");

                                            Log.Debug($"From: {pesan.sndr_id} - Invoice [{inv.data.transaction_id}]");
                                            // The order card travels in the fourth argument, with
                                            // an empty product argument.
                                            await RabbitContact(pesan, account, "", JsonConvert.SerializeObject(OrderObjObsalin), senderName, senderProfile, senderUrl);
                                            if(pesan.content != null && pesan.content != "")
                                            {
                                                Log.Debug("From: " + pesan.sndr_id + " - " + pesan.content);
                                                // Clearing types before the second call makes that
                                                // call carry only the text, without the transaction
                                                // attachment again.
                                                pesan.types = new List<BukalapakDatasType>();
                                                await RabbitContact(pesan, account, "", "", senderName, senderProfile, senderUrl);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Any other first type on the multi-type path is forwarded as
                                    // text only, and its attachment data is not read.
                                    Step = 8;
                                    Log.Debug("From: " + pesan.sndr_id + " - " + pesan.content);
                                    await RabbitContact(pesan, account, "", "", senderName, senderProfile, senderUrl);
                                }
                            }
                            else
                            {
                                // Single-type path. Here the product cards are followed by the
                                // message text, once.
                                if (type == "products")
                                {
                                    var products = types[0].products;
                                    if (products != null)
                                    {
                                        foreach (var item in products)
                                        {
                                            Log.Debug($"From: {pesan.sndr_id} - Product [{item.name}]");
                                            PesanProduk = new Produk();
                                            PesanProduk.Id = item.id;
                                            PesanProduk.Name = item.name;
                                            PesanProduk.Image = null;
                                            PesanProduk.Url = item.url;
                                            PesanProduk.Price = "";
                                            PesanProduk.Stock = null;
                                            PesanProduk.Notes = "";
                                            Step = 9;
                                            // Each product card is sent before the text, and the
                                            // text follows the loop once, only when the product
                                            // list is present.
                                            await RabbitContact(pesan, account, JsonConvert.SerializeObject(PesanProduk), "", senderName, senderProfile, senderUrl);
                                        }
                                        if (pesan.content != null && pesan.content != "")
                                        {
                                            Log.Debug("From: " + pesan.sndr_id + " - " + pesan.content);
                                            pesan.types = new List<BukalapakDatasType>();
                                            await RabbitContact(pesan, account, "", "", senderName, senderProfile, senderUrl);
                                        }
                                    }
                                }
                                else if (type == "transaction")
                                {
                                    // This builds the same invoice card as the multi-type
                                    // transaction path, again sending the text afterwards when it
                                    // is non-empty.
                                    long idInv = (long)types[0].id;
                                    InvoicePenjual? inv = await GetInvoice(idInv, account.Id.ToString(), long.Parse(pesan.sndr_id), false);
                                    if (inv != null)
                                    {
                                        if (idInv == inv.data.id)
                                        {
                                            var ProductList = new List<Dictionary<string, object>>();
                                            inv.data.items.ForEach(product =>
                                            {
                                                var productDetail = new Dictionary<string, object>();
                                                productDetail.Add("Jumlah", product.quantity);
                                                productDetail.Add("Nama", product.name);
                                                productDetail.Add("harga", product.price);
                                                productDetail.Add("img", product.stuff.image.large_urls?.FirstOrDefault() ?? "");
                                                productDetail.Add("url", product.stuff.product.url ?? "");
                                                ProductList.Add(productDetail);
                                            });

                                            string gbr = inv.data.items[0].stuff.image.large_urls != null ? inv.data.items[0].stuff.image.large_urls.FirstOrDefault() : "";

                                            var ImgContact = new Dictionary<string, object>();
                                            ImgContact.Add("Filename", gbr ?? "");
                                            ImgContact.Add("OriginalName", "");
                                            ImgContact.Add("FileSize", "");
                                            var OrderObjObsalin = new Dictionary<string, object>();
                                            OrderObjObsalin.Add("foto", JsonConvert.SerializeObject(ImgContact));
                                            OrderObjObsalin.Add("items", JsonConvert.SerializeObject(ProductList));
                                            OrderObjObsalin.Add("nama_produk", inv.data.items[0].name);
                                            OrderObjObsalin.Add("id_pesanan", idInv);
                                            OrderObjObsalin.Add("total_harga", inv.data.amount.buyer.total);
                                            OrderObjObsalin.Add("diskon", null);
                                            OrderObjObsalin.Add("jumlah_produk", inv.data.items[0].quantity);
                                            OrderObjObsalin.Add("status_order", inv.data.state);
                                            OrderObjObsalin.Add("mata_uang", "Rp ");
                                            OrderObjObsalin.Add("ongkir", inv.data.amount.buyer.details.delivery);
                                            OrderObjObsalin.Add("pajak", "0");
                                            OrderObjObsalin.Add("url_invoice", $"https://www.bukalapak.com/payment/invoices/{inv.data.invoice_id}");

                                            Log.Debug($"From: {pesan.sndr_id} - Invoice [{inv.data.transaction_id}]");
                                            await RabbitContact(pesan, account, "", JsonConvert.SerializeObject(OrderObjObsalin), senderName, senderProfile, senderUrl);
                                            if (pesan.content != null && pesan.content != "")
                                            {
                                                Log.Debug("From: " + pesan.sndr_id + " - " + pesan.content);
                                                pesan.types = new List<BukalapakDatasType>();
                                                await RabbitContact(pesan, account, "", "", senderName, senderProfile, senderUrl);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Any other single type, such as an image, is forwarded as
                                    // text only on this path.
                                    Step = 10;
                                    Log.Debug("From: " + pesan.sndr_id + " - " + pesan.content);
                                    await RabbitContact(pesan, account, "", "", senderName, senderProfile, senderUrl);
                                }
                            }
                        }
                        else
                        {
                            Step = 11;
                            Log.Debug("From: " + pesan.sndr_id + " - " + pesan.content);
                            await RabbitContact(pesan, account, "", "", senderName, senderProfile, senderUrl);
                        }
                        #endregion

                    }
                    else if (pesan.sndr_id == sndr_idvalidasi)
                    {
                        #region from agent
                        if (types?.Count > 0)
                        {
                            string type = types[0].type;
                            if (types.Count > 1)
                            {
                                if (type == "products")
                                {
                                    var products = types[0].products;
                                    if (products != null)
                                    {
                                        foreach (var item in products)
                                        {
                                            Log.Debug($"Send to: {pesan.rcvr_id} - Product [{item.name}]");
                                            PesanProduk = new Produk();
                                            PesanProduk.Id = item.id;
                                            PesanProduk.Name = item.name;
                                            PesanProduk.Image = null;
                                            PesanProduk.Url = item.url;
                                            PesanProduk.Price = "";
                                            PesanProduk.Stock = null;
                                            PesanProduk.Notes = "";
                                            Step = 12;
                                            // The first entry wins: one whose IdTo is the
                                            // receiver, whose IdFrom is this account and whose
                                            // Pesan equals the text. When found, its IdAgent,
                                            // IdPesan and dariCRM go to RabbitAccount with an
                                            // empty product argument. Otherwise "0", 0 and false
                                            // are used with the product JSON.
                                            ListRabbit queuedEntry = ListPsnRbt.FirstOrDefault(x => x.IdTo == pesan.rcvr_id && x.IdFrom == account.Id.ToString() && x.Pesan == pesan.content);
                                            if (queuedEntry != null)
                                            {
                                                await RabbitAccount(pesan, account, "", "", queuedEntry.IdAgent, queuedEntry.IdPesan, queuedEntry.dariCRM);
                                                // The entry is removed once used, so an identical
                                                // later message cannot match it again. With two
                                                // products and one queued entry, the first product
                                                // consumes the entry and the second is sent with its
                                                // product JSON and "0", 0, false.
                                                ListPsnRbt.Remove(queuedEntry);
                                            }
                                            else
                                            {
                                                await RabbitAccount(pesan, account, JsonConvert.SerializeObject(PesanProduk), "", "0", 0, false);
                                            }
                                        }
                                    }
                                }
                                else if (type == "transaction")
                                {
                                    string idInv = types[0].transaction_id;
                                    // On this multi-type path the invoice is fetched only when
                                    // BukalapakSession is set. When it is null, nothing is
                                    // forwarded for the message.
                                    if (BukalapakSession != null)
                                    {
                                        // Here the id is the string transaction_id, parsed to a
                                        // number. The receiver, not the sender, is passed as the
                                        // other party.
                                        InvoicePembeli? inv = await GetInvoice(long.Parse(idInv), account.Id.ToString(), long.Parse(pesan.rcvr_id), true);
                                        if (inv != null)
                                        {
                                            if (inv.data.Count > 0)
                                            {
                                                // The result holds a list of invoices. Every entry
                                                // whose transaction_id equals the requested string
                                                // is forwarded, and the rest are skipped.
                                                foreach (InvDatum datas in inv.data)
                                                {
                                                    if (idInv == datas.transaction_id)
                                                    {
                                                        var ProductList = new List<Dictionary<string, object>>();
                                                        datas.items.ForEach(product =>
                                                        {
                                                            var productDetail = new Dictionary<string, object>();
                                                            productDetail.Add("Jumlah", product.quantity);
                                                            productDetail.Add("Nama", product.name);
                                                            productDetail.Add("harga", product.price);
                                                            productDetail.Add("img", product.stuff.image.large_urls?.FirstOrDefault() ?? "");
                                                            productDetail.Add("url", product.stuff.product.url ?? "");
                                                            ProductList.Add(productDetail);
                                                        });

                                                        string gbr = datas.items[0].stuff.image.large_urls != null ? datas.items[0].stuff.image.large_urls.FirstOrDefault() : "";

                                                        var ImgContact = new Dictionary<string, object>();
                                                        ImgContact.Add("Filename", gbr ?? "");
                                                        ImgContact.Add("OriginalName", "");
                                                        ImgContact.Add("FileSize", "");
                                                        var OrderObjObsalin = new Dictionary<string, object>();
                                                        OrderObjObsalin.Add("foto", JsonConvert.SerializeObject(ImgContact));
                                                        OrderObjObsalin.Add("items", JsonConvert.SerializeObject(ProductList));
                                                        OrderObjObsalin.Add("nama_produk", datas.items[0].name);
                                                        // Here id_pesanan is the string transaction id,
                                                        // while the customer path stores a number. A value
                                                        // of 123 therefore serializes as "123" here and as
                                                        // 123 there.
                                                        OrderObjObsalin.Add("id_pesanan", idInv);
                                                        OrderObjObsalin.Add("total_harga", datas.amount.buyer.total);
                                                        OrderObjObsalin.Add("diskon", null);
                                                        OrderObjObsalin.Add("jumlah_produk", datas.items[0].quantity);
                                                        OrderObjObsalin.Add("status_order", datas.state);
                                                        OrderObjObsalin.Add("mata_uang", "Rp ");
                                                        OrderObjObsalin.Add("ongkir", datas.amount.buyer.details.delivery);
                                                        OrderObjObsalin.Add("pajak", "0");
                                                        OrderObjObsalin.Add("url_invoice", $"https://www.bukalapak.com/payment/invoices/{datas.invoice_id}");

                                                        Log.Debug($"Send to: {pesan.rcvr_id} - Invoice [{datas.transaction_id}]");
                                                        // Invoice cards are never matched against ListPsnRbt
                                                        // and always go out with "0", 0 and false. On this
                                                        // multi-type path no text follows them.
                                                        await RabbitAccount(pesan, account, "", JsonConvert.SerializeObject(OrderObjObsalin), "0", 0, false);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    Step = 13;
                                    // On this side the text is logged through SerializeObject, so
                                    // it appears quoted and escaped. For example, hi is logged as
                                    // "hi".
                                    Log.Debug("Send to: " + pesan.rcvr_id + " - " + JsonConvert.SerializeObject(pesan.content));
                                    ListRabbit queuedEntry = ListPsnRbt.FirstOrDefault(x => x.IdTo == pesan.rcvr_id && x.IdFrom == account.Id.ToString() && x.Pesan == pesan.content);
                                    if (queuedEntry != null)
                                    {
                                        await RabbitAccount(pesan, account, "", "", queuedEntry.IdAgent, queuedEntry.IdPesan, queuedEntry.dariCRM);
                                        ListPsnRbt.Remove(queuedEntry);
                                    }
                                    else
                                    {
                                        await RabbitAccount(pesan, account, "", "", "0", 0, false);
                                    }
                                }
                            }
                            else
                            {
                                // An image is matched against ListPsnRbt by the fixed marker
                                // string used below, not by the message text.
                                if (type == "image")
                                {
                                    Step = 14;
                                    Log.Debug("Send to: " + pesan.rcvr_id + " - Image");
                                    ListRabbit queuedEntry = ListPsnRbt.FirstOrDefault(x => x.IdTo == pesan.rcvr_id && x.IdFrom == account.Id.ToString() && x.Pesan == "[-|<=bukalapak=>|-]");
                                    if (queuedEntry != null)
                                    {
                                        await RabbitAccount(pesan, account, "", "", queuedEntry.IdAgent, queuedEntry.IdPesan, queuedEntry.dariCRM);
                                        ListPsnRbt.Remove(queuedEntry);
                                    }
                                    else
                                    {
                                        await RabbitAccount(pesan, account, "", "", "0", 0, false);
                                    }
                                }
                                else if (type == "products")
                                {
                                    Step = 15;
                                    var products = types[0].products;
                                    if (products != null)
                                    {
                                        foreach (var item in products)
                                        {
                                            Log.Debug($"Send to: {pesan.rcvr_id} - Product [{item.name}]");
                                            PesanProduk = new Produk();
                                            PesanProduk.Id = item.id;
                                            PesanProduk.Name = item.name;
                                            PesanProduk.Image = null;
                                            PesanProduk.Url = item.url;
                                            PesanProduk.Price = "";
                                            PesanProduk.Stock = null;
                                            PesanProduk.Notes = "";
                                            // The match uses the message text for every product,
                                            // so at most one product in the loop can consume an
                                            // entry.
                                            ListRabbit queuedEntry = ListPsnRbt.FirstOrDefault(x => x.IdTo == pesan.rcvr_id && x.IdFrom == account.Id.ToString() && x.Pesan == pesan.content);
                                            if (queuedEntry != null)
                                            {
                                                await RabbitAccount(pesan, account, "", "", queuedEntry.IdAgent, queuedEntry.IdPesan, queuedEntry.dariCRM);
                                                ListPsnRbt.Remove(queuedEntry);
                                            }
                                            else
                                            {
                                                // The text follows inside the loop and only when no
                                                // entry matched. With two products, no entry and
                                                // text "hi", four calls are made: product, text,
                                                // product, text.
                                                await RabbitAccount(pesan, account, JsonConvert.SerializeObject(PesanProduk), "", "0", 0, false);

                                                if (pesan.content != null && pesan.content != "")
                                                {
                                                    Log.Debug("Send to: " + pesan.rcvr_id + " - " + JsonConvert.SerializeObject(pesan.content));
                                                    // Clearing pesan.types does not stop the loop,
                                                    // because products was read from the dynamic types
                                                    // before the loop started.
                                                    pesan.types = new List<BukalapakDatasType>();
                                                    await RabbitAccount(pesan, account, "", "", "0", 0, false);
                                                }
                                            }
                                        }
                                    }
                                }
                                else if (type == "transaction")
                                {
                                    string idInv = types[0].transaction_id;
                                    InvoicePembeli? inv = await GetInvoice(long.Parse(idInv), account.Id.ToString(), long.Parse(pesan.rcvr_id), true);
                                    // This single-type path checks inv?.data instead of
                                    // BukalapakSession. Unlike the multi-type path, it sends the
                                    // text after each matching invoice card.
                                    if (inv?.data != null)
                                    {
                                        if (inv.data.Count > 0)
                                        {
                                            foreach (InvDatum datas in inv.data)
                                            {
                                                if (idInv == datas.transaction_id)
                                                {
                                                    var ProductList = new List<Dictionary<string, object>>();
                                                    datas.items.ForEach(product =>
                                                    {
                                                        var productDetail = new Dictionary<string, object>();
                                                        productDetail.Add("Jumlah", product.quantity);
                                                        productDetail.Add("Nama", product.name);
                                                        productDetail.Add("harga", product.price);
                                                        productDetail.Add("img", product.stuff.image.large_urls?.FirstOrDefault() ?? "");
                                                        productDetail.Add("url", product.stuff.product.url ?? "");
                                                        ProductList.Add(productDetail);
                                                    });

                                                    string gbr = datas.items[0].stuff.image.large_urls != null ? datas.items[0].stuff.image.large_urls.FirstOrDefault() : "";

                                                    var ImgContact = new Dictionary<string, object>();
                                                    ImgContact.Add("Filename", gbr ?? "");
                                                    ImgContact.Add("OriginalName", "");
                                                    ImgContact.Add("FileSize", "");
                                                    var OrderObjObsalin = new Dictionary<string, object>();
                                                    OrderObjObsalin.Add("foto", JsonConvert.SerializeObject(ImgContact));
                                                    OrderObjObsalin.Add("items", JsonConvert.SerializeObject(ProductList));
                                                    OrderObjObsalin.Add("nama_produk", datas.items[0].name);
                                                    OrderObjObsalin.Add("id_pesanan", idInv);
                                                    OrderObjObsalin.Add("total_harga", datas.amount.buyer.total);
                                                    OrderObjObsalin.Add("diskon", null);
                                                    OrderObjObsalin.Add("jumlah_produk", datas.items[0].quantity);
                                                    OrderObjObsalin.Add("status_order", datas.state);
                                                    OrderObjObsalin.Add("mata_uang", "Rp ");
                                                    OrderObjObsalin.Add("ongkir", datas.amount.buyer.details.delivery);
                                                    OrderObjObsalin.Add("pajak", "0");
                                                    OrderObjObsalin.Add("url_invoice", $"https://www.bukalapak.com/payment/invoices/{datas.invoice_id}");

                                                    Log.Debug($"Send to: {pesan.rcvr_id} - Invoice [{datas.transaction_id}]");
                                                    await RabbitAccount(pesan, account, "", JsonConvert.SerializeObject(OrderObjObsalin), "0", 0, false);
                                                    if (pesan.content != null && pesan.content != "")
                                                    {
                                                        Log.Debug("Send to: " + pesan.rcvr_id + " - " + JsonConvert.SerializeObject(pesan.content));
                                                        pesan.types = new List<BukalapakDatasType>();
                                                        await RabbitAccount(pesan, account, "", "", "0", 0, false);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Any other single type is forwarded as text, using a queued
                                    // entry when one matches.
                                    Step = 16;
                                    Log.Debug("Send to: " + pesan.rcvr_id + " - " + JsonConvert.SerializeObject(pesan.content));
                                    ListRabbit queuedEntry = ListPsnRbt.FirstOrDefault(x => x.IdTo == pesan.rcvr_id && x.IdFrom == account.Id.ToString() && x.Pesan == pesan.content);
                                    if (queuedEntry != null)
                                    {
                                        await RabbitAccount(pesan, account, "", "", queuedEntry.IdAgent, queuedEntry.IdPesan, queuedEntry.dariCRM);
                                        ListPsnRbt.Remove(queuedEntry);
                                    }
                                    else
                                    {
                                        await RabbitAccount(pesan, account, "", "", "0", 0, false);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // No types means a plain text message, forwarded with a queued entry
                            // when one matches.
                            Step = 17;
                            Log.Debug("Send to: " + pesan.rcvr_id + " - " + JsonConvert.SerializeObject(pesan.content));
                            ListRabbit queuedEntry = ListPsnRbt.FirstOrDefault(x => x.IdTo == pesan.rcvr_id && x.IdFrom == account.Id.ToString() && x.Pesan == pesan.content);
                            if (queuedEntry != null)
                            {
                                await RabbitAccount(pesan, account, "", "", queuedEntry.IdAgent, queuedEntry.IdPesan, queuedEntry.dariCRM);
                                ListPsnRbt.Remove(queuedEntry);
                            }
                            else
                            {
                                await RabbitAccount(pesan, account, "", "", "0", 0, false);
                            }
                        }
                        #endregion
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the step and the exception message are logged. The exception is not
                // rethrown, and anything sent before the failure, such as the acknowledgement,
                // stays sent.
                Log.Error($"PesanMasuk step {Step}: {ex.Message}");
            }
        }
    }
}
