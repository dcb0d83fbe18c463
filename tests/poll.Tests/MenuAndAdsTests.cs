/*
 * Tests the home page's side menu, the OneSignal setup done at start and the native and
 * interstitial ads on the list, vote, results and new-poll pages. Menu commands are run by
 * reflection from their property names. Their effect is looked for in both Instrumentation.Shown,
 * which records Android intents, and Xamarin.Essentials.Platform.Shown, which records share sheets
 * and emails. AssertDrawn checks that an ad view's Android renderer holds the same UnifiedNativeAd
 * the app's loader returned first. It also checks that the renderer's headline, body and
 * call-to-action views show that ad's text.
 */
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Gms.Ads.Formats;
using Android.Widget;
using MvvmHelpers.Commands;
using poll.Droid;
using poll.Models;
using poll.Renderers;
using poll.Views;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace poll.Tests
{
    [Collection("Phone")]
    public class MenuAndAdsTests
    {
        [Fact]
        public async Task EachHomeMenuEntryDoesItsPartAndClosesTheMenu()
        {
            PublicPollsListPage home = await Phone.Launch();
            Grid menu = home.FindByName<Grid>("menugrid");
            // Each entry pairs a command property on the home page with the text its action should
            // record. The rating goes out as an Android intent, while share and email go through
            // the Essentials stubs.
            var entries = new (string Name, string Shows)[]
            {
                ("RateTheAppCommand", "Opened elsewhere: android.intent.action.VIEW market://details?id=APP_STORE_APP_ID"),
                ("ShareTheAppCommand", "Share sheet: Your Opinion Matters | India Poll | https://share.example/app"),
                ("ContactUsCommand", "Email to: contact@mail.example")
            };
            foreach (var entry in entries)
            {
                // The menu is reopened on every pass because each entry closes it.
                await Phone.OnMain(() => ((AsyncCommand)home.FlyOutCommand).ExecuteAsync());
                Assert.True(home.IsFlyOutVisible);
                Assert.True(home.FindByName<AbsoluteLayout>("menulayoutwrapper").IsVisible);
                // An open menu sits at TranslationX 0; a closed one is shifted left by 75% of the
                // window width, as checked below.
                Assert.Equal(0, menu.TranslationX);

                // Both record counts are added, so the wait below ends when either source records
                // something new.
                int mark = Phone.Mark() + Xamarin.Essentials.Platform.Shown.Count;
                await Phone.OnMain(() => ((AsyncCommand)typeof(PublicPollsListPage).GetProperty(entry.Name).GetValue(home)).ExecuteAsync());
                await Phone.Until(() => Phone.Mark() + Xamarin.Essentials.Platform.Shown.Count > mark);
                // The check runs over both logs in full, not just over the entries added since the
                // mark.
                Assert.Contains(entry.Shows, Instrumentation.Shown.Concat(Xamarin.Essentials.Platform.Shown));
                Assert.False(home.IsFlyOutVisible);
                Assert.False(home.FindByName<AbsoluteLayout>("menulayoutwrapper").IsVisible);
                Assert.Equal(-App.gWindowWidth * 0.75, menu.TranslationX, 6);
            }
        }

        [Fact]
        public async Task StartSetsUpPushNotifications()
        {
            await Phone.Launch();
            // Start must register the OneSignal app id, show notifications that arrive while the
            // app is open, and turn off the automatic permission prompt.
            Assert.Equal("YOUR_ONESIGNAL_APP_ID", Com.OneSignal.OneSignal.Current.AppId);
            Assert.Equal(Com.OneSignal.Abstractions.OSInFocusDisplayOption.Notification, Com.OneSignal.OneSignal.Current.DisplayOption);
            Assert.False(Com.OneSignal.OneSignal.Current.InitSettings[Com.OneSignal.Abstractions.IOSSettings.kOSSettingsKeyAutoPrompt]);
        }

        [Fact]
        public async Task AdRowsAndPagesShowTheLoadedNativeAdAndVotingShowsAnInterstitial()
        {
            await Phone.Launch();
            await Phone.CreatePolls(2);
            PublicPollsListPage home = await Phone.Launch();
            SfListView list = home.FindByName<SfListView>("pollslistview");
            // The test polls until an ad row has received its ad object before comparing anything
            // with the loaded ad.
            await Phone.Until(() => ((StackLayout)list.Content).Children.OfType<AdMobNativeAdViewSmall>().Any(a => a.AdObject != null));
            // The first ad from the main page's loader is the one every ad view below must show.
            var ad = (UnifiedNativeAd)App.MainPageNativeAdLoader.GetNativeAds()[0];
            AssertDrawn(await Phone.OnMain(() => ((StackLayout)list.Content).Children.OfType<AdMobNativeAdViewSmall>().First()), ad);

            await Phone.OnMain(() => list.SelectedItem = home.PollQuestionsList[0]);
            await Phone.Until(() => Shell.Current.CurrentPage is PunchThePollPage);
            var vote = (PunchThePollPage)Phone.CurrentPage;
            AssertDrawn(await Phone.OnMain(() => vote.FindByName<StackLayout>("nativeadplaceholder").Children.Single()), ad);

            int mark = Phone.Mark();
            await Phone.OnMain(() => BrowseAndVoteTests.Answer(vote, "Yes").IsChecked = true);
            // The test waits until the results page's ad placeholder holds exactly one child, the
            // ad view checked below.
            await Phone.Until(() => Shell.Current.CurrentPage is PollResultsPage page && page.FindByName<StackLayout>("nativeadplaceholder").Children.Count == 1);
            // Voting must also show an interstitial for this ad unit, among the entries shown
            // since the mark.
            Assert.Contains("Interstitial ad: ca-app-pub-0000000000000000/1000000002", Phone.ShownSince(mark));
            AssertDrawn(await Phone.OnMain(() => Shell.Current.CurrentPage.FindByName<StackLayout>("nativeadplaceholder").Children.Single()), ad);

            NewPollPage create = await Phone.OnMain(() => new NewPollPage());
            // The new-poll page is pushed directly and needs no navigation from the menu.
            await Phone.OnMain(() => Shell.Current.Navigation.PushAsync(create));
            AssertDrawn(await Phone.OnMain(() => create.FindByName<StackLayout>("nativeadplaceholder").Children.Single()), ad);
        }

        static void AssertDrawn(View adView, UnifiedNativeAd ad)
        {
            // The renderer is reached through dynamic to read its Control, which must be the
            // Android UnifiedNativeAdView that holds the ad.
            var drawn = (UnifiedNativeAdView)((dynamic)Platform.GetRenderer(adView)).Control;
            Assert.Same(ad, drawn.NativeAd);
            Assert.Equal(ad.Headline, drawn.FindViewById<TextView>(Resource.Id.ad_headline).Text);
            Assert.Equal(ad.Body, drawn.FindViewById<TextView>(Resource.Id.ad_body).Text);
            Assert.Equal(ad.CallToAction, drawn.FindViewById<Android.Widget.Button>(Resource.Id.ad_call_to_action).Text);
            Assert.True(adView.IsVisible);
        }
    }
}
