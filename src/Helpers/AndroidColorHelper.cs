using Android.Graphics;

namespace Conference.Helpers
{
    public static class AndroidColorHelper
    {
        /// <summary>
        /// Black text on a light colour, white text on a dark one.
        /// </summary>
        public static Color ContrastColor(Color color)
        {
            int argb = color;
            int r = (argb >> 16) & 0xff;
            int g = (argb >> 8) & 0xff;
            int b = argb & 0xff;

            // Perceived brightness (ITU-R BT.601 weights), 0 dark to 1 light.
            double luminance = (0.299 * r + 0.587 * g + 0.114 * b) / 255;

            return luminance > 0.5 ? Color.Black : Color.White;
        }
    }
}
