/*
 * Lists the user's message conversations from MessageService in a RecyclerView and shows an
 * empty-state layout instead when none come back. Tapping a row opens that conversation's thread,
 * and the FAB starts a new message. OnCreate builds the service and the broadcast receiver,
 * OnCreateView builds the adapter and list, and OnStart runs the first load. Between OnResume and
 * OnPause the fragment listens for row clicks and for incoming messages, and each incoming message
 * triggers a quiet reload. Loads can overlap, so the service call is serialized by an async lock,
 * and results are dropped if the view is gone when they arrive.
 */
using System;
using Android.App;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using System.Threading.Tasks;
using Android.Content;
using Conference.Shared;
using Conference.Shared.Services;
using Conference.Shared.ViewModel;
using System.Collections.Generic;
using Conference.Screens.Views;
using Android.Widget;
using Conference.Helpers;
using FFImageLoading;
using static Android.Support.Design.Widget.TabLayout;
using FFImageLoading.Views;
using Conference.Shared.Model;
using Nito.AsyncEx;
using Conference.Adapters;
using Conference.BroadcastReceivers;

namespace Conference.Screens.Fragments
{
    public class ConversationListFragment : BaseFragment
    {
        /// <summary>
        /// Shared by every LoadDataAsync call, so a load started by OnStart and one started by an
        /// incoming message never run GetConversationsAsync at the same time.
        /// </summary>
        AsyncLock locker = new AsyncLock();
        RecyclerView conversationList;
        LinearLayout emptyView;

        ConversationAdapter conversationAdapter;
        MessageService messageService;
        MessageViewReceiver messageViewReceiver;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            HasOptionsMenu = true;
            messageService = new MessageService(ConnectivityHelper);
            messageViewReceiver = new MessageViewReceiver();

            LogVisit(ModuleType.Message);
        }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_conversation_list, container, false);

            conversationAdapter = new ConversationAdapter();

            ImageViewAsync icon = view.FindViewById<ImageViewAsync>(Resource.Id.messageIcon);
            ImageService.Instance.LoadCompiledResource("envelope").Into(icon);
            emptyView = view.FindViewById<LinearLayout>(Resource.Id.emptyView);
            conversationList = view.FindViewById<RecyclerView>(Resource.Id.conversationList);
            conversationList.AddItemDecoration(new DividerItemDecoration(Activity, null, 72, 0, 0, 0, false, false));

            var layoutManager = new LinearLayoutManager(Activity);
            conversationList.SetLayoutManager(layoutManager);
            conversationList.SetAdapter(conversationAdapter);

            return view;
        }

        protected override void Fab_Click(object sender, EventArgs e)
        {
           HandleNewMessage();
        }

        private void conversationList_ItemClick(object sender, EventArgs e)
        {
            // The sender is cast to the row's View. Its adapter position indexes Items, and the
            // chosen conversation's OriginalMessageID opens the message thread.
            var position = conversationList.GetChildAdapterPosition((View)sender);
            MessageListFragment fragment = MessageListFragment.NewInstance(conversationAdapter.Items[position].OriginalMessageID);
            FragmentActivity?.StartFragment(fragment);
        }

        public override void OnStart()
        {
            base.OnStart();
            FragmentActivity?.SetSelected(Resource.String.menu_messages, MenuType.Message);
            // The returned task is not awaited, so OnStart returns at once. LoadDataAsync catches
            // its own failures, so none escape from this unawaited task.
            LoadDataAsync().Forget();
        }

        public override void OnResume()
        {
            base.OnResume();
            // Subscribing here and unsubscribing in OnPause keeps handlers from piling up when the
            // fragment is resumed and paused repeatedly.
            conversationAdapter.OnItemClick += conversationList_ItemClick;

            messageViewReceiver.OnMessageReceived += messageViewReceiver_OnMessageReceived;
            messageViewReceiver.Start(Activity);
        }

        public override void OnPause()
        {
            base.OnPause();
            conversationAdapter.OnItemClick -= conversationList_ItemClick;

            if (messageViewReceiver != null)
            {
                messageViewReceiver.OnMessageReceived -= messageViewReceiver_OnMessageReceived;
                messageViewReceiver.Stop(Activity);
            }
        }

        void messageViewReceiver_OnMessageReceived(int messageOriginalMessageID, MessageViewModel message, Action<bool> completion)
        {
           // Reloads without the progress bar. It reports success to the receiver at once, before
           // the reload has fetched anything.
           LoadDataAsync(false).Forget();
            completion?.Invoke(true);
        }

        async Task LoadDataAsync(bool showProgress = true)
        {
            // Only a call that showed the progress bar hides it in finally, so a quiet reload
            // never hides a bar shown by another load.
            if (showProgress) ProgressBarActivity?.ShowProgressBar();

            try
            {
                List<ConversationListViewModel> messages = null;
                // The lock covers only the fetch. Updating the views happens after it is released.
                using (await locker.LockAsync())
                {
                    messages = await messageService.GetConversationsAsync();
                }

                // The await can complete after the view was destroyed, and returning here keeps
                // the code below from touching emptyView and conversationList. The finally block
                // still runs.
                if (IsViewDestroyed)
                {
                    return;
                }

                if (messages.Count != 0)
                {
                    conversationAdapter.Items = messages;
                    emptyView.Visibility = ViewStates.Gone;
                    conversationList.Visibility = ViewStates.Visible;
                }
                else
                {
                    // An empty result changes only visibility. Items keeps its previous contents
                    // behind the empty view.
                    emptyView.Visibility = ViewStates.Visible;
                    conversationList.Visibility = ViewStates.Gone;
                }

                ShowFab();
            }
            catch (Exception ex)
            {
                LogService.Error(this, ex);
                ToastHelper.ShowError(Activity, ex);
            }
            finally
            {
                if (showProgress) ProgressBarActivity?.HideProgressBar();
            }
        }        

        void HandleNewMessage()
        {
            FragmentActivity?.StartFragment(new MessageNewFragment());
        }
    }
}
