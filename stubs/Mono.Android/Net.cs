// Stand-in for Android.Net.Uri.
using System.Linq;

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly System.Uri _Uri;

        Uri(string text)
        {
            _Uri = new System.Uri(text);
        }

        /// <summary>
        /// A relative or malformed string throws here, unlike Android, whose Parse accepts any
        /// string.
        /// </summary>
        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public string Scheme => _Uri.Scheme;

        public string Path => _Uri.AbsolutePath;

        public string GetQueryParameter(string key)
        {
            return _Uri.Query.TrimStart('?').Split('&').Select(p => p.Split(new[] { '=' }, 2))
                .Where(p => System.Uri.UnescapeDataString(p[0]) == key)
                .Select(p => p.Length > 1 ? System.Uri.UnescapeDataString(p[1].Replace('+', ' ')) : "")
                .FirstOrDefault();
        }

        public override string ToString()
        {
            return _Uri.OriginalString;
        }
    }
}
