/*
 * Queues outgoing chat messages and files for one account and sends them to one recipient at a
 * time after a randomized countdown. AddMessage turns each selected recipient into an Outbox item
 * in a priority heap, saves the heap to a per-account session file and adjusts the countdown
 * through SetTimerNextProcess. A one-second timer decrements CounterNextProcess; at zero,
 * OnTimerNextProcess stops the timer and calls ProcessMessage, which dequeues one item, sends its
 * texts and then its files through the two assigned delegates, and restarts the timer. The timer
 * path and AddMessage share the heap, so enqueue, dequeue and save lock on it.
 */
using ChatManagerShared;
using Newtonsoft.Json;
using PriorityQueues;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;

namespace AlteRen
{
    public class BukalapakOutbox
    {
        /// <summary>
        /// Both delegate fields must be assigned before the first item is processed; invoking an
        /// unassigned one throws inside ProcessMessage, where the error is only logged and the
        /// item, already dequeued, is not retried.
        /// </summary>
        public delegate Task<object> SendMessageText(string msg, string partner_id, string id_akun, long CampaignId = 0, long CampaignResultId = 0, long SenderAccountId = 0, string IdAlias = null, bool isFromAccount = false, string replyMsg = null, string replyType = null);
        public delegate Task<object> SendMessageImg(string UrlImage, string partner_id, string id_akun, long CampaignId = 0, long CampaignResultId = 0, long SenderAccountId = 0, string IdAlias = null, bool isFromAccount = false, string replyMsg = null, string replyType = null);

        public SendMessageText sendMessageText;
        public SendMessageImg sendMessageImg;

        /// <summary>
        /// Each tick counts CounterNextProcess down by one, so the counter is roughly a number of
        /// seconds; the constructor starts the timer.
        /// </summary>
        private readonly System.Timers.Timer TimerNextProcess = new() { Interval = 1000, Enabled = false };

        /// <summary>
        /// Urgent items get small sequential keys from NextPriority (1, 2, 3…), while other items
        /// use their generated id as the key.
        /// </summary>
        private readonly IPriorityQueue<Outbox, long> LstOutbox = new BinaryHeap<Outbox, long>();
        private Account _Account = new();

        private bool IsStopped = false;
        private bool AdaPerubahan = false;
        private long NextPriority = 0;
        /// <summary>
        /// Starts at 30, so the first processing comes about 30 ticks after construction unless
        /// SetTimerNextProcess changes it first.
        /// </summary>
        private int CounterNextProcess = 30;
        private int IntervalMin = 0;
        private int IntervalMax = 0;
        /// <summary>
        /// Overwritten by every AddMessage call, so all sends use the sender account of the most
        /// recent call, not the dequeued item's own value.
        /// </summary>
        private long id_akun = 0;

        public BukalapakOutbox(Account account, int min = 0, int max = 0)
        {
            // A null account keeps the default Account, whose Code and Id still form the session
            // file name.
            if (account != null)
                _Account = account;
            IntervalMin = min;
            IntervalMax = max;

            TimerNextProcess.Elapsed += new ElapsedEventHandler(OnTimerNextProcess);
            TimerNextProcess.Start();
        }

        /// <summary>
        /// Called after every enqueue and after every send; the item being sent has already been
        /// dequeued, so these saves no longer include it.
        /// </summary>
        public void SaveOutboxToSessionFile()
        {
            try
            {
                // The file name is built as Code-Id plus the .obsalin extension in PathSessions,
                // so each account has one file, overwritten on every change.
                // The lock keeps the timer's dequeue and AddMessage's enqueue out while the queue is
                // written.
                lock (LstOutbox)
                {
                    string fileName = _Account.Code + "-" + _Account.Id;
                    string isiFile = JsonConvert.SerializeObject(LstOutbox, Formatting.Indented);
                    // Plain concatenation, so PathSessions needs a trailing directory separator
                    // for the file to land inside that folder.
                    File.WriteAllText(ChatM.PathSessions + fileName + ".obsalin", isiFile);
                }
            }
            catch (Exception ex)
            {
                // A failed write is only logged; the in-memory queue is unchanged.
                Console.WriteLine("SaveOutboxToSessionFile: " + ex.Message);
            }
        }

        /// <summary>
        /// Recomputes the countdown after the queue changes or after an item is sent.
        /// </summary>
        public void SetTimerNextProcess()
        {
            int Step = 0;
            try
            {
                Step = 1;
                if (LstOutbox.Count == 0)
                {
                    // Resetting NextPriority only when the queue is empty restarts urgent keys at
                    // 1 once everything has drained.
                    NextPriority = 0;
                    CounterNextProcess = new RandomGenerator().RandomNumber(IntervalMin, IntervalMax);
                    return;
                }

                Step = 2;
                int WaktuTunggu = new RandomGenerator().RandomNumber(IntervalMin, IntervalMax);

                Step = 3;
                var item = LstOutbox.Peek;
                if (item != null)
                {
                    Step = 5;
                    Console.WriteLine($"Next: {item.ToId} - {item.ToName} - {item.FirstMessage}");

                    Step = 6;
                    // Both branches draw from the same IntervalMin..IntervalMax range as the line
                    // above, so the priority check does not change the range of the wait.
                    if (item.Priority < 1000000) //prioritas urgent
                        WaktuTunggu = new RandomGenerator().RandomNumber(IntervalMin, IntervalMax);
                    else if (item.Priority > 1000000 && item.Priority < 10000000) //prioritas normal
                        WaktuTunggu = new RandomGenerator().RandomNumber(IntervalMin, IntervalMax);
                }

                Step = 7;
                // With exactly one queued item, the countdown is replaced by a fresh draw even if
                // that is longer than the current one.
                if (LstOutbox.Count == 1)
                {
                    CounterNextProcess = new RandomGenerator().RandomNumber(IntervalMin, IntervalMax);
                    return;
                }
                Step = 8;
                // The countdown can only shrink here: a counter of 20 with a draw of 8 becomes 8,
                // while a counter of 5 with a draw of 8 stays 5.
                if (CounterNextProcess > WaktuTunggu)
                    CounterNextProcess = WaktuTunggu;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"SetTimerNextProcess step {Step}: {ex.Message}");
            }
        }

        /// <summary>
        /// Each recipient gets its own Outbox item sharing the same message and file lists, and the
        /// file is rewritten once per recipient.
        /// </summary>
        public void AddMessage(List<IdNama> SelectedIds, List<string> LstMessages, List<ObsalinFile> LstFiles, bool IsUrgent, bool v, long CampaigId = 0, long CampaignResultId = 0, long SenderAccountId = 0, string client_time = "")
        {
            int Step = 0;
            try
            {
                Step = 1;
                foreach (var item in SelectedIds)
                {
                    Step = 2;
                    long IdInbox = IdGenerator2.NextId();
                    long prioritas = IdInbox;
                    Step = 3;
                    if (IsUrgent) //prioritas urgent
                    {
                        // Urgent keys increase with each urgent item, so urgent items keep the
                        // order in which they were added.
                        NextPriority++;
                        prioritas = NextPriority;
                    }
                    Step = 4;
                    Outbox o = new(Id: IdInbox, ToId: item.Id, ToName: item.Nama, Messages: LstMessages, Files: LstFiles,
                        IsUrgent: IsUrgent, Priority: prioritas, CampaigId: CampaigId, CampaignResultId: CampaignResultId, SenderAccountId: SenderAccountId, client_time: client_time);
                    id_akun = SenderAccountId;
                    Step = 5;
                    lock (LstOutbox)
                        LstOutbox.Enqueue(o, prioritas);

                    Step = 6;
                    SaveOutboxToSessionFile();

                    AdaPerubahan = true;
                }
                Step = 7;
                if (IsStopped)
                    //Message stop di tengah ini box masih ada isinya, jika dilanjut SetTimerNextProcess akan tetap memproses isinya
                    return;
                // Runs once after all recipients are queued, not once per recipient.
                SetTimerNextProcess();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"AddMessage step {Step}: {ex.Message}");
            }

        }

        /// <summary>
        /// Sends only one dequeued item per call; the timer brings the next one.
        /// </summary>
        public async Task ProcessMessage()
        {
            int Step = 0;
            try
            {
                Step = 1;
                // When the queue is empty, nothing is sent, but the countdown is still reset and
                // the timer restarted below.
                if (LstOutbox.Count != 0)
                {
                    Console.WriteLine($"ListQueue {LstOutbox.Count}");
                    Step = 2;
                    Outbox o;
                    lock (LstOutbox)
                        o = LstOutbox.Dequeue();
                    AdaPerubahan = true;
                    Step = 3;
                    if (o != null)
                    {
                        Step = 4;
                        string msg = o.FirstMessage;
                        // An empty first message is removed; the messages after it are still sent,
                        // and then the files.
                        if (msg == "")
                        {
                            o.Messages.Remove(o.FirstMessage);
                        }
                        Step = 5;
                        string ToId = o.ToId;
                        
                        Step = 7;
                        if (o.Messages.Count() > 0)
                        {
                            Step = 11;
                            foreach (string message in o.Messages)
                            {
                                // Texts go out in list order, with the file saved and a 2-second
                                // pause after each; the send result is not checked.
                                var msgHasil = await sendMessageText.Invoke(message, ToId, id_akun.ToString(), o.CampaigId, o.CampaignResultId, o.SenderAccountId, null, false, null, null);
                                SaveOutboxToSessionFile();
                                await Task.Delay(2000);//add delay 2 detik
                            }
                            Step = 12;
                            o.Messages.Clear();
                            // After Clear this equals the file count alone.
                            o.MessageCount = o.Messages.Count() + o.Files.Count();
                        }
                        Step = 12;
                        // Files are sent only after the text list has been emptied above.
                        if (o.Files.Count() > 0 && o.Messages.Count() == 0)
                        {
                            Step = 13;
                            foreach (ObsalinFile file in o.Files)
                            {
                                string url = file.Filename;
                                Step = 16;
                                var msgHasil = await sendMessageImg.Invoke(url, ToId, id_akun.ToString(), o.CampaigId, o.CampaignResultId, o.SenderAccountId, null, false, null, null);
                                SaveOutboxToSessionFile();
                                await Task.Delay(2000);//add delay 2 detik
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"ProcessMessage step {Step}: {ex.Message}");
            }
            if (IsStopped) // message stop / agent habis masa berlaku -> tidak perlu di-lanjutkan
                return; // penting untuk menghilangkan console.writeline ketika sudah stop
            // Also reached after a logged exception, so a failed send does not stop the queue.
            SetTimerNextProcess();
            TimerNextProcess.Start();
        }

        public async void OnTimerNextProcess(Object source, EventArgs e)
        {
            int Step = 0;
            try
            {
                if (!IsStopped)
                {
                    Step = 1;
                    // The counter decreases only while processing is not stopped.
                    CounterNextProcess--;
                    if (CounterNextProcess <= 0)
                    { //waktunya proses outbox
                        Step = 2;
                        // Stopping before the await keeps later ticks from starting a second
                        // ProcessMessage while this one runs; ProcessMessage restarts the timer
                        // when it finishes.
                        TimerNextProcess.Stop();
                        // This fresh draw may be lowered again by SetTimerNextProcess at the end
                        // of ProcessMessage.
                        CounterNextProcess = new RandomGenerator().RandomNumber(IntervalMin, IntervalMax);

                        Step = 3;
                        await ProcessMessage();
                    }
                    else
                    {
                        Step = 5;
                    }
                }
            }
            catch (Exception ex)
            {
                // The timer is stopped when the failure came before any step was set, when the
                // message is the control-invoke error, or when it reports a disposed object; any
                // other error is only logged.
                if (!(Step != 0 && !ex.Message.Contains("Invoke or BeginInvoke cannot be called on a control until")) ||
                    ex.Message.Contains("Cannot access a disposed object"))
                {
                    TimerNextProcess.Stop();
                }
                else
                    Console.WriteLine($"OnTimerNextProcess step {Step}: {ex.Message}");
            }
        }
    }
}
