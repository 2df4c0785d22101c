/*
 * A row's check change; TableHelper.Check adds Item when Checked and removes it otherwise.
 */
namespace Jalveren.Components.Table
{
    public class TableRowCheckEventArgs
    {
        public object Item { get; set; }
        public bool Checked { get; set; }
    }
}
