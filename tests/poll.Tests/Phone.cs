/*
 * Runs the app inside the test process against a local PollServer and gives tests helpers to
 * launch it, run code on the UI main thread, wait for conditions, seed polls, find views and read
 * what the phone has shown. One Phone instance is shared by the whole "Phone" collection. Its
 * constructor starts the server and sets POLL_SERVER_URL before any test runs, and Dispose stops
 * the server afterwards. Mark and ShownSince work as a pair: take a mark, act, then read only the
 * newer entries.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Microsoft.AspNetCore.Builder;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace poll.Tests
{
    // Xamarin.Forms and the phone keep static state, so every test runs in this one collection,
    // against one PollServer on loopback that the app is pointed at.
    [CollectionDefinition("Phone")]
    public class PhoneCollection : ICollectionFixture<Phone>
    {
    }

    public class Phone : IDisposable
    {
        /// <summary>
        /// Each run copies ads.json to its own temp file, so tests can rewrite it and then restore
        /// it without touching the bundled copy.
        /// </summary>
        public static readonly string AdsFile = Path.Combine(Path.GetTempPath(), "poll-tests-ads-" + Guid.NewGuid().ToString("N") + ".json");
        readonly WebApplication _Server;

        public Phone()
        {
            File.Copy(Path.Combine(AppContext.BaseDirectory, "ads.json"), AdsFile, true);
            // Port 0 lets the operating system choose a free port. The address actually bound is
            // read back from Urls below.
            _Server = PollServer.Create(new[] { "--urls=http://127.0.0.1:0", "--AdsFile=" + AdsFile });
            _Server.StartAsync().Wait();
            // The app reads this variable to find the server, so it must be set before any test
            // launches the app.
            Environment.SetEnvironmentVariable("POLL_SERVER_URL", _Server.Urls.First());
        }

        public void Dispose()
        {
            _Server.StopAsync().Wait();
            File.Delete(AdsFile);
        }

        // Launches the app as the phone's launcher does and waits for Home's first load.
        public static async Task<Views.PublicPollsListPage> Launch(string link = null)
        {
            Launcher.Launch(link);
            Views.PublicPollsListPage home = null;
            // The lambda assigns home as it checks it, so the value that passed the check is the
            // one returned. The null-conditional operators keep the check false until the shell
            // exists.
            await Until(() => (home = ((IShellContentController)Shell.Current?.CurrentItem.Items[0].CurrentItem)?.Page as Views.PublicPollsListPage) != null && !home.IsBusy);
            return home;
        }

        public static Task<T> OnMain<T>(Func<T> func)
        {
            return Device.InvokeOnMainThreadAsync(func);
        }

        public static Task OnMain(Func<Task> func)
        {
            return Device.InvokeOnMainThreadAsync(func);
        }

        public static Task<T> OnMain<T>(Func<Task<T>> func)
        {
            return Device.InvokeOnMainThreadAsync(func);
        }

        /// <summary>
        /// Blocks the caller until the main thread has read the page.
        /// </summary>
        public static Page CurrentPage => OnMain(() => Shell.Current.CurrentPage).Result;

        public static async Task Until(Func<bool> condition, int timeoutMilliseconds = 10000)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMilliseconds);
            // The condition is checked at least once before the timeout is tested, and every check
            // runs on the main thread.
            while (!await Device.InvokeOnMainThreadAsync(condition))
            {
                // Failing this assertion ends the test once the default 10 seconds pass without
                // the condition becoming true.
                Assert.True(DateTime.UtcNow < end, "timed out waiting for the app");
                await Task.Delay(20);
            }
        }

        // Stores polls as NewPollPage does, oldest first; returns them newest first, as lists show them.
        public static async Task<Models.ModelPollQuestion[]> CreatePolls(int count, string visibility = "Public", string email = "author@mail.example")
        {
            // Six hex characters from a new Guid make this call's questions differ from earlier
            // calls, for example "3fa2c1 question 1".
            string prefix = Guid.NewGuid().ToString("N").Substring(0, 6);
            var polls = Enumerable.Range(1, count).Select(i => new Models.ModelPollQuestion
            {
                Question = prefix + " question " + i,
                Name = "Author " + i,
                Email = email,
                Visibility = visibility,
                IsCustomImage = i % 2 == 0,
                Answer1 = "Yes",
                Answer2 = "No",
                Answer3 = "Maybe"
            }).ToArray();
            // Polls are stored one at a time in order, so poll 1 is the oldest.
            foreach (var poll in polls)
            {
                await OnMain(() => DependencyService.Get<Services.IFireStore>().CreateNewPoll(poll));
            }
            return polls.Reverse().ToArray();
        }

        public static T Find<T>(Element root) where T : Element
        {
            // Returns null when nothing matches.
            return Device.InvokeOnMainThreadAsync(() => Descendants(root).OfType<T>().FirstOrDefault()).Result;
        }

        /// <summary>
        /// Unlike the overload above, this one does not switch threads and throws when nothing
        /// matches. Callers wrap it in OnMain.
        /// </summary>
        public static T Find<T>(Element root, Func<T, bool> match) where T : Element
        {
            return Descendants(root).OfType<T>().First(match);
        }

        static System.Collections.Generic.IEnumerable<Element> Descendants(Element element)
        {
            // Walks the tree in pre-order, root first.
            return new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Descendants));
        }

        // The person pulls the page's list down to refresh it.
        public static async Task Pull(Page page)
        {
            RefreshView refresh = Find<RefreshView>(page);
            // Setting IsRefreshing starts the refresh just as a drag would. The page clears it
            // when the load is finished.
            await OnMain(() => refresh.IsRefreshing = true);
            await Until(() => !refresh.IsRefreshing);
        }

        // How many things the phone has shown so far, to read what it shows next.
        public static int Mark()
        {
            return Instrumentation.Shown.Count;
        }

        public static string[] ShownSince(int mark)
        {
            return Instrumentation.Shown.Skip(mark).ToArray();
        }
    }
}
