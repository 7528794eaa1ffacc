// Stands in for FFImageLoading's Android parts (Xamarin.FFImageLoading, .Svg, .Cross on Android): loading into Android image views.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using FFImageLoading.Cache;
using FFImageLoading.Work;

namespace FFImageLoading
{
    /// <summary>
    /// The Android load calls on the shared ImageService (the core stand-in lives in stubs/Libraries).
    /// </summary>
    public static class ImageServiceExtensions
    {
        public static TaskParameter LoadUrl(this ImageService imageService, string url)
        {
            return new TaskParameter();
        }

        public static TaskParameter LoadFile(this ImageService imageService, string filepath)
        {
            return new TaskParameter();
        }

        public static TaskParameter LoadCompiledResource(this ImageService imageService, string resourceName)
        {
            return new TaskParameter();
        }
    }
}

namespace FFImageLoading.Work
{
    public enum LoadingPriority
    {
        High,
    }

    public interface IDataResolver
    {
    }

    /// <summary>
    /// One image load being set up; Into starts it. The stand-in loads nothing.
    /// </summary>
    public class TaskParameter
    {
        /// <summary>
        /// The action is dropped and never called in this stub, unlike FFImageLoading, which calls
        /// it once the image has loaded into its view.
        /// </summary>
        public TaskParameter Success(Action action)
        {
            return this;
        }

        public TaskParameter WithCustomDataResolver(IDataResolver resolver)
        {
            return this;
        }

        public TaskParameter WithPriority(LoadingPriority priority)
        {
            return this;
        }

        public TaskParameter Retry(int retryCount, int millisecondDelay)
        {
            return this;
        }

        public TaskParameter WithCache(CacheType cacheType)
        {
            return this;
        }

        public void Into(ImageView imageView)
        {
        }
    }
}

namespace FFImageLoading.Cache
{
    public enum CacheType
    {
        All,
    }
}

namespace FFImageLoading.Svg.Platform
{
    public class SvgDataResolver : FFImageLoading.Work.IDataResolver
    {
        public SvgDataResolver(int vectorWidth, int vectorHeight, bool useDipUnits)
        {
        }
    }
}

namespace FFImageLoading.Views
{
    public class CachedImageView : ImageView
    {
        public CachedImageView(Context context)
            : base(context)
        {
        }

        public CachedImageView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public CachedImageView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }
    }
}

namespace FFImageLoading.Cross
{
    /// <summary>
    /// An image view loading from a bindable ImagePath (URL, file or SVG), with placeholders.
    /// </summary>
    public class MvxSvgCachedImageView : FFImageLoading.Views.CachedImageView
    {
        public MvxSvgCachedImageView(Context context)
            : base(context)
        {
        }

        public MvxSvgCachedImageView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public MvxSvgCachedImageView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Setting the path here only stores it, whereas FFImageLoading's view starts loading the
        /// image from it.
        /// </summary>
        public string ImagePath { get; set; }

        public int RetryCount { get; set; }

        public string ErrorPlaceholderImagePath { get; set; }

        public string LoadingPlaceholderImagePath { get; set; }
    }
}
