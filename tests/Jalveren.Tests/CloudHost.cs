using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using AngleSharp.Dom;
using Jalveren.Pages.Home;

namespace Jalveren.Tests;

/// <summary>
/// The providers' stand-in (stubs/cloud-host) for the test run, its store in the run's data folder.
/// HTTPS_PROXY and SSL_CERT_FILE point the program's HTTPS calls at it, as the README's start does;
/// they are set before any call is made, since .NET reads both once (SSL_CERT_FILE through OpenSSL,
/// which reads the process's own environment). Consent pages opened with xdg-open reach
/// consent.sh, which answers them as SignIn asks.
/// </summary>
public static class CloudHost
{
    [DllImport("libc")]
    private static extern int setenv(string name, string value, int overwrite);

    public static readonly string Store = Path.Combine(TestData.DataHome, "cloud");

    /// <summary>How long a sign-in, a scan or a card may take.</summary>
    public static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);
    /// <summary>The S3 access keys the stand-in takes (an account each, for the tests that need one), all with this secret.</summary>
    public static readonly string[] S3Keys = { "AKIACARD", "AKIASCAN", "AKIALARGE", "AKIADUPES", "AKIATRASH", "AKIABACKUP", "AKIAPAGED", "AKIAREFUSED", "AKIAPATHS", "AKIAREGIONS" };
    public const string S3Secret = "wJalrXUtnFEMI/K7MDENG+bPxRfiCYJALVEREN";

    private static Process host;

    [ModuleInitializer]
    public static void Start()
    {
        var main = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/cloud-host/main.js"));
        host = Process.Start(new ProcessStartInfo("node", main)
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            Environment = { ["JALVEREN_CLOUD_ROOT"] = Store, ["JALVEREN_S3_KEYS"] = string.Join(",", S3Keys.Select(key => key + ":" + S3Secret)) }
        });
        AppDomain.CurrentDomain.ProcessExit += (_, _) => host.Kill(true);
        var line = host.StandardOutput.ReadLine()
            ?? throw new InvalidOperationException("The cloud stand-in ended: " + host.StandardError.ReadToEnd());
        var started = Regex.Match(line, @"proxy (\S+) CA (\S+)");
        Environment.SetEnvironmentVariable("HTTPS_PROXY", started.Groups[1].Value);
        Environment.SetEnvironmentVariable("SSL_CERT_FILE", started.Groups[2].Value);
        setenv("SSL_CERT_FILE", started.Groups[2].Value, 1);
        Environment.SetEnvironmentVariable("BROWSER", Path.Combine(AppContext.BaseDirectory, "consent.sh"));
        host.StandardOutput.ReadToEndAsync();
        host.StandardError.ReadToEndAsync();
    }

    /// <summary>A new account of the provider: its folder in the store, holding the given files.</summary>
    public static string Account(string provider, string name, params (string Path, string Text)[] files)
    {
        var folder = Path.Combine(Store, provider, name);
        Directory.CreateDirectory(folder);
        foreach (var (path, text) in files)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, path)));
            File.WriteAllText(Path.Combine(folder, path), text);
        }
        return folder;
    }

    /// <summary>How the next consent page is answered: "allow" as the account, or "deny".</summary>
    public static void SignIn(string consent, string account = "")
    {
        Environment.SetEnvironmentVariable("JALVEREN_TEST_CONSENT", consent);
        Environment.SetEnvironmentVariable("JALVEREN_TEST_ACCOUNT", account);
    }

    /// <summary>
    /// Answers the device login page that the page's OneDrive modal shows the code of and opened
    /// outside: visits it with the code, then consents "allow" as the account, or "deny".
    /// </summary>
    public static void DeviceLogin(IRenderedComponent<Home> page, string consent, string account = "")
    {
        page.WaitForAssertion(() => Assert.NotEmpty(page.Find(".userCode").TextContent), Wait);
        var address = page.Find(".userCode").NextElementSibling.TextContent;
        Assert.EndsWith(address, ElectronHost.WaitFor("[shell.openExternal] " + address));
        using var browser = new HttpClient();
        browser.GetStringAsync($"{address}?otc={page.Find(".userCode").TextContent}&account={Uri.EscapeDataString(account)}&consent={consent}").Wait();
    }

    /// <summary>Adds a OneDrive account with the home page's "Add cloud account", its device code approved as the account.</summary>
    public static IRenderedComponent<Home> AddOneDriveAccount(AppTestContext context, string account)
    {
        var page = context.Render<Home>();
        page.Find(".homeActions select").Change(nameof(NetworkDriveDataType.OneDrive));
        DeviceLogin(page, "allow", account);
        page.WaitForAssertion(() => Assert.Contains(page.FindAll(".storageItem"), card => card.TextContent.Contains("onedrive:" + account)), Wait);
        return page;
    }

    /// <summary>
    /// Adds a Google account (Drive, Gmail or Photos) with the home page's "Add cloud account", its
    /// consent allowed as the account, and returns the page once the card named name shows.
    /// </summary>
    public static IRenderedComponent<Home> AddGoogleAccount(AppTestContext context, NetworkDriveDataType type, string account, string name)
    {
        SignIn("allow", account);
        var page = context.Render<Home>();
        page.Find(".homeActions select").Change(type.ToString());
        page.WaitForAssertion(() => Assert.Contains(page.FindAll(".storageItem"), card => card.TextContent.Contains(name)), Wait);
        // A new account's token folder is named by the second (e.g. google-drive-1700000000): the
        // next one must be added in a later second, or it would find this one's token.
        Thread.Sleep(1000);
        return page;
    }

    public static IElement Card(IRenderedComponent<Home> page, string name) =>
        page.FindAll(".storageItem").Single(card => card.TextContent.Contains(name));

    public static List<string> RowNames(IRenderedComponent<Home> page) =>
        page.FindAll(".columnContainer").Select(row => row.QuerySelectorAll(".column")[1].TextContent.Trim()).ToList();

    /// <summary>Scans the page's card named name, and waits for its rows and for the page to settle.</summary>
    public static void Scan(IRenderedComponent<Home> page, string name)
    {
        Card(page, name).QuerySelector(".buttonDef").Click();
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll(".columnContainer")), Wait);
        TestData.Settle(page);
    }

    /// <summary>
    /// A new run of the services: the saved account's card shows the bytes it uses, with no new
    /// sign-in, and its trash button removes it.
    /// </summary>
    public static void RestartedAndRemoved(string name, long used)
    {
        using var restarted = new AppTestContext();
        var home = restarted.Render<Home>();
        Assert.Equal(used, restarted.Get<ScanningService>().GetNetworkDrives().Single(drive => drive.Name == name).TotalBusySize);

        Card(home, name).QuerySelector(".stateButtonTrash").ParentElement.Click();

        Assert.DoesNotContain(restarted.Get<SettingsService>().Settings.NetworkDrivesData, drive => drive.Name == name);
        Assert.DoesNotContain(name, home.Markup);
    }

    /// <summary>
    /// Backs a new local folder holding the files up to the card named name, then the card up to
    /// that folder, and returns the folder the card's backup went to. The local folder is named
    /// "Photos": into S3 the backup's folder is a new bucket named after it, and a bucket's name is
    /// short.
    /// </summary>
    public static string BackedUpBothWays(AppTestContext context, string name, params (string Path, int Size)[] files)
    {
        var local = Path.Combine(TestData.MakeFolder(files.Select(file => ("Photos/" + file.Path, file.Size)).ToArray()), "Photos");
        context.Get<ScanningService>().GetDrives().Add(TestData.FolderDrive(local));
        var backup = context.Get<BackupService>();

        backup.CreateBackup(Path.GetFileName(local), name, local, null, CancellationToken.None);
        backup.CreateBackup(name, Path.GetFileName(local), null, local, CancellationToken.None);

        return Directory.GetDirectories(local, "backup-" + name.Replace(":", "") + "-*").Single();
    }
    /// <summary>
    /// Adds a Dropbox or S3 account with the home page's "Add cloud account": for Dropbox the code
    /// shown by the authorize page the program opened outside, allowed as the account; for S3 the
    /// account's access key with S3Secret. secret, when given, is entered instead of that code or
    /// secret. Returns the page and the modal's error line (null when the card shows).
    /// </summary>
    public static (IRenderedComponent<Home> Page, string Error) AddAccount(AppTestContext context, string provider, string account, string secret = null)
    {
        var page = context.Render<Home>();
        page.Find(".homeActions select").Change((provider == "dropbox" ? NetworkDriveDataType.Dropbox : NetworkDriveDataType.Amazon).ToString());
        if (provider == "dropbox")
        {
            var opened = ElectronHost.WaitFor("[shell.openExternal] https://www.dropbox.com/oauth2/authorize?").Split(' ')[1];
            var shown = Http.GetStringAsync(opened + "&consent=allow&account=" + Uri.EscapeDataString(account)).Result;
            page.Find("#DropboxCode").Input(secret ?? Regex.Match(shown, "value=\"([^\"]+)\"").Groups[1].Value);
        }
        else
        {
            page.Find("#AccessKey").Input(account);
            page.Find("#SecretKey").Input(secret ?? S3Secret);
        }
        page.Find(".addNetworkDriveModalFooter .buttonDef").Click();
        var name = (provider == "dropbox" ? "dropbox:" : "amazon:") + account;
        page.WaitForAssertion(() => Assert.True(page.FindAll(".errorLabel").Any() || page.FindAll(".storageItem").Any(card => card.TextContent.Contains(name))), TimeSpan.FromSeconds(20));
        return (page, page.FindAll(".errorLabel").SingleOrDefault()?.TextContent);
    }

    private static readonly HttpClient Http = new();
}
