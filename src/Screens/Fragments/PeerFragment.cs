/*
 * Shows the list of people in a RecyclerView and narrows it by keyword as the user types into a
 * search view in the options menu. OnCreate makes the service and one adapter for the fragment's
 * lifetime, and OnCreateView attaches that adapter to each newly inflated list. OnStart starts a
 * fire-and-forget load that replaces the adapter's items, and the item-click subscription is added
 * in OnResume and removed in OnPause.
 */
using System;
using Android.Support.V7.Widget;
using Android.Views;
using Conference.Adapters;
using Conference.Helpers;
using Conference.Shared.Services;
using Android.OS;
using System.Threading.Tasks;
using Android.Widget;

namespace Conference.Screens.Fragments
{
    public class PeerFragment : BaseFragment, Android.Widget.SearchView.IOnQueryTextListener
    {
        private DelegateService delegateService;
        private PeerAdapter peerAdapter;
        RecyclerView delegateList;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Needed so the framework calls OnCreateOptionsMenu, which adds the search view.
            this.HasOptionsMenu = true;
            this.delegateService = new DelegateService(this.ConnectivityHelper);
            this.peerAdapter = new PeerAdapter();
        }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_peer, container, false);
            this.delegateList = view.FindViewById<RecyclerView>(Resource.Id.delegate_list);
            this.delegateList.AddItemDecoration(new DividerItemDecoration(this.Activity));
            var layoutManager = new LinearLayoutManager(this.Activity);
            this.delegateList.SetLayoutManager(layoutManager);
            this.delegateList.SetAdapter(this.peerAdapter);
            return view;
        }

        #region SlideMenu      
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            // Skips menu work when the fragment is not attached to an activity.
            if (!this.IsAdded) return;
            base.OnCreateOptionsMenu(menu, inflater);
            this.CreateSearchView(menu, Resource.String.msg_search_hint, this);
        }
        #endregion

        private void delegateList_ItemClick(object sender, EventArgs args)
        {
        }

        public override void OnStart()
        {
            base.OnStart();
            this.FragmentActivity?.SetSelected(Resource.String.msg_peer, MenuType.Delegate);
            // Reloads on every start without awaiting; LoadDataAsync logs and toasts its own
            // errors.
            this.LoadDataAsync().Forget();
        }

        public override void OnResume()
        {
            base.OnResume();
            this.peerAdapter.OnItemClick += delegateList_ItemClick;
        }

        public override void OnPause()
        {
            base.OnPause();
            this.peerAdapter.OnItemClick -= delegateList_ItemClick;
        }

        private async Task LoadDataAsync()
        {
            this.ProgressBarActivity?.ShowProgressBar();
            try
            {
                var delegates = await this.delegateService.GetPeopleAsync(false);
                // Assigned only after a successful fetch, so on failure the previous items stay
                // shown.
                this.peerAdapter.Items = delegates;
            }
            catch (Exception ex)
            {
                LogService.Error(this, ex);
                ToastHelper.ShowError(this.Activity, ex);
            }
            finally
            {
                // In finally so the progress bar is hidden after both success and failure.
                this.ProgressBarActivity?.HideProgressBar();
            }
        }

        public bool OnQueryTextChange(string newText)
        {
            // Filters on each change of the search text, so submit has nothing left to do and just
            // reports the query as handled.
            this.peerAdapter.FilterByKeyword(newText);
            return true;
        }

        public bool OnQueryTextSubmit(string query)
        {
            return true;
        }
    }
}
