// Stand-in for FFImageLoading.Forms, which no registry here serves. Image loading and rendering
// are the renderer's: CachedImage is a plain Forms image view and there is no image cache to empty.
using System.Threading.Tasks;
using FFImageLoading.Cache;
using Xamarin.Forms;

namespace FFImageLoading.Cache
{
    public enum CacheType { Memory, Disk, All }
}

namespace FFImageLoading
{
    public class ImageService
    {
        public static ImageService Instance { get; } = new ImageService();

        /// <summary>
        /// Does nothing here; in FFImageLoading this clears the memory cache.
        /// </summary>
        public void InvalidateMemoryCache()
        {
        }

        public Task InvalidateDiskCacheAsync() => Task.CompletedTask;

        /// <summary>
        /// Completes without removing anything, unlike FFImageLoading, which clears the cache of
        /// the given type.
        /// </summary>
        public Task InvalidateCacheAsync(CacheType cacheType) => Task.CompletedTask;
    }
}

namespace FFImageLoading.Forms.Placeholders
{
    /// <summary>Placeholder images are named by file in the XAML; nothing here is called.</summary>
    public static class PlaceholderSources
    {
    }
}

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public static readonly BindableProperty DownsampleToViewSizeProperty =
            BindableProperty.Create(nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage), false);
        public static readonly BindableProperty ErrorPlaceholderProperty =
            BindableProperty.Create(nameof(ErrorPlaceholder), typeof(ImageSource), typeof(CachedImage));
        public static readonly BindableProperty LoadingPlaceholderProperty =
            BindableProperty.Create(nameof(LoadingPlaceholder), typeof(ImageSource), typeof(CachedImage));

        /// <summary>
        /// Only stored here; FFImageLoading's renderer downsamples the image to the view size.
        /// </summary>
        public bool DownsampleToViewSize
        {
            get => (bool)GetValue(DownsampleToViewSizeProperty);
            set => SetValue(DownsampleToViewSizeProperty, value);
        }

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource ErrorPlaceholder
        {
            get => (ImageSource)GetValue(ErrorPlaceholderProperty);
            set => SetValue(ErrorPlaceholderProperty, value);
        }

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource LoadingPlaceholder
        {
            get => (ImageSource)GetValue(LoadingPlaceholderProperty);
            set => SetValue(LoadingPlaceholderProperty, value);
        }

        public static Task InvalidateCache(ImageSource source, CacheType cacheType, bool removeSimilar = false) => Task.CompletedTask;
    }
}
