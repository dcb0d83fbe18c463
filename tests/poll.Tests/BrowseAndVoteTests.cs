/*
 * Tests the home poll list, the vote page and the results page through the app's own pages and
 * lists. Each test creates polls with Phone.CreatePolls and adds votes through
 * IFireStore.PunchThePoll. The app treats a poll as voted on this phone when SecureStorage holds,
 * under the poll's QuestionID, the answer followed by "-" and today's date in "D" format. The
 * tests write that key directly so that a tap opens the results instead of the vote page.
 * OpenVotePage and Answer are shared with the menu and ads tests.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using MvvmHelpers.Commands;
using poll.Models;
using poll.Views;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Buttons;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace poll.Tests
{
    [Collection("Phone")]
    public class BrowseAndVoteTests
    {
        [Fact]
        public async Task HomeListsPublicPollsTenAPageWithAnAdRowAndLoadsMore()
        {
            PublicPollsListPage home = await Phone.Launch();
            ModelPollQuestion[] polls = await Phone.CreatePolls(12);
            // The private poll must not appear: the 10 poll rows below are exactly the first ten
            // public polls.
            await Phone.CreatePolls(1, "Private");

            await Phone.Pull(home);
            var rows = await Phone.OnMain(() => home.PollQuestionsList.ToList());
            // Ten polls plus one ad row make 11 rows, and the ad sits at index 2.
            Assert.Equal(11, rows.Count);
            Assert.Equal("Ad", rows[2].QuestionID);
            Assert.Equal(polls.Take(10).Select(p => p.Question), rows.Where(r => r.QuestionID != "Ad").Select(r => r.Question));
            Assert.Equal("Posted By : Author 12", rows[0].Name);
            // The first poll's row uses its Firebase image, named by QuestionID. The second has no
            // image and falls back to the default picture.
            Assert.Equal(App.FirebaseImageUrl + rows[0].QuestionID + ".jpg?alt=media", rows[0].Image);
            Assert.Equal("PollDefaultImage.png", rows[1].Image);
            Assert.True(home.IsMoreData);
            SfListView list = home.FindByName<SfListView>("pollslistview");
            // The drawn list content has one child per row, ad included, so it also counts 11.
            Assert.Equal(11, await Phone.OnMain(() => ((StackLayout)list.Content).Children.Count));

            // Seeing a poll's results in between does not move the list's place.
            await Phone.OnMain(() => DependencyService.Get<Services.IFireStore>().PunchThePoll(rows[0].QuestionID, "Yes"));
            // Storing today's vote under the poll's id sends the tap below to PollResultsPage
            // rather than the vote page.
            await SecureStorage.SetAsync(rows[0].QuestionID, "Yes-" + DateTime.Today.ToString("D"));
            await Phone.OnMain(() => list.SelectedItem = rows[0]);
            // A non-null bYourVote shows the results page has loaded before it is popped.
            await Phone.Until(() => Shell.Current.CurrentPage is PollResultsPage results && results.bYourVote != null);
            await Phone.OnMain(() => Shell.Current.Navigation.PopAsync());

            await Phone.OnMain(() => ((AsyncCommand)home.LoadMoreCommand).ExecuteAsync());
            rows = await Phone.OnMain(() => home.PollQuestionsList.ToList());
            // Load more appends polls 11 and 12 at rows 11 and 12, and row 13 is another ad row:
            // the second page gets its own ad after its two polls.
            Assert.Equal(polls.Skip(10).Select(p => p.Question), rows.Skip(11).Take(2).Select(r => r.Question));
            Assert.Equal("Ad", rows[13].QuestionID);

            await Phone.Pull(home);
            // Pulling again replaces all 14 rows with the first page's 11.
            Assert.Equal(11, await Phone.OnMain(() => home.PollQuestionsList.Count));
        }

        [Fact]
        public async Task TappingAPollOpensTheVotePageOrItsResultsOnceVotedAndAdRowsCannotBeSelected()
        {
            PublicPollsListPage home = await Phone.Launch();
            ModelPollQuestion[] polls = await Phone.CreatePolls(2);
            await Phone.Pull(home);
            SfListView list = home.FindByName<SfListView>("pollslistview");
            var rows = await Phone.OnMain(() => home.PollQuestionsList.ToList());

            // With two polls, row 2 is the ad row. Selecting it is undone, so SelectedItem reads
            // back null.
            await Phone.OnMain(() => list.SelectedItem = rows[2]);
            Assert.Null(await Phone.OnMain(() => list.SelectedItem));

            await Phone.OnMain(() => list.SelectedItem = rows[0]);
            await Phone.Until(() => Shell.Current.CurrentPage is PunchThePollPage);
            Assert.Equal(polls[0].Question, ((PunchThePollPage)Phone.CurrentPage).PollQuestionData.Question);
            await Phone.OnMain(() => Shell.Current.Navigation.PopAsync());

            // The same row now carries a vote for today, so the same tap must lead to the results
            // instead.
            await SecureStorage.SetAsync(rows[0].QuestionID, "Yes-" + DateTime.Today.ToString("D"));
            await Phone.OnMain(() => list.SelectedItem = rows[0]);
            await Phone.Until(() => Shell.Current.CurrentPage is PollResultsPage);
        }

        [Fact]
        public async Task VotingConfirmsStoresTheVoteRemembersItAndShowsTheResults()
        {
            PunchThePollPage vote = await OpenVotePage();
            string id = vote.PollQuestionData.QuestionID;

            // The next confirmation alert is answered no. The radio button is then unchecked
            // again, and neither Firestore nor SecureStorage gets a vote.
            Instrumentation.AlertAnswers.Enqueue(false);
            await Phone.OnMain(() => Answer(vote, "No").IsChecked = true);
            await Phone.Until(() => Answer(vote, "No").IsChecked == false);
            Assert.Empty(await Phone.OnMain(() => DependencyService.Get<Services.IFireStore>().GetPollResults(id)));
            Assert.Null(await SecureStorage.GetAsync(id));

            int mark = Phone.Mark();
            // No refusal is queued this time, and the vote goes through to the results page.
            await Phone.OnMain(() => Answer(vote, "No").IsChecked = true);
            await Phone.Until(() => Shell.Current.CurrentPage is PollResultsPage);

            // The alert's text shows the title, the chosen answer in quotes and the confirm
            // button's label, joined by " | ".
            Assert.Equal("Alert: Please confirm your vote! | \"No\" | Yes", Phone.ShownSince(mark)[0]);
            Assert.Equal(new[] { "No" }, (await Phone.OnMain(() => DependencyService.Get<Services.IFireStore>().GetPollResults(id))).Select(a => a.Answer));
            Assert.Equal("No-" + DateTime.Today.ToString("D"), await SecureStorage.GetAsync(id));
            // The vote page is removed from the navigation stack, so going back from the results
            // does not return to it.
            Assert.DoesNotContain(vote, await Phone.OnMain(() => Shell.Current.Navigation.NavigationStack.ToList()));
        }

        [Fact]
        public async Task ResultsShowEachAnswersShareAndThisPhonesVote()
        {
            PublicPollsListPage home = await Phone.Launch();
            ModelPollQuestion poll = (await Phone.CreatePolls(1))[0];
            await Phone.Pull(home);
            ModelPollQuestion row = await Phone.OnMain(() => home.PollQuestionsList[0]);
            // Four votes give Yes 1/4 = 25% and No 3/4 = 75%; Maybe and the two empty answer slots
            // get 0%.
            foreach (string answer in new[] { "Yes", "No", "No", "No" })
            {
                await Phone.OnMain(() => DependencyService.Get<Services.IFireStore>().PunchThePoll(row.QuestionID, answer));
            }
            string today = DateTime.Today.ToString("D");
            await SecureStorage.SetAsync(row.QuestionID, "No-" + today);

            await Phone.OnMain(() => home.FindByName<SfListView>("pollslistview").SelectedItem = row);
            await Phone.Until(() => Shell.Current.CurrentPage is PollResultsPage results && !results.IsBusy && results.bYourVote != null);
            var page = (PollResultsPage)Phone.CurrentPage;

            var shown = await Phone.OnMain(() => page.FindByName<StackLayout>("ResultsLayout").Children.ToList());
            // Each answer is drawn as its text label, its percentage label and then a bar. Only
            // labels are compared here, so the two empty answers still show as "".
            Assert.Equal(new[] { "Yes", "Votes: 25%", "No", "Votes: 75%", "Maybe", "Votes: 0%", "", "Votes: 0%", "", "Votes: 0%" },
                shown.OfType<Label>().Select(l => l.Text));
            // Children go Yes label, 25% label, bar, No label, 75% label, bar, so shown[5] is the
            // No bar. Its width is 75% of the window width less 20, compared to 6 decimal places.
            Assert.Equal((App.gWindowWidth - 20) * 0.75, ((BoxView)shown[5]).WidthRequest, 6);
            Assert.Equal("Your vote was : No", page.bYourVote);
            Assert.Equal("Voted on : " + today, page.bYourVoteDate);
        }

        /// <summary>
        /// Launches, creates one poll, refreshes the list and taps its first row. The row has no
        /// vote stored yet, so the vote page opens, and the method returns it.
        /// </summary>
        internal static async Task<PunchThePollPage> OpenVotePage()
        {
            PublicPollsListPage home = await Phone.Launch();
            await Phone.CreatePolls(1);
            await Phone.Pull(home);
            await Phone.OnMain(() => home.FindByName<SfListView>("pollslistview").SelectedItem = home.PollQuestionsList[0]);
            await Phone.Until(() => Shell.Current.CurrentPage is PunchThePollPage);
            return (PunchThePollPage)Phone.CurrentPage;
        }

        /// <summary>
        /// Looks for the single SfRadioGroup in QuestionLayout and the one button whose Tag equals
        /// the answer text. Single throws if there is none or more than one.
        /// </summary>
        internal static Renderers.CustomRadioButton Answer(PunchThePollPage page, string answer)
        {
            return page.FindByName<StackLayout>("QuestionLayout").Children.OfType<SfRadioGroup>().Single()
                .Children.OfType<Renderers.CustomRadioButton>().Single(b => b.Tag == answer);
        }
    }
}
