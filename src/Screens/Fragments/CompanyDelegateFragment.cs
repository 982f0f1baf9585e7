/*
 * Shows the attendees of one company in a list that narrows as the user types a search. The
 * company name and a position go into the argument bundle in NewInstance and are read back in
 * OnCreate. Each OnStart sets the screen title and fetches that company's people in the
 * background. The results go into the adapter and are filtered by the current search text, and
 * every later keystroke filters them again. After each filter, the empty-state text or the list is
 * shown, depending on the count.
 */
using System;
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using Android.Widget;
using Conference.Adapters;
using Conference.Helpers;
using Conference.Shared.Model;
using Conference.Shared.Services;
using Android.Support.V7.Widget;

namespace Conference.Screens.Fragments
{
	public class CompanyDelegateFragment : BaseFragment, Android.Widget.SearchView.IOnQueryTextListener
	{
		const string POSITION = "Position";
		const string COMPANY = "Company";
		DelegateService delegateService;
		DelegateAdapter delegateAdapter;
		RecyclerView.LayoutManager layoutManager;
		RecyclerView delegateList;
		TextView txtEmpty;

		int selectedIndex;
		string searchText;
		string companyName;

		/// <summary>
		/// The values go into the fragment's arguments rather than fields, so OnCreate can read
		/// them again when Android recreates the fragment.
		/// </summary>
		public static CompanyDelegateFragment NewInstance(string companyName, int position = 0)
		{
			var args = new Bundle();
			args.PutString(COMPANY, companyName);
			args.PutInt(POSITION, position);
			return new CompanyDelegateFragment { Arguments = args };
		}

        public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			HasOptionsMenu = true;

			// With no arguments, companyName stays null and selectedIndex stays 0.
			if (Arguments != null)
			{
				companyName = Arguments.GetString(COMPANY);
				selectedIndex = Arguments.GetInt(POSITION);
			}

			delegateService = new DelegateService(ConnectivityHelper);
			LogVisit(ModuleType.Delegate);
		}

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.list, container, false);
			txtEmpty = view.FindViewById<TextView>(Resource.Id.txt_empty);
			txtEmpty.Visibility = ViewStates.Gone;

			delegateList = view.FindViewById<RecyclerView>(Resource.Id.listView);
			delegateList.AddItemDecoration(new Conference.Helpers.DividerItemDecoration(Activity, null, 72));

			delegateAdapter = new DelegateAdapter();
			layoutManager = new LinearLayoutManager(Activity);
			delegateList.SetLayoutManager(layoutManager);
			delegateList.SetAdapter(delegateAdapter);

			return view;
		}

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			// Skips adding the search item while the fragment is not attached to an activity.
			if (!IsAdded)
				return;

			base.OnCreateOptionsMenu(menu, inflater);
			CreateSearchView(menu, Resource.String.search_menu_delegates, this);
		}

		void item_Click(object sender, EventArgs e)
		{
			// The clicked row view is mapped back to its adapter position, which then indexes the
			// adapter's Items.
			var position = delegateList.GetChildAdapterPosition((View)sender);
			var person = delegateAdapter.Items[position];
			FragmentActivity?.StartFragment(PersonDetailFragment.NewInstance(person.DelegateID));
		}

        public override void OnStart()
		{
			base.OnStart();

			FragmentActivity?.SetSelected($"Attendees from {companyName}", MenuType.Delegate);
			// Runs on every start, so the list is fetched again each time the user comes back to
			// this screen.
			LoadDataAsync().Forget();
		}

		public override void OnResume()
		{
			base.OnResume();

			// The handler is attached here and detached in OnPause, so repeated resumes never
			// attach it twice.
			delegateAdapter.OnItemClick += item_Click;

		}

		public override void OnPause()
		{
			base.OnPause();

			delegateAdapter.OnItemClick -= item_Click;
		}

		private async Task LoadDataAsync()
		{
			ProgressBarActivity?.ShowProgressBar();

			try
			{
				var people = await delegateService.GetPeopleAsync(false, companyName);
				// Items are replaced before FilterData, so any search text already typed is
				// applied to the new data.
				delegateAdapter.Items = people;
				FilterData();
			}
			catch (Exception ex)
			{
				ToastHelper.ShowError(Activity, ex);
			}
			finally
			{
				// Runs even when the fetch throws, so the progress bar never stays on screen.
				ProgressBarActivity?.HideProgressBar();
			}
		}

		public bool OnQueryTextChange(string newText)
		{
			searchText = newText;
			FilterData();
			return true;
		}

		public bool OnQueryTextSubmit(string query) => true;

		void FilterData()
		{
			delegateAdapter.FilterByKeyword(selectedIndex, searchText);
			// The count is read after filtering, so a search with no matches also shows the empty
			// text.
			UpdateVisibility(delegateAdapter.Items.Count);
		}

		void UpdateVisibility(int itemCount)
		{
			txtEmpty.Visibility = itemCount == 0 ? ViewStates.Visible : ViewStates.Gone;
			delegateList.Visibility = itemCount != 0 ? ViewStates.Visible : ViewStates.Gone;
		}
	}
}
