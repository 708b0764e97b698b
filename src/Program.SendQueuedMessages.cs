/*
 * Turns one queued message into outgoing chat traffic, choosing a route by its Source. Campaign
 * messages go into the Outbox and the ListPsnRbt list, with one extra ListPsnRbt entry per
 * attachment. BotpressCloud messages carry a bot webhook in the body, which is turned into a text
 * or image send according to its type. Any other source gets one ListPsnRbt entry, then the body
 * is sent as text and each attachment is sent as an image. Every path shares the attachment URLs
 * built at the start, and all failures end in one catch that reports the last step reached.
 */
using Serilog;
using RabbitMQ.Client;
using System;
using Websocket.Client;
using Newtonsoft.Json;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging.Abstractions;
using ChatManagerShared;
using System.Web;
using System.Net.Http;
using System.Reactive.Linq;
using System.IO;
using PriorityQueues;
using System.Net.Http.Headers;

namespace AlteRen
{
    public partial class Program
    {

        /// <summary>
        /// Being async void, callers cannot await this method or catch its exceptions, so
        /// everything, including failures after an await, has to be handled by the try/catch
        /// inside.
        /// </summary>
        private static async void OnTimerSendMessage(RabbitMsg msg)
        {
            // Set as the work moves forward, so the catch can say how far processing got, for
            // example 7 when the attachment JSON fails to parse. The numbers are markers, not a
            // count, so some values are skipped.
            int step = 0;
            try
            {
                step = 1;
                CampaignResult campaignResult;
                List<string> templateMsgs;
                List<IdNama> toId;
                List<ObsalinFile> noboxfile;

                step = 2;
                step = 3;
                // Data holds the chat record (attachments, alias, reply fields), and Detail holds
                // the campaign result (body, sender, bot id). The rest of the method reads both
                // through these locals and through msg directly.
                var chatDetail = msg.Data;
                campaignResult = msg.Detail;

                step = 5;
                // The Outbox call takes lists, so the single body and the single recipient are
                // each wrapped in a one-element list.
                templateMsgs = new List<string>() { campaignResult.Body };
                toId = new List<IdNama>() { new IdNama(msg.ToId, msg.ToName) };
                noboxfile = new List<ObsalinFile>();

                step = 6;
                List<string> listResultUrl = new List<string>();
                // With no attachment string, both noboxfile and listResultUrl stay empty, and
                // every later attachment step does nothing.
                if (!string.IsNullOrEmpty(chatDetail.Attachment))
                {
                    step = 7;
                    // Attachment holds a JSON array of uploads. Invalid JSON throws here and goes
                    // to the catch with step 7, so nothing is queued or sent for this message.
                    var attachments = JsonConvert.DeserializeObject<UploadFile[]>(chatDetail.Attachment);

                    foreach (var attachment in attachments)
                    {
                        // Makes an absolute URL from the configured base URL, so an upload named
                        // a.jpg becomes BaseUrl + "file/a.jpg". This URL is later used for the
                        // Outbox entry or for the image send.
                        noboxfile.Add(new ObsalinFile { Filename = ChatM.Cfg.BaseUrl + "file/" + attachment.Filename, Caption = "" });

                        // Adds one fixed marker string per attachment, not the file URL. These
                        // markers stand in as the text of the per-attachment ListPsnRbt entries.
                        listResultUrl.Add("[-|<=bukalapak=>|-]");
                    }
                }

                step = 8;
                //Outbox Campaign
                if (msg.Source == "Campaign")
                {
                    // Campaign messages are only queued here and are never sent directly in this
                    // method. The send timestamp is passed as the string form of msg.Created.
                    Outbox.AddMessage(toId, templateMsgs, noboxfile, false, true, chatDetail.Id, campaignResult.Id, campaignResult.ProcessBy, msg.Created.ToString());
                    
                    // Records the body, with IdAgent taken from Detail.Note or "0" when Note is
                    // null. In this branch Source is "Campaign", so dariCRM is false.
                    ListPsnRbt.Add(new ListRabbit { IdTo = msg.ToId, IdFrom = msg.Detail.ProcessBy.ToString(), IdAgent = msg.Detail.Note == null ? "0" : msg.Detail.Note, IdPesan = chatDetail.Id, Pesan = campaignResult.Body, dariCRM = msg.Source == "OutboxCRM" });

                    // Adds one entry per attachment, each carrying a marker as its text. Two
                    // attachments give three ListPsnRbt entries in total with the body entry.
                    if (listResultUrl.Count() > 0)
                    {
                        foreach (var url in listResultUrl)
                            ListPsnRbt.Add(new ListRabbit { IdTo = msg.ToId, IdFrom = msg.Detail.ProcessBy.ToString(), IdAgent = msg.Detail.Note == null ? "0" : msg.Detail.Note, IdPesan = chatDetail.Id, Pesan = url, dariCRM = msg.Source == "OutboxCRM" });
                    }
                }
                else if (msg.Source == "BotpressCloud")
                {
                    // For this source the body is the bot's webhook JSON rather than plain text. A
                    // null result or a missing payload skips all sending without a log entry.
                    var botMap = JsonConvert.DeserializeObject<ChatM.BotCloudWebhook>(msg.Data.Body);
                    if (botMap != null && botMap.payload != null)
                    {
                        // Finds the account whose BotId matches the campaign's BotId as a string.
                        // Its BotName becomes the prefix of every text reply. The image and card
                        // cases do not read it.
                        var acc = ChatM.Accounts.Where(l => l.BotId == campaignResult.BotId.ToString()).FirstOrDefault();
                        // Each case sends at most one message. A case sends nothing when the
                        // fields it needs are null, and every call passes the same alias and reply
                        // fields taken from msg.Data.
                        switch (botMap.type)
                        {
                            // Images are the only media sent as real images. Audio, video and file
                            // below are sent as text that holds the URL.
                            case "image":
                                if (botMap.payload.imageUrl != null)
                                {
                                    await SendMessageImage(
                                        botMap.payload.imageUrl.ToString(),
                                        msg.ToId,
                                        msg.Detail.ProcessBy.ToString(),
                                        IdAlias: msg.Data.Name,
                                        isFromAccount: msg.Data.DataLookupBy == "1",
                                        replyMsg: msg.Data.Tags,
                                        replyType: msg.Data.ColumnExcel
                                    );
                                }
                                break;
                            // Sends, for example, "Bot: Audio" followed by the URL on the next
                            // line.
                            case "audio":
                                if (botMap.payload.audioUrl != null)
                                {
                                    await SendMessageText(
                                        $"{acc.BotName}: Audio \n" + botMap.payload.audioUrl.ToString(),
                                        msg.ToId,
                                        msg.Detail.ProcessBy.ToString(),
                                        IdAlias: msg.Data.Name,
                                        isFromAccount: msg.Data.DataLookupBy == "1",
                                        replyMsg: msg.Data.Tags,
                                        replyType: msg.Data.ColumnExcel
                                    );
                                }
                                break;
                            case "video":
                                if (botMap.payload.videoUrl != null)
                                {
                                    await SendMessageText(
                                        $"{acc.BotName}: Video \n" + botMap.payload.videoUrl.ToString(),
                                        msg.ToId,
                                        msg.Detail.ProcessBy.ToString(),
                                        IdAlias: msg.Data.Name,
                                        isFromAccount: msg.Data.DataLookupBy == "1",
                                        replyMsg: msg.Data.Tags,
                                        replyType: msg.Data.ColumnExcel
                                    );
                                }
                                break;
                            // Both fileUrl and title must be non-null, even though only the URL
                            // goes into the message.
                            case "file":
                                if (botMap.payload.fileUrl != null && botMap.payload.title != null)
                                {
                                    await SendMessageText(
                                        $"{acc.BotName}: File \n" + botMap.payload.fileUrl.ToString(),
                                        msg.ToId,
                                        msg.Detail.ProcessBy.ToString(),
                                        IdAlias: msg.Data.Name,
                                        isFromAccount: msg.Data.DataLookupBy == "1",
                                        replyMsg: msg.Data.Tags,
                                        replyType: msg.Data.ColumnExcel
                                    );
                                }
                                break;
                            // Each item becomes a dash line with the title, then the subtitle and
                            // the image URL on their own lines. Blocks are joined with a newline,
                            // so two items give "- A\na\nu\n\n- B\nb\nv\n". An empty item list
                            // leaves mapsResp empty, and nothing is sent.
                            case "carousel":
                                if (botMap.payload.items != null)
                                {

                                    string mapsResp = "";
                                    string contentMaps = "";
                                    foreach (var item in botMap.payload.items)
                                    {
                                        // Calls ToString on title, subtitle and imageUrl of every
                                        // item, so each item needs all three fields set.
                                        contentMaps = "- " + item.title.ToString() + "\n" + item.subtitle.ToString() + "\n" + item.imageUrl.ToString() + "\n" + "";
                                        mapsResp += mapsResp == "" ? contentMaps : "\n" + contentMaps;
                                    }

                                    if (mapsResp != "")
                                    {
                                        await SendMessageText(
                                            $"{acc.BotName}: \n" + mapsResp,
                                            msg.ToId,
                                            msg.Detail.ProcessBy.ToString(),
                                            IdAlias: msg.Data.Name,
                                            isFromAccount: msg.Data.DataLookupBy == "1",
                                            replyMsg: msg.Data.Tags,
                                            replyType: msg.Data.ColumnExcel
                                        );
                                    }
                                }
                                break;
                            // Only the card's image is sent. Its other fields are not used.
                            case "card":
                                if (botMap.payload.imageUrl != null)
                                {
                                    await SendMessageImage(
                                        botMap.payload.imageUrl.ToString(),
                                        msg.ToId,
                                        msg.Detail.ProcessBy.ToString(),
                                        IdAlias: msg.Data.Name,
                                        isFromAccount: msg.Data.DataLookupBy == "1",
                                        replyMsg: msg.Data.Tags,
                                        replyType: msg.Data.ColumnExcel
                                    );
                                }
                                break;
                            // Address has to be present, but only the coordinates go into the
                            // link.
                            case "location":
                                if (
                                    botMap.payload.address != null &&
                                    botMap.payload.latitude != null &&
                                    botMap.payload.longitude != null
                                )
                                {
                                    var lat = botMap.payload.latitude.ToString();
                                    var lon = botMap.payload.longitude.ToString();
                                    // Builds a Google Maps query link at zoom level 20, for
                                    // example q=-6.2,106.8.
                                    var maps = $"https://maps.google.com/maps?q={lat},{lon}&z=20";

                                    await SendMessageText(
                                        $"{acc.BotName}: " + maps,
                                        msg.ToId,
                                        msg.Detail.ProcessBy.ToString(),
                                        IdAlias: msg.Data.Name,
                                        isFromAccount: msg.Data.DataLookupBy == "1",
                                        replyMsg: msg.Data.Tags,
                                        replyType: msg.Data.ColumnExcel
                                    );

                                }
                                break;
                            // Each option becomes a dash line with its label, then an indented
                            // prompt line holding its value in quotes. Lines are joined with
                            // newlines and placed after the payload text. payload.text is read
                            // without a null check.
                            case "choice":
                                if (botMap.payload.options != null)
                                {
                                    string mapsResp = "";
                                    string contentMaps = "";
                                    foreach (var item in botMap.payload.options)
                                    {
                                        // The quoted value is what the user has to type back to
                                        // pick this option.
                                        contentMaps = "- " + item.label.ToString() + "\n" + $"    ketik \"{item.value.ToString()}\"";
                                        mapsResp += mapsResp == "" ? contentMaps : "\n" + contentMaps;
                                    }

                                    if (mapsResp != "")
                                    {
                                        await SendMessageText(
                                            $"{acc.BotName}: " + botMap.payload.text.ToString() + "\n" + mapsResp,
                                            msg.ToId,
                                            msg.Detail.ProcessBy.ToString(),
                                            IdAlias: msg.Data.Name,
                                            isFromAccount: msg.Data.DataLookupBy == "1",
                                            replyMsg: msg.Data.Tags,
                                            replyType: msg.Data.ColumnExcel
                                        );

                                    }
                                }
                                break;
                            // Builds exactly the same message as the choice case.
                            case "dropdown":
                                if (botMap.payload.options != null)
                                {
                                    string mapsResp = "";
                                    string contentMaps = "";
                                    foreach (var item in botMap.payload.options)
                                    {
                                        contentMaps = "- " + item.label.ToString() + "\n" + $"    ketik \"{item.value.ToString()}\"";
                                        mapsResp += mapsResp == "" ? contentMaps : "\n" + contentMaps;
                                    }

                                    if (mapsResp != "")
                                    {
                                        await SendMessageText(
                                            $"{acc.BotName}: " + botMap.payload.text.ToString() + "\n" + mapsResp,
                                            msg.ToId,
                                            msg.Detail.ProcessBy.ToString(),
                                            IdAlias: msg.Data.Name,
                                            isFromAccount: msg.Data.DataLookupBy == "1",
                                            replyMsg: msg.Data.Tags,
                                            replyType: msg.Data.ColumnExcel
                                        );

                                    }
                                }
                                break;
                            // Plain bot text, sent as "BotName: text".
                            case "text":
                                if (botMap.payload.text != null)
                                {
                                    await SendMessageText(
                                        $"{acc.BotName}: " + botMap.payload.text.ToString(),
                                        msg.ToId,
                                        msg.Detail.ProcessBy.ToString(),
                                        IdAlias: msg.Data.Name,
                                        isFromAccount: msg.Data.DataLookupBy == "1",
                                        replyMsg: msg.Data.Tags,
                                        replyType: msg.Data.ColumnExcel
                                    );
                                }
                                break;
                            // Unknown types are logged and dropped, and nothing is sent.
                            default:
                                {
                                    Log.Warning($"ProcessMessage -> BotpressCloud -> {botMap.type} not found in case");
                                }
                                break;
                        }

                    }
                }
                else
                {
                    // Records the outgoing message before it is sent. When the body is empty, the
                    // first attachment marker becomes the text, or null when there are no
                    // attachments. dariCRM is true only for the "OutboxCRM" source.
                    ListPsnRbt.Add(new ListRabbit
                    {
                        IdTo = msg.ToId,
                        IdFrom = msg.Detail.ProcessBy.ToString(),
                        IdAgent = msg.Detail.Note == null ? "0" : msg.Detail.Note,
                        IdPesan = chatDetail.Id,
                        Pesan = campaignResult.Body == "" ? listResultUrl.FirstOrDefault() : campaignResult.Body,
                        dariCRM = msg.Source == "OutboxCRM",
                    });

                    // Removes the marker that has just been used, so it is not used twice.
                    if (listResultUrl.Count > 0)
                    {
                        listResultUrl.Remove(listResultUrl.FirstOrDefault());
                    }

                    // An empty body skips the text send, so an attachment-only message goes
                    // straight to the image loop.
                    if (campaignResult.Body != "")
                    {
                        await SendMessageText(
                            campaignResult.Body,
                            msg.ToId,
                            msg.Detail.ProcessBy.ToString(),
                            IdAlias: msg.Data.Name,
                            isFromAccount: msg.Data.DataLookupBy == "1",
                            replyMsg: msg.Data.Tags,
                            replyType: msg.Data.ColumnExcel
                        );
                        // Clears the body on the shared Detail object once it has been sent, so
                        // the check below passes both when the body was empty and when it has just
                        // been sent.
                        campaignResult.Body = "";
                    }


                    // As the body is always empty at this point, attachments are sent whenever at
                    // least one exists, each after the text.
                    if (noboxfile.Count() > 0 && campaignResult.Body == "")
                    {
                        step = 13;
                        // Files are sent one at a time in attachment order. Each await finishes
                        // before the next send starts, so an exception stops the remaining files.
                        foreach (var file in noboxfile)
                        {
                            step = 16;
                            await SendMessageImage(
                                file.Filename,
                                msg.ToId,
                                msg.Detail.ProcessBy.ToString(),
                                IdAlias: msg.Data.Name,
                                isFromAccount: msg.Data.DataLookupBy == "1",
                                replyMsg: msg.Data.Tags,
                                replyType: msg.Data.ColumnExcel
                            );
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Writes to the console rather than to Serilog, with the step number and the
                // message only. The exception is swallowed, so the message is not retried here.
                Console.WriteLine($"OnTimerSendMessage step {step}: {ex.Message}");
            }
        }
    }
}
