/*
 * Keeps chat messages and their recipient rows in local repositories and exchanges them with the
 * server through short-lived ApiClient instances. Sending stores the message and one recipient row
 * per addressee first. It then posts them and copies the server's message ID, time, conversation
 * ID and recipient states back onto the stored rows. The sync pulls all conversations, adds
 * messages it does not hold and replaces each message's recipient rows with the server's. Listing
 * and reading derive participants, titles and states from these rows and Settings.UserID, the
 * signed-in user's ID. A negative OriginalMessageID is treated as an alert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Conference.Shared.Helpers;
using Conference.Shared.Model;
using Conference.Shared.Repositories;
using Conference.Shared.ViewModel;

namespace Conference.Shared.Services
{
    /// <summary>
    /// Chat messages. A conversation is every message sharing one OriginalMessageID; a message is
    /// stored locally first and keeps HasSendFailed until the server accepts it.
    /// </summary>
    public class MessageService
    {
        public const string TAG = "coMessageService";

        public const string URL_MESSAGE = ApiClient.ApiUrl + "/api/conference/message";

        /// <summary>
        /// The lock and flag are static, so they are shared by every MessageService instance, and
        /// only one sync runs at a time across all of them.
        /// </summary>
        static object syncLocker = new object();
        private static bool isSyncing = false;

        public MessageRepository MessageRepo { get; set; }
        public RecipientRepository RecipientRepo { get; set; }
        DelegateRepository DelegateRepo { get; set; }

        private IConnectivity connectivityManager;

        public MessageService(IConnectivity connectivityManager)
            : this(connectivityManager, new MessageRepository(), new RecipientRepository(), new DelegateRepository())
        {
        }

        public MessageService(IConnectivity connectivityManager, MessageRepository messageRepo, RecipientRepository recipientRepo, DelegateRepository delegateRepo)
        {
            this.connectivityManager = connectivityManager;
            MessageRepo = messageRepo;
            RecipientRepo = recipientRepo;
            DelegateRepo = delegateRepo;
        }

        /// <summary>
        /// Conversations newest first, each with its last message and the other side's name.
        /// </summary>
        public async Task<List<ConversationListViewModel>> GetConversationsAsync()
        {
            var result = new List<ConversationListViewModel>();
            foreach (var originalMessageID in await MessageRepo.GetConversationsAsync())
            {
                var lastMessage = await MessageRepo.GetLastMessageAsync(originalMessageID);
                var others = await GetParticipantsAsync(originalMessageID);
                // A picture is taken only for one-to-one conversations; group chats and
                // conversations without others get none.
                var other = others.Count == 1 ? await DelegateRepo.GetByUserIdAsync(others[0]) : null;
                result.Add(new ConversationListViewModel
                {
                    OriginalMessageID = originalMessageID,
                    IsAlert = originalMessageID < 0,
                    Title = await GetTitleAsync(originalMessageID, lastMessage, others),
                    LastMessage = lastMessage,
                    PictureLocalPath = other?.PictureLocalPath
                });
            }
            // The list is sorted after all entries are built, newest last message first.
            return result.OrderByDescending(x => x.LastMessage.DateUnix).ToList();
        }

        public async Task<ConversationViewModel> GetConversationAsync(int originalMessageID)
        {
            var messages = await MessageRepo.GetConversationAsync(originalMessageID);
            var others = await GetParticipantsAsync(originalMessageID);
            var conversation = new ConversationViewModel
            {
                OriginalMessageID = originalMessageID,
                IsAlert = originalMessageID < 0,
                IsMultiChat = others.Count > 1,
                Title = await GetTitleAsync(originalMessageID, messages.LastOrDefault(), others)
            };

            var userID = Settings.UserID;
            foreach (var message in messages)
            {
                var sender = await DelegateRepo.GetByUserIdAsync(message.UserID);
                var recipients = await RecipientRepo.GetByMessageIdAsync(message.MessageID);
                // theirs leaves out the signed-in user's own recipient rows, so a sender's own row
                // does not affect the state of their message.
                var theirs = recipients.Where(x => x.UserID != userID).ToList();
                // Own messages: two others with Seen and Delivered give Delivered, both Seen gives
                // Seen, and no rows give None. WasSent is false while MessageID is still 0, before
                // the server has accepted the message. Sender falls back to the message title when
                // no delegate matches.
                conversation.Messages.Add(new MessageViewModel
                {
                    ID = message.ID,
                    MessageID = message.MessageID,
                    Text = message.Text,
                    MessageType = message.MessageType,
                    Data = message.Data,
                    // Own messages show how far the others got; received ones their own state.
                    Status = message.UserID == userID
                        ? (theirs.Count > 0 && theirs.All(x => x.Status == RecipientStatus.Seen) ? RecipientStatus.Seen : theirs.Any() ? RecipientStatus.Delivered : RecipientStatus.None)
                        : (message.WasSeen ? RecipientStatus.Seen : RecipientStatus.Delivered),
                    IsMyMessage = message.UserID == userID,
                    Date = message.Date,
                    DateUnix = message.DateUnix,
                    Sender = sender?.FullName ?? message.Title,
                    UserID = message.UserID,
                    WasSeen = message.WasSeen,
                    WasSent = message.MessageID != 0,
                    HasSendFailed = message.HasSendFailed,
                    PictureLocalPath = sender?.PictureLocalPath
                });
            }
            return conversation;
        }

        /// <summary>
        /// A reply to a conversation goes to everybody else in it.
        /// </summary>
        public async Task<MessageSendViewModel> SendAsync(string text, int originalMessageID, int? parentMessageID)
        {
            // The recipients are derived from the local rows of the conversation, so a reply goes
            // to everybody who sent or received a message in it.
            return await SendAsync(text, originalMessageID, parentMessageID, await GetParticipantsAsync(originalMessageID));
        }

        /// <summary>
        /// Starts a new conversation (originalMessageID 0) with the given users.
        /// </summary>
        public async Task<MessageSendViewModel> SendAsync(string text, int originalMessageID, int? parentMessageID, List<int> recipientIDs)
        {
            // HasSendFailed starts as true, so if the post below throws, the stored message stays
            // marked as failed and can be resent.
            var message = new Message
            {
                Text = text,
                OriginalMessageID = originalMessageID,
                ParentMessageID = parentMessageID,
                UserID = Settings.UserID,
                DateUnix = DateTime.UtcNow.FromDateTimeToUnixTime(),
                HasSendFailed = true
            };
            // The recipient rows refer to message.ID, so the insert must come first to give the
            // message its local key.
            await MessageRepo.InsertAsync(message);
            foreach (var userID in recipientIDs)
            {
                // Recipient rows link by LocalMessageID, because the server's MessageID is not
                // known until the post returns.
                await RecipientRepo.InsertAsync(new Recipient { LocalMessageID = message.ID, OriginalMessageID = originalMessageID, UserID = userID });
            }
            return await SendToServerAsync(message, parentMessageID);
        }

        /// <summary>
        /// A resend reuses the recipient rows stored at the first attempt.
        /// </summary>
        public async Task<MessageSendViewModel> ResendMessageAsync(int localMessageID, int parentMessageID)
        {
            var message = await MessageRepo.FindAsync(localMessageID);
            return await SendToServerAsync(message, parentMessageID);
        }

        async Task<MessageSendViewModel> SendToServerAsync(Message message, int? parentMessageID)
        {
            var recipients = await RecipientRepo.GetByLocalMessageIdAsync(message.ID);
            // An OriginalMessageID of 0 is sent as null, which asks the server to start a new
            // conversation.
            var data = new MessageSendViewModel
            {
                LocalMessageID = message.ID,
                Text = message.Text,
                ParentMessageID = parentMessageID,
                OriginalMessageID = message.OriginalMessageID == 0 ? (int?)null : message.OriginalMessageID,
                DateUnix = message.DateUnix,
                RecipientIDs = recipients.Select(x => x.UserID).ToList()
            };

            MessageServerViewModel serverMessage;
            using (var client = new ApiClient(connectivityManager))
            {
                // PostAsync throws when offline or on a non-success status, so nothing below runs
                // and the message keeps HasSendFailed.
                serverMessage = await client.PostAsync<MessageServerViewModel>(URL_MESSAGE, data, true, true);
            }

            // The server's IDs and time replace the local ones.
            message.MessageID = serverMessage.MessageID;
            message.ParentMessageID = serverMessage.ParentMessageID;
            message.DateUnix = serverMessage.DateUnix;
            // The conversation ID comes from the first recipient the server returns; without
            // recipients, the local ID is kept.
            message.OriginalMessageID = serverMessage.Recipients?.Select(x => x.OriginalMessageID).FirstOrDefault() ?? message.OriginalMessageID;
            message.HasSendFailed = false;
            await MessageRepo.UpdateAsync(message);
            foreach (var recipient in recipients)
            {
                recipient.MessageID = message.MessageID;
                recipient.OriginalMessageID = message.OriginalMessageID;
                // Each row takes the state of the server recipient with the same user ID and keeps
                // its own state when there is none.
                recipient.Status = serverMessage.Recipients?.FirstOrDefault(x => x.UserID == recipient.UserID)?.Status ?? recipient.Status;
                await RecipientRepo.UpdateAsync(recipient);
            }

            // The returned data carries the server's IDs and time, so the caller can update its
            // view without reloading.
            data.MessageID = message.MessageID;
            data.OriginalMessageID = message.OriginalMessageID;
            data.DateUnix = message.DateUnix;
            return data;
        }

        /// <summary>
        /// Sets the signed-in user's state of a message, here and on the server.
        /// </summary>
        public async Task ChangeStatusAsync(int messageID, RecipientStatus status)
        {
            var userID = Settings.UserID;
            var message = await MessageRepo.GetByMessageIdAsync(messageID);
            // Only Seen sets WasSeen; other states change the recipient rows alone.
            if (message != null && status == RecipientStatus.Seen)
            {
                message.WasSeen = true;
                await MessageRepo.UpdateAsync(message);
            }
            foreach (var recipient in (await RecipientRepo.GetByMessageIdAsync(messageID)).Where(x => x.UserID == userID))
            {
                recipient.Status = status;
                await RecipientRepo.UpdateAsync(recipient);
            }

            // The local rows change before the server call, so if the call throws, the local state
            // is still changed.
            using (var client = new ApiClient(connectivityManager))
            {
                await client.PutAsync(URL_MESSAGE + "/status", new MessageServerStatusUpdateViewModel { UserID = userID, MessageID = messageID, Status = status }, true);
            }
        }

        public async Task DeleteConversationAsync(int originalMessageID)
        {
            // The server delete runs first; if it throws, no local rows are removed.
            using (var client = new ApiClient(connectivityManager))
            {
                await client.DeleteAsync(URL_MESSAGE + "/" + originalMessageID, true);
            }
            foreach (var message in await MessageRepo.GetByOriginalMessageIdAsync(originalMessageID))
            {
                await MessageRepo.DeleteAsync(message.ID);
            }
            foreach (var recipient in await RecipientRepo.GetByOriginalMessageIdAsync(originalMessageID))
            {
                await RecipientRepo.DeleteAsync(recipient.ID);
            }
        }

        /// <summary>
        /// Stores every conversation message the device does not have yet and refreshes the
        /// recipients' states. False when offline, already syncing or on failure.
        /// </summary>
        public async Task<bool> SyncConversationsWithServerAsync()
        {
            if (!connectivityManager.IsConnected)
                return false;

            // The check and set happen under the lock so two callers cannot both start a sync. A
            // flag is used because an await cannot run inside a lock.
            lock (syncLocker)
            {
                if (isSyncing)
                    return false;
                isSyncing = true;
            }

            try
            {
                List<ConversationServerViewModel> conversations;
                using (var client = new ApiClient(connectivityManager))
                {
                    conversations = await client.GetAsync<List<ConversationServerViewModel>>(URL_MESSAGE, true);
                }

                foreach (var conversation in conversations)
                {
                    foreach (var item in conversation.Messages)
                    {
                        // WasSeen is true for the user's own messages and for messages whose
                        // recipient entry for the user is Seen on the server.
                        await MessageRepo.InsertUniqueAsync(new Message
                        {
                            MessageID = item.MessageID,
                            OriginalMessageID = conversation.OriginalMessageID,
                            ParentMessageID = item.ParentMessageID,
                            Title = item.Title,
                            Text = item.Text,
                            MessageType = item.MessageType,
                            Data = item.Data,
                            DateUnix = item.DateUnix,
                            UserID = item.UserID,
                            WasSeen = item.UserID == Settings.UserID || item.Recipients?.Any(x => x.UserID == Settings.UserID && x.Status == RecipientStatus.Seen) == true
                        });

                        // The stored recipient rows of the message are deleted and rebuilt from
                        // the server's list, so local states follow the server. A null list leaves
                        // none.
                        foreach (var recipient in await RecipientRepo.GetByMessageIdAsync(item.MessageID))
                        {
                            await RecipientRepo.DeleteAsync(recipient.ID);
                        }
                        foreach (var recipient in item.Recipients ?? new List<RecipientServerViewModel>())
                        {
                            await RecipientRepo.InsertAsync(new Recipient { MessageID = item.MessageID, OriginalMessageID = conversation.OriginalMessageID, UserID = recipient.UserID, Status = recipient.Status });
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, including offline or HTTP errors from ApiClient, is logged and
                // reported as false.
                LogService.Error(this, ex);
                return false;
            }
            finally
            {
                // The flag is cleared in finally, so a failed sync does not block later ones.
                isSyncing = false;
            }
        }

        /// <summary>
        /// Everybody in a conversation but the signed-in user: senders and recipients.
        /// </summary>
        async Task<List<int>> GetParticipantsAsync(int originalMessageID)
        {
            // For example, with the signed-in user 5, senders 5 and 7, and recipients 5, 7 and 9,
            // this gives [7, 9]. Zero IDs are dropped as well.
            var userID = Settings.UserID;
            var messages = await MessageRepo.GetByOriginalMessageIdAsync(originalMessageID);
            var recipients = await RecipientRepo.GetByOriginalMessageIdAsync(originalMessageID);
            return messages.Select(x => x.UserID).Concat(recipients.Select(x => x.UserID))
                .Where(x => x != userID && x != 0).Distinct().ToList();
        }

        async Task<string> GetTitleAsync(int originalMessageID, Message lastMessage, List<int> others)
        {
            // Alerts, and conversations with nobody else, use the last message's title; otherwise
            // the names are joined, for example "Ann Lee, Bob Ray", and unknown users are skipped.
            if (originalMessageID < 0 || others.Count == 0)
                return lastMessage?.Title;
            var names = new List<string>();
            foreach (var userID in others)
            {
                names.Add((await DelegateRepo.GetByUserIdAsync(userID))?.FullName);
            }
            return string.Join(", ", names.Where(x => !string.IsNullOrWhiteSpace(x)));
        }
    }
}
