using System.Threading.Tasks;
using ElectronNET.API;
using ElectronNET.API.Entities;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;

namespace Jalveren
{
    /// <summary>
    /// Razor Pages host the Blazor Server app; every service is one instance for the whole run.
    /// Inside Electron the app opens its frameless main window, whose buttons Header draws.
    /// </summary>
    public class Startup
    {
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddRazorPages();
            services.AddServerSideBlazor();
            AddAppServices(services);
        }

        public static void AddAppServices(IServiceCollection services)
        {
            services.AddSingleton<SettingsService>();
            services.AddSingleton<ThemeService>();
            services.AddSingleton<NavigationService>();
            services.AddSingleton<FileTypesService>();
            services.AddSingleton<ScanningService>();
            services.AddSingleton<UpdateService>();
            services.AddSingleton<BookmarksService>();
            services.AddSingleton<DuplicatesService>();
            services.AddSingleton<BackupService>();
            services.AddSingleton<ImportantService>();
            services.AddSingleton<TrashService>();
        }

        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            app.UseStaticFiles();
            app.UseRouting();
            app.UseEndpoints(endpoints =>
            {
                endpoints.MapBlazorHub();
                endpoints.MapFallbackToPage("/_Host");
            });

            if (HybridSupport.IsElectronActive)
            {
                Task.Run(CreateWindow);
            }
        }

        /// <summary>
        /// The window opens blank and loads the app's page only once the app holds it: Header's
        /// first render takes it from BrowserWindows, which ElectronNET.API fills when the host's
        /// BrowserWindowCreated answer arrives, and the host answers after it has started loading
        /// the URL a window is created with.
        /// </summary>
        private static async Task CreateWindow()
        {
            var window = await Electron.WindowManager.CreateWindowAsync(new BrowserWindowOptions
            {
                Width = 1280,
                Height = 800,
                Frame = false,
                Title = "Jalveren"
            }, "about:blank");
            window.LoadURL("http://localhost:" + BridgeSettings.WebPort);
        }
    }
}
