using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;

namespace Conference.Helpers
{
    public static class BadgeHelper
    {
        /// <summary>
        /// A small rounded label with the title, filled with the colour ("#RRGGBB") and written in
        /// black or white, whichever reads better on it. A missing or malformed colour leaves the
        /// label unfilled.
        /// </summary>
        public static View Create(Context context, string title, string color)
        {
            var badge = new TextView(context);
            badge.Text = title;

            var layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            layoutParams.SetMargins(0, 0, DimensionHelper.DpToPx(4), DimensionHelper.DpToPx(4));
            badge.LayoutParameters = layoutParams;
            badge.SetPadding(DimensionHelper.DpToPx(6), DimensionHelper.DpToPx(2), DimensionHelper.DpToPx(6), DimensionHelper.DpToPx(2));

            if (!string.IsNullOrWhiteSpace(color))
            {
                try
                {
                    var fill = Color.ParseColor(color);
                    var background = new GradientDrawable();
                    background.SetCornerRadius(DimensionHelper.DpToPx(4));
                    background.SetColor(fill);
                    badge.Background = background;
                    badge.SetTextColor(AndroidColorHelper.ContrastColor(fill));
                }
                catch (System.Exception)
                {
                }
            }

            return badge;
        }
    }
}
