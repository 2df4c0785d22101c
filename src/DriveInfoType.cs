/*
 * Tells local from network drives; no member is zero, so default(DriveInfoType) names neither.
 */
namespace Jalveren
{
    public enum DriveInfoType
    {
        LocalDrive = 1,

        NetworkDrive = 2
    }
}
