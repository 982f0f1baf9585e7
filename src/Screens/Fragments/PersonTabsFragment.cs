/*
 * Shows the people screen as three tabs over one shared data set. LoadDataAsync fetches all
 * delegates on each start and derives the company list, and ShowTab creates a fresh PersonFragment
 * for the chosen position. Whichever of the two finishes last hands the data to the current tab:
 * ShowTab when the data is already loaded, LoadDataAsync when a tab is already shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;
using Conference.Helpers;
using Conference.Shared.Services;

using Delegate = Conference.Shared.Model.Delegate;

namespace Conference.Screens.Fragments
{
    /// <summary>
    /// Attendees, speakers and companies, one tab each; the tab shows a PersonFragment with that
    /// position and hands it the loaded people.
    /// </summary>
    public class PersonTabsFragment : BaseFragment
    {
        static readonly int[] tabTitles = { Resource.String.people_tab_attendees, Resource.String.people_tab_speakers, Resource.String.people_tab_companies };

        DelegateService delegateService;
        TabLayout tabLayout;
        /// <summary>
        /// The tab fragment now shown; LoadDataAsync feeds it when the data arrives.
        /// </summary>
        PersonFragment current;
        int selectedTab;

        List<Delegate> delegates;
        List<string> companies;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            delegateService = new DelegateService(ConnectivityHelper);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_person_tabs, container, false);
            tabLayout = view.FindViewById<TabLayout>(Resource.Id.tabLayout);
            foreach (var title in tabTitles)
                tabLayout.AddTab(tabLayout.NewTab().SetText(GetString(title)));
            tabLayout.TabSelected += (sender, e) => ShowTab(e.Tab.Position);
            return view;
        }

        public override void OnStart()
        {
            base.OnStart();
            FragmentActivity?.SetSelected(Resource.String.menu_people, MenuType.Delegate);

            // The handler is attached after the tabs are added, so the initial selection of the
            // first tab runs nothing, and the tab is shown directly when it is already the
            // selected one.
            if (tabLayout.SelectedTabPosition != selectedTab)
                tabLayout.GetTabAt(selectedTab).Select();
            else
                ShowTab(selectedTab);

            LoadDataAsync().Forget();
        }

        void ShowTab(int position)
        {
            selectedTab = position;
            current = PersonFragment.NewInstance(position);
            ChildFragmentManager.BeginTransaction().Replace(Resource.Id.tabContent, current, null).Commit();
            // Running the transaction now creates the new fragment's view before LoadData is
            // called on it.
            ChildFragmentManager.ExecutePendingTransactions();
            if (delegates != null)
                current.LoadData(delegates, companies);
        }

        async Task LoadDataAsync()
        {
            ProgressBarActivity?.ShowProgressBar();
            try
            {
                delegates = await delegateService.GetPeopleAsync();
                // Companies are the distinct non-blank company names in order; for example B,
                // blank, A, B gives A, B.
                companies = delegates.Select(x => x.CompanyName).Where(x => !string.IsNullOrWhiteSpace(x)).Distinct().OrderBy(x => x).ToList();

                // The guard skips the handoff when the screen's view or the tab's view is gone; a
                // later ShowTab still uses the stored lists.
                if (!IsViewDestroyed && current?.View != null)
                    current.LoadData(delegates, companies);
            }
            catch (Exception ex)
            {
                ToastHelper.ShowError(Activity, ex);
            }
            finally
            {
                ProgressBarActivity?.HideProgressBar();
            }
        }
    }
}
