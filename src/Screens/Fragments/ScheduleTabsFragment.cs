/*
 * Shows the user's schedule one event day at a time. LoadDaysAsync fetches the event, rebuilds one
 * tab per day, selects the remembered day and loads that day's entries; later tab choices reload
 * the list for the new day only. The selected day is a field shared by loading, the handlers and
 * the floating button, and it is written back to the arguments so a recreated fragment starts on
 * it. The adapter and services are made in OnCreate and outlive the view; handlers are attached on
 * resume and removed on pause.
 */
using System;
using System.Threading.Tasks;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Conference.Adapters;
using Conference.Helpers;
using Conference.Services;
using Conference.Shared.Helpers;
using Conference.Shared.Services;
using Conference.Shared.ViewModel;

namespace Conference.Screens.Fragments
{
    /// <summary>
    /// The user's own schedule: a tab for every event day listing that day's booked talks and
    /// meetings. A row opens the talk or the meeting, its button takes it off the schedule, and
    /// the floating button plans a new meeting on the shown day.
    /// </summary>
    public class ScheduleTabsFragment : BaseFragment
    {
        private const string SELECTED_DAY = "SelectedDay";

        private EventService eventService;
        private ScheduleService scheduleService;
        private ScheduleAdapter scheduleAdapter;

        private TabLayout tabs;
        private RecyclerView scheduleList;
        private TextView txtEmpty;
        private int selectedDay;
        /// <summary>
        /// True while the tabs are rebuilt, so selection events fired by removing, adding and
        /// selecting tabs neither overwrite the remembered day nor start extra loads.
        /// </summary>
        private bool buildingTabs;

        public static ScheduleTabsFragment NewInstance(int selectedDay)
        {
            var args = new Bundle();
            args.PutInt(SELECTED_DAY, selectedDay);
            return new ScheduleTabsFragment { Arguments = args };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            eventService = new EventService(ConnectivityHelper);
            scheduleService = new ScheduleService(ConnectivityHelper, new ReminderService(Activity));
            scheduleAdapter = new ScheduleAdapter();
            if (Arguments != null)
                selectedDay = Arguments.GetInt(SELECTED_DAY, 0);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_schedule_tabs, container, false);
            tabs = view.FindViewById<TabLayout>(Resource.Id.scheduleTabs);
            txtEmpty = view.FindViewById<TextView>(Resource.Id.scheduleEmpty);
            scheduleList = view.FindViewById<RecyclerView>(Resource.Id.scheduleList);
            scheduleList.SetLayoutManager(new LinearLayoutManager(Activity));
            scheduleList.AddItemDecoration(new SpacesItemDecoration(8));
            scheduleList.SetAdapter(scheduleAdapter);
            return view;
        }

        public override void OnStart()
        {
            base.OnStart();
            FragmentActivity?.SetSelected(Resource.String.menu_schedule, MenuType.ScheduleMeeting);
            ShowFab();
            // Each start reloads the event and rebuilds the tabs, so the days follow the current
            // event data.
            LoadDaysAsync().Forget();
        }

        public override void OnResume()
        {
            base.OnResume();
            tabs.TabSelected += tabs_TabSelected;
            scheduleAdapter.OnItemClick += scheduleAdapter_OnItemClick;
            scheduleAdapter.OnRemoveFromSchedule += scheduleAdapter_OnRemoveFromSchedule;
        }

        public override void OnPause()
        {
            base.OnPause();
            tabs.TabSelected -= tabs_TabSelected;
            scheduleAdapter.OnItemClick -= scheduleAdapter_OnItemClick;
            scheduleAdapter.OnRemoveFromSchedule -= scheduleAdapter_OnRemoveFromSchedule;
        }

        private async Task LoadDaysAsync()
        {
            ProgressBarActivity?.ShowProgressBar();
            try
            {
                var ev = await eventService.EventRepo.GetEventAsync(true);
                // Stops when the view was destroyed during the await or no event is available,
                // leaving the tabs as they are.
                if (IsViewDestroyed || ev == null)
                    return;

                buildingTabs = true;
                tabs.RemoveAllTabs();
                for (int day = 0; day < ev.DayCount; day++)
                    tabs.AddTab(tabs.NewTab().SetText(DateHelper.FormatAgendaDay(ev.StartDateEventLocal.AddDays(day), day)));
                // Example: with a day count of 3, a remembered day of 5 becomes 0, and so does -1.
                if (selectedDay < 0 || selectedDay >= ev.DayCount)
                    selectedDay = 0;
                // The null check covers an event with no days, where there is no tab 0 to select.
                tabs.GetTabAt(selectedDay)?.Select();
                buildingTabs = false;

                // The list is loaded here rather than by the selection handler, which the flag
                // kept silent during the rebuild.
                await LoadScheduleAsync();
            }
            catch (Exception ex)
            {
                LogService.Error(this, ex);
                ToastHelper.ShowError(Activity, ex);
            }
            finally
            {
                // Reset again here because an exception while building would otherwise leave the
                // handler silenced for good.
                buildingTabs = false;
                ProgressBarActivity?.HideProgressBar();
            }
        }

        private async Task LoadScheduleAsync()
        {
            // The day is copied before the await, so the result can be matched against the day
            // still selected when it arrives.
            var day = selectedDay;
            var items = await scheduleService.GetScheduleAsync(day);
            // A later tap on another day wins over a slower earlier load.
            if (IsViewDestroyed || day != selectedDay)
                return;
            scheduleAdapter.Items = items;
            // The empty-state text shows only when the day has no entries.
            txtEmpty.Visibility = items.Count == 0 ? ViewStates.Visible : ViewStates.Gone;
        }

        private async void tabs_TabSelected(object sender, TabLayout.TabSelectedEventArgs e)
        {
            // This handler is async void, so the try below catches errors; an exception escaping
            // it would not reach any caller.
            if (buildingTabs)
                return;
            selectedDay = e.Tab.Position;
            // Coming back to this screen shows the same day.
            Arguments?.PutInt(SELECTED_DAY, selectedDay);
            try
            {
                await LoadScheduleAsync();
            }
            catch (Exception ex)
            {
                LogService.Error(this, ex);
                ToastHelper.ShowError(Activity, ex);
            }
        }

        protected override void Fab_Click(object sender, EventArgs e)
        {
            FragmentActivity?.StartFragment(MeetingFragment.NewInstance(selectedDay: selectedDay));
        }

        private void scheduleAdapter_OnItemClick(ScheduleViewModel item)
        {
            // Meetings open by their entry ID along with the current day, and other entries open
            // their presentation. An entry with neither a meeting flag nor a presentation ID does
            // nothing.
            if (item.IsMeeting)
                FragmentActivity?.StartFragment(MeetingFragment.NewInstance(item.ID, selectedDay));
            else if (item.PresentationID != null)
                FragmentActivity?.StartFragment(PresentationFragment.NewInstance(item.PresentationID.Value));
        }

        private void scheduleAdapter_OnRemoveFromSchedule(ScheduleViewModel item)
        {
            var dialog = AlertDialogFragment.NewInstance(
                string.Format(GetString(Resource.String.dialog_remove_message), item.Title),
                GetString(Resource.String.dialog_ok_button), null, true);
            // The entry is deleted only after confirmation. The list is updated only if the view
            // still exists once the deletion returns, and a failure leaves the entry in place with
            // an error shown.
            dialog.OnPositive += async () =>
            {
                try
                {
                    await scheduleService.DeleteAsync(item.ID);
                    if (!IsViewDestroyed)
                    {
                        scheduleAdapter.Remove(item);
                        txtEmpty.Visibility = scheduleAdapter.ItemCount == 0 ? ViewStates.Visible : ViewStates.Gone;
                    }
                }
                catch (Exception ex)
                {
                    LogService.Error(this, ex);
                    ToastHelper.ShowError(Activity, ex);
                }
            };
            dialog.Show(Activity.SupportFragmentManager, "dialog");
        }
    }
}
