// Stand-in for the home ventilation unit the app talks to. The unit is a device that can't be had
// here, so this small ASP.NET Core program plays one unit: its HTTP API (every call a GET) answers
// on loopback from a seed file units/NAME.json, and set-calls change that state (see Unit.cs).
//   dotnet run --project stubs/Box -- --urls http://127.0.0.1:8181 --unit standard [--calib-seconds N] [--mdns]
// --mdns advertises the unit as NORNETIX-<serial> on _http._tcp.local. (loopback interfaces only;
// run it inside an isolated network namespace, never on a real network).
using System.Globalization;
using System.Net;
using System.Net.NetworkInformation;
using Makaretu.Dns;

namespace Box;

public static class Program
{
    public static void Main(string[] args)
    {
        var app = Build(args);
        var unit = app.Services.GetRequiredService<Unit>();
        app.Lifetime.ApplicationStarted.Register(() =>
            Console.WriteLine($"Unit '{unit.Name}' (serial {unit.Serial}) listening on {string.Join(", ", app.Urls)}"));
        app.Run();
    }

    /// <summary>
    /// Builds the unit's web app, not yet started. Own options: --unit NAME (default standard),
    /// --calib-seconds N (default 5), --mdns; all other arguments (e.g. --urls) go to ASP.NET Core.
    /// Without --urls it listens on http://127.0.0.1:8181.
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        string unitName = "standard";
        double calibSeconds = 5;
        bool mdns = false;
        var rest = new List<string>();
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--unit" && i + 1 < args.Length) unitName = args[++i];
            else if (args[i] == "--calib-seconds" && i + 1 < args.Length) calibSeconds = double.Parse(args[++i], CultureInfo.InvariantCulture);
            else if (args[i] == "--mdns") mdns = true;
            else rest.Add(args[i]);
        }
        var unit = new Unit(unitName, TimeSpan.FromSeconds(calibSeconds));

        var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions
        {
            Args = rest.ToArray(),
            ApplicationName = typeof(Program).Assembly.GetName().Name,
            ContentRootPath = AppContext.BaseDirectory,
        });
        if (!rest.Any(a => a.StartsWith("--urls")))
            builder.WebHost.UseUrls("http://127.0.0.1:8181");
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.Services.AddSingleton(unit);
        var app = builder.Build();

        app.Run(async ctx =>
        {
            var (status, body) = unit.Answer(ctx.Request.Path.Value, ctx.Request.QueryString.Value);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = body.StartsWith('{') ? "application/json; charset=utf-8" : "text/plain; charset=utf-8";
            await ctx.Response.WriteAsync(body);
        });
        if (mdns)
            app.Lifetime.ApplicationStarted.Register(() => Advertise(app, unit));
        return app;
    }

    /// <summary>Answers mDNS queries for NORNETIX-serial._http._tcp.local. with the bound address and port.</summary>
    static void Advertise(WebApplication app, Unit unit)
    {
        var uri = new Uri(app.Urls.First());
        var service = new MulticastService(nics => nics.Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback)) { UseIpv6 = false };
        var discovery = new ServiceDiscovery(service);
        discovery.Advertise(new ServiceProfile("NORNETIX-" + unit.Serial, "_http._tcp", (ushort)uri.Port, new[] { IPAddress.Parse(uri.Host) }));
        service.Start();
        app.Lifetime.ApplicationStopping.Register(() => { discovery.Dispose(); service.Stop(); });
    }
}

/// <summary>One started unit, for tests: BoxServer.Start("standard") listens on a free loopback port.</summary>
public sealed class BoxServer : IDisposable, IAsyncDisposable
{
    public WebApplication App { get; private init; }
    public Unit Unit { get; private init; }
    /// <summary>The bound base address, e.g. http://127.0.0.1:41234.</summary>
    public string Url { get; private init; }
    /// <summary>Host and port as the app wants it in Constants.Network.BoxNetworkIPAddress, e.g. 127.0.0.1:41234.</summary>
    public string Address { get; private init; }

    public static BoxServer Start(string unit = "standard", string url = "http://127.0.0.1:0", double calibSeconds = 5)
        => StartAsync(unit, url, calibSeconds).GetAwaiter().GetResult();

    public static async Task<BoxServer> StartAsync(string unit = "standard", string url = "http://127.0.0.1:0", double calibSeconds = 5)
    {
        var app = Program.Build(new[] { "--unit", unit, "--calib-seconds", calibSeconds.ToString(CultureInfo.InvariantCulture), "--urls", url });
        await app.StartAsync();
        var bound = app.Urls.First().TrimEnd('/');
        return new BoxServer { App = app, Unit = app.Services.GetRequiredService<Unit>(), Url = bound, Address = new Uri(bound).Authority };
    }

    public void Dispose() => DisposeAsync().AsTask().GetAwaiter().GetResult();

    public async ValueTask DisposeAsync()
    {
        await App.StopAsync();
        await App.DisposeAsync();
    }
}
