using LargeFilesPage = Jalveren.Pages.LargeFiles.LargeFiles;

namespace Jalveren.Tests;

public class LargeFilesPageTests
{
    [Fact]
    public void ScansAnUnscannedDriveAndListsItsFilesLargestFirst()
    {
        using var context = new AppTestContext();
        var folder = TestData.MakeFolder(("song.mp3", 3000), ("docs/report.pdf", 70000), ("docs/deep/notes.txt", 1200), ("x.xyz", 20));
        var drive = TestData.FolderDrive(folder);
        drive.DriveInfo = new DriveInfo(folder);
        drive.TotalBusySize = 74220;
        var scanning = context.Get<ScanningService>();
        scanning.GetDrives().Add(drive);
        var navigation = context.Get<NavigationService>();
        var blocks = new List<bool>();
        navigation.RouteChangeBlock += blocks.Add;

        var page = context.Render<LargeFilesPage>();
        page.FindAll(".storageItem").Single(card => card.TextContent.Contains(drive.Name)).QuerySelector("button").Click();

        page.WaitForAssertion(() => Assert.Equal(4, page.FindAll(".columnContainer").Count), TimeSpan.FromSeconds(10));
        var rows = page.FindAll(".columnContainer").Select(row => row.QuerySelectorAll(".column").Select(c => c.TextContent).ToList()).ToList();
        Assert.Equal(new[] { "report.pdf", "song.mp3", "notes.txt", "x.xyz" }, rows.Select(row => row[1]));
        Assert.Equal(new[] { "68.4 KB", "2.9 KB", "1.2 KB", "20 B" }, rows.Select(row => row[2]));
        Assert.Equal(Path.Combine(folder, "docs", "report.pdf"), rows[0][4]);
        Assert.Equal("icons/fileTypes/document.svg", page.Find(".columnContainer img").GetAttribute("src"));
        Assert.Equal(drive.Name, navigation.LargeFileActiveDiskName);
        Assert.Equal(new[] { true, false }, blocks);
        Assert.True(scanning.ScannedDataDrives.ContainsKey(folder));

        // What Header's first crumb does.
        navigation.SetLargeFileActiveDiskName("");
        page.WaitForAssertion(() => Assert.Empty(page.FindAll(".columnContainer")));
        Assert.NotNull(page.FindAll(".storageItem").Single(card => card.TextContent.Contains(drive.Name)).QuerySelector(".buttonGray"));
    }
}
