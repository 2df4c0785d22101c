/*
 * Enumerates modal button colors; GRAY is zero, so it is the default.
 */
namespace Jalveren.Components.Modal
{
    public enum ModalButtonDataColor
    {
        GRAY = 0,

        RED = 1,

        GREEN = 2
    }
}
