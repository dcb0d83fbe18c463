// Stand-in for FFImageLoading's CachedImage (FFImageLoading.Forms), which no registry serves: an
// Image with the extra properties the app's XAML sets.
using Xamarin.Forms;

namespace FFImageLoading.Cache
{
    public enum CacheType
    {
        Memory,
        Disk,
        All,
        None
    }
}

namespace FFImageLoading.Forms
{
    /// <summary>
    /// Nothing here reads the extra properties, so no caching, downsampling, fading or placeholder
    /// happens, unlike FFImageLoading.
    /// </summary>
    public class CachedImage : Image
    {
        public static readonly BindableProperty LoadingPlaceholderProperty = BindableProperty.Create(nameof(LoadingPlaceholder), typeof(ImageSource), typeof(CachedImage));
        public static readonly BindableProperty ErrorPlaceholderProperty = BindableProperty.Create(nameof(ErrorPlaceholder), typeof(ImageSource), typeof(CachedImage));

        public ImageSource LoadingPlaceholder { get => (ImageSource)GetValue(LoadingPlaceholderProperty); set => SetValue(LoadingPlaceholderProperty, value); }
        public ImageSource ErrorPlaceholder { get => (ImageSource)GetValue(ErrorPlaceholderProperty); set => SetValue(ErrorPlaceholderProperty, value); }
        public bool DownsampleToViewSize { get; set; }
        public bool FadeAnimationEnabled { get; set; }
        public bool FadeAnimationForCachedImages { get; set; }
        public FFImageLoading.Cache.CacheType CacheType { get; set; }
    }
}
