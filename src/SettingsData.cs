/*
 * Holds user preferences with defaults: hidden files and folders shown, update checks on and
 * language "auto".
 */
using System.Collections.Generic;
using System.Text.Json;

namespace Jalveren
{
    public class SettingsData
    {
        public bool IsShowHiddenFiles { get; set; } = true;
        public bool IsShowHiddenFolders { get; set; } = true;
        public bool IsAutoCheckUpdate { get; set; } = true;
        public string Language { get; set; } = "auto";
        /// <summary>
        /// Starts as an empty list, so drives can be added without a null check.
        /// </summary>
        public List<NetworkDriveData> NetworkDrivesData { get; set; } = new List<NetworkDriveData>();
    }
}
