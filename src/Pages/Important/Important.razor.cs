/*
 * Lists the files marked important as table rows, each offering unmark and move-to-trash actions.
 */
using System.Collections.Generic;
using System.Linq;
using Jalveren.Components.RowActions;
using Jalveren.Components.TableWrapper;
using Microsoft.AspNetCore.Components;

namespace Jalveren.Pages.Important
{
    [Route("/important")]
    public partial class Important
    {
        [Inject]
        private ImportantService ImportantService { get; set; }

        private readonly RowAction[] Actions = { RowAction.UnmarkImportant, RowAction.MoveToTrash };

        /// <summary>
        /// Builds new rows from ImportantData on every call, so the table follows the current
        /// marks.
        /// </summary>
        private List<TableWrapperData> GetRows() =>
            ImportantService.ImportantData.Select(item => new TableWrapperData(item)).ToList();
    }
}
