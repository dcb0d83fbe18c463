/*
 * Covers the signed-in person's own poll list end to end through the running app and its server.
 * Each test makes a fresh random email so that earlier polls never match, signs in, and reads the
 * list page. It then drives commands on the main thread and checks what the list holds, which
 * alerts appear and what is stored. One test lists every visibility, one creates a poll with a
 * picture, and one deletes a poll.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Runtime;
using MvvmHelpers.Commands;
using poll.Models;
using poll.Views;
using SkiaSharp;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Buttons;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace poll.Tests
{
    [Collection("Phone")]
    public class OwnPollsTests
    {
        [Fact]
        public async Task YourPollsListsTheSignedInPersonsPollsOfEveryVisibility()
        {
            await Phone.Launch();
            string email = Guid.NewGuid().ToString("N") + "@mail.example";
            // Both groups come back newest first. The six public polls are stored after the six
            // private ones, so all public polls lead the list.
            ModelPollQuestion[] privatePolls = await Phone.CreatePolls(6, "Private", email);
            ModelPollQuestion[] publicPolls = await Phone.CreatePolls(6, "Public", email);
            // This poll belongs to another email, so it must not appear among the owner's polls.
            await Phone.CreatePolls(1);

            await AccountTests.SignIn(email, "Owner");
            var own = (OwnPollsListPage)Phone.CurrentPage;
            // Eleven rows are ten polls plus one row whose QuestionID is "Ad". The other author's
            // poll is left out.
            await Phone.Until(() => own.PollQuestionsList.Count == 11);
            // The first page holds ten polls: all six public ones, newest first, then the four
            // newest private ones.
            Assert.Equal(publicPolls.Concat(privatePolls).Take(10).Select(p => p.Question), own.PollQuestionsList.Where(r => r.QuestionID != "Ad").Select(r => r.Question));
            // Distinct plus OrderBy gives the sorted set of visibilities, so this passes only when
            // both kinds appear.
            Assert.Equal(new[] { "Private", "Public" }, own.PollQuestionsList.Where(r => r.QuestionID != "Ad").Select(r => r.Visibility).Distinct().OrderBy(v => v));

            // Loading more grows the list from eleven rows to fourteen.
            await Phone.OnMain(() => ((AsyncCommand)own.LoadMoreCommand).ExecuteAsync());
            Assert.Equal(14, own.PollQuestionsList.Count);
            // Pulling to refresh reloads only the first page, so the count falls back to eleven.
            await Phone.Pull(own);
            Assert.Equal(11, own.PollQuestionsList.Count);
        }

        [Fact]
        public async Task CreatingAPollChecksItStoresItWithItsPictureAndListsIt()
        {
            string email = Guid.NewGuid().ToString("N") + "@mail.example";
            await AccountTests.SignIn(email, "Maker");
            var own = (OwnPollsListPage)Phone.CurrentPage;
            await Phone.OnMain(() => ((AsyncCommand)own.CreateNewPollCommand).ExecuteAsync());
            await Phone.Until(() => Shell.Current.CurrentPage is NewPollPage);
            var page = (NewPollPage)Phone.CurrentPage;

            // A unique temp name keeps repeated runs from reading each other's picture.
            string photo = Path.Combine(Path.GetTempPath(), "poll-photo-" + Guid.NewGuid().ToString("N") + ".png");
            // A 1200 by 600 image has a 2:1 shape, which the stored-size check at the end relies
            // on.
            using (var bitmap = new SKBitmap(1200, 600))
            using (var file = File.Create(photo))
            {
                bitmap.Encode(file, SKEncodedImageFormat.Png, 100);
            }
            MediaPicker.PickedPhoto = photo;
            await Phone.OnMain(() => ((AsyncCommand)page.PhotoCommand).ExecuteAsync());
            // With no picked photo set, the second run of the command acts as a cancelled pick.
            MediaPicker.PickedPhoto = null;
            // Opening the picker again and cancelling keeps the photo already picked.
            await Phone.OnMain(() => ((AsyncCommand)page.PhotoCommand).ExecuteAsync());
            Assert.True(page.PollItem.IsCustomImage);
            Assert.NotNull(page.PollItem.ImageBytes);
            await Phone.OnMain(() => Phone.Find<SfRadioButton>(page, b => b.Text == "Public").IsChecked = true);
            Assert.True(page.IsPublic);
            Assert.False(page.IsPrivate);

            // Mark records how many things have been shown so far, so only the alert caused by the
            // next create is read.
            int mark = Phone.Mark();
            await Phone.OnMain(() => page.FindByName<Editor>("EntryQuestion").Text = "Tea or coffee?");
            await Phone.OnMain(() => page.FindByName<Editor>("EntryAnswer1").Text = "Tea");
            await Phone.OnMain(() => ((AsyncCommand)page.CreatePollServerCommand).ExecuteAsync());
            // One answer is not enough, so exactly one alert is shown and the page stays open.
            Assert.Equal("Alert: Info! | Please enter poll question and atleast two possible answers | OK", Phone.ShownSince(mark).Single());

            await Phone.OnMain(() => page.FindByName<Editor>("EntryAnswer2").Text = "Coffee");
            await Phone.OnMain(() => ((AsyncCommand)page.CreatePollServerCommand).ExecuteAsync());
            // With only one poll, no "Ad" row is added, so index 0 is the new poll.
            await Phone.Until(() => Shell.Current.CurrentPage is OwnPollsListPage && own.PollQuestionsList.Count == 1);

            ModelPollQuestion listed = own.PollQuestionsList[0];
            Assert.Equal("Tea or coffee?", listed.Question);
            Assert.Equal("Public", listed.Visibility);
            Assert.Equal("Maker", listed.Name);
            // GetBytes caps the download at ten million bytes, and reading task.Result blocks
            // until the download finishes.
            var task = Firebase.Storage.FirebaseStorage.Instance.GetReference("PollImages/" + listed.QuestionID + ".jpg").GetBytes(10_000_000);
            using (var stored = SKCodec.Create(new MemoryStream((byte[])Java.Lang.Object.ToNet(task.Result))))
            {
                Assert.Equal(SKEncodedImageFormat.Jpeg, stored.EncodedFormat);
                // The stored width is 500 times App.gScale, and the height is half of that,
                // keeping the 2:1 shape. For example, a gScale of 2 gives 1000 by 500.
                int side = (int)(500 * App.gScale);
                Assert.Equal(new SKSizeI(side, side / 2), stored.Info.Size);
            }
        }

        [Fact]
        public async Task DeletingYourPollFromItsResultsRemovesItFromBothLists()
        {
            await Phone.Launch();
            string email = Guid.NewGuid().ToString("N") + "@mail.example";
            ModelPollQuestion poll = (await Phone.CreatePolls(1, "Public", email))[0];
            await AccountTests.SignIn(email, "Owner");
            var own = (OwnPollsListPage)Phone.CurrentPage;
            await Phone.Until(() => own.PollQuestionsList.Count == 1);

            // Selecting the row in the list view is what opens the poll's results page.
            await Phone.OnMain(() => own.FindByName<SfListView>("pollslistview").SelectedItem = own.PollQuestionsList[0]);
            await Phone.Until(() => Shell.Current.CurrentPage is PollResultsPage);
            var results = (PollResultsPage)Phone.CurrentPage;
            int mark = Phone.Mark();
            // The first toolbar item is the delete action. The assertion below expects a Yes
            // confirmation followed by a success alert.
            await Phone.OnMain(() => ((AsyncCommand)results.ToolbarItems[0].Command).ExecuteAsync());

            // Only strings starting with "Alert" are compared, so anything else shown in the
            // meantime is ignored.
            Assert.Equal(new[]
            {
                "Alert: Please Confirm! | Do you want to delete this poll? | Yes",
                "Alert: Info! | Your poll question is successfully deleted. | OK"
            }, Phone.ShownSince(mark).Where(s => s.StartsWith("Alert")));
            await Phone.Until(() => Shell.Current.CurrentPage == own && own.PollQuestionsList.Count == 0);
            Assert.True(own.IsDefaultTextVisible);

            // A fresh launch reloads Home from the server, which shows that the poll is gone there
            // too.
            PublicPollsListPage home = await Phone.Launch();
            Assert.DoesNotContain(home.PollQuestionsList, r => r.Question == poll.Question);

            // Deleting a QuestionID the server does not have must fail with an alert and not
            // throw.
            var missing = await Phone.OnMain(() => new PollResultsPage(new ModelPollQuestion { QuestionID = "no-such-poll" }, true));
            await Phone.OnMain(() => Shell.Current.Navigation.PushAsync(missing));
            mark = Phone.Mark();
            await Phone.OnMain(() => ((AsyncCommand)missing.ToolbarItems[0].Command).ExecuteAsync());
            Assert.Equal("Alert: Info! | Unable to delete this poll at this time. Please Try again later | OK", Phone.ShownSince(mark).Last());
        }
    }
}
