/*
 * Holds the app's navigation state and announces changes through events. That state covers page
 * routes built from a base URL, the current route, the selected drive, the breadcrumb of scanned
 * directories and a back-and-forward history of scan views. Most methods set a field and raise an
 * event, and the listeners perform the actual page change. Init has to run before the page route
 * properties are read, since they stay null until then.
 */
namespace Jalveren
{
  #region

  using System;
  using System.Collections.Generic;

  #endregion

  public class NavigationService
  {
    public delegate void HistoryScannedStepHandler(ScanningState scanningState);

    public delegate void RouteChangeBlockHandler(bool block);

    public delegate void RouteChangeHandler(string route);

    public delegate void ScannedRouteChangeHandler(Tuple<ScannedDirectoryUnit, int> scannedDirectoryUnitTuple);

    public delegate void ToDriveRouteHandler(DriveInfoData driveInfo);

    public delegate void ToDuplicatesRouteHandler();

    public delegate void ToHomeRouteHandler();

    /// <summary>
    /// Index into HistoryScannedDirectoryUnits of the view now shown; it is 0 both for the first
    /// entry and while the history is empty.
    /// </summary>
    public int CurrentScannedHistoryStep;
    /// <summary>
    /// Read by ScanningService: when true, scan progress is counted by folder shares instead of by
    /// bytes read.
    /// </summary>
    public bool IsFolderMode;

    public NavigationService()
    {
      ScannedDirectoryUnits = new List<Tuple<ScannedDirectoryUnit, int>>();
      ShownScannedDirectoryUnits = new List<Tuple<string, int>>();
    }

    private string BaseUrl { get; set; }
    public string CurrentRoute { get; set; }
    public string HomePage { get; set; }

    public string DuplicatesPage { get; set; }

    public string LargeFilePage { get; set; }

    public string BackupPage { get; set; }

    public string ImportantPage { get; set; }

    public string SettingsPage { get; set; }

    public string TrashPage { get; set; }

    public event RouteChangeHandler RouteChange;
    public event RouteChangeBlockHandler RouteChangeBlock;
    public event ScannedRouteChangeHandler ScannedRouteChange;
    public event ToDriveRouteHandler ToDriveRoute;
    public event ToHomeRouteHandler ToHomeRoute;

    public ScannedData ScannedData { get; set; }
    public DriveInfoData DriveInfo { get; set; }
    public List<Tuple<ScannedDirectoryUnit, int>> ScannedDirectoryUnits { get; set; }
    public event HistoryScannedStepHandler HistoryScannedStep;
    public List<Tuple<string, int>> ShownScannedDirectoryUnits { get; set; }

    public string LargeFileActiveDiskName { get; set; } = "";

    /// <summary>
    /// The ScannedDataDrives key of the large files shown (LargeFileActiveDiskName is its name).
    /// </summary>
    public string LargeFileActiveDiskKey { get; set; } = "";

    public List<ScanningState> HistoryScannedDirectoryUnits { get; set; } = new();

    public string DuplicatesList { get; set; }
    public event ToDuplicatesRouteHandler ToDuplicatesRoute;

    /// <summary>
    /// Works like browser history: adding while stepped back discards the forward entries first.
    /// Example: with [A, B, C, D] at step 1 (B), RemoveRange(2, 2) drops C and D, E is appended to
    /// give [A, B, E], and the step becomes 2.
    /// </summary>
    public void AddScannedHistoryItem(ScanningState scanningState)
    {
      if (HistoryScannedDirectoryUnits.Count == 0
          || CurrentScannedHistoryStep == HistoryScannedDirectoryUnits.Count - 1)
      {
        HistoryScannedDirectoryUnits.Add(scanningState);
      }
      else
      {
        HistoryScannedDirectoryUnits.RemoveRange(CurrentScannedHistoryStep + 1,
          HistoryScannedDirectoryUnits.Count - (CurrentScannedHistoryStep + 1));
        HistoryScannedDirectoryUnits.Add(scanningState);
      }

      CurrentScannedHistoryStep = HistoryScannedDirectoryUnits.Count - 1;
    }

    public void TakeStepForward()
    {
      // At the last entry nothing happens and no event is raised.
      if (CurrentScannedHistoryStep < HistoryScannedDirectoryUnits.Count - 1)
      {
        CurrentScannedHistoryStep++;
        HistoryScannedStep?.Invoke(HistoryScannedDirectoryUnits[CurrentScannedHistoryStep]);
      }
    }

    public void TakeStepBack()
    {
      // Stops at 0; with an empty history the step is already 0, so the list is never indexed.
      if (CurrentScannedHistoryStep != 0)
      {
        CurrentScannedHistoryStep--;
        HistoryScannedStep?.Invoke(HistoryScannedDirectoryUnits[CurrentScannedHistoryStep]);
      }
    }

    /// <summary>
    /// Page names are appended straight to the base, so it must end with a separator: with "/" the
    /// duplicates page is "/duplicates". CurrentRoute starts at the home page.
    /// </summary>
    public void Init(string baseUrl)
    {
      BaseUrl = baseUrl;
      CurrentRoute = BaseUrl;
      HomePage = CurrentRoute;
      DuplicatesPage = CurrentRoute + "duplicates";
      LargeFilePage = CurrentRoute + "largeFiles";
      BackupPage = CurrentRoute + "backup";
      ImportantPage = CurrentRoute + "important";
      SettingsPage = CurrentRoute + "settings";
      TrashPage = CurrentRoute + "trash";
    }

    public void ChangeCurrentRoute(string route)
    {
      CurrentRoute = route;
      RouteChange?.Invoke(CurrentRoute);
    }

    /// <summary>
    /// Re-raises the current route unchanged, so listeners can redraw without a route change.
    /// </summary>
    public void ChangeCurrentRoute()
    {
      RouteChange?.Invoke(CurrentRoute);
    }

    public void SetRouteChangeBlock(bool block)
    {
      RouteChangeBlock?.Invoke(block);
    }

    public void GoToDriveRoute()
    {
      ToDriveRoute?.Invoke(DriveInfo);
    }

    public void GoToHomeRoute()
    {
      // The drive is cleared before listeners run, so they see no selected drive.
      DriveInfo = null;
      ToHomeRoute?.Invoke();
    }

    /// <summary>
    /// Cuts the breadcrumb back to its first index entries, and index 0 replaces it with a new
    /// empty list. Example: with four entries and index 2, RemoveRange(2, 2) keeps the first two.
    /// The tuple itself is only passed to listeners, not added here.
    /// </summary>
    public void GoScannedRouteChange(Tuple<ScannedDirectoryUnit, int> tuple, int index)
    {
      if (index == 0)
      {
        ScannedDirectoryUnits = new List<Tuple<ScannedDirectoryUnit, int>>();
      }
      else
      {
        ScannedDirectoryUnits.RemoveRange(index, ScannedDirectoryUnits.Count - index);
      }

      ScannedRouteChange?.Invoke(tuple);
    }

    public void GoToDuplicatesRoute()
    {
      DuplicatesList = null;
      ToDuplicatesRoute?.Invoke();
    }

    public void SetLargeFileActiveDiskName(string largeFileActiveDiskName)
    {
      LargeFileActiveDiskName = largeFileActiveDiskName;
      // The route is unchanged; raising it makes the open page redraw for the newly chosen disk.
      RouteChange?.Invoke(CurrentRoute);
    }
  }
}
