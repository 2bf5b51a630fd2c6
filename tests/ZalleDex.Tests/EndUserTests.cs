using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Box;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Forms;
using Xunit;
using ZalleDex.Controls.Gauge;
using ZalleDex.Controls.ZoneStatus;
using ZalleDex.Models;
using static ZalleDex.Helpers.Constants;

namespace ZalleDex.Tests
{
    /// <summary>The end user's jobs on an open unit: status, zones, levels, names, parameters, program, notifications, refresh, More.</summary>
    public class EndUserTests
    {
        /// <summary>A unit at home: its API on port 80, found on the phone's network by its multicast DNS name.</summary>
        sealed class HomeUnit : IAsyncDisposable
        {
            /// <summary>
            /// The running server; Unit and State are read from its service container, so tests can
            /// change the unit behind the app's back.
            /// </summary>
            readonly WebApplication _app;

            HomeUnit(WebApplication app) { _app = app; }

            public Unit Unit => _app.Services.GetRequiredService<Unit>();

            public static async Task<HomeUnit> StartAsync(string unit)
            {
                var app = Program.Build(new[] { "--unit", unit, "--mdns", "--urls", "http://127.0.0.1:80" });
                await app.StartAsync();
                return new HomeUnit(app);
            }

            /// <summary>
            /// StopAsync comes before DisposeAsync so that the host shuts down its listeners and
            /// services before they are disposed.
            /// </summary>
            public async ValueTask DisposeAsync()
            {
                await _app.StopAsync();
                await _app.DisposeAsync();
            }
        }

        /// <summary>As the end user: picks the unit that the system list found on the network, which opens the Control (status) page.</summary>
        static string OpenHome()
        {
            // Starts the app, takes the end-user path, waits for a "(*)" entry in the
            // found-systems list and taps it, then waits for the Control page's "Your system…"
            // label.
            Phone.Start();
            Phone.Do("tap ~btEndUser");
            Phone.WaitFor("(*)");
            Phone.Do("tap ~(*)");
            return Phone.WaitFor("NornetixLabel \"Your system");
        }

        /// <summary>
        /// Goes through Home and the Zones menu, waits for the zone's name to be listed, then taps
        /// it. The zone name is quoted in the command so that names with spaces, such as "Living
        /// room", match as one piece of text.
        /// </summary>
        static string OpenZone(string zone)
        {
            OpenHome();
            Phone.Do("tap ~menu_enduser_zones");
            Phone.WaitFor(zone);
            Phone.Do($"tap ~\"{zone}\"");
            return Phone.WaitFor("ZoneDetailPage");
        }

        /// <summary>
        /// The raw JSON body of the unit's /nodeinfoget answer for one node; callers check
        /// substrings such as "\"state\":\"MAN3\"".
        /// </summary>
        static string Info(HomeUnit box, int node) => box.Unit.Answer("/nodeinfoget", $"?node={node}").Body;

        /// <summary>
        /// Overwrites one key in the info of the node whose info.node equals node. Single throws if
        /// no node or more than one node has that number.
        /// </summary>
        static void SetReading(HomeUnit box, int node, string key, JsonNode value) =>
            box.Unit.State["nodes"].AsArray().Single(n => (int)n["info"]["node"] == node)["info"][key] = value;

        /// <summary>The first element of type T on the page on top.</summary>
        static T Find<T>() where T : Element => global::Phone.Platform.Run(() =>
        {
            // Depth-first walk from the current page of the NavigationPage main page, over the
            // logical children. Children are pushed in order, so the later siblings are popped and
            // checked first. It returns null when no element is of type T.
            var todo = new Stack<Element>();
            todo.Push(((NavigationPage)Application.Current.MainPage).CurrentPage);
            while (todo.Count > 0)
            {
                Element e = todo.Pop();
                if (e is T found)
                    return found;
                foreach (Element kid in ((IElementController)e).LogicalChildren)
                    todo.Push(kid);
            }
            return null;
        });

        static void WaitUntil(Func<bool> condition, string what)
        {
            // Polls for up to 10 seconds. Each round sends "wait 0.2", so the app's timers and
            // pending work can move on between checks. The final check is repeated inside the
            // assert, so a condition that becomes true right at the deadline still passes.
            var end = DateTime.UtcNow.AddSeconds(10);
            while (!global::Phone.Platform.Run(condition) && DateTime.UtcNow < end)
                Phone.Do("wait 0.2");
            Assert.True(global::Phone.Platform.Run(condition), what);
        }

        [Fact]
        public async Task HomeShowsTheAirQualityOfTheSensorsAndTheSystemVerdict()
        {
            await using var box = await HomeUnit.StartAsync("standard");
            // Sets node 5's CO2 to 3000 and node 6's humidity to 0. The expected outcome is a
            // Mediocre CO2 circle, an Excellent humidity circle, a Mediocre global circle and the
            // error verdict.
            SetReading(box, 5, "co2", 3000);
            SetReading(box, 6, "rh", 0);

            var screen = OpenHome();

            Assert.Contains("NornetixLabel \"Home\"", screen);
            Assert.Contains("NornetixLabel \"Your system has errors.\"", screen);
            var circles = Find<ZoneStatus>();
            Assert.Equal(ZoneQualityStatus.Mediocre, circles.Co2Status);
            Assert.Equal(ZoneQualityStatus.Excellent, circles.HumidityStatus);
            Assert.Equal(ZoneQualityStatus.Mediocre, circles.GlobalStatus);
        }

        [Fact]
        public async Task ZonesListEachValveZoneAndAZoneShowsItsAirQualityAndReadings()
        {
            await using var box = await HomeUnit.StartAsync("standard");
            OpenHome();

            var list = Phone.Do("tap ~menu_enduser_zones");

            // The standard unit yields three zone rows. A zone without readings shows "No data".
            Assert.Contains("(3 rows)", list);
            Assert.Contains("Label \"Bedroom\"", list);
            Assert.Contains("Label \"No data\"", list);
            Phone.Do("tap ~\"Bathroom\"");
            var zone = Phone.WaitFor("ZoneDetailPage");
            Assert.Contains("ZoneTitle \"Bathroom\"", zone);
            Assert.Contains("ExhaustValueLabel \"", zone);
            Assert.Contains("lblStatus \"Air quality: Excellent\"", zone);
        }

        [Fact]
        public async Task ALevelTappedOnAZoneReachesTheUnitTemporaryOrPermanent()
        {
            await using var box = await HomeUnit.StartAsync("standard");
            // A valve that is not the top of its association reports "-": its level has no button.
            SetReading(box, 3, "state", "-");
            OpenZone("Living room");

            // Each button press goes to node 2, the living room, and is read straight back from
            // the unit: high gives MAN3, the permanent switch turns it into CNT3, and auto gives
            // AUTO.
            Phone.Do("tap ~high.png");
            Assert.Contains("\"state\":\"MAN3\"", Info(box, 2));
            Phone.Do($"toggle {Phone.Number("Switch SwitchPermanent")}");
            Assert.Contains("\"state\":\"CNT3\"", Info(box, 2));
            Phone.Do("tap ~auto.png");
            Assert.Contains("\"state\":\"AUTO\"", Info(box, 2));

            // Going back must remove the detail page from the navigation stack, so the Bathroom
            // tap below opens a fresh page that acts on node 3.
            Assert.Contains("ZonesPage", Phone.Do("back"));
            Assert.False(global::Phone.Platform.Run(() => Application.Current.MainPage.Navigation.NavigationStack.OfType<Views.ZoneDetailPage>().Any()));
            Phone.Do("tap ~\"Bathroom\"");
            Phone.WaitFor("ZoneDetailPage");
            Phone.Do("tap ~high.png");
            Assert.Contains("\"state\":\"MAN3\"", Info(box, 3));
        }

        [Fact]
        public async Task ARenamedZoneIsSavedOnTheUnitAndShownInTheList()
        {
            await using var box = await HomeUnit.StartAsync("standard");
            OpenZone("Bedroom");

            // Typing into the title entry is enough to rename the zone: the title on screen and
            // node 4's location change without a separate save.
            Phone.Do("tap ~EditTitleButton");
            var screen = Phone.Do("type ~ZoneTitleEntry Study");

            Assert.Contains("ZoneTitle \"Study\"", screen);
            Assert.Contains("\"location\":\"Study\"", Info(box, 4));
            Phone.Do("tap ~BtnBack");
            Assert.Contains("Label \"Study\"", Phone.WaitFor("ZonesPage"));
        }

        [Fact]
        public async Task NightBoostAndEmptyHouseReachTheUnitAndTheGaugeFollowsItsPower()
        {
            await using var box = await HomeUnit.StartAsync("standard");
            OpenHome();
            Phone.Do("tap ~menu_enduser_parameters");
            Phone.WaitFor("\"Empty house\"");

            var gauge = Find<Gauge>();
            // The gauge starts at the unit's PowerNow of 18. It is then expected to follow edits
            // of that value both before and after a round trip through the help page.
            Assert.Equal(18, gauge.NowValue);
            box.Unit.State["boxinfoget"]["Performance"]["PowerNow"] = 40;
            WaitUntil(() => gauge.NowValue == 40, "the gauge shows the unit's new power");
            Phone.Do("tap ~\"More\"");
            Phone.Do("choose FAQ and help");
            Assert.Contains("SystemParametersPage", Phone.Do("tap ~btGoBack"));
            box.Unit.State["boxinfoget"]["Performance"]["PowerNow"] = 25;
            WaitUntil(() => gauge.NowValue == 25, "back on the page, the gauge follows the unit again");
            // The same lookup is toggled twice. The asserts below expect night boost to be active
            // and node 1 to be in EMPT afterwards.
            Phone.Do($"toggle {Phone.Number("Switch off")}");
            Phone.Do($"toggle {Phone.Number("Switch off")}");

            Assert.Equal(1, (int)JsonNode.Parse(box.Unit.Answer("/boxconfigget", "").Body)["NightBoost"]["Active"]["Val"]);
            Assert.Contains("\"state\":\"EMPT\"", Info(box, 1));
        }

        [Fact]
        public async Task TheWeekProgramOfAnEnergyUnitTakesItsModeAndTimePoints()
        {
            await using var box = await HomeUnit.StartAsync("energy");
            OpenHome();
            Phone.Do("tap ~menu_enduser_parameters");
            Phone.WaitFor("The same program runs every day.");
            Phone.Do($"tap {Phone.Number("The same program")}");
            Phone.WaitFor("BoxProgramPage");

            // The mode is stepped down once and saved, which expects the workweek/weekend program
            // with point 2 at 22:00. Adding 12:15 makes it point 3, and deleting point 1 leaves
            // the two times 22:00 and 12:15 in that order.
            Phone.Do("tap ~EditBoxProgramButton");
            Phone.Do("tap ~btnEnumDec");
            var screen = Phone.Do("tap ~btnSaveEnum");
            Assert.Contains("Weekday point 2: 22:00", screen);
            Phone.Do("tap ~AddProgramPointWorkweekButton");
            Phone.Do("type ~pointTimePicker 12:15");
            screen = Phone.Do("tap ~btnSave");
            Assert.Contains("Weekday point 3: 12:15", screen);
            Phone.Do($"tap {Phone.Number("Weekday point 1")}");
            screen = Phone.Do("tap ~btnDelete");

            Assert.DoesNotContain("Weekday point 3", screen);
            var zone = JsonNode.Parse(box.Unit.Answer("/boxprogramget", "").Body)["Zone1"];
            Assert.Equal("WORKWEEKWEEKEND", (string)zone["Mode"]);
            Assert.Equal("22:00 12:15", string.Join(" ", zone["WorkWeek"].AsObject().Select(p => (string)p.Value["Time"])));
        }

        [Fact]
        public async Task NotificationsListTheUnitsMessagesAndTheBadgeCountsThem()
        {
            await using var box = await HomeUnit.StartAsync("standard");
            SetReading(box, 6, "rh", 0);
            // Two messages are expected: node 6's humidity error and node 2's permanent manual
            // mode. The regex matches the numbered Label line that follows Badge in the screen
            // dump.
            box.Unit.Answer("/nodesetoperstate", "?node=2&value=CNT1");

            Assert.Matches("Badge\n *\\d+ Label \"2\"", OpenHome());
            var screen = Phone.Do("tap ~\"Notifications\"");

            Assert.Contains("NotificationsPage", screen);
            Assert.Contains("\"There is 1 error", screen);
            Assert.Contains("(6): Humidity sensor re", screen);
            Assert.Contains("(2): Permanent manual mode active", screen);
        }

        [Fact]
        public async Task TheBackgroundRefreshBringsTheUnitsChangesToTheFileAndThePageOnTop()
        {
            await using var box = await HomeUnit.StartAsync("standard");
            OpenHome();
            Assert.True(App.RunningTask.IsTaskRunning);
            Phone.Do("tap ~menu_enduser_zones");
            box.Unit.Answer("/nodeconfigset", "?node=4&para=Location&value=Guests");
            box.Unit.Answer("/nodesetoperstate", "?node=3&value=CNT1");

            // The timer's own work, run now on the main thread as the timer runs it every 60 s.
            var work = (Action)typeof(RecurringTask).GetField("_task", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(App.RunningTask);
            global::Phone.Platform.Run(work);

            var screen = Phone.WaitFor("Label \"Guests\"");
            Assert.Matches("Badge\n *\\d+ Label \"1\"", screen);
            // The refreshed location must also be written to the configuration file under the data
            // folder's NornetixBoxData directory.
            Assert.Contains("Guests", File.ReadAllText(Path.Combine(global::Phone.Platform.DataFolder, "NornetixBoxData", Confs.Filename)));
        }

        [Fact]
        public async Task MoreOpensTheMakersSiteAndTheHelpPageAndShowsTheVersion()
        {
            await using var box = await HomeUnit.StartAsync("standard");
            OpenHome();
            var output = new StringWriter();
            // Platform output is captured so that the "phone: opens …" line for the About link can
            // be checked. The finally block restores Console.Out even when an assert fails, so
            // later tests print normally.
            global::Phone.Platform.Output = output;
            try
            {
                Assert.Contains($"Version {typeof(App).Assembly.GetName().Version}", Phone.Do("tap ~\"More\""));
                Phone.Do("choose About");
                Assert.Contains("phone: opens http://www.vendor.example/", output.ToString());
                Phone.Do("tap ~\"More\"");
                Assert.Contains("Questions about your ventilation system?", Phone.Do("choose FAQ and help"));
                Assert.Contains("StatusPage", Phone.Do("tap ~btGoBack"));
                Phone.Do("tap ~\"More\"");
                // Choosing the version entry must not open another action sheet.
                Assert.DoesNotContain("action sheet", Phone.Do($"choose Version {typeof(App).Assembly.GetName().Version}"));
            }
            finally
            {
                global::Phone.Platform.Output = Console.Out;
            }
        }
    }
}
