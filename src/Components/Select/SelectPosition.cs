namespace Jalveren.Components.Select
{
    /// <summary>
    /// Select Position.
    /// </summary>
    public enum SelectPosition
    {
        /// <summary>
        /// Left adds the select-options-left class, and any other value adds select-options-right.
        /// </summary>
        Left = 0,

        Right = 1
    }
}
