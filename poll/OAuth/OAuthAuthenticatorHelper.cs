/*
 * Builds the Xamarin.Auth authenticator for a provider and keeps it in AuthenticationState, so
 * CreateOAuth2 must run before the redirect arrives; each call replaces the previous
 * authenticator.
 */
using System;
using Xamarin.Auth;

namespace poll.OAuth
{
    public static class OAuthAuthenticatorHelper
    {
        /// <summary>
        /// The authenticator of the sign-in in progress; the activity that receives the redirect
        /// hands the redirect to it.
        /// </summary>
        public static OAuth2Authenticator AuthenticationState { get; private set; }

        public static OAuth2Authenticator CreateOAuth2(OAuth2ProviderType providerType)
        {
            // Any value other than FACEBOOK, including an undefined enum value, takes the Google
            // branch.
            switch (providerType)
            {
                case OAuth2ProviderType.FACEBOOK:
                    // This constructor has no token address, so the token comes back in the
                    // redirect itself; the last argument asks for the native browser UI.
                    AuthenticationState = new OAuth2Authenticator(
                        FacebookConfiguration.ClientId,
                        FacebookConfiguration.Scope,
                        new Uri(FacebookConfiguration.AuthorizeUrl),
                        new Uri(FacebookConfiguration.RedirectUrl),
                        null,
                        true);
                    break;
                default:
                    // Google gets a null client secret and the token address, so the code from the
                    // redirect is exchanged at AccessTokenUrl.
                    AuthenticationState = new OAuth2Authenticator(
                        GoogleConfiguration.ClientId,
                        null,
                        GoogleConfiguration.Scope,
                        new Uri(GoogleConfiguration.AuthorizeUrl),
                        new Uri(GoogleConfiguration.RedirectUrl),
                        new Uri(GoogleConfiguration.AccessTokenUrl),
                        null,
                        true);
                    break;
            }
            return AuthenticationState;
        }
    }
}
