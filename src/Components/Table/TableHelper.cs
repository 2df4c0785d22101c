using System.Collections.Generic;
using Microsoft.AspNetCore.Components;

namespace Jalveren.Components.Table
{
    /// <summary>
    /// Column templates and the check bookkeeping that pages using TableComponent share.
    /// </summary>
    public static class TableHelper
    {
        /// <summary>
        /// A byte count as "1.5 KB".
        /// </summary>
        public static RenderFragment Size(object value, object row) =>
            builder => builder.AddContent(0, Helper.ByteToStringFormat((long)value));

        /// <summary>
        /// The row's name, marked "deleted" once its folder or file went to the trash.
        /// </summary>
        public static RenderFragment Name(object value, object row) => builder =>
        {
            var data = row as TableWrapper.TableWrapperData;
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", data?.Data?.IsDeleted == true || data?.FileData?.IsDeleted == true ? "deleted" : null);
            builder.AddContent(2, value);
            builder.CloseElement();
        };

        /// <summary>
        /// The image whose path the column's field holds, e.g. a type icon.
        /// </summary>
        public static RenderFragment Icon(object value, object row) => builder =>
        {
            builder.OpenElement(0, "img");
            builder.AddAttribute(1, "src", value);
            builder.CloseElement();
        };

        /// <summary>
        /// Keeps the page's CheckOptions in step with a check; a group check may send rows that
        /// are already checked, so an item is added once.
        /// </summary>
        public static void Check(List<object> checkOptions, TableRowCheckEventArgs e)
        {
            if (!e.Checked)
            {
                checkOptions.Remove(e.Item);
            }
            else if (!checkOptions.Contains(e.Item))
            {
                checkOptions.Add(e.Item);
            }
        }
    }
}
