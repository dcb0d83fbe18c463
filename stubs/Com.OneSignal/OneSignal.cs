// Stand-in for OneSignal's push notification SDK (Com.OneSignal), which no registry serves. It cannot
// reach OneSignal's service: initialising prints the app id and settings and keeps them in
// OneSignal.Current.
using System;
using System.Collections.Generic;
using System.Linq;
using Com.OneSignal.Abstractions;

namespace Com.OneSignal.Abstractions
{
    public static class IOSSettings
    {
        public const string kOSSettingsKeyAutoPrompt = "kOSSettingsKeyAutoPrompt";
        public const string kOSSettingsKeyInAppLaunchURL = "kOSSettingsKeyInAppLaunchURL";
    }

    public enum OSInFocusDisplayOption
    {
        None,
        InAppAlert,
        Notification
    }
}

namespace Com.OneSignal
{
    public class OneSignal
    {
        public static OneSignal Current { get; } = new OneSignal();

        public string AppId { get; private set; }
        public Dictionary<string, bool> InitSettings { get; private set; }
        public OSInFocusDisplayOption DisplayOption { get; private set; }

        public Builder StartInit(string appId)
        {
            return new Builder(this, appId);
        }

        public class Builder
        {
            readonly OneSignal _OneSignal;
            readonly string _AppId;
            Dictionary<string, bool> _Settings = new Dictionary<string, bool>();
            OSInFocusDisplayOption _DisplayOption = OSInFocusDisplayOption.InAppAlert;

            internal Builder(OneSignal oneSignal, string appId)
            {
                _OneSignal = oneSignal;
                _AppId = appId;
            }

            public Builder Settings(Dictionary<string, bool> settings)
            {
                _Settings = settings;
                return this;
            }

            public Builder InFocusDisplaying(OSInFocusDisplayOption option)
            {
                _DisplayOption = option;
                return this;
            }

            /// <summary>
            /// Unlike the OneSignal SDK, EndInit subscribes no device and registers nothing for
            /// push notifications here.
            /// </summary>
            public void EndInit()
            {
                _OneSignal.AppId = _AppId;
                _OneSignal.InitSettings = _Settings;
                _OneSignal.DisplayOption = _DisplayOption;
                Console.WriteLine("OneSignal: app " + _AppId + ", in focus " + _DisplayOption + ", " + string.Join(", ", _Settings.Select(s => s.Key + "=" + s.Value)));
            }
        }
    }
}
