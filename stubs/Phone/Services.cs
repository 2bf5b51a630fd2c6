// Stands in for the phone platform (Android/iOS can't be had here): no renderer, no window.
// What a platform supplies to Xamarin.Forms and to the app: platform services, device info,
// system styles, and the app's platform interfaces (a platform project's DependencyService classes).
using System;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Connectivity.Abstractions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZalleDex.Interfaces;

namespace Phone;

/// <summary>Device.PlatformServices of an Android phone whose main thread is the loop.</summary>
sealed class PhoneServices : IPlatformServices
{
    static readonly HttpClient Http = new HttpClient();
    readonly MainLoop _loop;

    public PhoneServices(MainLoop loop) { _loop = loop; }

    public bool IsInvokeRequired => !_loop.IsMainThread;

    public string RuntimePlatform => Device.Android;

    /// <summary>
    /// Always Light here, whereas on Android this follows the system's dark or light setting.
    /// </summary>
    public OSAppTheme RequestedTheme => OSAppTheme.Light;

    public void BeginInvokeOnMainThread(Action action) => _loop.Enqueue(action);

    public Ticker CreateTicker() => new PhoneTicker();

    public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

    public string GetHash(string input) => GetMD5Hash(input);

    public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
    {
        switch (size)
        {
            case NamedSize.Micro: return 10;
            case NamedSize.Medium: return 18;
            case NamedSize.Large: return 22;
            case NamedSize.Body:
            case NamedSize.Subtitle: return 16;
            case NamedSize.Caption: return 12;
            case NamedSize.Header:
            case NamedSize.Title: return 24;
            default: return 14;
        }
    }

    public Color GetNamedColor(string name) => Color.Default;

    public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Http.GetStreamAsync(uri, cancellationToken);

    /// <summary>
    /// Always throws here, whereas on Android and iOS this returns the app's isolated storage
    /// store.
    /// </summary>
    public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("this phone has no isolated storage");

    /// <summary>
    /// Only prints the address, whereas a phone hands the URI to another app, such as the browser.
    /// </summary>
    public void OpenUriAction(Uri uri) => Platform.Print("phone: opens " + uri);

    public void StartTimer(TimeSpan interval, Func<bool> callback) => _loop.StartTimer(interval, callback);

    public void QuitApplication() => Platform.Close();

    /// <summary>A plain text-size estimate: 0.55 em a character, 1.3 em a line, wrapped to the width.</summary>
    public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
    {
        string text = view is Label l ? Ui.LabelText(l) : view is Button b ? b.Text
            : view is InputView i ? (string.IsNullOrEmpty(i.Text) ? i.Placeholder : i.Text)
            : view is Picker p ? p.SelectedItem?.ToString() ?? p.Title : view is DatePicker || view is TimePicker ? "00-00-0000" : null;
        if (text == null)
            return new SizeRequest(new Size(Math.Min(view is ListView ? 360 : 40, widthConstraint), Math.Min(view is ListView ? 400 : 40, heightConstraint)));
        double fontSize = view is Label label ? label.FontSize : view is Button button ? button.FontSize : 14;
        double padding = view is Label ? 0 : 12, width = (text.Length + 1) * fontSize * 0.55 + 2 * padding, lines = 1;
        if (width > widthConstraint && widthConstraint > 2 * padding)
        {
            lines = Math.Ceiling(width / widthConstraint);
            width = widthConstraint;
        }
        return new SizeRequest(new Size(width, (lines + text.Count(c => c == '\n')) * fontSize * 1.3 + 2 * padding));
    }
}

/// <summary>Device.Info: a 1080x1920 px portrait screen at scale 3 (360x640 dp).</summary>
sealed class PhoneInfo : DeviceInfo
{
    /// <summary>
    /// Orientation stays Portrait and the screen sizes below are fixed, whereas on a device they
    /// come from the display and change when it rotates.
    /// </summary>
    public PhoneInfo() { CurrentOrientation = DeviceOrientation.Portrait; }

    public override Size PixelScreenSize => new Size(1080, 1920);

    public override Size ScaledScreenSize => new Size(360, 640);

    public override double ScalingFactor => 3;
}

/// <summary>The animation ticker: a 16 ms timer on the main loop while animations run.</summary>
sealed class PhoneTicker : Ticker
{
    int _generation;

    protected override void EnableTimer()
    {
        int generation = ++_generation;
        var clock = Stopwatch.StartNew();
        Device.StartTimer(TimeSpan.FromMilliseconds(16), () =>
        {
            if (generation != _generation)
                return false;
            SendSignals(clock.ElapsedMilliseconds);
            return generation == _generation;
        });
    }

    protected override void DisableTimer() => _generation++;
}

/// <summary>The system styles (Device.Styles) of the phone.</summary>
sealed class SystemResources : ISystemResourcesProvider
{
    public IResourceDictionary GetSystemResources()
    {
        var resources = new ResourceDictionary();
        foreach ((string key, double size) in new[] { (Device.Styles.TitleStyleKey, 24.0), (Device.Styles.SubtitleStyleKey, 16),
            (Device.Styles.BodyStyleKey, 16), (Device.Styles.CaptionStyleKey, 12), (Device.Styles.ListItemTextStyleKey, 16), (Device.Styles.ListItemDetailTextStyleKey, 14) })
            resources[key] = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = size } } };
        return resources;
    }
}

/// <summary>IMethodsPlatforms: the app's files live in DATA/NornetixBoxData, where its DeleteFile looks (PCLStorage).</summary>
sealed class MethodsPlatforms : IMethodsPlatforms
{
    static string Folder => Path.Combine(Platform.DataFolder, "NornetixBoxData");

    public void CloseApp() => Platform.Close();

    public double GetFontSize(double fontSize) => fontSize;

    public void ShowDocumentFile(string filename, string mimeType) =>
        Platform.Print($"phone: opens {Path.Combine(Folder, filename)} ({mimeType})");

    public Task Save(string fileName, MemoryStream stream)
    {
        Directory.CreateDirectory(Folder);
        File.WriteAllBytes(Path.Combine(Folder, fileName), stream.ToArray());
        return Task.CompletedTask;
    }

    public string Read(string fileName)
    {
        string path = Path.Combine(Folder, fileName);
        return File.Exists(path) ? File.ReadAllText(path) : null;
    }

    public string GetVersion() => typeof(ZalleDex.App).Assembly.GetName().Version?.ToString();
}

/// <summary>ISaveAndLoad: writes the file into the data folder and says where.</summary>
sealed class SaveAndLoad : ISaveAndLoad
{
    public Task Save(string filename, string contentType, MemoryStream stream)
    {
        string path = Path.Combine(Platform.DataFolder, filename);
        File.WriteAllBytes(path, stream.ToArray());
        Platform.Print($"phone: saved {path} ({contentType})");
        return Task.CompletedTask;
    }
}

/// <summary>ILocalize: the culture of the environment (en-US when it has none).</summary>
sealed class Localize : ILocalize
{
    readonly CultureInfo _culture = string.IsNullOrEmpty(CultureInfo.CurrentUICulture.Name)
        ? new CultureInfo("en-US") : CultureInfo.CurrentUICulture;

    public CultureInfo GetCurrentCultureInfo() => _culture;

    public void SetLocale(CultureInfo ci)
    {
        Thread.CurrentThread.CurrentCulture = ci;
        Thread.CurrentThread.CurrentUICulture = ci;
    }
}

sealed class Orientation : IDeviceOrientation
{
    public DeviceOrientations GetOrientation() => DeviceOrientations.Portrait;
}

/// <summary>The user grants every permission asked.</summary>
sealed class Permissions : IPermissions
{
    /// <summary>
    /// Every check and every request answers Granted and the user is never asked, whereas the real
    /// plugin returns the stored status and shows the system prompt on a request.
    /// </summary>
    public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) => Task.FromResult(PermissionStatus.Granted);

    public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions) =>
        Task.FromResult(permissions.Distinct().ToDictionary(p => p, p => PermissionStatus.Granted));
}

sealed class Connectivity : IConnectivity
{
    /// <summary>
    /// Always connected here, whereas the real plugin reports whether the device has a network.
    /// </summary>
    public bool IsConnected => true;
}
