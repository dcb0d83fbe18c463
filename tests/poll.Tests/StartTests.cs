/*
 * Checks that a plain launch builds App with an AppShell whose tabs are Home and Your Polls, and
 * that Home is the current page.
 */
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xunit;

namespace poll.Tests
{
    [Collection("Phone")]
    public class StartTests
    {
        [Fact]
        public async Task LaunchShowsHomeWithItsFirstLoadDone()
        {
            Views.PublicPollsListPage home = await Phone.Launch();

            Assert.IsType<App>(Application.Current);
            var shell = Assert.IsType<AppShell>(Application.Current.MainPage);
            Assert.Equal(new[] { "Home", "Your Polls" }, await Phone.OnMain(() => shell.CurrentItem.Items.Select(t => t.Title).ToArray()));
            Assert.Same(home, shell.CurrentPage);
        }
    }
}
