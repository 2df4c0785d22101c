/*
 * Drives the large-files page: picking a drive's card scans it if needed, then lists every file of
 * the drive largest first. The first test checks ordering, sizes, paths, icons, the route lock
 * taken during the scan, and the return to the cards. The second scans two folders that share a
 * name and checks that each card shows its own files.
 */
using Jalveren.Components;
using LargeFilesPage = Jalveren.Pages.LargeFiles.LargeFiles;

namespace Jalveren.Tests;

public class LargeFilesPageTests
{
    [Fact]
    public void ScansAnUnscannedDriveAndListsItsFilesLargestFirst()
    {
        using var context = new AppTestContext();
        // Sizes 70000, 3000, 1200 and 20 bytes, which sum to the 74220 busy bytes set below.
        var folder = TestData.MakeFolder(("song.mp3", 3000), ("docs/report.pdf", 70000), ("docs/deep/notes.txt", 1200), ("x.xyz", 20));
        var drive = TestData.FolderDrive(folder);
        drive.DriveInfo = new DriveInfo(folder);
        drive.TotalBusySize = 74220;
        var scanning = context.Get<ScanningService>();
        scanning.GetDrives().Add(drive);
        var navigation = context.Get<NavigationService>();
        var blocks = new List<bool>();
        // Records each value the route lock takes.
        navigation.RouteChangeBlock += blocks.Add;

        var page = context.Render<LargeFilesPage>();
        page.FindAll(".storageItem").Single(card => card.TextContent.Contains(drive.Name)).QuerySelector("button").Click();

        page.WaitForAssertion(() => Assert.Equal(4, page.FindAll(".columnContainer").Count), TimeSpan.FromSeconds(10));
        var rows = page.FindAll(".columnContainer").Select(row => row.QuerySelectorAll(".column").Select(c => c.TextContent).ToList()).ToList();
        // Column 1 holds the name, column 2 the size and column 4 the full path.
        Assert.Equal(new[] { "report.pdf", "song.mp3", "notes.txt", "x.xyz" }, rows.Select(row => row[1]));
        // 70000 / 1024 = 68.36 shows as "68.4 KB", 3000 / 1024 = 2.93 as "2.9 KB" and 1200 / 1024
        // = 1.17 as "1.2 KB"; below 1024 bytes the size stays in bytes.
        Assert.Equal(new[] { "68.4 KB", "2.9 KB", "1.2 KB", "20 B" }, rows.Select(row => row[2]));
        Assert.Equal(Path.Combine(folder, "docs", "report.pdf"), rows[0][4]);
        Assert.Equal("icons/fileTypes/document.svg", page.Find(".columnContainer img").GetAttribute("src"));
        Assert.Equal(drive.Name, navigation.LargeFileActiveDiskName);
        // Routes are locked while the scan runs and released when it ends.
        Assert.Equal(new[] { true, false }, blocks);
        Assert.True(scanning.ScannedDataDrives.ContainsKey(folder));

        // What Header's first crumb does.
        navigation.SetLargeFileActiveDiskName("");
        page.WaitForAssertion(() => Assert.Empty(page.FindAll(".columnContainer")));
        // Once scanned, the drive's card shows the gray button for its stored result.
        Assert.NotNull(page.FindAll(".storageItem").Single(card => card.TextContent.Contains(drive.Name)).QuerySelector(".buttonGray"));
    }

    [Fact]
    public async Task TwoScannedFoldersOfOneNameShowTheirOwnFiles()
    {
        using var context = new AppTestContext();
        var root = TestData.MakeFolder(("a/docs/one.txt", 10), ("b/docs/two.txt", 20));
        var navigation = context.Get<NavigationService>();
        // As the pages do before a folder's scan: its progress is counted in folder mode.
        navigation.IsFolderMode = true;
        foreach (var name in new[] { "a", "b" })
        {
            // Both folders are named docs, so their cards can only be told apart by full path.
            await ScanRunner.ScanDrive(context.Get<ScanningService>(), navigation, TestData.FolderDrive(Path.Combine(root, name, "docs")), true, () => { });
        }
        var page = context.Render<LargeFilesPage>();

        foreach (var (name, file) in new[] { ("a", "one.txt"), ("b", "two.txt") })
        {
            // Cards are picked by the path of their recent entry, because the shown names match.
            page.FindComponents<StorageMinItem>().Single(card => card.Instance.RecentlyScannedData.Path == Path.Combine(root, name, "docs")).Find(".roundButtonEye").Click();
            page.WaitForAssertion(() => Assert.Equal(file, page.Find(".columnContainer").QuerySelectorAll(".column")[1].TextContent));
            // What Header's first crumb does.
            await page.InvokeAsync(() => navigation.SetLargeFileActiveDiskName(""));
        }
    }
}
