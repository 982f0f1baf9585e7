using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;

namespace Conference.Helpers
{
    /// <summary>
    /// Even space, in dp, around every row of a list; the first row also gets it above.
    /// </summary>
    public class SpacesItemDecoration : RecyclerView.ItemDecoration
    {
        private readonly int spaceDp;

        public SpacesItemDecoration(int spaceDp)
        {
            this.spaceDp = spaceDp;
        }

        public override void GetItemOffsets(Rect outRect, View view, RecyclerView parent, RecyclerView.State state)
        {
            var space = (int)(spaceDp * parent.Resources.DisplayMetrics.Density + 0.5f);
            outRect.Left = space;
            outRect.Right = space;
            outRect.Bottom = space;
            outRect.Top = parent.GetChildAdapterPosition(view) == 0 ? space : 0;
        }
    }
}
