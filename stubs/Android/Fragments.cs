// Stands in for the Android platform: the support library's fragments, their manager with
// transactions and back stack, dialog fragments and the fragment/AppCompat activities
// (Android.Support.V4.App, Android.Support.V7.App).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Host;
using Android.OS;
using Android.Views;

namespace Android.Support.V4.App
{
    public class Fragment : Java.Lang.Object
    {
        internal int State;
        internal int ContainerId;
        internal FragmentManager Manager;
        private FragmentManager childManager;

        public Bundle Arguments { get; set; }

        /// <summary>Hosts fragments inside this one's view; they follow this fragment's state.</summary>
        public FragmentManager ChildFragmentManager => childManager ??= new FragmentManager(null, this);

        public Fragment ParentFragment => Manager?.Parent;

        public bool HasOptionsMenu { get; set; }

        public FragmentActivity Activity => Manager?.Activity;

        public Context Context => Activity;

        /// <summary>
        /// A fragment that is not added has a null Activity, so this throws a
        /// NullReferenceException; Android throws an IllegalStateException saying the fragment is
        /// not attached.
        /// </summary>
        public Resources Resources => Activity.Resources;

        public View View { get; private set; }

        public bool IsAdded => Manager != null && Manager.Added.Contains(this);

        public string Tag { get; internal set; }

        public string GetString(int resId) => Activity.GetString(resId);

        public void StartActivity(Intent intent) => Activity.StartActivity(intent);

        public void StartActivityForResult(Intent intent, int requestCode) => Activity.StartForResult(intent, (r, d) => OnActivityResult(requestCode, (int)r, d));

        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
        }

        /// <summary>Asks the user for permissions the manifest declares; the user allows them.</summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            var declared = Device.Manifest.Elements("uses-permission").Select(e => (string)e.Attributes().First()).ToList();
            // Unlike Android, which prompts the user and lets them refuse, this stub grants every
            // requested permission that the manifest declares without asking and denies the rest.
            var results = permissions.Select(p => declared.Contains(p) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied).ToArray();
            foreach (var p in permissions.Where(declared.Contains))
                Device.Granted.Add(p);
            Device.Record("permission", string.Join(", ", permissions) + ": " + string.Join(", ", results));
            Device.Post(() => OnRequestPermissionsResult(requestCode, permissions, results));
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
        }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public virtual void OnActivityCreated(Bundle savedInstanceState)
        {
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnStop()
        {
        }

        public virtual void OnDestroyView()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        /// <summary>Moves the fragment up or down its lifecycle, as the fragment manager does.</summary>
        internal void MoveTo(int target)
        {
            while (State < target)
            {
                switch (++State)
                {
                    // The saved state passed to OnCreate and OnActivityCreated here is always
                    // null, whereas Android hands a re-created fragment the bundle its
                    // OnSaveInstanceState filled.
                    case 1:
                        OnCreate(null);
                        break;
                    case 2:
                        CreateView();
                        OnActivityCreated(null);
                        break;
                    case 3:
                        OnStart();
                        break;
                    case 4:
                        OnResume();
                        break;
                }
                childManager?.Dispatch(State);
            }
            while (State > target)
            {
                childManager?.Dispatch(State - 1);
                switch (State--)
                {
                    case 4:
                        OnPause();
                        break;
                    case 3:
                        OnStop();
                        break;
                    case 2:
                        OnDestroyView();
                        DestroyView();
                        break;
                    case 1:
                        OnDestroy();
                        break;
                }
            }
        }

        internal virtual void CreateView()
        {
            var container = ContainerId == 0 ? null : ParentFragment?.View?.FindViewById<ViewGroup>(ContainerId) ?? Activity.FindViewById<ViewGroup>(ContainerId);
            View = OnCreateView(LayoutInflater.From(Activity), container, null);
            if (View != null && container != null)
                container.AddView(View);
        }

        internal virtual void DestroyView()
        {
            (View?.Parent as ViewGroup)?.RemoveView(View);
            View = null;
        }
    }

    public class DialogFragment : Fragment
    {
        public Dialog Dialog { get; private set; }

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);

        public void Show(FragmentManager manager, string tag) => manager.BeginTransaction().Add(this, tag).Commit();

        public void Dismiss() => Manager?.BeginTransaction().Remove(this).Commit();

        internal override void CreateView()
        {
            Dialog = OnCreateDialog(null);
            var view = OnCreateView(LayoutInflater.From(Activity), null, null);
            if (view != null)
                Dialog.SetContentView(view);
            Dialog.Dismissed += (s, e) => Dismiss();
            Dialog.Show();
        }

        internal override void DestroyView()
        {
            Dialog?.Dismiss();
            Dialog = null;
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        public const int TransitFragmentFade = 4099;

        private readonly FragmentManager manager;
        internal readonly List<(Fragment Fragment, int Container, string Tag, bool Replace)> Adds = new List<(Fragment, int, string, bool)>();
        internal readonly List<Fragment> Removes = new List<Fragment>();
        internal string Name;
        internal bool BackStack;
        internal int? PopFlags;

        internal FragmentTransaction(FragmentManager manager)
        {
            this.manager = manager;
        }

        public FragmentTransaction Add(Fragment fragment, string tag)
        {
            Adds.Add((fragment, 0, tag, false));
            return this;
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
        {
            Adds.Add((fragment, containerViewId, tag, true));
            return this;
        }

        public FragmentTransaction Remove(Fragment fragment)
        {
            Removes.Add(fragment);
            return this;
        }

        public FragmentTransaction AddToBackStack(string name)
        {
            BackStack = true;
            Name = name;
            return this;
        }

        /// <summary>
        /// Both calls ignore their arguments and change nothing, unlike Android, which plays the
        /// given animations or transition style when the transaction runs.
        /// </summary>
        public FragmentTransaction SetCustomAnimations(int enter, int exit) => this;

        public FragmentTransaction SetTransitionStyle(int styleRes) => this;

        /// <summary>Runs the transaction on the UI thread's next turn, as Android does.</summary>
        public int Commit()
        {
            manager.Pending.Add(this);
            Device.Post(() => manager.ExecutePendingTransactions());
            // Always 0 in this stub, while Android returns the back stack entry's identifier when
            // AddToBackStack was called and a negative number otherwise. Android also throws when
            // a commit comes after the activity's state is saved, which this stub does not check.
            return 0;
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        public const int PopBackStackInclusive = 1;

        internal readonly List<Fragment> Added = new List<Fragment>();
        internal readonly List<FragmentTransaction> Pending = new List<FragmentTransaction>();
        private readonly List<FragmentTransaction> backStack = new List<FragmentTransaction>();

        internal FragmentManager(FragmentActivity activity, Fragment parent = null)
        {
            this.activity = activity;
            Parent = parent;
            HostState = parent?.State ?? 0;
        }

        private readonly FragmentActivity activity;

        internal FragmentActivity Activity => activity ?? Parent?.Activity;

        /// <summary>The fragment whose child fragments this manager holds, if any.</summary>
        internal Fragment Parent { get; }

        /// <summary>The state its fragments follow: that of the activity.</summary>
        internal int HostState { get; private set; }

        public int BackStackEntryCount => backStack.Count;

        public IList<Fragment> Fragments => Added.ToList();

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        public bool ExecutePendingTransactions()
        {
            var any = Pending.Count > 0;
            while (Pending.Count > 0)
            {
                var t = Pending[0];
                Pending.RemoveAt(0);
                if (t.PopFlags != null)
                    Pop(t.Name, t.PopFlags.Value);
                else
                    Run(t);
            }
            return any;
        }

        /// <summary>Pops in turn with the transactions committed before and after it, as Android queues it.</summary>
        public void PopBackStack(string name, int flags)
        {
            Pending.Add(new FragmentTransaction(this) { Name = name, PopFlags = flags });
            Device.Post(() => ExecutePendingTransactions());
        }

        /// <summary>
        /// Pops the entries above the named one (and that one too with PopBackStackInclusive; a null
        /// name pops the top only, or all with the flag). False if nothing was popped.
        /// </summary>
        public bool PopBackStackImmediate(string name, int flags)
        {
            ExecutePendingTransactions();
            return Pop(name, flags);
        }

        private bool Pop(string name, int flags)
        {
            int index;
            if (name == null)
            {
                index = (flags & PopBackStackInclusive) != 0 ? 0 : backStack.Count - 1;
            }
            else
            {
                index = backStack.FindLastIndex(t => t.Name == name);
                if (index < 0)
                    return false;
                if ((flags & PopBackStackInclusive) == 0)
                    index++;
            }
            if (index < 0 || index >= backStack.Count)
                return false;
            while (backStack.Count > index)
            {
                var t = backStack[backStack.Count - 1];
                backStack.RemoveAt(backStack.Count - 1);
                foreach (var add in Enumerable.Reverse(t.Adds))
                    Remove(add.Fragment, 0);
                foreach (var removed in t.Removes)
                    Add(removed, removed.ContainerId, removed.Tag);
            }
            Activity.InvalidateOptionsMenu();
            return true;
        }

        internal void Dispatch(int state)
        {
            HostState = state;
            foreach (var f in Added.ToList())
                f.MoveTo(state);
        }

        private void Run(FragmentTransaction t)
        {
            foreach (var f in t.Removes.ToList())
                Remove(f, t.BackStack ? 1 : 0);
            foreach (var add in t.Adds)
            {
                if (add.Replace)
                {
                    foreach (var old in Added.Where(f => f.ContainerId == add.Container && f != add.Fragment).ToList())
                    {
                        t.Removes.Add(old);
                        Remove(old, t.BackStack ? 1 : 0);
                    }
                }
                Add(add.Fragment, add.Container, add.Tag);
            }
            if (t.BackStack)
                backStack.Add(t);
            Activity.InvalidateOptionsMenu();
        }

        private void Add(Fragment fragment, int container, string tag)
        {
            fragment.Manager = this;
            fragment.ContainerId = container;
            fragment.Tag = tag;
            Added.Add(fragment);
            fragment.MoveTo(HostState);
        }

        private void Remove(Fragment fragment, int state)
        {
            if (Added.Remove(fragment))
                fragment.MoveTo(state);
        }
    }

    public class FragmentActivity : Activity
    {
        public FragmentActivity()
        {
            SupportFragmentManager = new FragmentManager(this);
        }

        public FragmentManager SupportFragmentManager { get; }

        public void SupportInvalidateOptionsMenu() => InvalidateOptionsMenu();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SupportFragmentManager.Dispatch(1);
        }

        protected override void OnStart()
        {
            base.OnStart();
            SupportFragmentManager.Dispatch(2);
            SupportFragmentManager.ExecutePendingTransactions();
            SupportFragmentManager.Dispatch(3);
        }

        protected override void OnResume()
        {
            base.OnResume();
            SupportFragmentManager.Dispatch(4);
        }

        protected override void OnPause()
        {
            SupportFragmentManager.Dispatch(3);
            base.OnPause();
        }

        protected override void OnStop()
        {
            SupportFragmentManager.Dispatch(2);
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            SupportFragmentManager.Dispatch(0);
            base.OnDestroy();
        }

        /// <summary>Back pops the fragment back stack first, then leaves the activity.</summary>
        public override void OnBackPressed()
        {
            if (!SupportFragmentManager.PopBackStackImmediate(null, 0))
                base.OnBackPressed();
        }

        internal override void CreateFragmentMenus(Menu menu)
        {
            foreach (var f in MenuFragments(SupportFragmentManager))
                f.OnCreateOptionsMenu(menu, MenuInflater);
        }

        internal override bool FragmentMenuSelected(IMenuItem item) =>
            MenuFragments(SupportFragmentManager).ToList().Any(f => f.OnOptionsItemSelected(item));

        /// <summary>Fragments with a view that have a menu, each followed by its child fragments, as Android asks them.</summary>
        private static IEnumerable<Fragment> MenuFragments(FragmentManager manager) =>
            manager.Added.Where(f => f.State >= 2).SelectMany(f => (f.HasOptionsMenu ? new[] { f } : new Fragment[0]).Concat(MenuFragments(f.ChildFragmentManager)));
    }
}

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
        public ActionBar SupportActionBar { get; private set; }

        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar) => SupportActionBar = toolbar == null ? null : new ActionBar(toolbar);
    }

    /// <summary>The action bar of an activity, drawn by its toolbar.</summary>
    public class ActionBar : Java.Lang.Object
    {
        private readonly Android.Support.V7.Widget.Toolbar toolbar;

        internal ActionBar(Android.Support.V7.Widget.Toolbar toolbar)
        {
            this.toolbar = toolbar;
        }

        public string Title
        {
            get => toolbar.Title;
            set => toolbar.Title = value;
        }

        public void SetDisplayShowTitleEnabled(bool showTitle) => toolbar.ShowTitle = showTitle;
    }
}
