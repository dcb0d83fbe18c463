/*
 * Runs an account page that is its own binding source and shows either sign-in or sign-out
 * controls, depending on whether an email is held in SecureStorage. The constructor wires every
 * button to an AsyncCommand and at once runs SignInStatus, which fills Email and Name from
 * storage. A Facebook or Google tap builds an authenticator through OAuthAuthenticatorHelper,
 * subscribes to its events and shows the login UI. The chosen provider is kept in
 * OAuth2ProviderType, and the Completed handler reads it to fetch and parse the profile, store it
 * and switch to the polls list. Sign-out clears the stored Email and Name and flips the visibility
 * flags back.
 */
using MvvmHelpers.Commands;
using Newtonsoft.Json;
using poll.Models;
using poll.OAuth;
using poll.OAuth.Tokens;
using System;
using System.Threading.Tasks;
using Xamarin.Auth;
using Xamarin.Auth.Presenters;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace poll.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountPage : ContentPage
    {
        /// <summary>
        /// Each property in this block raises OnPropertyChanged with its own name, so XAML bindings
        /// against this page refresh when it is set.
        /// </summary>
        private double _TopPadding = 0;
        public double TopPadding { get => _TopPadding; set { _TopPadding = value; OnPropertyChanged("TopPadding"); } }

        private double _NavBarHeight = 50;
        public double NavBarHeight { get => _NavBarHeight; set { _NavBarHeight = value; OnPropertyChanged("NavBarHeight"); } }

        private ModelSizes _Sizes = new ModelSizes();
        public ModelSizes Sizes { get => _Sizes; set { _Sizes = value; OnPropertyChanged("Sizes"); } }

        private System.Windows.Input.ICommand _BackCommand;
        public System.Windows.Input.ICommand BackCommand { get => _BackCommand; set { _BackCommand = value; OnPropertyChanged("BackCommand"); } }

        public System.Windows.Input.ICommand _SignInStatusCommand;
        public System.Windows.Input.ICommand SignInStatusCommand { get => _SignInStatusCommand; set { _SignInStatusCommand = value; OnPropertyChanged("SignInStatusCommand"); } }

        public System.Windows.Input.ICommand _SignOutCommand;
        public System.Windows.Input.ICommand SignOutCommand { get => _SignOutCommand; set { _SignOutCommand = value; OnPropertyChanged("SignOutCommand"); } }

        public System.Windows.Input.ICommand _FacebookClickedCommand;
        public System.Windows.Input.ICommand FacebookClickedCommand { get => _FacebookClickedCommand; set { _FacebookClickedCommand = value; OnPropertyChanged("FacebookClickedCommand"); } }

        public System.Windows.Input.ICommand _GoogleClickedCommand;
        public System.Windows.Input.ICommand GoogleClickedCommand { get => _GoogleClickedCommand; set { _GoogleClickedCommand = value; OnPropertyChanged("GoogleClickedCommand"); } }

        public System.Windows.Input.ICommand _TermsCommand;
        public System.Windows.Input.ICommand TermsCommand { get => _TermsCommand; set { _TermsCommand = value; OnPropertyChanged("TermsCommand"); } }

        public System.Windows.Input.ICommand _PrivacyPolicyCommand;
        public System.Windows.Input.ICommand PrivacyPolicyCommand { get => _PrivacyPolicyCommand; set { _PrivacyPolicyCommand = value; OnPropertyChanged("PrivacyPolicyCommand"); } }

        public bool _SignInVisible;
        public bool SignInVisible { get => _SignInVisible; set { _SignInVisible = value; OnPropertyChanged("SignInVisible"); } }

        public bool _SignOutVisible;
        public bool SignOutVisible { get => _SignOutVisible; set { _SignOutVisible = value; OnPropertyChanged("SignOutVisible"); } }

        public string _Name;
        public string Name { get => _Name; set { _Name = value; OnPropertyChanged("Name"); } }

        public string _Email;
        public string Email { get => _Email; set { _Email = value; OnPropertyChanged("Email"); } }

        /// <summary>
        /// Holds the authenticator of the current login attempt; each Authenticate call replaces
        /// it, and a cancelled attempt sets it to null.
        /// </summary>
        private OAuth2Authenticator oAuth2Authenticator;
        /// <summary>
        /// Written by Authenticate and read by the Completed handler to pick the user-info URL and
        /// the token type to deserialize.
        /// </summary>
        private OAuth2ProviderType OAuth2ProviderType { get; set; }

        public AccountPage()
        {
            InitializeComponent();
            // The page serves as its own view model, so the bindable properties above are bound
            // directly.
            BindingContext = this;
            BackCommand = new AsyncCommand(Back);
            SignInStatusCommand = new AsyncCommand(SignInStatus);
            // Execute does not wait for the async storage read, so the constructor finishes first
            // and the visibility flags are set once SecureStorage answers.
            SignInStatusCommand.Execute(null);
            SignOutCommand = new AsyncCommand(SignOut);
            FacebookClickedCommand = new AsyncCommand(FacebookClicked);
            GoogleClickedCommand = new AsyncCommand(GoogleClicked);
            PrivacyPolicyCommand = new AsyncCommand(GotoPrivacyPolicy);
            TermsCommand = new AsyncCommand(GotoTermsAndConditions);
        }

        /// <summary>
        /// Shows busy for half a second, then removes the stored Email and Name so that a later
        /// SignInStatus finds no email and shows sign-in.
        /// </summary>
        private async Task SignOut()
        {
            IsBusy = true;
            await Task.Delay(500);
            SecureStorage.Remove("Email");
            SecureStorage.Remove("Name");
            Email = string.Empty;
            Name = string.Empty;
            SignInVisible = true;
            SignOutVisible = false;
            IsBusy = false;
        }

        /// <summary>
        /// Returns to the root page of the Shell's navigation stack.
        /// </summary>
        private async Task Back()
        {
            await Shell.Current.Navigation.PopToRootAsync();
        }

        /// <summary>
        /// The one-millisecond delay gives this async method an await; the login starts
        /// synchronously in Authenticate, and its outcome arrives through the authenticator's
        /// events rather than through this task.
        /// </summary>
        private async Task FacebookClicked()
        {
            await Task.Delay(1);
            Authenticate(OAuth2ProviderType.FACEBOOK);
        }

        private async Task GoogleClicked()
        {
            await Task.Delay(1);
            Authenticate(OAuth2ProviderType.GOOGLE);
        }

        /// <summary>
        /// Sets IsBusy, which is cleared later by the Completed or Error handler, or here in the
        /// catch if creating or presenting the authenticator throws.
        /// </summary>
        private void Authenticate(OAuth2ProviderType providerType)
        {
            IsBusy = true;
            try
            {
                oAuth2Authenticator = OAuthAuthenticatorHelper.CreateOAuth2(providerType);
                oAuth2Authenticator.Completed += OAuth2Authenticator_Completed;
                oAuth2Authenticator.Error += OAuth2Authenticator_Error;
                oAuth2Authenticator.BrowsingCompleted += OAuth2Authenticator_BrowsingCompleted;

                // Stored before Login is called so that the Completed handler sees the provider of
                // this attempt.
                OAuth2ProviderType = providerType;

                var presenter = new OAuthLoginPresenter();
                presenter.Login(oAuth2Authenticator);
            }
            catch (Exception ex)
            {
                IsBusy = false;
                // The alert is not awaited because this method is synchronous.
                Application.Current.MainPage.DisplayAlert("Authentication Error", ex.Message, "OK");
            }

        }

        private void OAuth2Authenticator_BrowsingCompleted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs as async void, so exceptions thrown here do not flow back to Authenticate's try
        /// block.
        /// </summary>
        async void OAuth2Authenticator_Completed(object sender, AuthenticatorCompletedEventArgs e)
        {
            if (e.IsAuthenticated)
            {
                string email = string.Empty;
                string name = string.Empty;

                Response response;

                // Only FACEBOOK and GOOGLE are handled; any other value leaves email and name
                // empty. If a profile request returns null, both also stay empty, and the empty
                // values are still stored below.
                switch (OAuth2ProviderType)
                {
                    case OAuth2ProviderType.FACEBOOK:
                        response = await new OAuth2Request("GET", new Uri(FacebookConfiguration.UserInfoUrl), null, e.Account).GetResponseAsync();
                        if (response != null)
                        {
                            string userJson = await response.GetResponseTextAsync();
                            var fbToken = JsonConvert.DeserializeObject<FacebookToken>(userJson);
                            email = fbToken.Email;
                            name = fbToken.Name;
                        }
                        break;
                    case OAuth2ProviderType.GOOGLE:
                        response = await new OAuth2Request("GET", new Uri(GoogleConfiguration.UserInfoUrl), null, e.Account).GetResponseAsync();

                        if (response != null)
                        {
                            string userJson = await response.GetResponseTextAsync();
                            var googleToken = JsonConvert.DeserializeObject<GoogleToken>(userJson);
                            email = googleToken.Email;
                            name = googleToken.Name;
                        }
                        break;
                }

                // Stored so that SignInStatus on a later visit restores this account; Provider
                // records the enum name, for example "GOOGLE".
                await SecureStorage.SetAsync("Email", email);
                await SecureStorage.SetAsync("Name", name);
                await SecureStorage.SetAsync("Provider", OAuth2ProviderType.ToString());

                Email = email;
                Name = name;
                SignInVisible = false;
                SignOutVisible = true;

                // The page switches only when a profile email was found. For example, a Google
                // login returning an email sets the refresh flag, opens OwnPollsListPage and
                // removes this page. An empty email leaves the user here, with the sign-out
                // controls showing.
                if (!string.IsNullOrEmpty(email))
                {
                    App.gRefreshData = true;
                    await Shell.Current.GoToAsync("//OwnPollsListPage");
                    // Removes this page from the navigation stack after the route change, so going
                    // back does not return to the account page.
                    Navigation.RemovePage(this);
                }
            }
            else
            {
                // Not authenticated: the attempt is cancelled and the field is cleared, so the
                // next button tap builds a new authenticator.
                oAuth2Authenticator.OnCancelled();
                oAuth2Authenticator = null;
            }

            IsBusy = false;
        }

        /// <summary>
        /// Detaches Completed and Error from the failing authenticator, shows the error text, then
        /// clears the busy state.
        /// </summary>
        async void OAuth2Authenticator_Error(object sender, AuthenticatorErrorEventArgs e)
        {
            var authenticator = sender as OAuth2Authenticator;
            if (authenticator != null)
            {
                authenticator.Completed -= OAuth2Authenticator_Completed;
                authenticator.Error -= OAuth2Authenticator_Error;
            }

            await Application.Current.MainPage.DisplayAlert("Authentication Error", e.Message, "OK");

            IsBusy = false;
        }

        /// <summary>
        /// A null or empty stored email counts as signed out. Otherwise the stored Name is loaded
        /// too, and the sign-out controls are shown.
        /// </summary>
        private async Task SignInStatus()
        {
            string email = await SecureStorage.GetAsync("Email");

            if (email == null || email.Equals(string.Empty))
            {
                SignInVisible = true;
                SignOutVisible = false;
            }
            else
            {
                Email = email;
                string name = await SecureStorage.GetAsync("Name");
                Name = name;
                SignInVisible = false;
                SignOutVisible = true;
            }
        }

        /// <summary>
        /// Opens the policy page in the browser the platform prefers; TermsCommand below does the
        /// same for the terms page.
        /// </summary>
        private async Task GotoPrivacyPolicy()
        {
            await Browser.OpenAsync("http://pollsite.example/privacypolicy.php", BrowserLaunchMode.SystemPreferred);
        }

        private async Task GotoTermsAndConditions()
        {
            await Browser.OpenAsync("http://www.pollsite.example/disclaimerMobileApps.php", BrowserLaunchMode.SystemPreferred);
        }

    }
}
