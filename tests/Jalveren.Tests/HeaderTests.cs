/*
 * Renders the window header inside a running Electron host and checks two of its right-hand
 * buttons: clicking the second changes that button's own markup, and clicking the third makes the
 * host report that the open browser window closed.
 */
using ElectronNET.API;
using Jalveren.Shared;

namespace Jalveren.Tests;

public class HeaderTests
{
    [Fact]
    public void MaximiseFlipsItsButtonAndCloseReachesTheHost()
    {
        using var context = new AppTestContext();
        ElectronHost.ThemeAnswered(context);
        // Unless the app handles its last window closing, the host ends with it.
        Electron.App.WindowAllClosed += () => { };
        var window = Electron.WindowManager.CreateWindowAsync().Result;
        var header = context.Render<Header>();
        // The markup is read before the click, so the wait below has something to compare against.
        var maximise = header.FindAll(".rightContainer .windowButton")[1].InnerHtml;

        header.FindAll(".rightContainer .windowButton")[1].Click();
        header.WaitForAssertion(() => Assert.NotEqual(maximise, header.FindAll(".rightContainer .windowButton")[1].InnerHtml), TimeSpan.FromSeconds(10));
        header.FindAll(".rightContainer .windowButton")[2].Click();

        ElectronHost.WaitFor($"[BrowserWindow {window.Id}] closed");
    }
}
