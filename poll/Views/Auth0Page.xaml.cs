/*
 * Shows a page that loads an authorization request, asking for a code, into a web view.
 */
using Xamarin.Forms;

namespace poll.Views
{
    public partial class Auth0Page : ContentPage
    {
        public Auth0Page()
        {
            // This must run first, because it creates the XAML-defined webview before Source is
            // set.
            InitializeComponent();

            webview.Source = "https://norlarelpoll.us.auth0.com/authorize?response_type=code&client_id=YOUR_AUTH0_CLIENT_ID&redirect_uri=com.norlarel.poll://norlarelpoll.us.auth0.com/android/com.norlarel.poll/callback";
        }
    }
}
