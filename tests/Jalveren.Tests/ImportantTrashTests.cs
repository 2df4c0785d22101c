/*
 * Covers marking rows important and trashing them: row menus and row actions on the Important and
 * Trash pages, TrashHelper choosing which confirmation to open, the comparer and the trash's
 * duplicate rule, and the paging of photo links. NewRow builds a table row for a file path that
 * need not exist, and NewHelper builds a TrashHelper from the context's own services. The UI tests
 * work entirely through the shared services, so the same row can be seen from any page rendered in
 * the context.
 */
using AngleSharp.Dom;
using Microsoft.AspNetCore.Components;
using Jalveren.Components.Modal;
using Jalveren.Components.RowActions;
using Jalveren.Components.TableWrapper;
using Jalveren.Pages.Important;
using Jalveren.Pages.Trash;

namespace Jalveren.Tests;

/// <summary>
/// important.dat is shared by the tests of a run, so every row has a path of its own.
/// </summary>
public class ImportantTrashTests
{
    /// <summary>
    /// The default path is only a name inside a new GUID folder; no file is written. The default
    /// extension is "Text".
    /// </summary>
    private static TableWrapperData NewRow(string path = null, string extension = "Text")
    {
        path ??= Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "a.txt");
        return new TableWrapperData
        {
            Drive = "tests", Path = path, Name = Path.GetFileName(path), Extension = extension, Size = 10,
            FileData = new ScannedFileUnit { File = new FileInfoData { Name = Path.GetFileName(path), FullName = path } }
        };
    }

    /// <summary>
    /// TrashHelperType.Add is what the tests here pass in.
    /// </summary>
    private static TrashHelper NewHelper(AppTestContext context, TrashHelperType type) =>
        new(context.Get<ScanningService>(), context.Get<ImportantService>(), context.Get<TrashService>(), type);

    /// <summary>The item of the "..." menu of the table row showing path.</summary>
    private static void ClickRowMenu<T>(IRenderedComponent<T> page, string path, int item) where T : IComponent =>
        page.FindAll(".columnContainer").Single(row => row.TextContent.Contains(path)).QuerySelectorAll("li")[item].Click();

    [Fact]
    public void UnmarkOnTheImportantPage()
    {
        using var context = new AppTestContext();
        var row = NewRow();
        context.Get<ImportantService>().Add(row);
        var page = context.Render<Important>();

        // On the Important page, the first menu item removes the mark.
        ClickRowMenu(page, row.Path, 0);

        Assert.DoesNotContain(row.Path, page.Markup);
        Assert.DoesNotContain(context.Get<ImportantService>().ImportantData, item => item.Path == row.Path);
    }

    [Fact]
    public void RestoringCheckedRowsTakesThemOutOfTheTrashAndClearsIsDeleted()
    {
        using var context = new AppTestContext();
        var row = NewRow();
        // Set beforehand, so that the restore clearing it can be seen.
        row.FileData.IsDeleted = true;
        context.Get<TrashService>().Add(row);
        var page = context.Render<Trash>();

        page.FindAll(".columnContainer .checkbox").Single().Click();
        // The first row-action button restores the ticked rows.
        page.FindAll(".rowActions button")[0].Click();

        Assert.False(row.FileData.IsDeleted);
        Assert.Empty(context.Get<TrashService>().TrashData);
        Assert.DoesNotContain(row.Path, page.Markup);
    }

    [Fact]
    public void RemovingForGoodSendsTheFileToTheDesktopTrash()
    {
        using var context = new AppTestContext();
        // A real 5-byte file, because removing it for good acts on the disk.
        var file = Path.Combine(TestData.MakeFolder(("gone.txt", 5)), "gone.txt");
        context.Get<TrashService>().Add(NewRow(file));
        var page = context.Render<Trash>();

        ClickRowMenu(page, file, 1);

        Assert.Empty(context.Get<TrashService>().TrashData);
        // Where gio is missing, only the emptying of the trash list is checked.
        if (File.Exists("/usr/bin/gio"))
        {
            // DriveSystem.Remove runs `gio trash` in the background; XDG_DATA_HOME is the test's.
            var trashed = Path.Combine(TestData.DataHome, "Trash", "files", "gone.txt");
            // SpinUntil gives up after ten seconds, and the assertion that follows then fails.
            SpinWait.SpinUntil(() => File.Exists(trashed), TimeSpan.FromSeconds(10));
            Assert.True(File.Exists(trashed));
            Assert.False(File.Exists(file));
        }
    }

    [Fact]
    public void TrashingAnImportantItemAsksFirstAndRemoveAllTrashesIt()
    {
        using var context = new AppTestContext();
        var row = NewRow();
        context.Get<ImportantService>().Add(row);
        var page = context.Render<Important>();

        // The second menu item trashes a row; because the row is marked important, a modal asks
        // first and nothing is trashed yet.
        ClickRowMenu(page, row.Path, 1);
        Assert.Empty(context.Get<TrashService>().TrashData);
        Assert.Contains(row.Path, page.Find(".modal").TextContent);

        // Confirming with the modal's second button trashes the row and closes the modal.
        page.FindAll(".modal button")[1].Click();

        Assert.Contains(context.Get<TrashService>().TrashData, item => item.Path == row.Path);
        Assert.Empty(page.FindAll(".modal"));
    }

    [Fact]
    public void ImportantItemsMatchIgnoringCase()
    {
        var comparer = new ImportantItemComparer();
        var item = new ImportantItem { Drive = "Home", Path = "/Data/Report.PDF" };

        // Drive and path are both compared without regard to case.
        Assert.True(comparer.Equals(item, new ImportantItem { Drive = "home", Path = "/data/report.pdf" }));
        Assert.False(comparer.Equals(item, new ImportantItem { Drive = "home", Path = "/data/report2.pdf" }));
    }

    [Fact]
    public void TheTrashRefusesAPathTwice()
    {
        // Add works here without either constructor argument.
        var trash = new TrashService(null, null);
        var row = NewRow();

        Assert.True(trash.Add(row));
        // The same path is refused even on another drive.
        Assert.False(trash.Add(new TableWrapperData { Drive = "other", Path = row.Path }));
        Assert.Single(trash.TrashData);
    }

    [Fact]
    public void TrashHelperOpensTheModalThatFitsTheItem()
    {
        using var context = new AppTestContext();
        // A row typed "Folder" whose path is the parent of the important item below.
        var folder = NewRow(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")), "Folder");
        var important = NewRow(Path.Combine(folder.Path, "keep.txt"));
        var plain = NewRow();
        context.Get<ImportantService>().Add(important);
        var helper = NewHelper(context, TrashHelperType.Add);

        // An important item opens the plain trash modal.
        helper.OnAddToTrash(important);
        Assert.True(helper.IsTrashModalOpen);
        Assert.False(helper.IsTrashFolderModalOpen);
        // No modal component is rendered here, so the test clears each flag itself before the next
        // call.
        helper.IsTrashModalOpen = false;

        // A folder that holds an important item opens the folder modal instead.
        helper.OnAddToTrash(folder);
        Assert.True(helper.IsTrashFolderModalOpen);
        Assert.False(helper.IsTrashModalOpen);
        helper.IsTrashFolderModalOpen = false;

        // A row that is neither goes straight to the trash with no modal.
        helper.OnAddToTrash(plain);
        Assert.False(helper.IsTrashModalOpen || helper.IsTrashFolderModalOpen);
        Assert.Equal(new[] { plain.Path }, context.Get<TrashService>().TrashData.Select(item => item.Path));
    }

    [Fact]
    public void APhotosModalClosedHalfwayOpensTheNextPhotosFromTheFirst()
    {
        using var context = new AppTestContext();
        var photos = Enumerable.Range(0, 12).Select(_ => NewRow()).ToList();
        // Each row gets a gphotos drive and a link of its own, so every opened link can be told
        // apart.
        photos.ForEach(row => (row.Drive, row.Link) = ("gphotos:tests", "https://photos.google.com/lr/photo/" + Guid.NewGuid().ToString("N")));
        var helper = NewHelper(context, TrashHelperType.Add);

        // The batch holds 11 photos, and the first button opens their links; the wait is for the
        // tenth link, photos[9].
        helper.OnAddToTrashRange(photos.GetRange(0, 11));
        helper.GooglePhotosTrashModalButtons[0].OnClick();
        ElectronHost.WaitFor("[shell.openExternal] " + photos[9].Link);
        // Closed before the eleventh, as TrashHelperModals closes it.
        helper.IsGooglePhotosTrashModalOpen = false;

        // The next batch starts at its own first photo, photos[11], not at photos[10], which was
        // left over from the closed batch.
        helper.OnAddToTrash(photos[11]);
        helper.GooglePhotosTrashModalButtons[0].OnClick();
        ElectronHost.WaitFor("[shell.openExternal] " + photos[11].Link);
    }

    [Fact]
    public void SkipImportantTrashesOnlyTheOtherCheckedRows()
    {
        using var context = new AppTestContext();
        var important = NewRow();
        var plain = NewRow();
        context.Get<ImportantService>().Add(important);
        var helper = NewHelper(context, TrashHelperType.Add);
        // The modals component is rendered around the helper, so its buttons can be clicked.
        var modals = context.Render<TrashHelperModals>(p => p.Add(m => m.TrashHelper, helper));

        helper.OnAddToTrashRange(new List<TableWrapperData> { important, plain });
        // The helper changed outside any component event, so the component is rendered again to
        // show the modal.
        modals.Render();
        // The third button skips the important row and trashes the rest.
        modals.FindAll(".modal button")[2].Click();

        Assert.False(helper.IsTrashModalOpen);
        Assert.False(important.FileData.IsDeleted);
        Assert.Equal(new[] { plain.Path }, context.Get<TrashService>().TrashData.Select(item => item.Path));
    }
}
