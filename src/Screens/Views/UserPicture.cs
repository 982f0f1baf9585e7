using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Widget;

namespace Conference.Screens.Views
{
    public class UserPicture : RelativeLayout
    {
		
		public ImageView pictureImage2;
		
        public UserPicture(Context context, IAttributeSet attrs) : base(context, attrs) { }

		protected override void OnFinishInflate()
		{
			base.OnFinishInflate();

			var vto = ViewTreeObserver;
		}
		
		protected override void OnDraw(Android.Graphics.Canvas canvas)
		{
			base.OnDraw(canvas);
			
			DisplayMetrics displayMetrics = Resources.DisplayMetrics;

			// Every size comes from dimension resources, so the drawing scales with the device and
			// is measured against the full screen width, not the view's own width.
			int picWidth = (int)Resources.GetDimension(Resource.Dimension.cpb_default_stroke_width);
			int picInnerPadding = picWidth - 2;
			int horizontalOuterPadding = (int)Resources.GetDimension(Resource.Dimension.activity_horizontal_margin);
			int topPadding = (int)Resources.GetDimension(Resource.Dimension.activity_vertical_margin);
			int picOuterPadding = picWidth / 2;

			// This is the x where the left line starts: half of the width left after the inner
			// padding, both side margins and both short lines are taken off. The right line then
			// starts at the mirrored point.
			int equalLinesLength = (displayMetrics.WidthPixels - picInnerPadding - 2 * horizontalOuterPadding - 2 * topPadding) / 2;
			int lineWidth = displayMetrics.WidthPixels - topPadding - equalLinesLength;

			Paint paint = new Paint();
			paint.Color = Color.LightGray;
			paint.StrokeWidth = 2;
			paint.SetStyle(Paint.Style.Stroke);
			paint.Flags = PaintFlags.AntiAlias;

			canvas.DrawLine(equalLinesLength, picOuterPadding, equalLinesLength + topPadding, picOuterPadding, paint);
			canvas.DrawLine(lineWidth, picOuterPadding, lineWidth + topPadding, picOuterPadding, paint);
			
			// The circle is centred horizontally on the screen, at height picWidth/2, with radius
			// (picWidth - 2)/2.
			canvas.DrawCircle(displayMetrics.WidthPixels / 2, picWidth / 2, picInnerPadding / 2, paint);
			
			
		}
		
    }
}
