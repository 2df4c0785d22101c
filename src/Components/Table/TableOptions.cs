using System.Collections.Generic;

namespace Jalveren.Components.Table
{
    /// <summary>
    /// Rows and columns of a table. Clone is shallow: the copy keeps the same Data list, which the
    /// table compares by reference to notice new data.
    /// </summary>
    public class TableOptions<T>
    {
        public List<T> Data { get; set; } = new List<T>();
        public List<TableRowOption> TableRowOptions { get; set; } = new List<TableRowOption>();
        public List<TableRowOption> TableCollapseOptions { get; set; } = new List<TableRowOption>();

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
