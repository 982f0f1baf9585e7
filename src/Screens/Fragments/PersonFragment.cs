/*
 * Shows one people tab. At position 2 it lists company names; at any other position it lists
 * delegates. Both are filtered by the text in the toolbar search view. A caller pushes data in
 * through LoadData, which replaces both adapters' items and applies the current filter, and each
 * change in the search text filters again. Only one list is visible at a time, and an empty-result
 * label takes its place when nothing matches. Click handlers are attached while resumed and open
 * either a person detail screen or a company's delegates screen. The search text is kept in the
 * saved state across recreation.
 */
using System;
using System.Collections.Generic;

using Android.OS;
using Android.Views;
using Android.Widget;

using Conference.Adapters;
using Conference.Helpers;
using Conference.Screens.Activities;
using Conference.Shared.Model;

using Delegate = Conference.Shared.Model.Delegate;

namespace Conference.Screens.Fragments
{
    public class PersonFragment : BaseFragment, SearchView.IOnQueryTextListener
    {
        private const string POSITION = "Position";
        private const string SEARCH_TEXT = "SearchText";

        private DelegateAdapter delegateAdapter;
        private CompanyAdapter companyAdapter;
        private Android.Support.V7.Widget.RecyclerView delegateList, companyList;
        private TextView txtEmpty;

        /// <summary>
        /// The tab position from the arguments. The value 2 selects the company list; any other
        /// value is handed to the delegate filter.
        /// </summary>
        private int selectedIndex;
        private string searchText;

        public static PersonFragment NewInstance(int position)
        {
            var fragment = new PersonFragment();

            var bundle = new Bundle();
            bundle.PutInt(POSITION, position);
            fragment.Arguments = bundle;

            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            HasOptionsMenu = true;

            LogVisit(ModuleType.Delegate);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            if (Arguments != null)
            {
                // Read here, before the adapters exist. FilterData depends on it.
                selectedIndex = Arguments.GetInt(POSITION);
            }

            var view = inflater.Inflate(Resource.Layout.fragment_person_list, container, false);

            this.txtEmpty = view.FindViewById<TextView>(Resource.Id.txtEmpty);
            this.txtEmpty.Visibility = ViewStates.Gone;

            this.delegateList = view.FindViewById<Android.Support.V7.Widget.RecyclerView>(Resource.Id.recyclerDelegates);
            this.delegateList.AddItemDecoration(new DividerItemDecoration(Activity, null, 72));
            this.delegateAdapter = new DelegateAdapter();
            Android.Support.V7.Widget.RecyclerView.LayoutManager delegateLayoutManager = new Android.Support.V7.Widget.LinearLayoutManager(Activity);
            this.delegateList.SetLayoutManager(delegateLayoutManager);
            this.delegateList.SetAdapter(delegateAdapter);

            this.companyList = view.FindViewById<Android.Support.V7.Widget.RecyclerView>(Resource.Id.recyclerCompanies);
            this.companyList.AddItemDecoration(new DividerItemDecoration(Activity));
            // Hidden until FilterData decides which list to show.
            this.companyList.Visibility = ViewStates.Gone;

            this.companyAdapter = new CompanyAdapter();
            Android.Support.V7.Widget.RecyclerView.LayoutManager companyLayoutManager = new Android.Support.V7.Widget.LinearLayoutManager(Activity);
            this.companyList.SetLayoutManager(companyLayoutManager);
            this.companyList.SetAdapter(this.companyAdapter);

            return view;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            if (savedInstanceState != null)
            {
                // The restored text is passed to CreateSearchView when the menu is built, so the
                // search box and the filter resume with it.
                this.searchText = savedInstanceState.GetString(SEARCH_TEXT);
            }
        }

        public override void OnResume()
        {
            base.OnResume();

            // Subscribing here and unsubscribing in OnPause keeps exactly one handler per adapter.
            // Without the removal, each resume would add another, and a tap would open the screen
            // several times.
            this.delegateAdapter.OnItemClick += delegate_Click;
            this.companyAdapter.OnItemClick += company_Click;
        }

        public override void OnPause()
        {
            base.OnPause();

            this.delegateAdapter.OnItemClick -= delegate_Click;
            this.companyAdapter.OnItemClick -= company_Click;
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            // The value may be null if no search has been typed. GetString then gives null back on
            // restore.
            outState.PutString(SEARCH_TEXT, this.searchText);
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            if (!IsAdded)
            {
                return;
            }

            base.OnCreateOptionsMenu(menu, inflater);

            // The search view and the peers item are added only while the menu is empty, so a
            // repeated call does not add a second one.
            if (menu.Size() == 0)
            {
                CreateSearchView(menu, Resource.String.search_menu_delegates, this, searchText);
                inflater.Inflate(Resource.Menu.people, menu);
            }
        }

        /// <summary>The peers, every attendee searched through the search index, open from People.</summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId != Resource.Id.menu_peer)
                return base.OnOptionsItemSelected(item);
            // Only the peer item is handled here. Every other item falls through to the base
            // class.
            FragmentActivity?.StartFragment(new PeerFragment());
            return true;
        }

        void delegate_Click(object sender, EventArgs e)
        {
            // The sender is the tapped row view, which is mapped back to its adapter position to
            // pick the item.
            int position = this.delegateList.GetChildAdapterPosition((View)sender);
            Delegate del = this.delegateAdapter.Items[position];

            FragmentActivity?.StartFragment(PersonDetailFragment.NewInstance(del.DelegateID), null, false, null, true, false, null);
        }

        void company_Click(object sender, EventArgs e)
        {
            int position = this.companyList.GetChildAdapterPosition((View)sender);
            string company = this.companyAdapter.Items[position];

            FragmentActivity?.StartFragment(CompanyDelegateTabsFragment.NewInstance(company), null, false, null, true, false, null);
        }

        /// <summary>
        /// Needs the adapters from OnCreateView. Any exception, including a call made before the
        /// view exists, is caught and shown as a toast.
        /// </summary>
        public void LoadData(List<Delegate> delegates, List<string> companies)
        {
            try
            {
                this.delegateAdapter.Items = delegates;
                this.companyAdapter.Items = companies;

                FilterData();
            }
            catch (Exception ex)
            {
                ToastHelper.ShowError(Activity, ex);
            }
        }

        public bool OnQueryTextChange(string newText)
        {
            this.searchText = newText;

            // Filters on every keystroke, not only on submit.
            FilterData();
            return true;
        }

        public bool OnQueryTextSubmit(string query)
        {
            // Submitting adds nothing beyond the live filtering. Returning true reports the event
            // as handled.
            return true;
        }

        private void FilterData()
        {
            // For example, position 2 filters companies and uses the empty_delegates text.
            // Positions 0 or 1 pass the index on to the delegate filter and use
            // empty_search_delegates.
            if (this.selectedIndex == 2)
            {
                this.companyAdapter.FilterByKeyword(this.searchText);
                // The count read from Items after filtering decides whether the list or the empty
                // label is shown.
                UpdateVisibility(true, this.companyAdapter.Items.Count, this.Resources.GetString(Resource.String.empty_delegates));
            }
            else
            {
                this.delegateAdapter.FilterByKeyword(this.selectedIndex, this.searchText);
                UpdateVisibility(false, this.delegateAdapter.Items.Count, this.Resources.GetString(Resource.String.empty_search_delegates));
            }
        }

        private void UpdateVisibility(bool showCompany, int itemCount, string emptyText)
        {
            this.txtEmpty.Text = emptyText;
            // For example, 0 matches shows the label and hides the list, while 3 matches hides the
            // label and shows the list.
            this.txtEmpty.Visibility = itemCount == 0 ? ViewStates.Visible : ViewStates.Gone;

            if (showCompany)
            {
                // The other list is always hidden, so the two never show together.
                this.delegateList.Visibility = ViewStates.Gone;
                this.companyList.Visibility = itemCount == 0 ? ViewStates.Gone : ViewStates.Visible;
            }
            else
            {
                this.companyList.Visibility = ViewStates.Gone;
                this.delegateList.Visibility = itemCount == 0 ? ViewStates.Gone : ViewStates.Visible;
            }
        }
    }
}
