/*
 * Pairs the column being sorted with a boolean Direction.
 */
namespace Jalveren.Components.Table
{
    public class TableSort
    {
        public TableRowOption Option { get; set; }
        public bool Direction { get; set; }
    }
}
