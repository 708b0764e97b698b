/*
 * Drives the agent's session handling from outside and watches what it does in reply. Commands
 * reach the agent through f.ToAgent, the chat server is stopped and restarted, named handlers are
 * invoked through AgentFixture.Call, and values are set by name through AgentFixture.Set. Results
 * are read from the coordinator's received messages, the chat socket frames, the log and the mail
 * box, mostly by polling with AgentFixture.Until. A reconnect is judged by counting ACKROOMSERVER
 * frames before an action and waiting for that count to grow. Several tests put back what they
 * change, such as the account or the chat server, because one running agent serves them all.
 */
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using ChatManagerShared;
using Xunit;

namespace AlteRen.Tests
{
    /// <summary>The chat session's life: expiry, reconnects, the coordinator's commands, leaving.</summary>
    [Collection("agent")]
    public class SessionTests : AgentTests
    {
        public SessionTests(AgentFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// Counts every received message with this cmd so far, so tests take the count before an
        /// action and compare it afterwards.
        /// </summary>
        private async Task<int> Count(string cmd) => (await f.Received()).Count(m => (string)m["cmd"] == cmd);

        /// <summary>
        /// f.Token is set first, so later revoke calls and the token swap use the token the agent
        /// now holds.
        /// </summary>
        private Task UpdateSession(string token, string name = "Bukalapak")
        {
            f.Token = token;
            return f.ToAgent("updateSession", "session", JsonNode.Parse(AgentFixture.SessionJson(token, name)));
        }

        private async Task ReconnectedWith(int rooms)
        {
            // Waits until the ACKROOMSERVER count exceeds rooms; callers pass the count taken
            // before the action, or 0 where any such frame will do.
            var frames = await AgentFixture.Until(f.Frames, l => l.Count(frame => frame.Contains("ACKROOMSERVER")) > rooms);
            Assert.True(frames.Count(frame => frame.Contains("ACKROOMSERVER")) > rooms);
        }

        /// <summary>Runs during with the Bukalapak stand-in stopped, then starts it again.</summary>
        private async Task WhileChatServerIsDown(Func<Task> during)
        {
            // The URL is kept so the server can be started again on the same address.
            var url = f.Bukalapak.Urls.First();
            await f.Bukalapak.StopAsync();
            await f.Bukalapak.DisposeAsync();
            try
            {
                await during();
            }
            finally
            {
                // The restart sits in finally, so a failing wait does not leave later tests
                // without a chat server.
                f.Bukalapak = AgentFixture.StartBukalapak(url);
            }
        }

        [Fact]
        public async Task RevokedToken_ReportsSessionExpiredOnEachTry_AndMailsOnce()
        {
            // With emailCount reset to 0, this expiry is expected to send a mail.
            AgentFixture.Set("emailCount", 0);
            int expired = await Count("SessionExpired");
            int mails = f.Mail.Messages.Count;
            // Revokes the current token on the chat server, so the agent's next tries fail as
            // expired.
            await f.Http.PostAsync(f.BukalapakUrl + "stub/revoke/" + f.Token, null);

            // At least two SessionExpired reports show it reports on every try, while the mail
            // count grows by exactly one.
            await AgentFixture.Until(() => Count("SessionExpired"), n => n >= expired + 2);
            Assert.True(await Count("SessionExpired") >= expired + 2);
            Assert.Equal(mails + 1, f.Mail.Messages.Count);
            Assert.Contains("Subject: Session expired: TokoContoh", f.Mail.Messages.Last());
            Assert.Contains("To: owner@localhost", f.Mail.Messages.Last());

            int rooms = (await f.Frames()).Count(frame => frame.Contains("ACKROOMSERVER"));
            // Switches to the other of the two known tokens and expects a fresh reconnect.
            await UpdateSession(f.Token == "seller-token-1" ? "seller-token-2" : "seller-token-1");
            await ReconnectedWith(rooms);
        }

        [Fact]
        public async Task ExpiryMail_IsSentAtMostOnceInSixHours()
        {
            AgentFixture.Set("emailCount", 1);
            int mails = f.Mail.Messages.Count;
            // emailCount is 1 and the last mail was 5 hours ago, which is inside six hours, so no
            // mail is sent.
            AgentFixture.Set("lastEmail", DateTime.Now.AddHours(-5));
            // Call returns an object; the cast lets the handler's Task be awaited.
            await (Task)AgentFixture.Call("SendInfoExpired");
            Assert.Equal(mails, f.Mail.Messages.Count);

            // At 7 hours the six hours have passed, so one mail goes out and lastEmail moves to
            // about now.
            AgentFixture.Set("lastEmail", DateTime.Now.AddHours(-7));
            await (Task)AgentFixture.Call("SendInfoExpired");
            Assert.Equal(mails + 1, f.Mail.Messages.Count);
            Assert.True(Program.lastEmail > DateTime.Now.AddMinutes(-1));
        }

        [Fact]
        public async Task LostChatSocket_IsRetried_WaitGrowingThenStartingOver_UntilItReconnects()
        {
            // The log position is taken now, so only lines written during this test are matched.
            long offset = AgentFixture.LogLength();
            var waits = new List<int>();
            // The waits are read from the log in order; 1,2,3,4,1 shows the wait rising by one
            // second per failure up to 4 and then going back to 1.
            await WhileChatServerIsDown(() => AgentFixture.Until(async () =>
            {
                waits = Regex.Matches(await AgentFixture.LogSince(offset), @"Reconnect again in (\d+) seconds").Select(m => int.Parse(m.Groups[1].Value)).ToList();
                return waits;
            }, n => string.Join(",", n).Contains("1,2,3,4,1"), 25));
            Assert.Contains("1,2,3,4,1", string.Join(",", waits));
            await ReconnectedWith(0);
        }

        [Fact]
        public async Task UpdateSession_ReconnectsWithTheNewSession_AndSavesIt()
        {
            int rooms = (await f.Frames()).Count(frame => frame.Contains("ACKROOMSERVER"));
            // Same token with a new name, so the reconnect and the saved file can only come from
            // the replaced session.
            await UpdateSession(f.Token, "Bukalapak Baru");

            await ReconnectedWith(rooms);
            Assert.Equal("Bukalapak Baru", Program.Session.name);
            // The session file name is built from account id 1001.
            Assert.Contains("Bukalapak Baru", File.ReadAllText(f.Sessions + "ChatBukalapak-1001.json"));
        }

        [Fact]
        public async Task UpdateSession_WhileTheChatServerIsDown_IsRetried_UntilItReconnects()
        {
            long offset = AgentFixture.LogLength();
            await WhileChatServerIsDown(async () =>
            {
                // Waits until the agent is already retrying, so the update arrives in the middle
                // of the retries.
                await AgentFixture.Until(() => AgentFixture.LogSince(offset), l => l.Contains("Trying Reconnect"));
                await UpdateSession(f.Token);
                // Singleline lets .* span lines: the update is logged first and the disconnect
                // after it.
                await AgentFixture.Until(() => AgentFixture.LogSince(offset), l => Regex.IsMatch(l, "Updating Session.*Socket Disconnected", RegexOptions.Singleline));
            });
            await ReconnectedWith(0);
        }

        [Fact]
        public async Task UpdateAccount_ReplacesTheAccount()
        {
            // Starts from the default account and changes only BotName.
            var account = JsonNode.Parse(AgentFixture.AccountJson);
            account["BotName"] = "Asisten Baru";
            await f.ToAgent("updateAccount", "account", account);
            // Program.Account is read on each poll and wrapped in a completed Task for Until.
            await AgentFixture.Until(() => Task.FromResult(Program.Account.BotName), name => name == "Asisten Baru");
            Assert.Equal("Asisten Baru", Program.Account.BotName);

            // Sends the default account back and waits, so later tests see the original name
            // again.
            await f.ToAgent("updateAccount", "account", JsonNode.Parse(AgentFixture.AccountJson));
            await AgentFixture.Until(() => Task.FromResult(Program.Account.BotName), name => name == "Asisten");
        }

        [Fact]
        public async Task UpdateBot_BuildsTheBotWhenActive_AndClearsItWhenNot()
        {
            var account = JsonNode.Parse(AgentFixture.AccountJson);
            // Turns the bot on with its endpoint pointed at the coordinator's received route.
            account["BotActive"] = 1;
            account["BotEndpoint"] = f.CoordinatorUrl + "received";
            await f.ToAgent("updateBot", "account", account);
            await AgentFixture.Until(() => Task.FromResult(Program.Bot2), bot => bot != null);
            Assert.NotNull(Program.Bot2);
            Assert.NotNull(Program.Inbox.botProcess);
            // BotInit runs against that endpoint and must not report an error.
            Assert.False((await Program.Bot2.BotInit()).IsError);

            // The default account leaves the bot inactive, so both Bot and Bot2 are expected to
            // clear.
            await f.ToAgent("updateBot", "account", JsonNode.Parse(AgentFixture.AccountJson));
            await AgentFixture.Until(() => Task.FromResult(Program.Bot2), bot => bot == null);
            Assert.Null(Program.Bot);
            Assert.Null(Program.Bot2);
        }

        [Fact]
        public async Task CoordinatorErrorReports_AreLogged()
        {
            long offset = AgentFixture.LogLength();
            string id = Guid.NewGuid().ToString("N");
            // Sends error reports for two commands; each is expected in the log as "<cmd> Error
            // <errorMsg>".
            await f.ToAgent("rabbitMQBasicPublish", new JsonObject { ["isError"] = true, ["errorMsg"] = $"queue {id}" });
            await f.ToAgent("SessionExpired", new JsonObject { ["isError"] = true, ["errorMsg"] = $"expiry {id}" });

            // Waits only for the second line, and the first is expected to be there by then.
            var log = await AgentFixture.Until(() => AgentFixture.LogSince(offset), l => l.Contains($"SessionExpired Error expiry {id}"));
            Assert.Contains($"rabbitMQBasicPublish Error queue {id}", log);
            Assert.Contains($"SessionExpired Error expiry {id}", log);
        }

        [Fact]
        public async Task ProcessExit_ReportsTheAgentExpired_AndReleasesExitEvent()
        {
            // The reset means WaitOne(0) can only succeed if the exit handler sets the event.
            Program.ExitEvent.Reset();
            int statuses = await Count("changeStatus");
            AgentFixture.Call("CurrentDomain_ProcessExit", null, EventArgs.Empty);

            Assert.True(Program.ExitEvent.WaitOne(0));
            var received = await AgentFixture.Until(f.Received, l => l.Count(m => (string)m["cmd"] == "changeStatus") > statuses);
            var status = received.Where(m => (string)m["cmd"] == "changeStatus").Last();
            // The agent field holds JSON as a string, so IsExpired is checked as text.
            Assert.Contains("\"IsExpired\":true", (string)status["data"]["agent"]);
        }

        [Fact]
        public void Stop_ClosesTheChatSocket()
        {
            // The socket is read before Stop, so the assertion checks the socket that was open.
            var socket = Program.client;
            Program.Stop(Program.Account);
            Assert.False(socket.IsRunning);
        }
    }
}
