/*
 * End-to-end tests of the account screens: Google and Facebook sign-in and sign-out, a refused
 * sign-in, the policy links and the Auth0 page. Sign-in is steered by the POLL_SIGNIN_EMAIL and
 * POLL_SIGNIN_NAME environment variables, which the sign-in stub reads when the app opens its
 * authorize URL. SignIn sets them and presses a provider button, then clears the email in a
 * finally block. Results are read back from SecureStorage and from what Phone reports as shown.
 * These tests share process-wide state, so they sit in the "Phone" xUnit collection, whose tests
 * never run in parallel with one another.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MvvmHelpers.Commands;
using poll.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace poll.Tests
{
    [Collection("Phone")]
    public class AccountTests
    {
        [Fact]
        public async Task SignInWithGoogleOrFacebookStoresTheAccountAndSignOutClearsIt()
        {
            foreach (string provider in new[] { "GOOGLE", "FACEBOOK" })
            {
                // SignIn starts from OpenAccountPage, which removes Email, so the second
                // provider's pass does not depend on the first pass's sign-out.
                await SignIn("person@mail.example", "A Person", provider);
                Assert.Equal(provider, await SecureStorage.GetAsync("Provider"));
                Assert.IsType<OwnPollsListPage>(Phone.CurrentPage);

                AccountPage account = await Phone.OnMain(() => new AccountPage());
                // This is polled with Phone.Until rather than asserted at once, so the email and
                // name checks below run only after the page shows itself signed in.
                await Phone.Until(() => account.SignOutVisible);
                Assert.Equal("person@mail.example", account.Email);
                Assert.Equal("A Person", account.Name);
                Assert.False(account.SignInVisible);

                // The cast to AsyncCommand lets the test await ExecuteAsync, so the storage check
                // below sees the finished sign-out.
                await Phone.OnMain(() => ((AsyncCommand)account.SignOutCommand).ExecuteAsync());
                Assert.Null(await SecureStorage.GetAsync("Email"));
                Assert.True(account.SignInVisible);
            }
        }

        [Fact]
        public async Task ARefusedSignInShowsAnAuthenticationError()
        {
            AccountPage account = await OpenAccountPage();
            // With the email cleared, the stub's Authorize redirects with error=access_denied and
            // no error_description. OAuth2Authenticator then reports "OAuth error =
            // access_denied", which is the alert message expected below.
            Environment.SetEnvironmentVariable("POLL_SIGNIN_EMAIL", null);
            int mark = Phone.Mark();

            await Phone.OnMain(() => ((AsyncCommand)account.GoogleClickedCommand).ExecuteAsync());

            await Phone.Until(() => Phone.ShownSince(mark).Contains("Alert: Authentication Error | OAuth error = access_denied | OK"));
            // Waiting for IsBusy to drop ensures the failed sign-in has fully finished before
            // Email is checked to be still unset.
            await Phone.Until(() => !account.IsBusy);
            Assert.Null(await SecureStorage.GetAsync("Email"));
        }

        [Fact]
        public async Task PrivacyPolicyAndTermsOpenInTheBrowser()
        {
            AccountPage account = await OpenAccountPage();
            // Browser.OpenAsync records into Platform.Shown, so this count marks where this test's
            // entries begin, and Skip(mark) keeps only those entries.
            int mark = Platform.Shown.Count;

            await Phone.OnMain(() => ((AsyncCommand)account.PrivacyPolicyCommand).ExecuteAsync());
            await Phone.OnMain(() => ((AsyncCommand)account.TermsCommand).ExecuteAsync());

            Assert.Equal(new[] { "Browser: http://pollsite.example/privacypolicy.php", "Browser: http://www.pollsite.example/disclaimerMobileApps.php" }, Platform.Shown.Skip(mark));
        }

        [Fact]
        public async Task Auth0PageShowsTheAuth0SignInPage()
        {
            await Phone.Launch();
            Auth0Page page = await Phone.OnMain(() => new Auth0Page());
            var source = (UrlWebViewSource)page.FindByName<WebView>("webview").Source;
            // Only the prefix up to response_type=code is checked, so the rest of the authorize
            // query is free to differ.
            Assert.StartsWith("https://norlarelpoll.us.auth0.com/authorize?response_type=code&", source.Url);
        }

        // Signed out, Your Polls sends the person to My Account.
        internal static async Task<AccountPage> OpenAccountPage()
        {
            await Phone.Launch();
            SecureStorage.Remove("Email");
            await Phone.OnMain(() => Shell.Current.GoToAsync("//OwnPollsListPage"));
            // Navigation is asynchronous, so the test polls until Shell settles on AccountPage
            // before casting the current page.
            await Phone.Until(() => Shell.Current.CurrentPage is AccountPage);
            return (AccountPage)Phone.CurrentPage;
        }

        internal static async Task SignIn(string email, string name, string provider = "GOOGLE")
        {
            AccountPage account = await OpenAccountPage();
            Environment.SetEnvironmentVariable("POLL_SIGNIN_EMAIL", email);
            Environment.SetEnvironmentVariable("POLL_SIGNIN_NAME", name);
            try
            {
                await Phone.OnMain(() => ((AsyncCommand)(provider == "GOOGLE" ? account.GoogleClickedCommand : account.FacebookClickedCommand)).ExecuteAsync());
                // A successful sign-in ends on OwnPollsListPage once it is no longer busy. Only
                // then is the stored Email compared with the one signed in.
                await Phone.Until(() => Shell.Current.CurrentPage is OwnPollsListPage own && !own.IsBusy);
                Assert.Equal(email, await SecureStorage.GetAsync("Email"));
            }
            finally
            {
                // Only the email needs resetting: with it empty, the stub refuses every later
                // sign-in before it reads POLL_SIGNIN_NAME.
                Environment.SetEnvironmentVariable("POLL_SIGNIN_EMAIL", null);
            }
        }
    }
}
