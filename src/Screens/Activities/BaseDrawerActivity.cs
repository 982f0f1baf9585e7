/*
 * Hosts the navigation drawer, the support toolbar and one fragment container, and is the base
 * that screen activities build on. Setup wires the drawer list, its adapter and the toggle in a
 * fixed order; InitializeFragment then picks the first fragment from the intent action or from
 * whether this is a first run. StartFragment makes every fragment change: it reuses an existing
 * back stack entry with the same name when it can, and otherwise replaces the container's content.
 * The drawer highlight is kept in step through DrawerAdapter.SetItemChecked, called from
 * SetFragment, SelectItem and SetSelected.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Content.Res;
using Android.Widget;
using Android.Support.V7.Widget;
using Android.OS;
using Android.Views;
using Conference.Adapters;
using Android.App;
using Conference.Screens.Fragments;
using Conference.Helpers;
using Android.Support.V7.App;
using Conference.Services;
using System;
using Android.Graphics;
using Android.Content;
using Android.Support.V4.App;
using Conference.Shared.Model;
using Conference.Shared.Services;
using Conference.Shared.ViewModel;
using Android.Support.V4.Widget;

namespace Conference.Screens.Activities
{
    public class BaseDrawerActivity : AppCompatActivity, IFragmentActivity
    {
        /// <summary>
        /// Intent actions handled by this activity, letting the caller start one of these modules directly.
        /// </summary>
        public const string MESSAGE_LIST = "eu.dorvonix.conference.MessageList";
        public const string EVALUATION_FORM = "eu.dorvonix.conference.EvaluationForm";
        public const string MEETING = "eu.dorvonix.conference.Meeting";

        protected DrawerLayout DrawerLayout { get; set; }
        protected DrawerAdapter DrawerAdapter { get; set; }
        protected MyActionBarDrawerToggle DrawerToggle { get; set; }
        protected LinearLayout DrawerListWrapper { get; set; }
        protected RecyclerView DrawerList { get; set; }
        protected List<DrawerItem> DrawerItems { get; set; }
        /// <summary>
        /// StartFragment hides this spinner on every call, so it must be assigned before the first
        /// fragment is started.
        /// </summary>
        protected Spinner SpinnerToolbar;
        public global::Android.Support.V7.Widget.Toolbar Toolbar;

        /// <summary>
        /// The order matters: SetUpDrawer hands DrawerItems to the adapter, so CreateMenu must fill
        /// it first, and SetUpDrawerToggle needs both the Toolbar from SetUpActionBar and the
        /// DrawerLayout from SetUpDrawer.
        /// </summary>
        protected virtual void Setup() {
            CreateMenu();
            SetUpActionBar();
            SetUpDrawer();
            SetUpDrawerToggle();
        }

        protected virtual void CreateMenu() {
            DrawerItems = new List<DrawerItem>();        
        }

        /// <summary>
        /// An intent action opens its module directly; with no action, a new (non-restored)
        /// activity shows the intro on a first run and the agenda otherwise.
        /// </summary>
        protected virtual void InitializeFragment(Bundle savedInstanceState, bool isFirstTime) {
            if (this.Intent.Action == MESSAGE_LIST) {
                // Clearing the action means a later call on the same intent falls through to the
                // default branch instead of opening the module again.
                this.Intent.SetAction(null);
                var fragment = MessageListFragment.NewInstance(this.Intent.GetIntExtra("OriginalMessageID", 0));
                SetFragment(5, fragment);
            } else if (this.Intent.Action == EVALUATION_FORM) {
                this.Intent.SetAction(null);
                var fragment = new EvaluationFormFragment();
                // Started without a drawer position, so no drawer row is highlighted and the
                // default transition is used instead of the fade.
                StartFragment(fragment);              
            } else if (this.Intent.Action == MEETING) {
                this.Intent.SetAction(null);
                var fragment = MeetingFragment.NewInstance(this.Intent.GetIntExtra("ScheduleID", 0));
                SetFragment(2, fragment);
            } else {
                // When state is being restored, the fragment manager brings back the previous
                // fragment, so nothing new is added.
                if (savedInstanceState == null) {
                    if (isFirstTime) {
                        // Position -1 fails SetFragment's position > -1 check, so no drawer row is
                        // highlighted for the intro.
                        SetFragment(-1, new IntroFragment());
                    } else {
                        SetFragment(0, new AgendaTabsFragment());
                    }
                }
            }
        }

        protected virtual void SetUpActionBar() {
            Toolbar = FindViewById<global::Android.Support.V7.Widget.Toolbar>(Resource.Id.mainToolbar);
            SetSupportActionBar(Toolbar);
        }

        public void HideToolbar() {
            Toolbar.Visibility = ViewStates.Gone;
        }

        public void ShowToolbar() {
            Toolbar.Visibility = ViewStates.Visible;
        }

        void actionBarView_Click(object sender, EventArgs e) {
            OnActionBarViewClick();
        }

        /// <summary>
        /// Empty hooks; subclasses override them to react to these clicks.
        /// </summary>
        protected virtual void OnActionBarViewClick() {
            
        }

        protected virtual void OnLogoutClick() {
            
        }

        /// <summary>
        /// Does nothing when no support action bar has been set, e.g. before SetUpActionBar has
        /// run.
        /// </summary>
        public virtual void SetTitle(string title) {
            if (SupportActionBar != null) {
              SupportActionBar.Title = title;
            }
        }

        /// <summary>
        /// Gets the active fragment on screen by getting the last fragment added and returning it    
        /// </summary>
        protected global::Android.Support.V4.App.Fragment GetActiveFragment() {
            // Returns null when the back stack is empty. Replaced fragments leave the live list, so
            // it can be shorter than the back stack.
            int count = this.SupportFragmentManager.BackStackEntryCount;
            if (count > 0) {
                return this.SupportFragmentManager.Fragments.LastOrDefault();
            }
            return null;
        }

        /// <summary>
        /// Needs the layout holding these three view IDs to be set already; the adapter takes the
        /// DrawerItems list built by CreateMenu.
        /// </summary>
        protected virtual void SetUpDrawer() {
            DrawerLayout = FindViewById<DrawerLayout>(Resource.Id.MyDrawerLayout);
            DrawerList = FindViewById<RecyclerView>(Resource.Id.LeftDrawer);
            DrawerListWrapper = FindViewById<LinearLayout>(Resource.Id.DrawerListWrapper);
    
            var layoutManager = new LinearLayoutManager(this);
            DrawerList.SetLayoutManager(layoutManager);
            DrawerAdapter = new DrawerAdapter();
            DrawerAdapter.Items = DrawerItems;
            DrawerList.SetAdapter(DrawerAdapter);

            DrawerList.ScrollbarFadingEnabled = false;
        }

        /// <summary>
        /// Tapping the row that is already selected only closes the drawer; any other row, or any
        /// row when none is selected, goes through SelectItem.
        /// </summary>
        void DrawerList_ItemClick(object sender, EventArgs e) {
            int position = DrawerList.GetChildAdapterPosition((View)sender);

            var selectedItem = DrawerItems.FirstOrDefault(x => x.IsSelected);

            if (selectedItem != null && DrawerItems.IndexOf(selectedItem) == position) {
                CloseDrawer();
            } else {
                this.SelectItem(position);
            }
        }

        protected virtual void SetUpDrawerToggle() {
            DrawerToggle = new MyActionBarDrawerToggle(this,
                DrawerLayout,
                Toolbar,
                Resource.String.openDrawerString,
                Resource.String.closeDrawerString);
                
            //closeDrawer event handler
            DrawerToggle.DrawerClosed += (object sender, ActionBarDrawerEventArgs e) => {
                // Invalidating the options menu makes it rebuild, so the menu matches the drawer's
                // open or closed state.
                this.SupportInvalidateOptionsMenu();
            };

            //openDrawer event handler
            DrawerToggle.DrawerOpened += (object sender, ActionBarDrawerEventArgs e) => {
                this.SupportInvalidateOptionsMenu();
            };
            DrawerLayout.SetDrawerListener(DrawerToggle);
        }

        public void CloseDrawer() {
            DrawerLayout.CloseDrawer(DrawerListWrapper);
        }

        /// <summary>
        /// The base only highlights the row; subclasses override this to also open the matching
        /// screen.
        /// </summary>
        protected virtual void SelectItem(int position, bool highlightItem = true) {
            if (highlightItem) {
                DrawerAdapter.SetItemChecked(position);
            }
        }

        /// <summary>
        /// Always adds to the back stack with the fade animation and never clears the stack; a
        /// position above -1 also highlights that drawer row.
        /// </summary>
        protected void SetFragment(int position, global::Android.Support.V4.App.Fragment fragment, string name = null, string tag = null) {
            StartFragment(fragment, name, false, null, true, true, tag);

            if (position > -1) {
                DrawerAdapter.SetItemChecked(position);
            }
        }

        /// <summary>
        /// When the fragment has no arguments and an entry with the same name is on the back stack,
        /// the stack is popped back to that entry and the passed fragment is dropped; otherwise it
        /// replaces the content of fragmentContainer.
        /// </summary>
        public void StartFragment(global::Android.Support.V4.App.Fragment fragment, string name = null, bool clearBackStack = false, string title = null, bool addToBackStack = true, bool fadeAnimation = false, string tag = null) {
            if (clearBackStack) {
                try {
                    // A null name with the inclusive flag pops every entry; any exception from the
                    // pop is ignored.
                    SupportFragmentManager.PopBackStack(null, global::Android.Support.V4.App.FragmentManager.PopBackStackInclusive);
                }
                catch {
                }
            }

            if (!string.IsNullOrWhiteSpace(title)) {
                SetTitle(title);
            }

            SpinnerToolbar.Visibility = ViewStates.Gone;
            SupportActionBar.SetDisplayShowTitleEnabled(true);
            KeyboardHelper.HideKeyboard(this);

            // By default the back stack entry is named after the fragment's full type name, so two
            // fragments of one type share a name.
            if (name == null) {
                name = fragment.GetType().FullName;
            }

            var isPopped = false;

            try {
                // Flag 0 keeps the named entry. Example: with stack Agenda, Person, Messages,
                // starting a new AgendaTabsFragment pops Messages and Person and shows the
                // existing Agenda. Fragments with arguments skip this and always get a new entry.
                if (fragment.Arguments == null && SupportFragmentManager.BackStackEntryCount > 0) {
                    isPopped = SupportFragmentManager.PopBackStackImmediate(name, 0);
                }
            }
            catch (Exception ex) {
                LogService.Error(this, ex);
            }

            // The fragment on screen is now the earlier one, so no transaction is needed.
            if (isPopped) {
                return;
            }

            var transaction = SupportFragmentManager.BeginTransaction();
            if (fadeAnimation) {
                transaction.SetCustomAnimations(global::Android.Resource.Animation.FadeIn, global::Android.Resource.Animation.FadeOut);
            }
            else {
                transaction.SetTransitionStyle(global::Android.Support.V4.App.FragmentTransaction.TransitFragmentFade);
            }

            transaction.Replace(Resource.Id.fragmentContainer, fragment, tag);

            if (addToBackStack)
                transaction.AddToBackStack(name);
            transaction.Commit();
        }

        /// <summary>
        /// Subscribing here and unsubscribing in OnPause keeps exactly one handler attached, and
        /// only while the activity is resumed.
        /// </summary>
        protected override void OnResume() {
            base.OnResume();
            DrawerAdapter.OnItemClick += DrawerList_ItemClick;
        }

        protected override void OnPause() {
            base.OnPause();
            DrawerAdapter.OnItemClick -= DrawerList_ItemClick;
        }

        protected override void OnPostCreate(Bundle savedInstanceState) {
            base.OnPostCreate(savedInstanceState);
            // Brings the toggle's indicator in line with the drawer state after the activity's
            // state is restored.
            DrawerToggle.SyncState();
        }

        public override void OnConfigurationChanged(Configuration newConfig) {
            base.OnConfigurationChanged(newConfig);
            DrawerToggle.OnConfigurationChanged(newConfig);
        }

        public void SetSelected(int resId, MenuType type) {
            var title = GetString(resId);
            SetSelected(title, type);
        }

        /// <summary>
        /// The title is set even when the drawer is not built yet.
        /// </summary>
        public void SetSelected(string title, MenuType type) {
            SetTitle(title);

            if (this.DrawerItems == null || this.DrawerAdapter == null) {
                return;
            }

            // FindIndex returns -1 when no drawer item has this type, and that -1 is passed on to
            // SetItemChecked.
            var index = this.DrawerItems.FindIndex(x => x.Type == type);
            this.DrawerAdapter.SetItemChecked(index);
        }
    }
}
