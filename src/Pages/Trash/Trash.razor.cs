using System.Collections.Generic;
using System.Linq;
using Jalveren.Components.RowActions;
using Jalveren.Components.TableWrapper;
using Microsoft.AspNetCore.Components;

namespace Jalveren.Pages.Trash
{
    [Route("/trash")]
    public partial class Trash
    {
        [Inject]
        private TrashService TrashService { get; set; }

        private readonly RowAction[] Actions = { RowAction.Restore, RowAction.RemoveForGood };

        /// <summary>
        /// The trash holds the tables' own rows, so restoring one clears IsDeleted where it is shown.
        /// </summary>
        private List<TableWrapperData> GetRows() => TrashService.TrashData.ToList();
    }
}
