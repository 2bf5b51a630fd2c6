using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using ZalleDex.Helpers;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalleDex.Tests
{
    /// <summary>The phone's platform, as the app runs on it; a fresh data folder for each test.</summary>
    public static class Phone
    {
        public static string Init()
        {
            // An earlier test's app may still work in the background (a network search of the
            // system list, a loading dialog's writes); it must not reach this test's unit.
            var end = DateTime.UtcNow.AddSeconds(20);
            while (Xamarin.Forms.Application.Current != null && DateTime.UtcNow < end && (global::Phone.Platform.Run(() =>
                (Xamarin.Forms.Application.Current.MainPage as Xamarin.Forms.NavigationPage)?.Navigation.NavigationStack.OfType<Views.ChooseSystemPage>().Any(p => p.IsBusy) == true)
                || global::Phone.Platform.Screen().Contains("-- loading")))
                System.Threading.Thread.Sleep(200);
            var folder = Path.Combine(Path.GetTempPath(), "zalledex-tests", Path.GetRandomFileName());
            global::Phone.Platform.Init(folder);
            global::Phone.Platform.Errors.Clear();
            Constants.Network.BoxUniqueID = null;
            return folder;
        }

        /// <summary>Starts the app as the phone does, on a fresh data folder, and returns the first screen.</summary>
        public static string Start()
        {
            Init();
            NornetixService.Instance.NornetixJSONList = null;
            global::Phone.Platform.StartApp(() => new App());
            global::Phone.Platform.Settle();
            return global::Phone.Platform.Screen();
        }

        /// <summary>Runs a typed command; "tap ~TEXT" and "type ~TEXT ..." find the element whose line holds TEXT.</summary>
        public static string Do(string command)
        {
            var m = Regex.Match(command, @"^(\w+) ~(\S+)(.*)$");
            if (m.Success)
                command = $"{m.Groups[1].Value} {Number(m.Groups[2].Value)}{m.Groups[3].Value}";
            return global::Phone.Platform.Command(command);
        }

        /// <summary>The number of the first line on the screen that holds text.</summary>
        public static int Number(string text)
        {
            var line = global::Phone.Platform.Screen().Split('\n').FirstOrDefault(l => l.Contains(text) && Regex.IsMatch(l, @"^\s*\d+ "));
            Assert.True(line != null, $"no \"{text}\" on the screen:\n{(global::Phone.Platform.Screen())}");
            return int.Parse(line.Trim().Split(' ')[0]);
        }

        /// <summary>Waits until the screen holds text, at most seconds.</summary>
        public static string WaitFor(string text, double seconds = 20)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            string screen;
            while (!(screen = global::Phone.Platform.Screen()).Contains(text) && DateTime.UtcNow < end)
                global::Phone.Platform.Command("wait 0.2");
            Assert.True(screen.Contains(text), $"no \"{text}\" on the screen:\n{screen}");
            return screen;
        }
    }
}
