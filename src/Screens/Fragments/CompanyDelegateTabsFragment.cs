/*
 * Shows one company's people in two tabs. Each tab choice replaces the child fragment in the tab
 * content area with a CompanyDelegateFragment for that company and tab position. The chosen
 * position is kept in a field that outlives the view, so OnStart restores it on a recreated tab
 * bar.
 */
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;

namespace Conference.Screens.Fragments
{
    /// <summary>
    /// The attendees and the speakers of one company, one tab each, each a CompanyDelegateFragment.
    /// </summary>
    public class CompanyDelegateTabsFragment : BaseFragment
    {
        const string COMPANY = "Company";
        /// <summary>
        /// The order fixes the position passed to CompanyDelegateFragment: 0 for attendees, 1 for
        /// speakers.
        /// </summary>
        static readonly int[] tabTitles = { Resource.String.people_tab_attendees, Resource.String.people_tab_speakers };

        TabLayout tabLayout;
        string companyName;
        int selectedTab;

        public static CompanyDelegateTabsFragment NewInstance(string companyName)
        {
            var args = new Bundle();
            args.PutString(COMPANY, companyName);
            return new CompanyDelegateTabsFragment { Arguments = args };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            companyName = Arguments?.GetString(COMPANY);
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

            // The handler is attached after the tabs are added, so the first tab's automatic
            // selection fires nothing. When that tab is already the wanted one it must be shown
            // directly; otherwise selecting the wanted tab runs ShowTab through the handler.
            if (tabLayout.SelectedTabPosition != selectedTab)
                tabLayout.GetTabAt(selectedTab).Select();
            else
                ShowTab(selectedTab);
        }

        void ShowTab(int position)
        {
            selectedTab = position;
            ChildFragmentManager.BeginTransaction().Replace(Resource.Id.tabContent, CompanyDelegateFragment.NewInstance(companyName, position), null).Commit();
        }
    }
}
