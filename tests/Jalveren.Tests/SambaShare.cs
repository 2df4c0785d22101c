using System.Diagnostics;

namespace Jalveren.Tests;

/// <summary>
/// A samba share for the test run (Debian's smbd on 127.0.0.1, its files in the run's data
/// folder), with a user and password of its own. stubs/smb-mount goes first on PATH, so the
/// program's `pkexec mount -t cifs` mounts the share through that stand-in, as the README's start
/// does; the run's mounts are taken down when it ends.
/// </summary>
public static class SambaShare
{
    public static readonly string Name = "jalveren" + Guid.NewGuid().ToString("N")[..6];
    public static readonly string Folder = Path.Combine(TestData.DataHome, "share");
    public static readonly string User = Environment.UserName;
    public const string Password = "share-secret";

    static SambaShare()
    {
        var stubs = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/smb-mount"));
        Environment.SetEnvironmentVariable("PATH", stubs + ":" + Environment.GetEnvironmentVariable("PATH"));
        var state = Path.Combine(TestData.DataHome, "samba");
        Directory.CreateDirectory(Folder);
        Directory.CreateDirectory(state);
        var config = Path.Combine(state, "smb.conf");
        File.WriteAllText(config, $"""
            [global]
              interfaces = lo
              bind interfaces only = yes
              disable netbios = yes
              private dir = {state}
              lock directory = {state}
              state directory = {state}
              cache directory = {state}
              pid directory = {state}
              ncalrpc dir = {state}/ncalrpc
              log file = {state}/log.%m
              passdb backend = tdbsam:{state}/passdb.tdb
            [{Name}]
              path = {Folder}
              read only = no
              valid users = {User}
            """);
        Run("smbpasswd", $"{Password}\n{Password}\n", "-c", config, "-s", "-a", User);
        // Started as root through pkexec, as on a desktop, so it holds none of the test run's descriptors.
        Process.Start("pkexec", new[] { "smbd", "-s", config, "--foreground" });
        // Once the run's process has ended, the share's mounts go down, and smbd and the RPC helpers
        // it starts on its own stop. (A handler at exit was cut off halfway: the test host is killed
        // soon after the run, and the mounts and smbd it left made the next run's share fail.)
        Process.Start("pkexec", new[] { "setsid", "sh", "-c", $"exec >/dev/null 2>&1; while kill -0 {Environment.ProcessId}; do sleep 1; done; " +
            $"grep ':{Name}' /proc/mounts | cut -d' ' -f2 | xargs -rn1 fusermount3 -u; pkill -f {config}" });
        // Ready once it lists the share.
        for (var tries = 0; !Run("smbclient", "", "-L", "//127.0.0.1", "--user", User + "%" + Password).Contains(Name) && tries < 100; tries++)
        {
            Thread.Sleep(100);
        }
    }

    /// <summary>Puts the given files (relative path, size in bytes) in the share's folder on the server.</summary>
    public static void With(params (string Path, int Size)[] files)
    {
        foreach (var (path, size) in files)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Folder, path)));
            File.WriteAllBytes(Path.Combine(Folder, path), new byte[size]);
        }
    }

    /// <summary>
    /// Opens the home page's "Add network drive" and submits the address with the share's user
    /// and the password (the share's own unless given).
    /// </summary>
    public static void Submit(IRenderedComponent<Jalveren.Pages.Home.Home> page, string address, string password = Password)
    {
        page.FindAll(".homeActions button").Last().Click();
        page.Find("#ScanListModalValue").Input(address);
        page.Find("#Login").Input(User);
        page.Find("#Password").Input(password);
        page.Find(".addNetworkDriveModalFooter .buttonDef").Click();
    }

    /// <summary>The page's card of the drive named name.</summary>
    public static AngleSharp.Dom.IElement Card(IRenderedComponent<Jalveren.Pages.Home.Home> page, string name) =>
        page.FindAll(".storageItem").SingleOrDefault(card => card.QuerySelector(".diskName").TextContent == name);

    private static string Run(string program, string input, params string[] arguments)
    {
        using var process = Process.Start(new ProcessStartInfo(program, arguments) { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true });
        process.StandardInput.Write(input);
        process.StandardInput.Close();
        process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output;
    }
}
