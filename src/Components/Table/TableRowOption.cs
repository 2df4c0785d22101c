using System;
using Microsoft.AspNetCore.Components;

namespace Jalveren.Components.Table
{
    /// <summary>
    /// One column: Field names the row's property (read by reflection); Template, when set, gets
    /// that property's value and the row.
    /// </summary>
    public class TableRowOption
    {
        public string Field { get; set; }
        public string Label { get; set; }
        public string Width { get; set; }
        public bool Search { get; set; }
        public bool Sort { get; set; }
        public Func<object, object, RenderFragment> Template { get; set; }
    }
}
