/*
 * Data holders: one records the source, target, name and date of a backup, the other pairs a
 * scanned file with a path.
 */
using System;

namespace Jalveren {
    public class BackupItem {
        public string From { get; set; }
        public string To { get; set; }
        public string Name { get; set; }
        public DateTime Date { get; set; }
    }
    public class PreparedBackupItem {
        public ScannedFileUnit File { get; set; }
        public string Path { get; set; }
    }
}
