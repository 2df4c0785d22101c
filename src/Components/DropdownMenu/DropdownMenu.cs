using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Jalveren.Components.DropdownMenu
{
    /// <summary>
    /// Dropdown Menu Option.
    /// </summary>
    public class DropdownMenuOption
    {
        /// <summary>
        /// Id.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Label.
        /// </summary>
        public string Label { get; set; }
    }

    public partial class DropdownMenu : ComponentBase
    {
        #region Bindings
        /// <summary>
        /// Open.
        /// </summary>
        [Parameter]
        public bool IsOpen { get; set; }

        /// <summary>
        /// Options.
        /// </summary>
        [Parameter]
        public List<DropdownMenuOption> Options { get; set; }

        /// <summary>
        /// On Select.
        /// </summary>
        [Parameter]
        public EventCallback<DropdownMenuOption> OnSelect { get; set; }
        #endregion
        #region Properties & Variables
        /// <summary>
        /// Used only to read the window height through the GetWindowHeight script defined in the
        /// markup.
        /// </summary>
        [Inject]
        private IJSRuntime JsRuntime { get; set; }

        /// <summary>
        /// When true the list gets the top class so it opens above the button instead of below it.
        /// </summary>
        private bool IsTop { get; set; } = false;
        #endregion

        /// <summary>
        /// On Open Click.
        /// </summary>
        /// <param name="e">Event.</param>
        private async void OnOpenClick(MouseEventArgs e)
        {
            // Returns window.innerHeight, the viewport that e.ClientY is measured in.
            int windowHeight = await JsRuntime.InvokeAsync<int>("GetWindowHeight");

            // 160 px is the room kept for the list. For example, with a height of 900 a click at Y
            // 760 gives 920 > 900, so the list opens upward.
            IsTop = (e.ClientY + 160) > windowHeight;

            IsOpen = !IsOpen;

            // Re-render is requested by hand because an async void handler resumes after the event
            // cycle that would normally trigger one.
            InvokeAsync(() => StateHasChanged());
        }

        /// <summary>
        /// On Option Click.
        /// </summary>
        /// <param name="option">Option.</param>
        private async Task OnOptionClick(DropdownMenuOption option)
        {
            // The menu closes once the callback has succeeded; its failure reaches the renderer.
            await OnSelect.InvokeAsync(option);

            IsOpen = false;
        }
    }
}
