/*
 * Builds and starts the chat websocket connection for the current account and keeps its chatbot in
 * sync. Start disposes any earlier client, saves the session to a JSON file and creates the outbox
 * and inbox once. It creates the bot when the account enables it, then opens a WebsocketClient
 * with the library's own reconnection turned off. The client's reconnection, disconnection and
 * message streams drive shared static flags such as IsConnected, IsExpired and currentName.
 * Recovery runs through ReconnectWebsocketClient, which gets a fresh cancellation token each time,
 * and UpdateBot swaps the account and rebuilds or drops the bot.
 */
using System;
using System.Collections.Concurrent;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using Newtonsoft.Json;
using RabbitMQ.Client;
using Serilog;
using Serilog.Extensions.Logging;
using Websocket.Client;
using ChatManagerShared;
using RabbitMQ.Client.Events;

namespace AlteRen
{
    public partial class Program
    {
        static async Task Start()
        {
            // step counts the stages already passed, so the outer catch can report where Start
            // failed; for example, an exception while building the socket URL is logged as "Start
            // step 4".
            var step = 0;

            try
            {
                // The old client is stopped and disposed with errors ignored, so a restart goes on
                // even if the previous socket is broken, and client stays null if a later stage
                // throws.
                if (client != null)
                {
                    try
                    {
                        if(client.IsRunning)
                            await client.StopOrFail(WebSocketCloseStatus.NormalClosure, "Stopping");
                    }
                    catch (Exception e)
                    {
                    }

                    try
                    {
                        client.Dispose();
                    }
                    catch (Exception e)
                    {
                    }

                    client = null;
                }

                // The global logger is replaced on every call, so all later Serilog.Log calls,
                // including those in the event handlers below, go to this account's log.
                Log.Logger = ChatM.GetSerilogsAgent("Bukalapak", Account.Name);

                step += 1;

                var serilogFactory = new SerilogLoggerFactory(Log.Logger);

                try
                {
                    // The session file is named by Account.Id; if the write fails, the error is
                    // only logged and the connection still goes ahead.
                    File.WriteAllText(ChatM.PathSessions+"ChatBukalapak-"+Account.Id+".json", Newtonsoft.Json.JsonConvert.SerializeObject(Session));
                }
                catch (Exception ex1)
                {
                    Serilog.Log.Error("Error save session to json file, {0}", ex1.Message);
                }

                // Outbox and Inbox are built only once and survive restarts, so later Start calls
                // keep the first intervals and delegates given here.
                if(Outbox==null)
                {
                    Outbox = new BukalapakOutbox(Account, Session.IntervalMin, Session.IntervalMax);
                    Outbox.sendMessageText = SendMessageText;
                    Outbox.sendMessageImg = SendMessageImage;
                }
                if (Inbox == null)
                {
                    Inbox = new AxInbox(Account);
                    Inbox.sendMessage = SendMessageText;
                    Inbox.rabbitAccountBOT = RabbitAccountBOT;
                }

                step += 1;
                Serilog.Log.Debug("|=======================|");
                Serilog.Log.Debug("|    CHAT BUKALAPAK     |");
                Serilog.Log.Debug("|=======================|");

                if (Account.BotActive == 1)
                {
                    // Bot2 keeps a bot from being built twice across restarts, and UpdateBot is
                    // the only path here that replaces it; a BotInit error is logged, but the bot
                    // is still assigned and hooked to the inbox.
                    if (Bot2 == null)
                    {
                        Serilog.Log.Debug("Init bot...", Account.Name);
                        Bot = new Chatbot(Account.BotName, Account.BotEngine, Account.BotEndpoint, Account.BotChannel, Account.BotUsername, Account.BotPassword, Account.BotOptions, Account.Channel);
                        var resI = await Bot.BotInit();
                        Bot2 = Bot;
                        Inbox.botProcess = Bot2.BotProcess;
                        if (resI.IsError) Serilog.Log.Error("{0}", resI.ErrMsg); else Serilog.Log.Debug("{0}", resI.Output);
                    }
                }

                step += 1;
                ILogger<WebsocketClient> logger =
                    serilogFactory.CreateLogger<WebsocketClient>();
                // WebsocketClient calls this factory for each underlying socket, so every
                // connection pings every 5 seconds to stay alive.
                Func<ClientWebSocket> factory = () =>
                {
                    var s = new ClientWebSocket
                    {
                        Options =
                        {
                            KeepAliveInterval = TimeSpan.FromSeconds(5)
                        }
                    };

                    return s;
                };

                step += 1;

                var url = new Uri(ChatM.BukalapakSocketUrl + "?access_token=" + BukalapakSession.access_token + "&client_version=20210302&is_staff=false");
                sndr_idvalidasi = BukalapakSession.user_id;
                ApiUrl = ChatM.BukalapakApiUrl;
                ApiUrlImage = ChatM.BukalapakApiUrlImage;

                step += 1;

                // The library's reconnection and every timeout are switched off, so the socket
                // never reconnects by itself; the disconnection handler below starts recovery
                // instead.
                client = new WebsocketClient(url, logger, factory)
                {
                    Name = Account.Name,
                    IsReconnectionEnabled = false,
                    ReconnectTimeout = null,
                    LostReconnectTimeout = null,
                    ErrorReconnectTimeout = null
                };

                step += 1;
                // A (re)connect clears the expiry flags and empties currentName, so the next
                // incoming message looks the account name up again, and the agent is reported
                // ready and not expired.
                client.ReconnectionHappened.Subscribe(async info =>
                {
                    IsRunningReconnect = false;
                    IsExpired = false;

                    currentName = "";

                    SendChangeStatus(new ChatM.ObsalinAgent {IsReady = true, IsExpired = false});

                    Serilog.Log.Information("\u001b[92mConnected to Socket \u001b[97m");
                });

                step += 1;
                // Every disconnect reports the agent as expired. A reconnect loop starts only for
                // a disconnect not made by the user, and only while IsConnected is true, which the
                // message handler sets. So a socket that drops before any message arrives starts
                // no loop here.
                client.DisconnectionHappened.Subscribe(async info =>
                {
                    Serilog.Log.Warning(
                        "\u001b[91mSocket Disconnected,\u001b[97m type: {type} {1}",
                        info.Type, info.Exception?.Message);

                    IsExpired = true;
                    SendChangeStatus(new ChatM.ObsalinAgent {IsReady = true, IsExpired = true});

                    if (info.Type != DisconnectionType.ByUser)
                    {
                        if (IsConnected)
                        {
                            IsConnected = false;

                            // The running loop is stopped before a new token source is made, so
                            // this handler leaves at most one reconnect loop running.
                            StopReconnectWebsocketClient();
                            {
                                cancellationTokenSourceReconnect = new CancellationTokenSource();

                                ReconnectWebsocketClient(cancellationTokenSourceReconnect.Token);
                            }
                        }

                        if (info.Exception != null)
                        {
                            // A 404 during the upgrade handshake is reported through
                            // SendInfoExpired; other exceptions only lead to the reconnect above.
                            if (info.Exception.Message.Contains(
                                    "The server returned status code '404' when status code '101' was expected."))
                            {
                                await SendInfoExpired();
                            }
                        }
                    }
                });

                step += 1;
                client.MessageReceived.Subscribe(async msg =>
                {
                    // Setting IsConnected on each message is what enables the reconnect path in
                    // the disconnection handler.
                    IsConnected = true;
                    
                    // The name lookup is repeated on every message until GetInfo returns a
                    // non-null result.
                    if (string.IsNullOrEmpty(currentName))
                    {
                        BukalapakData.cUser nm = await GetInfo(Account.Id.ToString());
                        if(nm!=null)
                        {
                            currentName = nm.data.name;
                        }
                    }

                    PesanMasuk(msg, Account);
                });

                step += 1;

                try
                {
                    // If StartOrFail throws, the agent is reported as expired right away. A
                    // reconnect loop starts if IsConnected was still set from an earlier
                    // session, or if the running loop was cancelled, as an update does.
                    await client.StartOrFail();

                }
                catch (Exception ex)
                {
                    SendChangeStatus(new ChatM.ObsalinAgent { IsReady = true, IsExpired = true });
                    if (IsConnected || cancellationTokenSourceReconnect.IsCancellationRequested)
                    {
                        IsConnected = false;

                        StopReconnectWebsocketClient();

                        cancellationTokenSourceReconnect = new CancellationTokenSource();

                        ReconnectWebsocketClient(cancellationTokenSourceReconnect.Token);
                        IsExpired = true;

                        // Within this branch, the 404 handshake failure is reported as expiry and
                        // other errors are logged. When the branch condition is false, the failure
                        // shows only through the status change above.
                        if (ex.Message.Contains("The server returned status code '404' when status code '101' was expected."))
                        {
                            await SendInfoExpired();

                        }
                        else
                        {
                            Serilog.Log.Error("Cant Start Websocket {0}", ex.Message);
                        }
                        
                    }
                }

                // step goes from 9 to 11 here, so an exception in the wait below is logged as
                // "Start step 11".
                step += 2;

                // Start returns after 10 seconds unless ExitEvent is signalled sooner.
                ExitEvent.WaitOne(10000);
            }
            catch (Exception ex)
            {
                Serilog.Log.Error("Start step " + step + ": " + ex.Message);
            }

        }


        /// <summary>
        /// As an async void method, callers can't await it or see its errors, so every exception is
        /// caught and logged here.
        /// </summary>
        static async void UpdateBot(Account account)
        {
            var step = 0;
            try
            {
                // The new account takes effect right away for later Start calls, which use its
                // name for logging and its Id for the session file. Inbox and Outbox keep the
                // account they were built with.
                Account = account;

                step += 1;

                // Unlike Start, an active bot is always rebuilt here, even if one already exists.
                if (Account.BotActive == 1)
                {
                    Serilog.Log.Debug("Init bot...");
                    Bot = new Chatbot(account.BotName, account.BotEngine, account.BotEndpoint, account.BotChannel, account.BotUsername, account.BotPassword, account.BotOptions, account.Channel);
                    var resI = await Bot.BotInit();
                    Bot2 = Bot;
                    Inbox.botProcess = Bot2.BotProcess;
                    if (resI.IsError) Serilog.Log.Error("{0}", resI.ErrMsg); else Serilog.Log.Debug("{0}", resI.Output);
                }
                else
                {
                    Bot = null;
                    Bot2 = null;

                    Serilog.Log.Debug("Successfully deactivated bot");
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Error("UpdateBot step "+step+": "+ ex.Message);
            }
        }
    }

}
