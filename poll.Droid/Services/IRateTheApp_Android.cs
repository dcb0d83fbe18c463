using Android.Content;
using Plugin.CurrentActivity;
using poll.Services;

[assembly: Xamarin.Forms.Dependency(typeof(poll.Droid.Services.IRateTheApp_Android))]

namespace poll.Droid.Services
{
    /// <summary>
    /// Opens the app's page in the Play Store app.
    /// </summary>
    public class IRateTheApp_Android : IRateTheApp
    {
        public void Rate(string appId)
        {
            Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=" + appId));
            CrossCurrentActivity.Current.Activity.StartActivity(intent);
        }
    }
}
