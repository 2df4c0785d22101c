/*
 * Holds namespace-wide using directives; its Execute method does nothing.
 */
namespace Jalveren
{
    using System = global::System;
    using global::Microsoft.AspNetCore.Components;
    public class _Imports
    {
        protected void Execute()
        {
        }
    }
}
