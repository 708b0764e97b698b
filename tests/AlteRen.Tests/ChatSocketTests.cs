/*
 * Checks what the agent does with traffic on the seller's chat socket: server control frames,
 * customer text and card messages, repeated deliveries, and the seller's own messages. Each test
 * injects through the fixture, posting a raw frame, a customer message, or a queued send through
 * the coordinator. It then polls the agent's frames or published records with Until and asserts on
 * the result. Timestamps and Guids in every payload keep records left by earlier tests on the
 * shared fixture from matching.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace AlteRen.Tests
{
    /// <summary>What comes in on the seller's chat socket: the server's frames and the chat messages.</summary>
    [Collection("agent")]
    public class ChatSocketTests : AgentTests
    {
        /// <summary>
        /// The VALUESERVER keys that must be acknowledged; "typing" is also sent but must not be.
        /// </summary>
        private static readonly string[] ValueKeys = { "num_unseen_by_prtnr", "last_dlvrd_to_prtnr", "last_seen_by_prtnr", "num_unseen_by_user", "last_dlvrd_to_user", "last_seen_by_user" };
        public ChatSocketTests(AgentFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// The data is inserted as raw JSON. Frame("ACKSERVER", "{\"last_acksv\":5}") gives
        /// [{"cmd":"ACKSERVER","data":{"last_acksv":5}}]. Asserts compare whole strings, so the
        /// agent's frames must match this key order and spacing exactly.
        /// </summary>
        private static string Frame(string cmd, string data) => $"[{{\"cmd\":\"{cmd}\",\"data\":{data}}}]";

        [Fact]
        public async Task ServerFrames_AreAcknowledged_ValueServerForItsSixKeysOnly()
        {
            // A fresh value, so only this test's acks match.
            long ts = DateTime.UtcNow.Ticks;
            // Heartbeats from earlier tests are counted first, so the wait below ends only when a
            // new HEARTBEATCLIENT frame appears.
            int heartbeats = (await f.Frames()).Count(frame => frame.Contains("HEARTBEATCLIENT"));
            await f.Frame(Frame("ROOMSERVER", $"{{\"last_rm_sv_ts\":{ts}}}"));
            await f.Frame(Frame("ONLINESERVER", $"{{\"last_ol_sv_ts\":{ts}}}"));
            await f.Frame(Frame("HEARTBEATSERVER", "{}"));
            foreach (var key in ValueKeys.Append("typing"))
            {
                await f.Frame(Frame("VALUESERVER", $"{{\"key\":\"{key}\",\"last_value_sv_ts\":{ts}}}"));
            }

            var frames = await AgentFixture.Until(f.Frames, l => l.Count(frame => frame.Contains("HEARTBEATCLIENT")) > heartbeats);
            Assert.Contains(Frame("ACKROOMSERVER", $"{{\"last_rm_sv_ts\":{ts}}}"), frames);
            Assert.Contains(Frame("ACKONLINESERVER", $"{{\"last_ol_sv_ts\":{ts}}}"), frames);
            Assert.True(frames.Count(frame => frame.Contains("HEARTBEATCLIENT")) > heartbeats);
            // Comparing sorted sequences checks that each of the six keys is acked exactly once,
            // since a duplicate or a "typing" ack would change the sequence.
            var acked = frames.Where(frame => frame.Contains("ACKVALUESERVER") && frame.Contains(ts.ToString()))
                .Select(frame => (string)JsonNode.Parse(frame)[0]["data"]["key"]);
            Assert.Equal(ValueKeys.OrderBy(k => k), acked.OrderBy(k => k));
        }

        [Fact]
        public async Task CustomerText_IsPublishedOnce_AsContactRecord_WithTheCustomer()
        {
            var text = $"Kak, ready ukuran L & M? {Guid.NewGuid()}";
            // The returned msg_sv_ts is how the record is found: the agent puts it in
            // Data.BodyText.
            var sv_ts = await f.Customer(2001, new JsonObject { ["content"] = text });

            var records = await AgentFixture.Until(f.Published, l => l.Any(r => (string)r["Data"]["BodyText"] == sv_ts));
            // Assert.Single checks the text was published once, not only that it arrived.
            var record = Assert.Single(records, r => (string)r["Data"]["BodyText"] == sv_ts);
            Assert.Equal("Contact", (string)record["Cmd"]);
            Assert.Equal("2001", (string)record["SenderId"]);
            Assert.Equal("Budi Santoso", (string)record["SenderName"]);
            Assert.Equal(text, (string)record["Detail"]["Body"]);
            Assert.Equal("Budi Santoso", (string)record["Contact"]["Name"]);
            Assert.Equal("https://example.com/avatar/budi.png", (string)record["Contact"]["Avatar"]);
            Assert.Equal("https://www.bukalapak.com/u/budisantoso", (string)record["Contact"]["Url"]);
            // The ack echoes the delivered msg_sv_ts as last_acksv.
            Assert.Contains(Frame("ACKSERVER", $"{{\"last_acksv\":{sv_ts}}}"), await f.Frames());
        }

        [Fact]
        public async Task RepeatedDelivery_IsAcknowledgedTwice_AndPublishedOnce()
        {
            // Ticks count 100 ns, so dividing by 10 gives microseconds since the epoch.
            long ts = (DateTime.UtcNow - DateTime.UnixEpoch).Ticks / 10; // microseconds, as the server counts msg_sv_ts
            // From customer 2002 to seller 1001; both copies carry the same msg_sv_ts.
            var deliver = $"[{{\"cmd\":\"DELIVER\",\"sv_ts\":{ts},\"data\":{{\"content\":\"dua kali {ts}\",\"msg_sv_ts\":{ts},\"rcvr_id\":\"1001\",\"sndr_id\":\"2002\",\"types\":[]}}}}]";
            await f.Frame(deliver);
            await f.Frame(deliver);

            var frames = await AgentFixture.Until(f.Frames, l => l.Count(frame => frame.Contains($"\"last_acksv\":{ts}")) == 2);
            Assert.Equal(2, frames.Count(frame => frame.Contains($"\"last_acksv\":{ts}")));
            // The pause gives a second publish time to appear before the single record is
            // asserted.
            await Task.Delay(1000);
            Assert.Single(await f.Published(), r => (string)r["Data"]["BodyText"] == ts.ToString());
        }

        [Fact]
        public async Task CustomerCards_ArePublished_ProductOrInvoiceFirst_ThenTheText()
        {
            var productText = $"yang ini ya {Guid.NewGuid()}";
            // Messages with a card publish two records that share BodyText: the card first, then
            // the text.
            var product = await f.Customer(2001, new JsonObject { ["content"] = productText, ["product"] = "4kx9" });
            var invoiceText = $"sudah bayar {Guid.NewGuid()}";
            var invoice = await f.Customer(2001, new JsonObject { ["content"] = invoiceText, ["transaction"] = 5001 });
            // An invoice whose items have no image list or an empty one, and a card with a second type.
            var noImages = await f.Customer(2001, new JsonObject { ["transaction"] = 5002 });
            var cardAndInvoice = await f.Customer(2001, new JsonObject { ["content"] = "kartu dan invoice", ["product"] = "4kx9", ["transaction"] = 5001 });

            // Waits for the second invoice record and both later messages, which come after the
            // product's records.
            var records = await AgentFixture.Until(f.Published, l => l.Count(r => (string)r["Data"]["BodyText"] == invoice) == 2
                && l.Any(r => (string)r["Data"]?["BodyText"] == noImages) && l.Any(r => (string)r["Data"]?["BodyText"] == cardAndInvoice));
            // Published keeps arrival order, so index 0 is the card and index 1 the text.
            var productRecords = records.Where(r => (string)r["Data"]["BodyText"] == product).ToList();
            Assert.Equal(2, productRecords.Count);
            Assert.Equal(11, (int)productRecords[0]["Detail"]["BodyType"]);
            var card = JsonNode.Parse((string)productRecords[0]["Data"]["BodyHtml"]);
            Assert.Equal("4kx9", (string)card["Id"]);
            Assert.Equal("Kaos Polos Hitam", (string)card["Name"]);
            Assert.Equal(productText, (string)productRecords[1]["Detail"]["Body"]);

            var invoiceRecords = records.Where(r => (string)r["Data"]["BodyText"] == invoice).ToList();
            Assert.Equal(14, (int)invoiceRecords[0]["Detail"]["BodyType"]);
            var order = JsonNode.Parse((string)invoiceRecords[0]["Data"]["BodyHtml"]);
            Assert.Equal(5001, (long)order["id_pesanan"]);
            Assert.Equal(112000, (long)order["total_harga"]);
            Assert.Equal(12000, (long)order["ongkir"]);
            Assert.Equal("https://www.bukalapak.com/payment/invoices/6001", (string)order["url_invoice"]);
            Assert.Equal(invoiceText, (string)invoiceRecords[1]["Detail"]["Body"]);
            Assert.All(invoiceRecords.Concat(productRecords), r => Assert.Equal("Budi Santoso", (string)r["SenderName"]));

            var noImagesOrder = JsonNode.Parse((string)Assert.Single(records, r => (string)r["Data"]["BodyText"] == noImages)["Data"]["BodyHtml"]);
            // Missing images come out as empty strings in foto's Filename and in each item's img,
            // not as absent fields.
            Assert.Equal("", (string)JsonNode.Parse((string)noImagesOrder["foto"])["Filename"]);
            Assert.All(JsonNode.Parse((string)noImagesOrder["items"]).AsArray(), item => Assert.Equal("", (string)item["img"]));
            // With both product and transaction, only one record is published, and it is the
            // product card (BodyType 11).
            var cardRecord = Assert.Single(records, r => (string)r["Data"]["BodyText"] == cardAndInvoice);
            Assert.Equal("Contact", (string)cardRecord["Cmd"]);
            Assert.Equal(11, (int)cardRecord["Detail"]["BodyType"]);
        }

        [Fact]
        public async Task SellersOwnMessages_AreMatchedWithWhatWasQueued_ElseForwardedAsAgentZero()
        {
            var text = $"Siap kirim hari ini {Guid.NewGuid()}";
            // Queued sends to customer 2002, with Data Ids 501 and 502 and notes "12" and "13";
            // the second has an empty body and an image attachment.
            await f.Queue("Send", "2002", text, dataId: 501, note: "12");
            await f.Queue("Send", "2002", "", dataId: 502, note: "13", attachment: "sample.png");
            long ts = (DateTime.UtcNow - DateTime.UnixEpoch).Ticks / 10;
            // A message from seller 1001 that matches nothing queued, as if sent from another
            // device.
            await f.Frame($"[{{\"cmd\":\"DELIVER\",\"sv_ts\":{ts},\"data\":{{\"content\":\"dari HP {ts}\",\"msg_sv_ts\":{ts},\"rcvr_id\":\"2002\",\"sndr_id\":\"1001\",\"types\":[]}}}}]");

            var records = await AgentFixture.Until(f.Published, l => l.Any(r => (long)r["Data"]["Id"] == 502) && l.Any(r => (string)r["Data"]["BodyText"] == ts.ToString()));
            // Matched sends keep the queued Cmd, Note and Data Id; the attachment becomes BodyType
            // 3.
            var sent = Assert.Single(records, r => (string)r["Detail"]["Body"] == text);
            Assert.Equal("Account", (string)sent["Cmd"]);
            Assert.Equal("12", (string)sent["Detail"]["Note"]);
            Assert.Equal(501, (long)sent["Data"]["Id"]);
            var image = Assert.Single(records, r => (long)r["Data"]["Id"] == 502);
            Assert.Equal(3, (int)image["Detail"]["BodyType"]);
            Assert.Equal("13", (string)image["Detail"]["Note"]);
            var other = Assert.Single(records, r => (string)r["Data"]["BodyText"] == ts.ToString());
            // The unmatched message is published with Note "0" and Data Id 0.
            Assert.Equal("0", (string)other["Detail"]["Note"]);
            Assert.Equal(0, (long)other["Data"]["Id"]);
        }
    }
}
