/*
 * Base class for the app's screen fragments, giving each screen shared access to its host
 * activity, connectivity, visit logging, saved state and a one-time help overlay. OnCreate builds
 * the helpers that LogVisit and CreateHelpImage depend on, so those calls need OnCreate to have
 * run first. OnStart and OnStop are paired: OnStart subscribes to the floating action button and
 * pins the toolbar, and OnStop unsubscribes, hides the button and restores scrolling. SaveState
 * and GetState keep strings, ints and JSON-serialized objects in one private shared-preferences
 * store. CreateHelpImage adds a full-screen image over the main content frame, and it stays until
 * tapped, which marks its help item as seen.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Support.V4.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Conference.Helpers;
using Conference.Screens.Activities;
using Conference.Shared.Model;
using Conference.Shared.Repositories;
using Conference.Shared.Services;
using FFImageLoading;
using FFImageLoading.Views;
using Newtonsoft.Json;
using Android.Support.Design.Widget;
using AppBarLayout = Android.Support.Design.Widget.AppBarLayout;
using SearchView = Android.Widget.SearchView;
using CoordinatorLayout = Android.Support.Design.Widget.CoordinatorLayout;

namespace Conference.Screens
{
    public class BaseFragment : Android.Support.V4.App.Fragment
    {
        /// <summary>
        /// Name of the shared-preferences file behind every SaveState/GetState overload; every
        /// screen built on this class reads and writes the same store, so keys must not clash
        /// between screens.
        /// </summary>
        public const string SHARED_PREFERENCES = "SharedPrefKey";

        /// <summary>
        /// Tag that marks the help overlay view; ShowHelpImage and HideHelpImage find it among
        /// ContentFrame's children by comparing Tag.ToString() with this value.
        /// </summary>
        public const string HELP_IMAGE_TAG = "HelpImage";

        /// <summary>
        /// Returns the current instance of the <see cref="MainActivity" />.
        /// </summary>
        public MainActivity MainActivity => Activity as MainActivity;

        /// <summary>
        /// Direct access to the Fragment Activity interface
        /// </summary>
        public IFragmentActivity FragmentActivity => Activity as IFragmentActivity;

        /// <summary>
        /// Direct access to the Agenda Activity interface
        /// </summary>
        public IAgendaActivity AgendaActivity => Activity as IAgendaActivity;

        /// <summary>
        /// Direct access to the Progress Bar Activity interface
        /// </summary>
        public IProgressBarActivity ProgressBarActivity => Activity as IProgressBarActivity;

        /// <summary>
        /// Direct access to the User Activity interface
        /// </summary>
        public IUserActivity UserActivity => Activity as IUserActivity;

        /// <summary>
        /// Set in OnCreate; a LogVisit call before then throws inside its try block, is swallowed,
        /// and no visit is logged.
        /// </summary>
        private LogModuleService LogModuleService { get; set; }

        /// <summary>
        /// The Connectivity Helper needed to determine if there is Internet
        /// and if we need to process requests.
        /// </summary>
        public ConnectivityHelper ConnectivityHelper { get; set; }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Makes the host rebuild its options menu, so menu items this fragment adds, such as
            // the one from CreateSearchView, replace those of the previous screen.
            Activity.SupportInvalidateOptionsMenu();

            ConnectivityHelper = new ConnectivityHelper(Activity);
            // Must come after the ConnectivityHelper line, because the log service is built from
            // it.
            LogModuleService = new LogModuleService(ConnectivityHelper);
            // CreateHelpImage reads help items through this repository and HideHelpImage saves
            // through it, so both need OnCreate to have run.
            helpItemRepo = new HelpItemRepository();

            // Writes the back-stack depth to the console; no state depends on it.
            System.Console.WriteLine(Activity.SupportFragmentManager.BackStackEntryCount);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return base.OnCreateView(inflater, container, savedInstanceState);
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            // Cleared here and set again in OnDestroyView, so subclass code can tell whether the
            // view is gone before touching it.
            IsViewDestroyed = false;
            base.OnActivityCreated(savedInstanceState);

            // hideDropdownPicker defaults to true; a subclass sets it to false before this point
            // to keep the agenda picker. When the host does not implement IAgendaActivity, the
            // null-conditional skips the call.
            if (hideDropdownPicker)
                AgendaActivity?.HideDropdownPicker();
        }


        public void LogVisit(ModuleType moduleType)
        {
            try
            {
                // The task is not awaited, so the try only covers exceptions thrown before
                // InsertAsync returns; the empty catch keeps logging from breaking the screen.
                LogModuleService.InsertAsync(moduleType).Forget();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same as the module-only overload, but also records which record of which type was
        /// viewed.
        /// </summary>
        public void LogVisit(ModuleType moduleType, RecordType recordType, int recordID)
        {
            try
            {
                LogModuleService.InsertAsync(moduleType, recordType, recordID).Forget();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Adds a "Search" menu item whose action view is a SearchView with white text, hint and
        /// icons, and returns the item so the caller can adjust it further.
        /// </summary>
        protected IMenuItem CreateSearchView(IMenu menu, int hintResourceId, SearchView.IOnQueryTextListener listener, string searchText = null)
        {
            IMenuItem searchItem = menu.Add("Search");
            searchItem.SetIcon(Resource.Drawable.ic_search_white_24dp);
            searchItem.SetShowAsAction(ShowAsAction.IfRoom);

            SearchView searchView = new SearchView(Activity);

            // The SearchView's inner text field has no public id, so the id is resolved from its
            // resource name at runtime.
            int id = searchView.Context.Resources.GetIdentifier("android:id/search_src_text", null, null);
            var textView = searchView.FindViewById<TextView>(id);
            // Pre-fills the field with earlier query text; null leaves it empty.
            textView.Text = searchText;
            textView.SetHint(hintResourceId);
            textView.SetHintTextColor(GetColor(Android.Resource.Color.White));
            textView.SetTextColor(GetColor(Android.Resource.Color.White));

            searchView.SetOnQueryTextListener(listener);

            // With saved text, the search field opens expanded so the query shows; null or
            // whitespace keeps it collapsed to its icon.
            if (!string.IsNullOrWhiteSpace(searchText))
                searchView.Iconified = false;

            // The close and search buttons are also resolved by name, and their images are swapped
            // for the white variants.
            int searchCloseBtnId = searchView.Context.Resources.GetIdentifier("android:id/search_close_btn", null, null);
            ImageView closeBtn = (ImageView)searchView.FindViewById(searchCloseBtnId);
            closeBtn.SetImageResource(Resource.Drawable.ic_clear_white_24dp);

            int searchButtonId = searchView.Context.Resources.GetIdentifier("android:id/search_button", null, null);
            ImageView searchButton = searchView.FindViewById<ImageView>(searchButtonId);
            searchButton.SetImageResource(Resource.Drawable.ic_search_white_24dp);

            searchItem.SetActionView(searchView);

            return searchItem;
        }

        /// <summary>
        /// Checks the internet connection.
        /// </summary>
        /// <returns><c>true</c> if is connected to the internet, <c>false</c> otherwise.</returns>
        public bool CheckInternetConnection()
        {
            if (ConnectivityHelper.IsConnected)
                return true;

            return false;
        }

        /// <summary>
        /// Save state of control in shared preferences
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void SaveState(string key, string value)
        {
            // Activity is null while the fragment is detached; then nothing is written and no
            // error is raised.
            var pref = Activity?.GetSharedPreferences(SHARED_PREFERENCES, FileCreationMode.Private);
            if (pref != null)
            {
                var edit = pref.Edit();
                edit.PutString(key, value);
                // Commit writes synchronously and returns whether it succeeded; that result is
                // ignored here.
                edit.Commit();
            }
        }

        /// <summary>
        /// Save state of control in shared preferences
        /// </summary>
        /// <param name="value"></param>
        public void SaveState(string key, int value)
        {
            var pref = Activity?.GetSharedPreferences(SHARED_PREFERENCES, FileCreationMode.Private);
            if (pref != null)
            {
                var edit = pref.Edit();
                edit.PutInt(key, value);
                edit.Commit();
            }
        }

        /// <summary>
        /// Stores the object as a JSON string under the key, in the same key space as the string
        /// overload, so GetState(key) on that key returns the raw JSON.
        /// </summary>
        public void SaveState<T>(string key, T value) where T : class
        {
            string jsonValue = JsonConvert.SerializeObject(value);
            var pref = Activity?.GetSharedPreferences(SHARED_PREFERENCES, FileCreationMode.Private);
            if (pref != null)
            {
                var edit = pref.Edit();
                edit.PutString(key, jsonValue);
                edit.Commit();
            }
        }

        /// <summary>
        /// Gets the value saved in the shared preferences
        /// </summary>
        public string GetState(string key)
        {
            var pref = Activity?.GetSharedPreferences(SHARED_PREFERENCES, FileCreationMode.Private);
            if (pref != null)
            {
                // A missing key gives an empty string, the same as when detached, so callers
                // cannot tell the two apart.
                return pref.GetString(key, string.Empty);
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns defaultValue both when the key is missing and when the fragment is detached.
        /// </summary>
        public int GetState(string key, int defaultValue)
        {
            var pref = Activity?.GetSharedPreferences(SHARED_PREFERENCES, FileCreationMode.Private);
            if (pref != null)
            {
                return pref.GetInt(key, defaultValue);
            }
            return defaultValue;
        }

        /// <summary>
        /// Returns null for a detached fragment, a missing or blank value, or JSON that fails to
        /// deserialize into T, which the catch turns into null.
        /// </summary>
        public T GetState<T>(string key) where T : class
        {
            var pref = Activity?.GetSharedPreferences(SHARED_PREFERENCES, FileCreationMode.Private);
            if (pref != null)
            {
                var json = pref.GetString(key, string.Empty);
                if (string.IsNullOrWhiteSpace(json))
                    return null;

                try
                {
                    return JsonConvert.DeserializeObject<T>(json);
                }
                catch
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// While true, SetupScrolling does nothing; a subclass sets it to false to keep the toolbar
        /// fixed on its screen.
        /// </summary>
        protected bool IsScrollable { get; set; } = true;

        /// <summary>
        /// Behavior taken off the RelativeMain view by SetupScrolling; while it is non-null,
        /// scrolling is disabled and ResetScrolling will put it back.
        /// </summary>
        CoordinatorLayout.Behavior behavior;

        /// <summary>
        /// Read in OnActivityCreated; subclasses set it to false to leave the agenda dropdown
        /// picker visible.
        /// </summary>
        public bool hideDropdownPicker = true;

        //so we can avoid errors when calling back view from activity result when the url browser closes
        protected bool IsViewDestroyed { get; set; }

        /// <summary>
        /// Flag is set before the base call, so it is already true while the view is torn down.
        /// </summary>
        public override void OnDestroyView()
        {
            IsViewDestroyed = true;
            base.OnDestroyView();
        }

        /// <summary>
        /// Non-null only while the overlay exists; HideHelpImage sets it to null, which also stops
        /// OnStop from touching the toolbar.
        /// </summary>
        public FFImageLoading.Views.ImageViewAsync helpImage;
        public HelpItemRepository helpItemRepo;
        /// <summary>
        /// Loaded by CreateHelpImage; its WasSeen flag decides whether the overlay is shown and is
        /// set once it is dismissed.
        /// </summary>
        public HelpItem helpItem;


        /// <summary>
        /// Each OnStart adds one Fab_Click handler and the matching OnStop removes it, so handlers
        /// do not pile up across start/stop cycles.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            SetupScrolling();
            MainActivity.Fab.Click += Fab_Click;

            // If an unseen overlay is still pending, the toolbar is hidden again, because OnStop
            // showed it while the overlay existed.
            if (helpImage != null && helpItem != null && !helpItem.WasSeen)
            {
                MainActivity.HideToolbar();
            }

            //close the drawer
            FragmentActivity.CloseDrawer();
        }

        /// <summary>
        /// Call this from child fragment to show the FAB button
        /// </summary>
        protected void ShowFab()
        {
            // Tag 1 is set when a screen asks for the button, and OnStop sets it back to 0.
            if (MainActivity != null)
                MainActivity.Fab.Tag = 1;
            MainActivity?.Fab.Show();
        }

        /// <summary>
        /// Call this from child fragment to catch the FAB clicked event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void Fab_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Awaits the database lookup, and only for an existing, unseen item builds an image that
        /// fills the parent, starts hidden and closes on tap. It adds the image to the main content
        /// frame and hands it to ShowHelpImage to become visible.
        /// </summary>
        public async Task CreateHelpImage(string helpItemTitle)
        {
            //get from database
            helpItem = await helpItemRepo.GetByHelpItemTitleAsync(helpItemTitle);

            //if did not seen it
            if (helpItem != null && !helpItem.WasSeen)
            {
                //create image and set up onclickEvent
                helpImage = new ImageViewAsync(Context);
                // This tag is what the show and hide loops look for among the frame's children.
                helpImage.Tag = HELP_IMAGE_TAG;
                helpImage.Visibility = ViewStates.Gone;
                LinearLayout.LayoutParams lp = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.FillParent);
                // FitXy stretches the image to fill both axes without keeping its aspect ratio.
                helpImage.SetScaleType(ImageView.ScaleType.FitXy);
                helpImage.LayoutParameters = lp;
                helpImage.Click += HelpImage_Click;

                //load orriginal image
                ImageService.Instance.LoadCompiledResource(helpItem.ImageName).Into(helpImage);

                // Without a MainActivity the image is never attached, and ShowHelpImage then
                // returns early as well.
                MainActivity?.ContentFrame.AddView(helpImage);

                ShowHelpImage();
            }
        }

        /// <summary>
        /// A tap anywhere on the overlay dismisses it.
        /// </summary>
        private void HelpImage_Click(object sender, EventArgs e)
        {
            HideHelpImage();
        }

        /// <summary>
        /// Makes the tagged overlay the only visible child of ContentFrame and hides the toolbar.
        /// For example, a frame holding the screen content plus the overlay ends with the content
        /// Gone and the overlay Visible.
        /// </summary>
        public void ShowHelpImage()
        {
            if (helpItem == null || helpImage == null || MainActivity == null)
                return;

            // An item already seen is never shown again, even if an image exists.
            if (helpItem.WasSeen)
                return;

            for (int i = 0; i < MainActivity.ContentFrame.ChildCount; i++)
            {
                var child = MainActivity.ContentFrame.GetChildAt(i);
                if (child.Tag != null && child.Tag.ToString() == HELP_IMAGE_TAG)
                {
                    child.Visibility = ViewStates.Visible;
                }
                else
                {
                    child.Visibility = ViewStates.Gone;
                }
            }

            MainActivity.HideToolbar();
        }

        /// <summary>
        /// Reverses ShowHelpImage: every child without the overlay tag becomes Visible, the overlay
        /// is removed, the toolbar returns, and the item is saved as seen.
        /// </summary>
        public void HideHelpImage()
        {
            if (helpImage == null || MainActivity == null)
                return;

            for (int i = 0; i < MainActivity.ContentFrame.ChildCount; i++)
            {
                var child = MainActivity.ContentFrame.GetChildAt(i);
                if (child.Tag != null && child.Tag.ToString() == HELP_IMAGE_TAG)
                {
                    child.Visibility = ViewStates.Gone;
                }
                else
                {
                    child.Visibility = ViewStates.Visible;
                }
            }

            //remove image
            MainActivity.ContentFrame.RemoveView(helpImage);

            //show toolbar
            MainActivity.ShowToolbar();

            // Clearing the field makes later ShowHelpImage calls return early and keeps OnStop
            // from showing the toolbar again.
            helpImage = null;

            //save item to not seen it at all
            if (helpItem != null)
            {
                helpItem.WasSeen = true;
                // Saved without awaiting, so the next CreateHelpImage for this title skips the
                // overlay once the save completes.
                helpItemRepo.SaveAsync(helpItem).Forget();
            }
        }

        /// <summary>
        /// Undoes what OnStart set up, so the next screen starts with a plain toolbar, no button
        /// and normal scrolling.
        /// </summary>
        public override void OnStop()
        {
            base.OnStop();
            ProgressBarActivity.HideProgressBar();

            // Expands the app bar so the toolbar is not left scrolled away for the next screen.
            MainActivity.AppBarLayout.SetExpanded(true);
            MainActivity.Fab.Click -= Fab_Click;

            MainActivity.Fab.Visibility = ViewStates.Gone;
            // Clears the marker that ShowFab set.
            MainActivity.Fab.Tag = 0;

            ResetScrolling();

            if (helpImage != null)
            {
                // The overlay had hidden the toolbar, so it is shown again before another screen
                // takes over.
                MainActivity.ShowToolbar();
            }
        }

        /// <summary>
        /// Runs only when a subclass set IsScrollable to false and the behavior is not already
        /// removed, so repeated calls are harmless.
        /// </summary>
        protected void SetupScrolling()
        {
            if (behavior != null || IsScrollable)
                return;

            View scrollView = Activity?.FindViewById<RelativeLayout>(Resource.Id.RelativeMain);
            if (scrollView != null)
            {
                // Disable the toolbar scroll
                int toolbarHeight = 0;
                TypedValue typedValue = new TypedValue();
                if (Context.Theme.ResolveAttribute(Resource.Attribute.actionBarSize, typedValue, true))
                {
                    // Converts the theme's action-bar height into pixels; for example, 56dp at a
                    // density of 3 gives 168.
                    toolbarHeight = TypedValue.ComplexToDimensionPixelSize(typedValue.Data, Resources.DisplayMetrics);
                }

                var p = scrollView.LayoutParameters as CoordinatorLayout.LayoutParams;
                // Without its behavior the view no longer sits below the app bar, so a top padding
                // of the toolbar height keeps content from sliding under it.
                scrollView.SetPadding(0, toolbarHeight, 0, 0);
                behavior = p.Behavior;
                // The behavior is kept in the field before being removed so ResetScrolling can
                // restore it.
                p.Behavior = null;
            }

            if (MainActivity?.Toolbar != null)
                ((AppBarLayout.LayoutParams)MainActivity.Toolbar.LayoutParameters).ScrollFlags = 0;
        }

        protected void ResetScrolling()
        {
            // Nothing was changed by SetupScrolling, so the toolbar flags are left as they are
            // too.
            if (behavior == null)
                return;

            View scrollView = Activity?.FindViewById<RelativeLayout>(Resource.Id.RelativeMain);
            if (scrollView != null)
            {
                CoordinatorLayout.LayoutParams p = scrollView.LayoutParameters as CoordinatorLayout.LayoutParams;
                scrollView.SetPadding(0, 0, 0, 0);
                p.Behavior = behavior;
                // Reassigns the layout params so the restored behavior takes effect on the next
                // layout.
                scrollView.LayoutParameters = p;
                // Clearing the field lets a later SetupScrolling run again.
                behavior = null;
            }

            if (MainActivity?.Toolbar != null)
                ((AppBarLayout.LayoutParams)MainActivity.Toolbar.LayoutParameters).ScrollFlags =
                AppBarLayout.LayoutParams.ScrollFlagScroll |
                AppBarLayout.LayoutParams.ScrollFlagEnterAlways;
        }

        /// <summary>
        /// Resolves a color resource for the current activity into a packed ARGB value wrapped in
        /// Android.Graphics.Color.
        /// </summary>
        protected Color GetColor(int resId)
        {
            //Color class exists in many namespaces and even xamarin is confused
            //so do not delete it under any circustances !!
            return new Color(ContextCompat.GetColor(Activity, resId));
        }
    }
}
