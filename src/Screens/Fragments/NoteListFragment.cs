/*
 * Shows the user's notes in a list, or an empty-state panel when there are none, and opens a note
 * screen when a row or the floating action button is tapped. One adapter instance is created per
 * fragment and attached to each newly inflated view. Notes are fetched again from the note
 * service's repository each time the fragment starts. The row-click handler is subscribed in
 * OnResume and removed in OnPause, so it is active only while the fragment is in the foreground.
 */
using System;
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
using FFImageLoading.Views;
using FFImageLoading;

namespace Conference.Screens.Fragments
{
    public class NoteListFragment : BaseFragment
    {
        NoteService noteService;
        NoteAdapter noteAdapter;

        RecyclerView noteList;
        LinearLayout emptyView;

        // Header
        ImageViewAsync imageDocument;


        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            HasOptionsMenu = true;

            // The service is built from the connectivity helper supplied by the base fragment.
            noteService = new NoteService(ConnectivityHelper);

            // Created once here rather than in OnCreateView, so the same adapter and its items are
            // reattached whenever the view is recreated.
            noteAdapter = new NoteAdapter();

            base.LogVisit(ModuleType.Note);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_notes_list, container, false);

            noteList = view.FindViewById<RecyclerView>(Resource.Id.noteList);

            noteList.AddItemDecoration(new Helpers.DividerItemDecoration(Activity));
            var layoutManager = new LinearLayoutManager(Activity);
            noteList.SetLayoutManager(layoutManager);

            noteList.SetAdapter(noteAdapter);
            emptyView = view.FindViewById<LinearLayout>(Resource.Id.emptyView);
            // Kept hidden until LoadDataAsync knows whether any notes exist.
            emptyView.Visibility = ViewStates.Gone;

            // Init header
            imageDocument = view.FindViewById<ImageViewAsync>(Resource.Id.imageDocument);
            ImageService.Instance.LoadCompiledResource("documents").Into(imageDocument);

            return view;
        }

        void fabNew_Click(object sender, EventArgs e)
        {
            HandleNew();
        }

        void noteList_ItemClick(object sender, EventArgs e)
        {
            // Maps the tapped row view back to its index in the adapter, so the sender must be the
            // row view itself.
            int itemPosition = noteList.GetChildAdapterPosition((View)sender);
            var note = noteAdapter.Items[itemPosition];
            // When the fragment is no longer attached to its activity, FragmentActivity is null
            // and the tap does nothing.
            FragmentActivity?.StartFragment(NoteFragment.NewInstance(note.ID));
        }

        void HandleNew()
        {
            FragmentActivity?.StartFragment(new NoteFragment());
        }

        public override void OnStart()
        {
            base.OnStart();
            FragmentActivity?.SetSelected(Resource.String.menu_notes, MenuType.Notes);

            // Started without awaiting, so the list refreshes each time the fragment becomes
            // visible again, for example after returning from an opened note.
            LoadDataAsync().Forget();
        }

        public override void OnResume()
        {
            base.OnResume();

            // Paired with the removal in OnPause so that repeated resume and pause cycles never
            // leave more than one subscription.
            noteAdapter.OnItemClick += noteList_ItemClick;
        }

        protected override void Fab_Click(object sender, EventArgs e)
        {
            HandleNew();
        }

        public override void OnPause()
        {
            base.OnPause();

            noteAdapter.OnItemClick -= noteList_ItemClick;
        }
        async Task LoadDataAsync()
        {
            ProgressBarActivity?.ShowProgressBar();

            try
            {
                var notes = await noteService.NoteRepo.GetNotesAsync();

                // The view can be destroyed while the fetch is awaited, and the views below would
                // then be stale.
                if (IsViewDestroyed) return;

                if (notes.Count > 0)
                {
                    noteAdapter.Items = notes;
                    noteList.Visibility = ViewStates.Visible;

                    emptyView.Visibility = ViewStates.Gone;
                }
                else
                {
                    noteList.Visibility = ViewStates.Gone;
                    emptyView.Visibility = ViewStates.Visible;
                }

                // Reached only after a successful load, so the button stays hidden when fetching
                // fails.
                ShowFab();
            }
            catch (Exception ex)
            {
                ToastHelper.ShowError(Activity, ex);
                LogService.Error(this, ex);
            }
            finally
            {
                // Runs on both success and failure, so the progress bar never stays visible.
                ProgressBarActivity?.HideProgressBar();
            }
        }
    }
}
