using Android.App;

namespace Conference.Helpers
{
    public static class DimensionHelper
    {
        /// <summary>
        /// Density-independent pixels in the device's pixels.
        /// </summary>
        public static int DpToPx(int dp)
        {
            return (int)(dp * Application.Context.Resources.DisplayMetrics.Density + 0.5f);
        }
    }
}
