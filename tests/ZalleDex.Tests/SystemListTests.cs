/*
 * Checks the system list page, where saved units and units found by multicast discovery are shown
 * together. Discoverable runs an advertising unit on port 80, Save stores a unit's profile as an
 * earlier session would, and OpenList starts the app on a fresh folder, runs such saves, opens the
 * list and waits until discovery ends. Menu long-presses a row and picks an action, and
 * found.Unit.Answer calls the unit directly to change it or read it without going through the app.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Box;
using Microsoft.AspNetCore.Builder;
using Xunit;
using static ZalleDex.Helpers.Constants;
using Platform = Phone.Platform;

namespace ZalleDex.Tests
{
    /// <summary>The system list: leaving the app, finding, opening, adding, renaming, deleting units, and an offline unit.</summary>
    public class SystemListTests
    {
        /// <summary>
        /// Errors are cleared here as well, since some tests start units before the app is started.
        /// </summary>
        public SystemListTests()
        {
            Platform.Errors.Clear();
        }

        /// <summary>A unit that advertises itself; the app's discovery reaches it on port 80.</summary>
        sealed class Discoverable : IAsyncDisposable
        {
            /// <summary>
            /// Discovery reaches a unit on port 80, so only one Discoverable can run at a time;
            /// each test makes one.
            /// </summary>
            public readonly WebApplication App;
            /// <summary>
            /// Gives null if the app has no Unit service registered.
            /// </summary>
            public Unit Unit => App.Services.GetService(typeof(Unit)) as Unit;

            public Discoverable(string unit)
            {
                App = Program.Build(new[] { "--unit", unit, "--mdns", "--urls", "http://127.0.0.1:80" });
                // A constructor cannot await, so the start is waited for by blocking.
                App.StartAsync().GetAwaiter().GetResult();
            }

            public async ValueTask DisposeAsync()
            {
                await App.StopAsync();
                await App.DisposeAsync();
            }
        }

        /// <summary>Saves the unit at address as an earlier session would have; no unit is chosen afterwards.</summary>
        static async Task Save(string address)
        {
            Network.BoxNetworkIPAddress = address;
            Network.BoxUniqueID = await NornetixService.GetBoxUniqueID(true);
            Assert.True(await NornetixService.Instance.CreateFile());
            // Cleared so the list opens with no unit chosen, as after a restart.
            Network.BoxUniqueID = null;
        }

        /// <summary>Opens the system list as the end user and waits until its load (discovery) ends.</summary>
        static string OpenList(Func<Task> before = null)
        {
            Phone.Start();
            // Runs after Start because Start makes a new data folder; saving earlier would write
            // into the previous one.
            before?.Invoke().GetAwaiter().GetResult();
            Phone.Do("tap ~btEndUser");
            return Listed();
        }

        static string Listed()
        {
            var end = DateTime.UtcNow.AddSeconds(15);
            string screen;
            // Polls for up to 15 seconds while the list still shows as busy.
            while ((screen = Platform.Screen()).Contains("(busy)") && DateTime.UtcNow < end)
                Platform.Command("wait 0.2");
            Assert.DoesNotContain("(busy)", screen);
            return screen;
        }

        /// <summary>Long-press on the row holding title, then the context action (Delete, Rename).</summary>
        static string Menu(string title, string action)
        {
            // Quoting the title matches the exact label: "Home" does not pick the "Home (*)" row,
            // whose line holds "Home (*)" in quotes.
            Phone.Do($"hold {Phone.Number($"\"{title}\"")}");
            return Phone.Do("choose " + action);
        }

        [Fact]
        public async Task BackOnTheSystemListAsksThenClosesTheApp()
        {
            await using var found = new Discoverable("standard");
            OpenList();

            // Back on the list asks first; No keeps the page open and the app running.
            Assert.Contains("Do you want to close the app?", Phone.Do("back"));
            Assert.Contains("ChooseSystemPage", Phone.Do("choose No"));
            Assert.False(Platform.Closed);
            Phone.Do("back");
            Phone.Do("choose Yes");
            Assert.True(Platform.Closed);
        }

        [Fact]
        public async Task TheListHoldsSavedAndFoundUnitsAndTheSearchBarFilters()
        {
            await using var home = await BoxServer.StartAsync("standard");
            await using var saved = await BoxServer.StartAsync("energy");
            await using var found = new Discoverable("novalves");

            // Both units are saved before the list opens, so it shows them with the discovered
            // one.
            var screen = OpenList(async () => { await Save(home.Address); await Save(saved.Address); });

            var rows = screen.Substring(screen.IndexOf("row 0"));
            // Expected order: the found unit first, marked (*) with wifi_on, then the saved units
            // with wifi_off and their system kinds.
            Assert.Matches(@"row 0[\s\S]*wifi_on.png[\s\S]*""Flat \(\*\)""[\s\S]*row 1[\s\S]*wifi_off.png[\s\S]*""Home""\s+\d+ +Label lbSubtitle ""Zoned demand-controlled extract ventilation""[\s\S]*row 2[\s\S]*wifi_off.png[\s\S]*""House""\s+\d+ +Label lbSubtitle ""Balanced ventilation with heat recovery""", rows);
            // Renamed on the unit directly; only a pull-to-refresh can bring the new name in.
            found.Unit.Answer("/nodeconfigset", "?node=1&para=Location&value=Attic");
            Phone.Do("pull ~listView");
            Assert.Contains("\"Attic (*)\"", Listed());
            Assert.DoesNotContain("(refreshing)", Platform.Screen());
            // "hou" matches "House" but not "Home" or "Attic", so one row is left.
            screen = Phone.Do("type ~systemSearchBar hou");
            Assert.Contains("(1 rows)", screen);
            Assert.Contains("\"House\"", screen);
            Listed();
            Assert.Empty(Platform.Errors);
        }

        [Fact]
        public async Task TappingAUnitDownloadsItAndOpensTheHomeOfTheRole()
        {
            await using var found = new Discoverable("standard");
            OpenList();

            var screen = Phone.Do("tap ~Home (*)");
            Assert.Contains("StatusPage", screen);
            Assert.Contains("\"Home\"", screen);
            // Opening a found unit downloads and saves its profile with all six nodes.
            Assert.Equal(6, (await NornetixService.Instance.ReadFile()).Profiles["RS12345678"].Nodes.Count);

            // The unit is renamed and the role is switched, so opening it again must download the
            // new location.
            found.Unit.Answer("/nodeconfigset", "?node=1&para=Location&value=Attic");
            Phone.Do("tap ~More");
            Phone.Do("choose Choose profile");
            Phone.Do("tap ~btInstallerUser");
            Phone.Do("type ~installerCodeEntry 8630");
            Listed();
            screen = Phone.Do("tap ~Attic");
            Assert.Contains("SystemConfigurationPage", screen);
            Assert.Equal("Attic", (await NornetixService.Instance.ReadFile()).Profiles["RS12345678"].Nodes.Single(n => n.node == 1).location);
            Assert.Empty(Platform.Errors);
        }

        [Fact]
        public async Task AddingAUnitByItsAddressAlertsWhileItDoesNotAnswer()
        {
            await using var found = new Discoverable("standard");
            await using var box = await BoxServer.StartAsync("energy");
            Phone.Start();
            Phone.Do("tap ~btInstallerUser");
            Phone.Do("type ~installerCodeEntry 8630");
            Listed();

            Phone.Do("tap ~addSystemBtn");
            // Nothing answers at port 1, so adding fails with an alert.
            var screen = Phone.Do("type ~txtIP 127.0.0.1:1");
            Assert.Contains("-- alert \"No connection\"", screen);
            // After OK the manual popup stays open for another address.
            screen = Phone.Do("choose OK");
            Assert.Contains("popup ChooseSystemManualPopup", screen);

            screen = Phone.Do($"type ~txtIP {box.Address}");
            Assert.Contains("SystemConfigurationPage", screen);
            Assert.Contains("\"House\"", screen);
            // The saved profile keeps the address as typed.
            Assert.Equal(box.Address, (await NornetixService.Instance.ReadFile()).Profiles["RS34567890"].IPAddress);
            Assert.Empty(Platform.Errors);
        }

        [Fact]
        public async Task RenamingASavedUnitRenamesItOnTheUnit()
        {
            await using var found = new Discoverable("standard");
            // The saved address is the Discoverable's own, so the saved and found rows are the
            // same unit.
            OpenList(() => Save("127.0.0.1"));

            Menu("Home", "Rename");
            var screen = Phone.Do("type ~txtDescription Attic & loft");
            Assert.Contains("\"Attic & loft\"", screen);
            // The unit returns the new location percent-encoded, so "&" and the spaces show as
            // escapes.
            Assert.Contains("\"location\":\"Attic%20%26%20loft\"", found.Unit.Answer("/nodeinfoget", "?node=1").Body);
            Assert.Equal("Attic & loft", (await NornetixService.Instance.ReadFile()).Profiles["RS12345678"].Nodes.Single(n => n.node == 1).location);
            Assert.Empty(Platform.Errors);
        }

        [Fact]
        public async Task DeletingASavedUnitForgetsIt()
        {
            await using var found = new Discoverable("standard");
            OpenList(() => Save("127.0.0.1"));
            // A unit that is saved is not listed a second time as found.
            Assert.DoesNotContain("(*)", Platform.Screen());

            Menu("Home", "Delete");
            // After the delete, the unit is listed again only as found, in the single row left.
            var screen = Phone.WaitFor("Home (*)");
            Assert.Contains("(1 rows)", screen);
            Assert.Empty((await NornetixService.Instance.ReadFile()).Profiles);
            Assert.Empty(Platform.Errors);
        }

        [Fact]
        public async Task ASavedUnitThatDoesNotAnswerOpensFromItsCacheWithoutControls()
        {
            await using var found = new Discoverable("eco");
            // This unit is saved and then stopped so that it no longer answers when opened.
            var box = await BoxServer.StartAsync("standard");
            OpenList(() => Save(box.Address));
            await box.DisposeAsync();

            var screen = Phone.Do("tap ~\"Home\"");
            Assert.Contains("StatusPage", screen);
            Phone.Do("tap ~menu_enduser_zones");
            screen = Phone.Do("tap ~Bathroom");
            Assert.Contains("ZoneTitle \"Bathroom\"", screen);
            Assert.Contains("\"60 m³/h\"", screen);
            // A unit that does not answer opens from its cached profile, without the user control
            // or the edit button.
            Assert.DoesNotContain("UserControlLabel", screen);
            Assert.DoesNotContain("EditTitleButton", screen);
            Assert.Empty(Platform.Errors);
        }

        [Fact]
        public async Task AfterASearchIsClearedTheListStillFollowsAReload()
        {
            await using var found = new Discoverable("standard");
            OpenList(() => Save("127.0.0.1"));
            Phone.Do("type ~systemSearchBar x");
            // Typing an empty text clears the search before the reload.
            Phone.Do("type ~systemSearchBar ");
            Listed();

            Menu("Home", "Delete");
            // The deletion must still reload the list, putting the unit back as found.
            Phone.WaitFor("Home (*)");
        }

        [Fact]
        public async Task RenamingAUnitThatDoesNotAnswerFailsAndLeavesTheFoundUnitAlone()
        {
            await using var found = new Discoverable("standard");
            var box = await BoxServer.StartAsync("energy");
            OpenList(() => Save(box.Address));
            await box.DisposeAsync();

            Menu("House", "Rename");
            var screen = Phone.Do("type ~txtDescription Attic");
            // The stopped unit cannot be renamed: an alert appears and the old name stays.
            Assert.Contains("-- alert \"Action failed\"", screen);
            Assert.Contains("\"House\"", screen);
            // The found unit, at another address, keeps its location.
            Assert.Contains("\"location\":\"Home\"", found.Unit.Answer("/nodeinfoget", "?node=1").Body);

            // The found unit has no saved profile: nothing is changed or saved.
            Phone.Do("choose OK");
            Menu("Home (*)", "Rename");
            Phone.Do("type ~txtDescription Attic");
            // Renaming a found unit with no saved profile leaves its location on the unit
            // unchanged.
            Assert.Contains("\"location\":\"Home\"", found.Unit.Answer("/nodeinfoget", "?node=1").Body);
            Assert.Empty(Platform.Errors);
        }
    }
}
