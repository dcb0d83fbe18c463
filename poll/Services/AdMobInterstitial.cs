namespace poll.Services
{
    /// <summary>
    /// The full-screen ad for App.gInterId: preloaded once ads are on, shown after an action.
    /// </summary>
    public interface AdMobInterstitial
    {
        void preloadInterstitialAd();
        void showInterstitialAd();
    }
}
