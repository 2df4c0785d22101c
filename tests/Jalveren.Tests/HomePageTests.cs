/*
 * Drives the home page against the real services, mostly by clicking its markup and reading the
 * table rows back. MakeTree builds one small folder tree, and ScanAsDrive registers that tree as a
 * local drive and scans it, so most tests start from a table whose top level is song.mp3 followed
 * by docs. RowNames reads each row's name for order checks. The last three tests skip rendering:
 * they call BookmarksService and NavigationService directly to pin the recent list's limit and the
 * rules for history and route trimming.
 */
using AngleSharp.Dom;
using Jalveren.Components;
using Jalveren.Components.AddNetworkDriveModal;
using Jalveren.Pages.Home;
using Jalveren.Pages.Important;
using Jalveren.Pages.Trash;

namespace Jalveren.Tests;

/// <summary>
/// The home page with the real services, and the NavigationService, BookmarksService and
/// AddNetworkDriveModal rules it rests on. One class, so the tests sharing bookmarks.dat and
/// settings.dat do not run at once.
/// </summary>
public class HomePageTests
{
    /// <summary>
    /// Scans run in the background, so waits on their rows are retried for up to this long.
    /// </summary>
    private static readonly TimeSpan ScanTime = TimeSpan.FromSeconds(20);

    /// <summary>
    /// The sizes fix the expected order: song.mp3 has 300 bytes and docs has 50 + 25 = 75, so
    /// song.mp3 comes first and the docs row reads "75 B".
    /// </summary>
    private static string MakeTree() => TestData.MakeFolder(("song.mp3", 300), ("docs/report.pdf", 50), ("docs/deep/notes.xyz", 25));

    /// <summary>
    /// Each row yields the text of its first cell that is not blank after trimming, so leading
    /// cells with no text are skipped; First throws if a row has no text at all.
    /// </summary>
    private static List<string> RowNames(IRenderedComponent<Home> page) =>
        page.FindAll(".columnContainer").Select(row => row.QuerySelectorAll(".column").Select(cell => cell.TextContent.Trim()).First(text => text != "")).ToList();

    /// <summary>
    /// Lists the folder as a local drive of 10000 bytes and scans it with its card's button.
    /// </summary>
    private static IRenderedComponent<Home> ScanAsDrive(AppTestContext context, string folder)
    {
        // The card starts from the folder's drive data, and the fields below replace its sizes.
        var drive = TestData.FolderDrive(folder);
        drive.DriveInfo = new DriveInfo(folder);
        // Fixed sizes let a later check tell this drive's result apart from a scan of the same
        // path as a folder; 1,000 busy plus 9,000 free make up the 10,000 total.
        drive.TotalSize = 10_000;
        drive.TotalFreeSize = 9_000;
        drive.TotalBusySize = 1_000;
        // The page renders its cards from this list, so the drive must be added before Render.
        context.Get<ScanningService>().GetDrives().Add(drive);
        var page = context.Render<Home>();
        // Single fails if the drive's name appears on more than one card.
        page.FindAll(".storageItem").Single(card => card.TextContent.Contains(drive.Name)).QuerySelector(".buttonDef").Click();
        // Returns only after the scan has finished and drawn its top level.
        page.WaitForAssertion(() => Assert.Equal(new[] { "song.mp3", "docs" }, RowNames(page)), ScanTime);
        TestData.Settle(page);
        return page;
    }

    [Fact]
    public void ScanOfADriveShowsItsFoldersAndFilesBySize()
    {
        using var context = new AppTestContext();
        var folder = MakeTree();

        var page = ScanAsDrive(context, folder);

        // Row 1 is docs, which holds report.pdf and deep/notes.xyz: 50 + 25 bytes.
        Assert.Contains("75 B", page.FindAll(".columnContainer")[1].TextContent);
        Assert.Equal(folder, context.Get<NavigationService>().DriveInfo.Path);
        // Only notes.xyz counts toward Other here, so that category holds exactly its 25 bytes.
        Assert.Equal(25, context.Get<ScanningService>().ScannedDataDrives[folder].TypesInfoData[FileTypesCategory.Other].Size);
        // A finished scan also adds the drive to the recent list.
        Assert.Contains(context.Get<BookmarksService>().GetRecentlyScanned(), recent => recent.Path == folder);
    }

    [Fact]
    public void RowsOfTheScannedTableAreMarkedImportantAndTrashedFromTheTable()
    {
        using var context = new AppTestContext();
        var folder = MakeTree();
        var page = ScanAsDrive(context, folder);
        var song = Path.Combine(folder, "song.mp3");
        var docs = Path.Combine(folder, "docs");

        // Ticking the docs row and pressing the row-action button marks every ticked row
        // important.
        page.FindAll(".columnContainer").Single(row => row.TextContent.Contains("docs")).QuerySelector(".checkbox").Click();
        page.Find(".rowActions button").Click();
        // The second item of the song row's menu trashes that single row.
        page.FindAll(".columnContainer").Single(row => row.TextContent.Contains("song.mp3")).QuerySelectorAll("li")[1].Click();

        Assert.Contains(context.Get<ImportantService>().ImportantData, item => item.Path == docs);
        // Pages rendered later in the same context share its services, so the Important page lists
        // what the home table marked.
        Assert.Contains(docs, context.Render<Important>().Markup);
        Assert.Contains(context.Get<TrashService>().TrashData, row => row.Path == song);
        // A trashed row stays in the table and gets a .deleted marker.
        Assert.NotNull(page.FindAll(".columnContainer").Single(row => row.TextContent.Contains("song.mp3")).QuerySelector(".deleted"));
        Assert.Contains(song, context.Render<Trash>().Markup);
    }

    [Fact]
    public async Task OpeningAFolderAddsAHistoryStepThatBackAndForwardRestore()
    {
        using var context = new AppTestContext();
        var page = ScanAsDrive(context, MakeTree());
        var navigation = context.Get<NavigationService>();

        // Opening a folder row pushes that folder onto the trail and redraws the table with its
        // contents.
        page.FindAll(".columnContainer").First(row => row.TextContent.Contains("docs")).Click();
        Assert.Equal("docs", navigation.ScannedDirectoryUnits.Single().Item1.DirectoryInfo.Name);
        Assert.Equal(new[] { "report.pdf", "deep" }, RowNames(page));

        // The history steps raise events that redraw the page, so they run on the renderer's
        // dispatcher.
        await page.InvokeAsync(navigation.TakeStepBack);
        // Stepping back to the drive's top level leaves the folder trail empty.
        Assert.Empty(navigation.ScannedDirectoryUnits);
        Assert.Equal(new[] { "song.mp3", "docs" }, RowNames(page));

        await page.InvokeAsync(navigation.TakeStepForward);
        Assert.Equal(new[] { "report.pdf", "deep" }, RowNames(page));

        // deep is drawn on docs' segment of the general bar; the mouse goes from docs onto it.
        page.FindAll(".columnContainer").First(row => row.TextContent.Contains("deep")).Click();
        page.Find("#generalBarSegment2").MouseOver();
        page.Find("#generalBarSegment2").MouseOut();
        page.Find("#generalBarSecondLevelSegment0").MouseOver();
        // The dropdown is the sibling that follows the segment, and it counts as shown once its
        // inline style no longer hides it.
        page.WaitForAssertion(() => Assert.DoesNotContain("display: none", page.Find("#generalBarSecondLevelSegment0 ~ .dropDownComponent").GetAttribute("style")));
    }

    [Fact]
    public async Task AFolderPickedWithTheButtonIsScannedInFolderMode()
    {
        using var context = new AppTestContext();
        var folder = MakeTree();
        var page = context.Render<Home>();

        // Calls the static entry point with the folder as the only picked path.
        await page.InvokeAsync(() => DirectoryButtonInput.ReturnDirectoryButtonPathAsync(new[] { folder }));

        page.WaitForAssertion(() => Assert.Equal(new[] { "song.mp3", "docs" }, RowNames(page)), ScanTime);
        var navigation = context.Get<NavigationService>();
        Assert.True(navigation.IsFolderMode);
        // In folder mode the picked folder itself is the first entry of the trail.
        Assert.Equal(folder, navigation.ScannedDirectoryUnits.Single().Item1.DirectoryInfo.FullName);
        Assert.Contains(context.Get<BookmarksService>().GetRecentlyScanned(), recent => recent.Path == folder && recent.IsFolder);
    }

    [Fact]
    public async Task AFolderAtADrivesOwnPathKeepsAResultOfItsOwn()
    {
        using var context = new AppTestContext();
        var folder = MakeTree();
        var page = ScanAsDrive(context, folder);
        var navigation = context.Get<NavigationService>();
        // A 500-byte file written after the drive scan makes a fresh scan differ from the drive's
        // stored result.
        File.WriteAllBytes(Path.Combine(folder, "new.bin"), new byte[500]);
        await page.InvokeAsync(navigation.GoToHomeRoute);

        await page.InvokeAsync(() => DirectoryButtonInput.ReturnDirectoryButtonPathAsync(new[] { folder }));

        // The folder is scanned, not shown the drive's older result.
        page.WaitForAssertion(() => Assert.Equal(new[] { "new.bin", "song.mp3", "docs" }, RowNames(page)), ScanTime);
        TestData.Settle(page);
        await page.InvokeAsync(navigation.GoToHomeRoute);
        // The gray button opens the drive's stored result without a new scan.
        page.Find(".storageItem .buttonGray").Click();

        // The drive card shows the drive's result, measured against the drive.
        page.WaitForAssertion(() => Assert.Equal(new[] { "song.mp3", "docs" }, RowNames(page)));
        // The 10,000 total set in ScanAsDrive shows that the result is measured against the drive,
        // not the folder.
        Assert.Equal(10_000, navigation.ScannedData.DriveInfoData.TotalSize);
    }

    [Fact]
    public void ARecentCardGivenAnotherDriveShowsThatDrivesSizes()
    {
        using var context = new AppTestContext();
        // Builds a recent card's data for the root path, with the given total and free sizes.
        RecentlyScannedData Recent(long total, long free) => new() { Path = "/", DriveInfoData = new DriveInfoData { Name = "/", Path = "/", TotalSize = total, TotalFreeSize = free } };
        var card = context.Render<StorageMinItem>(parameters => parameters.Add(c => c.RecentlyScannedData, Recent(2048, 1024)));

        // Rendering the same instance again with new parameters; the card must drop the sizes from
        // the first render.
        card.Render(parameters => parameters.Add(c => c.RecentlyScannedData, Recent(4096, 3072)));

        // 3072 free and 4096 total, divided by 1024, give "3 KB / 4 KB". The first parameters
        // would have read "1 KB / 2 KB".
        Assert.Equal("3 KB / 4 KB", card.Find(".storageSpaceInfoContainer .spaceInfoText").TextContent);
    }

    [Fact]
    public void TheBookmarkButtonOfARecentCardTogglesItsBookmark()
    {
        using var context = new AppTestContext();
        var folder = TestData.MakeFolder(("a.txt", 1));
        context.Get<BookmarksService>().AddRecentlyScanned(new RecentlyScannedData { Name = folder, Path = folder, IsFolder = true });
        var page = context.Render<Home>();
        IElement[] Cards() => page.FindAll(".storageMinItem").Where(card => card.TextContent.Contains(folder)).ToArray();

        // Bookmarking adds a second card for the same folder, and both cards show the active
        // state.
        Cards().Single().QuerySelector(".stateButton").Click();

        Assert.Equal(2, Cards().Length);
        Assert.All(Cards(), card => Assert.NotNull(card.QuerySelector(".stateButtonActive")));
        Assert.Contains(context.Get<BookmarksService>().GetBookmarks(), bookmark => bookmark.Path == folder);

        // Clicking the bookmark button on the second card removes the bookmark and leaves one
        // card.
        Cards()[1].QuerySelector(".stateButton").Click();

        Assert.Single(Cards());
        Assert.DoesNotContain(context.Get<BookmarksService>().GetBookmarks(), bookmark => bookmark.Path == folder);
    }

    [Fact]
    public async Task ANetworkShareIsAddedThroughItsServersShareListScannedKeptAcrossARestartEditedAndRemoved()
    {
        SambaShare.With(("added/song.mp3", 300), ("added/docs/report.pdf", 50));
        // The full name of the share is the address the card and the saved settings are keyed by.
        var name = "//127.0.0.1/" + SambaShare.Name;
        using (var context = new AppTestContext())
        {
            var page = context.Render<Home>();

            // No share in the address: the modal lists the server's shares to choose from.
            SambaShare.Submit(page, "//127.0.0.1");
            page.FindAll(".addDriveModalBody li").Single(share => share.TextContent == SambaShare.Name).Click();

            // Choosing a share closes the modal and saves the drive.
            Assert.Empty(page.FindComponents<AddNetworkDriveModal>());
            Assert.Contains(context.Get<SettingsService>().Settings.NetworkDrivesData, drive => drive.Name == name);
            SambaShare.Card(page, name).QuerySelector(".buttonDef").Click();
            // The added folder holds 300 + 50 bytes.
            page.WaitForAssertion(() => Assert.Contains("350 B", page.FindAll(".columnContainer").Single(row => row.TextContent.Contains("added")).TextContent), ScanTime);
            TestData.Settle(page);
        }

        // A second context, created after the first is disposed, must find the share in the saved
        // settings.
        using var restarted = new AppTestContext();
        var home = restarted.Render<Home>();
        SambaShare.Card(home, name).QuerySelector(".buttonDef").Click();
        home.WaitForAssertion(() => Assert.Contains("added", RowNames(home)), ScanTime);
        TestData.Settle(home);
        await home.InvokeAsync(restarted.Get<NavigationService>().GoToHomeRoute);

        // The edit and trash buttons are clicked through their parent elements.
        SambaShare.Card(home, name).QuerySelector(".stateButtonEdit").ParentElement.Click();
        // The edit modal opens with the share's address already filled in.
        Assert.Equal(name, home.Find("#ScanListModalValue").GetAttribute("value"));
        home.Find(".addNetworkDriveModalHeaderClose").Click();
        SambaShare.Card(home, name).QuerySelector(".stateButtonTrash").ParentElement.Click();

        // Removing the card also removes the saved drive.
        Assert.DoesNotContain(restarted.Get<SettingsService>().Settings.NetworkDrivesData, drive => drive.Name == name);
        Assert.Null(SambaShare.Card(home, name));
    }

    [Fact]
    public void AddNetworkDriveModalWantsAnAddressAndTheLoginWithItsPassword()
    {
        using var context = new AppTestContext();
        // Two rejected inputs: an empty form, and an address with a login but no password.
        foreach (var (address, login) in new[] { ("", ""), ("//127.0.0.1/share", "user") })
        {
            // A fresh modal for each case, so an error left by the first case cannot satisfy the
            // second.
            var modal = context.Render<AddNetworkDriveModal>(parameters => parameters.Add(m => m.IsOpen, true));
            modal.Find("#ScanListModalValue").Input(address);
            modal.Find("#Login").Input(login);
            modal.Find(".buttonDef").Click();
            Assert.NotNull(modal.Find(".errorLabel"));
        }
    }

    [Fact]
    public void RecentlyScannedKeepsTheFiveNewestFirstWithoutRepeats()
    {
        var bookmarks = new BookmarksService();
        // Calling MakeFolder with no files gives six distinct empty folders to use as paths.
        var folders = Enumerable.Range(0, 6).Select(_ => TestData.MakeFolder()).ToList();
        // Adding folders 0 to 5 in turn leaves 5, 4, 3, 2, 1: newest first, with folder 0 pushed
        // out past the limit of five.
        folders.ForEach(folder => bookmarks.AddRecentlyScanned(new RecentlyScannedData { Path = folder }));

        // Adding folder 2 again moves it to the front instead of listing it twice, giving 2, 5, 4,
        // 3, 1.
        bookmarks.AddRecentlyScanned(new RecentlyScannedData { Path = folders[2] });

        Assert.Equal(new[] { folders[2], folders[5], folders[4], folders[3], folders[1] }, bookmarks.GetRecentlyScanned().Select(recent => recent.Path));
    }

    [Fact]
    public void AddingAfterSteppingBackDropsTheForwardHistory()
    {
        var navigation = new NavigationService();
        var states = Enumerable.Range(0, 3).Select(_ => new ScanningState()).ToList();
        // Three states are pushed, and the current step ends on the last one.
        states.ForEach(navigation.AddScannedHistoryItem);
        ScanningState shown = null;
        navigation.HistoryScannedStep += state => shown = state;

        // Two steps back from the third state reach states[0].
        navigation.TakeStepBack();
        navigation.TakeStepBack();
        Assert.Same(states[0], shown);
        shown = null;
        // A step back from the first state raises nothing, so shown stays null.
        navigation.TakeStepBack();
        Assert.Null(shown);

        var added = new ScanningState();
        // Adding after stepping back drops states[1] and states[2], which were ahead of the
        // current step, then appends the new state as step 1.
        navigation.AddScannedHistoryItem(added);
        Assert.Equal(new[] { states[0], added }, navigation.HistoryScannedDirectoryUnits);
        Assert.Equal(1, navigation.CurrentScannedHistoryStep);
    }

    [Fact]
    public void GoScannedRouteChangeCutsTheTrailBeforeTheIndexAndRaisesTheFolder()
    {
        var navigation = new NavigationService();
        // Item2 of each tuple holds 0, 1 or 2.
        var folders = Enumerable.Range(0, 3).Select(color => Tuple.Create(new ScannedDirectoryUnit(), color)).ToList();
        navigation.ScannedDirectoryUnits.AddRange(folders);
        Tuple<ScannedDirectoryUnit, int> raised = null;
        navigation.ScannedRouteChange += folder => raised = folder;

        // Index 2 keeps only the first two entries and raises the tuple that was passed in.
        navigation.GoScannedRouteChange(folders[2], 2);
        Assert.Equal(folders.Take(2), navigation.ScannedDirectoryUnits);
        Assert.Same(folders[2], raised);

        // Index 0 empties the trail.
        navigation.GoScannedRouteChange(folders[0], 0);
        Assert.Empty(navigation.ScannedDirectoryUnits);
        Assert.Same(folders[0], raised);
    }
}
