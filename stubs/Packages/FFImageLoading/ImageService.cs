// Stand-in for the FFImageLoading package (not served here): loads a picture file or one of the
// app's drawables into an image view. Sizes and transformations only change how a real device
// would draw it, so they are taken and passed over.
using System.IO;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using FFImageLoading.Views;
using FFImageLoading.Work;

namespace FFImageLoading
{
    public class ImageService
    {
        public static ImageService Instance { get; } = new ImageService();

        public TaskParameter LoadFile(string filepath) => new TaskParameter(filepath, ImageSource.Filepath);

        public TaskParameter LoadCompiledResource(string resourceName) => new TaskParameter(resourceName, ImageSource.CompiledResource);
    }
}

namespace FFImageLoading.Work
{
    public enum ImageSource
    {
        Filepath,
        CompiledResource
    }

    public interface ITransformation
    {
    }

    public class TaskParameter
    {
        readonly string path;
        readonly ImageSource source;
        string placeholder;
        ImageSource placeholderSource;

        public TaskParameter(string path, ImageSource source)
        {
            this.path = path;
            this.source = source;
        }

        public TaskParameter DownSampleInDip(int width = 0, int height = 0) => this;

        public TaskParameter TransformPlaceholders(bool transform = true) => this;

        public TaskParameter Transform(ITransformation transformation) => this;

        public TaskParameter FadeAnimation(bool enabled) => this;

        public TaskParameter LoadingPlaceholder(string path, ImageSource source = ImageSource.Filepath)
        {
            placeholder = path;
            placeholderSource = source;
            return this;
        }

        /// <summary>An error placeholder stands in for a picture that cannot be read, as a loading one does.</summary>
        public TaskParameter ErrorPlaceholder(string path, ImageSource source = ImageSource.Filepath) => LoadingPlaceholder(path, source);

        public void Into(ImageViewAsync imageView)
        {
            if (!Load(imageView, path, source) && placeholder != null)
                Load(imageView, placeholder, placeholderSource);
        }

        static bool Load(ImageView view, string path, ImageSource source)
        {
            if (source == ImageSource.CompiledResource)
            {
                // Android's resource names are lower case.
                var id = view.Resources.GetIdentifier("drawable/" + Path.GetFileNameWithoutExtension(path).ToLowerInvariant(), "drawable", null);
                if (id == 0)
                    return false;
                view.SetImageResource(id);
                return true;
            }

            var drawable = Drawable.CreateFromPath(path);
            view.SetImageDrawable(drawable);
            return drawable != null;
        }
    }
}

namespace FFImageLoading.Views
{
    public class ImageViewAsync : ImageView
    {
        public ImageViewAsync(Context context) : base(context)
        {
        }

        public ImageViewAsync(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}

namespace FFImageLoading.Transformations
{
    public class CircleTransformation : Work.ITransformation
    {
    }
}
