// Stand-in for the Google and Facebook sign-in services behind Xamarin.Auth, which can't be reached
// here. The phone's account is POLL_SIGNIN_EMAIL and POLL_SIGNIN_NAME; with no account the service
// answers error=access_denied. Codes and tokens it issues are answered in process.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Xamarin.Auth
{
    public static class SignInService
    {
        static readonly ConcurrentDictionary<string, (string Email, string Name)> _Codes = new ConcurrentDictionary<string, (string, string)>();
        static readonly ConcurrentDictionary<string, (string Email, string Name)> _Tokens = new ConcurrentDictionary<string, (string, string)>();

        public static IEnumerable<KeyValuePair<string, string>> ParseParameters(string part)
        {
            return part.TrimStart('?', '#').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(new[] { '=' }, 2))
                .Select(p => new KeyValuePair<string, string>(Uri.UnescapeDataString(p[0]), p.Length > 1 ? Uri.UnescapeDataString(p[1].Replace('+', ' ')) : ""));
        }

        // The person signs in on the provider's page; returns where the provider sends the browser.
        public static string Authorize(Uri authorizeUrl)
        {
            var query = ParseParameters(authorizeUrl.Query).ToDictionary(p => p.Key, p => p.Value);
            string redirect = query["redirect_uri"];
            string state = "state=" + Uri.EscapeDataString(query["state"]);
            string email = Environment.GetEnvironmentVariable("POLL_SIGNIN_EMAIL");
            if (string.IsNullOrEmpty(email))
            {
                return redirect + "?error=access_denied&" + state;
            }
            var user = (email, Environment.GetEnvironmentVariable("POLL_SIGNIN_NAME") ?? "");
            string secret = Guid.NewGuid().ToString("N");
            if (query["response_type"] == "code")
            {
                _Codes[secret] = user;
                return redirect + "?code=" + secret + "&" + state;
            }
            _Tokens[secret] = user;
            return redirect + "#access_token=" + secret + "&token_type=bearer&" + state;
        }

        public static Task<Dictionary<string, string>> RequestAccessTokenAsync(Uri accessTokenUrl, string clientId, string clientSecret, Uri redirectUrl, string code)
        {
            // The clientId, clientSecret and redirectUrl arguments are ignored in this stub, and
            // any unused code it issued is exchanged; a real OAuth2 token endpoint rejects a
            // request whose client credentials or redirect_uri do not match.
            if (!_Codes.TryRemove(code, out var user))
            {
                return Task.FromResult<Dictionary<string, string>>(null);
            }
            string token = Guid.NewGuid().ToString("N");
            _Tokens[token] = user;
            return Task.FromResult(new Dictionary<string, string> { ["access_token"] = token, ["token_type"] = "Bearer" });
        }

        // The provider's user-info endpoint.
        public static Task<Response> GetAsync(string method, Uri url, string token)
        {
            if (method != "GET" || token == null || !_Tokens.TryGetValue(token, out var user))
            {
                return Task.FromResult(new Response(HttpStatusCode.Unauthorized, "{\"error\":\"invalid_token\"}"));
            }
            string json = "{\"email\":\"" + Escape(user.Email) + "\",\"name\":\"" + Escape(user.Name) + "\"}";
            return Task.FromResult(new Response(HttpStatusCode.OK, json));
        }

        static string Escape(string text)
        {
            return text.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }
    }
}
