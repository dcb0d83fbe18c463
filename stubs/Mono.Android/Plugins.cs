// Stand-ins for the Android-side start of the app's plug-ins: Plugin.CurrentActivity,
// FFImageLoading's renderer and Xamarin.Auth's presenter. The presenter hands the sign-in page to
// the sign-in service (stubs/Xamarin.Auth) and opens the page it redirects to, as the browser would.
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Auth;
using Xamarin.Auth.Presenters;

namespace Plugin.CurrentActivity
{
    public class CrossCurrentActivity
    {
        public static CrossCurrentActivity Current { get; } = new CrossCurrentActivity();

        public Activity Activity { get; set; }

        public void Init(Activity activity, Bundle bundle)
        {
            Activity = activity;
        }
    }
}

namespace FFImageLoading.Forms.Platform
{
    public class CachedImageRenderer
    {
        public static void Init(bool? enableFastRenderer)
        {
        }
    }
}

namespace Xamarin.Auth.Presenters.XamarinAndroid
{
    public static class AuthenticationConfiguration
    {
        public static void Init(Activity activity, Bundle bundle)
        {
            OAuthLoginPresenter.PlatformLogin = async authenticator =>
            {
                Uri page = await ((WebAuthenticator)authenticator).GetInitialUrlAsync();
                string redirect = SignInService.Authorize(page);
                activity.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(redirect)));
            };
        }
    }
}
