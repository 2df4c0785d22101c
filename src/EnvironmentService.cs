/*
 * Sends text to the console or to an Electron message box only when the static EnvironmentType is
 * Development; otherwise both calls do nothing.
 */
using System;
using ElectronNET.API;

namespace Jalveren
{
    public static class EnvironmentService
    {
        public static EnvironmentTypes EnvironmentType;
        
        public static void ConsoleWrite(string text)
        {
            if (EnvironmentType == EnvironmentTypes.Development) Console.WriteLine(text);
        }

        public static void ShowMessageBox(string text)
        {
            if (EnvironmentType == EnvironmentTypes.Development) Electron.Dialog.ShowMessageBoxAsync(text);
        }
    }
}
