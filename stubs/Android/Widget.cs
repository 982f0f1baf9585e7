// Stands in for the Android platform: the framework widgets, adapters that create and bind a row
// for every item, and toasts (Android.Widget, Android.Text, Android.Graphics).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Graphics;
using Android.Host;
using Android.Util;
using Android.Views;
using Java.Lang;
using Exception = System.Exception;

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public static Color White => new Color(unchecked((int)0xffffffff));

        public static Color LightGray => new Color(unchecked((int)0xffd3d3d3));

        public static Color DarkGray => new Color(unchecked((int)0xffa9a9a9));

        public static Color Black => new Color(unchecked((int)0xff000000));

        public static Color Blue => new Color(unchecked((int)0xff0000ff));

        public static Color Green => new Color(unchecked((int)0xff00ff00));

        public static Color Red => new Color(unchecked((int)0xffff0000));

        public static Color Yellow => new Color(unchecked((int)0xffffff00));

        /// <summary>
        /// Unlike Android's Color.parseColor, this stub also takes hex without the leading '#' and
        /// gives a short value such as "#FFF" full alpha. It does not know color names such as
        /// "red", and bad input throws FormatException. Android accepts #RRGGBB, #AARRGGBB and a
        /// set of names, and throws IllegalArgumentException otherwise.
        /// </summary>
        public static Color ParseColor(string colorString)
        {
            var hex = colorString.TrimStart('#');
            var value = Convert.ToUInt32(hex, 16);
            return new Color(unchecked((int)(hex.Length <= 6 ? value | 0xff000000 : value)));
        }

        public static implicit operator int(Color color) => color.argb;
    }

    public class Canvas : Java.Lang.Object
    {
        /// <summary>
        /// Both drawing calls are empty here and nothing is painted. Android draws the line or
        /// circle onto the canvas with the given paint.
        /// </summary>
        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint)
        {
        }

        public void DrawCircle(float cx, float cy, float radius, Paint paint)
        {
        }
    }

    [Flags]
    public enum PaintFlags
    {
        AntiAlias = 1
    }

    public class Paint : Java.Lang.Object
    {
        public Color Color { get; set; }

        public float StrokeWidth { get; set; }

        public PaintFlags Flags { get; set; }

        public void SetStyle(Style style)
        {
        }

        public sealed class Style : Java.Lang.Object
        {
            public static readonly Style Stroke = new Style();
        }
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2
    }

    public class Typeface : Java.Lang.Object
    {
        public static readonly Typeface Default = new Typeface();
    }
}

namespace Android.Text
{
    public enum SpanTypes
    {
        ExclusiveExclusive = 33
    }

    public class SpannableString : Java.Lang.Object, ICharSequence
    {
        private readonly string text;

        public SpannableString(string source)
        {
            text = source;
        }

        internal List<object> Spans { get; } = new List<object>();

        /// <summary>
        /// Only the span object is kept; start, end and flags are dropped. Android attaches the
        /// span to that character range with those flags.
        /// </summary>
        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags) => Spans.Add(what);

        public override string ToString() => text;
    }

    public interface ISpanned : ICharSequence
    {
    }

    public static class Html
    {
        private sealed class Spanned : Java.Lang.Object, ISpanned
        {
            private readonly string text;

            internal Spanned(string text)
            {
                this.text = text;
            }

            public override string ToString() => text;
        }

        /// <summary>The text a user reads: tags dropped, line breaks kept, entities decoded.</summary>
        public static ISpanned FromHtml(string source)
        {
            // Only the plain text survives here. Android's Html.fromHtml also keeps bold, italic,
            // links and other markup as spans on the returned text.
            var text = Regex.Replace(source ?? "", "<br\\s*/?>|</p>", "\n", RegexOptions.IgnoreCase);
            return new Spanned(System.Net.WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]+>", "")).Trim());
        }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text)
        {
            Text = text;
        }

        public IEnumerable<char> Text { get; }
    }
}

namespace Android.Text.Style
{
    public abstract class ClickableSpan : Java.Lang.Object
    {
        public abstract void OnClick(View widget);
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod
    {
    }

    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        public static LinkMovementMethod Instance { get; } = new LinkMovementMethod();
    }

    public class ScrollingMovementMethod : Java.Lang.Object, IMovementMethod
    {
    }
}

namespace Android.Text.Util
{
    [Flags]
    public enum MatchOptions
    {
        WebUrls = 1,
        EmailAddresses = 2,
        PhoneNumbers = 4
    }

    public static class Linkify
    {
        /// <summary>Makes the web addresses, e-mail addresses and phone numbers in the text tappable.</summary>
        public static bool AddLinks(Android.Widget.TextView text, MatchOptions mask)
        {
            var links = new List<object>();
            if (mask.HasFlag(MatchOptions.WebUrls))
                links.AddRange(Regex.Matches(text.Text, @"https?://\S+|www\.\S+").Select(m => (object)(m.Value.StartsWith("www.") ? "http://" + m.Value : m.Value)));
            if (mask.HasFlag(MatchOptions.EmailAddresses))
                links.AddRange(Regex.Matches(text.Text, @"[\w.+-]+@[\w-]+\.[\w.-]+").Select(m => (object)("mailto:" + m.Value)));
            if (mask.HasFlag(MatchOptions.PhoneNumbers))
                links.AddRange(Regex.Matches(text.Text, @"\+?\d[\d /-]{6,}\d").Select(m => (object)("tel:" + m.Value.Replace(" ", ""))));
            // Android attaches URLSpan objects to the text itself. Here the URI strings go into
            // the view's Links list instead, and the next change of Text clears them.
            text.Links = links.Count > 0 ? links : null;
            return links.Count > 0;
        }
    }
}

namespace Android.Widget
{
    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        private readonly string text;

        private Toast(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// The context and duration are ignored. Show records the text through Device.Record and
        /// displays nothing, unlike Android, which shows a toast on screen.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => Device.Record("toast", text);
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        internal override ViewGroup.LayoutParams NewLayoutParams() => new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public GravityFlags Gravity { get; set; }
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// The Java handle and ownership are ignored, and the view gets a null context. The Android
        /// binding instead wraps the existing Java object.
        /// </summary>
        public LinearLayout(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(null)
        {
        }

        public Orientation Orientation { get; set; }

        public bool BaselineAligned { get; set; }

        public void SetGravity(GravityFlags gravity)
        {
        }

        /// <summary>As on Android: a vertical layout's children fill its width, a horizontal one's wrap.</summary>
        internal override ViewGroup.LayoutParams NewLayoutParams() => Orientation == Orientation.Vertical
            ? new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
            : new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(int width, int height, float weight) : base(width, height)
            {
            }

            public GravityFlags Gravity { get; set; }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }

        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public void SetGravity(GravityFlags gravity)
        {
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class TextView : View
    {
        private string text = "";

        /// <summary>Icons beside the text; they add nothing to what is read on the screen.</summary>
        public void SetCompoundDrawablesWithIntrinsicBounds(Android.Graphics.Drawables.Drawable left, Android.Graphics.Drawables.Drawable top, Android.Graphics.Drawables.Drawable right, Android.Graphics.Drawables.Drawable bottom)
        {
        }

        public TextView(Context context) : base(context)
        {
        }

        public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public virtual string Text
        {
            get => text;
            set
            {
                var before = text;
                text = value ?? "";
                // Setting the same text again fires no TextChanged here. Android's setText
                // notifies text watchers on every call.
                if (before == text)
                    return;
                // Any text change clears the error here, including one made in code. Android's
                // documentation resets it only when key events change the text.
                Error = null;
                Links = null;
                TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs(text));
            }
        }

        public ICharSequence TextFormatted
        {
            // The getter returns a plain string, so spans set through the setter are not given
            // back. Android returns the stored CharSequence with its spans.
            get => new Java.Lang.String(Text);
            set
            {
                Text = value?.ToString();
                Links = (value as Android.Text.SpannableString)?.Spans;
            }
        }

        /// <summary>What a tap on the text follows: clickable spans or linkified addresses.</summary>
        internal List<object> Links { get; set; }

        public Android.Text.Method.IMovementMethod MovementMethod { get; set; }

        public GravityFlags Gravity { get; set; }

        public void SetMinHeight(int minHeight)
        {
        }

        public void SetTypeface(Typeface tf, TypefaceStyle style)
        {
        }

        public void SetAllCaps(bool allCaps)
        {
        }

        public void SetTextSize(ComplexUnitType unit, float size)
        {
        }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(Android.Views.InputMethods.ImeAction actionId)
            {
                ActionId = actionId;
            }

            public Android.Views.InputMethods.ImeAction ActionId { get; }

            public bool Handled { get; set; }
        }

        /// <summary>A tap on linked text follows its first link, as LinkMovementMethod does.</summary>
        public override bool PerformClick()
        {
            var link = Links?.FirstOrDefault();
            if (link is Android.Text.Style.ClickableSpan span)
            {
                span.OnClick(this);
                return true;
            }
            if (link is string uri)
            {
                Context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri)));
                return true;
            }
            return base.PerformClick();
        }

        public string Hint { get; set; }

        public event EventHandler<Android.Text.TextChangedEventArgs> TextChanged;

        public void SetText(int resid) => Text = Context.GetString(resid);

        public void SetHint(int resid) => Hint = Context.GetString(resid);

        /// <summary>The error a user sees next to the field until the text changes.</summary>
        public void SetError(string error, Android.Graphics.Drawables.Drawable icon) => Error = error;

        internal string Error { get; private set; }

        public void SetTextColor(Color color)
        {
        }

        public void SetHintTextColor(Color color)
        {
        }

        internal override void Inflated(AttributeSet attrs)
        {
            base.Inflated(attrs);
            text = attrs.Text("text") ?? "";
            Hint = attrs.Text("hint");
        }

        internal override void Describe(StringBuilder text)
        {
            if (Text.Length > 0 || Hint == null)
                text.Append(" \"").Append(Text.Replace("\n", "\\n")).Append('"');
            else
                text.Append(" (hint \"").Append(Hint).Append("\")");
            if (Error != null)
                text.Append(" (error \"").Append(Error).Append("\")");
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }

        public event EventHandler<EditorActionEventArgs> EditorAction;

        public EditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }

        public Button(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public Button(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs)
        {
        }
    }

    /// <summary>A two-state button: a tap toggles it and CheckedChange tells of every change.</summary>
    public abstract class CompoundButton : Button
    {
        private bool isChecked;

        protected CompoundButton(Context context) : base(context)
        {
        }

        protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public void SetButtonDrawable(Android.Graphics.Drawables.Drawable drawable)
        {
        }

        public virtual bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public override bool PerformClick()
        {
            Checked = !Checked;
            base.PerformClick();
            return true;
        }

        internal override void Inflated(AttributeSet attrs)
        {
            base.Inflated(attrs);
            isChecked = attrs["checked"] == "true";
        }

        internal override void Describe(StringBuilder text)
        {
            base.Describe(text);
            text.Append(Checked ? " [x]" : " [ ]");
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context)
        {
        }

        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context)
        {
        }

        /// <summary>A tap checks a radio button; only another button of its group unchecks it.</summary>
        public override bool PerformClick()
        {
            // Android's RadioButton runs its click listeners after checking. This override never
            // calls the base method, so Click handlers do not run.
            Checked = true;
            return true;
        }
    }

    /// <summary>Keeps one of its radio buttons checked; buttons added without an id get a generated one.</summary>
    public class RadioGroup : LinearLayout
    {
        private static int nextId = 1;

        public RadioGroup(Context context) : base(context)
        {
        }

        public int CheckedRadioButtonId { get; private set; } = -1;

        public override void AddView(View child)
        {
            base.AddView(child);
            if (!(child is RadioButton button))
                return;
            if (child.Id == 0)
                child.Id = nextId++;
            button.CheckedChange += (s, e) =>
            {
                if (!e.IsChecked)
                    return;
                CheckedRadioButtonId = button.Id;
                for (int i = 0; i < ChildCount; i++)
                    if (GetChildAt(i) is RadioButton other && other != button)
                        other.Checked = false;
            };
        }

        public new class LayoutParams : LinearLayout.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }

    /// <summary>Stars from 0 to NumStars; "item" on it sets the rating a user taps.</summary>
    public class RatingBar : View
    {
        public RatingBar(Context context) : base(context)
        {
        }

        public float Rating { get; set; }

        public int NumStars { get; set; } = 5;

        public float StepSize { get; set; } = 0.5f;

        internal override bool PerformItem(int position)
        {
            if (position < 0 || position > NumStars)
                return false;
            Rating = position;
            return true;
        }

        internal override void Describe(StringBuilder text) => text.Append(' ').Append(Rating).Append('/').Append(NumStars);
    }

    /// <summary>A spinning wheel while something loads; shown on the screen text when visible.</summary>
    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context)
        {
        }

        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>What the view shows: a drawable's name or a picture file's name.</summary>
        private string image;

        public void SetImageResource(int resId)
        {
            image = Device.Name(resId);
        }

        public void SetImageDrawable(Android.Graphics.Drawables.Drawable drawable)
        {
            image = drawable?.Source;
        }

        /// <summary>Shows the picture; null clears the view.</summary>
        public void SetImageBitmap(Bitmap bm)
        {
            image = bm == null ? null : "bitmap " + bm.Width + "x" + bm.Height;
        }

        internal override void Describe(System.Text.StringBuilder text)
        {
            base.Describe(text);
            if (image != null)
                text.Append(" image=").Append(image);
        }

        public void SetScaleType(ScaleType scaleType)
        {
        }

        public void SetColorFilter(Color color)
        {
        }

        public sealed class ScaleType : Java.Lang.Object
        {
            public static readonly ScaleType FitXy = new ScaleType();
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context)
        {
        }

        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public interface IFilterable
    {
        Filter Filter { get; }
    }

    public abstract class BaseAdapter : Java.Lang.Object
    {
        internal event Action Changed;

        public abstract int Count { get; }

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public void NotifyDataSetChanged() => Changed?.Invoke();

        public void NotifyDataSetInvalidated() => Changed?.Invoke();

        /// <summary>A row for every item, as a list shows them.</summary>
        internal List<View> Rows(ViewGroup parent) => Enumerable.Range(0, Count).Select(i => GetView(i, null, parent)).ToList();
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }

        public override Java.Lang.Object GetItem(int position) => this[position] as Java.Lang.Object;
    }

    /// <summary>Filters an adapter's items on a worker thread and publishes the result on the UI thread.</summary>
    public abstract class Filter : Java.Lang.Object
    {
        protected abstract FilterResults PerformFiltering(ICharSequence constraint);

        protected abstract void PublishResults(ICharSequence constraint, FilterResults results);

        public void InvokeFilter(string constraint)
        {
            var text = new Java.Lang.String(constraint);
            System.Threading.Tasks.Task.Run(() =>
            {
                var results = PerformFiltering(text);
                Device.Post(() => PublishResults(text, results));
            });
        }

        public class FilterResults : Java.Lang.Object
        {
            public Java.Lang.Object Values { get; set; }

            public int Count { get; set; }
        }
    }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }

            public View View { get; }

            public int Position { get; }

            public long Id { get; }
        }

        public class ItemSelectedEventArgs : ItemClickEventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) : base(parent, view, position, id)
            {
            }
        }
    }

    /// <summary>Shows the selected item's row; choosing another row fires ItemSelected on the UI thread.</summary>
    public class Spinner : AdapterView
    {
        private BaseAdapter adapter;
        private int selected = -1;
        private int notified = -1;

        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public BaseAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter != null)
                    adapter.Changed -= Rebuild;
                adapter = value;
                // A null adapter throws here, whereas Android's Spinner accepts a null adapter.
                adapter.Changed += Rebuild;
                selected = notified = -1;
                SetSelection(0);
            }
        }

        public int SelectedItemPosition => selected;

        public Java.Lang.Object SelectedItem => selected < 0 ? null : adapter.GetItem(selected);

        public void SetSelection(int position, bool animate) => SetSelection(position);

        public void SetSelection(int position)
        {
            if (adapter == null || position < 0 || position >= adapter.Count)
                return;
            selected = position;
            Rebuild();
            Device.Post(() =>
            {
                if (selected == notified || selected < 0)
                    return;
                notified = selected;
                ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, GetChildAt(0), selected, adapter.GetItemId(selected)));
            });
        }

        private void Rebuild()
        {
            RemoveAllViews();
            if (selected >= 0 && selected < adapter.Count)
                AddView(adapter.GetView(selected, null, this));
        }

        internal override bool PerformItem(int position)
        {
            if (adapter == null || position < 0 || position >= adapter.Count)
                return false;
            SetSelection(position);
            return true;
        }
    }

    /// <summary>Typing filters the adapter and drops down its rows; choosing a row fills in its text.</summary>
    public class AutoCompleteTextView : EditText
    {
        private BaseAdapter adapter;
        private List<View> rows = new List<View>();
        private bool dropDown;
        private bool replacing;
        private int threshold = 2;

        public AutoCompleteTextView(Context context) : base(context)
        {
        }

        public AutoCompleteTextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public event EventHandler<AdapterView.ItemClickEventArgs> ItemClick;

        public BaseAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter != null)
                    adapter.Changed -= Rebuild;
                adapter = value;
                if (adapter != null)
                    adapter.Changed += Rebuild;
            }
        }

        public override string Text
        {
            get => base.Text;
            set
            {
                base.Text = value;
                if (replacing || !Enabled || !(adapter is IFilterable filterable))
                    return;
                if (base.Text.Length >= threshold)
                    filterable.Filter.InvokeFilter(base.Text);
                else
                    dropDown = false;
            }
        }

        private void Rebuild()
        {
            // The rows sit in the drop-down's own list, as on Android.
            rows = adapter.Rows(new FrameLayout(Context));
            dropDown = rows.Count > 0 && base.Text.Length >= threshold;
        }

        internal override IEnumerable<View> Shown => dropDown ? rows : base.Shown;

        internal override void Inflated(AttributeSet attrs)
        {
            base.Inflated(attrs);
            threshold = int.TryParse(attrs["completionThreshold"], out var t) ? t : 2;
        }

        internal override bool PerformItem(int position)
        {
            if (!dropDown || position < 0 || position >= rows.Count)
                return false;
            replacing = true;
            Text = (rows[position] as TextView ?? rows[position].Find(Android.Resource.Id.Text1) as TextView)?.Text;
            replacing = false;
            dropDown = false;
            ItemClick?.Invoke(this, new AdapterView.ItemClickEventArgs(null, rows[position], position, adapter.GetItemId(position)));
            return true;
        }
    }

    public class SearchView : LinearLayout
    {
        private IOnQueryTextListener listener;

        /// <summary>A search box: the search button, the query text and the close button.</summary>
        public SearchView(Context context) : base(context)
        {
            var query = new EditText(context) { Id = Android.Resource.Id.SearchSrcText, Visibility = ViewStates.Gone };
            query.TextChanged += (s, e) => listener?.OnQueryTextChange(query.Text);
            var open = new ImageView(context) { Id = Android.Resource.Id.SearchButton };
            open.Click += (s, e) => Iconified = false;
            var close = new ImageView(context) { Id = Android.Resource.Id.SearchCloseBtn, Visibility = ViewStates.Gone };
            close.Click += (s, e) =>
            {
                query.Text = "";
                Iconified = true;
            };
            AddView(open);
            AddView(query);
            AddView(close);
        }

        public bool Iconified
        {
            get => GetChildAt(1).Visibility != ViewStates.Visible;
            set
            {
                GetChildAt(0).Visibility = value ? ViewStates.Visible : ViewStates.Gone;
                GetChildAt(1).Visibility = GetChildAt(2).Visibility = value ? ViewStates.Gone : ViewStates.Visible;
            }
        }

        /// <summary>
        /// Nothing in this stub calls OnQueryTextSubmit, and the listener's return values are
        /// ignored. Android's SearchView calls it when the user submits the query.
        /// </summary>
        public void SetOnQueryTextListener(IOnQueryTextListener listener) => this.listener = listener;

        public interface IOnQueryTextListener
        {
            bool OnQueryTextChange(string newText);

            bool OnQueryTextSubmit(string query);
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        /// <summary>The picture file it was read from, if any.</summary>
        internal string Source { get; set; }

        internal byte[] Bytes { get; private set; }

        public void SetAlpha(int alpha)
        {
        }

        /// <summary>Each view here has a drawable of its own, so it is already safe to change.</summary>
        public Drawable Mutate() => this;

        public void SetTint(int tintColor)
        {
        }

        /// <summary>Reads a picture file; null when there is none.</summary>
        public static Drawable CreateFromPath(string pathName)
        {
            // Only a missing file gives null, and the bytes are kept without decoding. Android
            // returns null whenever the file cannot be decoded as an image.
            return System.IO.File.Exists(pathName) ? new Drawable { Source = System.IO.Path.GetFileName(pathName), Bytes = System.IO.File.ReadAllBytes(pathName) } : null;
        }
    }

    public class GradientDrawable : Drawable
    {
        public void SetColor(int argb)
        {
        }

        public void SetStroke(int width, int color)
        {
        }

        public void SetCornerRadius(float radius)
        {
        }
    }
}

namespace Android.Widget
{
    /// <summary>The date a picker shows, as yyyy-MM-dd text.</summary>
    public class DatePicker : TextView
    {
        public DatePicker(Context context) : base(context)
        {
        }
    }

    /// <summary>The time a picker shows, as HH:mm text.</summary>
    public class TimePicker : TextView
    {
        public TimePicker(Context context) : base(context)
        {
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        Go = 2,
        Search = 3,
        Send = 4,
        Done = 6
    }
}

namespace Android.Webkit
{
    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }

        public bool UseWideViewPort { get; set; }

        public bool LoadWithOverviewMode { get; set; }

        public bool BuiltInZoomControls { get; set; }

        public void SetSupportZoom(bool support)
        {
        }
    }

    /// <summary>Shows the address of the page it was asked to load.</summary>
    public class WebView : Android.Widget.FrameLayout
    {
        private string url;

        public WebView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();

        public void LoadUrl(string url) => this.url = url;

        internal override void Describe(StringBuilder text) => text.Append(" \"").Append(url).Append('"');
    }
}
