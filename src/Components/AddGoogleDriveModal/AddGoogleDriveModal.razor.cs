using Microsoft.AspNetCore.Components;

namespace Jalveren.Components.AddGoogleDriveModal
{
    /// <summary>
    /// Logic of add google drive modal component
    /// </summary>
    public partial class AddGoogleDriveModal
    {
        /// <summary>
        /// State of add google drive modal
        /// </summary>
        [Parameter] public bool IsOpen { get; set; }

        /// <summary>
        /// Action run after close
        /// </summary>
        [Parameter] public EventCallback OnClose { get; set; }

        /// <summary>
        /// Close modal
        /// </summary>
        private void OnCloseModal()
        {
            // Passes no argument and does not await, so this returns before the parent's handler
            // finishes; IsOpen is never changed here.
            OnClose.InvokeAsync(null);
        }
    }
}
