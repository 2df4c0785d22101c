using Jalveren.Pages.Settings;

namespace Jalveren.Tests;

public class SettingsPageTests
{
    [Fact]
    public void RendersWithTheRealServices()
    {
        using var context = new AppTestContext();
        var page = context.Render<Settings>();
        Assert.Contains("settings-menu", page.Markup);
    }
}
