/*
 * Shows a single conversation thread. The thread is picked by the id in the fragment arguments.
 * The screen loads its messages, sends new ones and resends failed ones, and merges messages
 * pushed in by a broadcast receiver. OnCreate reads the id, OnStart starts the load, and OnResume
 * and OnPause attach and detach every event handler. A push that arrives before the load has
 * finished is buffered in newMessages. LoadDataAsync then merges that buffer into the fetched
 * list. The wasLoaded flag and a static lock coordinate the two paths.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Conference.Adapters;
using Conference.Shared.Services;
using System;
using Android.Support.V7.Widget;
using System.Threading.Tasks;
using Conference.Shared;
using System.Linq;
using Conference.Shared.ViewModel;
using Conference.Shared.Model;
using Conference.Helpers;
using System.Collections.Generic;
using Conference.BroadcastReceivers;

namespace Conference.Screens.Fragments
{
    public class MessageListFragment : BaseFragment
    {
        /// <summary>
        /// Bundle key under which NewInstance stores the conversation id; OnCreate reads it back,
        /// falling back to 0 when the key is absent.
        /// </summary>
        public const string ORIGINAL_MESSAGE_ID = "OriginalMessageID";

        /// <summary>
        /// Static, so one lock is shared by every instance of this fragment; it guards wasLoaded
        /// checks and newMessages between the receiver callback and the merge in LoadDataAsync.
        /// </summary>
        private static object locker = new object();
        Button btnSend;
        RecyclerView messageList;
        RelativeLayout messageForm;
        EditText etMessage;
        MessageAdapter adapter;

        MessageService messageService;
        UserService userService;

        MessageViewReceiver messageViewReceiver;

        LinearLayoutManager layoutManager;

        /// <summary>
        /// Decides which pushed messages belong here and is passed to the send, load and delete
        /// service calls.
        /// </summary>
        int originalMessageID;

        /// <summary>
        /// Stays false until the UI-thread block in LoadDataAsync has given the adapter its items;
        /// until then incoming messages are buffered rather than added.
        /// </summary>
        bool wasLoaded;
        User user;
        /// <summary>
        /// Holds messages pushed before the load completed; LoadDataAsync drains and clears it
        /// under the lock.
        /// </summary>
        List<MessageViewModel> newMessages;

        public static MessageListFragment NewInstance(int originalMessageId)
        {
            var bundle = new Bundle();
            bundle.PutInt(ORIGINAL_MESSAGE_ID, originalMessageId);
            return new MessageListFragment { Arguments = bundle };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            HasOptionsMenu = true;

            this.messageViewReceiver = new MessageViewReceiver();
            this.newMessages = new List<MessageViewModel>();

            adapter = new MessageAdapter();
            messageService = new MessageService(this.ConnectivityHelper);
            userService = new UserService(this.ConnectivityHelper);

            if (Arguments != null)
            {
                originalMessageID = Arguments.GetInt(ORIGINAL_MESSAGE_ID, 0);
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            this.IsScrollable = false;
            var view = inflater.Inflate(Resource.Layout.fragment_messages_list, container, false);

            this.messageForm = view.FindViewById<RelativeLayout>(Resource.Id.messageForm);
            this.messageList = view.FindViewById<RecyclerView>(Resource.Id.messageList);
            layoutManager = new LinearLayoutManager(Activity);
            // Pins the list to the bottom so the newest messages are visible; LoadDataAsync turns
            // this off for alert conversations.
            layoutManager.StackFromEnd = true;
            messageList.SetLayoutManager(layoutManager);
            messageList.SetAdapter(adapter);
            etMessage = view.FindViewById<EditText>(Resource.Id.etMessage);
            btnSend = view.FindViewById<Button>(Resource.Id.btnSend);
            btnSend.Background = Resources.GetTintedDrawable(this.Activity, Resource.Drawable.chat, Resource.Color.tint_chat_send);

            return view;
        }

        async void btnSend_Click(object sender, EventArgs e)
        {
            await this.SendMessageAsync();
        }

        /// <summary>
        /// Adds the message to the list before the network call, then updates that same object in
        /// place with the server's ids on success or marks it failed.
        /// </summary>
        async Task SendMessageAsync()
        {
            if (string.IsNullOrWhiteSpace(etMessage.Text))
            {
                return;
            }

            // Returning here leaves the typed text in the box, because it is cleared only after
            // the message is added.
            if (!this.CheckInternetConnection())
            {
                return;
            }

            // The parent is the last non-zero MessageID shown; unsent entries with MessageID 0 are
            // skipped, e.g. ids [12, 15, 0] give 15, and an empty list gives 0.
            var parentID = this.adapter.Items.Select(x => x.MessageID).LastOrDefault(x => x != 0);
            var message = new MessageViewModel
            {
                IsMyMessage = true,
                PictureLocalPath = user?.PictureLocalPath,
                Text = etMessage.Text.Trim('\n', '\r')
            };

            this.adapter.Add(message, this.messageList);
            etMessage.Text = string.Empty;

            // If SendAsync throws, this stays 0, so a failed message ends with ID 0.
            var localMessageID = 0;
            try
            {
                var sentMessage = await this.messageService.SendAsync(message.Text, originalMessageID, parentID);

                localMessageID = sentMessage.LocalMessageID;
                message.ID = localMessageID;
                message.WasSent = true;
                message.HasSendFailed = false;
                message.MessageID = sentMessage.MessageID;
                message.DateUnix = sentMessage.DateUnix;

                // The message object was changed in place, so the adapter has to be told to
                // redraw.
                adapter.NotifyDataSetChanged();
            }
            catch (Exception e)
            {
                LogService.Error(this, e);
                message.ID = localMessageID;
                message.HasSendFailed = true;
                adapter.NotifyDataSetChanged();
            }
        }

        public override void OnStart()
        {
            base.OnStart();
            FragmentActivity?.SetSelected(Resource.String.menu_messages, MenuType.Message);

            // Not awaited; it runs on every start, so the conversation is fetched again each time
            // the screen comes back.
            this.LoadDataAsync().Forget();
        }

        public override void OnResume()
        {
            base.OnResume();
            // Handlers are attached here and removed in OnPause, so they act only while the screen
            // is in the foreground and are never attached twice.
            this.messageViewReceiver.OnMessageReceived += messageViewReceiver_OnMessageReceived;

            this.messageViewReceiver.Start(this.Activity);

            this.btnSend.Click += this.btnSend_Click;
            this.adapter.OnResendMessage += adapter_OnResendMessage;
            this.adapter.OnEvaluationClick += this.Adapter_OnEvaluationClick;
            adapter.OnScheduleClick += adapter_OnScheduleClick;
        }

        /// <summary>
        /// Called by the broadcast receiver for each incoming message; completion reports whether
        /// this screen handled it.
        /// </summary>
        private void messageViewReceiver_OnMessageReceived(int messageOriginalMessageID, MessageViewModel message, Action<bool> completion)
        {
            // Messages for another conversation report false so the receiver knows this screen did
            // not take them.
            if (this.originalMessageID != messageOriginalMessageID)
            {
                completion?.Invoke(false);
                return;
            }

            lock (locker)
            {
                if (this.wasLoaded)
                {
                    // A message already shown, matched by MessageID, is dropped but still reported
                    // as handled.
                    if (this.adapter.Items.Any(x => x.MessageID == message.MessageID))
                    {
                        completion?.Invoke(true);
                        return;
                    }
                    this.adapter.Add(message, this.messageList);
                    // The seen status is sent in the background and any error is ignored, so a
                    // failed status update never affects the display.
                    Task.Run(async () =>
                    {
                        try
                        {
                            await messageService.ChangeStatusAsync(message.MessageID, RecipientStatus.Seen);
                        }
                        catch { }
                    });
                }
                else
                {
                    // Before the load finishes the message is only buffered; LoadDataAsync merges
                    // it.
                    newMessages.Add(message);
                }
            }

            completion?.Invoke(true);
        }

        private void adapter_OnScheduleClick(MessageViewModel message)
        {
            // Tapping schedule on one's own message does nothing.
            if (message.IsMyMessage)
            {
                return;
            }

            FragmentActivity?.StartFragment(MeetingFragment.NewInstance(message));
        }

        void adapter_OnResendMessage(MessageViewModel message)
        {
            // Resend applies only to the user's own messages whose send failed.
            if (!message.IsMyMessage || !message.HasSendFailed)
            {
                return;
            }

            if (!this.CheckInternetConnection())
            {
                return;
            }

            var alert = AlertDialogFragment.NewInstance(
                GetString(Resource.String.DialogTitle_ResendMessage),
                GetString(Resource.String.DialogMessage_ResendMessage),
                null,
                false);
            alert.OnPositive += async () =>
            {
                // Removing first and reading the last remaining item makes the new parent the
                // message before it, then the message moves to the end. If it was the only
                // message, there is no parent and 0 is sent, as for a first message.
                this.adapter.Remove(message);
                var parentMessage = this.adapter.Items.LastOrDefault();
                this.adapter.Add(message, this.messageList);
                try
                {
                    // The resend is identified by the local ID set in SendMessageAsync, not by the
                    // text.
                    var sentMessage = await messageService.ResendMessageAsync(message.ID, parentMessage?.MessageID ?? 0);

                    message.WasSent = true;
                    message.HasSendFailed = false;
                    message.MessageID = sentMessage.MessageID;
                    message.DateUnix = sentMessage.DateUnix;
                    adapter.NotifyDataSetChanged();
                }
                catch (Exception e)
                {
                    LogService.Error(this, e);
                    message.HasSendFailed = true;
                    adapter.NotifyDataSetChanged();
                }
            };
            alert.Show(this.Activity.SupportFragmentManager, "dialog");
        }

        public override void OnPause()
        {
            base.OnPause();
            this.btnSend.Click -= this.btnSend_Click;
            this.adapter.OnResendMessage -= this.adapter_OnResendMessage;
            this.adapter.OnEvaluationClick -= this.Adapter_OnEvaluationClick;
            this.adapter.OnScheduleClick -= this.adapter_OnScheduleClick;

            // The receiver is stopped on every pause and started again in OnResume.
            if (this.messageViewReceiver != null)
            {
                this.messageViewReceiver.OnMessageReceived -= this.messageViewReceiver_OnMessageReceived;
                this.messageViewReceiver.Stop(this.Activity);
            }
        }

        async Task LoadDataAsync()
        {
            ProgressBarActivity?.ShowProgressBar();
            try
            {
                // The user is read first; until this finishes, messages sent get a null picture
                // path.
                this.user = await this.userService.UserRepo.GetUserAsync();
                var conversation = await this.messageService.GetConversationAsync(originalMessageID);

                // Buffered messages not already in the fetch are appended, and the whole list is
                // sorted by DateUnix, e.g. fetched 100, 200 plus buffered 150 gives 100, 150, 200.
                lock (locker)
                {
                    foreach(var message in this.newMessages)
                    {
                        if (!conversation.Messages.Any(x => x.MessageID == message.MessageID))
                        {
                            conversation.Messages.Add(message);
                        }
                    }
                    conversation.Messages = conversation.Messages.OrderBy(x => x.DateUnix).ToList();
                    this.newMessages.Clear();
                }

                // If the view was torn down during the awaits, no view is touched, and the finally
                // block still hides the progress bar.
                if (this.IsViewDestroyed)
                {
                    return;
                }

                this.Activity?.RunOnUiThread(() =>
                {
                    // Alert conversations cannot be answered, so the input form is hidden and the
                    // list stacks from the top.
                    if (conversation.IsAlert)
                    {
                        messageForm.Visibility = ViewStates.Gone;
                        this.layoutManager.StackFromEnd = false;
                    }
                    else
                    {
                        messageForm.Visibility = ViewStates.Visible;
                        this.layoutManager.StackFromEnd = true;
                    }
                    FragmentActivity?.SetSelected(conversation.Title, MenuType.Message);

                    adapter.IsMultiChat = conversation.IsMultiChat;
                    // The adapter takes the merged list as a whole, replacing anything shown
                    // before.
                    adapter.Items = conversation.Messages;

                    // Set only after the items are in place, so later pushes are added to the
                    // loaded list instead of the buffer.
                    wasLoaded = true;
                    ProgressBarActivity?.HideProgressBar();
                });

                // Only the last message is marked seen, and only if it is not seen already.
                var lastMessage = conversation.Messages.LastOrDefault();
                if (lastMessage != null && !lastMessage.WasSeen)
                {
                    await this.messageService.ChangeStatusAsync(lastMessage.MessageID, RecipientStatus.Seen);
                }
            }
            catch (Exception ex)
            {
                LogService.Error(this, ex);
                ToastHelper.ShowError(Activity, ex);
            }
            finally
            {
                ProgressBarActivity?.HideProgressBar();
            }
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            // Skips inflating when the fragment is not attached to an activity.
            if (!this.IsAdded)
                return;
            base.OnCreateOptionsMenu(menu, inflater);
            inflater.Inflate(Resource.Menu.toolbar_conversation, menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.mDelete)
            {
                this.HandleDelete();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        void HandleDelete()
        {
            var dialog = AlertDialogFragment.NewInstance(
                 Resources.GetString(Resource.String.DialogTitle_DeleteConversation),
                 Resources.GetString(Resource.String.DialogMessage_DeleteConversation),
                 null,
                 true);

            dialog.OnPositive += async () =>
            {
                await this.DeleteConversationAsync();
            };
            dialog.Show(Activity.SupportFragmentManager, "dialog");
        }

        /// <summary>
        /// On success the screen is left with a back press; the progress bar is hidden here only on
        /// error.
        /// </summary>
        async Task DeleteConversationAsync()
        {
            ProgressBarActivity?.ShowProgressBar();
            try
            {
                await this.messageService.DeleteConversationAsync(this.originalMessageID);
                this.Activity?.OnBackPressed();
            }
            catch (Exception ex)
            {
                LogService.Error(this, ex);
                ToastHelper.ShowError(Activity, ex);
                ProgressBarActivity?.HideProgressBar();
            }
        }

        private void Adapter_OnEvaluationClick()
        {
            FragmentActivity.StartFragment(new EvaluationFormFragment());
        }
    }
}
