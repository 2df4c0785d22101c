namespace Jalveren
{
    /// <summary>
    /// Add moves an item to the trash, Remove deletes it. Add is 0 and is the default.
    /// </summary>
    public enum TrashHelperType
    {
        Add = 0,

        Remove = 1
    }
}
