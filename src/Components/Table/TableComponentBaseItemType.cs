namespace Jalveren.Components.Table
{
    /// <summary>
    /// Item Types.
    /// </summary>
    public enum TableComponentBaseItemType
    {
        /// <summary>
        /// Kind of a table item. Row is 0 and is the default.
        /// </summary>
        Row = 0,

        CollapseRow = 1
    }
}
