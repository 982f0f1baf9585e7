/*
 * While registered, listens for the SyncService STOP_ACTION broadcast and reports stored messages
 * from other users whose ID is above a remembered mark. Start records the highest stored MessageID
 * as a task and registers the receiver. Each broadcast awaits that task, reads the stored
 * messages, and raises OnMessageReceived for each new one in time order, passing its view model
 * from the conversation. Stop unregisters from the given context and so needs a prior Start on
 * that context.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Conference.Helpers;
using Conference.Services;
using Conference.Shared.Helpers;
using Conference.Shared.Services;
using Conference.Shared.ViewModel;

namespace Conference.BroadcastReceivers
{
    /// <summary>
    /// Hands the message screen in front every message from someone else that a sync stored while
    /// the screen showed. Started when the screen resumes, stopped when it pauses.
    /// </summary>
    public class MessageViewReceiver : BroadcastReceiver
    {
        public delegate void MessageReceivedEventHandler(int originalMessageID, MessageViewModel message, Action<bool> completition);

        public event MessageReceivedEventHandler OnMessageReceived;

        /// <summary>
        /// The newest MessageID stored when the receiver started or last reported.
        /// </summary>
        Task<int> lastMessageID;

        public void Start(Context context)
        {
            // Kept as a pending task rather than awaited, so a broadcast that arrives before the
            // read finishes still waits for the starting mark.
            lastMessageID = GetLastMessageIDAsync();
            context.RegisterReceiver(this, new IntentFilter(SyncService.STOP_ACTION));
        }

        public void Stop(Context context)
        {
            context.UnregisterReceiver(this);
        }

        public override void OnReceive(Context context, Intent intent)
        {
            ReportNewMessagesAsync(context).Forget();
        }

        static async Task<int> GetLastMessageIDAsync()
        {
            var messages = await new MessageService(null).MessageRepo.GetItemsAsync();
            // An empty store gives 0, so any message with a positive ID counts as new.
            return messages.Count == 0 ? 0 : messages.Max(x => x.MessageID);
        }

        async Task ReportNewMessagesAsync(Context context)
        {
            var since = await lastMessageID;
            var messageService = new MessageService(new ConnectivityHelper(context));
            // The user's own messages are skipped by comparing UserID with the signed-in user's
            // ID.
            var arrived = (await messageService.MessageRepo.GetItemsAsync())
                .Where(x => x.MessageID > since && x.UserID != Settings.UserID)
                .OrderBy(x => x.DateUnix).ToList();
            if (arrived.Count == 0)
                return;

            // The mark moves to the highest new ID before the loop awaits conversations; for
            // example, a mark of 10 with messages 11 and 14 arriving becomes 14.
            lastMessageID = Task.FromResult(arrived.Max(x => x.MessageID));
            foreach (var message in arrived)
            {
                var conversation = await messageService.GetConversationAsync(message.OriginalMessageID);
                var viewModel = conversation.Messages.FirstOrDefault(x => x.MessageID == message.MessageID);
                if (viewModel != null)
                    OnMessageReceived?.Invoke(message.OriginalMessageID, viewModel, null);
            }
        }
    }
}
