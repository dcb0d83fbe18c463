using Xamarin.Forms;

namespace poll.Renderers
{
    /// <summary>
    /// A native ad with headline, body, media and button, drawn by the platform's renderer. With no
    /// AdObject the renderer hides it.
    /// </summary>
    public class AdMobNativeAdViewSimple : View
    {
        public static readonly BindableProperty MediaWidthProperty = BindableProperty.Create("MediaWidth", typeof(double), typeof(AdMobNativeAdViewSimple), 0.0);
        public static readonly BindableProperty MediaHeightProperty = BindableProperty.Create("MediaHeight", typeof(double), typeof(AdMobNativeAdViewSimple), 0.0);
        public static readonly BindableProperty ButtonColorProperty = BindableProperty.Create("ButtonColor", typeof(string), typeof(AdMobNativeAdViewSimple), "#356859");
        public static readonly BindableProperty AdObjectProperty = BindableProperty.Create("AdObject", typeof(object), typeof(AdMobNativeAdViewSimple));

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
