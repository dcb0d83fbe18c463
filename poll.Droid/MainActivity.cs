/*
 * Hosts the Android side of a Xamarin.Forms poll app. OnCreate initializes the libraries, Firebase
 * and ads, loads the shared App, and then opens a poll if a dynamic link launched the activity. A
 * second activity takes OAuth redirect URIs coming back from the browser and passes them to the
 * authenticator held in OAuthAuthenticatorHelper.AuthenticationState. Two renderers inflate
 * native-ad layouts sized from App's scale and density values. The ad services keep the latest
 * native ad in an observable collection and reload it after each impression, and they forward
 * interstitial calls to MainActivity's static ad, which must be preloaded before show can display
 * anything.
 */
using System;

using Android.App;

using Android.Content.PM;

using Android.OS;

using Android.Runtime;

using Android.Widget;

using FFImageLoading.Forms.Platform;

using Xamarin.Forms;

using Xamarin.Forms.Platform.Android;

using Android.Gms.Ads; // MobileAds

using Android.Gms.Ads.Formats; // UnifiedNativeAdView

using System.Collections.ObjectModel; // ObservableCollection

using System.Runtime;


using Plugin.CurrentActivity; // CrossCurrentActivity



using poll.OAuth;

using Android.Content;

using Android.Gms.Tasks;

using Xamarin.Auth;

using Firebase;

using Firebase.DynamicLinks;

using Firebase.Firestore;

using Firebase.Storage;



[assembly: Dependency(typeof(poll.Droid.Services.INativeAdsLoader_Android))]
[assembly: Dependency(typeof(poll.Droid.Services.AdMobInterstitial_Android))]
[assembly: ExportRenderer(typeof(poll.Renderers.AdMobNativeAdViewSmall), typeof(poll.Droid.Renderers.AdMobNativeAdViewSmall_Android))]
[assembly: ExportRenderer(typeof(poll.Renderers.AdMobNativeAdViewSimple), typeof(poll.Droid.Renderers.AdMobNativeAdViewSimple_Android))]

namespace poll.Droid

{
    /// <summary>
    /// The listed configuration changes, such as rotation and screen size, do not recreate the
    /// activity, so OnCreate and its one-time initializations are not rerun.
    /// </summary>
    [Activity(Label = "India Polls", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
    public class MainActivity : FormsAppCompatActivity
    {
        // Read by IFireStore_Android for the polls and their pictures.
        public static FirebaseFirestore database;
        /// <summary>
        /// Both Firebase handles are static and stay null until OnCreate assigns them.
        /// </summary>
        public static FirebaseStorage storage;

        /// <summary>
        /// Holds the single shared interstitial. It is null until the first preload, and each
        /// preload replaces it.
        /// </summary>
        private static InterstitialAd interstitialAd;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            // The current activity is registered here because preloadInterstitialAd and the native
            // ad loader create their ads from CrossCurrentActivity.Current.Activity.
            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            CachedImageRenderer.Init(true);
            global::Xamarin.Auth.Presenters.XamarinAndroid.AuthenticationConfiguration.Init(this, savedInstanceState);

            // Firebase must be initialized before the Firestore and Storage instances are fetched
            // and before the dynamic link lookup below.
            FirebaseApp.InitializeApp(this);
            database = FirebaseFirestore.Instance;
            storage = FirebaseStorage.Instance;
            MobileAds.Initialize(this);

            // LoadApplication runs before the dynamic link lookup is started, because that
            // lookup's callback calls into App.
            LoadApplication(new App());

            // A shared poll link that launched the app opens that poll; its id is in the link's
            // id parameter.
            FirebaseDynamicLinks.Instance.GetDynamicLink(Intent).AddOnCompleteListener(new OnCompleteHandlerListener(task =>
            {
                // A failed lookup, or a launch without a dynamic link, leaves nothing to open, and
                // the app stays on whatever page App showed.
                if (task.IsSuccessful && task.Result != null)
                {
                    // Result arrives as a Java object, so JavaCast is needed to reach Link. If the
                    // link has no id parameter, GetQueryParameter gives null, and null is passed
                    // on. The task returned by ExecuteAsync is not awaited.
                    App.gDisplayPollItemCommand.ExecuteAsync(task.Result.JavaCast<PendingDynamicLinkData>().Link.GetQueryParameter("id"));
                }
            }));
        }

        /// <summary>
        /// Loads an interstitial for App.gInterId, to be shown by showInterstitialAd.
        /// </summary>
        public static void preloadInterstitialAd()
        {
            // Each call builds a fresh ad bound to the activity that is current at that moment.
            // Any previous ad, loaded or not, is discarded.
            interstitialAd = new InterstitialAd(CrossCurrentActivity.Current.Activity);
            interstitialAd.AdUnitId = App.gInterId;
            // LoadAd completes asynchronously. Until it finishes, IsLoaded is false and
            // showInterstitialAd does nothing.
            interstitialAd.LoadAd(new AdRequest.Builder().Build());
        }

        public static void showInterstitialAd()
        {
            // Covers two cases: preload was never called, or the ad has not finished loading yet.
            if (interstitialAd != null && interstitialAd.IsLoaded)
            {
                interstitialAd.Show();
            }
        }
    }

    /// <summary>
    /// The callback signature wrapped by OnCompleteHandlerListener below.
    /// </summary>
    public delegate void OnCompleteHandler (Task task);

    /// <summary>
    /// Adapts a C# delegate to the Java IOnCompleteListener that the Firebase Task API expects.
    /// Deriving from Java.Lang.Object lets the instance be handed to Java.
    /// </summary>
    internal class OnCompleteHandlerListener : Java.Lang.Object, IOnCompleteListener

    {

        OnCompleteHandler _handler;

        public OnCompleteHandlerListener(OnCompleteHandler handler)

        {

            _handler = handler;

        }



        public void OnComplete(Task task)

        {

            // A listener built with a null handler completes silently.
            _handler?.Invoke(task);

        }

    }



    /// <summary>
    /// NoHistory keeps this activity out of the back stack once it finishes. The intent filters
    /// catch browsable VIEW intents whose path is /oauth2redirect under either registered scheme.
    /// </summary>
    [Activity(Label = "CustomUrlSchemeInterceptorActivity", NoHistory = true, LaunchMode = LaunchMode.SingleTop)]

    [IntentFilter(

        new[] { Intent.ActionView },

        Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },

        DataSchemes = new[] { "fb0000000000000000" },

        DataPath = "/oauth2redirect"

        )]

    //Android の OAuth2.0 方式で認証するために Android で使用できる WebViewRenderer が OAuth2 対応していないので

    //ブラウザを WebAuthenticatorBrowser を使用して立ち上げている.ブラウザで認証しているので認証後の結果をアプリに返す必要がある.

    //そのため IntentFilter により認証後のアクショを拾うために必要.IntentFilter に指定する DataScheme は認証プロバイダーの設定で指定した

    //Install Path Prefix を指定する

    [IntentFilter(

        new[] { Intent.ActionView },

        Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },

        DataSchemes = new[] { "com.googleusercontent.apps.000000000000-placeholder" },

        DataPath = "/oauth2redirect"

        )]

    public class CustomUrlSchemeInterceptorActivity : Activity

    {

        protected override void OnCreate(Bundle savedInstanceState)

        {

            base.OnCreate(savedInstanceState);

            // The URI the browser redirected to, including its query, is converted to a System.Uri
            // for the Xamarin.Auth authenticator.
            Uri uri_android = new Uri(Intent.Data.ToString());



            // Load redirectUrl page

            try

            {

                ((WebAuthenticator)OAuthAuthenticatorHelper.AuthenticationState).OnPageLoading(uri_android);

            }

            catch

            {

            }

            // The empty catch swallows any exception from the cast or from OnPageLoading, so the
            // activity always closes itself and returns control to the app.
            this.Finish();

        }


    }
}



namespace poll.Droid.Renderers

{

	// Use Xamarin Forms Renderer to call native code (use AndroidAdView)

	// AdMobNativeAdView を native code にマッピングするためにここで宣言

	// Control = UnifiedNativeView for AdObject (github code)
	public class AdMobNativeAdViewSmall_Android : Xamarin.Forms.Platform.Android.ViewRenderer<poll.Renderers.AdMobNativeAdViewSmall, UnifiedNativeAdView> {
		public AdMobNativeAdViewSmall_Android(Android.Content.Context context) : base(context) { }

		/// <summary>
		/// Builds the native view only on the first attach of an element. It never rebuilds for a
		/// recycled or detached renderer.
		/// </summary>
		protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<poll.Renderers.AdMobNativeAdViewSmall> e) {
			base.OnElementChanged(e);
			// Do we have an old view?
			if (e.OldElement != null || Element == null) {
				// Returns when the renderer is being moved off an old element or is being
				// detached.
				return;
			}

			if (Control == null) {
				if (Element.AdObject != null) {
					UnifiedNativeAdView adView = new UnifiedNativeAdView(Context);
					// Inflate with a root attaches the layout inside adView and returns that root,
					// so view is adView itself and the cast holds.
					UnifiedNativeAdView view = (UnifiedNativeAdView)((Android.Views.LayoutInflater)Context.GetSystemService(Context.LayoutInflaterService))
						.Inflate(Resource.Layout.unifiedNativeAdViewSmall, adView);

					populateUnifiedNativeAdView((UnifiedNativeAd)Element.AdObject, view);
					Element.IsVisible = true;
					SetNativeControl(view);
				} else {
					// With no ad object, the element collapses to zero height and hides, and no
					// native control is set.
					Element.HeightRequest = 0;
					Element.IsVisible = false;
				}
			}
		}

		private void populateUnifiedNativeAdView(UnifiedNativeAd nativeAd, UnifiedNativeAdView adView) {
			System.Console.WriteLine("nativeAd:" + nativeAd);
			System.Console.WriteLine("nativeAd Headline:" + nativeAd.Headline);


			// Sizes are first computed in Forms units. For example, with gWindowWidth 360, gScale
			// 1 and ImageWidth 100, the image width is raised to the 120 minimum. That gives
			// barMargin 130, width 340 and barWidth (340 - 130) / 2 = 105.
			double width = (App.gWindowWidth - 20);
			double imageWidth = Element.ImageWidth * App.gScale;
			if (imageWidth < 120) {
				imageWidth = 120;
			}

			double imageMargin = 10;
			double barMargin = imageWidth + imageMargin;
			double barWidth = (width - barMargin) / 2;
			double imageHeight = Element.ImageHeight * App.gScale;
			if (imageHeight < 120) {
				imageHeight = 120;
			}

			// Set before the density scaling, so HeightRequest stays in Forms units. In the
			// example, with the 120 minimum height, it is 130.
			Element.HeightRequest = imageHeight + 10;

			// Android layout parameters are in pixels, so these sizes are multiplied by
			// App.gDensity. A density of 2 turns the example into a 240 px image and a 210 px
			// button.
			imageWidth *= App.gDensity;
			imageHeight *= App.gDensity;
			barWidth *= App.gDensity;

			// Get the ad view.
			adView.HeadlineView = adView.FindViewById<TextView>(Resource.Id.ad_headline);
			adView.BodyView = adView.FindViewById<TextView>(Resource.Id.ad_body);
			adView.CallToActionView = adView.FindViewById<TextView>(Resource.Id.ad_call_to_action);
			adView.IconView = adView.FindViewById<ImageView>(Resource.Id.ad_icon);
			adView.AdvertiserView = adView.FindViewById<TextView>(Resource.Id.ad_advertiser);

			adView.MediaView = adView.FindViewById<MediaView>(Resource.Id.ad_media);
			// Changes the inflated layout's own parameters directly, overriding the sizes the
			// layout file gives the media view.
			adView.MediaView.LayoutParameters.Width = (int)imageWidth;
			adView.MediaView.LayoutParameters.Height = (int)imageHeight;


			// The headline is guaranteed to be in every UnifiedNativeAd.
			((TextView)adView.HeadlineView).Text = nativeAd.Headline;

			// Hide the views that are not guaranteed to be present in every UnifiedNativeAd.
			if (nativeAd.Body == null) {
				// Invisible rather than Gone keeps the empty slot, so the layout does not shift
				// when an asset is missing.
				adView.BodyView.Visibility = Android.Views.ViewStates.Invisible;
			} else {
				adView.BodyView.Visibility = Android.Views.ViewStates.Visible;
				((TextView)adView.BodyView).Text = nativeAd.Body;
			}

			if (nativeAd.CallToAction == null) {
				adView.CallToActionView.Visibility = Android.Views.ViewStates.Invisible;
			} else {
				adView.CallToActionView.Visibility = Android.Views.ViewStates.Visible;

				// ButtonColor is parsed as a hex color string and converted to an Android color.
				adView.CallToActionView.SetBackgroundColor(Color.FromHex(Element.ButtonColor).ToAndroid());
				adView.CallToActionView.LayoutParameters.Width = (int)barWidth;
				((Android.Widget.Button)adView.CallToActionView).Text = nativeAd.CallToAction;
			}

			if (nativeAd.Advertiser == null) {
				adView.AdvertiserView.Visibility = Android.Views.ViewStates.Invisible;
			} else {
				((TextView)adView.AdvertiserView).Text = nativeAd.Advertiser;
				adView.AdvertiserView.Visibility = Android.Views.ViewStates.Visible;
			}


			// Called after every asset view is registered, so the SDK ties those views to this ad.
			adView.SetNativeAd(nativeAd);
		}
	}


	// Use Xamarin Forms Renderer to call native code (use AndroidAdView)

	// AdMobNativeAdView を native code にマッピングするためにここで宣言

	public class AdMobNativeAdViewSimple_Android : Xamarin.Forms.Platform.Android.ViewRenderer<poll.Renderers.AdMobNativeAdViewSimple, UnifiedNativeAdView>
	{
		public AdMobNativeAdViewSimple_Android(Android.Content.Context context) : base(context) { }

		protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<poll.Renderers.AdMobNativeAdViewSimple> e)
		{
			base.OnElementChanged(e);

			// Do we have an old view?
			if (e.OldElement != null || Element == null) {
				return;
			}

			if (Control == null) {
				if (Element.AdObject != null) {
					UnifiedNativeAdView adView = new UnifiedNativeAdView(Context);
					UnifiedNativeAdView view = (UnifiedNativeAdView)((Android.Views.LayoutInflater)Context.GetSystemService(Context.LayoutInflaterService))
						.Inflate(Resource.Layout.unifiedNativeAdViewSimple, adView);
					System.Console.WriteLine("Element.AdObject:" + Element.AdObject);

					populateUnifiedNativeAdView((UnifiedNativeAd)Element.AdObject, view);
					Element.IsVisible = true;
					SetNativeControl(view);
				} else {
					Element.HeightRequest = 0;
					Element.IsVisible = false;
				}
			}
		}

		private void populateUnifiedNativeAdView(UnifiedNativeAd nativeAd, UnifiedNativeAdView adView) {
			System.Console.WriteLine("nativeAd:" + nativeAd);
			System.Console.WriteLine("nativeAd Headline:" + nativeAd.Headline);

			// The media width is scaled by App.gScaleHeight, while every other dimension in this
			// method uses App.gScale.
			double mediaWidth = Element.MediaWidth * App.gScaleHeight;
			double headlineHeight = 20 * App.gScale;
			double bodyHeight = 40 * App.gScale;
			double mediaHeight = Element.MediaHeight * App.gScale;
			if (mediaHeight < 120) {
				mediaHeight = 120;
			}
			double buttonHeight = 24 * App.gScale;

			// Example: with gScale 1 and a MediaHeight under 120, the height is 20 + 40 + 120 + 24
			// + 10 = 214 Forms units.
			Element.HeightRequest = headlineHeight + bodyHeight + mediaHeight + buttonHeight + 10;

			headlineHeight *= App.gDensity;
			bodyHeight *= App.gDensity;
			mediaWidth *= App.gDensity;
			mediaHeight *= App.gDensity;
			buttonHeight *= App.gDensity;

			// Get the ad view.
			adView.HeadlineView = adView.FindViewById<TextView>(Resource.Id.ad_headline);
			adView.HeadlineView.LayoutParameters.Height = (int)headlineHeight;
			adView.BodyView = adView.FindViewById<TextView>(Resource.Id.ad_body);
			adView.BodyView.LayoutParameters.Height = (int)bodyHeight;
			adView.MediaView = adView.FindViewById<MediaView>(Resource.Id.ad_media);
			adView.MediaView.LayoutParameters.Width = (int)mediaWidth;
			adView.MediaView.LayoutParameters.Height = (int)mediaHeight;

			adView.CallToActionView = adView.FindViewById<TextView>(Resource.Id.ad_call_to_action);
			// Only the button height is set. Its width comes from the inflated layout.
			adView.CallToActionView.LayoutParameters.Height = (int)buttonHeight;

			// The headline is guaranteed to be in every UnifiedNativeAd.
			((TextView)adView.HeadlineView).Text = nativeAd.Headline;

            // Hide the views that are not guaranteed to be present in every UnifiedNativeAd.
            if (nativeAd.Body == null) {
				adView.BodyView.Visibility = Android.Views.ViewStates.Invisible;
			} else {
				adView.BodyView.Visibility = Android.Views.ViewStates.Visible;
				((TextView)adView.BodyView).Text = nativeAd.Body;
			}

			if (nativeAd.CallToAction == null) {
				adView.CallToActionView.Visibility = Android.Views.ViewStates.Invisible;
			} else {
				adView.CallToActionView.Visibility = Android.Views.ViewStates.Visible;
				adView.CallToActionView.SetBackgroundColor(Color.FromHex(Element.ButtonColor).ToAndroid());
				((Android.Widget.Button)adView.CallToActionView).Text = nativeAd.CallToAction;
			}

			adView.SetNativeAd(nativeAd);
		}
	}

}



namespace poll.Droid.Services {



	/// <summary>
	/// Keeps the most recently loaded native ad in a collection that the shared code can observe.
	/// </summary>
	public class INativeAdsLoader_Android : poll.Services.INativeAdsLoader {

		public string adUnitID;
		public AdLoader.Builder adLoaderBuilder;
		private AdLoader loadingAdLoader;
		private CustomAdListener customAdListener;

		public ObservableCollection<Object> unifiedNativeAds = new ObservableCollection<Object>();

		public void Initialize(string _adUnitID) {
			adUnitID = _adUnitID;
		}


		public void LoadNativeAd() {

			// Nothing loads until Initialize has supplied an ad unit id.
			if (adUnitID == null) return;
			// ad unit が既に loading 中であれば loading を抑止する
			if (adLoaderBuilder != null) {
				// Skips the request while the previous loader is still loading, so requests do not
				// overlap.
				if (loadingAdLoader != null && loadingAdLoader.IsLoading) {
					return;
				}
			}

			// A new listener is made for each load and is subscribed so that every impression
			// starts loading the next ad.
			customAdListener = new CustomAdListener();
			customAdListener.AdImpression += CustomAdListener_AdImpression;

			adLoaderBuilder = new AdLoader.Builder(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity, adUnitID).WithAdListener(customAdListener);

			UnifiedNativeAdLoadedListener unifiedNativeAdLoadedListener = new UnifiedNativeAdLoadedListener();
			unifiedNativeAdLoadedListener.OnNativeAdLoaded += (sender, ad) => {
				// Clearing before adding leaves the collection with exactly one ad. Observers see
				// a reset followed by an add.
				unifiedNativeAds.Clear();
				unifiedNativeAds.Add(ad);
			};

			adLoaderBuilder.ForUnifiedNativeAd(unifiedNativeAdLoadedListener);

			AdRequest.Builder adRequestBuilder = new AdRequest.Builder();

			AdRequest adRequest = adRequestBuilder.AddTestDevice("AD0676A323000722CAA978ADD60D5E37").Build();
			// The builder is built only after the unified-ad listener has been registered, so the
			// built loader delivers its ads to that listener.
			loadingAdLoader = adLoaderBuilder.Build();
			loadingAdLoader.LoadAd(adRequest);

		}

		private void CustomAdListener_AdImpression() {
			LoadNativeAd();
		}

		/// <summary>
		/// Returns the same live collection each time, so callers pick up later loads through its
		/// change events.
		/// </summary>
		public ObservableCollection<Object> GetNativeAds() {
			return unifiedNativeAds;
		}



		/// <summary>
		/// Forwards each loaded ad to the OnNativeAdLoaded delegate. When no delegate is set, the
		/// ad is dropped.
		/// </summary>
		public class UnifiedNativeAdLoadedListener : AdListener, UnifiedNativeAd.IOnUnifiedNativeAdLoadedListener {
			public void OnUnifiedNativeAdLoaded(UnifiedNativeAd ad) {

				if (OnNativeAdLoaded != null) {
					OnNativeAdLoaded(this, ad);
				}

			}
			public EventHandler<UnifiedNativeAd> OnNativeAdLoaded { get; set; }
		}

		private class CustomAdListener : global::Android.Gms.Ads.AdListener {
			public delegate void AdImpressionEvent();
			public event AdImpressionEvent AdImpression;

			/// <summary>
			/// Raises AdImpression first and then lets the base AdListener run.
			/// </summary>
			public override void OnAdImpression() {
				if (this.AdImpression != null)
					this.AdImpression();
				base.OnAdImpression();
			}
		}

	}






	/// <summary>
	/// Every instance shares MainActivity's single static interstitial, so preloading through one
	/// instance affects what any other instance shows.
	/// </summary>
	public class AdMobInterstitial_Android : poll.Services.AdMobInterstitial {
		public void preloadInterstitialAd() {
			MainActivity.preloadInterstitialAd();
		}
		public void showInterstitialAd() {
			MainActivity.showInterstitialAd();
		}
	}



}
