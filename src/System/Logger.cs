/*
 * Initialize must run before any write: it creates the data folder, sets LogPath and hooks both
 * event handlers, which then call Write to append one entry per exception under a lock.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace System
{
    /// <summary>
    /// Writes the program's failures to Jalveren.log in its data folder: unhandled exceptions as
    /// Errors, unobserved task exceptions as Warnings.
    /// </summary>
    internal static class Logger
    {
        private static string LogPath;
        private static readonly object Locker = new object();

        public static void Initialize()
        {
            var folder = RuntimeInformation.IsOSPlatform(OSPlatform.OSX)
                ? Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/Library/Application Support/Jalveren"
                : Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/Jalveren";
            Directory.CreateDirectory(folder);
            LogPath = folder + "/Jalveren.log";

            AppDomain.CurrentDomain.UnhandledException += (sender, e) => Write(LoggerType.Errors, e.ExceptionObject.ToString());
            TaskScheduler.UnobservedTaskException += (sender, e) => Write(LoggerType.Warnings, e.Exception.ToString());
        }

        private static void Write(LoggerType type, string text)
        {
            // Both events can fire on different threads, so the lock serializes appends to the one
            // file.
            lock (Locker)
            {
                // Each entry starts with the local time in round-trip format and the type in
                // brackets.
                File.AppendAllText(LogPath, $"{DateTime.Now:O} [{type}] {text}{Environment.NewLine}");
            }
        }
    }
}
