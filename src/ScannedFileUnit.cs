/*
 * Pairs a scanned file's FileInfoData with the members shared through ScannedBaseUnit.
 */
namespace Jalveren
{
    public class ScannedFileUnit : ScannedBaseUnit
    {
        public FileInfoData File { get; set; }
    }
}
