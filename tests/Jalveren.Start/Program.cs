// Starts the app behind the licence check, for tries and tests: the real Program.Main ends at the
// licence stand-in, which always refuses. Run it through the Electron host stand-in:
//   node stubs/electron-host/main.js dotnet run --project tests/Jalveren.Start
using Microsoft.Extensions.Hosting;

namespace Jalveren.Start
{
    public static class StartProgram
    {
        public static void Main(string[] args)
        {
            Jalveren.Program.CreateHostBuilder(args).Build().Run();
        }
    }
}
