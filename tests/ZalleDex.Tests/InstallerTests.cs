/*
 * Drives the app in the installer role against a started unit server and checks each installer
 * page both by the screen text and by the unit's own HTTP replies. Each test starts a BoxServer,
 * then Home enters the installer code and adds that unit by its address, so every test begins on
 * the installer home with a fresh data folder. Phone.Do runs a command and returns the new screen,
 * Tap finds a line by its text, and Get reads the unit's JSON to confirm that a change reached it.
 * PhoneOutput replaces the platform output only while a share or a save runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Box;
using UglyToad.PdfPig;
using Xunit;
using ZalleDex.Service.BusinessObjects;
using Platform = global::Phone.Platform;

namespace ZalleDex.Tests
{
    /// <summary>The installer's jobs: home, network, settings, communication, calibration, reports, installer details.</summary>
    public class InstallerTests
    {
        /// <summary>
        /// One client for every test; tests never overlap because the assembly turns off test
        /// parallelization.
        /// </summary>
        static readonly HttpClient Http = new HttpClient();

        /// <summary>The installer adds the unit by its address and lands on the installer home.</summary>
        static string Home(BoxServer box)
        {
            // Start gives a fresh data folder and app, so no profile from an earlier test is on
            // the list.
            Phone.Start();
            Platform.Errors.Clear();
            Phone.Do("tap ~btInstallerUser");
            Phone.Do("type ~installerCodeEntry 8630");
            Phone.Do("tap ~addSystemBtn");
            Phone.Do("type ~txtIP " + box.Address);
            // Fails the test if the installer home has not appeared within the default 20 seconds.
            return Phone.WaitFor("SystemConfigurationPage");
        }

        /// <summary>Taps the line that holds text (which may have spaces).</summary>
        static string Tap(string text) => Phone.Do($"tap {Phone.Number(text)}");

        /// <summary>
        /// GetStringAsync throws on a non-success status, so a refused call fails the test instead
        /// of returning JSON.
        /// </summary>
        static async Task<JsonNode> Get(BoxServer box, string path) => JsonNode.Parse(await Http.GetStringAsync(box.Url + path));

        /// <summary>What the phone prints; the text of a file the phone opens is read as it opens it.</summary>
        sealed class PhoneOutput : StringWriter
        {
            /// <summary>
            /// Holds the text of the last file that matched, or null if the phone opened none.
            /// </summary>
            public string Opened;

            /// <summary>
            /// The opened file is read while the line is written, because the export deletes it
            /// afterwards and the test checks that no .dnt file is left.
            /// </summary>
            public override void WriteLine(string line)
            {
                base.WriteLine(line);
                // A null line becomes empty so that Regex.Match does not throw.
                var m = Regex.Match(line ?? "", @"^phone: opens (.+) \(application/json\)$");
                if (m.Success)
                    Opened = File.ReadAllText(m.Groups[1].Value);
            }
        }

        /// <summary>
        /// Checks the installer home and that each of its three entries leads to its page and can
        /// be left again.
        /// </summary>
        [Fact]
        public async Task InstallerHomeShowsTheUnitAndLeadsToInstallerInfoEditSystemAndTheWizard()
        {
            await using var box = await BoxServer.StartAsync("standard");
            var screen = Home(box);

            // The quotes match a shown label text, not a page or element name that merely contains
            // the word.
            Assert.Contains("\"Home\"", screen);
            Assert.Contains("Zoned demand-controlled extract ventilation", screen);
            Assert.Contains("The system is working fine.", screen);
            Assert.Contains("InstallerInfoPage", Tap("Installer information"));
            Assert.Contains("SystemConfigurationPage", Phone.Do("tap ~BtnBack"));
            // Edit system opens a popup on the same page, so "back" closes it before the wizard
            // entry is tapped.
            Assert.Contains("popup ChooseSystemPopUP", Tap("Edit system"));
            Phone.Do("back");
            Assert.Contains("WizardStep1", Tap("Start the installation wizard"));
            Assert.Empty(Platform.Errors);
        }

        [Fact]
        public async Task EditSystemRenamesTheUnitAndDeletesItsProfile()
        {
            await using var box = await BoxServer.StartAsync("standard");
            Home(box);
            // The popup shows the unit under its current name.
            Assert.Contains("\"Home\"", Tap("Edit system"));

            Phone.Do("tap ~EditTitleRightButton");
            Phone.Do("type ~txtDescription Loft");
            // The new name must be on the unit itself, as node 1's location, not only in the app.
            Assert.Equal("Loft", (string)(await Get(box, "/nodeinfoget?node=1"))["location"]);

            Phone.Do("tap ~DeleteTitleRightButton");
            Assert.Contains("ChooseSystemPage", Phone.Do("choose Yes"));
            // Deleting the profile removes its key from the saved configuration file in the data
            // folder.
            Assert.DoesNotContain("RS12345678", File.ReadAllText(Path.Combine(Platform.DataFolder, "NornetixBoxData", Helpers.Constants.Confs.Filename)));
            Assert.Empty(Platform.Errors);
        }

        [Fact]
        public async Task InstallerDetailsAndMeasuringDevicesAreKept()
        {
            await using var box = await BoxServer.StartAsync("standard");
            Home(box);
            Tap("Installer information");
            Phone.Do("type ~Entry Airflow Ltd");
            // Types into the element on the line right after the "Installer name" label; the
            // quotes pick the label rather than other lines that hold the words.
            Phone.Do($"type {Phone.Number("\"Installer name\"") + 1} Jan Peeters");
            // Adds a measuring device, which the next three commands name and date.
            Phone.Do("tap ~small_add_button");
            Phone.Do("tap ~EditTitleRightButton");
            Phone.Do("type ~txtDescription Flowmeter X");
            Phone.Do("tap ~ChangeDateRightButton");
            Phone.Do("choose 2026-02-03");
            // Leaving and reopening the page shows that the details were stored rather than only
            // shown.
            Phone.Do("tap ~BtnBack");

            var screen = Tap("Installer information");
            Assert.Contains("Entry \"Airflow Ltd\"", screen);
            Assert.Contains("Entry \"Jan Peeters\"", screen);
            Assert.Contains("\"Device: Flowmeter X\"", screen);
            // The chosen date comes back in a two-digit day, month and year form.
            Assert.Contains("\"Calibration date: 03/02/26\"", screen);
            Assert.Empty(Platform.Errors);
        }

        [Fact]
        public async Task ReportsMenuOffersTheDataFileAndThePdfReportAndBackLeadsToTheSystemList()
        {
            await using var box = await BoxServer.StartAsync("standard");
            Home(box);

            var screen = Phone.Do("tap ~menu_bottom_reports");
            Assert.Contains("\"Installation data file\"", screen);
            Assert.Contains("\"Calibration report (PDF)\"", screen);
            // Back from the reports menu skips the installer home and returns to the system list.
            Assert.Contains("ChooseSystemPage", Phone.Do("back"));
        }

        [Fact]
        public async Task ExportSharesTheUnitsProfileWithInstallerDetailsThenDeletesTheFile()
        {
            await using var box = await BoxServer.StartAsync("standard");
            Home(box);
            // Set in the service's profile list so that the exported file carries it.
            Platform.Run(() => NornetixService.Instance.NornetixJSONList.InstallerInformation.InstallerCompany = "Airflow Ltd");
            Phone.Do("tap ~menu_bottom_reports");
            var output = new PhoneOutput();
            // Redirected only for the one tap; the finally block restores the console even when
            // the tap throws.
            Platform.Output = output;
            try
            {
                Phone.Do("tap ~frameTop");
            }
            finally
            {
                Platform.Output = Console.Out;
            }

            // The shared file holds the whole profile list, so installer details and profiles are
            // checked in one parse.
            var shared = JsonNode.Parse(output.Opened);
            Assert.Equal("Airflow Ltd", (string)shared["InstallerInformation"]["InstallerCompany"]);
            // Only the current unit's profile is exported.
            Assert.Equal(new[] { "RS12345678" }, shared["Profiles"].AsObject().Select(p => p.Key));
            Assert.Equal(6, shared["Profiles"]["RS12345678"]["Nodes"].AsArray().Count);
            // The printed output must name a file of this form, with two groups of six digits.
            Assert.Matches(@"NornetixNetwork_RS12345678_DVA_\d{6}-\d{6}\.dnt", output.ToString());
            // Once shared, no .dnt file may be left in the data folder.
            Assert.Empty(Directory.GetFiles(Path.Combine(Platform.DataFolder, "NornetixBoxData"), "*.dnt"));
        }

        [Fact]
        public async Task CalibrationReportPdfHoldsTheProjectTheZonesAndTheirFlows()
        {
            await using var box = await BoxServer.StartAsync("standard");
            Home(box);
            // Fills the profile directly instead of running the wizard, so the report has known
            // numbers.
            Platform.Run(() =>
            {
                // What the wizard's steps 3 to 5 leave in the profile, and the installer's details.
                var profile = NornetixService.Instance.NornetixJSON;
                profile.ProjectInformation.Project = "Maple Lane 7";
                profile.ProjectInformation.CalibrationDate = new DateTime(2026, 2, 3);
                // Vents are keyed by node; node 4 gets none, so its zone shows only its desired
                // flow.
                profile.InletExhaustVents = new Dictionary<int, List<NodeExhaustVent>>
                {
                    [2] = new List<NodeExhaustVent> { new NodeExhaustVent { Name = "Kitchen", ValueDesired = 55, ValueMeasured = 52 }, new NodeExhaustVent { Name = "Pantry", ValueDesired = 30, ValueMeasured = 31 } },
                    [3] = new List<NodeExhaustVent> { new NodeExhaustVent { Name = "Shower", ValueDesired = 60, ValueMeasured = 58 } },
                };
                NornetixService.Instance.NornetixJSONList.InstallerInformation.InstallerCompany = "Airflow Ltd";
            });
            Phone.Do("tap ~menu_bottom_reports");
            var output = new PhoneOutput();
            Platform.Output = output;
            string path;
            try
            {
                // The PDF is made in the background; the page must come back first and then the
                // save line is awaited.
                Phone.Do("tap ~frameBottom");
                Phone.WaitFor("ReportsPage");
                // Polls for up to 15 seconds; each "wait 0.2" lets the app run on between checks.
                var end = DateTime.UtcNow.AddSeconds(15);
                while (!output.ToString().Contains("(application/pdf)") && DateTime.UtcNow < end)
                    Phone.Do("wait 0.2");
                // If no save line came, the path is empty and the file-name assertion below fails.
                path = Regex.Match(output.ToString(), @"phone: saved (.+\.pdf) \(application/pdf\)").Groups[1].Value;
            }
            finally
            {
                Platform.Output = Console.Out;
            }

            // The name is made from the calibration date set above, as six digits, and the
            // project.
            Assert.Equal("Calibration report - 260203 - Maple Lane 7.pdf", Path.GetFileName(path));
            using var pdf = PdfDocument.Open(path);
            // Joining all words with single spaces lets a table row be checked as one phrase.
            var text = string.Join(" ", pdf.GetPages().SelectMany(p => p.GetWords()).Select(w => w.Text));
            Assert.Equal(2, pdf.NumberOfPages);
            // The second page carries exactly one image.
            Assert.Single(pdf.GetPage(2).GetImages());
            Assert.Contains("Page 2", text);
            Assert.Contains("Maple Lane 7", text);
            Assert.Contains("Airflow Ltd", text);
            // A zone sums its vents: desired 55 + 30 = 85 and measured 52 + 31 = 83.
            Assert.Contains("Living room (2) 85 83 > Kitchen 55 52 > Pantry 30 31", text);
            Assert.Contains("Bathroom (3) 60 58 > Shower 60 58", text);
            Assert.Contains("Bedroom (4) 45", text);
            // Desired 85 + 60 + 45 = 190; measured 83 + 58 = 141, since the zone without vents
            // adds no measured flow.
            Assert.Contains("Total 190 141", text);
            Assert.Empty(Platform.Errors);
        }

        [Fact]
        public async Task NetworkListsTheComponentsAndLightsTheChosenOnesIndicatorUntilThePageIsLeft()
        {
            await using var box = await BoxServer.StartAsync("standard");
            Home(box);

            var screen = Phone.Do("tap ~menu_installer_network");
            // The first subtitle on the screen is left out; the rest are the components in list
            // order.
            var rows = Regex.Matches(screen, "lbSubtitle \"(.+)\"").Select(m => m.Groups[1].Value).Skip(1);
            Assert.Equal(new[] { "Valve without sensor (2)", "User control with CO2 sensor (5)", "Valve without sensor (3)",
                "User control with humidity sensor (6)", "Valve without sensor (4)" }, rows);
            // Tapping the indicator switches its image to the lit one.
            Assert.Contains("imageGreenFinger small_green_finger_on.png", Phone.Do("tap ~imageGreenFinger"));
            // The unit itself reports the indicator as shown for node 2.
            Assert.True((bool)(await Get(box, "/nodeinfoget?node=2"))["show"]);

            // Leaving the network page for another installer page switches the indicator off on
            // the unit.
            Phone.Do("tap ~menu_installer_communication");
            Assert.False((bool)(await Get(box, "/nodeinfoget?node=2"))["show"]);
            Assert.Empty(Platform.Errors);
        }

        [Fact]
        public async Task SettingsPopupChangesAComponentsSettingAndTheUnitsSettingsAndClock()
        {
            await using var box = await BoxServer.StartAsync("standard");
            Home(box);
            Phone.Do("tap ~menu_installer_network");

            // The popup of a valve without a sensor offers its own settings but not the unit's
            // night boost.
            var screen = Phone.Do("tap ~valve_sensorless.png");
            Assert.Contains("\"Nominal flow\"", screen);
            Assert.DoesNotContain("Night boost active", screen);
            Tap("Nominal flow");
            // One add step, and the saved value is both shown and written to node 2's Capacity on
            // the unit.
            Phone.Do("tap ~btnAdd");
            Assert.Contains("\"95 m³/h\"", Phone.Do("tap ~btnSave"));
            Assert.Equal(95, (int)(await Get(box, "/nodeconfigget?node=2"))["Capacity"]["Val"]);

            Phone.Do("tap ~BtnBack");
            // The unit's frame opens the unit's own settings, where the night boost switch is.
            Phone.Do("tap ~frameBox");
            Tap("Night boost active");
            Phone.Do("toggle ~switchSetting");
            Phone.Do("tap ~btnSaveSwitch");
            // Turning the switch on and saving stores 1 in the unit's NightBoost Active value.
            Assert.Equal(1, (int)(await Get(box, "/boxconfigget"))["NightBoost"]["Active"]["Val"]);

            Tap("Date and time of the unit");
            Phone.Do("type ~settingDatePicker 2026-03-04");
            Phone.Do("type ~settingTimePicker 08:15");
            // The saved time is shown with day before month.
            Assert.Contains("\"4/3/2026 8:15\"", Phone.Do("tap ~btnSaveTime"));
            // The unit's clock runs on from the time set.
            Assert.InRange(long.Parse((string)(await Get(box, "/boxinfoget"))["General"]["Time"]) - new DateTimeOffset(2026, 3, 4, 8, 15, 0, TimeSpan.Zero).ToUnixTimeSeconds(), 0, 10);
            Assert.Empty(Platform.Errors);
        }

        [Fact]
        public async Task CommunicationCountsTheLinksAndShowsAComponentsSignalPath()
        {
            await using var box = await BoxServer.StartAsync("standard");
            Home(box);

            var screen = Phone.Do("tap ~menu_installer_communication");
            // Five links in all, two wireless and three wired.
            Assert.Contains("\"All (5)\"", screen);
            Assert.Contains("\"Wireless (2)\"", screen);
            Assert.Contains("\"Wired (3)\"", screen);
            screen = Phone.Do("tap ~badgeRF");
            // The wireless badge filters the list down to its two rows.
            Assert.Contains("listViewCommunication (2 rows)", screen);
            // Opening a component shows its zone and link kind and a graph of its signal path.
            screen = Phone.Do("tap ~user_controller_photo");
            Assert.Contains("CommunicationDetailPage", screen);
            Assert.Contains("\"Living room - Wireless\"", screen);
            Assert.Contains("ConnectionsGraph", screen);
            Assert.Empty(Platform.Errors);
        }

        [Fact]
        public async Task CalibrationShowsTheSystemPressureAndEachZonesPressuresAndFlow()
        {
            await using var box = await BoxServer.StartAsync("standard");
            Home(box);

            var screen = Phone.Do("tap ~menu_installer_calibration");
            Assert.Contains("\"System pressure: 95 Pa (good)\"", screen);
            // Replacing each newline and the following line number with " | " turns the zone
            // card's consecutive elements into one line, so their order is checked.
            Assert.Contains("Label \"40\" | Image sensorless.png | Label \"25\" | SKCanvasView | Label \"Living room\" | Label \"Valve without sensor (2) - 90 m³/h\"",
                Regex.Replace(screen, @"\n\s*\d+\s+", " | "));
            Assert.Contains("\"Valve without sensor (4) - 45 m³/h\"", screen);
            Assert.Empty(Platform.Errors);
        }

        [Fact]
        public async Task CalibrationSendsAnUncalibratedUnitHomeAndOpensForEnergyAndEcoUnits()
        {
            // A 60-second calibration keeps the unit calibrating for the whole check; the block
            // disposes this unit before the other two start.
            await using (var box = await BoxServer.StartAsync("standard", calibSeconds: 60))
            {
                // Calibration is started on the unit before the app opens, so the app sees an
                // uncalibrated unit.
                await Http.GetStringAsync(box.Url + "/boxsetcalib?set=StartCalib");
                Home(box);
                Assert.Contains("-- alert \"Not calibrated\"", Phone.Do("tap ~menu_installer_calibration"));
                Assert.Contains("SystemConfigurationPage", Phone.Do("choose OK"));
            }
            // The energy and eco units each get their own unit and fresh app start; only the shown
            // zone text differs.
            foreach (var (unit, zone) in new[] { ("energy", "\"Extract\""), ("eco", "\"Extract valve, zone 2 (4) - 100 m³/h\"") })
            {
                await using var box = await BoxServer.StartAsync(unit);
                Home(box);
                Assert.Contains(zone, Phone.Do("tap ~menu_installer_calibration"));
                Assert.Empty(Platform.Errors);
            }
        }
    }
}
