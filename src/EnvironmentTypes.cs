/*
 * Distinguishes production from development; Production is zero and therefore the default value.
 */
namespace Jalveren
{
    public enum EnvironmentTypes
    {
        Production = 0,

        Development = 1,
    }
}
