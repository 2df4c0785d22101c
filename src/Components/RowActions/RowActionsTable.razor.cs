/*
 * Builds a table with a per-row actions column and keeps it in step with the important list and
 * the trash through service events. OnInitialized creates the TrashHelper, then the columns
 * (searchable name and path, size formatted by TableHelper.Size, then the actions column built
 * with that helper), then subscribes Refresh. Dispose removes both handlers so the services stop
 * holding the component.
 */
using System;
using System.Collections.Generic;
using Jalveren.Components.Table;
using Jalveren.Components.TableWrapper;
using Microsoft.AspNetCore.Components;

namespace Jalveren.Components.RowActions
{
    /// <summary>
    /// A table of the rows GetRows gives, with checkboxes, each row's menu, the checked rows'
    /// buttons and the TrashHelper modals. GetRows is asked again on every change of the important
    /// list or the trash; the new list makes the table refilter and the checks are dropped.
    /// </summary>
    public partial class RowActionsTable : ComponentBase, IDisposable
    {
        [Inject] private ScanningService ScanningService { get; set; }
        [Inject] private ImportantService ImportantService { get; set; }
        [Inject] private TrashService TrashService { get; set; }

        [Parameter] public Func<List<TableWrapperData>> GetRows { get; set; }
        [Parameter] public TrashHelperType Type { get; set; }
        [Parameter] public RowAction[] Actions { get; set; }

        private TrashHelper TrashHelper;
        private TableOptions<TableWrapperData> Options;
        private readonly TableSort Sort = new TableSort();
        private readonly List<object> CheckedRows = new List<object>();

        protected override void OnInitialized()
        {
            // Must come before Options, since RowActions.Column receives this helper; InvokeAsync
            // lets its redraw requests come from outside the renderer's context.
            TrashHelper = new TrashHelper(ScanningService, ImportantService, TrashService, Type)
            {
                OnStateHasChanged = () => InvokeAsync(StateHasChanged)
            };
            Options = new TableOptions<TableWrapperData>
            {
                Data = GetRows(),
                TableRowOptions = new List<TableRowOption>
                {
                    new TableRowOption { Field = "Name", Label = TranslateService.GetTranslate("tableName"), Search = true },
                    new TableRowOption { Field = "Path", Label = TranslateService.GetTranslate("tablePath"), Search = true },
                    new TableRowOption
                    {
                        Field = "Size",
                        Label = TranslateService.GetTranslate("tableSize"),
                        Template = TableHelper.Size
                    },
                    RowActions.Column(TrashHelper, Actions)
                }
            };
            // Subscribed only after Options exists, because Refresh writes Options.Data and would
            // fail on a null Options.
            ImportantService.OnUpdateTableData += Refresh;
            TrashService.OnChange += Refresh;
        }

        private void Refresh()
        {
            // The table notices new data by the list's reference, so a GetRows that hands back the
            // same list object would not make it refilter.
            Options.Data = GetRows();
            CheckedRows.Clear();
            InvokeAsync(StateHasChanged);
        }

        public void Dispose()
        {
            // The same Refresh method group yields an equal delegate, so removal matches the
            // earlier subscription.
            ImportantService.OnUpdateTableData -= Refresh;
            TrashService.OnChange -= Refresh;
        }
    }
}
