/*
 * Tests DuplicatesService: named lists of paths (ScanList), saved across instances, whose files
 * are grouped by identical content. The grouping is checked through the Duplicates page and by
 * direct calls. Write makes files of one repeated byte, so the test controls both size and
 * content. GetDuplicates with false serves a cached result once a list has been scanned, and with
 * true scans again. Every title holds a Guid so lists saved by other runs cannot clash.
 */
using Jalveren.Pages.Duplicates;

namespace Jalveren.Tests;

public class DuplicatesTests
{
    /// <summary>
    /// Writes size copies of value to folder/name, creating any missing parent folders, and returns
    /// the full path.
    /// </summary>
    private static string Write(string folder, string name, byte value, int size)
    {
        var path = Path.Combine(folder, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, Enumerable.Repeat(value, size).ToArray());
        return path;
    }

    private static DuplicatesService NewService() =>
        new(new FileTypesService(), new ScanningService(new NavigationService(), new SettingsService(), new FileTypesService()));

    /// <summary>
    /// Adds a list on the page, the folder to it, and finds its duplicates: two groups.
    /// </summary>
    private static IRenderedComponent<Duplicates> FindTwoGroups(AppTestContext context, string title, string folder)
    {
        // Adds the list on the page and the folder through the service. It then clicks the button
        // labelled with the translated "duplicatesFind" and waits up to ten seconds for exactly
        // two group rows.
        var page = context.Render<Duplicates>();
        page.Find(".duplicates-list-title input").Input(title);
        page.Find(".duplicates-list-title button").Click();
        context.Get<DuplicatesService>().AddToList(title, folder);
        page.FindAll("button").Single(button => button.TextContent == TranslateService.GetTranslate("duplicatesFind")).Click();
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll(".columnContainer").Count), TimeSpan.FromSeconds(10));
        TestData.Settle(page);
        return page;
    }

    [Fact]
    public void FindsTheTwoGroupsOfAListedFolderThroughThePage()
    {
        using var context = new AppTestContext();
        // The two empty files have equal content but must form no group. other.bin matches group a
        // in size but not in byte, so it stays out as well.
        var folder = TestData.MakeFolder(("empty1.txt", 0), ("empty2.txt", 0));
        var a = new[] { Write(folder, "a1.bin", 1, 1000), Write(folder, "sub/a2.bin", 1, 1000) };
        var b = new[] { Write(folder, "b1.mp3", 2, 3000), Write(folder, "sub/deep/b2.mp3", 2, 3000) };
        Write(folder, "other.bin", 3, 1000);
        // Makes b2 the oldest file of its group, which decides what checking the group selects
        // further down.
        File.SetLastWriteTime(b[1], new DateTime(2020, 1, 1));
        var title = "list " + Guid.NewGuid();
        var navigation = context.Get<NavigationService>();
        var blocks = new List<bool>();
        navigation.RouteChangeBlock += blocks.Add;

        var page = FindTwoGroups(context, title, folder);
        var rows = page.FindAll(".columnContainer").Select(row => row.QuerySelectorAll(".column").Select(c => c.TextContent).ToList());
        // Each row shows the file count and the size of one file. Group b comes first: 3000 / 1024
        // = 2.93 shows as "2.9 KB", and 1000 stays "1000 B" because it is below 1024.
        Assert.Equal(new[] { "2|2.9 KB", "2|1000 B" }, rows.Select(row => row[1] + "|" + row[2]));
        Assert.Equal(title, navigation.DuplicatesList);
        Assert.Equal(new[] { true, false }, blocks);
        // Sorting each group's paths, and the groups by their first path, puts them in the same
        // order as the arrays a and b.
        var groups = context.Get<DuplicatesService>().GetDuplicates(title, false, CancellationToken.None).Values
            .Select(group => group.Select(item => item.Path).Order().ToArray()).OrderBy(paths => paths[0]);
        Assert.Equal(new[] { a, b }, groups);

        // The group opens to its files; checking it checks all but the oldest.
        page.Find(".columnArrow").Click();
        // This is the first row, group b. Since b2 was dated 2020, only b1.mp3 ends up checked.
        page.Find(".columnContainer .checkbox").Click();
        Assert.Equal(2, page.FindAll(".collapseContainer").Count);
        Assert.Contains("b1.mp3", page.FindAll(".collapseContainer").Single(row => row.QuerySelector(".checkbox.active") != null).TextContent);

        // What Header's first crumb does: back to the lists, where the result is now cached.
        navigation.GoToDuplicatesRoute();
        page.WaitForAssertion(() => Assert.Contains(page.FindAll("button"), button => button.TextContent == TranslateService.GetTranslate("duplicatesViewResult")));
    }

    [Fact]
    public async Task OpeningAnotherGroupWhileScrolledDownShowsTheRowsAgainAtTheNextScroll()
    {
        using var context = new AppTestContext();
        var folder = TestData.MakeFolder();
        for (var i = 0; i < 30; i++)
        {
            // Thirty 100-byte copies make the large first group, and the two 50-byte files make
            // the second.
            Write(folder, $"a{i}.bin", 1, 100);
        }
        Write(folder, "b1.bin", 2, 50);
        Write(folder, "b2.bin", 2, 50);
        var page = FindTwoGroups(context, "list " + Guid.NewGuid(), folder);
        // The table component is used directly so OnScroll can be called the way the browser's
        // scroll would call it.
        var table = page.FindComponent<Jalveren.Components.Table.TableComponent<DuplicatesGroup>>().Instance;

        // The 30 copies open, the list scrolls down to the second group, which opens instead.
        page.Find(".columnArrow").Click();
        await page.InvokeAsync(() => table.OnScroll(25 * 36));
        page.Find(".columnArrow").Click();
        // The list is now shorter than the window: the browser scrolls back to the top.
        await page.InvokeAsync(() => table.OnScroll(0));

        // After scrolling back to 0, both group rows and the two files of the opened group must be
        // rendered.
        Assert.Equal(2, page.FindAll(".columnContainer").Count);
        Assert.Equal(2, page.FindAll(".collapseContainer").Count);
    }

    [Fact]
    public void ListsRefuseTakenTitlesAndAreSaved()
    {
        var duplicates = NewService();
        var title = "list " + Guid.NewGuid();
        Assert.True(duplicates.AddList(title));
        // A title already taken is refused.
        Assert.False(duplicates.AddList(title));
        Assert.True(duplicates.AddList(title + " 2"));
        // Renaming fails both onto a taken title and from a title that does not exist.
        Assert.False(duplicates.UpdateList(title, title + " 2"));
        Assert.False(duplicates.UpdateList(title + " missing", title + " 3"));
        duplicates.AddToList(title, "/some/path");

        Assert.True(duplicates.UpdateList(title, title + " 3"));

        // A new instance sees the rename and its path, so the lists are saved outside the service.
        var reloaded = NewService();
        Assert.False(reloaded.ScanList.ContainsKey(title));
        Assert.Equal(new[] { "/some/path" }, reloaded.ScanList[title + " 3"]);
    }

    [Fact]
    public void AResultIsServedFromTheCacheUntilARescan()
    {
        var duplicates = NewService();
        var folder = TestData.MakeFolder();
        Write(folder, "a1.bin", 1, 500);
        Write(folder, "a2.bin", 1, 500);
        var title = "list " + Guid.NewGuid();
        duplicates.AddToList(title, folder);
        // No result is cached before the first GetDuplicates call.
        Assert.False(duplicates.CheckIsScanned(title));
        Assert.Equal(2, duplicates.GetDuplicates(title, false, CancellationToken.None).Single().Value.Count);

        Write(folder, "a3.bin", 1, 500);

        Assert.True(duplicates.CheckIsScanned(title));
        // With false, the cached two-file group is returned and a3.bin is not seen. With true, the
        // folder is scanned again and all three files are found.
        Assert.Equal(2, duplicates.GetDuplicates(title, false, CancellationToken.None).Single().Value.Count);
        Assert.Equal(3, duplicates.GetDuplicates(title, true, CancellationToken.None).Single().Value.Count);
    }

    [Fact]
    public void FilesOfOneSizeThatDifferInTheMiddleOrTheLastByteAreNoDuplicates()
    {
        var duplicates = NewService();
        var folder = TestData.MakeFolder();
        var bytes = new byte[1_000_000];
        // The fixed seed makes the million bytes the same on every run.
        new Random(16).NextBytes(bytes);
        var same = new[] { Path.Combine(folder, "a1.bin"), Path.Combine(folder, "a2.bin") };
        Array.ForEach(same, path => File.WriteAllBytes(path, bytes));
        foreach (var at in new[] { 500_000, 999_999 })
        {
            var changed = (byte[])bytes.Clone();
            // Each variant has the same size as the copies and differs in one byte only: one in
            // the middle, one at the last position. Neither a size check nor a look at the first
            // bytes can tell them from the copies.
            changed[at] ^= 0xFF;
            File.WriteAllBytes(Path.Combine(folder, $"changed{at}.bin"), changed);
        }
        var title = "list " + Guid.NewGuid();
        duplicates.AddToList(title, folder);

        var group = duplicates.GetDuplicates(title, false, CancellationToken.None).Values.Single();

        Assert.Equal(same, group.Select(item => item.Path).Order());
    }

    [Fact]
    public void CopiesOfTwoGigabytesAndMoreAreOneGroup()
    {
        var duplicates = NewService();
        var folder = TestData.MakeFolder();
        // Sparse: the files take no room on disk.
        var copies = new[] { Path.Combine(folder, "video1.mkv"), Path.Combine(folder, "video2.mkv") };
        foreach (var copy in copies)
        {
            using var file = File.Create(copy);
            // 2,500,000,000 bytes is more than int.MaxValue (2,147,483,647), so sizes and read
            // positions have to go past a 32-bit range. SetLength fills the files with zeros, so
            // the two copies are equal.
            file.SetLength(2_500_000_000);
        }
        var title = "list " + Guid.NewGuid();
        duplicates.AddToList(title, folder);

        var group = duplicates.GetDuplicates(title, false, CancellationToken.None).Values.Single();

        Assert.Equal(copies, group.Select(item => item.Path).Order());
    }

    [Fact]
    public void CopiesInTwoLocationsOfAListAreOneGroupFoundAndServedFromTheCache()
    {
        var duplicates = NewService();
        var title = "list " + Guid.NewGuid();
        var copies = new List<string>();
        foreach (var folder in new[] { TestData.MakeFolder(), TestData.MakeFolder() })
        {
            // Each folder gets two 700-byte copies of byte 1, so all four paths across both
            // folders belong in a single group.
            copies.Add(Write(folder, "a1.bin", 1, 700));
            copies.Add(Write(folder, "a2.bin", 1, 700));
            duplicates.AddToList(title, folder);
        }

        // The first pass scans the list. The second pass, again with false, must serve the same
        // four paths from the cache.
        foreach (var _ in new[] { "found", "cached" })
        {
            var group = duplicates.GetDuplicates(title, false, CancellationToken.None).Values.Single();
            Assert.Equal(copies.Order(), group.Select(item => item.Path).Order());
        }
    }
}
