using System.Runtime.CompilerServices;

namespace Jalveren.Tests;

/// <summary>
/// Every repository writes under LocalApplicationData/Jalveren: the tests point it at a fresh
/// temporary folder before any service is built.
/// </summary>
public static class TestData
{
    public static readonly string DataHome = Path.Combine(Path.GetTempPath(), "jalveren-tests-" + Guid.NewGuid().ToString("N"));

    [ModuleInitializer]
    public static void Initialize()
    {
        Directory.CreateDirectory(DataHome);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
    }

    /// <summary>
    /// A new temporary folder holding the given files (relative path, size in bytes).
    /// </summary>
    public static string MakeFolder(params (string Path, int Size)[] files)
    {
        var root = Path.Combine(Path.GetTempPath(), "jalveren-scan-" + Guid.NewGuid().ToString("N"));
        foreach (var (path, size) in files)
        {
            var full = Path.Combine(root, path);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            File.WriteAllBytes(full, new byte[size]);
        }
        Directory.CreateDirectory(root);
        return root;
    }

    /// <summary>
    /// Waits until the page has stopped re-rendering: after a scan the segment bars go on
    /// re-rendering for a while, and a click between two renders reaches a handler that is gone.
    /// </summary>
    public static void Settle(IRenderedComponent<Microsoft.AspNetCore.Components.IComponent> page)
    {
        int count;
        do
        {
            count = page.RenderCount;
            Thread.Sleep(30);
        } while (count != page.RenderCount);
    }

    public static DriveInfoData FolderDrive(string folder) => new DriveInfoData
    {
        Name = Path.GetFileName(folder),
        Path = folder,
        DriveSystem = DriveSystem.Initialize(folder)
    };
}
