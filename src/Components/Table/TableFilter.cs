/*
 * Settings of one filter dropdown: where it sits, its width and label, its SelectOption choices
 * and the currently set Value.
 */
using System.Collections.Generic;
using Jalveren.Components.Select;

namespace Jalveren.Components.Table
{
    public class TableFilter
    {
        public SelectPosition Position { get; set; }
        public string Width { get; set; }
        public string Label { get; set; }
        public List<SelectOption> Options { get; set; }
        public SelectOption Value { get; set; }
    }
}
