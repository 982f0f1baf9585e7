/*
 * Lists conference delegates by industry and lets the user narrow the list through the toolbar
 * search view. Typed text filters an autocomplete list of industries; picking one puts its title
 * into the search view and filters the delegates to that industry. With nothing picked, delegates
 * are filtered by the industries the current user is interested in. OnStart reloads everything,
 * and after each change UpdateVisibility picks which of the delegate list, the autocomplete list
 * or the empty text is shown. The userTyping flag lets text the code writes into the search view
 * be told apart from text the user types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Views;
using Android.Widget;
using Conference.Adapters;
using Conference.Helpers;
using Conference.Services;
using Conference.Shared.Model;
using Conference.Shared.Services;
using Conference.Shared.ViewModel;
using static Android.Widget.SearchView;
using RecyclerView = Android.Support.V7.Widget.RecyclerView;
using LinearLayoutManager = Android.Support.V7.Widget.LinearLayoutManager;

namespace Conference.Screens.Fragments
{
    public class IndustryFragment : BaseFragment, IOnQueryTextListener
    {
        DelegateService delegateService;

        DelegateIndustryService delegateIndustryService;

        IndustryAdapter industryAdapter;

        IndustryAutocompleteAdapter autocompleteAdapter;

        RecyclerView industryList;

        RecyclerView autocompleteList;

        TextView txtEmpty;

        IMenuItem searchMenuItem;

        /// <summary>
        /// The keyword the user typed; it is cleared whenever the search view shows a chosen
        /// industry title, so UpdateVisibility then treats the search as empty.
        /// </summary>
        string searchText = "";

        /// <summary>
        /// False only between SetSearchViewText writing a title and the OnQueryTextChange call that
        /// the write raises.
        /// </summary>
        bool userTyping = true;

        /// <summary>
        /// Null until a load finds the current user, and left unchanged by a load that does not
        /// find one.
        /// </summary>
        public List<int> userImInterestedIn;

        /// <summary>
        /// When set, this overrides the user's interests in FilterData; it is cleared when the
        /// search text becomes empty.
        /// </summary>
        Industry selectedIndustry;

        public override void OnCreate(Bundle savedInstanceState) {
            base.OnCreate(savedInstanceState);
                       
            // Needed so that OnCreateOptionsMenu is called and the search view gets created.
            HasOptionsMenu = true;
            delegateService = new DelegateService(ConnectivityHelper);
            delegateIndustryService = new DelegateIndustryService();
            LogVisit(ModuleType.Meetme);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {
            var view = inflater.Inflate(Resource.Layout.Layout_IndustryFragment, container, false);

            txtEmpty = view.FindViewById<TextView>(Resource.Id.txtEmpty);

            industryList = view.FindViewById<RecyclerView>(Resource.Id.f_pp_recyclerView);
            industryList.AddItemDecoration(new DividerItemDecoration(this.Activity, null, 72));
            // Both lists start hidden until data is loaded and UpdateVisibility runs.
            industryList.Visibility = ViewStates.Gone;
            // The second callback lets the adapter select an industry by ID through
            // SetSearchViewText.
            industryAdapter = new IndustryAdapter(Activity, delegate_Click, SetSearchViewText);
            RecyclerView.LayoutManager industryLayoutManager = new LinearLayoutManager(this.Activity);
            industryList.SetLayoutManager(industryLayoutManager);
            industryList.SetAdapter(industryAdapter);

            autocompleteList = view.FindViewById<RecyclerView>(Resource.Id.IndustryAutocompleteRecyclerView);
            autocompleteList.AddItemDecoration(new DividerItemDecoration(Activity, null, 16));
            autocompleteList.Visibility = ViewStates.Gone;
            autocompleteAdapter = new IndustryAutocompleteAdapter(Activity, autocomplete_Click);
            RecyclerView.LayoutManager autocompleteLayoutManager = new LinearLayoutManager(this.Activity);
            autocompleteList.SetLayoutManager(autocompleteLayoutManager);
            autocompleteList.SetAdapter(autocompleteAdapter);

            return view;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) {
            if (!IsAdded) {
                return;
            }
            base.OnCreateOptionsMenu(menu, inflater);
            // The search item is only added to an empty menu, so an item already in the menu is
            // never added twice.
            if (menu.Size() == 0) {
                searchMenuItem = CreateSearchView(menu, Resource.String.Menu_Search, this);
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item) {
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// The tapped row's position indexes the adapter's Items to find the delegate, whose detail
        /// screen is started through the host activity; nothing happens when no host is attached.
        /// </summary>
        void delegate_Click(object sender, EventArgs e) {
            var position = industryList.GetChildPosition((View)sender);
            var industry = industryAdapter.Items[position];
            var delegateItem = industry.Delegate;

            FragmentActivity?.StartFragment(PersonDetailFragment.NewInstance(delegateItem.DelegateID));
        }

        void autocomplete_Click(object sender, EventArgs e) {
            var position = autocompleteList.GetChildPosition((View)sender);
            var item = autocompleteAdapter.Items[position];
            industry_Click(item.IndustryID);
        }

        /// <summary>
        /// selectedIndustry must be set before SetSearchViewText reads its Title, and filtering
        /// must come before UpdateVisibility, which reads the adapters' item counts.
        /// </summary>
        void industry_Click(int industryID) {
            this.selectedIndustry = autocompleteAdapter.GetIndustryByID(industryID);
            SetSearchViewText();
            FilterData();
            UpdateVisibility();
        }

        /// <summary>
        /// Shows the title of the selected industry in the search view without treating it as typed search text.
        /// </summary>
        void SetSearchViewText(int? industryID = null) {
            if (industryID != null) {
                this.selectedIndustry = autocompleteAdapter.GetIndustryByID(industryID.Value);
            }
            // The inner edit text is found by the platform ID search_src_text; other action view
            // types are left untouched.
            if (searchMenuItem.ActionView is global::Android.Widget.SearchView) {
                var searchView = (global::Android.Widget.SearchView)searchMenuItem.ActionView;
                int id = searchView.Context.Resources.GetIdentifier("android:id/search_src_text", null, null);
                var searchEditText = searchView.FindViewById<TextView>(id);
                // Setting the text below raises OnQueryTextChange, which sees this flag cleared,
                // skips filtering and sets the flag back; the same text raises nothing, so the
                // flag stays set.
                userTyping = searchEditText.Text == selectedIndustry.Title;
                searchEditText.Text = selectedIndustry.Title;
                searchText = "";
            }
        }

        /// <summary>
        /// The drawer selection and title are set again on every start, and the data is reloaded
        /// each time without waiting.
        /// </summary>
        public override void OnStart() {
            base.OnStart();
            FragmentActivity?.SetSelected(Resource.String.menu_networking, MenuType.NetworkOpportunity);
            LoadDataAsync().Forget();
        }

        async System.Threading.Tasks.Task LoadDataAsync() {
            ProgressBarActivity?.ShowProgressBar();
            try {
                var data = await delegateService.GetPeopleAsync_WithIndustries();
                // The first entry flagged as the current user, if any, supplies the interest
                // filter.
                var user = data.Where(x => x.Delegate.IsCurrentUser).FirstOrDefault();
                var industries = await delegateIndustryService.IndustryRepo.GetItemsAsync();

                if (user != null) {
                    var userIndustries = await delegateIndustryService.GetDelegateIndustries(user.Delegate.DelegateID, Shared.Model.DelegateIndustryType.IamInterestedIn);
                    userImInterestedIn = userIndustries.Select(x => x.IndustryID).ToList();
                    // The current user is removed from the list, so they never see themselves
                    // among the results.
                    data.Remove(user);
                }

                industryAdapter.Items = data;
                autocompleteAdapter.Items = industries;

                FilterData();
                UpdateVisibility();
            } catch (Exception ex) {
                ToastHelper.ShowError(Activity, ex);
            } finally {
                // Runs on success and on failure, so the progress bar never stays on after an
                // error has been shown as a toast.
                ProgressBarActivity?.HideProgressBar();
            }
        }

        /// <summary>
        /// Returning true marks the change as handled. Typing "fin" filters the autocomplete list;
        /// clearing the text also drops any chosen industry and goes back to filtering by the
        /// user's interests.
        /// </summary>
        public bool OnQueryTextChange(string newText) {
            if (userTyping) {
                searchText = newText;
                FilterTags();

                if (string.IsNullOrEmpty(searchText)) {
                    this.selectedIndustry = null;
                    FilterData();
                }

                UpdateVisibility();
            } else {
                // This change came from SetSearchViewText, so nothing is filtered; the flag is
                // re-armed for the next keystroke.
                searchText = "";
                userTyping = true;
            }

            return true;
        }

        /// <summary>
        /// Submitting is consumed and does nothing; an industry is only applied by picking it from
        /// the autocomplete list.
        /// </summary>
        public bool OnQueryTextSubmit(string query) {
            return true;
        }

        /// <summary>
        /// Filters data by industry chosen in autocomplete textview
        /// Or, if there is no choice, filter by industries user is interested in (hashtags)
        /// </summary>
        void FilterData() {
            // A chosen industry takes priority over the user's interests.
            if (selectedIndustry != null) {
                industryAdapter.FilterByIndustry(selectedIndustry.IndustryID);
            } else {
                industryAdapter.FilterByIndustries(userImInterestedIn);
            }
        }

        void FilterTags() {
            autocompleteAdapter.FilterByKeyword(searchText);
        }

        /// <summary>
        /// The visibility of the industry and autocomplete list essentially depends on if there is an entry in the searchview and if the items in the lists are empty.
        /// </summary>
        public void UpdateVisibility() {
            // Example: no delegates and search "fin" shows the autocomplete list; delegates
            // present with no search text shows the delegate list; delegates present with search
            // "fin" shows the delegate list only if no industry is in the autocomplete list.
            if (industryAdapter.Items.Count == 0) {
                industryList.Visibility = ViewStates.Gone;

                if (string.IsNullOrEmpty(searchText)) {
                    txtEmpty.Visibility = ViewStates.Visible;
                    autocompleteList.Visibility = ViewStates.Gone;
                } else {
                    txtEmpty.Visibility = ViewStates.Gone;
                    autocompleteList.Visibility = ViewStates.Visible;
                }
            } else {
                txtEmpty.Visibility = ViewStates.Gone;
                
                if (string.IsNullOrEmpty(searchText) || autocompleteAdapter.Items.Count == 0) {
                    industryList.Visibility = ViewStates.Visible;
                    autocompleteList.Visibility = ViewStates.Gone;
                } else {
                    industryList.Visibility = ViewStates.Gone;
                    autocompleteList.Visibility = ViewStates.Visible;
                }
            }
        }
    }
}
