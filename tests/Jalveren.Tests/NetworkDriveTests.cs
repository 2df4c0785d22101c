using Jalveren.Pages.Home;
using Jalveren.Pages.Trash;

namespace Jalveren.Tests;

/// <summary>
/// The jobs on a network drive: a folder of the run's samba share, added with the home page's
/// modal (its address typed whole, so no share list shows) and mounted through stubs/smb-mount.
/// Every test has a folder of its own.
/// </summary>
public class NetworkDriveTests
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

    /// <summary>Adds the share's folder, holding the files, and returns the page and the card's name.</summary>
    private static (IRenderedComponent<Home> Page, string Name) Added(AppTestContext context, string folder, params (string Path, int Size)[] files)
    {
        SambaShare.With(files.Select(file => (folder + "/" + file.Path, file.Size)).ToArray());
        var page = context.Render<Home>();
        var name = $"//127.0.0.1/{SambaShare.Name}/{folder}";
        SambaShare.Submit(page, name);
        Assert.NotNull(SambaShare.Card(page, name));
        return (page, name);
    }

    [Fact]
    public void ARefusedLoginMountsNothingAndSaysSo()
    {
        using var context = new AppTestContext();
        var saved = context.Get<SettingsService>().Settings.NetworkDrivesData.Count;
        var mounts = File.ReadAllLines("/proc/mounts").Length;
        var page = context.Render<Home>();

        SambaShare.Submit(page, $"//127.0.0.1/{SambaShare.Name}", "wrong-secret");

        Assert.NotNull(page.Find(".addNetworkDriveModal .errorLabel"));
        Assert.Equal(saved, context.Get<SettingsService>().Settings.NetworkDrivesData.Count);
        Assert.Equal(mounts, File.ReadAllLines("/proc/mounts").Length);
    }

    [Fact]
    public void AFileTrashedAndRemovedForGoodLeavesItsFolderOnTheShare()
    {
        using var context = new AppTestContext();
        var (page, name) = Added(context, "trash", ("gone.txt", 5), ("kept.txt", 7));
        var folder = Path.Combine(SambaShare.Folder, "trash");
        SambaShare.Card(page, name).QuerySelector(".buttonDef").Click();
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll(".columnContainer").Count), Wait);
        TestData.Settle(page);

        page.FindAll(".columnContainer").Single(row => row.TextContent.Contains("gone.txt")).QuerySelectorAll("li")[1].Click();
        var trash = context.Render<Trash>();
        trash.FindAll(".columnContainer").Single(row => row.TextContent.Contains("gone.txt")).QuerySelectorAll("li")[1].Click();

        // `gio trash` moves it to the trash folder of the mounted share.
        SpinWait.SpinUntil(() => !File.Exists(Path.Combine(folder, "gone.txt")), Wait);
        Assert.Equal(new[] { "kept.txt" }, Directory.GetFiles(folder).Select(Path.GetFileName));
        Assert.True(File.Exists(Path.Combine(folder, ".Trash-0", "files", "gone.txt")));
    }

    [Fact]
    public void AShareIsBackedUpToAFolderAndAFolderIntoTheShare()
    {
        using var context = new AppTestContext();
        var (_, name) = Added(context, "backup", ("music/song.mp3", 300), ("notes.txt", 20));
        var share = Path.Combine(SambaShare.Folder, "backup");
        var local = Path.Combine(TestData.MakeFolder(("Photos/a.jpg", 40), ("Photos/trip/b.jpg", 60)), "Photos");
        context.Get<ScanningService>().GetDrives().Add(TestData.FolderDrive(local));
        var photos = BackupTests.Tree(local).ToList();
        var backup = context.Get<BackupService>();

        backup.CreateBackup("Photos", name, local, null, CancellationToken.None);
        backup.CreateBackup(name, "Photos", null, local, CancellationToken.None);

        // Written through the mount, the files reach the share once rclone has written them back.
        var intoShare = Directory.GetDirectories(share, "backup-Photos-*").Single();
        SpinWait.SpinUntil(() => BackupTests.Tree(intoShare).SequenceEqual(photos), Wait);
        Assert.Equal(photos, BackupTests.Tree(intoShare));
        // The share's own files, and the backup just made into it.
        var fromShare = Directory.GetDirectories(local, "backup-127.0.0.1" + SambaShare.Name + "backup-*").Single();
        Assert.Equal(BackupTests.Tree(share), BackupTests.Tree(fromShare));
    }

    [Fact]
    public void AFolderIsBackedUpIntoAChosenFolderOfTheShare()
    {
        using var context = new AppTestContext();
        var (_, name) = Added(context, "chosen", ("Docs/old.txt", 10));
        var local = Path.Combine(TestData.MakeFolder(("Photos/a.jpg", 40)), "Photos");
        context.Get<ScanningService>().GetDrives().Add(TestData.FolderDrive(local));
        var mounted = context.Get<ScanningService>().GetNetworkDrives().Single(drive => drive.Name == name).Path;
        var photos = BackupTests.Tree(local).ToList();

        // The folder dialog gives the chosen folder as a full path under the mount.
        context.Get<BackupService>().CreateBackup("Photos", name, local, mounted + "/Docs", CancellationToken.None);

        var intoDocs = Directory.GetDirectories(Path.Combine(SambaShare.Folder, "chosen", "Docs"), "backup-Photos-*").Single();
        SpinWait.SpinUntil(() => BackupTests.Tree(intoDocs).SequenceEqual(photos), Wait);
        Assert.Equal(photos, BackupTests.Tree(intoDocs));
    }
}
