using Microsoft.Extensions.DependencyInjection;

namespace Jalveren.Tests;

/// <summary>
/// A bunit context holding the program's services as Startup registers them (one instance each),
/// with JavaScript calls answered loosely.
/// </summary>
public class AppTestContext : BunitContext
{
    public AppTestContext()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        Startup.AddAppServices(Services);
    }

    public T Get<T>() => Services.GetRequiredService<T>();
}
