/*
 * Lists sponsors, or media partners when the isMedia flag is set, using two recycler views of
 * which ChangeSort shows only one: a category list and a sponsor list. The position argument picks
 * the starting view, with 0 for categories and 1 for sponsors, while media mode always shows
 * sponsors. Tapping a category or submitting a search filters the sponsor adapter and switches to
 * the sponsor list. The clear menu item resets the filter and goes back to the starting view. The
 * search text is kept in the saved instance state so the search box can be refilled after the
 * fragment is recreated.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Conference.Adapters;
using Conference.Helpers;
using Conference.Shared.Model;
using Conference.Shared.Services;

namespace Conference.Screens.Fragments
{
	public class SponsorListFragment : BaseFragment, SearchView.IOnQueryTextListener
	{
		/// <summary>
		/// Keys shared by the arguments bundle and the saved-state bundle.
		/// </summary>
		const string POSITION = "Position";
		const string IS_MEDIA = "IsMedia";
		const string SEARCH_TEXT = "SearchText";
		/// <summary>
		/// Starting view passed to ChangeSort: 0 shows categories, 1 shows the sponsor list.
		/// </summary>
		int position;
		bool isMedia;
		string searchText;
		SponsorService sponsorService;


        RecyclerView categoryList;
		RecyclerView sponsorList;
		SponsorCategoryAdapter sponsorCategoryAdapter;
		SponsorAdapter sponsorAdapter;

		/// <summary>
		/// The values go into Arguments so the system can restore them when it recreates the
		/// fragment.
		/// </summary>
		public static SponsorListFragment NewInstance(int position, bool isMedia)
		{
			SponsorListFragment fragment = new SponsorListFragment();
			var args = new Bundle();
			args.PutInt(POSITION, position);
			args.PutBoolean(IS_MEDIA, isMedia);
			fragment.Arguments = args;
			return fragment;
		}

		public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            HasOptionsMenu = true;

            // Without arguments, position stays 0 and isMedia false, so the category list is shown
            // first.
            if (Arguments != null)
            {
                this.position = Arguments.GetInt(POSITION);
                this.isMedia = Arguments.GetBoolean(IS_MEDIA);
            }

            sponsorService = new SponsorService(ConnectivityHelper);
            sponsorCategoryAdapter = new SponsorCategoryAdapter();
            sponsorAdapter = new SponsorAdapter();

            base.LogVisit(ModuleType.Sponsor);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_sponsor_list, container, false);

            categoryList = view.FindViewById<RecyclerView>(Resource.Id.categoryList);
            sponsorList = view.FindViewById<RecyclerView>(Resource.Id.sponsorList);

			categoryList.SetLayoutManager(new LinearLayoutManager(Activity));
			categoryList.SetAdapter(sponsorCategoryAdapter);

            sponsorList.SetLayoutManager(new LinearLayoutManager(Activity));
			sponsorList.SetAdapter(sponsorAdapter);

			// Applied before any data arrives, so the chosen list is visible while it is still
			// empty.
			ChangeSort(position);

			return view;
		}

		public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            if (savedInstanceState != null)
            {
                // The restored text is later passed to CreateSearchView in OnCreateOptionsMenu.
                searchText = savedInstanceState.GetString(SEARCH_TEXT);
            }
		}

		public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            outState.PutString(SEARCH_TEXT, searchText);
        }

		public override void OnStart()
		{
			base.OnStart();
			if (isMedia)
			{
				FragmentActivity?.SetSelected(GetString(Resource.String.title_page_media), MenuType.Media);
			}
			else
			{
				FragmentActivity?.SetSelected(GetString(Resource.String.title_page_sponsors), MenuType.Sponsor);
			}

			// Reloads categories and sponsors on every start, not only the first time.
			LoadDataAsync().Forget();
		}

		public override void OnResume()
		{
			base.OnResume();

            // Subscribed here and removed in OnPause so each handler is attached at most once
            // while resumed.
            sponsorAdapter.OnItemClick += sponsorList_ItemClick;
            sponsorCategoryAdapter.OnItemClick += categoryList_ItemClick;
        }

		public override void OnPause()
		{
			base.OnPause();

			sponsorAdapter.OnItemClick -= sponsorList_ItemClick;
			sponsorCategoryAdapter.OnItemClick -= categoryList_ItemClick;

		}

		void sponsorList_ItemClick(object sender, EventArgs e)
		{
			int itemPosition = sponsorList.GetChildAdapterPosition((View)sender);
			var sponsor = sponsorAdapter.Items[itemPosition];

			var sponsorFragment = SponsorFragment.NewInstance(sponsor.SponsorID);

			FragmentActivity?.StartFragment(sponsorFragment);
		}

        void categoryList_ItemClick(object sender, EventArgs e)
        {
			int itemPosition = categoryList.GetChildAdapterPosition((View)sender);
			var category = sponsorCategoryAdapter.Items[itemPosition];
			// Narrows the sponsors to the tapped category, then ChangeSort(1) replaces the
			// category list with the filtered sponsor list.
			sponsorAdapter.FilterByCategory(category.SponsorCategoryID);
			ChangeSort(1);
        }

		async Task LoadDataAsync()
		{
			ProgressBarActivity?.ShowProgressBar();

			try
			{
				var categories = await sponsorService.SponsorCategoryRepo.GetItemsAsync();
				// Categories appear in ascending RecordOrder.
				var sponsorCategories = categories.OrderBy(x => x.RecordOrder).ToList();

				var sponsors = await sponsorService.GetSponsorsAsync(isMedia);

				// Both adapters are assigned only after both fetches succeed, so a failure in
				// either leaves both unchanged.
				sponsorCategoryAdapter.Items = sponsorCategories;
				sponsorAdapter.Items = sponsors;

			}
			catch (Exception ex)
			{
				ToastHelper.ShowError(Activity, ex);
				LogService.Error(this, ex);
			}
			finally
			{
				ProgressBarActivity?.HideProgressBar();
			}
		}

		void ChangeSort(int sortBy)
		{
			// Media mode overrides sortBy. For example, ChangeSort(0) with isMedia true still
			// shows the sponsor list. Any value other than 0 or 1 leaves visibility as it was when
			// isMedia is false.
			if (sortBy == 1 || isMedia)
			{
				categoryList.Visibility = ViewStates.Gone;
				sponsorList.Visibility = ViewStates.Visible;
			}
			else if (sortBy == 0)
			{
				categoryList.Visibility = ViewStates.Visible;
				sponsorList.Visibility = ViewStates.Gone;
			}
		}

		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			// Skips building the menu when the fragment is not attached to an activity.
			if (!IsAdded) return;

			base.OnCreateOptionsMenu(menu, inflater);
			CreateSearchView(menu, Resource.String.Menu_Search, this, searchText);
			inflater.Inflate(Resource.Menu.filter_menu, menu);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
            // menu_clear is expected to come from filter_menu, which is inflated in
            // OnCreateOptionsMenu.
            if (item.ItemId == Resource.Id.menu_clear)
			{
				HandleClearFilter();

				return true;
			}

			return base.OnOptionsItemSelected(item);
		}

		void HandleClearFilter()
		{
			sponsorAdapter.ResetFilter();
			// Returns to the starting view chosen by the position argument, not to whichever list
			// was last shown.
			ChangeSort(position);
		}

		public bool OnQueryTextChange(string newText)
		{
			// Stored so OnSaveInstanceState can keep it. The sponsors are filtered by title on
			// every keystroke.
			searchText = newText;
			sponsorAdapter.FilterByTitle(newText);
			return true;
		}

		public bool OnQueryTextSubmit(string query)
		{
			// Filtering has already happened in OnQueryTextChange, so submitting only makes sure
			// the filtered sponsor list is visible. Returning true marks the event as handled.
			ChangeSort(1);
			return true;
		}
	}
}
