/*
 * Adds bindable image width and height to the native ad view, for the platform renderer to size
 * the ad's picture. The poll list sets both to 120.
 */
using Xamarin.Forms;

namespace poll.Renderers
{
    /// <summary>
    /// A native ad row with icon, headline, advertiser, media, body and button.
    /// </summary>
    public class AdMobNativeAdViewSmall : AdMobNativeAdView
    {
        /// <summary>
        /// Defaults are 0.0 doubles, since a default that is not of the declared type, such as an
        /// int 0, would make BindableProperty.Create throw.
        /// </summary>
        public static readonly BindableProperty ImageWidthProperty = BindableProperty.Create("ImageWidth", typeof(double), typeof(AdMobNativeAdViewSmall), 0.0);
        public static readonly BindableProperty ImageHeightProperty = BindableProperty.Create("ImageHeight", typeof(double), typeof(AdMobNativeAdViewSmall), 0.0);

        public double ImageWidth
        {
            get { return (double)GetValue(ImageWidthProperty); }
            set { SetValue(ImageWidthProperty, value); }
        }

        public double ImageHeight
        {
            get { return (double)GetValue(ImageHeightProperty); }
            set { SetValue(ImageHeightProperty, value); }
        }
    }
}
