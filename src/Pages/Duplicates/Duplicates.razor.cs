/*
 * Keeps named lists of scan locations in DuplicatesService and, on Find, runs the chosen list's
 * duplicate search off the UI thread through ScanRunner, turning the result into one table row per
 * group. SaveList and OnRemoveList keep SelectedList in step with DuplicatesService.ScanList. Find
 * and OnToDuplicatesRoute share Cancellation, so leaving the result through Header cancels a
 * running search and its catch returns to the lists. OnInitialized subscribes to ToDuplicatesRoute
 * and Dispose unsubscribes, so the two must stay paired.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalveren.Components.RowActions;
using Jalveren.Components.Select;
using Jalveren.Components.Table;
using Microsoft.AspNetCore.Components;

namespace Jalveren.Pages.Duplicates
{
    /// <summary>
    /// The scan lists and their locations, then the chosen list's duplicate groups. Showing a
    /// result sets NavigationService.DuplicatesList (Header's list crumb); Header's first crumb
    /// clears it and raises ToDuplicatesRoute.
    /// </summary>
    [Route("/duplicates")]
    public partial class Duplicates : IDisposable
    {
        [Inject]
        private NavigationService NavigationService { get; set; }
        [Inject]
        private DuplicatesService DuplicatesService { get; set; }
        [Inject]
        private ScanningService ScanningService { get; set; }
        [Inject]
        private ImportantService ImportantService { get; set; }
        [Inject]
        private TrashService TrashService { get; set; }

        /// <summary>
        /// Built in OnInitialized before TableOptions, because the collapse rows' action column
        /// takes it.
        /// </summary>
        private TrashHelper TrashHelper;

        /// <summary>
        /// Null when ScanList holds no lists, since FirstOrDefault over no keys gives null.
        /// </summary>
        private string SelectedList;
        private string ListTitle = "";
        /// <summary>
        /// The list being renamed; null while the title field adds a list.
        /// </summary>
        private string EditedList;
        private bool IsListError;
        private bool IsShowDrivesModal;
        private bool IsScanning;
        /// <summary>
        /// Created anew by each Find and cancelled by OnToDuplicatesRoute; null until the first
        /// Find.
        /// </summary>
        private CancellationTokenSource Cancellation;

        private TableOptions<DuplicatesGroup> TableOptions;
        private readonly TableSort Sort = new();
        private readonly List<object> CheckOptions = new();

        /// <summary>
        /// Rebuilt from ScanList on every read, so the select always offers the current titles,
        /// each editable and removable.
        /// </summary>
        private List<SelectOption> ListOptions => DuplicatesService.ScanList.Keys
            .Select(title => new SelectOption { Label = title, Value = title, IsEdit = true, IsRemove = true })
            .ToList();

        protected override void OnInitialized()
        {
            TrashHelper = new TrashHelper(ScanningService, ImportantService, TrashService, TrashHelperType.Add)
            {
                OnStateHasChanged = () => InvokeAsync(StateHasChanged)
            };
            TableOptions = new TableOptions<DuplicatesGroup>
            {
                TableRowOptions = new List<TableRowOption>
                {
                    new() { Field = "Name", Label = TranslateService.GetTranslate("tableName"), Search = true },
                    new() { Field = "Count", Label = TranslateService.GetTranslate("tableCount"), Width = "80px" },
                    new() { Field = "Size", Label = TranslateService.GetTranslate("tableSize"), Width = "100px", Template = TableHelper.Size },
                    new() { Field = "Extension", Label = TranslateService.GetTranslate("tableType"), Width = "120px" }
                },
                TableCollapseOptions = new List<TableRowOption>
                {
                    new() { Field = "Name" },
                    new() { Field = "Size", Width = "100px", Template = TableHelper.Size },
                    new() { Field = "Date", Width = "160px" },
                    new() { Field = "Path" },
                    RowActions.Column(TrashHelper)
                }
            };
            // The page starts at the lists, as after Header's first crumb.
            NavigationService.DuplicatesList = null;
            SelectedList = DuplicatesService.ScanList.Keys.FirstOrDefault();
            NavigationService.ToDuplicatesRoute += OnToDuplicatesRoute;
        }

        private void OnToDuplicatesRoute()
        {
            // Header's crumb is not blocked while a search runs; leaving the result stops it.
            Cancellation?.Cancel();
            InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// AddList and UpdateList refuse a title that is taken.
        /// </summary>
        private void SaveList()
        {
            // EditedList decides whether ListTitle is added as a new list or becomes the new name
            // of EditedList.
            var isSaved = EditedList == null
                ? DuplicatesService.AddList(ListTitle)
                : DuplicatesService.UpdateList(EditedList, ListTitle);
            IsListError = !isSaved;
            // Only a saved title becomes the selection and returns the field to add mode; on
            // failure the typed title stays so it can be corrected.
            if (isSaved)
            {
                SelectedList = ListTitle;
                EditedList = null;
                ListTitle = "";
            }
        }

        private void OnRemoveList(SelectOption option)
        {
            DuplicatesService.RemoveList((string)option.Value);
            // Removing the shown list moves the selection to the first remaining title, or to null
            // when none remain.
            if (SelectedList == (string)option.Value)
            {
                SelectedList = DuplicatesService.ScanList.Keys.FirstOrDefault();
            }
        }

        private void OnDrivesConfirm(List<DriveInfoData> drives)
        {
            // Each chosen drive's path becomes a location of the selected list.
            drives.ForEach(drive => DuplicatesService.AddToList(SelectedList, drive.Path));
            IsShowDrivesModal = false;
        }

        /// <summary>
        /// Without reScan, GetDuplicates serves the locations it has cached and scans the rest.
        /// </summary>
        private async Task Find(bool reScan)
        {
            // Copied first so the search and the crumb use the list chosen at click time.
            var title = SelectedList;
            NavigationService.DuplicatesList = title;
            // Re-raises the route so Header draws the list crumb.
            NavigationService.ChangeCurrentRoute();
            Cancellation = new CancellationTokenSource();
            var ct = Cancellation.Token;
            IsScanning = true;
            try
            {
                // GetDuplicates runs synchronously inside Task.Run while the page redraws every
                // half second; a cancelled search that throws OperationCanceledException lands in
                // the catch below.
                var duplicates = await ScanRunner.Run(NavigationService,
                    () => Task.FromResult(DuplicatesService.GetDuplicates(title, reScan, ct)), StateHasChanged);
                CheckOptions.Clear();
                // Assumes every group has at least one item: a row takes name, size and extension
                // from its first file, and groups of 5 MB and 20 MB list the 20 MB one first.
                TableOptions.Data = duplicates.Values
                    .Select(items => new DuplicatesGroup
                    {
                        Name = items[0].Name, Count = items.Count, Size = items[0].Size, Extension = items[0].Extension, Items = items
                    })
                    .OrderByDescending(group => group.Size)
                    .ToList();
            }
            catch (OperationCanceledException)
            {
                // A cancelled search fills no table and goes back through the duplicates route
                // instead.
                NavigationService.GoToDuplicatesRoute();
            }

            IsScanning = false;
        }

        public void Dispose()
        {
            // Unhooks the handler so a disposed page no longer cancels or redraws on the route
            // event.
            NavigationService.ToDuplicatesRoute -= OnToDuplicatesRoute;
        }
    }
}
