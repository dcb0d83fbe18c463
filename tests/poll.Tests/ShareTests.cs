/*
 * Checks sharing a poll as a short link and opening such a link. The Share helper reads the single
 * entry added to Platform.Shown while the share command runs. The link is the last " | " segment
 * of that entry, and later tests launch the app with it.
 */
using System.Linq;
using System.Threading.Tasks;
using poll.Views;
using Xamarin.Forms;
using Xunit;

namespace poll.Tests
{
    [Collection("Phone")]
    public class ShareTests
    {
        [Fact]
        public async Task SharingAPollHandsTheShareSheetAShortLinkAndTheQuestion()
        {
            PunchThePollPage vote = await BrowseAndVoteTests.OpenVotePage();
            string shared = await Share(() => vote.ShareItemCommand.ExecuteAsync());
            // The link path must be exactly 17 word characters.
            Assert.Matches("^Share sheet: Original Text \\| " + vote.PollQuestionData.Question + " \\| https://polllinks-live.example/\\w{17}$", shared);

            await Phone.OnMain(() => BrowseAndVoteTests.Answer(vote, "Yes").IsChecked = true);
            await Phone.Until(() => Shell.Current.CurrentPage is PollResultsPage);
            var results = (PollResultsPage)Phone.CurrentPage;
            string again = await Share(() => ((MvvmHelpers.Commands.AsyncCommand)results.ShareItemCommand).ExecuteAsync());
            Assert.StartsWith("Share sheet: Original Text | " + vote.PollQuestionData.Question + " | https://polllinks-live.example/", again);
            // Sharing again from the results page creates a new link, not the one shared from the
            // vote page.
            Assert.NotEqual(shared, again);
        }

        [Fact]
        public async Task ASharedLinkOpensItsPollAndADeletedPollShowsAnAlert()
        {
            PunchThePollPage vote = await BrowseAndVoteTests.OpenVotePage();
            string link = (await Share(() => vote.ShareItemCommand.ExecuteAsync())).Split(" | ").Last();

            await Phone.Launch(link);
            // Launching with the link must open a second vote page for the same poll, distinct
            // from the one opened earlier.
            await Phone.Until(() => Shell.Current.CurrentPage is PunchThePollPage opened && opened != vote);
            var page = (PunchThePollPage)Phone.CurrentPage;
            Assert.Equal(vote.PollQuestionData.QuestionID, page.PollQuestionData.QuestionID);
            Assert.Equal("Posted By : Author 1", page.PollBy);

            await Phone.OnMain(() => DependencyService.Get<Services.IFireStore>().DeleteThePoll(vote.PollQuestionData.QuestionID));
            int mark = Phone.Mark();
            await Phone.Launch(link);
            // Once the poll is deleted, the same link shows this alert and Home stays current.
            await Phone.Until(() => Phone.ShownSince(mark).Contains("Alert: Info! | Unable to find the selected poll at this time. Please Try again later | OK"));
            Assert.IsType<PublicPollsListPage>(Phone.CurrentPage);
        }

        static async Task<string> Share(System.Func<Task> share)
        {
            int mark = Xamarin.Essentials.Platform.Shown.Count;
            await Phone.OnMain(share);
            // Single fails unless exactly one thing was shown during the share.
            return Xamarin.Essentials.Platform.Shown.Skip(mark).Single();
        }
    }
}
