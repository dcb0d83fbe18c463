/*
 * Adds bindable media width and height to the native ad view, for the platform renderer to size
 * the ad's media. Both default to 0.0 until a page sets them.
 */
using Xamarin.Forms;

namespace poll.Renderers
{
    /// <summary>
    /// A native ad with headline, body, media and button.
    /// </summary>
    public class AdMobNativeAdViewSimple : AdMobNativeAdView
    {
        /// <summary>
        /// The default is written as 0.0 because BindableProperty.Create rejects a default value
        /// that is not of the property's type, and an int 0 would be rejected.
        /// </summary>
        public static readonly BindableProperty MediaWidthProperty = BindableProperty.Create("MediaWidth", typeof(double), typeof(AdMobNativeAdViewSimple), 0.0);
        public static readonly BindableProperty MediaHeightProperty = BindableProperty.Create("MediaHeight", typeof(double), typeof(AdMobNativeAdViewSimple), 0.0);

        public double MediaWidth
        {
            get { return (double)GetValue(MediaWidthProperty); }
            set { SetValue(MediaWidthProperty, value); }
        }

        public double MediaHeight
        {
            get { return (double)GetValue(MediaHeightProperty); }
            set { SetValue(MediaHeightProperty, value); }
        }
    }
}
