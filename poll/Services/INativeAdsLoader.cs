using System.Collections.ObjectModel;

namespace poll.Services
{
    /// <summary>
    /// Loads native ads for one ad unit; GetNativeAds holds the loaded ones.
    /// </summary>
    public interface INativeAdsLoader
    {
        void Initialize(string _adUnitID);
        void LoadNativeAd();
        ObservableCollection<object> GetNativeAds();
    }
}
