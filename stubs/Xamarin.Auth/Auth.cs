// Stand-in for Xamarin.Auth, which no registry serves: the OAuth2 authenticator, request and login
// presenter the app calls. The presenter opens the sign-in through the platform (see
// AuthenticationConfiguration.Init in stubs/Mono.Android); the providers behind it are SignInService.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Xamarin.Auth
{
    /// <summary>
    /// GetUsernameAsync is ignored in this stub, so the account passed to OnSucceeded always has an
    /// empty username, unlike Xamarin.Auth, which calls that function to fill the username in; the
    /// isUsingNativeUI argument is ignored too.
    /// </summary>
    public delegate Task<string> GetUsernameAsyncFunc(IDictionary<string, string> accountProperties);

    public class Account
    {
        public Account(string username, IDictionary<string, string> properties)
        {
            Username = username;
            Properties = new Dictionary<string, string>(properties);
        }

        public string Username { get; }
        public Dictionary<string, string> Properties { get; }
    }

    public class AuthenticatorCompletedEventArgs : EventArgs
    {
        public AuthenticatorCompletedEventArgs(Account account)
        {
            Account = account;
        }

        public Account Account { get; }
        public bool IsAuthenticated => Account != null;
    }

    public class AuthenticatorErrorEventArgs : EventArgs
    {
        public AuthenticatorErrorEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }

    public abstract class Authenticator
    {
        public event EventHandler<AuthenticatorCompletedEventArgs> Completed;
        public event EventHandler<AuthenticatorErrorEventArgs> Error;
        public event EventHandler BrowsingCompleted;

        public void OnSucceeded(Account account)
        {
            Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(account));
        }

        public void OnCancelled()
        {
            Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(null));
        }

        public void OnError(string message)
        {
            Error?.Invoke(this, new AuthenticatorErrorEventArgs(message));
        }
    }

    public abstract class WebAuthenticator : Authenticator
    {
        public abstract Task<Uri> GetInitialUrlAsync();

        public abstract void OnPageLoading(Uri url);
    }

    public class OAuth2Authenticator : WebAuthenticator
    {
        readonly string _ClientId;
        readonly string _ClientSecret;
        readonly string _Scope;
        readonly Uri _AuthorizeUrl;
        readonly Uri _RedirectUrl;
        readonly Uri _AccessTokenUrl;
        readonly string _State = Guid.NewGuid().ToString("N");

        // Implicit flow: the token comes back in the redirect.
        public OAuth2Authenticator(string clientId, string scope, Uri authorizeUrl, Uri redirectUrl, GetUsernameAsyncFunc getUsernameAsync = null, bool isUsingNativeUI = false)
            : this(clientId, null, scope, authorizeUrl, redirectUrl, null, getUsernameAsync, isUsingNativeUI)
        {
        }

        // Code flow: the redirect brings a code, exchanged at accessTokenUrl for the token.
        public OAuth2Authenticator(string clientId, string clientSecret, string scope, Uri authorizeUrl, Uri redirectUrl, Uri accessTokenUrl, GetUsernameAsyncFunc getUsernameAsync = null, bool isUsingNativeUI = false)
        {
            _ClientId = clientId;
            _ClientSecret = clientSecret;
            _Scope = scope;
            _AuthorizeUrl = authorizeUrl;
            _RedirectUrl = redirectUrl;
            _AccessTokenUrl = accessTokenUrl;
        }

        public override Task<Uri> GetInitialUrlAsync()
        {
            string query = "client_id=" + Uri.EscapeDataString(_ClientId)
                + "&redirect_uri=" + Uri.EscapeDataString(_RedirectUrl.AbsoluteUri)
                + "&response_type=" + (_AccessTokenUrl == null ? "token" : "code")
                + "&scope=" + Uri.EscapeDataString(_Scope ?? "")
                + "&state=" + _State;
            return Task.FromResult(new Uri(_AuthorizeUrl.AbsoluteUri + (_AuthorizeUrl.Query.Length > 0 ? "&" : "?") + query));
        }

        public override async void OnPageLoading(Uri url)
        {
            if (!url.AbsoluteUri.StartsWith(_RedirectUrl.AbsoluteUri, StringComparison.Ordinal))
            {
                return;
            }
            var values = SignInService.ParseParameters(url.Query).Concat(SignInService.ParseParameters(url.Fragment)).ToDictionary(p => p.Key, p => p.Value);
            if (values.TryGetValue("error", out string error))
            {
                OnError(values.TryGetValue("error_description", out string description) ? description : "OAuth error = " + error);
                return;
            }
            if (!values.TryGetValue("state", out string state) || state != _State)
            {
                OnError("Invalid OAuth state");
                return;
            }
            if (_AccessTokenUrl != null && values.TryGetValue("code", out string code))
            {
                values = await SignInService.RequestAccessTokenAsync(_AccessTokenUrl, _ClientId, _ClientSecret, _RedirectUrl, code);
            }
            if (values != null && values.ContainsKey("access_token"))
            {
                OnSucceeded(new Account("", values));
            }
            else
            {
                OnError("Expected access_token in access token response, but did not receive one.");
            }
        }
    }

    public class Response
    {
        readonly string _Text;

        public Response(HttpStatusCode statusCode, string text)
        {
            StatusCode = statusCode;
            _Text = text;
        }

        public HttpStatusCode StatusCode { get; }

        public Task<string> GetResponseTextAsync()
        {
            return Task.FromResult(_Text);
        }
    }

    public class OAuth2Request
    {
        readonly string _Method;
        readonly Uri _Url;
        readonly Account _Account;

        public OAuth2Request(string method, Uri url, IDictionary<string, string> parameters, Account account)
        {
            // The parameters argument is dropped in this stub, unlike Xamarin.Auth, which sends it
            // with the request; GetResponseAsync makes no HTTP call and hands only the method, the
            // URL and the account's access_token to SignInService.GetAsync.
            _Method = method;
            _Url = url;
            _Account = account;
        }

        public Task<Response> GetResponseAsync()
        {
            _Account.Properties.TryGetValue("access_token", out string token);
            return SignInService.GetAsync(_Method, _Url, token);
        }
    }
}

namespace Xamarin.Auth.Presenters
{
    public class OAuthLoginPresenter
    {
        // Set by the platform's AuthenticationConfiguration.Init: opens the sign-in page.
        public static Action<Authenticator> PlatformLogin;

        public void Login(Authenticator authenticator)
        {
            PlatformLogin(authenticator);
        }
    }
}
