// Stands in for the Android platform: views in memory, layout inflation from Resources/layout and
// menus from Resources/menu (Android.Views, Android.Util).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Host;
using Android.Util;

namespace Android.Util
{
    public interface IAttributeSet
    {
    }

    /// <summary>The attributes of one layout element; values are read without their namespace.</summary>
    internal sealed class AttributeSet : IAttributeSet
    {
        private readonly XElement element;

        internal AttributeSet(XElement element)
        {
            this.element = element;
        }

        internal string this[string name] => element.Attributes().FirstOrDefault(a => a.Name.LocalName == name)?.Value;

        /// <summary>A text attribute, with @string references looked up.</summary>
        internal string Text(string name)
        {
            var value = this[name];
            return value != null && value.StartsWith("@") ? Device.Value(Device.Id(value)) : value;
        }
    }
}

namespace Android.Animation
{
    public class StateListAnimator : Java.Lang.Object
    {
    }
}

namespace Android.Views.Animations
{
    public enum Dimension
    {
        Absolute = 0,
        RelativeToSelf = 1,
        RelativeToParent = 2
    }

    public class Animation : Java.Lang.Object
    {
        public long Duration { get; set; }

        public bool FillAfter { get; set; }
    }

    public class RotateAnimation : Animation
    {
        public RotateAnimation(float fromDegrees, float toDegrees, Dimension pivotXType, float pivotXValue, Dimension pivotYType, float pivotYValue)
        {
        }
    }
}

namespace Android.Views
{
    [Flags]
    public enum GravityFlags
    {
        CenterHorizontal = 1,
        Left = 3,
        Right = 5,
        CenterVertical = 16,
        Center = 17,
        Top = 48
    }

    public enum WindowFeatures
    {
        NoTitle = 1
    }

    public class Window : Java.Lang.Object
    {
        /// <summary>
        /// Always true here, at any time; Android returns whether the feature is supported and
        /// throws if called after content has been added.
        /// </summary>
        public bool RequestFeature(WindowFeatures featureId) => true;
    }

    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public interface IViewParent
    {
        IViewParent Parent { get; }
    }

    public class View : Java.Lang.Object
    {
        private ViewGroup.LayoutParams layoutParameters;

        public View(Context context)
        {
            Context = context;
        }

        public View(Context context, IAttributeSet attrs) : this(context)
        {
        }

        public Context Context { get; }

        public Resources Resources => Context.Resources;

        /// <summary>
        /// Always null here; Android returns the window's token once the view is attached.
        /// </summary>
        public Android.OS.IBinder WindowToken => null;

        public int Id { get; set; }

        public ViewStates Visibility { get; set; }

        public virtual bool Enabled { get; set; } = true;

        public Java.Lang.Object Tag { get; set; }

        public IViewParent Parent { get; internal set; }

        public ViewGroup.LayoutParams LayoutParameters
        {
            get => layoutParameters;
            set => layoutParameters = value;
        }

        public event EventHandler Click;

        public virtual bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        public bool Focusable { get; set; } = true;

        public float Alpha { get; set; } = 1;

        /// <summary>
        /// Checks only the view's own flag and visibility; Android also refuses in touch mode
        /// unless the view is focusable in touch mode.
        /// </summary>
        public bool RequestFocus() => Focusable && Visibility == ViewStates.Visible;

        public void StartAnimation(Android.Views.Animations.Animation animation)
        {
        }

        public View FindViewById(int id) => Find(id);

        public T FindViewById<T>(int id) where T : View => (T)Find(id);

        /// <summary>
        /// Padding and background colour are ignored in this stub; Android applies both to the
        /// drawn view.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom)
        {
        }

        public void SetBackgroundColor(Color color)
        {
        }

        /// <summary>The view then has that drawable as its background.</summary>
        public void SetBackgroundResource(int resid) => Background = new Android.Graphics.Drawables.Drawable();

        public Android.Graphics.Drawables.Drawable Background { get; set; }

        public Android.Animation.StateListAnimator StateListAnimator { get; set; }

        public ViewTreeObserver ViewTreeObserver { get; } = new ViewTreeObserver();

        public void SetMinimumHeight(int minHeight)
        {
        }

        public void SetWillNotDraw(bool willNotDraw)
        {
        }

        protected virtual void OnFinishInflate()
        {
        }

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        internal virtual View Find(int id) => id != 0 && Id == id ? this : null;

        /// <summary>The child views that are drawn on screen.</summary>
        internal virtual IEnumerable<View> Shown => Enumerable.Empty<View>();

        /// <summary>Appends what a user reads on this view to its line of the screen text.</summary>
        internal virtual void Describe(StringBuilder text)
        {
        }

        /// <summary>Taps row <paramref name="position"/> of a list; false if the view has none.</summary>
        internal virtual bool PerformItem(int position) => false;

        /// <summary>Takes the attributes of a layout element that the user can see.</summary>
        internal virtual void Inflated(AttributeSet attrs)
        {
            if (attrs["id"] != null)
                Id = Device.Id(attrs["id"]);
            Visibility = attrs["visibility"] switch
            {
                "gone" => ViewStates.Gone,
                "invisible" => ViewStates.Invisible,
                _ => ViewStates.Visible
            };
            Enabled = attrs["enabled"] != "false";
        }

        internal void FinishInflate() => OnFinishInflate();
    }

    public class ViewGroup : View, IViewParent
    {
        private readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected virtual void DispatchDraw(Canvas canvas)
        {
        }

        IViewParent IViewParent.Parent => Parent;

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        public virtual void AddView(View child)
        {
            AddView(child, -1);
        }

        public void AddView(View child, int index)
        {
            if (child.Parent != null)
                throw new InvalidOperationException("The specified child already has a parent.");
            child.Parent = this;
            child.LayoutParameters ??= NewLayoutParams();
            children.Insert(index < 0 ? children.Count : index, child);
        }

        public int IndexOfChild(View child) => children.IndexOf(child);

        public void RemoveView(View child)
        {
            if (children.Remove(child))
                child.Parent = null;
        }

        public void RemoveAllViews()
        {
            foreach (var child in children)
                child.Parent = null;
            children.Clear();
        }

        internal virtual LayoutParams NewLayoutParams() => new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

        internal override View Find(int id) => base.Find(id) ?? children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);

        internal override IEnumerable<View> Shown => children;

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int FillParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public int TopMargin { get; set; }

            public int BottomMargin { get; set; }

            /// <summary>
            /// Left and right are dropped here; Android keeps all four margins.
            /// </summary>
            public void SetMargins(int left, int top, int right, int bottom)
            {
                TopMargin = top;
                BottomMargin = bottom;
            }
        }
    }

    public class ContextThemeWrapper : ContextWrapper
    {
        public ContextThemeWrapper()
        {
        }

        /// <summary>
        /// Both arguments are ignored here, so no base context or theme is applied; Android wraps
        /// the base context with that theme.
        /// </summary>
        public ContextThemeWrapper(Context baseContext, int themeResId)
        {
        }
    }

    public class ViewTreeObserver : Java.Lang.Object
    {
    }

    public class LayoutInflater : Java.Lang.Object
    {
        private static readonly ConcurrentDictionary<string, Type> types = new ConcurrentDictionary<string, Type>();
        private readonly Context context;

        private LayoutInflater(Context context)
        {
            this.context = context;
        }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        /// <summary>Builds the view tree of Resources/layout/NAME.xml.</summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var element = XDocument.Load(Device.File("layout", resource)).Root;
            // Android throws an InflateException for a merge layout unless root is given and
            // attachToRoot is true; here a null root fails on a null reference and attachToRoot is
            // not checked.
            if (element.Name.LocalName == "merge")
            {
                foreach (var child in element.Elements())
                    root.AddView(Create(child));
                return root;
            }
            var view = Create(element);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            // These are default parameters for the root; Android builds them from the layout
            // element's own width, height and margin attributes.
            if (root != null)
                view.LayoutParameters = root.NewLayoutParams();
            return view;
        }

        private View Create(XElement element)
        {
            var attrs = new AttributeSet(element);
            if (element.Name.LocalName == "include")
            {
                var included = Inflate(Device.Id(attrs["layout"]), null, false);
                included.Inflated(attrs);
                return included;
            }
            // An AppCompat activity inflates its own versions of the framework widgets, as AppCompat does.
            var tag = element.Name.LocalName;
            var type = context is Android.Support.V7.App.AppCompatActivity && typeof(View).Assembly.GetType("Android.Support.V7.Widget.AppCompat" + tag) is Type compat
                ? compat
                : types.GetOrAdd(tag, TypeOf);
            var view = (View)(type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) }) != null
                ? Activator.CreateInstance(type, context, attrs)
                : Activator.CreateInstance(type, context));
            view.Inflated(attrs);
            if (view is ViewGroup group)
                foreach (var child in element.Elements())
                    group.AddView(Create(child));
            view.FinishInflate();
            return view;
        }

        /// <summary>
        /// The class of a layout tag: a bare name is a framework widget, a dotted name is a class of
        /// the support libraries or of the app, matched without regard to case as Xamarin does.
        /// </summary>
        private static Type TypeOf(string tag)
        {
            var names = tag.Contains('.')
                ? new[] { tag }
                : new[] { "Android.Widget." + tag, "Android.Views." + tag, "Android.Webkit." + tag };
            var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => names.Select(n => a.GetType(n, false, true))).FirstOrDefault(t => t != null);
            return type ?? throw new InvalidOperationException("Binary XML file: Error inflating class " + tag);
        }
    }

    public enum ShowAsAction
    {
        Never = 0,
        IfRoom = 1,
        Always = 2
    }

    public interface IMenu
    {
        IMenuItem Add(string title);

        IMenuItem FindItem(int id);

        int Size();
    }

    public interface IMenuItem
    {
        int ItemId { get; }

        IMenuItem SetIcon(int iconRes);

        IMenuItem SetIcon(Android.Graphics.Drawables.Drawable icon);

        void SetShowAsAction(ShowAsAction actionEnum);

        IMenuItem SetActionView(View view);

        View ActionView { get; }

        IMenuItem SetVisible(bool visible);
    }

    internal sealed class Menu : Java.Lang.Object, IMenu
    {
        internal readonly List<MenuItem> Items = new List<MenuItem>();

        public IMenuItem Add(string title)
        {
            var item = new MenuItem { Title = title };
            Items.Add(item);
            return item;
        }

        public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);

        public int Size() => Items.Count;
    }

    internal sealed class MenuItem : Java.Lang.Object, IMenuItem
    {
        public int ItemId { get; internal set; }

        internal string Title { get; set; }

        internal bool Visible { get; set; } = true;

        public View ActionView { get; private set; }

        /// <summary>
        /// Icons and action placement are ignored in this stub; Android shows them in the app bar.
        /// </summary>
        public IMenuItem SetIcon(int iconRes) => this;

        public IMenuItem SetIcon(Android.Graphics.Drawables.Drawable icon) => this;

        public void SetShowAsAction(ShowAsAction actionEnum)
        {
        }

        public IMenuItem SetActionView(View view)
        {
            ActionView = view;
            return this;
        }

        public IMenuItem SetVisible(bool visible)
        {
            Visible = visible;
            return this;
        }
    }

    public class MenuInflater : Java.Lang.Object
    {
        /// <summary>Adds the items of Resources/menu/NAME.xml.</summary>
        public void Inflate(int menuRes, IMenu menu)
        {
            // Every item, nested in a submenu or group or not, is added flat to this menu; Android
            // gives submenu items their own submenu.
            foreach (var e in XDocument.Load(Device.File("menu", menuRes)).Descendants().Where(e => e.Name.LocalName == "item"))
            {
                var attrs = new AttributeSet(e);
                var item = (MenuItem)menu.Add(attrs.Text("title"));
                item.ItemId = attrs["id"] == null ? 0 : Device.Id(attrs["id"]);
                item.Visible = attrs["visible"] != "false";
            }
        }
    }
}
