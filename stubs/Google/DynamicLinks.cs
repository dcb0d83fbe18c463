// Stand-in for Firebase Dynamic Links (Firebase.DynamicLinks), which needs Google's servers: builds
// the long link from its parts, shortens it to a new short link on the link's domain, and gives back
// the long link's deep link for a launch intent that carries a short link.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Gms.Tasks;
using Android.Runtime;

namespace Firebase.DynamicLinks
{
    public interface IShortDynamicLink : IJavaObject
    {
        Android.Net.Uri ShortLink { get; }
    }

    public class PendingDynamicLinkData : Java.Lang.Object
    {
        internal PendingDynamicLinkData(Android.Net.Uri link)
        {
            Link = link;
        }

        public Android.Net.Uri Link { get; }
    }

    public class FirebaseDynamicLinks : Java.Lang.Object
    {
        public static FirebaseDynamicLinks Instance { get; } = new FirebaseDynamicLinks();

        // short link -> long link
        readonly ConcurrentDictionary<string, string> _ShortLinks = new ConcurrentDictionary<string, string>();

        public DynamicLink.Builder CreateDynamicLink()
        {
            return new DynamicLink.Builder(this);
        }

        // The deep link of the dynamic link that launched the app; no link gives a null result.
        public Task GetDynamicLink(Intent intent)
        {
            // Only short links made by Shorten in this process resolve here; the real service
            // looks links up on Firebase's servers.
            string link = intent?.Data?.ToString();
            if (link != null && _ShortLinks.TryGetValue(link, out string longLink))
            {
                link = longLink;
            }
            string deepLink = link == null ? null : Android.Net.Uri.Parse(link).GetQueryParameter("link");
            return Task.FromResult(deepLink == null ? null : new PendingDynamicLinkData(Android.Net.Uri.Parse(deepLink)));
        }

        internal Task Shorten(string longLink)
        {
            if (longLink == null)
            {
                return Task.FromException(new ArgumentException("A long link is required"));
            }
            var link = new System.Uri(longLink);
            string shortLink = link.GetLeftPart(UriPartial.Authority) + "/" + Firebase.Firestore.CollectionReference.RandomId(17);
            // The map lives only in memory, so a short link from an earlier run of the app is no
            // longer recognised.
            _ShortLinks[shortLink] = longLink;
            return Task.FromResult(new ShortDynamicLink(Android.Net.Uri.Parse(shortLink)));
        }

        sealed class ShortDynamicLink : Java.Lang.Object, IShortDynamicLink
        {
            public ShortDynamicLink(Android.Net.Uri shortLink)
            {
                ShortLink = shortLink;
            }

            public Android.Net.Uri ShortLink { get; }
        }
    }

    public class DynamicLink : Java.Lang.Object
    {
        internal DynamicLink(Android.Net.Uri uri)
        {
            Uri = uri;
        }

        public Android.Net.Uri Uri { get; }

        public class Builder : Java.Lang.Object
        {
            readonly FirebaseDynamicLinks _Links;
            readonly List<KeyValuePair<string, string>> _Parameters = new List<KeyValuePair<string, string>>();
            string _Domain;
            Android.Net.Uri _LongLink;

            internal Builder(FirebaseDynamicLinks links)
            {
                _Links = links;
            }

            Builder Add(params (string Key, string Value)[] parameters)
            {
                _Parameters.AddRange(parameters.Where(p => p.Value != null).Select(p => new KeyValuePair<string, string>(p.Key, p.Value)));
                return this;
            }

            public Builder SetLink(Android.Net.Uri link) => Add(("link", link.ToString()));

            public Builder SetDomainUriPrefix(string domainUriPrefix)
            {
                _Domain = domainUriPrefix;
                return this;
            }

            public Builder SetAndroidParameters(AndroidParameters parameters) => Add(("apn", parameters.PackageName));

            public Builder SetIosParameters(IosParameters parameters) => Add(("ibi", parameters.BundleId));

            public Builder SetSocialMetaTagParameters(SocialMetaTagParameters parameters) => Add(("st", parameters.Title), ("sd", parameters.Description), ("si", parameters.ImageUrl?.ToString()));

            public Builder SetLongLink(Android.Net.Uri longLink)
            {
                _LongLink = longLink;
                return this;
            }

            public DynamicLink BuildDynamicLink()
            {
                string query = string.Join("&", _Parameters.Select(p => p.Key + "=" + System.Uri.EscapeDataString(p.Value)));
                return new DynamicLink(Android.Net.Uri.Parse(_Domain.TrimEnd('/') + "/?" + query));
            }

            public Task BuildShortDynamicLink()
            {
                // Only SetLongLink feeds the short link here; without it this fails with
                // ArgumentException, while the real builder shortens a link made from the other
                // parameters.
                return _Links.Shorten(_LongLink?.ToString());
            }
        }

        public class AndroidParameters : Java.Lang.Object
        {
            internal string PackageName;

            public class Builder : Java.Lang.Object
            {
                readonly string _PackageName;

                // For the app's own package.
                public Builder() : this(FirebaseApp.Instance.ApplicationContext.PackageName)
                {
                }

                public Builder(string packageName)
                {
                    _PackageName = packageName;
                }

                public AndroidParameters Build() => new AndroidParameters { PackageName = _PackageName };
            }
        }

        public class IosParameters : Java.Lang.Object
        {
            internal string BundleId;

            public class Builder : Java.Lang.Object
            {
                readonly string _BundleId;

                public Builder(string bundleId)
                {
                    _BundleId = bundleId;
                }

                public IosParameters Build() => new IosParameters { BundleId = _BundleId };
            }
        }

        public class SocialMetaTagParameters : Java.Lang.Object
        {
            internal string Title;
            internal string Description;
            internal Android.Net.Uri ImageUrl;

            public class Builder : Java.Lang.Object
            {
                readonly SocialMetaTagParameters _Parameters = new SocialMetaTagParameters();

                public Builder SetTitle(string title)
                {
                    _Parameters.Title = title;
                    return this;
                }

                public Builder SetDescription(string description)
                {
                    _Parameters.Description = description;
                    return this;
                }

                public Builder SetImageUrl(Android.Net.Uri imageUrl)
                {
                    _Parameters.ImageUrl = imageUrl;
                    return this;
                }

                public SocialMetaTagParameters Build() => _Parameters;
            }
        }
    }
}
