using Xamarin.Forms;

namespace poll.Renderers
{
    /// <summary>
    /// A native ad drawn by the platform's renderer, with the colour of its button. With no
    /// AdObject the renderer hides it.
    /// </summary>
    public class AdMobNativeAdView : View
    {
        public static readonly BindableProperty ButtonColorProperty = BindableProperty.Create("ButtonColor", typeof(string), typeof(AdMobNativeAdView), "#356859");
        public static readonly BindableProperty AdObjectProperty = BindableProperty.Create("AdObject", typeof(object), typeof(AdMobNativeAdView));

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
