namespace poll.Models
{
    /// <summary>
    /// The server's ads.json: "X" in Showad turns ads on, and AndroidVerion is the newest Android
    /// build.
    /// </summary>
    public class Ads
    {
        public string Showad { get; set; }
        public string AndroidAdMobMainNative { get; set; }
        public string AndroidAdMobInterstitial { get; set; }
        public string iOSAdMobMainNative { get; set; }
        public string iOSAdMobInterstitial { get; set; }
        public int AndroidVerion { get; set; }
    }
}
