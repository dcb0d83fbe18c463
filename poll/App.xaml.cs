/*
 * Sets up global app state once, in the constructor: it picks production or testing endpoints,
 * measures the screen, builds shared services, sets the shell page and starts push notifications.
 * Other code reads the public static fields, which hold these values only after the constructor
 * has run. The design size and the real window size give one uniform scale factor for layout. The
 * lifecycle overrides do nothing.
 */
using System;
using System.Collections.Generic;
using Com.OneSignal;
using Com.OneSignal.Abstractions;
using MvvmHelpers.Interfaces;
using poll.Helper;
using poll.Services;
using Xamarin.Forms;
using Xamarin.Essentials;
using Syncfusion.Licensing;

namespace poll
{
    public partial class App : Application
    {
        /// <summary>
        /// Read only in the constructor, so changing it later does not rebuild the URLs.
        /// </summary>
        public static Boolean gProduction = true;
        public static string gAppVersion = "v2";
        public static int gAppAndroidVersion = 200_003;
        public static double gScaleWidth;
        public static double gScaleHeight;
        public static double gScale;
        public static double gWindowWidth;
        public static double gWindowHeight;
        public static double gDensity;
        /// <summary>
        /// Reference layout size; dividing the real window size by these gives the per-axis scale
        /// ratios.
        /// </summary>
        public static double gDesignWidth = 414.0;
        public static double gDesignHeight = 896.0;
        public static double gTopPadding;
        public static double gNavBarHeight;
        public static double gBottomPadding;
        public static bool gRefreshData = false;
        public static string gShowAd;
        public static string adUrl;
        public static string FirebaseImageUrl;
        public static string ReportPollUrl;
        public static string FirebaseDynamicLinkDomain;
        public static PhotoFunctions photoFunctions;
        public static ServerConnection serverConnection;
        public static string gInterId;
        public static string gMainNative;
        public static AdMobInterstitial gAdMobInterstitialAd;

        public static INativeAdsLoader MainPageNativeAdLoader;
        public static IAsyncCommand<string> gDisplayPollItemCommand;

        public App()
        {
            InitializeComponent();
           
            SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");
            string ApiUrl = "";
            if (gProduction)
            {
                ApiUrl = "https://polls.example/polling_xamarin_" + gAppVersion + "_production";
                FirebaseImageUrl = "https://firebasestorage.googleapis.com/v0/b/YOUR_FIREBASE_BUCKET/o/PollImages%2F";
                FirebaseDynamicLinkDomain = "https://polllinks-live.example";
            }
            else
            {
                ApiUrl = "https://polls.example/polling_xamarin_" + gAppVersion + "_testing";
                FirebaseImageUrl = "";
                FirebaseDynamicLinkDomain = "https://polllinks-test.example";
            }
            // Built after the branch, so both modes share the same path suffixes, e.g. production
            // gives ApiUrl + "/ads/ads.json" under the "_v2_production" base.
            adUrl = ApiUrl + "/ads/ads.json";
            ReportPollUrl = ApiUrl + "/ReportItemEmail.php";

            var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            // Pixel size divided by density gives device-independent units, e.g. 1242 pixels at
            // density 3 gives a width of 414.
            gWindowWidth = mainDisplayInfo.Width / mainDisplayInfo.Density;
            gWindowHeight = mainDisplayInfo.Height / mainDisplayInfo.Density;
            gDensity = mainDisplayInfo.Density;
            gScaleWidth = gWindowWidth / gDesignWidth;
            gScaleHeight = gWindowHeight / gDesignHeight;

            // Taking the smaller ratio keeps scaled layouts inside both dimensions, e.g. a 414x736
            // window gives width 1.0 and height about 0.821, so gScale is 0.821 and gNavBarHeight
            // is about 37.8.
            if (gScaleWidth < gScaleHeight)
            {
                gScale = gScaleWidth;
            }
            else
            {
                gScale = gScaleHeight;
            }
            
            gNavBarHeight = 46.0 * gScale;
            serverConnection = new ServerConnection();
            photoFunctions = new PhotoFunctions();

            // The native ad loader is a fresh instance, while the interstitial is the shared
            // global instance.
            MainPageNativeAdLoader = DependencyService.Get<INativeAdsLoader>(DependencyFetchTarget.NewInstance);
            gAdMobInterstitialAd = DependencyService.Get<AdMobInterstitial>(DependencyFetchTarget.GlobalInstance);

            MainPage = new AppShell();

            // Turns off the iOS auto prompt and in-app launch URLs, and shows notifications that
            // arrive while the app is in front as normal notifications.
            OneSignal.Current.StartInit("YOUR_ONESIGNAL_APP_ID")
                  .Settings(new Dictionary<string, bool>()
                 {
                    { IOSSettings.kOSSettingsKeyAutoPrompt,false  },
                
                    { IOSSettings.kOSSettingsKeyInAppLaunchURL,false }
                 })
                 .InFocusDisplaying(OSInFocusDisplayOption.Notification)
                 .EndInit();
        }

        /// <summary>
        /// Lifecycle hooks are empty, so all setup happens in the constructor.
        /// </summary>
        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
