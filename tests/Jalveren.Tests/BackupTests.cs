/*
 * Tests BackupService, which copies a folder of one drive into a new "backup-<source folder
 * name>-…" folder on another drive and records it in Backups. The first test drives it through the
 * Backup page; the rest call CreateBackup directly. Drives here are test folders added to
 * ScanningService's drive list, because CreateBackup resolves both drive names against that list.
 * Tree turns a folder into a sorted listing of paths and file bytes, so two trees are equal only
 * when both layout and content match.
 */
using Jalveren.Components;
using Jalveren.Pages.Backup;

namespace Jalveren.Tests;

public class BackupTests
{
    /// <summary>
    /// A BackupService whose ScanningService also lists the given folders as local drives.
    /// </summary>
    private static BackupService NewBackupService(params string[] folders)
    {
        // Built by hand rather than taken from AppTestContext, so each call gets its own
        // ScanningService and its own drive list.
        var scanning = new ScanningService(new NavigationService(), new SettingsService(), new FileTypesService());
        scanning.GetDrives().AddRange(folders.Select(TestData.FolderDrive));
        return new BackupService(scanning);
    }

    /// <summary>
    /// Lists every entry under root by its relative path: folders end in "/", and files get ":"
    /// plus their bytes in hex. For example, a folder "sub" holding four zero bytes in full.txt
    /// gives "sub/" and "sub/full.txt:00000000". Order sorts the entries so the result does not
    /// depend on the order the file system returns them.
    /// </summary>
    internal static IEnumerable<string> Tree(string root) => Directory
        .GetFileSystemEntries(root, "*", SearchOption.AllDirectories)
        .Select(p => Path.GetRelativePath(root, p) + (File.Exists(p) ? ":" + Convert.ToHexString(File.ReadAllBytes(p)) : "/"))
        .Order();

    [Fact]
    public void BacksAFolderUpIntoAFolderOfAnotherDriveThroughThePage()
    {
        using var context = new AppTestContext();
        var source = TestData.MakeFolder(("docs/a.txt", 3), ("docs/sub/b.txt", 5), ("other.txt", 7));
        var target = TestData.MakeFolder();
        context.Get<ScanningService>().GetDrives().AddRange(new[] { TestData.FolderDrive(source), TestData.FolderDrive(target) });
        var blocks = new List<bool>();
        // Records each RouteChangeBlock value. The test expects routes blocked (true) while the
        // backup runs and released (false) afterwards.
        context.Get<NavigationService>().RouteChangeBlock += blocks.Add;
        var page = context.Render<Backup>();

        page.Find(".backup-from-drive").Click();
        // The drive modal lists each folder drive under its folder's name, so the item is picked
        // by that name.
        page.FindAll(".selectDriveModalBody li").Single(li => li.TextContent == Path.GetFileName(source)).Click();
        // The directory callback runs through InvokeAsync so it runs on the renderer's dispatcher.
        // Only the "docs" subfolder is chosen as the source.
        page.InvokeAsync(() => page.FindComponent<DirectoryInput>().Instance.OnSelectDirectoryCallback.InvokeAsync(source + "/docs"));
        page.Find(".backup-to-drive").Click();
        page.FindAll(".selectDriveModalBody li").Single(li => li.TextContent == Path.GetFileName(target)).Click();
        page.InvokeAsync(() => page.FindComponent<DirectoryButtonInput>().Instance.OnSelectDirectoryCallback.InvokeAsync(target + "/into"));
        page.Find(".backup-start").Click();

        // Waits up to ten seconds for the history list to show the new backup.
        page.WaitForAssertion(() => Assert.Contains("backup-" + Path.GetFileName(source), page.Find(".backup-history").TextContent), TimeSpan.FromSeconds(10));
        page.WaitForElement(".backup-start");
        Assert.Equal(new[] { true, false }, blocks);
        // Only the docs subtree is copied, with its nested sub/b.txt, into the single new folder
        // made under target/into.
        Assert.Equal(Tree(source + "/docs"), Tree(Directory.GetDirectories(target + "/into").Single()));
    }

    [Fact]
    public void UnknownDriveNamesDoNothing()
    {
        var source = TestData.MakeFolder(("a.txt", 3));
        var target = TestData.MakeFolder();
        var service = NewBackupService(source, target);
        var count = service.Backups.Count;

        // One call has an unknown source drive and the other an unknown target drive. Neither call
        // may write to the target or add a record to Backups.
        service.CreateBackup("no such drive", Path.GetFileName(target), source, target, CancellationToken.None);
        service.CreateBackup(Path.GetFileName(source), "no such drive", source, target, CancellationToken.None);

        Assert.Empty(Directory.GetFileSystemEntries(target));
        Assert.Equal(count, service.Backups.Count);
    }

    [Fact]
    public void TheFolderTreeIsRebuiltUnderTheNewFolderAndRecorded()
    {
        var source = TestData.MakeFolder(("top.txt", 1), ("a/one.txt", 2), ("a/b/two.txt", 3), ("a/b/c/three.txt", 4), ("d/four.txt", 5));
        // "two" is three bytes, the same size MakeFolder gave the file, so the sizes still add up
        // to 1+2+3+4+5 = 15. The Tree comparison now also checks that the text itself was copied.
        File.WriteAllText(source + "/a/b/two.txt", "two");
        var target = TestData.MakeFolder();
        var service = NewBackupService(source, target);

        service.CreateBackup(Path.GetFileName(source), Path.GetFileName(target), source, target, CancellationToken.None);

        var copy = Directory.GetDirectories(target).Single();
        Assert.StartsWith("backup-" + Path.GetFileName(source) + "-", Path.GetFileName(copy));
        Assert.Equal(Tree(source), Tree(copy));
        // The folders counted are a, a/b, a/b/c and d, which makes 4. The root itself is not
        // counted.
        Assert.Equal((4, 5, 15L), (service.Folders, service.Files, service.TotalSize));
        // A fresh service still lists the backup under target + "/" + its folder name, so the
        // record outlives the instance that made it.
        Assert.Contains(NewBackupService().Backups, b => b.Name == target + "/" + Path.GetFileName(copy));
    }

    [Fact]
    public void AFileThatReadsAsNothingIsSkippedButStillAdvancesTheProgressTo100()
    {
        var source = TestData.MakeFolder(("empty.txt", 0), ("sub/full.txt", 4), ("sub/empty.txt", 0));
        var target = TestData.MakeFolder();
        var service = NewBackupService(source, target);

        service.CreateBackup(Path.GetFileName(source), Path.GetFileName(target), source, target, CancellationToken.None);

        // Checked to six decimal places: the skipped empty files still count towards progress.
        Assert.Equal(100, service.Progress, 6);
        // Both zero-byte files, top-level and nested, are left out. Only sub/full.txt and its
        // folder are copied.
        Assert.Equal(new[] { "sub/", "sub/full.txt:00000000" }, Tree(Directory.GetDirectories(target).Single()));
    }
}
