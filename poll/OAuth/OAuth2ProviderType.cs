/*
 * Selects the sign-in that OAuthAuthenticatorHelper.CreateOAuth2 sets up.
 */
namespace poll.OAuth
{
    public enum OAuth2ProviderType
    {
        FACEBOOK,
        GOOGLE
    }
}
