/*
 * Draws a light-gray ring with a short horizontal line on each side of it, centered across the
 * screen, around a picture laid out inside this layout. All sizes come from dimension resources
 * and the screen width in pixels, not from the view's own width.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Widget;

namespace Conference.Screens.Views
{
    public class UserPicture : RelativeLayout
    {
		
		public ImageView pictureImage;
		
        /// <summary>
        /// Constructor used when the view is inflated from XML.
        /// </summary>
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

			// GetDimension returns pixels as a float, which the int casts truncate.
			int picWidth = (int)Resources.GetDimension(Resource.Dimension.cpb_default_stroke_width);
			// The ring's diameter is the stroke-width dimension minus 2.
			int picInnerPadding = picWidth - 2;
			int horizontalOuterPadding = (int)Resources.GetDimension(Resource.Dimension.activity_horizontal_margin);
			int shortLineLength = (int)Resources.GetDimension(Resource.Dimension.activity_vertical_margin);
			int picOuterPadding = picWidth / 2;

			// For a width of 1080 with picWidth 100 (inner 98) and both margins at 16:
			// leftLineStart is (1080-98-32-32)/2 = 459, and the left line ends at 475. The ring's
			// left edge is at 540-49 = 491, so a gap of one horizontal margin is left.
			int leftLineStart = (displayMetrics.WidthPixels - picInnerPadding - 2 * horizontalOuterPadding - 2 * shortLineLength) / 2;
			// Mirrors the left line: 1080-16-459 = 605, which is 16 to the right of the ring's
			// right edge at 589.
			int rightLineStart = displayMetrics.WidthPixels - shortLineLength - leftLineStart;

			Paint paint = new Paint();
			paint.Color = Color.LightGray;
			// The 2-pixel stroke applies to both the lines and the ring.
			paint.StrokeWidth = 2;
			paint.SetStyle(Paint.Style.Stroke);
			paint.Flags = PaintFlags.AntiAlias;

			// Both lines are drawn at height picWidth/2, the same height as the ring's center.
			canvas.DrawLine(leftLineStart, picOuterPadding, leftLineStart + shortLineLength, picOuterPadding, paint);
			canvas.DrawLine(rightLineStart, picOuterPadding, rightLineStart + shortLineLength, picOuterPadding, paint);
			
			// The ring is centered horizontally on the screen, with radius half the inner
			// diameter, integer-divided.
			canvas.DrawCircle(displayMetrics.WidthPixels / 2, picWidth / 2, picInnerPadding / 2, paint);
			
			
		}
		
    }
}
