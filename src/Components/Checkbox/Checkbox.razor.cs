/*
 * Renders a checkbox that keeps no state of its own: its look comes only from the IsChecked and
 * IsPartial parameters. Either parameter marks it active, and the check mark takes precedence over
 * the partial bar when both are set. A click reports the requested value through OnCheck, and the
 * box changes only when the parent passes new parameters back.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalveren.Components.Checkbox
{
    public class Checkbox : ComponentBase
    {
        private const string CheckedIcon =
            "<svg width=\"10\" height=\"8\" viewBox=\"0 0 10 8\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\">"
            + "<path d=\"M3.64987 7.03319C3.50987 7.03319 3.38152 6.98653 3.27652 6.88153L0.954869 4.55986C0.744869 4.34986 0.744869 4.0232 0.954869 3.8132C1.16487 3.6032 1.49152 3.6032 1.70152 3.8132L3.66153 5.76152L8.31653 1.11819C8.52653 0.908192 8.8532 0.908192 9.0632 1.11819C9.2732 1.32819 9.2732 1.65486 9.0632 1.86486L4.03486 6.88153C3.91819 6.98653 3.78987 7.03319 3.64987 7.03319Z\" fill=\"white\"></path>"
            + "</svg>";

        private const string PartialIcon =
            "<svg width=\"8\" height=\"2\" viewBox=\"0 0 8 2\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\">"
            + "<rect width=\"8\" height=\"2\" rx=\"0.5\" fill=\"white\"></rect>"
            + "</svg>";

        [Parameter] public bool IsChecked { get; set; }
        [Parameter] public bool IsPartial { get; set; }
        [Parameter] public EventCallback<bool> OnCheck { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // Neither checked nor partial leaves the class as "checkbox " with a trailing space.
            builder.AddAttribute(1, "class", "checkbox " + (IsChecked || IsPartial ? "active" : ""));
            // Always sends the inverse of IsChecked, so clicking a partial but unchecked box
            // requests true.
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnCheck.InvokeAsync(!IsChecked)));
            // The default action is cancelled and the click does not bubble, so onclick handlers
            // on enclosing elements do not also fire.
            builder.AddEventPreventDefaultAttribute(3, "onclick", true);
            builder.AddEventStopPropagationAttribute(4, "onclick", true);
            if (IsChecked)
            {
                builder.AddMarkupContent(5, CheckedIcon);
            }
            else if (IsPartial)
            {
                builder.AddMarkupContent(6, PartialIcon);
            }
            builder.CloseElement();
        }
    }
}
