namespace poll.OAuth
{
    /// <summary>
    /// Facebook sign-in (implicit flow). The redirect uses the fb scheme and path of the
    /// IntentFilter on CustomUrlSchemeInterceptorActivity.
    /// </summary>
    public static class FacebookConfiguration
    {
        public const string ClientId = "0000000000000000";
        public const string Scope = "email";
        public const string AuthorizeUrl = "https://www.facebook.com/dialog/oauth/";
        public const string RedirectUrl = "fb0000000000000000:/oauth2redirect";
        public const string UserInfoUrl = "https://graph.facebook.com/me?fields=email,name";
    }
}
