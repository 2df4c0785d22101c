using AngleSharp.Dom;
using Microsoft.AspNetCore.Components;
using Jalveren.Pages.Home;
using Jalveren.Pages.Trash;
using BackupPage = Jalveren.Pages.Backup.Backup;
using LargeFilesPage = Jalveren.Pages.LargeFiles.LargeFiles;

namespace Jalveren.Tests;

/// <summary>
/// Gmail and Google Photos accounts through each job that takes a drive, added with the home page
/// against the providers' stand-in. A file "m1/a.jpg" is the attachment a.jpg of the message m1
/// (gmail/m1/ in the account's folder there), or a photo a.jpg of the library (photos/m1/). Every
/// test has an account of its own, as settings.dat is shared by the tests of a run.
/// </summary>
public class GmailPhotosTests
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

    private static string Name(NetworkDriveDataType type, string account) => (type == NetworkDriveDataType.Gmail ? "gmail:" : "gphotos:") + account;

    /// <summary>Adds the account holding the files and returns the home page showing its card.</summary>
    private static IRenderedComponent<Home> Added(AppTestContext context, NetworkDriveDataType type, string account, params (string Path, string Text)[] files)
    {
        var folder = type == NetworkDriveDataType.Gmail ? "gmail/" : "photos/";
        CloudHost.Account("google", account, files.Select(file => (folder + file.Path, file.Text)).ToArray());
        return CloudHost.AddGoogleAccount(context, type, account, Name(type, account));
    }

    private static IElement Card(IRenderedComponent<Home> page, string name) =>
        page.FindAll(".storageItem").Single(card => card.TextContent.Contains(name));

    /// <summary>Adds the account and scans its card.</summary>
    private static IRenderedComponent<Home> Scanned(AppTestContext context, NetworkDriveDataType type, string account, params (string, string)[] files)
    {
        var page = Added(context, type, account, files);
        Card(page, Name(type, account)).QuerySelector(".buttonDef").Click();
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll(".columnContainer")), Wait);
        TestData.Settle(page);
        return page;
    }

    private static List<string> Column<T>(IRenderedComponent<T> page, int column) where T : IComponent =>
        page.FindAll(".columnContainer").Select(row => row.QuerySelectorAll(".column")[column].TextContent.Trim()).ToList();

    private static void ClickRowMenu<T>(IRenderedComponent<T> page, string name, int item) where T : IComponent =>
        page.FindAll(".columnContainer").Single(row => row.TextContent.Contains(name)).QuerySelectorAll("li")[item].Click();

    /// <summary>A button of the page's open modals, by its label's key.</summary>
    private static void ClickButton<T>(IRenderedComponent<T> page, string label) where T : IComponent =>
        page.FindAll(".modal button").Single(button => button.TextContent == TranslateService.GetTranslate(label)).Click();

    [Theory]
    [InlineData(NetworkDriveDataType.Gmail, "gmail-")]
    [InlineData(NetworkDriveDataType.GooglePhotos, "gphotos-")]
    public void AnAccountIsAddedKeptAcrossARestartAndRemoved(NetworkDriveDataType type, string folder)
    {
        var name = Name(type, type + "-card@example.com");
        string checksum;
        using (var context = new AppTestContext())
        {
            var page = Added(context, type, type + "-card@example.com", ("m1/a.jpg", "a"));
            var saved = context.Get<SettingsService>().Settings.NetworkDrivesData.Single(drive => drive.Name == name);
            Assert.Equal(type, saved.Type);
            Assert.StartsWith(folder, saved.Folder);
            Assert.Empty(page.FindAll(".addGoogleDriveModal"));
            checksum = context.Get<ScanningService>().GetNetworkDrives().Single(drive => drive.Name == name).DriveSystem.GetFiles(name).Single().File.Checksum;
            Assert.NotNull(checksum);
        }

        // The stored token is used: a consent page would be refused. The listing saved by the
        // first run is reused with its checksums.
        CloudHost.SignIn("deny");
        using var restarted = new AppTestContext();
        var home = restarted.Render<Home>();
        var file = restarted.Get<ScanningService>().GetNetworkDrives().Single(drive => drive.Name == name).DriveSystem.GetFiles(name).Single().File;
        Assert.Equal(("a.jpg", checksum), (file.Name, file.Checksum));

        Card(home, name).QuerySelector(".stateButtonTrash").ParentElement.Click();

        Assert.DoesNotContain(restarted.Get<SettingsService>().Settings.NetworkDrivesData, drive => drive.Name == name);
        Assert.DoesNotContain(name, home.Markup);
    }

    /// <summary>
    /// Equal names of two messages or photos are told apart: a later one is "a(2).jpg". A name's
    /// type is the text after its last dot; a name without a dot is listed too.
    /// </summary>
    [Theory]
    [InlineData(NetworkDriveDataType.Gmail)]
    [InlineData(NetworkDriveDataType.GooglePhotos)]
    public void TheScanShowsTheAttachmentsOrPhotosWithTheirSizes(NetworkDriveDataType type)
    {
        using var context = new AppTestContext();
        var page = Scanned(context, type, type + "-scan@example.com", ("m1/a.jpg", new string('a', 50)), ("m2/a.jpg", new string('c', 300)), ("m2/b.png", "seven.."), ("m3/shot.v2.png", "xx"), ("m3/README", "r"));

        Assert.Equal(new[] { "300 B", "50 B", "7 B", "2 B", "1 B" }, Column(page, 2));
        Assert.Equal(new[] { "README", "a(2).jpg", "a.jpg", "b.png", "shot.v2.png" }, Column(page, 1).Order(StringComparer.Ordinal));
        Assert.Equal(359, context.Get<ScanningService>().ScannedDataDrives[Name(type, type + "-scan@example.com")].TypesInfoData[FileTypesCategory.Images].Size);
    }

    [Theory]
    [InlineData(NetworkDriveDataType.Gmail)]
    [InlineData(NetworkDriveDataType.GooglePhotos)]
    public void LargeFilesListsTheAccountsFilesLargestFirst(NetworkDriveDataType type)
    {
        using var context = new AppTestContext();
        Added(context, type, type + "-large@example.com", ("m1/small.txt", "12"), ("m1/big.pdf", new string('b', 5000)), ("m2/mid.mp3", new string('m', 700)));

        var page = context.Render<LargeFilesPage>();
        page.FindAll(".storageItem").Single(card => card.TextContent.Contains(Name(type, type + "-large@example.com"))).QuerySelector("button").Click();

        page.WaitForAssertion(() => Assert.Equal(new[] { "big.pdf", "mid.mp3", "small.txt" }, Column(page, 1)), Wait);
    }

    [Theory]
    [InlineData(NetworkDriveDataType.Gmail)]
    [InlineData(NetworkDriveDataType.GooglePhotos)]
    public void DuplicatesAreFoundInTheAccountByTheirChecksums(NetworkDriveDataType type)
    {
        using var context = new AppTestContext();
        Added(context, type, type + "-dupes@example.com", ("m1/a.jpg", "same"), ("m2/b.jpg", "same"), ("m2/c.jpg", "diff"));
        var duplicates = context.Get<DuplicatesService>();
        duplicates.AddToList(type + " dupes", Name(type, type + "-dupes@example.com"));

        var groups = duplicates.GetDuplicates(type + " dupes", true, CancellationToken.None);

        Assert.Equal(new[] { "a.jpg", "b.jpg" }, groups.Single().Value.Select(item => item.Path).Order());
    }

    /// <summary>The account is offered as a source only: the To list leaves it out.</summary>
    [Theory]
    [InlineData(NetworkDriveDataType.Gmail)]
    [InlineData(NetworkDriveDataType.GooglePhotos)]
    public void TheAccountIsBackedUpToALocalFolderWithTheSameBytes(NetworkDriveDataType type)
    {
        using var context = new AppTestContext();
        var name = Name(type, type + "-backup@example.com");
        Added(context, type, type + "-backup@example.com", ("m1/a.bin", "bytes of a"), ("m2/b.png", "b"));
        var local = TestData.MakeFolder();
        context.Get<ScanningService>().GetDrives().Add(TestData.FolderDrive(local));

        var page = context.Render<BackupPage>();
        page.Find(".backup-from-drive").Click();
        Assert.Contains(page.FindAll(".selectDriveModalBody li"), li => li.TextContent == name);
        page.FindAll(".selectDriveModalBody li").Single(li => li.TextContent == name).Click();
        page.Find(".backup-to-drive").Click();
        Assert.DoesNotContain(page.FindAll(".selectDriveModalBody li"), li => li.TextContent == name);

        context.Get<BackupService>().CreateBackup(name, Path.GetFileName(local), null, local, CancellationToken.None);

        var backup = Directory.GetDirectories(local, "backup-*").Single();
        Assert.Equal("bytes of a", File.ReadAllText(Path.Combine(backup, "a.bin")));
        Assert.Equal("b", File.ReadAllText(Path.Combine(backup, "b.png")));
    }

    /// <summary>
    /// An attachment goes to the trash and is removed for good through GmailTrashModal, which names
    /// the message's other attachments: they go with it, as Gmail trashes the whole message.
    /// </summary>
    [Fact]
    public void RemovingAnAttachmentForGoodMovesItsMessageToTheTrash()
    {
        using var context = new AppTestContext();
        var page = Scanned(context, NetworkDriveDataType.Gmail, "gmail-trash@example.com", ("m1/a.pdf", "aaa"), ("m1/b.txt", "bb"), ("m2/c.txt", "c"));
        var mail = Path.Combine(CloudHost.Store, "google", "gmail-trash@example.com", "gmail");

        ClickRowMenu(page, "a.pdf", 1);
        Assert.Equal(new[] { "b.txt" }, page.FindAll(".gmailTrashModalBodyAttachments li > span").Select(name => name.TextContent));
        page.Find(".gmailTrashModalFooter button:last-child").Click();
        var trash = context.Render<Trash>();
        ClickRowMenu(trash, "a.pdf", 1);
        trash.Find(".gmailTrashModalFooter button:last-child").Click();

        Assert.Equal(new[] { "a.pdf", "b.txt" }, Directory.GetFiles(Path.Combine(mail, "..", "trash", "gmail", "m1")).Select(Path.GetFileName).Order());
        Assert.False(Directory.Exists(Path.Combine(mail, "m1")));
        Assert.True(File.Exists(Path.Combine(mail, "m2", "c.txt")));
        Assert.Empty(context.Get<TrashService>().TrashData);
    }

    /// <summary>The modal's eye button writes the attachment into the account's folder and shows it.</summary>
    [Fact]
    public void GmailTrashModalShowsAnAttachmentInTheAccountsFolder()
    {
        using var context = new AppTestContext();
        var page = Scanned(context, NetworkDriveDataType.Gmail, "gmail-show@example.com", ("m1/a.pdf", "aaa"), ("m1/b.txt", "bb"));
        var folder = context.Get<SettingsService>().Settings.NetworkDrivesData.Single(drive => drive.Name == "gmail:gmail-show@example.com").Folder;

        ClickRowMenu(page, "a.pdf", 1);
        page.Find(".gmailTrashModalBodyAttachments .roundButtonEye").Click();

        var files = Path.Combine(TestData.DataHome, "Jalveren", folder, "Files");
        Assert.Equal("bb", File.ReadAllText(Path.Combine(files, "m1-b.txt")));
        ElectronHost.WaitFor("[shell.openPath] " + files);
    }

    /// <summary>
    /// A photo cannot be deleted through the API: the Google Photos modal opens its page outside,
    /// and a photo removed for good from the trash (here one marked important, which the important
    /// modal lets through) is added to the album "Jalveren Trash".
    /// </summary>
    [Fact]
    public void APhotoIsOpenedOutsideAndRemovedForGoodIntoTheJalverenTrashAlbum()
    {
        using var context = new AppTestContext();
        var page = Scanned(context, NetworkDriveDataType.GooglePhotos, "photos-trash@example.com", ("a.jpg", "a"), ("b.jpg", "bb"));
        var album = Path.Combine(CloudHost.Store, "google", "photos-trash@example.com", "albums", "Jalveren Trash");

        ClickRowMenu(page, "a.jpg", 1);
        ClickButton(page, "googlePhotosTrashModalAccept");
        var id = Convert.ToBase64String("a.jpg"u8.ToArray()).TrimEnd('=');
        ElectronHost.WaitFor("[shell.openExternal] https://photos.google.com/lr/photo/" + id);
        Assert.Empty(page.FindAll(".modal"));

        ClickRowMenu(page, "b.jpg", 0);
        ClickRowMenu(page, "b.jpg", 1);
        page.FindAll(".modal").Single(modal => modal.TextContent.Contains(TranslateService.GetTranslate("googlePhotosTrashModalTitle"))).QuerySelector("button.gray").Click();
        ClickButton(page, "trashModalRemoveAll");
        var trash = context.Render<Trash>();
        ClickRowMenu(trash, "b.jpg", 1);
        ClickButton(trash, "trashModalRemoveAll");

        SpinWait.SpinUntil(() => File.Exists(Path.Combine(album, "b.jpg")), Wait);
        Assert.Equal("bb", File.ReadAllText(Path.Combine(album, "b.jpg")));
        Assert.False(File.Exists(Path.Combine(album, "a.jpg")));
    }
}
