/*
 * Tests the scanning service on real folders made by TestData.MakeFolder, and the LargeFiles list
 * on its own. Each scan builds a new ScanningService in folder mode over a FolderDrive. It then
 * checks the scan's result: the files at the root, each folder's sizes, the totals for each file
 * type and the list of large files. The hidden-files test keeps one SettingsService and changes
 * its flags between its two scans.
 */
namespace Jalveren.Tests;

public class ScanningTests
{
    /// <summary>
    /// When no settings are passed, a new SettingsService is used, so a test that needs particular
    /// flags must pass its own.
    /// </summary>
    private static ScanningService NewScanningService(NavigationService navigation, SettingsService settings = null)
        => new ScanningService(navigation, settings ?? new SettingsService(), new FileTypesService());

    [Fact]
    public async Task ScanOfAFolderSumsSizesAndGroupsFilesByType()
    {
        // Worked numbers: docs totals 50 + 25 + 7 = 82, and its FilesSize counts only report.pdf
        // (50) because the others sit in docs/deep; Audio is 300 + 200 = 500 over 2 files;
        // Documents is pdf plus txt, 75; .xyz falls to Other, 7.
        var folder = TestData.MakeFolder(("song.mp3", 300), ("music/a.wav", 200), ("docs/report.pdf", 50),
            ("docs/deep/notes.txt", 25), ("docs/deep/unknown.xyz", 7));
        var navigation = new NavigationService { IsFolderMode = true };

        var scanned = await NewScanningService(navigation).StartScanning(TestData.FolderDrive(folder), CancellationToken.None);

        // Only song.mp3 lies directly in the folder; the other files are reached through
        // Directories.
        Assert.Equal(new[] { "song.mp3" }, scanned.Files.Select(f => f.File.Name));
        var docs = scanned.Directories.Single(d => d.DirectoryInfo.Name == "docs");
        Assert.Equal(82, docs.TotalSize);
        Assert.Equal(50, docs.FilesSize);
        Assert.Equal(200, scanned.Directories.Single(d => d.DirectoryInfo.Name == "music").TotalSize);
        Assert.Equal(500, scanned.TypesInfoData[FileTypesCategory.Audio].Size);
        Assert.Equal(2, scanned.TypesInfoData[FileTypesCategory.Audio].CountFiles);
        Assert.Equal(75, scanned.TypesInfoData[FileTypesCategory.Documents].Size);
        Assert.Equal(7, scanned.TypesInfoData[FileTypesCategory.Other].Size);
        // All five files fit, listed smallest first.
        Assert.Equal(new long[] { 7, 25, 50, 200, 300 }, scanned.LargeFiles.Files.Select(f => f.File.Length));
    }

    [Fact]
    public async Task HiddenFilesAndFoldersAreSkippedWhenTheSettingsSaySo()
    {
        // With both flags off, .hidden.txt, the .secret folder and open/.h.txt are skipped, which
        // leaves open with a total of 0. With both on, all four .txt files count: 10 + 20 + 40 +
        // 80 = 150 in Documents.
        var folder = TestData.MakeFolder((".hidden.txt", 10), ("shown.txt", 20), (".secret/inner.txt", 40), ("open/.h.txt", 80));
        var settings = new SettingsService();
        settings.Settings.IsShowHiddenFiles = false;
        settings.Settings.IsShowHiddenFolders = false;

        var scanned = await NewScanningService(new NavigationService { IsFolderMode = true }, settings)
            .StartScanning(TestData.FolderDrive(folder), CancellationToken.None);

        Assert.Equal(new[] { "shown.txt" }, scanned.Files.Select(f => f.File.Name));
        Assert.Equal(new[] { "open" }, scanned.Directories.Select(d => d.DirectoryInfo.Name));
        Assert.Equal(0, scanned.Directories[0].TotalSize);

        settings.Settings.IsShowHiddenFiles = true;
        settings.Settings.IsShowHiddenFolders = true;
        scanned = await NewScanningService(new NavigationService { IsFolderMode = true }, settings)
            .StartScanning(TestData.FolderDrive(folder), CancellationToken.None);
        Assert.Equal(150, scanned.TypesInfoData[FileTypesCategory.Documents].Size);
    }

    [Fact]
    public void LargeFilesKeepsTheLargest500SmallestFirst()
    {
        var largeFiles = new LargeFiles();
        // Of 600 sizes, the 100 smallest drop out, so the list runs from 101 up to 600.
        for (var size = 1; size <= 600; size++)
        {
            largeFiles.AddFile(new ScannedFileUnit { File = new FileInfoData { Length = size } });
        }

        Assert.Equal(500, largeFiles.Files.Count);
        Assert.Equal(101, largeFiles.Files[0].File.Length);
        Assert.Equal(600, largeFiles.Files[^1].File.Length);
    }
}
