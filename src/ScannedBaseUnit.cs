namespace Jalveren
{
    /// <summary>
    /// Common base of the scanned folders and files; callers tell the two apart by their exact type.
    /// </summary>
    public class ScannedBaseUnit
    {
        public bool IsDeleted { get; set; }
    }
}
