/*
 * OnCreate restores the day and grouping through GetState, and OnStart fills the toolbar dropdown
 * and rebuilds the day tabs. Each tab or dropdown change saves its new value and rebuilds the page
 * through ShowPageSafeAsync. Handlers are attached in OnResume and removed in OnPause, so a paused
 * screen does not react. While tabs are rebuilt, the buildingTabs flag keeps TabSelected from
 * loading pages for tabs that are only being added.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;
using Conference.Helpers;
using Conference.Shared.Helpers;
using Conference.Shared.Services;

namespace Conference.Screens.Fragments
{
    /// <summary>
    /// The agenda, the app's start module: a tab for every event day and below it that day's
    /// agenda page. The toolbar's dropdown picks how the page groups the talks: by time, session
    /// or stream. The chosen day and grouping are kept for the next visit.
    /// </summary>
    public class AgendaTabsFragment : BaseFragment
    {
        private const string SELECTED_DAY = "AgendaSelectedDay";
        private const string TABLE_TYPE = "AgendaTableType";

        private EventService eventService;
        private PresentationService presentationService;

        private TabLayout tabs;
        private Spinner picker;
        /// <summary>
        /// -1 means no day is kept, so LoadDaysAsync asks EventService for the day nearest today.
        /// </summary>
        private int selectedDay = -1;
        /// <summary>
        /// Index into the dropdown: 0 by time, 1 by session, 2 by stream, in ShowPicker's order.
        /// </summary>
        private int tableType;
        /// <summary>
        /// True while LoadDaysAsync adds and selects tabs. Adding the first tab to an empty
        /// TabLayout selects it and raises TabSelected, which would otherwise overwrite selectedDay
        /// with 0.
        /// </summary>
        private bool buildingTabs;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            hideDropdownPicker = false;
            HasOptionsMenu = true;

            eventService = new EventService(ConnectivityHelper);
            presentationService = new PresentationService(ConnectivityHelper);
            // GetState returns the default when nothing is kept, so a first visit has day -1 and
            // the time grouping.
            selectedDay = GetState(SELECTED_DAY, -1);
            tableType = GetState(TABLE_TYPE, 0);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_agenda_tabs, container, false);
            tabs = view.FindViewById<TabLayout>(Resource.Id.agendaTabs);
            return view;
        }

        public override void OnStart()
        {
            base.OnStart();
            FragmentActivity?.SetSelected(Resource.String.menuAgenda, MenuType.Agenda);
            ShowPicker();
            // Tabs are rebuilt on every start, so data changed by a sync in between shows when the
            // screen returns.
            LoadDaysAsync().Forget();
        }

        public override void OnResume()
        {
            base.OnResume();
            // Attached only while resumed and detached in OnPause, so each resume adds each
            // handler once.
            tabs.TabSelected += tabs_TabSelected;
            // picker stays null when ShowPicker found no spinner in the activity.
            if (picker != null)
                picker.ItemSelected += picker_ItemSelected;
        }

        public override void OnPause()
        {
            base.OnPause();
            tabs.TabSelected -= tabs_TabSelected;
            if (picker != null)
                picker.ItemSelected -= picker_ItemSelected;
        }

        /// <summary>
        /// The groupings go into the toolbar's dropdown, which other screens hide again.
        /// </summary>
        private void ShowPicker()
        {
            // The spinner belongs to the activity's toolbar, not to this fragment's view, so it is
            // looked up through Activity.
            picker = Activity?.FindViewById<Spinner>(Resource.Id.spinnerToolbar);
            if (picker == null)
                return;
            picker.Adapter = new GroupingAdapter(new[]
            {
                GetString(Resource.String.agenda_by_time),
                GetString(Resource.String.agenda_by_session),
                GetString(Resource.String.agenda_by_stream)
            });
            // If this raises ItemSelected after OnResume, the handler sees the same position and
            // returns without reloading.
            picker.SetSelection(tableType);
            picker.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// One tab per event day; the kept day, else the event day nearest today, is opened.
        /// </summary>
        private async Task LoadDaysAsync()
        {
            ProgressBarActivity?.ShowProgressBar();
            try
            {
                var ev = await eventService.EventRepo.GetEventAsync(true);
                // The nearest day is asked for only when no day was kept or restored.
                if (selectedDay < 0)
                    selectedDay = await eventService.GetNearestDayAsync();
                // Both awaits may outlast the view. Returning then leaves the destroyed tabs
                // untouched, and finally still hides the bar.
                if (IsViewDestroyed || ev == null)
                    return;

                buildingTabs = true;
                // Clearing first means repeated starts do not add duplicate tabs.
                tabs.RemoveAllTabs();
                for (int day = 0; day < ev.DayCount; day++)
                    tabs.AddTab(tabs.NewTab().SetText(DateHelper.FormatAgendaDay(ev.StartDateEventLocal.AddDays(day), day)));
                // A kept day beyond the event's days falls back to the first day; for example,
                // kept day 4 with DayCount 3 becomes 0.
                if (selectedDay >= ev.DayCount)
                    selectedDay = 0;
                // GetTabAt gives null for an index out of range, hence the null check. Selecting
                // here raises TabSelected, which is ignored because buildingTabs is set.
                tabs.GetTabAt(selectedDay)?.Select();
                buildingTabs = false;

                // The page loads after the flag is cleared, using the day and grouping as they now
                // stand.
                await ShowPageAsync();
            }
            catch (Exception ex)
            {
                LogService.Error(this, ex);
                ToastHelper.ShowError(Activity, ex);
            }
            finally
            {
                // Cleared again here, so an exception while building tabs cannot leave tab
                // selection ignored for good.
                buildingTabs = false;
                ProgressBarActivity?.HideProgressBar();
            }
        }

        /// <summary>
        /// Puts a new agenda page of the chosen grouping below the tabs and gives it the day's talks.
        /// </summary>
        private async Task ShowPageAsync()
        {
            // A new page is made for every change because the grouping is given only when the page
            // is created.
            var page = AgendaPageFragment.NewInstance(tableType);
            ChildFragmentManager.BeginTransaction().Replace(Resource.Id.agendaPage, page, null).Commit();
            // Running the transaction now attaches the page before LoadDataAsync hands it the
            // talks.
            ChildFragmentManager.ExecutePendingTransactions();

            // Talks are asked for by the day's index, 0 being the event's first day.
            List<Shared.Model.Presentation> presentations = await presentationService.GetPresentationsAsync(selectedDay, false);
            await page.LoadDataAsync(presentations);
        }

        private async void tabs_TabSelected(object sender, TabLayout.TabSelectedEventArgs e)
        {
            // Reselecting the shown day, or tabs being built, does nothing. Any other day is kept
            // for the next visit.
            if (buildingTabs || e.Tab.Position == selectedDay)
                return;
            selectedDay = e.Tab.Position;
            SaveState(SELECTED_DAY, selectedDay);
            // An async void handler, so ShowPageSafeAsync catches everything; an escaping
            // exception would reach no caller.
            await ShowPageSafeAsync();
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
            inflater.Inflate(Resource.Menu.agenda, menu);
        }

        /// <summary>The event's own page (venue, contacts, description) opens from the agenda.</summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Items other than the event entry go to the base class.
            if (item.ItemId != Resource.Id.menu_event)
                return base.OnOptionsItemSelected(item);
            FragmentActivity?.StartFragment(new EventFragment());
            return true;
        }

        private async void picker_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // The same position returns early, so a restored or repeated selection reloads
            // nothing.
            if (e.Position == tableType)
                return;
            tableType = e.Position;
            SaveState(TABLE_TYPE, tableType);
            await ShowPageSafeAsync();
        }

        private async Task ShowPageSafeAsync()
        {
            try
            {
                await ShowPageAsync();
            }
            catch (Exception ex)
            {
                LogService.Error(this, ex);
                ToastHelper.ShowError(Activity, ex);
            }
        }

        /// <summary>The names of the groupings, as the toolbar's dropdown lists them.</summary>
        private class GroupingAdapter : BaseAdapter<string>
        {
            private readonly string[] names;

            public GroupingAdapter(string[] names)
            {
                this.names = names;
            }

            public override string this[int position] => names[position];

            public override int Count => names.Length;

            public override long GetItemId(int position) => position;

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                // A recycled row is reused when given. The layout must hold a TextView with the
                // platform's text1 id.
                var view = convertView ?? LayoutInflater.From(parent.Context).Inflate(Resource.Layout.dropdown_item, parent, false);
                view.FindViewById<TextView>(Android.Resource.Id.Text1).Text = names[position];
                return view;
            }
        }
    }
}
