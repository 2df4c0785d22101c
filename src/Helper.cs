using System;
using System.Diagnostics;
using System.Globalization;

namespace Jalveren
{
    /// <summary>
    /// Shell calls, size formatting and the sizes shared by the segment bars.
    /// </summary>
    public static class Helper
    {
        public static double SegmentBarOpacity = 0.3;
        public static string GeneralBarSegmentHeight = "6px";
        public static string GeneralBarActiveSegmentHeight = "10px";
        public static int GeneralBarTopOffset = 10;

        private static readonly string[] SizeUnits = { "B", "KB", "MB", "GB", "TB", "PB" };

        /// <summary>
        /// Runs the command with /bin/bash -c and returns what it printed, without the last line
        /// break.
        /// </summary>
        public static string Bash(string cmd)
        {
            var startInfo = new ProcessStartInfo("/bin/bash")
            {
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };
            startInfo.ArgumentList.Add("-c");
            startInfo.ArgumentList.Add(cmd);

            using var process = Process.Start(startInfo);
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output.TrimEnd('\n');
        }

        /// <summary>
        /// 1536 gives "1.5 KB": powers of 1024, at most one decimal.
        /// </summary>
        public static string ByteToStringFormat(long bytes)
        {
            double size = bytes;
            int unit = 0;
            while (Math.Abs(size) >= 1024 && unit < SizeUnits.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            return Math.Round(size, 1).ToString(CultureInfo.InvariantCulture) + " " + SizeUnits[unit];
        }
    }
}
