// Stands in for the Android platform: the support libraries' widgets (RecyclerView, Toolbar,
// DrawerLayout, design widgets) and compat helpers (Android.Support.*).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.Host;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.V7.Widget
{
    public class RecyclerView : ViewGroup
    {
        private Adapter adapter;

        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public bool ScrollbarFadingEnabled { get; set; }

        /// <summary>
        /// Ignored in this stub, so rows are built without a layout manager; Android lays out and
        /// shows nothing until one is set.
        /// </summary>
        public void SetLayoutManager(LayoutManager layout)
        {
        }

        public void AddItemDecoration(ItemDecoration decor)
        {
        }

        public void SetAdapter(Adapter adapter)
        {
            this.adapter?.Views.Remove(this);
            this.adapter = adapter;
            adapter?.Views.Add(this);
            // Rows are built and bound right here; Android binds them later, in the layout pass
            // that follows.
            Rebuild();
        }

        public Adapter GetAdapter() => adapter;

        public int GetChildAdapterPosition(View child) => adapter?.Holders.FindIndex(h => h.ItemView == child) ?? -1;

        public int GetChildPosition(View child) => GetChildAdapterPosition(child);

        /// <summary>
        /// Does nothing here; Android asks the layout manager to scroll that row into view.
        /// </summary>
        public void ScrollToPosition(int position)
        {
        }

        /// <summary>Creates and binds a row for every item, so each can be read and tapped.</summary>
        internal void Rebuild()
        {
            RemoveAllViews();
            if (adapter == null)
                return;
            adapter.Holders.Clear();
            for (int i = 0; i < adapter.ItemCount; i++)
            {
                // One holder per item and none reused, unlike Android, which creates holders only
                // for rows on screen and recycles them as it scrolls.
                var holder = adapter.OnCreateViewHolder(this, adapter.GetItemViewType(i));
                holder.Owner = adapter;
                adapter.Holders.Add(holder);
                adapter.OnBindViewHolder(holder, i);
                AddView(holder.ItemView);
            }
        }

        internal override bool PerformItem(int position)
        {
            var row = GetChildAt(position);
            return row != null && (row.PerformClick() || true);
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal readonly List<RecyclerView> Views = new List<RecyclerView>();
            internal readonly List<ViewHolder> Holders = new List<ViewHolder>();

            public abstract int ItemCount { get; }

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            public virtual int GetItemViewType(int position) => 0;

            /// <summary>Every change redraws all rows, so each item always has its bound row.</summary>
            public void NotifyDataSetChanged()
            {
                foreach (var view in Views)
                    view.Rebuild();
            }

            /// <summary>
            /// Android updates only the named rows and animates the change; here each of these
            /// calls rebuilds the whole list.
            /// </summary>
            public void NotifyItemInserted(int position) => NotifyDataSetChanged();

            public void NotifyItemRemoved(int position) => NotifyDataSetChanged();

            public void NotifyItemRangeChanged(int positionStart, int itemCount) => NotifyDataSetChanged();
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView)
            {
                ItemView = itemView;
            }

            public View ItemView { get; }

            public int AdapterPosition => Owner?.Holders.IndexOf(this) ?? -1;

            internal Adapter Owner { get; set; }
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
        }

        /// <summary>Rows are not laid out here, so the offsets a decoration asks for are not applied.</summary>
        public abstract class ItemDecoration : Java.Lang.Object
        {
            public virtual void GetItemOffsets(Android.Graphics.Rect outRect, View view, RecyclerView parent, State state)
            {
            }
        }

        public class State : Java.Lang.Object
        {
        }
    }

    public class AppCompatImageButton : ImageButton
    {
        public AppCompatImageButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class AppCompatCheckBox : CheckBox
    {
        public AppCompatCheckBox(Context context) : base(context)
        {
        }

        public AppCompatCheckBox(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public Android.Content.Res.ColorStateList SupportButtonTintList { get; set; }
    }

    public class SwitchCompat : CompoundButton
    {
        public SwitchCompat(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class AppCompatRadioButton : RadioButton
    {
        public AppCompatRadioButton(Context context) : base(context)
        {
        }
    }

    public class AppCompatRatingBar : RatingBar
    {
        public AppCompatRatingBar(Context context) : base(context)
        {
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context)
        {
        }

        public bool StackFromEnd { get; set; }
    }

    public class Toolbar : ViewGroup
    {
        private string title = "";

        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public string Title
        {
            get => title;
            set => title = value ?? "";
        }

        internal bool ShowTitle { get; set; } = true;

        internal event EventHandler NavigationClick
        {
            add
            {
                if (FindViewById(Android.Resource.Id.Home) == null)
                    AddView(new ImageButton(Context) { Id = Android.Resource.Id.Home }, 0);
                FindViewById(Android.Resource.Id.Home).Click += value;
            }
            remove => FindViewById(Android.Resource.Id.Home).Click -= value;
        }

        internal override void Describe(StringBuilder text)
        {
            if (ShowTitle)
                text.Append(" \"").Append(title).Append('"');
        }
    }
}

namespace Android.Support.V4.Widget
{
    public class NestedScrollView : FrameLayout
    {
        public NestedScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    /// <summary>Pull to refresh: a tap on it stands for the pull and raises Refresh.</summary>
    public class SwipeRefreshLayout : ViewGroup
    {
        public SwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public event EventHandler Refresh;

        public bool Refreshing { get; set; }

        /// <summary>
        /// The colours are ignored here; Android uses them for the spinning progress indicator.
        /// </summary>
        public void SetColorSchemeColors(params int[] colors)
        {
        }

        public override bool PerformClick()
        {
            if (Refresh == null || Refreshing)
                return false;
            Refreshing = true;
            Refresh(this, EventArgs.Empty);
            return true;
        }
    }

    public class DrawerLayout : ViewGroup
    {
        private readonly HashSet<View> open = new HashSet<View>();
        private IDrawerListener listener;

        public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public void SetDrawerListener(IDrawerListener listener) => this.listener = listener;

        /// <summary>
        /// The listener hears of it at once here; Android calls it after the opening animation
        /// ends, and also reports slide and state changes.
        /// </summary>
        public void OpenDrawer(View drawerView)
        {
            if (open.Add(drawerView))
                listener?.OnDrawerOpened(drawerView);
        }

        public void CloseDrawer(View drawerView)
        {
            if (open.Remove(drawerView))
                listener?.OnDrawerClosed(drawerView);
        }

        internal void Toggle()
        {
            var drawer = GetChildAt(1);
            if (open.Contains(drawer))
                CloseDrawer(drawer);
            else
                OpenDrawer(drawer);
        }

        /// <summary>The first child is the content; the others are drawers, drawn only while open.</summary>
        internal override IEnumerable<View> Shown => base.Shown.Where((v, i) => i == 0 || open.Contains(v));

        public interface IDrawerListener
        {
            void OnDrawerClosed(View drawerView);

            void OnDrawerOpened(View drawerView);
        }
    }
}

namespace Android.Support.V7.App
{
    public class ActionBarDrawerToggle : Java.Lang.Object, Android.Support.V4.Widget.DrawerLayout.IDrawerListener
    {
        /// <summary>The toolbar's navigation button opens and closes the drawer.</summary>
        public ActionBarDrawerToggle(Activity activity, Android.Support.V4.Widget.DrawerLayout drawerLayout, Android.Support.V7.Widget.Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes)
        {
            // Only the navigation click is wired; the activity and both description resources are
            // ignored and no drawer icon is drawn, whereas Android's toggle draws one and uses
            // those descriptions.
            toolbar.NavigationClick += (s, e) => drawerLayout.Toggle();
        }

        /// <summary>
        /// Empty here; Android's toggle updates its icon and content description when the drawer
        /// opens or closes.
        /// </summary>
        public virtual void OnDrawerClosed(View drawerView)
        {
        }

        public virtual void OnDrawerOpened(View drawerView)
        {
        }

        /// <summary>
        /// Does nothing here; Android sets the icon to match whether the drawer is open.
        /// </summary>
        public void SyncState()
        {
        }

        public void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
        }
    }
}

namespace Android.Support.Design.Widget
{
    public class CoordinatorLayout : ViewGroup
    {
        public CoordinatorLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        internal override ViewGroup.LayoutParams NewLayoutParams() => new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public Behavior Behavior { get; set; }
        }

        public abstract class Behavior : Java.Lang.Object
        {
        }
    }

    public class AppBarLayout : LinearLayout
    {
        public AppBarLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public void SetExpanded(bool expanded)
        {
        }

        internal override ViewGroup.LayoutParams NewLayoutParams() => new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

        public new class LayoutParams : LinearLayout.LayoutParams
        {
            public const int ScrollFlagScroll = 1;
            public const int ScrollFlagEnterAlways = 4;

            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public int ScrollFlags { get; set; }
        }
    }

    /// <summary>A row of tabs; choosing one (item N) selects it and fires TabSelected.</summary>
    public class TabLayout : FrameLayout
    {
        private readonly List<Tab> tabs = new List<Tab>();

        public TabLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public event EventHandler<TabSelectedEventArgs> TabSelected;

        public int TabCount => tabs.Count;

        public int SelectedTabPosition { get; private set; } = -1;

        public Tab NewTab() => new Tab(this);

        /// <summary>The first tab added is selected, as on Android.</summary>
        public void AddTab(Tab tab)
        {
            tab.Position = tabs.Count;
            tabs.Add(tab);
            if (SelectedTabPosition < 0)
                tab.Select();
        }

        public Tab GetTabAt(int index) => index >= 0 && index < tabs.Count ? tabs[index] : null;

        public void RemoveAllTabs()
        {
            tabs.Clear();
            SelectedTabPosition = -1;
        }

        internal override bool PerformItem(int position)
        {
            GetTabAt(position)?.Select();
            return position >= 0 && position < tabs.Count;
        }

        internal override void Describe(StringBuilder text)
        {
            foreach (var tab in tabs)
                text.Append(" \"").Append(tab.Text).Append(tab.Position == SelectedTabPosition ? "\"(selected)" : "\"");
        }

        public class Tab : Java.Lang.Object
        {
            private readonly TabLayout parent;

            internal Tab(TabLayout parent)
            {
                this.parent = parent;
            }

            public string Text { get; private set; }

            public int Position { get; internal set; } = -1;

            public Tab SetText(string text)
            {
                Text = text;
                return this;
            }

            public void Select()
            {
                // Choosing the tab already selected does nothing here; Android reports it through
                // a separate reselected callback.
                if (Position < 0 || parent.SelectedTabPosition == Position)
                    return;
                parent.SelectedTabPosition = Position;
                parent.TabSelected?.Invoke(parent, new TabSelectedEventArgs(this));
            }
        }

        public class TabSelectedEventArgs : EventArgs
        {
            public TabSelectedEventArgs(Tab tab)
            {
                Tab = tab;
            }

            public Tab Tab { get; }
        }
    }

    public class FloatingActionButton : ImageButton
    {
        public FloatingActionButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public void Show() => Visibility = ViewStates.Visible;
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static int GetColor(Context context, int id) => context.Resources.GetColor(id);

        /// <summary>The app's drawable; an image view showing it names it on the screen text.</summary>
        public static Android.Graphics.Drawables.Drawable GetDrawable(Context context, int id) => new Android.Graphics.Drawables.Drawable { Source = Device.Name(id) };

        /// <summary>Granted once the user has allowed it when the app asked (a fresh install has none).</summary>
        public static Android.Content.PM.Permission CheckSelfPermission(Context context, string permission) =>
            Device.Granted.Contains(permission) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;
    }
}

namespace Android.Support.V4.App
{
    public class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            private string title;
            private string text;

            public Builder(Context context)
            {
            }

            public Builder SetColor(int argb) => this;

            public Builder SetSmallIcon(int icon) => this;

            public Builder SetContentTitle(string title)
            {
                this.title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                this.text = text;
                return this;
            }

            public Builder SetWhen(long when) => this;

            public Builder SetOngoing(bool ongoing) => this;

            public Builder SetTicker(string tickerText) => this;

            public Builder SetProgress(int max, int progress, bool indeterminate) => this;

            /// <summary>
            /// The notification holds only the title and text joined by a colon; colour, icon,
            /// time, ticker, progress and ongoing flag are dropped, unlike Android.
            /// </summary>
            public Notification Build() => new Notification { Text = title + ": " + text };
        }
    }
}
