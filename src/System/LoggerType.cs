/*
 * Internal logger severity levels in the System namespace; Warnings is zero and the default.
 */
namespace System
{
    internal enum LoggerType
    {
        Warnings = 0,

        Errors = 1
    }
}
