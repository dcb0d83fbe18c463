using Xamarin.Forms;

namespace poll.Renderers
{
    /// <summary>
    /// A native ad row with headline, body, icon, media, advertiser and button, drawn by the platform's renderer. With no
    /// AdObject the renderer hides it.
    /// </summary>
    public class AdMobNativeAdViewSmall : View
    {
        public static readonly BindableProperty ImageWidthProperty = BindableProperty.Create("ImageWidth", typeof(double), typeof(AdMobNativeAdViewSmall), 0.0);
        public static readonly BindableProperty ImageHeightProperty = BindableProperty.Create("ImageHeight", typeof(double), typeof(AdMobNativeAdViewSmall), 0.0);
        public static readonly BindableProperty ButtonColorProperty = BindableProperty.Create("ButtonColor", typeof(string), typeof(AdMobNativeAdViewSmall), "#356859");
        public static readonly BindableProperty AdObjectProperty = BindableProperty.Create("AdObject", typeof(object), typeof(AdMobNativeAdViewSmall));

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

        public string ButtonColor
        {
            get { return (string)GetValue(ButtonColorProperty); }
            set { SetValue(ButtonColorProperty, value); }
        }

        public object AdObject
        {
            get { return GetValue(AdObjectProperty); }
            set { SetValue(AdObjectProperty, value); }
        }
    }
}
