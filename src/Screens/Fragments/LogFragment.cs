/*
 * Displays stored log entries newest first, with an options menu to clear or reload them.
 * OnCreateView builds the list and its adapter, and OnStart reloads from LogService each time the
 * fragment starts. UpdateVisibility swaps between the list and an empty-state text depending on
 * whether any entries exist.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Conference.Adapters;
using Conference.Helpers;
using Conference.Shared.Model;
using Conference.Shared.Services;

using DividerItemDecoration = Conference.Helpers.DividerItemDecoration;

namespace Conference.Screens.Fragments
{
	public class LogFragment : BaseFragment
	{
		private LogAdapter logAdapter;
		private RecyclerView logList;
		private TextView txtEmpty;

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// Without this, Android does not call OnCreateOptionsMenu for this fragment.
			this.HasOptionsMenu = true;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.fragment_log, container, false);

			logList = view.FindViewById<RecyclerView>(Resource.Id.logList);
			logList.AddItemDecoration(new DividerItemDecoration(Activity));

			logAdapter = new LogAdapter();
			var linearLayoutManager = new LinearLayoutManager(Activity);
			logList.SetLayoutManager(linearLayoutManager);
			logList.SetAdapter(logAdapter);
			txtEmpty = view.FindViewById<TextView>(Resource.Id.txtEmpty);

			return view;
		}

		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			// Skips inflating the menu when the fragment is not attached to an activity.
			if (!this.IsAdded)
			{
				return;
			}

			base.OnCreateOptionsMenu(menu, inflater);

			inflater.Inflate(Resource.Menu.fragment_log, menu);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Resource.Id.menuDelete:
					// The task goes to Forget instead of being awaited, so the menu callback
					// returns at once.
					DeleteAllAsync().Forget();
					return true;
				case Resource.Id.menuRefresh:
					LoadDataAsync().Forget();
					return true;
				default:
					return base.OnOptionsItemSelected(item);
			}
		}

		public override void OnStart()
		{
			base.OnStart();

			FragmentActivity?.SetSelected(Resource.String.menuLogs, MenuType.Log);

			LoadDataAsync().Forget();
		}

		private async Task LoadDataAsync()
		{
			// Sorted by DateUnix descending, and among entries with equal DateUnix by ID
			// descending.
			var items = (await LogService.GetItemsAsync()).OrderByDescending(x => x.DateUnix).ThenByDescending(x => x.ID).ToList();

			logAdapter.Items = items;

			// The await may finish after the view is gone, so the adapter is still filled but the
			// views are only changed while they exist.
			if (IsViewDestroyed)
			{
				return;
			}

			UpdateVisibility(items);
		}

		private async Task DeleteAllAsync()
		{
			await LogService.ClearTableAsync();
			logAdapter.Items = new List<Shared.Model.Log>();
			// Null is handled like an empty list, so the empty text is shown.
			UpdateVisibility(null);
		}

		private void UpdateVisibility(List<Shared.Model.Log> items)
		{
			if (items != null && items.Count > 0)
			{
				logList.Visibility = ViewStates.Visible;
				txtEmpty.Visibility = ViewStates.Gone;
			}
			else
			{
				logList.Visibility = ViewStates.Gone;
				txtEmpty.Visibility = ViewStates.Visible;
			}
		}
	}
}
