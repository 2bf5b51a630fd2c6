/*
 * Drives the installation wizard on the simulated phone against simulated units started by
 * BoxServer, each from a named profile with a one-second calibration. OpenWizard logs in as
 * installer, adds each unit and opens the wizard on the last one. Each test then taps and types by
 * screen text through Phone.Do, Tap and Type, and checks three things: the screen text, the unit's
 * JSON state (read under a lock on box.Unit, because the app writes to it in the background) and
 * the profile the app saved in the phone's data folder. Most tests end by asserting that the
 * platform recorded no errors.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Box;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xunit;
using ZalleDex.Helpers;
using ZalleDex.Service.BusinessObjects;
using ZalleDex.Views;

namespace ZalleDex.Tests
{
    /// <summary>The installation wizard, step by step, as the installer taps through it on the phone.</summary>
    public class WizardTests
    {
        /// <summary>
        /// Installer login, "Add a system" for each unit (saved first, box last), then, on the
        /// installer home of box, atHome and "Start the installation wizard".
        /// </summary>
        static void OpenWizard(BoxServer box, BoxServer saved = null, Action atHome = null)
        {
            // Set before Phone.Start, so the address is already in place when the new App is
            // created.
            Constants.Network.BoxNetworkIPAddress = box.Address;
            Phone.Start();
            // Clears anything recorded while the app started, so a test's closing Assert.Empty
            // only counts its own steps; the lock matches the list being written by background
            // work.
            lock (global::Phone.Platform.Errors)
                global::Phone.Platform.Errors.Clear();
            Phone.Do("tap ~btInstallerUser");
            Phone.Do("type ~installerCodeEntry 8630");
            // Null is filtered out, so saved is optional; box comes last, so the wizard opens on
            // box's home and not on the saved unit's.
            foreach (var unit in new[] { saved, box }.Where(u => u != null))
            {
                Phone.Do("tap ~addSystemBtn");
                Phone.Do("type ~txtIP " + unit.Address);
                // Reaching the installer home proves the unit answered; WaitFor fails after its
                // default 20 seconds.
                Phone.WaitFor("Start the installation wizard");
                // For the saved unit, back leaves its home so the next unit can be added; box's
                // home is kept.
                if (unit != box)
                    Phone.Do("back");
            }
            atHome?.Invoke();
            // Tapping Start must show step 1, or every later step in the test would be on the
            // wrong page.
            Assert.Contains("WizardStep1", Phone.Do("tap ~Start"));
        }

        /// <summary>Taps the first line that holds text (which may have spaces).</summary>
        static string Tap(string text) => Phone.Do($"tap {Phone.Number(text)}");

        /// <summary>
        /// Like Tap, it looks up the line number by its text and passes value after it, so the
        /// value may hold spaces.
        /// </summary>
        static string Type(string text, string value) => Phone.Do($"type {Phone.Number(text)} {value}");

        /// <summary>Waits until the unit's state meets the condition (the app writes in the background).</summary>
        static void Until(BoxServer box, Func<JsonObject, bool> condition)
        {
            // C# locks are reentrant, so Met can also be called inside the lock taken below.
            bool Met() { lock (box.Unit) return condition(box.Unit.State); }
            // Polls for at most 10 seconds, using the phone's wait command between checks.
            var end = DateTime.UtcNow.AddSeconds(10);
            while (!Met() && DateTime.UtcNow < end)
                Phone.Do("wait 0.2");
            // The final check runs under the lock and shows the whole state JSON if it fails.
            lock (box.Unit)
                Assert.True(Met(), box.Unit.State.ToJsonString());
        }

        /// <summary>
        /// First throws when no node has that number, so a missing node fails the test at once.
        /// </summary>
        static JsonNode Node(JsonObject unit, int n) => unit["nodes"].AsArray().First(x => (int)x["info"]["node"] == n);

        static string Calib(JsonObject unit) => (string)unit["boxinfoget"]["Calibration"]["CalibState"];

        /// <summary>The unit's profile (the standard unit's by default) as the app saved it in the phone's data folder.</summary>
        static NornetixJSON Saved(string serial = "RS12345678") => JsonConvert.DeserializeObject<NornetixJSONList>(File.ReadAllText(
            Path.Combine(global::Phone.Platform.DataFolder, "NornetixBoxData", Constants.Confs.Filename))).Profiles[serial];

        [Fact]
        public async Task PairingSwitchesInstallModeAndBlinksLinksAndNamesComponents()
        {
            await using var box = await BoxServer.StartAsync("standard", calibSeconds: 1);
            OpenWizard(box);

            // The first Next lists the paired valves; nodes 2 and 4 have no sensor.
            var screen = Phone.Do("tap ~btnNext");
            Assert.Contains("Valve without sensor (2)", screen);
            Assert.Contains("Valve without sensor (4)", screen);
            // Opening the pairing step puts the unit into INSTALLER mode.
            Until(box, u => (string)u["boxinfoget"]["General"]["InstallerState"] == "INSTALLER");

            // The finger image turns to its "on" form, and node 2's show flag must follow on the
            // unit.
            Assert.Contains("small_green_finger_on", Phone.Do("tap ~imageGreenFinger"));
            Until(box, u => (bool)Node(u, 2)["info"]["show"]);
            Phone.Do("tap ~Bathroom");
            Until(box, u => (bool)Node(u, 3)["info"]["link"]);
            Phone.Do("tap ~imageEdit");
            Phone.Do("type ~txtDescription Kitchen");
            // The typed description becomes node 2's location on the unit.
            Until(box, u => (string)Node(u, 2)["info"]["location"] == "Kitchen");

            Assert.Contains("Pairing complete", Phone.Do("tap ~btnNext"));
            // Completing pairing returns the unit to OPERATIONAL.
            Until(box, u => (string)u["boxinfoget"]["General"]["InstallerState"] == "OPERATIONAL");
            Assert.Contains("WizardStep2", Phone.Do("tap ~btnNext"));
            Assert.Empty(global::Phone.Platform.Errors);
        }

        [Fact]
        public async Task ImportCopiesTheSettingsOfTheMatchingNodesOfASavedUnit()
        {
            // The eco unit is the one being installed; the standard unit serves as the saved
            // source.
            await using var box = await BoxServer.StartAsync("eco", calibSeconds: 1);
            await using var standard = await BoxServer.StartAsync("standard", calibSeconds: 1);
            // Two box settings changed on the saved unit; its node 6 is one the eco unit lacks.
            standard.Unit.Answer("/boxconfigset", "?mod=VentCtrl&para=BalanceThresh&value=15");
            standard.Unit.Answer("/boxconfigset", "?mod=VentCtrl&para=TempDependent&value=1");
            OpenWizard(box, saved: standard);

            // The quotes restrict the match to a label whose text is exactly 2, not any line that
            // holds the digit.
            Tap("\"2\"");
            Phone.Do("tap ~BtnNext");
            Phone.Do("tap ~WizardStep2Cell");
            // Choosing the saved unit's cell and going on imports its settings.
            Assert.Contains("Settings imported", Phone.Do("tap ~BtnNext"));

            // Nodes 1 to 4 of both units are the box and three valves: they take the standard unit's settings.
            Until(box, u => (int)Node(u, 1)["config"]["Capacity"]["Val"] == 325
                && (string)Node(u, 2)["config"]["Location"] == "Living%20room"
                && (int)Node(u, 4)["config"]["Capacity"]["Val"] == 45
                && (int)u["boxconfigget"]["VentCtrl"]["BalanceThresh"]["Val"] == 15
                && (int)u["boxconfigget"]["VentCtrl"]["TempDependent"]["Val"] == 1);
            Assert.Empty(global::Phone.Platform.Errors);
        }

        [Fact]
        public async Task AirCalibrationSavesTheZoneFlowsAndRunsTheCalibration()
        {
            await using var box = await BoxServer.StartAsync("standard", calibSeconds: 1);
            OpenWizard(box);
            Tap("\"3\"");
            Phone.Do("tap ~btnNext");

            // Zones that ask more than the unit's 325 m³/h: the calibration fails and the step starts again.
            Type("Entry \"90\"", "150");
            Type("Entry \"60\"", "150");
            Phone.Do("tap ~btnNext");
            // The failure appears as an alert; choosing OK closes it, and Next starts the step
            // again.
            Assert.Contains("The calibration failed: Speed is too high", Phone.WaitFor("-- alert"));
            Phone.Do("choose OK");
            Phone.Do("tap ~btnNext");

            // A zone over its maximum keeps Next off while another zone is edited; removing a vent frees it.
            Tap("\"+\"");
            Type("Entry \"150\"", "140");
            Type("Entry \"0\"", "100");
            // Next must stay disabled after the other entry is edited, while the zone stays over
            // its maximum.
            Assert.Matches("btnNext \"[^\"]*\" \\(disabled\\)", Type("Entry \"150\"", "60"));
            // Removing a vent brings the zone total to 100 m³/h, and Next becomes enabled.
            var screen = Tap("\"-\"");
            Assert.Contains("\"100 m³/h\"", screen);
            Assert.DoesNotMatch("btnNext \"[^\"]*\" \\(disabled\\)", screen);

            Tap("\"+\"");
            Type("Entry \"100\"", "50");
            // The test expects a total of 95, and the profile saved at the end holds 50 and 45, so
            // the typed 47 is taken as 45.
            screen = Type("Entry \"0\"", "47");
            Assert.Contains("\"95 m³/h\"", screen);
            Assert.Contains("Calibration in progress", Phone.Do("tap ~btnNext"));

            // Waits for the calibration timer to reach 00:00; calibSeconds: 1 keeps this short.
            Phone.WaitFor("\"00:00\"");
            lock (box.Unit)
            {
                // The zone's total, 95, becomes node 2's capacity, and the calibration must be
                // valid.
                Assert.Equal(95, (int)Node(box.Unit.State, 2)["config"]["Capacity"]["Val"]);
                Assert.True((bool)box.Unit.State["boxinfoget"]["Calibration"]["CalibIsValid"]);
            }
            // The desired flows saved for node 2's vents, in order.
            Assert.Equal(new[] { 50, 45 }, Saved().InletExhaustVents[2].Select(v => v.ValueDesired));
            Assert.Contains("WizardStep4", Phone.Do("tap ~btnNext"));
            Assert.Empty(global::Phone.Platform.Errors);

            // An eco unit's pressure step starts from the zone's stored maximum pressure.
            await using var eco = await BoxServer.StartAsync("eco", calibSeconds: 1);
            OpenWizard(eco);
            Tap("\"3\"");
            Phone.Do("tap ~btnNext");
            Assert.Contains("\"120 Pa\"", Phone.Do("tap ~btnNext"));
            Tap("\"+\"");
            // Pressing "+" once takes the stored 120 Pa to 121 on the unit.
            Until(eco, unit => (int)unit["ecoconfigget"]["EcoFan"]["PZone1Max"]["Val"] == 121);
        }

        [Fact]
        public async Task TwoZoneEnergyUnitProgramsZone2AndWantsSupplyFlowsThatAddUpToTheExtract()
        {
            await using var box = await BoxServer.StartAsync("energy2", calibSeconds: 1);
            OpenWizard(box);
            Tap("\"5\"");
            Tap("Program zone 2");
            Phone.Do("tap ~AddProgramPointEveryDayButton");
            Phone.Do("type ~pointTimePicker 12:15");
            Assert.Contains("Point 3: 12:15", Phone.Do("tap ~btnSave"));
            // Reads the program straight from the unit's endpoint to confirm that the new point
            // was sent.
            Assert.Equal("12:15", (string)JsonNode.Parse(box.Unit.Answer("/boxprogramget", "").Body)["Zone2"]["Everyday"]["Point3"]["Time"]);

            // Back leaves the program page, and step 3 is opened.
            Phone.Do("tap ~BtnBack");
            Tap("\"3\"");
            Phone.Do("tap ~btnNext");
            // SUP1 + SUP2 (100 + 120) against ETA: 270 is refused, 220 taken.
            Type("Entry \"150\"", "100");
            Assert.Contains("Supply flow 1 plus supply flow 2 must equal the extract flow", Phone.Do("tap ~btnNext"));
            Phone.Do("choose OK");
            Type("Entry \"270\"", "220");
            Assert.Contains("Supply fan pressure", Phone.Do("tap ~btnNext"));
            // The first supply flow, 100, is written as the unit's zone 1 calibration flow.
            Until(box, u => (int)u["boxconfigget"]["Energy"]["CalibQinZone1"]["Val"] == 100);
            Assert.Empty(global::Phone.Platform.Errors);
        }

        [Fact]
        public async Task CalibrationCheckSavesTheMeasuredFlowsPowerVoltageAndDevices()
        {
            await using var box = await BoxServer.StartAsync("standard", calibSeconds: 1);
            // Before the wizard, a flow measurement device named Anemometer is added on the
            // installer page.
            OpenWizard(box, atHome: () =>
            {
                Phone.Do("tap ~Installer");
                Tap("small_add_button");
                Phone.Do("tap ~EditTitleRightButton");
                Phone.Do("type ~txtDescription Anemometer");
                Phone.Do("tap ~BtnBack");
            });
            Tap("\"4\"");
            Phone.Do("tap ~btnNext");
            // The check step first puts the unit into high-flow verification.
            Until(box, u => Calib(u) == "VERIFY HIGH");

            // Number returns the first line holding an empty Entry, so each fill moves to the next
            // empty one: 88, 61 and 44 land on nodes 2, 3 and 4.
            foreach (var flow in new[] { "88", "61", "44" })
                Type("Entry \"\"", flow);
            Phone.Do("tap ~Switch");
            Assert.Contains("Power measurement", Phone.Do("tap ~btnNext"));
            // Power 40 and then voltage 230 go into the next empty entries.
            Type("Entry \"\"", "40");
            Type("Entry \"\"", "230");
            Assert.Contains("WizardStep5", Phone.Do("tap ~btnNext"));

            // Finishing the check returns the calibration to IDLE.
            Until(box, u => Calib(u) == "IDLE");
            var saved = Saved();
            Assert.Equal(new int?[] { 88, 61, 44 }, new[] { 2, 3, 4 }.Select(n => saved.InletExhaustVents[n].Single().ValueMeasured));
            Assert.Equal(40, saved.BoxPowerMeasured);
            Assert.Equal(230, saved.BoxVoltageMeasured);
            Assert.Equal("Anemometer", saved.FlowMeasurementDevices.Single().MeasurementDeviceName);
            Assert.Equal(DateTime.Today, saved.ProjectInformation.CalibrationDate.Date);
            Assert.Empty(global::Phone.Platform.Errors);
        }

        [Fact]
        public async Task HomeSettingsAreSavedAndFinishingSendsTheQueuedOnesAndStopsTheCalibration()
        {
            // A unit without valves: step 3 has no zone flows, and the level choice is queued.
            await using var box = await BoxServer.StartAsync("novalves", calibSeconds: 1);
            OpenWizard(box);
            // Without valves, step 3 queues the calibration mode for the end.
            Tap("\"3\"");
            Phone.Do("tap ~btnNext");
            Tap("Calibration at level 2");
            Phone.Do("tap ~btnNext");
            Phone.Do("tap ~btnNext");
            Phone.Do("tap ~btnNext");
            Phone.WaitFor("\"00:00\"");
            Assert.Contains("WizardStep4", Phone.Do("tap ~btnNext"));
            // The unit is still in its max-flow mode, as a calibration leaves it.
            await new HttpClient().GetStringAsync(box.Url + "/boxsetcalib?set=ConfigMax");
            Tap("\"5\"");

            Tap("NornetixLabel \"1\"");
            Assert.Contains("Type of home", Phone.Do("tap ~\"Next\""));
            // The head count is saved in the profile but not yet sent: the unit still holds 3.
            Assert.Equal(1, Saved("RS23456789").BoxConfig.Fan.HeadCount.Val);
            lock (box.Unit)
                Assert.Equal(3, (int)box.Unit.State["boxconfigget"]["Fan"]["HeadCount"]["Val"]);
            Phone.Do("tap ~Apartment");
            Assert.Contains("Project information", Phone.Do("tap ~\"Next\""));
            // A value picked earlier stays when the form is built again.
            Phone.Do($"pick {Phone.Number("Picker")} 2");
            Phone.Do("tap ~\"Back\"");
            // After Back and Next, the picker still shows the value picked before.
            Assert.Contains("Picker \"0.43\"", Phone.Do("tap ~\"Next\""));
            Type("Entry \"\"", "Jansen");
            // The periodic refresh re-reads the unit's config before the end.
            Assert.True(await NornetixService.Instance.RefreshFile());
            Assert.Contains("Installation complete", Phone.Do("tap ~\"Next\""));

            Assert.Equal("Jansen", Saved("RS23456789").ProjectInformation.ProjectOwner);
            Assert.Equal("0.43", Saved("RS23456789").ProjectInformation.VentilationSystemFreducHeat);
            // After finishing, the queued values reach the unit: head count 1, ground bound 0,
            // level 2 calibration, and the calibration stopped.
            Until(box, u => (int)u["boxconfigget"]["Fan"]["HeadCount"]["Val"] == 1 && (int)u["boxconfigget"]["Fan"]["GroundBound"]["Val"] == 0
                && (int)u["boxconfigget"]["Fan"]["CalibOnMan2"]["Val"] == 1 && Calib(u) == "IDLE");
            Assert.Contains("SystemConfigurationPage", Phone.Do("tap ~Close"));
            Assert.Empty(global::Phone.Platform.Errors);
        }

        [Fact]
        public async Task QuittingLeavesInstallModeSwitchesIndicatorsOffAndGoesHome()
        {
            await using var box = await BoxServer.StartAsync("standard", calibSeconds: 1);
            OpenWizard(box);
            Phone.Do("tap ~btnNext");
            Phone.Do("tap ~imageGreenFinger");
            Until(box, u => (bool)Node(u, 2)["info"]["show"]);

            // The left title button asks for confirmation before quitting.
            Assert.Contains("stop the installation wizard?", Phone.Do("tap ~BtnLeft"));
            Assert.Contains("SystemConfigurationPage", Phone.Do("choose Yes"));
            // Quitting returns the unit to OPERATIONAL and switches node 2's indicator off.
            Until(box, u => (string)u["boxinfoget"]["General"]["InstallerState"] == "OPERATIONAL"
                && !(bool)Node(u, 2)["info"]["show"]);
        }

        [Fact]
        public async Task HelpOpensFromTheTitleBarAndATapClosesIt()
        {
            await using var box = await BoxServer.StartAsync("standard", calibSeconds: 1);
            OpenWizard(box);
            Phone.Do("tap ~btnNext");

            // The right title button opens the help page; tapping the help image closes it and
            // shows the same step again.
            Assert.Contains("HelpPage", Phone.Do("tap ~BtnRight"));
            var screen = Phone.Do("tap ~imgHelp");
            Assert.Contains("WizardStep1", screen);
            Assert.Contains("Paired components", screen);
        }
    }
}
