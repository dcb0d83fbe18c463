namespace poll.OAuth
{
    /// <summary>
    /// Google sign-in (code flow). The redirect uses the reversed client id scheme and path of the
    /// IntentFilter on CustomUrlSchemeInterceptorActivity.
    /// </summary>
    public static class GoogleConfiguration
    {
        public const string ClientId = "000000000000-placeholder.apps.googleusercontent.com";
        public const string Scope = "email profile";
        public const string AuthorizeUrl = "https://accounts.google.com/o/oauth2/auth";
        public const string AccessTokenUrl = "https://oauth2.googleapis.com/token";
        public const string RedirectUrl = "com.googleusercontent.apps.000000000000-placeholder:/oauth2redirect";
        public const string UserInfoUrl = "https://www.googleapis.com/oauth2/v2/userinfo";
    }
}
