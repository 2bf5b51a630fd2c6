// Stands in for the phone platform (Android/iOS can't be had here): no renderer, no window.
// The program a user starts: `dotnet run --project stubs/Phone [-- --data DIR]`. It sets up the
// phone, loads the app, prints the screen, then reads one command a line from standard input
// (typed or piped) and prints the new screen after each. End of input ends it.
using System;
using ZalleDex;

namespace Phone;

static class Program
{
    static int Main(string[] args)
    {
        string data = Platform.DefaultDataFolder;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--data" && i + 1 < args.Length)
            {
                data = args[++i];
                continue;
            }
            Console.Error.WriteLine("usage: Phone [--data DIR]");
            return 2;
        }
        Platform.Init(data);
        Console.WriteLine($"phone: Android stand-in, data folder {Platform.DataFolder}");
        Console.WriteLine("commands: screen, tap N, hold N, pull N, type N TEXT, pick N INDEX, toggle N, choose TEXT, back, wait SECONDS, quit");
        Platform.StartApp(() => new App());
        Platform.Settle();
        Console.WriteLine(Platform.Screen());
        bool echo = Console.IsInputRedirected;
        string line;
        while (!Platform.Closed && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
                continue;
            if (echo)
                Console.WriteLine("> " + line);
            Console.WriteLine(Platform.Command(line));
        }
        return 0;
    }
}
