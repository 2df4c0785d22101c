/*
 * Turns the given rows into TableWrapperData and sends each action to the single-item or range
 * call of ImportantService, TrashService or TrashHelper. Afterwards the checked list, if there is
 * one, is emptied and the owner is asked to re-render. Column builds one instance per row inside a
 * table cell template.
 */
using System.Collections.Generic;
using System.Linq;
using Jalveren.Components.Table;
using Jalveren.Components.TableWrapper;
using Microsoft.AspNetCore.Components;

namespace Jalveren.Components.RowActions
{
    public enum RowAction
    {
        MarkImportant,
        MoveToTrash,
        UnmarkImportant,
        Restore,
        RemoveForGood
    }

    /// <summary>
    /// The actions on table rows: a "..." menu for one Row, or a button per action for the checked
    /// Rows (cleared once acted on). Rows are TableWrapperData or DuplicatesTableDataListItem.
    /// Trashing and removing go through TrashHelper, whose OnStateHasChanged re-renders the owner.
    /// </summary>
    public partial class RowActions : ComponentBase
    {
        [Inject] private ImportantService ImportantService { get; set; }
        [Inject] private TrashService TrashService { get; set; }
        [Inject] private FileTypesService FileTypesService { get; set; }

        [Parameter] public TrashHelper TrashHelper { get; set; }
        [Parameter] public object Row { get; set; }
        [Parameter] public List<object> Rows { get; set; }
        /// <summary>
        /// Unless Column passes its own list, a row's menu offers marking important and moving to
        /// the trash.
        /// </summary>
        [Parameter] public RowAction[] Actions { get; set; } = { RowAction.MarkImportant, RowAction.MoveToTrash };

        /// <summary>
        /// The translation key is the enum name after a prefix, e.g. MoveToTrash looks up
        /// "rowActionMoveToTrash".
        /// </summary>
        private static string Label(RowAction action) => TranslateService.GetTranslate("rowAction" + action);

        private void Act(RowAction action, List<object> items)
        {
            // Duplicate rows are wrapped so that every service gets one row type; an item of any
            // other type fails the cast.
            List<TableWrapperData> rows = items.Select(item =>
                item as TableWrapperData ?? new TableWrapperData(FileTypesService, (DuplicatesTableDataListItem)item)
            ).ToList();
            // One row takes the single-item call, as from a row's menu or a single check; zero or
            // several rows take the range call.
            bool one = rows.Count == 1;

            switch (action)
            {
                case RowAction.MarkImportant when one:
                    ImportantService.Add(rows[0]);
                    break;
                case RowAction.MarkImportant:
                    ImportantService.AddRange(rows);
                    break;
                case RowAction.MoveToTrash when one:
                    TrashHelper.OnAddToTrash(rows[0]);
                    break;
                case RowAction.MoveToTrash:
                    TrashHelper.OnAddToTrashRange(rows);
                    break;
                // Unmarking has only a range call, even for one row.
                case RowAction.UnmarkImportant:
                    ImportantService.RemoveRange(rows);
                    break;
                case RowAction.Restore when one:
                    TrashService.Restore(rows[0]);
                    break;
                case RowAction.Restore:
                    TrashService.RestoreRange(rows);
                    break;
                case RowAction.RemoveForGood when one:
                    TrashHelper.OnRemove(rows[0]);
                    break;
                case RowAction.RemoveForGood:
                    TrashHelper.OnRemoveRange(rows);
                    break;
            }

            // A single row's menu has no Rows, hence the null check; clearing stops the rows that
            // were acted on from staying checked.
            Rows?.Clear();
            // Runs after every action, including those that do not go through TrashHelper, such as
            // marking important.
            TrashHelper.OnStateHasChanged?.Invoke();
        }

        /// <summary>
        /// A table column (Field must name a row property, here Path) holding the row's menu.
        /// </summary>
        public static TableRowOption Column(TrashHelper trashHelper, params RowAction[] actions) => new TableRowOption
        {
            Field = "Path",
            Width = "40px",
            Template = (value, row) => builder =>
            {
                builder.OpenComponent<RowActions>(0);
                builder.AddAttribute(1, nameof(TrashHelper), trashHelper);
                builder.AddAttribute(2, nameof(Row), row);
                // An empty actions list leaves the attribute out, so the component keeps its
                // default Actions.
                if (actions.Length > 0)
                {
                    builder.AddAttribute(3, nameof(Actions), actions);
                }
                builder.CloseComponent();
            }
        };
    }
}
