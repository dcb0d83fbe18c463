// Stand-in for Google Mobile Ads (Android.Gms.Ads), an ad service that can't be reached here. Each
// native ad load for a unit id delivers one ad to the loaded listener on the main thread; an
// interstitial loads for its unit id and, when shown, the phone shows it (Instrumentation.Shown).
using System.Threading;
using Android.App;
using Android.Content;
using Android.Gms.Ads.Formats;
using Android.OS;
using Android.Runtime;
using Android.Widget;

namespace Android.Gms.Ads
{
    public static class MobileAds
    {
        /// <summary>
        /// Does nothing here, while the real SDK starts Mobile Ads for the app.
        /// </summary>
        public static void Initialize(Context context)
        {
        }
    }

    public class AdListener : Java.Lang.Object
    {
        public virtual void OnAdImpression()
        {
        }
    }

    public class AdRequest : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public Builder AddTestDevice(string deviceId)
            {
                return this;
            }

            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public class AdLoader : Java.Lang.Object
    {
        static int _Served;
        readonly string _AdUnitId;
        readonly UnifiedNativeAd.IOnUnifiedNativeAdLoadedListener _NativeAdListener;

        AdLoader(string adUnitId, UnifiedNativeAd.IOnUnifiedNativeAdLoadedListener nativeAdListener)
        {
            _AdUnitId = adUnitId;
            _NativeAdListener = nativeAdListener;
        }

        public bool IsLoading { get; private set; }

        /// <summary>
        /// The request is ignored and loading never fails, so each call delivers exactly one ad;
        /// the real SDK can fail and can deliver none.
        /// </summary>
        public void LoadAd(AdRequest request)
        {
            IsLoading = true;
            Looper.MainLooper.Post(() =>
            {
                int served = Interlocked.Increment(ref _Served);
                var ad = new UnifiedNativeAd("Ad " + served + " for " + _AdUnitId, "An ad served for ad unit " + _AdUnitId, "Open", "Advertiser " + served);
                IsLoading = false;
                _NativeAdListener?.OnUnifiedNativeAdLoaded(ad);
            });
        }

        public class Builder : Java.Lang.Object
        {
            readonly string _AdUnitId;
            UnifiedNativeAd.IOnUnifiedNativeAdLoadedListener _NativeAdListener;

            public Builder(Context context, string adUnitId)
            {
                _AdUnitId = adUnitId;
            }

            // Nothing is shown on a screen here, so no impression is ever reported to the listener.
            public Builder WithAdListener(AdListener listener)
            {
                return this;
            }

            public Builder ForUnifiedNativeAd(UnifiedNativeAd.IOnUnifiedNativeAdLoadedListener listener)
            {
                _NativeAdListener = listener;
                return this;
            }

            public AdLoader Build()
            {
                return new AdLoader(_AdUnitId, _NativeAdListener);
            }
        }
    }

    public class InterstitialAd : Java.Lang.Object
    {
        public InterstitialAd(Context context)
        {
        }

        public string AdUnitId { get; set; }
        public bool IsLoaded { get; private set; }

        public void LoadAd(AdRequest request)
        {
            // Loaded as soon as a unit id is set, with no network fetch and no failure path,
            // unlike the real interstitial.
            Looper.MainLooper.Post(() => IsLoaded = AdUnitId != null);
        }

        public void Show()
        {
            if (IsLoaded)
            {
                IsLoaded = false;
                Instrumentation.Show("Interstitial ad: " + AdUnitId);
            }
        }
    }
}

namespace Android.Gms.Ads.Formats
{
    public class UnifiedNativeAd : Java.Lang.Object
    {
        internal UnifiedNativeAd(string headline, string body, string callToAction, string advertiser)
        {
            Headline = headline;
            Body = body;
            CallToAction = callToAction;
            Advertiser = advertiser;
        }

        public string Headline { get; }
        public string Body { get; }
        public string CallToAction { get; }
        public string Advertiser { get; }

        public interface IOnUnifiedNativeAdLoadedListener : IJavaObject
        {
            void OnUnifiedNativeAdLoaded(UnifiedNativeAd ad);
        }
    }

    public class MediaView : FrameLayout
    {
        public MediaView(Context context) : base(context)
        {
        }
    }

    public class UnifiedNativeAdView : FrameLayout
    {
        public UnifiedNativeAdView(Context context) : base(context)
        {
        }

        public Views.View HeadlineView { get; set; }
        public Views.View BodyView { get; set; }
        public Views.View CallToActionView { get; set; }
        public Views.View IconView { get; set; }
        public Views.View AdvertiserView { get; set; }
        public MediaView MediaView { get; set; }
        public UnifiedNativeAd NativeAd { get; private set; }

        /// <summary>
        /// Only stores the ad; the real view also wires clicks and impressions to the ad's views.
        /// </summary>
        public void SetNativeAd(UnifiedNativeAd ad)
        {
            NativeAd = ad;
        }
    }
}
