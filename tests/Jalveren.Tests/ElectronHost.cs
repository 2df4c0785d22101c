using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using ElectronNET.API;

namespace Jalveren.Tests;

/// <summary>
/// The Electron peer of the test run: the host stand-in (stubs/electron-host, its packages
/// installed with npm ci), started with a command that only waits for this process, and no
/// window. ElectronNET.API opens its socket once, at the first Electron call, to the port
/// BridgeSettings holds then, so the port is set as the module loads. Every test's Electron calls
/// are answered; what the host prints is kept for the tests to read.
/// </summary>
public static class ElectronHost
{
    /// <summary>The update feed the host offers: a JSON file with `version`, written by the tests.</summary>
    public static readonly string UpdateFeed = Path.Combine(TestData.DataHome, "feed.json");

    private static readonly List<string> Printed = new();
    private static Process host;

    [ModuleInitializer]
    public static void Start()
    {
        var main = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/electron-host/main.js"));
        var start = new ProcessStartInfo("node")
        {
            ArgumentList = { main, "sh", "-c", $"exec tail -f /dev/null --pid={Environment.ProcessId}" },
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            Environment = { ["JALVEREN_BROWSER"] = "none", ["JALVEREN_UPDATE_FEED"] = UpdateFeed }
        };
        host = Process.Start(start);
        AppDomain.CurrentDomain.ProcessExit += (_, _) => host.Kill(true);

        // The host prints the command it starts, ending in /electronPort=P /electronWebPort=W.
        // Read here: a reader on another thread would wait for this module initializer to end.
        string line;
        while ((line = host.StandardOutput.ReadLine()) != null && !line.Contains("/electronPort="))
        {
        }
        if (line == null)
        {
            throw new InvalidOperationException("The Electron host ended: " + host.StandardError.ReadToEnd());
        }
        var port = Regex.Match(line, @"/electronPort=(\d+)").Groups[1].Value;
        typeof(BridgeSettings).GetProperty(nameof(BridgeSettings.SocketPort)).SetValue(null, port);
        // The first call opens the socket. Opened inside a test's renderer, the client would take
        // seconds to connect (seen: about three).
        Electron.App.GetVersionAsync().Wait();

        host.ErrorDataReceived += (_, e) => { lock (Printed) Printed.Add(e.Data); };
        host.BeginErrorReadLine();
        Task.Run(() =>
        {
            string printed;
            while ((printed = host.StandardOutput.ReadLine()) != null)
            {
                lock (Printed) Printed.Add(printed);
            }
        });
    }

    /// <summary>
    /// Builds the context's ThemeService, whose constructor asks the host for the system theme in
    /// an async void call begun on the test's thread, and waits for that answer. ElectronNET.API
    /// adds and removes its answer listeners without a lock: an answer taken in while a render adds
    /// its own listeners can drop one of them, so a render must start with no answer outstanding.
    /// </summary>
    public static void ThemeAnswered(AppTestContext context)
    {
        context.Get<ThemeService>();
        Assert.True(((Xunit.Sdk.AsyncTestSyncContext)SynchronizationContext.Current).WaitForCompletionAsync().Wait(TimeSpan.FromSeconds(10)),
            "The Electron host did not answer the system theme");
    }

    /// <summary>A command on the host's terminal (e.g. "theme dark").</summary>
    public static void Send(string command) => host.StandardInput.WriteLine(command);

    /// <summary>Waits until the host has printed a line holding the text, and returns that line.</summary>
    public static string WaitFor(string text)
    {
        for (var waited = 0; waited < 10000; waited += 20)
        {
            lock (Printed)
            {
                var line = Printed.FirstOrDefault(l => l != null && l.Contains(text));
                if (line != null)
                {
                    return line;
                }
                if (host.HasExited)
                {
                    break;
                }
            }
            Thread.Sleep(20);
        }
        lock (Printed)
        {
            throw new TimeoutException($"The Electron host did not print \"{text}\":\n" + string.Join("\n", Printed));
        }
    }
}
