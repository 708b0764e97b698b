using ChatManagerShared.Models.WebsocketAgent;
using Newtonsoft.Json;
using RabbitMQ.Client;
using Websocket.Client;

namespace ChatManagerShared.Helpers
{
    /// <summary>
    /// Publishes to the message queue through the coordinator: the agent never reaches the broker
    /// itself. Each publish is a "rabbitMQBasicPublish" message carrying the queue with its
    /// declare flags and arguments, the exchange, the routing key and the body.
    /// </summary>
    public class RabbitMQAgent
    {
        private readonly IWebsocketClient agentSocket;
        private readonly Account account;
        private readonly string queue;
        private readonly bool durable;
        private readonly bool exclusive;
        private readonly bool autoDelete;
        private readonly IDictionary<string, object> arguments;

        public RabbitMQAgent(IWebsocketClient agentSocket, Account account, string queue, bool durable, bool exclusive, bool autoDelete, IDictionary<string, object> arguments)
        {
            this.agentSocket = agentSocket;
            this.account = account;
            this.queue = queue;
            this.durable = durable;
            this.exclusive = exclusive;
            this.autoDelete = autoDelete;
            this.arguments = arguments;
        }

        public void BasicPublish(string exchange, string routingKey, IBasicProperties properties, string body)
        {
            var msgAgent = new MessageAgent()
            {
                accountId = account.Id,
                cmd = "rabbitMQBasicPublish",
                data = new Dictionary<string, object>()
                {
                    { "queue", queue },
                    { "durable", durable },
                    { "exclusive", exclusive },
                    { "autoDelete", autoDelete },
                    { "arguments", arguments },
                    { "exchange", exchange },
                    { "routingKey", routingKey },
                    { "body", body }
                }
            };
            agentSocket.Send(JsonConvert.SerializeObject(msgAgent));
        }
    }
}
