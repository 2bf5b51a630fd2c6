/*
 * Checks the first screen and the two roles: the end user goes straight to the system list, while
 * the installer gets there only after a valid code.
 */
using Xunit;

namespace ZalleDex.Tests
{
    public class StartTests
    {
        [Fact]
        public void AppOpensOnTheProfileChoiceAndTheEndUserTileLeadsToTheSystemList()
        {
            Assert.Contains("ChooseProfilePage", Phone.Start());

            var screen = Phone.Do("tap ~btEndUser");

            Assert.Contains("ChooseSystemPage", screen);
            Assert.False(App.IsInstallerUser);
        }

        [Fact]
        public void OnlyAValidInstallerCodeLeadsToTheSystemList()
        {
            Phone.Start();
            Phone.Do("tap ~btInstallerUser");

            // A wrong code leaves the app on the profile choice.
            Assert.Contains("ChooseProfilePage", Phone.Do("type ~installerCodeEntry 1234"));
            var screen = Phone.Do("type ~installerCodeEntry 9876");

            Assert.Contains("ChooseSystemPage", screen);
            Assert.True(App.IsInstallerUser);
        }
    }
}
