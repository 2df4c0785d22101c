/*
 * Holds the state of one scan as settable members with no logic of their own. These are the
 * scanned directory tree and ScannedData, flat lists of directory and file units, and a navigation
 * list pairing each directory with an int. It also holds drive info, table rows and per-category
 * type totals.
 */
#region

using System;
using System.Collections.Generic;
using Jalveren.Components;

#endregion

namespace Jalveren
{
  public class ScanningState
  {
    public bool IsFolderMode = false;
    public ScannedDirectoryUnit DirectoryUnit { get; set; }
    public ScannedData ScannedData { get; set; }
    public List<ScannedDirectoryUnit> ScannedDirectoryUnits { get; set; }
    public List<ScannedFileUnit> ScannedFileUnits { get; set; }
    public List<Tuple<ScannedDirectoryUnit, int>> NavigationScannedDirectoryUnits { get; set; }
    public DriveInfoData DriveInfo { get; set; }
    public List<TableWrapper.TableWrapperData> TableData { get; set; }
    public Dictionary<FileTypesCategory, FileTypeSegmentInfo> TypesInfoData { get; set; }
    public int LastSegmentColor { get; set; } = -1;
    public int GeneralDirectoryColor { get; set; } = -1;
  }
}
