/*
 * An untyped Item paired with a TableComponentBaseItemType tag; readers cast Item themselves.
 */
namespace Jalveren.Components.Table
{
    public class TableComponentBaseItem
    {
        public TableComponentBaseItemType Type { get; set; }
        public object Item { get; set; }
    }
}
