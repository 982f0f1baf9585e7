// Stands in for the Android platform: bitmaps (Android.Graphics.Bitmap, BitmapFactory), whose
// decoding, scaling and JPEG/PNG compression are handed on to SkiaSharp, so pictures are real.
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public class Bitmap : Java.Lang.Object
    {
        private SKBitmap pixels;

        internal Bitmap(SKBitmap pixels)
        {
            this.pixels = pixels;
        }

        public int Width => Pixels.Width;

        public int Height => Pixels.Height;

        public bool IsRecycled => pixels == null;

        private SKBitmap Pixels => pixels ?? throw new System.InvalidOperationException("Can't use a recycled bitmap");

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            var sampling = filter ? new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear) : new SKSamplingOptions(SKFilterMode.Nearest);
            return new Bitmap(src.Pixels.Resize(new SKImageInfo(dstWidth, dstHeight), sampling));
        }

        /// <summary>Writes the picture to the stream in the format, quality 0-100 (JPEG only).</summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using (var image = SKImage.FromBitmap(Pixels))
            using (var data = image.Encode(format.Format, quality))
            {
                if (data == null)
                    return false;
                data.SaveTo(stream);
                return true;
            }
        }

        /// <summary>Frees the pixels; the bitmap can't be used afterwards.</summary>
        public void Recycle()
        {
            pixels?.Dispose();
            pixels = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Recycle();
        }

        public sealed class CompressFormat : Java.Lang.Object
        {
            public static readonly CompressFormat Jpeg = new CompressFormat(SKEncodedImageFormat.Jpeg);

            public static readonly CompressFormat Png = new CompressFormat(SKEncodedImageFormat.Png);

            private CompressFormat(SKEncodedImageFormat format)
            {
                Format = format;
            }

            internal SKEncodedImageFormat Format { get; }
        }
    }

    public class Rect : Java.Lang.Object
    {
        public int Left { get; set; }

        public int Top { get; set; }

        public int Right { get; set; }

        public int Bottom { get; set; }
    }

    public class BitmapFactory : Java.Lang.Object
    {
        /// <summary>
        /// Decodes a picture; null if it can't be decoded. With InJustDecodeBounds only the size is
        /// read into OutWidth/OutHeight; InSampleSize above 1 decodes it that many times smaller.
        /// </summary>
        public static Bitmap DecodeStream(Stream stream, Rect outPadding, Options opts)
        {
            // The padding rectangle is ignored; Android fills it with a nine-patch picture's
            // padding when one is passed.
            var data = new MemoryStream();
            stream.CopyTo(data);
            data.Position = 0;
            if (opts != null && opts.InJustDecodeBounds)
            {
                var info = SKBitmap.DecodeBounds(data);
                opts.OutWidth = info.Width;
                opts.OutHeight = info.Height;
                return null;
            }
            var decoded = SKBitmap.Decode(data);
            if (decoded == null)
                return null;
            var sample = opts?.InSampleSize ?? 1;
            if (opts != null)
            {
                opts.OutWidth = decoded.Width / System.Math.Max(1, sample);
                opts.OutHeight = decoded.Height / System.Math.Max(1, sample);
            }
            // InSampleSize is used as given, while Android rounds it down to a power of two, so 3
            // gives a third of the size here but half on Android.
            if (sample <= 1)
                return new Bitmap(decoded);
            var small = decoded.Resize(new SKImageInfo(System.Math.Max(1, decoded.Width / sample), System.Math.Max(1, decoded.Height / sample)), new SKSamplingOptions(SKFilterMode.Linear));
            decoded.Dispose();
            return new Bitmap(small);
        }

        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }

            public int InSampleSize { get; set; }

            public int OutWidth { get; set; }

            public int OutHeight { get; set; }
        }
    }
}
