/*
 * OnCreate registers a receiver for SyncService broadcasts, then StartAsync picks between sign-in,
 * a first sync and the stored data. Progress broadcasts update a text under the progress bar. The
 * stop broadcast hides the bar and, after a first sync, either calls InitializeFragment or returns
 * to sign-in. CreateMenu builds the side menu, and SelectItem maps each entry's MenuType to a new
 * fragment. The LoginHelper flags link this screen with LoginActivity: sign-in clears the synced
 * flag, and logout clears both.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;
using Conference.Helpers;
using Conference.Screens.Fragments;
using Conference.Services;
using Conference.Shared.Model;
using Conference.Shared.Repositories;
using Conference.Shared.Services;

namespace Conference.Screens.Activities
{
    /// <summary>
    /// The app's start: sends a signed-out user to sign-in, runs the sync and hosts every module
    /// behind the side menu.
    /// </summary>
    [Activity(Label = "@string/app_name", MainLauncher = true)]
    public class MainActivity : BaseDrawerActivity, IAgendaActivity, IProgressBarActivity, IUserActivity
    {
        public FloatingActionButton Fab { get; private set; }
        public FrameLayout ContentFrame { get; private set; }
        public AppBarLayout AppBarLayout { get; private set; }

        ProgressBar progressBar;
        TextView syncProgress;
        SyncReceiver syncReceiver;
        ConnectivityHelper connectivityHelper;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_main);
            Fab = FindViewById<FloatingActionButton>(Resource.Id.fab);
            ContentFrame = FindViewById<FrameLayout>(Resource.Id.contentFrame);
            AppBarLayout = FindViewById<AppBarLayout>(Resource.Id.appBarLayout);
            // SpinnerToolbar is inherited. AgendaTabsFragment finds the same spinner by id and
            // fills it, and HideDropdownPicker hides it.
            SpinnerToolbar = FindViewById<Spinner>(Resource.Id.spinnerToolbar);
            progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);
            syncProgress = FindViewById<TextView>(Resource.Id.syncProgress);
            connectivityHelper = new ConnectivityHelper(this);
            Setup();

            // The receiver is registered before any sync is started, so no broadcast of that sync
            // is missed. It is unregistered in OnDestroy.
            syncReceiver = new SyncReceiver(this);
            // Only progress and stop actions arrive, and OnSyncBroadcast treats every non-progress
            // intent as the stop.
            var filter = new IntentFilter(SyncService.UPDATE_PROGRESS_ACTION);
            filter.AddAction(SyncService.STOP_ACTION);
            RegisterReceiver(syncReceiver, filter);

            // The start is not awaited, so OnCreate returns while authentication is still being
            // checked.
            StartAsync(savedInstanceState).Forget();
        }

        /// <summary>
        /// Signed out: sign-in. Signed in but never synced: the first sync, then the intro.
        /// Otherwise the agenda, with a sync in the background.
        /// </summary>
        async Task StartAsync(Bundle savedInstanceState)
        {
            // A signed-out user goes to sign-in, and this activity finishes before anything is
            // seeded or synced.
            if (!await new AuthService(connectivityHelper).IsAuthAsync())
            {
                StartActivity(new Intent(this, typeof(LoginActivity)));
                Finish();
                return;
            }

            await new HelpItemRepository().Seed();
            if (!LoginHelper.IsSynced(this))
            {
                // Nothing is shown yet. OnSyncBroadcast calls InitializeFragment once the first
                // sync stops without error.
                ShowProgressBar();
                StartSync(SyncService.FIRST_START_ACTION);
            }
            else
            {
                InitializeFragment(savedInstanceState, false);
                // A synced device shows its stored data at once and refreshes it in the
                // background.
                StartSync(SyncService.START_ACTION);
            }
        }

        /// <summary>
        /// The kind of sync travels as the intent's action. The service answers through the
        /// broadcasts the receiver listens for.
        /// </summary>
        void StartSync(string action)
        {
            var intent = new Intent(this, typeof(SyncService));
            intent.SetAction(action);
            StartService(intent);
        }

        protected override void OnDestroy()
        {
            // Unregistering before base.OnDestroy stops broadcasts from reaching an activity being
            // torn down.
            UnregisterReceiver(syncReceiver);
            base.OnDestroy();
        }

        /// <summary>
        /// Entries are appended after the base class's entries. SelectItem indexes DrawerItems by
        /// position, so this order decides which type each position opens.
        /// </summary>
        protected override void CreateMenu()
        {
            base.CreateMenu();
            Add(MenuType.Agenda, Resource.String.menuAgenda, Resource.Drawable.ic_calendar);
            Add(MenuType.ScheduleMeeting, Resource.String.menu_schedule, Resource.Drawable.ic_schedule_add);
            Add(MenuType.Delegate, Resource.String.menu_people, Resource.Drawable.ic_person_black);
            Add(MenuType.Message, Resource.String.menu_messages, Resource.Drawable.chat);
            Add(MenuType.Notes, Resource.String.menu_notes, Resource.Drawable.ic_note);
            Add(MenuType.Sponsor, Resource.String.title_page_sponsors, Resource.Drawable.star);
            Add(MenuType.Questions, Resource.String.menu_questions, Resource.Drawable.ic_question);
            Add(MenuType.Polls, Resource.String.menu_polls, Resource.Drawable.ic_poll);
            Add(MenuType.NetworkOpportunity, Resource.String.menu_networking, Resource.Drawable.icon_common);
            Add(MenuType.Media, Resource.String.title_page_media, Resource.Drawable.icon_jpg);
            Add(MenuType.SocialMedia, Resource.String.mainmenu_social_media, Resource.Drawable.icon_common);
            Add(MenuType.Map, Resource.String.menu_venue_map, Resource.Drawable.ic_location);
            Add(MenuType.User, Resource.String.menuUser, Resource.Drawable.ic_person_black);
            Add(MenuType.Log, Resource.String.menuLogs, Resource.Drawable.ic_stat_cached);
        }

        void Add(MenuType type, int title, int icon)
        {
            DrawerItems.Add(new DrawerItem { Type = type, Title = GetString(title), Icon = icon });
        }

        /// <summary>
        /// Each selection builds a new fragment, so a module opens in its default state. Sponsors
        /// and Media share SponsorListFragment, told apart by its second argument.
        /// </summary>
        protected override void SelectItem(int position, bool highlightItem = true)
        {
            base.SelectItem(position, highlightItem);
            Android.Support.V4.App.Fragment fragment = null;
            switch (DrawerItems[position].Type)
            {
                case MenuType.Agenda: fragment = new AgendaTabsFragment(); break;
                case MenuType.ScheduleMeeting: fragment = ScheduleTabsFragment.NewInstance(0); break;
                case MenuType.Delegate: fragment = new PersonTabsFragment(); break;
                case MenuType.Message: fragment = new ConversationListFragment(); break;
                case MenuType.Notes: fragment = new NoteListFragment(); break;
                case MenuType.Sponsor: fragment = SponsorListFragment.NewInstance(0, false); break;
                case MenuType.Questions: fragment = QuestionListFragment.NewInstance(0, null, false); break;
                case MenuType.Polls: fragment = PollAndFeedbackFragment.NewInstance(0, 0, null); break;
                case MenuType.NetworkOpportunity: fragment = new IndustryFragment(); break;
                case MenuType.Media: fragment = SponsorListFragment.NewInstance(0, true); break;
                case MenuType.SocialMedia: fragment = new SocialNetworksFragment(); break;
                case MenuType.Map: fragment = MapFragment.NewInstance(); break;
                case MenuType.User: fragment = new UserFragment(); break;
                case MenuType.Log: fragment = new LogFragment(); break;
            }
            SetFragment(position, fragment);
            CloseDrawer();
        }

        /// <summary>
        /// Undoes AgendaTabsFragment's ShowPicker: the dropdown is hidden and the plain title shown
        /// again.
        /// </summary>
        public void HideDropdownPicker()
        {
            SpinnerToolbar.Visibility = ViewStates.Gone;
            SupportActionBar.SetDisplayShowTitleEnabled(true);
        }

        public void ShowProgressBar()
        {
            // RunOnUiThread lets fragments and sync callbacks call this from any thread.
            RunOnUiThread(() => progressBar.Visibility = ViewStates.Visible);
        }

        public void HideProgressBar()
        {
            RunOnUiThread(() =>
            {
                progressBar.Visibility = ViewStates.Gone;
                // The sync text is hidden with the bar, so stale progress is not left on screen.
                syncProgress.Visibility = ViewStates.Gone;
            });
        }

        public async Task<User> UpdateUserAsync()
        {
            return await new UserService(connectivityHelper).SyncUserWithServerAsync();
        }

        /// <summary>
        /// Signs out on the server and on this device (database, pictures, reminders), then
        /// returns to sign-in.
        /// </summary>
        public async void HandleLogout()
        {
            // Reminders are cancelled before the server logout. On any failure the user stays
            // signed in, with both flags untouched and the bar hidden.
            ShowProgressBar();
            try
            {
                await new ScheduleService(connectivityHelper, new ReminderService(this)).CancelAllRemindersAsync();
                await new AuthService(connectivityHelper).LogoutAsync();
            }
            catch (Exception ex)
            {
                ToastHelper.ShowError(this, ex);
                HideProgressBar();
                return;
            }
            // Both flags are cleared only after both calls succeed, so the next sign-in runs a
            // first sync again.
            LoginHelper.SetLoggedIn(this, false);
            LoginHelper.SetSynced(this, false);
            StartActivity(new Intent(this, typeof(LoginActivity)));
            Finish();
        }

        /// <summary>
        /// Shows the sync's progress; after the first sync opens the intro, or returns to
        /// sign-in when it failed.
        /// </summary>
        void OnSyncBroadcast(Intent intent)
        {
            // Progress intents only update the text; SyncReceiver has already moved the call onto
            // the UI thread.
            if (intent.Action == SyncService.UPDATE_PROGRESS_ACTION)
            {
                syncProgress.Text = intent.GetStringExtra(SyncService.UPDATE_PROGRESS_TEXT);
                syncProgress.Visibility = ViewStates.Visible;
                return;
            }

            HideProgressBar();
            // A background sync's stop only hides the bar. Only the first sync decides what the
            // user sees next.
            if (!intent.GetBooleanExtra(SyncService.IS_FIRST_START, false))
                return;
            // After a failed first sync the user goes back to sign-in, where a new sign-in clears
            // the synced flag and the first sync runs again.
            if (intent.GetBooleanExtra(SyncService.END_WITH_ERROR, false))
            {
                ToastHelper.ShowError(this, GetString(Resource.String.error_first_sync));
                StartActivity(new Intent(this, typeof(LoginActivity)));
                Finish();
            }
            else
            {
                InitializeFragment(null, true);
            }
        }

        /// <summary>
        /// Holds the activity and forwards every broadcast to OnSyncBroadcast on the UI thread. It
        /// is registered and unregistered with the activity.
        /// </summary>
        class SyncReceiver : BroadcastReceiver
        {
            readonly MainActivity activity;

            public SyncReceiver(MainActivity activity)
            {
                this.activity = activity;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                activity.RunOnUiThread(() => activity.OnSyncBroadcast(intent));
            }
        }
    }
}
