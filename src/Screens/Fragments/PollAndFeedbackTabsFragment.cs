/*
 * Hosts a presentation's three tab pages under one tab bar, keeping the presentation's ID, title
 * and panel flag and the starting tab from the arguments. Choosing a tab replaces the child
 * fragment in the tab content area. The first tab gets a question list, and the others get a
 * poll-and-feedback page told its own position. The selected position lives in a field, so a
 * restarted fragment reopens the same page.
 */
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;

namespace Conference.Screens.Fragments
{
    /// <summary>
    /// The questions, the poll and the feedback form of one presentation, one tab each; the
    /// position given picks the tab shown first (0 questions, 1 poll, 2 feedback).
    /// </summary>
    public class PollAndFeedbackTabsFragment : BaseFragment
    {
        const string PRESENTATION_ID = "PresentationID";
        const string PRESENTATION_TITLE = "PresentationTitle";
        const string PRESENTATION_ISPANEL = "PresentationIsPanel";
        const string POSITION = "Position";

        static readonly int[] tabTitles = { Resource.String.lbl_questions, Resource.String.tab_poll, Resource.String.tab_feedback };

        int presentationID;
        string presentationTitle;
        bool isPanel;
        int selectedTab;

        TabLayout tabLayout;

        public static PollAndFeedbackTabsFragment NewInstance(int presentationID, string presentationTitle, bool isPanel, int position)
        {
            var bundle = new Bundle();
            bundle.PutInt(PRESENTATION_ID, presentationID);
            bundle.PutString(PRESENTATION_TITLE, presentationTitle);
            bundle.PutBoolean(PRESENTATION_ISPANEL, isPanel);
            bundle.PutInt(POSITION, position);

            return new PollAndFeedbackTabsFragment { Arguments = bundle };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Without arguments the fields keep their defaults: presentation 0, no title, not a
            // panel, first tab.
            if (Arguments != null)
            {
                presentationID = Arguments.GetInt(PRESENTATION_ID);
                presentationTitle = Arguments.GetString(PRESENTATION_TITLE);
                isPanel = Arguments.GetBoolean(PRESENTATION_ISPANEL);
                // The requested tab is applied in OnStart, once the tab bar exists.
                selectedTab = Arguments.GetInt(POSITION);
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_poll_and_feedback_tabs, container, false);

            tabLayout = view.FindViewById<TabLayout>(Resource.Id.pollTabs);
            foreach (var title in tabTitles)
                tabLayout.AddTab(tabLayout.NewTab().SetText(GetString(title)));
            // Attached after the tabs are added, so the first tab's automatic selection does not
            // trigger ShowTab.
            tabLayout.TabSelected += (sender, e) => ShowTab(e.Tab.Position);

            return view;
        }

        public override void OnStart()
        {
            base.OnStart();

            // Coming back to the screen shows the tab that was open when it was left.
            if (tabLayout.SelectedTabPosition != selectedTab)
                tabLayout.GetTabAt(selectedTab).Select();
            else
                ShowTab(selectedTab);
        }

        /// <summary>
        /// Called both by the tab handler and directly from OnStart when the wanted tab is already
        /// selected, since selecting an already selected tab does not raise TabSelected.
        /// </summary>
        void ShowTab(int position)
        {
            selectedTab = position;

            Android.Support.V4.App.Fragment page;
            // Position 0 is the question list, which also needs the panel flag. Positions 1 and 2
            // both go to PollAndFeedbackFragment, which receives the position instead of the panel
            // flag.
            if (position == 0)
                page = QuestionListFragment.NewInstance(presentationID, presentationTitle, isPanel);
            else
                page = PollAndFeedbackFragment.NewInstance(position, presentationID, presentationTitle);

            ChildFragmentManager.BeginTransaction().Replace(Resource.Id.pollTabContent, page, null).Commit();
        }
    }
}
