/*
 * Checks, once the agent has started, that its first message was init, that its settings point at
 * the test servers and sessions folder, and that it reported itself not expired, opened the chat
 * socket and saved the session for account 1001.
 */
using System.Text.Json.Nodes;
using ChatManagerShared;
using Xunit;

namespace AlteRen.Tests
{
    [Collection("agent")]
    public class StartTests : AgentTests
    {
        public StartTests(AgentFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public async Task Start_AppliesInitSettings_OpensChatSocket_ReportsReady_SavesSession()
        {
            var received = await f.Received();
            Assert.Equal("init", (string)received[0]["cmd"]);
            Assert.Equal(f.CoordinatorUrl, ChatM.Cfg.BaseUrl);
            Assert.Equal(f.BukalapakUrl, ChatM.BukalapakApiUrl);
            Assert.Equal(f.Sessions, ChatM.PathSessions);
            // The agent field is a JSON string, so IsExpired is matched as text.
            Assert.Contains(received, m => (string)m["cmd"] == "changeStatus" && ((string)m["data"]["agent"]).Contains("\"IsExpired\":false"));
            Assert.Contains(await f.Frames(), frame => frame.Contains("ACKROOMSERVER"));
            var saved = JsonNode.Parse(File.ReadAllText(f.Sessions + "ChatBukalapak-1001.json"));
            Assert.Equal(1001, (long)saved["account"]["Id"]);
        }
    }
}
