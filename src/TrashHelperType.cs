namespace Jalveren
{
    /// <summary>
    /// Trash moves an item to the trash, Remove deletes it. Trash is 0 and is the default.
    /// </summary>
    public enum TrashHelperType
    {
        Trash = 0,

        Remove = 1
    }
}
