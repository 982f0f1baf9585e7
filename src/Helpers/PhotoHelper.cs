using System;
using System.Globalization;
using System.IO;
using Android.Content;
using Android.Graphics;
using Conference.Shared.Services;

namespace Conference.Helpers
{
    /// <summary>
    /// Files for new photos, and picked or taken pictures read back at a size fit for upload.
    /// </summary>
    public static class PhotoHelper
    {
        /// <summary>
        /// A uri for a new picture, named by the time, in the shared Pictures/Conference folder;
        /// null when the folder can't be made.
        /// </summary>
        public static Android.Net.Uri GenerateTimeStampPhotoFileUri()
        {
            try
            {
                var pictures = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures);
                var dir = Directory.CreateDirectory(System.IO.Path.Combine(pictures.AbsolutePath, "Conference")).FullName;
                var name = "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture) + ".jpg";
                return Android.Net.Uri.FromFile(new Java.IO.File(System.IO.Path.Combine(dir, name)));
            }
            catch (Exception ex)
            {
                LogService.Error(typeof(PhotoHelper).Name, ex);
                return null;
            }
        }

        /// <summary>
        /// The picture the uri names, scaled down so that its longer side is at most maxSize
        /// pixels; null when it is not a picture.
        /// </summary>
        public static Bitmap HandlePictureResultFromUri(Context context, Android.Net.Uri uri, int maxSize)
        {
            // The size is read first, so a large camera picture is decoded at a power-of-two
            // fraction instead of whole.
            var options = new BitmapFactory.Options { InJustDecodeBounds = true };
            using (var stream = context.ContentResolver.OpenInputStream(uri))
            {
                BitmapFactory.DecodeStream(stream, null, options);
            }
            if (options.OutWidth <= 0 || options.OutHeight <= 0)
            {
                return null;
            }

            var sample = 1;
            while (Math.Max(options.OutWidth, options.OutHeight) / (sample * 2) >= maxSize)
            {
                sample *= 2;
            }

            Bitmap bitmap;
            using (var stream = context.ContentResolver.OpenInputStream(uri))
            {
                bitmap = BitmapFactory.DecodeStream(stream, null, new BitmapFactory.Options { InSampleSize = sample });
            }
            var longer = bitmap == null ? 0 : Math.Max(bitmap.Width, bitmap.Height);
            if (longer <= maxSize)
            {
                return bitmap;
            }

            var scaled = Bitmap.CreateScaledBitmap(bitmap, Math.Max(1, bitmap.Width * maxSize / longer), Math.Max(1, bitmap.Height * maxSize / longer), true);
            bitmap.Recycle();
            return scaled;
        }
    }
}
