using Jalveren.Pages.Home;
using Jalveren.Pages.Trash;
using LargeFilesPage = Jalveren.Pages.LargeFiles.LargeFiles;
using static Jalveren.Tests.CloudHost;

namespace Jalveren.Tests;

/// <summary>
/// A Dropbox and an Amazon S3 account through each job that takes a drive, added with the home
/// page against the providers' stand-in. A Dropbox account's files are its folder there; an S3
/// account's folders are its buckets, so every test's files sit in a top folder ("box"), which is
/// a folder of the Dropbox account and a bucket of the S3 one. Every test has an account of its own.
/// </summary>
public class DropboxAndS3Tests
{
    public static TheoryData<string> Providers => new() { "dropbox", "s3" };

    /// <summary>The account of the job: an email for Dropbox, an access key the stand-in takes for S3.</summary>
    private static string Account(string provider, string job) => provider == "dropbox" ? job + "@example.com" : "AKIA" + job.ToUpperInvariant();

    private static string CardName(string provider, string account) => (provider == "dropbox" ? "dropbox:" : "amazon:") + account;

    /// <summary>Makes the job's account holding the files, adds it and returns the page and its card's name.</summary>
    private static (IRenderedComponent<Home> Page, string Name, string Folder) Added(AppTestContext context, string provider, string job, params (string, string)[] files)
    {
        var account = Account(provider, job);
        var folder = CloudHost.Account(provider, account, files);
        var (page, error) = CloudHost.AddAccount(context, provider, account);
        Assert.Null(error);
        return (page, CardName(provider, account), folder);
    }

    [Theory]
    [MemberData(nameof(Providers))]
    public void AnAccountIsAddedKeptAcrossARestartAndRemoved(string provider)
    {
        var name = "";
        using (var context = new AppTestContext())
        {
            (_, name, _) = Added(context, provider, "card", ("box/a.bin", "abc"));
            var saved = context.Get<SettingsService>().Settings.NetworkDrivesData.Single(drive => drive.Name == name);
            Assert.Equal(provider == "dropbox" ? NetworkDriveDataType.Dropbox : NetworkDriveDataType.Amazon, saved.Type);
            Assert.True(provider == "dropbox" ? saved.AuthToken != null : saved.Login == Account(provider, "card") && saved.Password == CloudHost.S3Secret);
        }

        // Neither type has a used size on its card.
        RestartedAndRemoved(name, 0);
    }

    [Theory]
    [InlineData("dropbox", "not-a-code")]
    [InlineData("s3", "wrong/secret")]
    public void AWrongCodeOrSecretAddsNothingAndSaysSo(string provider, string secret)
    {
        using var context = new AppTestContext();
        var before = context.Get<SettingsService>().Settings.NetworkDrivesData.Count;
        var account = Account(provider, "refused");
        CloudHost.Account(provider, account);

        var (page, error) = CloudHost.AddAccount(context, provider, account, secret);

        Assert.Contains("Could not sign in", error);
        Assert.NotEmpty(page.FindAll(".addNetworkDriveModal"));
        Assert.Equal(before, context.Get<SettingsService>().Settings.NetworkDrivesData.Count);
    }

    [Theory]
    [MemberData(nameof(Providers))]
    public void TheScanShowsTheFoldersAndFilesWithTheirSizes(string provider)
    {
        using var context = new AppTestContext();
        var (page, name, _) = Added(context, provider, "scan", ("box/song.mp3", new string('s', 300)), ("box/Docs/report.pdf", new string('r', 50)), ("box/Docs/deep/notes.xyz", new string('n', 25)));
        Scan(page, name);

        Assert.Equal(new[] { "box" }, RowNames(page));
        Assert.Contains("375 B", page.FindAll(".columnContainer")[0].TextContent);
        Assert.Equal(50, context.Get<ScanningService>().ScannedDataDrives[name].TypesInfoData[FileTypesCategory.Documents].Size);
        page.FindAll(".columnContainer")[0].Click();
        Assert.Equal(new[] { "song.mp3", "Docs" }, RowNames(page));
        page.FindAll(".columnContainer")[1].Click();
        Assert.Equal(new[] { "report.pdf", "deep" }, RowNames(page));
    }

    [Theory]
    [MemberData(nameof(Providers))]
    public void LargeFilesListsTheAccountsFilesLargestFirst(string provider)
    {
        using var context = new AppTestContext();
        var (_, name, _) = Added(context, provider, "large", ("box/small.txt", "12"), ("box/Docs/big.pdf", new string('b', 5000)), ("box/Docs/mid.mp3", new string('m', 700)));

        var page = context.Render<LargeFilesPage>();
        page.FindAll(".storageItem").Single(card => card.TextContent.Contains(name)).QuerySelector("button").Click();

        page.WaitForAssertion(() => Assert.Equal(3, page.FindAll(".columnContainer").Count), Wait);
        Assert.Equal(new[] { "big.pdf", "mid.mp3", "small.txt" }, page.FindAll(".columnContainer").Select(row => row.QuerySelectorAll(".column")[1].TextContent));
    }

    [Theory]
    [MemberData(nameof(Providers))]
    public void DuplicatesAreFoundInTheAccountByItsChecksums(string provider)
    {
        using var context = new AppTestContext();
        var (_, name, _) = Added(context, provider, "dupes", ("box/a.txt", "same"), ("box/Docs/b.txt", "same"), ("box/c.txt", "diff"));
        var duplicates = context.Get<DuplicatesService>();
        duplicates.AddToList(provider + " dupes", name);

        var groups = duplicates.GetDuplicates(provider + " dupes", true, CancellationToken.None);

        Assert.Equal(new[] { "/box/a.txt", "/box/Docs/b.txt" }, groups.Single().Value.Select(item => item.Path).Order());
    }

    [Theory]
    [MemberData(nameof(Providers))]
    public void AFileMovedToTheTrashAndRemovedForGoodLeavesTheAccount(string provider)
    {
        using var context = new AppTestContext();
        var (page, name, folder) = Added(context, provider, "trash", ("box/keep.txt", "keep"), ("box/gone.txt", "gone!"));
        Scan(page, name);
        page.FindAll(".columnContainer")[0].Click();

        page.FindAll(".columnContainer").Single(row => row.TextContent.Contains("gone.txt")).QuerySelectorAll("li")[1].Click();
        var trash = context.Render<Trash>();
        trash.FindAll(".columnContainer").Single(row => row.TextContent.Contains("gone.txt")).QuerySelectorAll("li")[1].Click();

        SpinWait.SpinUntil(() => !File.Exists(Path.Combine(folder, "box", "gone.txt")), Wait);
        Assert.False(File.Exists(Path.Combine(folder, "box", "gone.txt")));
        Assert.True(File.Exists(Path.Combine(folder, "box", "keep.txt")));
        if (provider == "dropbox")
        {
            // Dropbox keeps what was deleted: the stand-in moves it out of the account.
            Assert.Equal("gone!", File.ReadAllText(Path.Combine(CloudHost.Store, "deleted", "dropbox", Account(provider, "trash"), "box", "gone.txt")));
        }
    }

    [Theory]
    [MemberData(nameof(Providers))]
    public void TheAccountIsBackedUpToALocalFolderAndALocalFolderToIt(string provider)
    {
        using var context = new AppTestContext();
        var (_, name, folder) = Added(context, provider, "backup", ("box/top.txt", "top"), ("box/Docs/deep/a.bin", "bytes of a"));
        var fromAccount = BackedUpBothWays(context, name, ("one.txt", 3), ("sub/two.txt", 5));

        Assert.Equal("top", File.ReadAllText(Path.Combine(fromAccount, "box", "top.txt")));
        Assert.Equal("bytes of a", File.ReadAllText(Path.Combine(fromAccount, "box", "Docs", "deep", "a.bin")));
        var toAccount = Directory.GetDirectories(folder, "backup-*").Single();
        Assert.Equal(new byte[3], File.ReadAllBytes(Path.Combine(toAccount, "one.txt")));
        Assert.Equal(new byte[5], File.ReadAllBytes(Path.Combine(toAccount, "sub", "two.txt")));
    }

    /// <summary>
    /// A Dropbox folder of more entries than the API's page (2000) is scanned whole: the folder "zz"
    /// and the last file come on the second page. A folder's path may start with the drive's name.
    /// </summary>
    [Fact]
    public void ADropboxFolderOfMoreThanOnePageIsScannedWhole()
    {
        using var context = new AppTestContext();
        var files = Enumerable.Range(0, 2001).Select(i => ($"box/f{i:D4}.txt", "x")).Append(("box/zz/a.txt", "a")).ToArray();
        var (page, name, _) = Added(context, "dropbox", "paged", files);
        Scan(page, name);

        Assert.Equal(2002, context.Get<ScanningService>().ScannedDataDrives[name].TypesInfoData[FileTypesCategory.Documents].Size);
        var dropbox = context.Get<ScanningService>().GetNetworkDrives().Single(drive => drive.Name == name).DriveSystem;
        Assert.Equal(2001, dropbox.GetFiles(name + "/box").Count);
        Assert.Equal("/box/zz", dropbox.GetDirectories(name + "/box").Single().DirectoryInfo.FullName);
    }

    [Fact]
    public void AnS3BucketOfMoreThanOnePageOfKeysIsListedWhole()
    {
        CloudHost.Account("s3", "AKIAPAGED", Enumerable.Range(0, 1001).Select(i => ($"box/f{i:D4}.txt", "x")).ToArray());

        var files = AmazonSystem.Initialize("AKIAPAGED", CloudHost.S3Secret).GetFiles("/box");

        Assert.Equal(1001, files.Count);
        Assert.Equal("/box/f1000.txt", files[^1].File.FullName);
    }

    [Fact]
    public void AnS3AccountListsReadsRemovesAndMakesItemsAtTheirOwnPaths()
    {
        var folder = CloudHost.Account("s3", "AKIAPATHS", ("box/doc/a.txt", "a"), ("box/docs/b.txt", "b"), ("boxes/c.txt", "c"), ("my.box/sub/d.txt", "d"), ("box/old/box/e.txt", "e"));
        var s3 = AmazonSystem.Initialize("AKIAPATHS", CloudHost.S3Secret);
        string[] Files(string path) => s3.GetFiles(path).Select(file => file.File.FullName).ToArray();

        // A bucket or folder lists its own items only, not those of one whose name begins with its
        // name, and a bucket's name may hold a dot.
        Assert.Empty(Files("/box"));
        Assert.Equal(new[] { "/box/doc/a.txt" }, Files("/box/doc"));
        Assert.Equal(new[] { "/box", "/boxes", "/my.box" }, s3.GetDirectories("amazon:AKIAPATHS").Select(directory => directory.DirectoryInfo.FullName));
        Assert.Equal(new[] { "/my.box/sub" }, s3.GetDirectories("/my.box").Select(directory => directory.DirectoryInfo.FullName));
        Assert.Equal("e"u8.ToArray(), s3.GetFile(s3.GetFiles("/box/old/box").Single()));

        // Removing is done when Remove returns, and the listing follows removals and new files.
        s3.Remove("/box/old/box/e.txt");
        Assert.False(File.Exists(Path.Combine(folder, "box", "old", "box", "e.txt")));
        Assert.Empty(Files("/box/old/box"));
        s3.Remove("/boxes");
        Assert.False(File.Exists(Path.Combine(folder, "boxes", "c.txt")));
        Assert.Empty(Files("/box/docs/box"));
        Assert.True(s3.CreateFile("box/docs/box/f.txt", "f"u8.ToArray()));
        Assert.Equal("f", File.ReadAllText(Path.Combine(folder, "box", "docs", "box", "f.txt")));
        Assert.Equal(new[] { "/box/docs/box/f.txt" }, Files("/box/docs/box"));
    }

    [Fact]
    public void AnS3BucketInUsEast1IsListed()
    {
        CloudHost.Account("s3", "AKIAREGIONS");
        using (var client = new Amazon.S3.AmazonS3Client("AKIAREGIONS", CloudHost.S3Secret, Amazon.RegionEndpoint.USEast1))
        {
            // Made with no location, as us-east-1's buckets are: S3 reports their location empty.
            client.PutBucketAsync("virginia").Wait();
            client.PutObjectAsync(new Amazon.S3.Model.PutObjectRequest { BucketName = "virginia", Key = "a.txt", ContentBody = "a" }).Wait();
        }

        var files = AmazonSystem.Initialize("AKIAREGIONS", CloudHost.S3Secret).GetFiles("/virginia");

        Assert.Equal(new[] { "/virginia/a.txt" }, files.Select(file => file.File.FullName));
    }
}
