using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Jalveren.Components.Select
{
    /// <summary>
    /// Select Option Class.
    /// </summary>
    public class SelectOption
    {
        /// <summary>
        /// Selected Label.
        /// </summary>
        public string SelectedLabel { get; set; }

        /// <summary>
        /// Label.
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Value.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Options.
        /// </summary>
        public List<SelectOption> Options { get; set; }

        /// <summary>
        /// Is Editable.
        /// </summary>
        public bool IsEdit { get; set; }

        /// <summary>
        /// Is Removable.
        /// </summary>
        public bool IsRemove { get; set; }
    }

    public partial class Select : ComponentBase
    {
        #region Bindings
        /// <summary>
        /// Width.
        /// </summary>
        [Parameter]
        public string Width { get; set; }

        /// <summary>
        /// Position.
        /// </summary>
        [Parameter]
        public SelectPosition Position { get; set; }

        /// <summary>
        /// Options.
        /// </summary>
        [Parameter]
        public List<SelectOption> Options { get; set; }

        /// <summary>
        /// Label.
        /// </summary>
        [Parameter]
        public string Label { get; set; }

        /// <summary>
        /// Value.
        /// </summary>
        [Parameter]
        public SelectOption Value { get; set; }

        /// <summary>
        /// On Select.
        /// </summary>
        [Parameter]
        public EventCallback<SelectOption> OnSelect { get; set; }

        /// <summary>
        /// On Edit.
        /// </summary>
        [Parameter]
        public EventCallback<SelectOption> OnEdit { get; set; }

        /// <summary>
        /// On Remove.
        /// </summary>
        [Parameter]
        public EventCallback<SelectOption> OnRemove { get; set; }
        #endregion
        #region Properties & Variables
        /// <summary>
        /// Drives whether the options panel gets the active class. Clicking the label or the value
        /// toggles it, and losing focus on the wrapper closes it.
        /// </summary>
        private bool IsOpen;
        #endregion

        /// <summary>
        /// On Select Click.
        /// </summary>
        /// <param name="option">Select Option.</param>
        private void OnSelectClick(SelectOption option)
        {
            // Closed before the callback so the panel is already marked shut when the parent
            // re-renders with the new value.
            IsOpen = false;

            // Not awaited, so this method returns before the parent's handler finishes and any
            // exception from that handler is not observed here.
            OnSelect.InvokeAsync(option);
        }

        /// <summary>
        /// On Select Edit.
        /// </summary>
        /// <param name="option">Select Option.</param>
        private void OnSelectEdit(SelectOption option)
        {
            // Edit and remove buttons stop propagation, so the row's select click never runs. This
            // handler must close the panel itself.
            IsOpen = false;

            // The edit button is rendered only when the option has IsEdit set and OnEdit has a
            // delegate.
            OnEdit.InvokeAsync(option);
        }

        /// <summary>
        /// On Select Remove.
        /// </summary>
        /// <param name="option">Select Option.</param>
        private void OnSelectRemove(SelectOption option)
        {
            // Same closing rule as edit, because the remove button's click does not bubble up to
            // the row.
            IsOpen = false;

            // The remove button is rendered only when the option has IsRemove set and OnRemove has
            // a delegate.
            OnRemove.InvokeAsync(option);
        }
    }
}
