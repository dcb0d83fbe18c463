/*
 * Checks behaviour that depends on the server: the ad settings read at launch, translation on the
 * vote and results pages, reporting, and failures when the server cannot be reached. Tests that
 * change shared state, such as the ads file or POLL_SERVER_URL, restore it in a finally block so
 * that later tests in the collection see the original values.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using poll.Views;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xunit;

namespace poll.Tests
{
    [Collection("Phone")]
    public class ServerTests
    {
        [Fact]
        public async Task HomeReadsTheAdSettingsAndOffersANewerVersion()
        {
            // The original text is kept for the finally block and for the second edit, which
            // starts again from the original.
            string ads = File.ReadAllText(Phone.AdsFile);
            try
            {
                // With this value changed, launching must set both ad unit ids and offer exactly
                // one newer-version alert whose Yes opens the store page in the browser.
                File.WriteAllText(Phone.AdsFile, ads.Replace("200003", "200004"));
                int mark = Phone.Mark();
                await Phone.Launch();
                Assert.Equal("ca-app-pub-0000000000000000/1000000001", App.gMainNative);
                Assert.Equal("ca-app-pub-0000000000000000/1000000002", App.gInterId);
                Assert.Single(Phone.ShownSince(mark), s => s == "Alert: Info! | New version of this app available. Would you like to update now? | Yes");
                Assert.Contains("Browser: https://play.google.com/store/apps/details?id=com.example.poll", Xamarin.Essentials.Platform.Shown);

                // Because this edit starts from the original text, the first change is undone.
                // With it, the ad ids come back null and no update is offered.
                File.WriteAllText(Phone.AdsFile, ads.Replace("\"X\"", "\"N\""));
                mark = Phone.Mark();
                await Phone.Launch();
                Assert.Null(App.gMainNative);
                Assert.Null(App.gInterId);
                Assert.DoesNotContain(Phone.ShownSince(mark), s => s.Contains("New version"));
            }
            finally
            {
                File.WriteAllText(Phone.AdsFile, ads);
            }
        }

        [Fact]
        public async Task TranslateRebuildsTheVotePageAndAVoteKeepsTheOriginalAnswer()
        {
            PunchThePollPage vote = await BrowseAndVoteTests.OpenVotePage();
            StackLayout answers = vote.FindByName<StackLayout>("QuestionLayout");
            SfRadioGroup before = await Phone.OnMain(() => answers.Children.OfType<SfRadioGroup>().Single());

            // Translating rebuilds the whole answer group, so the old group instance is replaced
            // and not updated in place.
            await Phone.OnMain(() => vote.TranslateCommnd.ExecuteAsync());

            var group = await Phone.OnMain(() => answers.Children.OfType<SfRadioGroup>().Single());
            Assert.NotSame(before, group);
            Assert.Equal(vote.PollQuestionData.Question, vote.FindByName<Label>("questionLabel").Text);
            var buttons = group.Children.OfType<Renderers.CustomRadioButton>().ToList();
            // Five answer slots are always built, and unused ones have empty text.
            Assert.Equal(new[] { "Yes", "No", "Maybe", "", "" }, buttons.Select(b => b.Text));
            // Each Tag must equal its Text here, which is what a vote made after translating uses.
            Assert.Equal(new[] { "Yes", "No", "Maybe", "", "" }, buttons.Select(b => b.Tag));
        }

        [Fact]
        public async Task TranslateOnTheResultsPageRedrawsTheBars()
        {
            PunchThePollPage vote = await BrowseAndVoteTests.OpenVotePage();
            await Phone.OnMain(() => BrowseAndVoteTests.Answer(vote, "Yes").IsChecked = true);
            // Waits until the results page has finished loading and holds the person's vote.
            await Phone.Until(() => Shell.Current.CurrentPage is PollResultsPage results && !results.IsBusy && results.bYourVote != null);
            var page = (PollResultsPage)Phone.CurrentPage;
            StackLayout bars = page.FindByName<StackLayout>("ResultsLayout");
            View first = await Phone.OnMain(() => bars.Children[0]);

            await Phone.OnMain(() => page.TranslateCommnd.ExecuteAsync());

            // The first bar view is a new instance, so the bars were drawn again.
            Assert.NotSame(first, await Phone.OnMain(() => bars.Children[0]));
            Assert.Equal(new[] { "Yes", "Votes: 100%", "No", "Votes: 0%" }, await Phone.OnMain(() => bars.Children.OfType<Label>().Take(4).Select(l => l.Text).ToArray()));
        }

        [Fact]
        public async Task TranslateOrReportWithoutTheServerShowsTheFailure()
        {
            PunchThePollPage vote = await BrowseAndVoteTests.OpenVotePage();
            string server = Environment.GetEnvironmentVariable("POLL_SERVER_URL");
            try
            {
                // No PollServer listens at this address, so both the translate call and the report
                // call fail.
                Environment.SetEnvironmentVariable("POLL_SERVER_URL", "http://127.0.0.1:9");
                int mark = Phone.Mark();
                await Phone.OnMain(() => vote.TranslateCommnd.ExecuteAsync());
                await Phone.OnMain(() => ((MvvmHelpers.Commands.AsyncCommand)vote.ReportCommand).ExecuteAsync());
                // The report still asks for confirmation before it tries the server, and the page
                // stays on the vote page.
                Assert.Equal(new[]
                {
                    "Alert: Info! | Unable to translate now. Please try again later. | OK",
                    "Alert: Report or Block this item? | We will review and we may remove or block this item | Yes",
                    "Alert: Alert | Unable to report this at this time. Pl try again later  | Close"
                }, Phone.ShownSince(mark));
                Assert.Same(vote, Phone.CurrentPage);
            }
            finally
            {
                Environment.SetEnvironmentVariable("POLL_SERVER_URL", server);
            }
        }

        [Fact]
        public async Task ReportingAPollThanksAndLeavesIt()
        {
            PunchThePollPage vote = await BrowseAndVoteTests.OpenVotePage();
            int mark = Phone.Mark();

            await Phone.OnMain(() => ((MvvmHelpers.Commands.AsyncCommand)vote.ReportCommand).ExecuteAsync());

            Assert.Contains(vote.PollQuestionData.QuestionID, PollServer.Reports);
            // Index 1 is used because the confirmation alert is shown first, as the test above
            // shows.
            Assert.Equal("Alert: Thank You! | We will review and take necessary action. | Close", Phone.ShownSince(mark)[1]);
            await Phone.Until(() => Shell.Current.CurrentPage is PublicPollsListPage);
        }
    }
}
