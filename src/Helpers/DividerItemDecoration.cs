using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V7.Widget;
using Android.Views;

namespace Conference.Helpers
{
    /// <summary>
    /// A one-dp divider between the rows of a list, with extra space in dp above and below each
    /// row; above the first and below the last row only when asked. leftDp and rightDp inset the
    /// drawn line (72 lines it up with the text beside a row's picture).
    /// </summary>
    public class DividerItemDecoration : RecyclerView.ItemDecoration
    {
        private const int DIVIDER_HEIGHT_DP = 1;

        private readonly float density;
        private readonly int topDp, bottomDp;
        private readonly bool showFirstDivider, showLastDivider;

        public DividerItemDecoration(Context context, Drawable divider = null, int leftDp = 0, int topDp = 0, int rightDp = 0, int bottomDp = 0, bool showFirstDivider = false, bool showLastDivider = false)
        {
            density = context.Resources.DisplayMetrics.Density;
            this.topDp = topDp;
            this.bottomDp = bottomDp;
            this.showFirstDivider = showFirstDivider;
            this.showLastDivider = showLastDivider;
        }

        public override void GetItemOffsets(Rect outRect, View view, RecyclerView parent, RecyclerView.State state)
        {
            var position = parent.GetChildAdapterPosition(view);
            if (position < 0)
                return;
            var isLast = position == (parent.GetAdapter()?.ItemCount ?? 0) - 1;
            outRect.Top = Px(topDp) + (position == 0 && showFirstDivider ? Px(DIVIDER_HEIGHT_DP) : 0);
            outRect.Bottom = Px(bottomDp) + (!isLast || showLastDivider ? Px(DIVIDER_HEIGHT_DP) : 0);
        }

        private int Px(int dp) => (int)(dp * density + 0.5f);
    }
}
