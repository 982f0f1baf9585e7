using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Support.V4.Content;
using Android.Widget;

namespace Conference.Helpers
{
    public static class ViewExtensions
    {
        /// <summary>
        /// A drawable tinted with a colour resource.
        /// </summary>
        public static Drawable GetTintedDrawable(this Resources resources, Context context, int drawableId, int colorId)
        {
            var drawable = ContextCompat.GetDrawable(context, drawableId);
            drawable.SetTint(ContextCompat.GetColor(context, colorId));
            return drawable;
        }

        /// <summary>
        /// Puts a tinted icon at the start of a text field.
        /// </summary>
        public static void SetLeftDrawable(this TextView view, int drawableId, int colorId)
        {
            view.SetCompoundDrawablesWithIntrinsicBounds(view.Resources.GetTintedDrawable(view.Context, drawableId, colorId), null, null, null);
        }

        /// <summary>
        /// Puts a tinted icon above a button's text.
        /// </summary>
        public static void SetTopDrawable(this TextView view, int drawableId, int colorId)
        {
            view.SetCompoundDrawablesWithIntrinsicBounds(null, view.Resources.GetTintedDrawable(view.Context, drawableId, colorId), null, null);
        }
    }
}
