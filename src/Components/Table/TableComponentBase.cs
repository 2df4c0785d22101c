/*
 * Renders a generic table that holds in ShowData only a window of up to 30 entries from a flat
 * list: the rows of Options.Data, with the copies of at most one expanded row placed right after
 * it. FilterData rebuilds that window from ShowIndex, CollapseIndex, CollapseData and the search
 * text. Search, scrolling, expanding and data changes each update those fields first and then call
 * it. The browser script reports scroll offsets through OnScroll, using the reference handed over
 * after each render. Check changes go out through callbacks, and the checked set is read back from
 * CheckOptions; filter and sort changes are written into the passed objects and then raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Jalveren.Components.Select;
using Jalveren.Components.Checkbox;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Jalveren.Components.Table
{
    public class TableComponentBase<T> : ComponentBase, IDisposable
    {
        [Inject] private IJSRuntime JsRuntime { get; set; }

        [Parameter] public TableOptions<T> Options { get; set; }
        /// <summary>
        /// Items currently checked, tested with Contains; OnCheckAll, GetCollapseIsChecked and
        /// GetCollapseIsPartial read it, so it must be set before they run.
        /// </summary>
        [Parameter] public List<object> CheckOptions { get; set; }
        /// <summary>
        /// Sets the order of each group: 0 sorts entries by Date ascending, any other value
        /// descending; the first entry after sorting is the one OnCheckAll and OnCollapseCheck may
        /// leave out.
        /// </summary>
        [Parameter] public int CheckType { get; set; }
        
        [Parameter] public EventCallback<T> OnRowMouseEnter { get; set; }
        [Parameter] public EventCallback<T> OnRowMouseLeave { get; set; }
        [Parameter] public EventCallback<T> OnRowClick { get; set; }
        [Parameter] public EventCallback<T> OnRowContextMenu { get; set; }
        [Parameter] public EventCallback<TableRowCheckEventArgs> OnRowCheck { get; set; }
        [Parameter] public EventCallback<List<TableRowCheckEventArgs>> OnRowCheckAll { get; set; }

        [Parameter] public List<TableFilter> Filters { get; set; }
        [Parameter] public EventCallback<TableFilter> OnFilter { get; set; }

        [Parameter] public TableSort Sort { get; set; }
        [Parameter] public EventCallback<TableSort> OnSort { get; set; }

        [Parameter] public bool CanCollapse { get; set; }
        /// <summary>
        /// Called afresh on every use; the check methods sort the returned list in place.
        /// </summary>
        [Parameter] public Func<T, List<object>> GetCollapseRows { get; set; } // Collapse data

        [Parameter] public EventCallback<object> OnCollapseRowClick { get; set; }
        [Parameter] public EventCallback<object> OnCollapseRowMouseLeave { get; set; }
        [Parameter] public EventCallback<object> OnCollapseRowContextMenu { get; set; }

        /// <summary>
        /// Clone of the last Options, kept so OnParametersSet can tell whether Data changed.
        /// </summary>
        private TableOptions<T> PreviousOptions { get; set; }

        /// <summary>
        /// The last two scroll offsets OnScroll acted on; their difference decides the step sent to
        /// the script.
        /// </summary>
        private double CurrentScrollTop { get; set; }
        private double PreviousScrollTop { get; set; }

        private string Search = "";

        /// <summary>
        /// Position in the flat list the window is built around; OnScroll keeps it at 0 or at least
        /// 10.
        /// </summary>
        protected int ShowIndex { get; set; }
        protected List<object> CollapseData { get; set; }
        protected List<TableComponentBaseItem> ShowData = new();
        /// <summary>
        /// -1 means no row is expanded and CollapseData is unused.
        /// </summary>
        protected int CollapseIndex = -1;
        private DotNetObjectReference<TableComponentBase<T>> component;

        /// <summary>
        /// Flattens Options.Data with CollapseData after the row at CollapseIndex, then cuts a
        /// window of up to 30 entries starting ten before ShowIndex. For example, ShowIndex 40 over
        /// 100 entries gives entries 30 to 59; ShowIndex 0 gives 0 to 29. Copies always pass; data
        /// rows only through the search below.
        /// </summary>
        private void FilterData()
        {
            List<TableComponentBaseItem> displayTableDataList = new List<TableComponentBaseItem>();

            List<TableComponentBaseItem> filteredData = new List<TableComponentBaseItem>();
            
            for (int i = 0; i < Options.Data.Count; i++)
            {
                filteredData.Add(new TableComponentBaseItem
                {
                    Type = TableComponentBaseItemType.Row,
                    Item = Options.Data[i]
                });

                if (CollapseIndex != i) continue;
                
                for (int k = 0; k < CollapseData.Count; k++)
                {
                    filteredData.Add(new TableComponentBaseItem
                    {
                        Type = TableComponentBaseItemType.CollapseRow,
                        Item = CollapseData[k]
                    });
                }
            }
            
            int start = ShowIndex == 0 ? ShowIndex : ShowIndex - 10;
            int end = start + 30 > filteredData.Count ? filteredData.Count : start + 30;
            
            for (int i = start; i < end; i++) {
                if (filteredData[i].Type == TableComponentBaseItemType.CollapseRow)
                {
                    displayTableDataList.Add(filteredData[i]);
                }
                else
                {
                    // Search runs only on data rows inside the window, so ShowData can hold fewer
                    // than 30 entries. A row matches if any searchable column contains the text,
                    // ignoring case; a null value counts as empty. A row with no searchable column
                    // never matches.
                    foreach (var rowOption in Options.TableRowOptions.Where(rowOption => rowOption.Search))
                    {
                        // Each searchable Field must name a public property of the row's runtime
                        // type.
                        PropertyInfo property = filteredData[i].Item.GetType().GetProperty(rowOption.Field);
                        string value = property.GetValue(filteredData[i].Item)?.ToString() ?? "";

                        if (value.ToLower().Contains(Search.ToLower()))
                        {
                            displayTableDataList.Add(filteredData[i]);
                            break;
                        }
                    }
                }
            }

            ShowData = displayTableDataList;
            // This also runs from the script's scroll call, outside Blazor's own event handling,
            // so the re-render is requested here.
            StateHasChanged();
        }

        protected override void OnInitialized()
        {
            // Builds the first window; OnParametersSet rebuilds it once more on the first pass, as
            // PreviousOptions is still null.
            FilterData();
        }

        protected override void OnAfterRender(bool firstRender)
        {
            // One reference for the table's life, handed to the script after each render.
            component ??= DotNetObjectReference.Create(this);
            JsRuntime.InvokeVoidAsync("Table.SetDotNetReference", component);
        }

        public void Dispose()
        {
            component?.Dispose();
        }

        protected override void OnParametersSet()
        {
            // Only a change in Data, as judged by !=, returns to the top and rebuilds; other
            // option changes leave ShowData as it is.
            if (PreviousOptions == null || PreviousOptions.Data != Options.Data)
            {
                ShowIndex = 0;
                FilterData();
            }

            // Stored after the check, so the next call compares against these parameters.
            PreviousOptions = Options.Clone() as TableOptions<T>;
        }

        protected void OnSearch(ChangeEventArgs e)
        {
            // Each new search starts again from the top of the list.
            Search = e.Value.ToString();
            ShowIndex = 0;
            FilterData();
        }

        /// <summary>
        /// A column's Template gets the property value, or null when the row's type has no such
        /// property, plus the whole row; without a Template the value's text is written at sequence
        /// 1.
        /// </summary>
        protected RenderFragment GetRowValue(T item, TableRowOption tableRowOption)
        {
            PropertyInfo field = item.GetType().GetProperty(tableRowOption.Field);


            if (tableRowOption.Template != null)
            {
                return tableRowOption.Template(field != null ? field.GetValue(item) : null, item);
            }

            return builder => { builder.AddContent(1, field.GetValue(item).ToString()); };
        }

        /// <summary>
        /// Works as GetRowValue does, for group entries whose type is known only at run time.
        /// </summary>
        protected RenderFragment GetCollapseRowValue(object item, TableRowOption tableRowOption)
        {
            PropertyInfo field = item.GetType().GetProperty(tableRowOption.Field);


            if (tableRowOption.Template != null)
            {
                return tableRowOption.Template(field != null ? field.GetValue(item) : null, item);
            }

            return builder => { builder.AddContent(1, field.GetValue(item).ToString()); };
        }

        /// <summary>
        /// Without groups every row is reported. With groups only the entries are reported, never
        /// the rows; each group is sorted as CheckType says, and while nothing is checked its first
        /// entry is skipped. For example, with CheckType 0 and nothing checked, a group of three
        /// reports its two later-dated entries.
        /// </summary>
        protected void OnCheckAll(bool isChecked)
        {
            List<TableRowCheckEventArgs> TableRowCheckEventArgsList = new List<TableRowCheckEventArgs>();

            if (!CanCollapse)
            {
                for (int i = 0; i < Options.Data.Count; i++)
                {
                    TableRowCheckEventArgsList.Add(new TableRowCheckEventArgs
                    {
                        Item = Options.Data[i],
                        Checked = isChecked
                    });
                }
            }
            else
            {
                int first = ((CheckOptions.Count == 0) ? 1 : 0);
                for (int i = 0; i < Options.Data.Count; i++)
                {
                    List<object> collapseRow = GetCollapseRows(Options.Data[i]);

                    // Entries are compared as DuplicatesTableDataListItem by Date, so every entry
                    // must be of that type.
                    collapseRow.Sort((a, b) =>
                    {
                        DuplicatesTableDataListItem aCast = a as DuplicatesTableDataListItem;
                        DuplicatesTableDataListItem bCast = b as DuplicatesTableDataListItem;
                        return CheckType == 0 ? aCast.Date.CompareTo(bCast.Date) : bCast.Date.CompareTo(aCast.Date);
                    });

                    for (int j = first; j < collapseRow.Count; j++)
                    {
                        TableRowCheckEventArgsList.Add(new TableRowCheckEventArgs
                        {
                            Item = collapseRow[j],
                            Checked = isChecked
                        });
                    }
                }
            }

            // The whole list goes out in one callback; the parent updates CheckOptions from it.
            OnRowCheckAll.InvokeAsync(TableRowCheckEventArgsList);
        }

        protected void OnCheck(object item, bool isChecked)
        {
            OnRowCheck.InvokeAsync(new TableRowCheckEventArgs
            {
                Item = item,
                Checked = isChecked
            });
        }

        protected void OnFilterSelect(TableFilter filter, SelectOption option)
        {
            // Raising only on a change keeps a reselection of the current option from filtering
            // again.
            if (filter.Value != option)
            {
                filter.Value = option;
                OnFilter.InvokeAsync(filter);
            }
        }

        /// <summary>
        /// Non-sortable columns are ignored. Clicking the sorted column flips Direction; any other
        /// column becomes the sorted one with Direction false. The shared Sort object is changed in
        /// place before it is raised.
        /// </summary>
        protected void OnTableSort(TableRowOption option)
        {
            if (!option.Sort)
                return;
            
            if (Sort.Option == option)
            {
                Sort.Direction = !Sort.Direction;
            }
            else
            {
                Sort.Option = option;
                Sort.Direction = false;
            }

            OnSort.InvokeAsync(Sort);
        }

        protected void OnCollapse(int index)
        {
            // Maps a ShowData position back to an Options.Data index. Rows past the expanded one
            // are shifted back by its copies. For example, ShowIndex 30, index 5, expanded row 20
            // and 3 copies give 25 - 3 = 22. At the top the window starts at 0, as in FilterData.
            int start = ShowIndex == 0 ? 0 : ShowIndex - 10;
            int collapseIndex = (((CollapseIndex != -1) && ((start + index) > CollapseIndex)) ? (start + index - CollapseData.Count) : (start + index));
            // Clicking the expanded row again closes it; any other row replaces the open group,
            // since only one can be open.
            if (CollapseIndex == collapseIndex)
            {
                this.CollapseIndex = -1;
                this.CollapseData = null;
            }
            else
            {
                CollapseIndex = collapseIndex;
                // The entry at index must be a data row for the cast to T.
                CollapseData = GetCollapseRows((T)ShowData[index].Item);
            }

            FilterData();
        }

        /// <summary>
        /// Total entries over all groups, calling GetCollapseRows once per row.
        /// </summary>
        protected int GetCollapseDataCount()
        {
            int collapseDataCount = 0;
            for (int i = 0; i < Options.Data.Count; i++)
            {
                collapseDataCount += GetCollapseRows(Options.Data[i]).Count;
            }

            return collapseDataCount;
        }

        /// <summary>
        /// True when every entry of the group is in CheckOptions; an empty group counts as checked.
        /// </summary>
        protected bool GetCollapseIsChecked(T item)
        {
            bool isChecked = true;
            List<object> collapseRow = GetCollapseRows(item);
            for (int i = 0; i < collapseRow.Count; i++)
            {
                if (!CheckOptions.Contains(collapseRow[i]))
                {
                    isChecked = false;
                    break;
                }
            }

            return isChecked;
        }

        /// <summary>
        /// True when some but not all entries are checked, so 2 of 5 gives true; an empty group
        /// gives false.
        /// </summary>
        protected bool GetCollapseIsPartial(T item)
        {
            int count = 0;
            List<object> collapseRow = GetCollapseRows(item);
            for (int i = 0; i < collapseRow.Count; i++)
            {
                if (CheckOptions.Contains(collapseRow[i]))
                {
                    count++;
                }
            }

            return count != 0 && count != collapseRow.Count;
        }

        /// <summary>
        /// Sends one callback per entry. When the group is wholly or partly checked all entries are
        /// sent; when none is, the first after sorting is left out, so checking a group of four
        /// with none checked sends three.
        /// </summary>
        protected void OnCollapseCheck(T item, bool isChecked)
        {
            List<object> collapseRow = GetCollapseRows(item);
            collapseRow.Sort((a, b) =>
            {
                DuplicatesTableDataListItem aCast = a as DuplicatesTableDataListItem;
                DuplicatesTableDataListItem bCast = b as DuplicatesTableDataListItem;
                return CheckType == 0 ? aCast.Date.CompareTo(bCast.Date) : bCast.Date.CompareTo(aCast.Date);
            });

            bool isGroupChecked = GetCollapseIsChecked(item);
            bool isPartial = GetCollapseIsPartial(item);
            int first = ((isGroupChecked || isPartial) ? 0 : 1);
            for (int i = first; i < collapseRow.Count; i++)
            {
                OnRowCheck.InvokeAsync(new TableRowCheckEventArgs
                {
                    Item = collapseRow[i],
                    Checked = isChecked
                });
            }
        }

        /// <summary>
        /// Called by the browser script with the scroll offset in pixels; rows count as 36 px high.
        /// For example, 1440 px gives index 40, and with 45 entries in all the clamp below lowers
        /// it to 35.
        /// </summary>
        [JSInvokable]
        public void OnScroll(double scrollTop)
        {
            int newIndex = (int)(scrollTop / 36);
            
            if (newIndex + 10 > Options.Data.Count + (CollapseData?.Count ?? 0))
            {
                newIndex = Options.Data.Count + (CollapseData?.Count ?? 0) - 10;
            }

            // After that clamp, so a list of fewer than 20 entries (a large group just closed)
            // starts at the top rather than before it.
            if (newIndex - 10 < 0)
            {
                newIndex = 0;
            }
            
            
            // A move of under ten rows keeps the current window, which still covers ten entries
            // above and twenty below ShowIndex.
            if (Math.Abs(ShowIndex - newIndex) < 10)
            {
                return;
            }

            // When moving down past index 20 the script gets a step: the scroll delta when the
            // last two deltas match, else 360 px, ten rows at 36 px. For example, offsets 0, 1440
            // and then 2880 give 1440.
            if (newIndex > ShowIndex && newIndex > 20)
            {
                JsRuntime.InvokeVoidAsync(
                    "Table.ScrollToStep",
                    CurrentScrollTop - PreviousScrollTop == scrollTop - CurrentScrollTop
                        ? scrollTop - CurrentScrollTop
                        : 360);
            }
            
            // The offsets shift only when the window moves, so ignored small scrolls do not count
            // toward the deltas.
            PreviousScrollTop = CurrentScrollTop;
            CurrentScrollTop = scrollTop;
            ShowIndex = newIndex;
            FilterData();
        }

        /// <summary>
        /// Lets the parent clear all checks; every row or entry is reported unchecked, under the
        /// same group rules as OnCheckAll.
        /// </summary>
        public void UnCheck()
        {
            OnCheckAll(false);
        }
    }
}
