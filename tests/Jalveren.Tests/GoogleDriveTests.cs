using Jalveren.Pages.Home;
using Jalveren.Pages.Trash;
using LargeFilesPage = Jalveren.Pages.LargeFiles.LargeFiles;
using static Jalveren.Tests.CloudHost;

namespace Jalveren.Tests;

/// <summary>
/// A Google Drive account through each job that takes a drive, added with the home page against
/// the providers' stand-in: its drive is the folder drive/ of the account's folder there. Every
/// test has an account of its own, as settings.dat is shared by the tests of a run.
/// </summary>
public class GoogleDriveTests
{
    /// <summary>Adds the account holding the files (paths under its drive) and scans its card.</summary>
    private static (IRenderedComponent<Home>, string) Scanned(AppTestContext context, string account, params (string, string)[] files)
    {
        // Prefixing "drive/" places each path under the account's drive folder, so
        // "Docs/report.pdf" is stored as "drive/Docs/report.pdf".
        CloudHost.Account("google", account, files.Select(file => ("drive/" + file.Item1, file.Item2)).ToArray());
        // "gdrive:" plus the account is the card's label and also the key used in settings and in
        // ScannedDataDrives.
        var page = CloudHost.AddGoogleAccount(context, NetworkDriveDataType.GoogleDrive, account, "gdrive:" + account);
        Scan(page, "gdrive:" + account);
        // The name is returned with the page so that callers look up the scan under the same key.
        return (page, "gdrive:" + account);
    }

    [Fact]
    public void AnAccountIsAddedWithItsQuotaKeptAcrossARestartAndRemoved()
    {
        using (var context = new AppTestContext())
        {
            // The 2048 bytes written here are the size that RestartedAndRemoved is told to expect
            // below.
            CloudHost.Account("google", "card@example.com", ("drive/a.bin", new string('a', 2048)));
            var page = CloudHost.AddGoogleAccount(context, NetworkDriveDataType.GoogleDrive, "card@example.com", "gdrive:card@example.com");

            // The card text must carry the account's quota of 15 GB.
            Assert.Contains("15 GB", Card(page, "gdrive:card@example.com").TextContent);
            var saved = context.Get<SettingsService>().Settings.NetworkDrivesData.Single(drive => drive.Name == "gdrive:card@example.com");
            Assert.Equal(NetworkDriveDataType.GoogleDrive, saved.Type);
            Assert.StartsWith("google-drive-", saved.Folder);
            // The modal can close after the call returns, as the refused sign-in test shows, so
            // this waits instead of asserting once.
            page.WaitForAssertion(() => Assert.Empty(page.FindAll(".addGoogleDriveModal")));
        }

        // A new run of the services reads the saved account, and its stored token is used: a
        // consent page would be refused.
        CloudHost.SignIn("deny");
        // Passes the same name and the 2048-byte size of a.bin seeded in the first run.
        RestartedAndRemoved("gdrive:card@example.com", 2048);
    }

    [Fact]
    public void ARefusedSignInAddsNothing()
    {
        using var context = new AppTestContext();
        // A refused sign-in leaves no account name to look up, so the test compares the count
        // before and after.
        var before = context.Get<SettingsService>().Settings.NetworkDrivesData.Count;
        CloudHost.SignIn("deny");
        var page = context.Render<Home>();

        // Choosing Google Drive in the select opens the sign-in modal at once; it closes only
        // after the refusal comes back.
        page.Find(".homeActions select").Change(nameof(NetworkDriveDataType.GoogleDrive));
        Assert.NotEmpty(page.FindAll(".addGoogleDriveModal"));

        page.WaitForAssertion(() => Assert.Empty(page.FindAll(".addGoogleDriveModal")), Wait);
        Assert.Equal(before, context.Get<SettingsService>().Settings.NetworkDrivesData.Count);
    }

    [Fact]
    public void TheScanShowsTheFoldersAndFilesWithTheirSizesAndIsBookmarkedAndRescanned()
    {
        using var context = new AppTestContext();
        // Seeded sizes are 300 B for song.mp3, 50 B for report.pdf and 25 B for notes.xyz.
        var (page, name) = Scanned(context, "scan@example.com", ("song.mp3", new string('s', 300)), ("Docs/report.pdf", new string('r', 50)), ("Docs/deep/notes.xyz", new string('n', 25)));

        // Rows run largest first: song.mp3 at 300 B, then Docs.
        Assert.Equal(new[] { "song.mp3", "Docs" }, RowNames(page));
        // The Docs row shows 75 B, the sum of report.pdf (50) and deep/notes.xyz (25).
        Assert.Contains("75 B", page.FindAll(".columnContainer")[1].TextContent);
        var scanned = context.Get<ScanningService>().ScannedDataDrives[name];
        // Only report.pdf counts as a document here; notes.xyz adds nothing to the category.
        Assert.Equal(50, scanned.TypesInfoData[FileTypesCategory.Documents].Size);
        // Clicking the second row opens Docs, listing report.pdf (50 B) before deep (25 B).
        page.FindAll(".columnContainer")[1].Click();
        Assert.Equal(new[] { "report.pdf", "deep" }, RowNames(page));

        // Navigation runs through InvokeAsync so that it happens on the renderer's dispatcher.
        page.InvokeAsync(context.Get<NavigationService>().GoToHomeRoute);
        Card(page, name).QuerySelector(".stateButton").Click();
        // The bookmark is stored under the drive's name as its path.
        Assert.Contains(context.Get<BookmarksService>().GetBookmarks(), bookmark => bookmark.Path == name);
        Card(page, name).QuerySelector(".roundButtonPlay").Click();

        page.WaitForAssertion(() => Assert.Equal(new[] { "song.mp3", "Docs" }, RowNames(page)), Wait);
        // A rescan replaces the stored scan object, so the entry read before the rescan is no
        // longer the same instance.
        Assert.NotSame(scanned, context.Get<ScanningService>().ScannedDataDrives[name]);
    }

    [Fact]
    public void LargeFilesListsTheAccountsFilesLargestFirst()
    {
        using var context = new AppTestContext();
        CloudHost.Account("google", "large@example.com", ("drive/small.txt", "12"), ("drive/Docs/big.pdf", new string('b', 5000)), ("drive/Docs/mid.mp3", new string('m', 700)));
        CloudHost.AddGoogleAccount(context, NetworkDriveDataType.GoogleDrive, "large@example.com", "gdrive:large@example.com");

        var page = context.Render<LargeFilesPage>();
        page.FindAll(".storageItem").Single(card => card.TextContent.Contains("gdrive:large@example.com")).QuerySelector("button").Click();

        // The list fills asynchronously, so the test waits for all three rows before reading their
        // names.
        page.WaitForAssertion(() => Assert.Equal(3, page.FindAll(".columnContainer").Count), Wait);
        // The order follows the sizes: 5000, 700 and 2 bytes.
        Assert.Equal(new[] { "big.pdf", "mid.mp3", "small.txt" }, page.FindAll(".columnContainer").Select(row => row.QuerySelectorAll(".column")[1].TextContent));
    }

    [Fact]
    public void DuplicatesAreFoundInTheAccountByItsChecksums()
    {
        using var context = new AppTestContext();
        CloudHost.Account("google", "dupes@example.com", ("drive/a.txt", "same"), ("drive/Docs/b.txt", "same"), ("drive/c.txt", "diff"));
        CloudHost.AddGoogleAccount(context, NetworkDriveDataType.GoogleDrive, "dupes@example.com", "gdrive:dupes@example.com");
        var duplicates = context.Get<DuplicatesService>();
        duplicates.AddToList("google dupes", "gdrive:dupes@example.com");

        var groups = duplicates.GetDuplicates("google dupes", true, CancellationToken.None);

        // Only the two "same" files form a group; paths are relative to the drive root, hence
        // "Docs/b.txt".
        Assert.Equal(new[] { "a.txt", "Docs/b.txt" }, groups.Single().Value.Select(item => item.Path).Order());
    }

    [Fact]
    public void AFileMovedToTheTrashAndRemovedForGoodLeavesTheAccount()
    {
        using var context = new AppTestContext();
        var (page, _) = Scanned(context, "trash@example.com", ("keep.txt", "keep"), ("gone.txt", "gone!"));
        var folder = Path.Combine(CloudHost.Store, "google", "trash@example.com");

        // The second item of the row's menu moves the file to the trash; on the trash page the
        // same item removes it for good.
        page.FindAll(".columnContainer").Single(row => row.TextContent.Contains("gone.txt")).QuerySelectorAll("li")[1].Click();
        var trash = context.Render<Trash>();
        trash.FindAll(".columnContainer").Single(row => row.TextContent.Contains("gone.txt")).QuerySelectorAll("li")[1].Click();

        // Removal finishes in the background; the Assert.False after it turns a timeout into a
        // failure.
        SpinWait.SpinUntil(() => !File.Exists(Path.Combine(folder, "drive", "gone.txt")), Wait);
        Assert.False(File.Exists(Path.Combine(folder, "drive", "gone.txt")));
        // The removed file keeps its content under trash/drive/ in the account's folder.
        Assert.Equal("gone!", File.ReadAllText(Path.Combine(folder, "trash", "drive", "gone.txt")));
        Assert.True(File.Exists(Path.Combine(folder, "drive", "keep.txt")));
    }

    [Fact]
    public void TheAccountIsBackedUpToALocalFolderAndALocalFolderToIt()
    {
        using var context = new AppTestContext();
        // Account returns the account's folder on disk, which is used below to find the backup
        // made into the drive.
        var account = CloudHost.Account("google", "backup@example.com", ("drive/top.txt", "top"), ("drive/Docs/deep/a.bin", "bytes of a"));
        CloudHost.AddGoogleAccount(context, NetworkDriveDataType.GoogleDrive, "backup@example.com", "gdrive:backup@example.com");

        var fromAccount = CloudHost.BackedUpBothWays(context, "gdrive:backup@example.com", ("one.txt", 3), ("sub/two.txt", 5), ("sub/sub/sub", 4));

        Assert.Equal("top", File.ReadAllText(Path.Combine(fromAccount, "top.txt")));
        Assert.Equal("bytes of a", File.ReadAllText(Path.Combine(fromAccount, "Docs", "deep", "a.bin")));
        var toAccount = Directory.GetDirectories(Path.Combine(account, "drive"), "backup-*").Single();
        // Files backed up from the local folder come back as zero bytes of the sizes given to
        // BackedUpBothWays.
        Assert.Equal(new byte[3], File.ReadAllBytes(Path.Combine(toAccount, "one.txt")));
        Assert.Equal(new byte[5], File.ReadAllBytes(Path.Combine(toAccount, "sub", "two.txt")));
        // A folder and a file named as the folder above them go in their own places.
        Assert.Equal(new byte[4], File.ReadAllBytes(Path.Combine(toAccount, "sub", "sub", "sub")));

        // A folder made again (as a second backup within the same second makes it) shares its
        // path with the first: a file still goes into it.
        var drive = context.Get<ScanningService>().GetNetworkDrives().Single(item => item.Name == "gdrive:backup@example.com").DriveSystem;
        // Paths given to the drive are relative to its root and use "/" as the separator.
        Assert.True(drive.CreateFolder(Path.GetFileName(toAccount)));
        Assert.True(drive.CreateFile(Path.GetFileName(toAccount) + "/again.txt", new byte[2]));
        Assert.Equal(new byte[2], File.ReadAllBytes(Path.Combine(toAccount, "again.txt")));
    }
}
