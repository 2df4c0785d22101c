/*
 * Starts the desktop app. It picks a per-user data folder by operating system and creates it, then
 * sets up and checks licensing in that folder. It starts error reporting and, if no other instance
 * holds the named mutex, runs the Electron-hosted web host.
 */
using ElectronNET.API;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace Jalveren {
    public class Program {
        private static string ApplicationTitle { get; set; } = "Jalveren";
        private static string VersionTitle { get; set; } = "2.0";
        private static string VersionSignPublicKey { get; set; } = "olxCVl0ZI3DLU6QPbzYKI5eUbXDqEPyiP71Bteh6Vxo";
        private static string VersionSealPublicKey { get; set; } = "g9O5zmT6MXJlGr6Z6ygKOCzXHpbB2sSOljnynF88XTw";
        private static string appGuid = "c0a76b5a-12ab-45c5-b9d9-d693faa6e7b9";

        public static void Main(string[] args) {
            //Guard flow for running - all the folder directories.
            string p = "";
            // Windows and Linux use the local application data folder, while macOS uses
            // Application Support under the documents path.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) || RuntimeInformation.IsOSPlatform(OSPlatform.Linux)) {
                p = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "/Jalveren/";
            } else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) {
                p = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + "/Library/Application Support/Jalveren/";
            }

            if (!Directory.Exists(p)) {
                Directory.CreateDirectory(p);
            }

            // The folder is created first because licensing is initialized with it, and
            // CheckLicense runs only after Initialize.
            LicenseHelper.Initialize(p, ApplicationTitle, VersionTitle, VersionSignPublicKey, VersionSealPublicKey, "en", null, LicenseActivateRequestTab.Email);
            LicenseHelper.CheckLicense();

            using (Sentry.SentrySdk.Init(o => {
                o.Dsn = "https://YOUR_SENTRY_KEY@o0.ingest.sentry.io/0";
                o.Debug = false;
                o.TracesSampleRate = 1.0;
            })) {
                using (Mutex mutex = new Mutex(false, "Global\\" + appGuid)) {
                    // A zero timeout makes WaitOne return false at once when another process
                    // already holds the mutex, so a second launch exits quietly.
                    if (!mutex.WaitOne(0, false)) {
                        //Another instance is running
                        return;
                    }
                    Logger.Initialize();
                    // Run blocks until the host shuts down, which keeps the mutex and the Sentry
                    // scope open for the app's whole lifetime.
                    CreateHostBuilder(args).Build().Run();
                }
            }
        }

        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .ConfigureWebHostDefaults(webBuilder => {
                    // UseElectron links the web host to the Electron shell using the launch
                    // arguments.
                    webBuilder.UseElectron(args);
                    webBuilder.UseStartup<Startup>();
                    webBuilder.UseSetting(WebHostDefaults.DetailedErrorsKey, "true");
                });
    }
}
