/*
 * Puts a OneDrive account through each job that takes a drive: adding it with a device code,
 * keeping it across a restart, scanning and rescanning it, listing large files, finding
 * duplicates, trashing files, backing up both ways and creating files. CloudHost seeds each
 * account's files in a local store folder and supplies the shared steps, such as adding the
 * account, scanning a card, finding a card and reading row names. The checks then read that folder
 * directly to see what reached the account. Scanned joins the seeding, adding and scanning steps
 * for the tests that start from a scanned table.
 */
using System.Text.RegularExpressions;
using Jalveren.Pages.Home;
using Jalveren.Pages.Trash;
using LargeFilesPage = Jalveren.Pages.LargeFiles.LargeFiles;
using static Jalveren.Tests.CloudHost;

namespace Jalveren.Tests;

/// <summary>
/// A OneDrive account through each job that takes a drive, added with the home page against the
/// providers' stand-in: its drive is the account's folder there. Every test has an account of its
/// own, as settings.dat and the MSAL token cache are shared by the tests of a run.
/// </summary>
public class OneDriveTests
{
    /// <summary>Adds the account holding the files and scans its card.</summary>
    private static IRenderedComponent<Home> Scanned(AppTestContext context, string account, params (string, string)[] files)
    {
        // The files are seeded before the account is added, so the first scan finds them.
        CloudHost.Account("onedrive", account, files);
        var page = CloudHost.AddOneDriveAccount(context, account);
        // The card and the scanned result are keyed by "onedrive:" followed by the account.
        Scan(page, "onedrive:" + account);
        return page;
    }

    [Fact]
    public void AnAccountIsAddedWithItsQuotaKeptAcrossARestartAndRemoved()
    {
        using (var context = new AppTestContext())
        {
            CloudHost.Account("onedrive", "card@example.com", ("a.bin", new string('a', 2048)));
            var page = CloudHost.AddOneDriveAccount(context, "card@example.com");

            // The card shows the account's quota.
            Assert.Contains("5 GB", Card(page, "onedrive:card@example.com").TextContent);
            var saved = context.Get<SettingsService>().Settings.NetworkDrivesData.Single(drive => drive.Name == "onedrive:card@example.com");
            Assert.Equal(NetworkDriveDataType.OneDrive, saved.Type);
            // The device code panel goes away once sign-in completes.
            page.WaitForAssertion(() => Assert.Empty(page.FindAll(".userCode")));
        }

        // The next day: the cached access token has expired, and the refresh token kept in the
        // token cache gets a new one with no device code.
        var cache = GraphTokenCache.GetPath();
        // The regex rewrites every expires_on value made only of digits, so every cached entry
        // gets the same value.
        File.WriteAllText(cache, Regex.Replace(File.ReadAllText(cache), "\"expires_on\":\"\\d+\"", "\"expires_on\":\"1700000000\""));
        // Passes the 2048 bytes of the seeded a.bin.
        RestartedAndRemoved("onedrive:card@example.com", 2048);
    }

    [Fact]
    public void ADeclinedDeviceCodeAddsNothing()
    {
        using var context = new AppTestContext();
        CloudHost.Account("onedrive", "declined@example.com");
        var before = context.Get<SettingsService>().Settings.NetworkDrivesData.Count;
        var page = context.Render<Home>();
        // Picks the OneDrive entry from the add list by its enum name.
        page.Find(".homeActions select").Change(nameof(NetworkDriveDataType.OneDrive));

        // The "deny" answer declines the device code.
        CloudHost.DeviceLogin(page, "deny");

        page.WaitForAssertion(() => Assert.Empty(page.FindAll(".userCode")), Wait);
        Assert.Equal(before, context.Get<SettingsService>().Settings.NetworkDrivesData.Count);
    }

    [Fact]
    public void TheScanShowsTheFoldersAndFilesWithTheirSizesAndIsRescanned()
    {
        using var context = new AppTestContext();
        // Docs holds 50 + 25 = 75 bytes, less than song.mp3's 300, so it comes second.
        var page = Scanned(context, "scan@example.com", ("song.mp3", new string('s', 300)), ("Docs/report.pdf", new string('r', 50)), ("Docs/deep/notes.xyz", new string('n', 25)));

        Assert.Equal(new[] { "song.mp3", "Docs" }, RowNames(page));
        Assert.Contains("75 B", page.FindAll(".columnContainer")[1].TextContent);
        var scanned = context.Get<ScanningService>().ScannedDataDrives["onedrive:scan@example.com"];
        // Only report.pdf counts as a document: 50 bytes.
        Assert.Equal(50, scanned.TypesInfoData[FileTypesCategory.Documents].Size);
        page.FindAll(".columnContainer")[1].Click();
        Assert.Equal(new[] { "report.pdf", "deep" }, RowNames(page));

        page.InvokeAsync(context.Get<NavigationService>().GoToHomeRoute);
        // The play button scans the card again.
        Card(page, "onedrive:scan@example.com").QuerySelector(".roundButtonPlay").Click();

        page.WaitForAssertion(() => Assert.Equal(new[] { "song.mp3", "Docs" }, RowNames(page)), Wait);
        // The rescan stores a new result object, not the one from the first scan.
        Assert.NotSame(scanned, context.Get<ScanningService>().ScannedDataDrives["onedrive:scan@example.com"]);
    }

    [Fact]
    public void LargeFilesListsTheAccountsFilesLargestFirst()
    {
        using var context = new AppTestContext();
        // The files hold 2, 5000 and 700 characters, which gives the order big, mid, small.
        CloudHost.Account("onedrive", "large@example.com", ("small.txt", "12"), ("Docs/big.pdf", new string('b', 5000)), ("Docs/mid.mp3", new string('m', 700)));
        CloudHost.AddOneDriveAccount(context, "large@example.com");

        var page = context.Render<LargeFilesPage>();
        page.FindAll(".storageItem").Single(card => card.TextContent.Contains("onedrive:large@example.com")).QuerySelector("button").Click();

        page.WaitForAssertion(() => Assert.Equal(3, page.FindAll(".columnContainer").Count), Wait);
        Assert.Equal(new[] { "big.pdf", "mid.mp3", "small.txt" }, page.FindAll(".columnContainer").Select(row => row.QuerySelectorAll(".column")[1].TextContent));
    }

    [Fact]
    public void DuplicatesAreFoundInTheAccountByItsChecksums()
    {
        using var context = new AppTestContext();
        // a.txt and Docs/b.txt share the content "same", and c.txt differs.
        CloudHost.Account("onedrive", "dupes@example.com", ("a.txt", "same"), ("Docs/b.txt", "same"), ("c.txt", "diff"));
        CloudHost.AddOneDriveAccount(context, "dupes@example.com");
        var duplicates = context.Get<DuplicatesService>();
        duplicates.AddToList("onedrive dupes", "onedrive:dupes@example.com");

        var groups = duplicates.GetDuplicates("onedrive dupes", true, CancellationToken.None);

        // The single group holds both copies; the paths are sorted so the comparison does not
        // depend on the order they are listed in.
        Assert.Equal(new[] { "onedrive:dupes@example.com/a.txt", "onedrive:dupes@example.com/Docs/b.txt" }, groups.Single().Value.Select(item => item.Path).Order());
    }

    [Fact]
    public void FilesMovedToTheTrashAndRemovedForGoodLeaveTheAccount()
    {
        using var context = new AppTestContext();
        // inner.txt comes first in Photos, which comes after the root's files: finding an item by
        // its path starts each level at its first item.
        var page = Scanned(context, "trash@example.com", ("keep.txt", "keep"), ("gone.txt", "gone!"), ("Photos/inner.txt", "inner"));
        // The account's folder in the local store, where its files are checked.
        var folder = Path.Combine(CloudHost.Store, "onedrive", "trash@example.com");

        page.FindAll(".columnContainer").Single(row => row.TextContent.Contains("gone.txt")).QuerySelectorAll("li")[1].Click();
        // Opening Photos lists inner.txt, so that it can be trashed from the folder's own level.
        page.FindAll(".columnContainer").Single(row => row.TextContent.Contains("Photos")).Click();
        page.FindAll(".columnContainer").Single(row => row.TextContent.Contains("inner.txt")).QuerySelectorAll("li")[1].Click();
        var trash = context.Render<Trash>();
        foreach (var name in new[] { "gone.txt", "inner.txt" })
        {
            // The second item of a Trash row removes that file for good.
            trash.FindAll(".columnContainer").Single(row => row.TextContent.Contains(name)).QuerySelectorAll("li")[1].Click();
        }

        SpinWait.SpinUntil(() => !File.Exists(Path.Combine(folder, "gone.txt")) && !File.Exists(Path.Combine(folder, "Photos", "inner.txt")), Wait);
        // A removed file is moved into .recycle under the same relative folder it had.
        Assert.Equal("gone!", File.ReadAllText(Path.Combine(folder, ".recycle", "gone.txt")));
        Assert.Equal("inner", File.ReadAllText(Path.Combine(folder, ".recycle", "Photos", "inner.txt")));
        Assert.True(File.Exists(Path.Combine(folder, "keep.txt")));
    }

    [Fact]
    public void TheAccountIsBackedUpToALocalFolderAndALocalFolderToIt()
    {
        using var context = new AppTestContext();
        var account = CloudHost.Account("onedrive", "backup@example.com", ("top.txt", "top"), ("Docs/deep/a.bin", "bytes of a"));
        CloudHost.AddOneDriveAccount(context, "backup@example.com");

        // one.txt takes three ranges of the upload session.
        var fromAccount = CloudHost.BackedUpBothWays(context, "onedrive:backup@example.com", ("one.txt", 7_000_000), ("sub/two.txt", 5));

        Assert.Equal("top", File.ReadAllText(Path.Combine(fromAccount, "top.txt")));
        Assert.Equal("bytes of a", File.ReadAllText(Path.Combine(fromAccount, "Docs", "deep", "a.bin")));
        // The backup into the account is the single backup-* folder in the account's folder.
        var toAccount = Directory.GetDirectories(account, "backup-*").Single();
        // one.txt holds seven million zero bytes and must arrive intact.
        Assert.Equal(new byte[7_000_000], File.ReadAllBytes(Path.Combine(toAccount, "one.txt")));
        Assert.Equal(new byte[5], File.ReadAllBytes(Path.Combine(toAccount, "sub", "two.txt")));
    }

    [Fact]
    public void FilesAreMadeInAFolderBeforeAnyListingAndInTheRootAndAMissingFolderHasNone()
    {
        using var context = new AppTestContext();
        var account = CloudHost.Account("onedrive", "paths@example.com", ("top.txt", "top"), ("Docs/a.txt", "a"));
        CloudHost.AddOneDriveAccount(context, "paths@example.com");
        // Creates files through the drive's own DriveSystem, bypassing the page.
        var drive = context.Get<ScanningService>().GetNetworkDrives().Single(drive => drive.Name == "onedrive:paths@example.com").DriveSystem;

        // Docs is created in a folder of the account, and no folder listing happens first.
        Assert.True(drive.CreateFile("Docs/new.txt", "new"u8.ToArray()));
        Assert.True(drive.CreateFile("root.txt", "root"u8.ToArray()));

        Assert.Equal("new", File.ReadAllText(Path.Combine(account, "Docs", "new.txt")));
        Assert.Equal("root", File.ReadAllText(Path.Combine(account, "root.txt")));
        // A folder that does not exist yields no files.
        Assert.Empty(drive.GetFiles("onedrive:paths@example.com/Nope"));
    }
}
