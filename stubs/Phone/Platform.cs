// Stands in for the phone platform (Android/iOS can't be had here): no renderer, no window.
// The set-up a platform does before it loads the app, as one public call, so that the console
// program and UI tests run the app's pages on the same phone. Call these from one thread that is
// not the phone's main thread (the program's, or a test's); they run their work on the main loop.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using PCLStorage;
using Plugin.Connectivity;
using Plugin.Permissions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZalleDex.Interfaces;

namespace Phone;

public static class Platform
{
    static MainLoop _loop;

    /// <summary>The phone's storage: the app's files are in DataFolder/NornetixBoxData.</summary>
    public static string DataFolder { get; private set; }

    /// <summary>$XDG_DATA_HOME/ZalleDexPhone, i.e. ~/.local/share/ZalleDexPhone (./phone-data without a home).</summary>
    public static string DefaultDataFolder
    {
        get
        {
            string home = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            return string.IsNullOrEmpty(home) ? Path.GetFullPath("phone-data") : Path.Combine(home, "ZalleDexPhone");
        }
    }

    /// <summary>Where the phone says what it does (files saved or opened, addresses opened, app errors).</summary>
    public static TextWriter Output { get; set; } = Console.Out;

    /// <summary>What the app threw on the main loop (a crash on a real phone); each is also printed.</summary>
    public static List<Exception> Errors { get; } = new List<Exception>();

    /// <summary>The app closed itself (CloseApp, QuitApplication) or the user typed quit.</summary>
    public static bool Closed { get; private set; }

    /// <summary>
    /// Sets up the phone: Xamarin.Forms' platform services, device info and system styles, the
    /// main loop, the dialogs, the app's platform interfaces, permissions (granted), connectivity
    /// (connected) and the local storage (dataFolder). A second call only changes the data folder
    /// and forgets open dialogs and popups.
    /// </summary>
    public static void Init(string dataFolder)
    {
        DataFolder = Path.GetFullPath(dataFolder);
        Directory.CreateDirectory(DataFolder);
        FileSystem.LocalStoragePath = DataFolder;
        Closed = false;
        if (_loop != null)
        {
            Run(() =>
            {
                Dialogs.Reset();
                PopupNavigation.PopAllAsync(false);
                Ui.Reset();
            });
            return;
        }
        _loop = new MainLoop { AfterEach = Ui.AfterEach, OnError = Report };
        Device.PlatformServices = new PhoneServices(_loop);
        Device.Info = new PhoneInfo();
        Device.SetIdiom(TargetIdiom.Phone);
        Device.SetFlags(new string[0]);
        DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
        DependencyService.RegisterSingleton<IMethodsPlatforms>(new MethodsPlatforms());
        DependencyService.RegisterSingleton<ISaveAndLoad>(new SaveAndLoad());
        DependencyService.RegisterSingleton<ILocalize>(new Localize());
        DependencyService.RegisterSingleton<IDeviceOrientation>(new Orientation());
        UserDialogs.Instance = new Dialogs.PhoneUserDialogs();
        CrossPermissions.Current = new Permissions();
        CrossConnectivity.Current = new Connectivity();
        Dialogs.Subscribe();
    }

    /// <summary>Runs the action on the main loop and waits for it; rethrows what it threw.</summary>
    public static void Run(Action action) => _loop.Invoke(action);

    /// <summary>Runs the function on the main loop and returns its result.</summary>
    public static T Run<T>(Func<T> func)
    {
        T result = default;
        _loop.Invoke(() => result = func());
        return result;
    }

    /// <summary>Starts the async function on the main loop and waits until its task ends.</summary>
    public static void Run(Func<Task> func)
    {
        Task task = null;
        _loop.Invoke(() => task = func());
        task?.GetAwaiter().GetResult();
    }

    /// <summary>Loads the app as a platform does: creates it on the main loop, then SendStart (OnStart).</summary>
    public static Application StartApp(Func<Application> create)
    {
        return Run(() =>
        {
            Application app = create();
            app.SendStart();
            return app;
        });
    }

    /// <summary>Waits until the main loop has been idle for 100 ms and no loading shows (at most 3 s).</summary>
    public static void Settle() =>
        _loop.Settle(() => Dialogs.IsLoading, TimeSpan.FromMilliseconds(100), TimeSpan.FromSeconds(3));

    /// <summary>The screen as numbered lines (the numbers that tap, type, pick and toggle take).</summary>
    public static string Screen() => Run(Ui.Render);

    /// <summary>
    /// Runs one typed command and returns the new screen, or one line when the command is wrong:
    /// screen, tap N, hold N, pull N, type N TEXT, pick N INDEX, toggle N, choose TEXT, back, wait SECONDS, quit.
    /// </summary>
    public static string Command(string line)
    {
        line = (line ?? "").Trim();
        string[] parts = line.Split(new[] { ' ' }, 2);
        string verb = parts[0].ToLowerInvariant(), arg = parts.Length > 1 ? parts[1].Trim() : "";
        switch (verb)
        {
            case "screen":
                return Screen();
            case "quit":
                Closed = true;
                return "phone: off";
            case "wait":
                if (!double.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds) || seconds < 0)
                    return "wait needs a number of seconds";
                DateTime end = DateTime.UtcNow.AddSeconds(seconds);
                while (DateTime.UtcNow < end && !Closed)
                    Thread.Sleep(10);
                return Screen();
            case "tap":
            case "hold":
            case "pull":
            case "type":
            case "pick":
            case "toggle":
            case "choose":
            case "back":
                string refusal = null;
                try
                {
                    refusal = Run(() => Ui.Exec(verb, verb == "type" ? (parts.Length > 1 ? parts[1].TrimStart() : "") : arg));
                }
                catch (Exception e)
                {
                    Report(e);
                }
                if (refusal != null)
                    return refusal;
                Settle();
                return Screen();
            default:
                return $"unknown command \"{verb}\": screen, tap N, hold N, pull N, type N TEXT, pick N INDEX, toggle N, choose TEXT, back, wait SECONDS, quit";
        }
    }

    internal static void Print(string line)
    {
        lock (Output)
            Output.WriteLine(line);
    }

    internal static void Close()
    {
        Closed = true;
        Print("phone: the app closed itself");
    }

    static void Report(Exception e)
    {
        lock (Errors)
            Errors.Add(e);
        Print($"! {e.GetType().Name}: {e.Message}");
    }
}
