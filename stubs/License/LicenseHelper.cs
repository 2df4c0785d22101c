// Stand-in for the licence server and its client library, written from Jalveren's calls in
// Program.Main. It always refuses: CheckLicense prints why and ends the program. There is no key,
// setting or start that passes it.
using System;

namespace Jalveren
{
    public enum LicenseActivateRequestTab
    {
        Email
    }

    public static class LicenseHelper
    {
        private static string ApplicationTitle;

        public static void Initialize(string dataPath, string applicationTitle, string versionTitle, string signPublicKey,
            string sealPublicKey, string language, object owner, LicenseActivateRequestTab activateRequestTab)
        {
            ApplicationTitle = applicationTitle;
        }

        public static void CheckLicense()
        {
            Console.Error.WriteLine($"{ApplicationTitle}: the licence server refused the licence; the program ends here.");
            Environment.Exit(1);
        }
    }
}
