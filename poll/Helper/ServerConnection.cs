using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace poll.Helper
{
    /// <summary>
    /// The app's calls to its web server and to the translation API. When POLL_SERVER_URL is set,
    /// every request goes to that address in place of its own scheme, host and port.
    /// </summary>
    public class ServerConnection
    {
        private static readonly HttpClient _Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>
        /// Returns the body of a GET, or "" when the request fails.
        /// </summary>
        public async Task<string> getDataFromServer(string url)
        {
            try
            {
                HttpResponseMessage response = await _Client.GetAsync(ToServer(url));
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// POSTs the request JSON and returns the answer's body; a failed request throws.
        /// </summary>
        public async Task<string> GoogleTranslateAPI(string url, string json)
        {
            HttpResponseMessage response = await _Client.PostAsync(ToServer(url), new StringContent(json, Encoding.UTF8, "application/json"));
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStringAsync();
        }

        private static string ToServer(string url)
        {
            string server = Environment.GetEnvironmentVariable("POLL_SERVER_URL");
            if (string.IsNullOrEmpty(server))
            {
                return url;
            }
            return server.TrimEnd('/') + new Uri(url).PathAndQuery;
        }
    }
}
