using Microsoft.AspNetCore.Components;

namespace Jalveren.Components.Table
{
    [Route("/tablecomponent")]
    public partial class TableComponent<TItem> : TableComponentBase<TItem>
    {
    }
}
