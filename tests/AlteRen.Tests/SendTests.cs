/*
 * Checks the send path from queued commands and from the outbox through to the messages the chat
 * server records. Each test queues commands with f.Queue, or calls an outbox directly, and then
 * waits with SentUntil until the expected messages appear before checking their JSON. The recorded
 * list can also hold earlier messages, so each test puts a fresh Guid in its text and finds its
 * own messages by skipping up to that text, not by absolute position. Order inside a test matters:
 * attachments and reply parts are expected to follow their text message immediately. The outbox
 * test is synchronous and reads the queue file that the outbox writes.
 */
using System.Text.Json.Nodes;
using ChatManagerShared;
using Xunit;

namespace AlteRen.Tests
{
    /// <summary>What the queue hands the agent, sent on to Bukalapak.</summary>
    [Collection("agent")]
    public class SendTests : AgentTests
    {
        public SendTests(AgentFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// Wraps AgentFixture.Until over f.Sent, so each test only states the condition it waits
        /// for on the whole recorded message list.
        /// </summary>
        private Task<List<JsonNode>> SentUntil(Func<List<JsonNode>, bool> done) => AgentFixture.Until(f.Sent, done);

        [Fact]
        public async Task QueuedMessage_IsSentAsText_ThenEachAttachmentAsUploadedImage()
        {
            // An attachment that is one object, not a list, fails with a message holding braces.
            await f.Queue("Send", "2001", "lampiran tunggal", data: new JsonObject { ["Attachment"] = "{\"Filename\":\"sample.png\"}" });
            // The Guid makes the text unique, so FindIndex below finds this message and not one
            // left by another test.
            var text = $"Ini fotonya {Guid.NewGuid()}";
            await f.Queue("Send", "2001", text, attachment: "sample.png");

            // SkipWhile drops everything before the text, so Count() >= 2 means the text and at
            // least the one message after it have arrived.
            var sent = await SentUntil(l => l.SkipWhile(m => (string)m["content"] != text).Count() >= 2);
            var index = sent.FindIndex(m => (string)m["content"] == text);
            Assert.True(index >= 0);
            Assert.Equal("2001", (string)sent[index]["partner_id"]);
            // The text goes out with an empty types array: the attachment is not folded into it
            // but is sent as the next message.
            Assert.Empty(sent[index]["types"].AsArray());
            var image = sent[index + 1];
            Assert.Equal("image", (string)image["types"][0]["type"]);
            Assert.Equal("40", (string)image["types"][0]["width"]);
            Assert.Equal("30", (string)image["types"][0]["height"]);
            // The image content is a URL, and comparing the downloaded bytes with the local
            // files/sample.png shows that the upload kept the file byte for byte.
            var uploaded = await f.Http.GetByteArrayAsync((string)image["content"]);
            Assert.Equal(await File.ReadAllBytesAsync(Path.Combine(AppContext.BaseDirectory, "files", "sample.png")), uploaded);
        }

        [Fact]
        public async Task Replies_ReferenceTheMessage_WithItsTypeAndSender()
        {
            // One Guid shared by the first three texts lets the wait find where this batch starts;
            // the fourth message has empty text and is found only by its position after them.
            string id = Guid.NewGuid().ToString();
            // Name carries the referenced id (read back as the number 123456), Tags its content,
            // ColumnExcel its type and DataLookupBy its sender; the asserts show that "0" gives
            // sender 2001 (the partner) and "1" gives 1001.
            JsonObject Reply(string type, string fromAccount) => new JsonObject { ["Name"] = "123456", ["Tags"] = "pesan asal", ["ColumnExcel"] = type, ["DataLookupBy"] = fromAccount };
            await f.Queue("Send", "2001", "balas teks " + id, data: Reply("text", "0"));
            await f.Queue("Send", "2001", "balas gambar " + id, data: Reply("image", "1"));
            await f.Queue("Send", "2001", "balas produk " + id, data: Reply("products", "0"));
            // Empty text with an attachment is expected to produce a single message whose types
            // hold the image first and the reply second.
            await f.Queue("Send", "2001", "", data: Reply("text", "1"), attachment: "sample.png");

            // Counting four from the first text relies on the replies being sent in the order they
            // were queued.
            var sent = await SentUntil(l => l.SkipWhile(m => (string)m["content"] != "balas teks " + id).Count() >= 4);
            var reply = sent.SkipWhile(m => (string)m["content"] != "balas teks " + id).Take(4).ToList();
            // Each of the three replies with text carries one reply entry referencing id 123456
            // with the original content.
            foreach (var message in reply.Take(3))
            {
                var referenced = message["types"][0]["referenced_message"];
                Assert.Equal("reply", (string)message["types"][0]["type"]);
                Assert.Equal(123456, (long)referenced["id"]);
                Assert.Equal("pesan asal", (string)referenced["content"]);
            }
            // A text reference has an empty types array, while the image and products references
            // carry one entry naming their type.
            Assert.Empty(reply[0]["types"][0]["referenced_message"]["types"].AsArray());
            Assert.Equal("2001", (string)reply[0]["types"][0]["referenced_message"]["sender"]);
            Assert.Equal("image", (string)reply[1]["types"][0]["referenced_message"]["types"][0]["type"]);
            Assert.Equal("1001", (string)reply[1]["types"][0]["referenced_message"]["sender"]);
            Assert.Equal("products", (string)reply[2]["types"][0]["referenced_message"]["types"][0]["type"]);
            // For the attachment-only reply the image takes index 0, which moves the reply entry
            // to index 1.
            Assert.Equal("image", (string)reply[3]["types"][0]["type"]);
            Assert.Equal("reply", (string)reply[3]["types"][1]["type"]);
            Assert.Equal(123456, (long)reply[3]["types"][1]["referenced_message"]["id"]);
            Assert.Equal("1001", (string)reply[3]["types"][1]["referenced_message"]["sender"]);
        }

        [Fact]
        public async Task Campaign_GoesThroughTheOutbox_TextFirst_ThenFiles()
        {
            var text = $"Promo akhir tahun {Guid.NewGuid()}";
            // dataId 56 and note "12" are expected back in the published records under Data.Id and
            // Detail.Note.
            await f.Queue("Campaign", "2002", text, dataId: 56, note: "12", attachment: "sample.png");

            var sent = await SentUntil(l => l.SkipWhile(m => (string)m["content"] != text).Count() >= 2);
            var campaign = sent.SkipWhile(m => (string)m["content"] != text).Take(2).ToList();
            Assert.Equal(2, campaign.Count);
            Assert.Equal("2002", (string)campaign[1]["partner_id"]);
            Assert.Equal("image", (string)campaign[1]["types"][0]["type"]);
            // Waits on f.Published, a list separate from the sent messages, for two records with
            // Data.Id 56 addressed to 2002.
            var records = await AgentFixture.Until(f.Published, l => l.Count(r => (long)r["Data"]["Id"] == 56 && (string)r["ToId"] == "2002") >= 2);
            Assert.Contains(records, r => (string)r["Detail"]["Body"] == text && (string)r["Detail"]["Note"] == "12");
            // The two records are matched differently: one by its body text and note, the other by
            // BodyType 3.
            Assert.Contains(records, r => (long)r["Data"]["Id"] == 56 && (int)r["Detail"]["BodyType"] == 3);

            // An empty first message: the messages after it are sent, then the files.
            var after = $"Setelah pesan kosong {Guid.NewGuid()}";
            // Calls the shared outbox directly with messages "" and after plus one file; the
            // fourth argument, false, is the one that marks urgency in the outbox test below.
            Program.Outbox.AddMessage(new List<IdNama> { new IdNama("2002", "Pembeli") }, new List<string> { "", after }, new List<ObsalinFile> { new ObsalinFile { Filename = f.CoordinatorUrl + "file/sample.png" } }, false, true);
            sent = await SentUntil(l => l.SkipWhile(m => (string)m["content"] != after).Count() >= 2);
            // Element 1 after the text must be the image, so the file follows the non-empty
            // message directly.
            Assert.Equal("image", (string)sent.SkipWhile(m => (string)m["content"] != after).ElementAt(1)["types"][0]["type"]);
        }

        [Fact]
        public void Outbox_QueuesUrgentFirst_AndSavesTheQueueToItsFile()
        {
            // A separate outbox for account 9 with code T; its queue file is named from code and
            // id, as T-9.obsalin.
            var outbox = new BukalapakOutbox(new Account { Id = 9, Code = "T" }, 600, 600);
            var messages = new List<string> { "biasa" };
            outbox.AddMessage(new List<IdNama> { new IdNama("a", "A") }, messages, new List<ObsalinFile>(), false, true);
            // Changing the list after AddMessage must not change what was queued: the saved
            // FirstMessage stays "biasa".
            messages[0] = "diubah";
            outbox.AddMessage(new List<IdNama> { new IdNama("b", "B") }, new List<string> { "penting" }, new List<ObsalinFile>(), true, true);

            // The file is read straight after the calls, with no wait, so AddMessage is expected
            // to have written it before returning.
            var saved = JsonNode.Parse(File.ReadAllText(f.Sessions + "T-9.obsalin")).AsArray();
            // b was added second but is urgent, so it is saved ahead of a with Priority 1.
            Assert.Equal(new[] { "b", "a" }, saved.Select(o => (string)o["ToId"]));
            Assert.Equal(1, (long)saved[0]["Priority"]);
            Assert.Equal("biasa", (string)saved[1]["FirstMessage"]);
        }

        [Fact]
        public async Task BotpressCloudReplies_AreSentAsTheBotsFormattedText()
        {
            string id = Guid.NewGuid().ToString("N");
            // The count taken here limits the image check to messages sent after this point.
            int before = (await f.Sent()).Count;
            // Maps each bot reply body to the exact text expected to be sent, prefixed by the
            // account's bot name. For example, carousel items become "- title", subtitle and image
            // URL lines ending in a blank line; choice options become "- label" with an indented
            // ketik "value"; location is turned into a map URL from latitude and longitude, and
            // its address is dropped.
            var replies = new Dictionary<string, string>
            {
                ["{\"type\":\"text\",\"payload\":{\"text\":\"Halo " + id + "\"}}"] = "Asisten: Halo " + id,
                ["{\"type\":\"audio\",\"payload\":{\"audioUrl\":\"http://x/" + id + ".mp3\"}}"] = "Asisten: Audio \nhttp://x/" + id + ".mp3",
                ["{\"type\":\"video\",\"payload\":{\"videoUrl\":\"http://x/" + id + ".mp4\"}}"] = "Asisten: Video \nhttp://x/" + id + ".mp4",
                ["{\"type\":\"file\",\"payload\":{\"fileUrl\":\"http://x/" + id + ".pdf\",\"title\":\"Katalog\"}}"] = "Asisten: File \nhttp://x/" + id + ".pdf",
                ["{\"type\":\"carousel\",\"payload\":{\"items\":[{\"title\":\"A\",\"subtitle\":\"B\",\"imageUrl\":\"u1\"},{\"title\":\"C\",\"subtitle\":\"" + id + "\",\"imageUrl\":\"u2\"}]}}"] = "Asisten: \n- A\nB\nu1\n\n- C\n" + id + "\nu2\n",
                ["{\"type\":\"location\",\"payload\":{\"address\":\"" + id + "\",\"latitude\":-6.2,\"longitude\":106.8}}"] = "Asisten: https://maps.google.com/maps?q=-6.2,106.8&z=20",
                ["{\"type\":\"choice\",\"payload\":{\"text\":\"Pilih " + id + "\",\"options\":[{\"label\":\"M\",\"value\":\"1\"},{\"label\":\"L\",\"value\":\"2\"}]}}"] = "Asisten: Pilih " + id + "\n- M\n    ketik \"1\"\n- L\n    ketik \"2\"",
                ["{\"type\":\"dropdown\",\"payload\":{\"text\":\"Warna " + id + "\",\"options\":[{\"label\":\"Hitam\",\"value\":\"h\"}]}}"] = "Asisten: Warna " + id + "\n- Hitam\n    ketik \"h\"",
            };
            foreach (var body in replies.Keys)
            {
                // The text is empty and botId is 42, so the content comes only from Body.
                await f.Queue("BotpressCloud", "2001", "", data: new JsonObject { ["Body"] = body }, botId: 42);
            }
            // A card with an image URL is expected to go out as an image message rather than as
            // text.
            await f.Queue("BotpressCloud", "2001", "", data: new JsonObject { ["Body"] = "{\"type\":\"card\",\"payload\":{\"imageUrl\":\"" + f.CoordinatorUrl + "file/sample.png\"}}" }, botId: 42);

            bool IsImage(JsonNode m) => m["types"].AsArray().Count > 0 && (string)m["types"][0]["type"] == "image";
            // The texts are unique through the id, so they may be found anywhere in the list,
            // while the image must come after before.
            var sent = await SentUntil(l => replies.Values.All(text => l.Any(m => (string)m["content"] == text)) && l.Skip(before).Any(IsImage));
            Assert.All(replies.Values, text => Assert.Contains(sent, m => (string)m["content"] == text));
            Assert.Contains(sent.Skip(before), IsImage);
        }
    }
}
