/*
 * Renders the Settings page in an AppTestContext next to the ElectronHost and drives it with bUnit
 * clicks and inputs. It then checks the result in three places: the markup, the files read back
 * through new repositories and services, and the lines the host logs, through WaitFor. Every page
 * test starts with RenderTab, which waits until the host has answered before it opens a tab. Tests
 * that change the static TranslateService set it back to "en" when they end.
 */
using System.Globalization;
using Jalveren.Pages.Settings;

// The services keep their state in shared files (one data folder) and TranslateService is static,
// so tests that change them must not run beside each other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Jalveren.Tests;

public class SettingsPageTests
{
    /// <summary>
    /// This is the longest time a wait for the host's answer may take before the assertion fails.
    /// </summary>
    private static readonly TimeSpan Answered = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Once the version shows, the host has answered the page, and no answer re-renders it between
    /// the test's steps.
    /// </summary>
    private static IRenderedComponent<Settings> RenderTab(AppTestContext context, int tab, Action setup = null)
    {
        ElectronHost.ThemeAnswered(context);
        var page = context.Render<Settings>();
        // The version is the second paragraph in the check-update box; it must end in ": 2.0".
        page.WaitForAssertion(() => Assert.EndsWith(": 2.0", page.FindAll(".settings-check-update-container p")[1].TextContent), Answered);
        // The check runs within that render: a click made before the render ends is queued, not done.
        page.InvokeAsync(() => { }).Wait();
        // setup runs after the host's answers have come in, so none of them overwrites what it
        // sets. tab is the menu index: as the tests use it, 0 is General, 1 is the file types and
        // 2 holds the website link.
        setup?.Invoke();
        page.FindAll(".settings-menu li")[tab].ClickAsync(new()).Wait();
        return page;
    }

    /// <summary>
    /// Reads theme.dat from disk again, so the check sees what was saved and not what the service
    /// holds in memory.
    /// </summary>
    private static ThemeData SavedTheme() => new StringFileRepository<ThemeData>("theme.dat").Load();

    /// <summary>
    /// A new FileTypesService reads the saved lists, not those held by the page's own service.
    /// </summary>
    private static List<string> Extensions(FileTypesCategory category) => new FileTypesService().FileTypesData.TypeInfos[category];

    [Fact]
    public void ThemeFollowsTheSystemOrTheChosenThemeAndIsKept()
    {
        using var context = new AppTestContext();
        string raised = null;
        var page = RenderTab(context, 0, () =>
        {
            context.Get<ThemeService>().ThemeData.IsSystemTheme = true;
            context.Get<ThemeService>().OnChangeTheme += t => raised = t;
        });
        // While the theme follows the system, no theme buttons are shown.
        Assert.Empty(page.FindAll(".settings-theme button"));

        // The first trigger turns following the system off, and the theme buttons appear; the
        // second of them chooses "light", which OnChangeTheme passes on.
        page.Find(".trigger").Click();
        // The host's answer to the trigger's call may hold the page for a moment: the click waits.
        page.FindAll(".settings-theme button")[1].ClickAsync().Wait();

        Assert.Equal("light", raised);
        Assert.Contains("active", page.FindAll(".settings-theme button")[1].ClassName);
        Assert.False(SavedTheme().IsSystemTheme);
        Assert.Equal("light", SavedTheme().Theme);
    }

    [Fact]
    public void FollowingTheSystemIsSavedAtOnceAndTakesTheSystemsThemeAndItsChanges()
    {
        using var context = new AppTestContext();
        string raised = null;
        var page = RenderTab(context, 0, () =>
        {
            context.Get<ThemeService>().ThemeData.IsSystemTheme = false;
            context.Get<ThemeService>().SetTheme("dark");
            context.Get<ThemeService>().OnChangeTheme += t => raised = t;
        });

        // The page starts on "dark" without following the system; this click turns following on.
        page.Find(".trigger").Click();

        Assert.Empty(page.FindAll(".settings-theme button"));
        // The theme is the host's answer (not dark); the page does not show it while it follows the system.
        Assert.True(SpinWait.SpinUntil(() => raised == "light", 10000));
        Assert.True(SavedTheme().IsSystemTheme);
        // The host pushes a change of system theme, and the service passes each one on through
        // OnChangeTheme.
        ElectronHost.Send("theme dark");
        Assert.True(SpinWait.SpinUntil(() => raised == "dark", 10000));
        ElectronHost.Send("theme light");
        Assert.True(SpinWait.SpinUntil(() => raised == "light", 10000));
    }

    [Fact]
    public void CheckUpdateShowsTheLatestVersionTextOrTheUpdaterWhoseDownloadReachesTheHost()
    {
        using var context = new AppTestContext();
        var page = RenderTab(context, 0);
        var latest = TranslateService.GetTranslate("settingsGeneralCheckUpdateLastedLabel");

        // The host reads its latest version from UpdateFeed. "2.0" equals the running version, so
        // the page shows the latest-version text and opens no dialog.
        File.WriteAllText(ElectronHost.UpdateFeed, "{\"version\": \"2.0\"}");
        page.Find(".settings-check-update-container button").Click();
        page.WaitForAssertion(() => Assert.Contains(latest, page.Find(".settings-check-update-container").TextContent), Answered);
        Assert.Empty(page.FindAll(".modal"));

        // "2.1" is newer, so a dialog names it; its blue button asks the host to download, and the
        // host logs that call.
        File.WriteAllText(ElectronHost.UpdateFeed, "{\"version\": \"2.1\"}");
        page.Find(".settings-check-update-container button").Click();
        page.WaitForAssertion(() => Assert.Contains("2.1", page.Find(".modal").TextContent), Answered);
        page.Find(".modal .blue").Click();
        ElectronHost.WaitFor("[autoUpdater.downloadUpdate] version 2.1");
    }

    [Fact]
    public void AboutLinksReachShellOpenExternal()
    {
        using var context = new AppTestContext();
        var page = RenderTab(context, 2);

        page.Find("#website").Click();

        ElectronHost.WaitFor("[shell.openExternal] https://www.productsite.example/");
    }

    [Fact]
    public void LanguageSwitchesEveryTextAndIsKept()
    {
        using var context = new AppTestContext();
        // Starts from English, whatever an earlier test left in the static service.
        TranslateService.ChangeLanguage("en");
        var page = RenderTab(context, 0);
        Assert.Equal("General", page.Find(".settings-menu li").TextContent);

        // Choosing "pt" changes the texts already on the page and writes "pt" to language.dat.
        page.Find("select").Change("pt");

        Assert.Equal("Geral", page.Find(".settings-menu li").TextContent);
        Assert.Equal("Idioma", page.FindAll("h3")[1].TextContent);
        Assert.Equal("pt", new StringFileRepository<string>("language.dat").Load());
        TranslateService.ChangeLanguage("en");
    }

    [Fact]
    public void AutoAndUnsupportedLanguagesFollowTheSystemOrFallBackToEnglish()
    {
        var system = CultureInfo.InstalledUICulture.TwoLetterISOLanguageName;
        var supported = TranslateService.Languages.Contains(system);

        // Both choices are expected to give the same result: the system's language with "auto"
        // kept as the choice when Languages holds it, and otherwise "en" for both.
        foreach (var choice in new[] { "auto", "de" })
        {
            TranslateService.ChangeLanguage(choice);

            Assert.Equal(supported ? system : "en", TranslateService.Language);
            Assert.Equal(supported ? "auto" : "en", TranslateService.SelectedLanguage);
            Assert.Equal(TranslateService.SelectedLanguage, new StringFileRepository<string>("language.dat").Load());
            // The "Audio" key reads "Áudio" only when the language in use is pt.
            Assert.Equal(supported && system == "pt" ? "Áudio" : "Audio", TranslateService.GetTranslate("Audio"));
        }
        TranslateService.ChangeLanguage("en");
    }

    [Fact]
    public void HiddenFilesFoldersAndAutoUpdateTogglesAreSaved()
    {
        using var context = new AppTestContext();
        var settings = context.Get<SettingsService>().Settings;
        // All three flags start true, so each click on the last three triggers turns one of them
        // off.
        settings.IsShowHiddenFiles = settings.IsShowHiddenFolders = settings.IsAutoCheckUpdate = true;
        var page = RenderTab(context, 0);
        var triggers = page.FindAll(".trigger");

        foreach (var trigger in triggers.Skip(triggers.Count - 3))
        {
            trigger.Click();
        }

        // A new SettingsService reads the saved file, which proves each click was saved at once.
        var saved = new SettingsService().Settings;
        Assert.False(saved.IsShowHiddenFiles);
        Assert.False(saved.IsShowHiddenFolders);
        Assert.False(saved.IsAutoCheckUpdate);
        // The triggers are found again after the re-renders, and a second click turns each flag
        // back on.
        foreach (var trigger in page.FindAll(".trigger").Skip(triggers.Count - 3))
        {
            trigger.Click();
        }
        Assert.True(new SettingsService().Settings.IsShowHiddenFiles);
    }

    [Fact]
    public void FileTypesAreAddedDeletedResetAndTheBoxFocusesItsInput()
    {
        using var context = new AppTestContext();
        var page = RenderTab(context, 1);

        page.Find(".settings-type-data").Click();
        // Clicking the first type's box asks the JS side to focus its input, and passes the id
        // "Audio".
        Assert.Equal("Audio", context.JSInterop.VerifyInvoke("jsfunction.focusElement").Arguments.Single());
        page.Find("#Audio").Input("zza");
        // A trailing space commits the text as ".zza", with the dot added, and empties the box.
        page.Find("#Audio").Input("zza ");
        Assert.Contains(".zza", Extensions(FileTypesCategory.Audio));
        Assert.Equal("", page.Find("#Audio").GetAttribute("value"));

        page.Find("#Video").Input("zzb");
        page.Find("#Video").Input("zzb ");
        // The button in the last div of the Video box deletes the extension just added there.
        page.FindAll(".settings-type-data")[1].QuerySelectorAll("div").Last().QuerySelector("button").Click();
        Assert.DoesNotContain(".zzb", Extensions(FileTypesCategory.Video));

        // The first reset button puts back the built-in Audio list, which holds .aiff and not
        // .zza.
        page.FindAll(".settings-type > button")[0].Click();
        Assert.DoesNotContain(".zza", Extensions(FileTypesCategory.Audio));
        Assert.Contains(".aiff", Extensions(FileTypesCategory.Audio));
    }

    [Fact]
    public void ExtensionInputCommitsOnCommaOrEnterKeepsAGivenDotAndDropsTextOnBlur()
    {
        using var context = new AppTestContext();
        var page = RenderTab(context, 1);

        page.Find("#Documents").Input("zzc");
        page.Find("#Documents").Input("zzc,");
        page.Find("#Documents").Input(".zzd");
        page.Find("#Documents").KeyDown(Key.Enter);
        // A separator typed or pasted into the empty box is not kept with the text.
        page.Find("#Documents").Input(" ");
        page.Find("#Documents").Input(" zzf");
        page.Find("#Documents").KeyDown(Key.Enter);
        page.Find("#Documents").Input("zzg,");
        page.Find("#Documents").KeyDown(Key.Enter);
        page.Find("#Documents").Input("zze");
        page.Find("#Documents").Blur();
        page.Find("#Documents").KeyDown(Key.Enter);
        page.Find("#Images").Input(".mp3");
        page.Find("#Images").KeyDown(Key.Enter);

        var documents = Extensions(FileTypesCategory.Documents);
        // "zzc," and "zzg," commit on the comma, and ".zzd" keeps its single dot. Enter on an
        // empty box adds nothing. "zze" is dropped by the blur, so the Enter after it finds an
        // empty box.
        Assert.Equal(new[] { ".zzc", ".zzd", ".zzf", ".zzg" }, documents.Skip(documents.Count - 4));
        Assert.DoesNotContain(documents, e => e.Contains("zze"));
        // Images does not take ".mp3" from this input.
        Assert.DoesNotContain(".mp3", Extensions(FileTypesCategory.Images));
        // Resets the fourth type's list, so later tests that share the data folder start without
        // the extensions added here.
        page.FindAll(".settings-type > button")[3].Click();
    }
}
