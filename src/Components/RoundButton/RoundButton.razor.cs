/*
 * Renders a clickable round div whose CSS class and inline SVG icon are chosen from the Type
 * parameter, and forwards each click to the parent's OnClick callback. The class is "roundButton"
 * followed by the enum member's name. For example, Type Eye gives "roundButtonEye". Each defined
 * enum value has its own icon branch, while a value outside the enum gets a class built from its
 * number and no icon.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalveren.Components.RoundButton
{
    public class RoundButton : ComponentBase
    {
        /// <summary>
        /// Numbering starts at 1, so Eye=1 through Remove=5. An unset Type keeps the default 0,
        /// which matches no member and renders class "roundButton0" with no icon.
        /// </summary>
        public enum RoundButtonType
        {
            Eye = 1,
            Play,
            Close,
            Edit,
            Remove
        }

        [Parameter] public RoundButtonType Type { get; set; }
        [Parameter] public EventCallback OnClick { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // The mouse arguments are dropped by OnClickLocal. Passing this as the receiver also
            // lets this component re-render after the click.
            builder.AddAttribute(1, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClickLocal));
            builder.AddAttribute(2, "class", "roundButton" + Type.ToString());

            // Each icon uses its own sequence number (3 to 7), so a change of Type replaces the
            // icon frame instead of patching it.
            if (Type == RoundButtonType.Eye)
            {
                builder.AddMarkupContent(3, "<svg width=\"12\" height=\"8\" viewBox=\"0 0 12 8\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><path fill-rule=\"evenodd\" clip-rule=\"evenodd\" d=\"M4.06885 4.00004C4.06885 2.93456 4.93456 2.06885 6.00004 2.06885C7.06553 2.06885 7.93124 2.93456 7.93124 4.00004C7.93124 5.06553 7.06553 5.93124 6.00004 5.93124C4.93456 5.93124 4.06885 5.06553 4.06885 4.00004ZM5.41403 3.86686C5.41403 3.62712 5.6138 3.42734 5.85354 3.42734V2.78805C5.26752 2.78805 4.78805 3.26752 4.77473 3.86686H5.41403Z\" fill=\"white\"></path>\r\n            <path fill-rule=\"evenodd\" clip-rule=\"evenodd\" d=\"M6 0.137695C8.8768 0.137695 11.2075 2.78808 11.8602 3.60051C12.0466 3.84025 12.0466 4.17321 11.8602 4.39963C11.2075 5.21206 8.8768 7.86244 6 7.86244C3.1232 7.86244 0.792453 5.21206 0.139845 4.39963C-0.0466149 4.15989 -0.0466149 3.82693 0.139845 3.60051C0.792453 2.78808 3.1232 0.137695 6 0.137695ZM3.20311 4.00007C3.20311 5.54502 4.45505 6.79696 6 6.79696C7.54495 6.79696 8.79689 5.54502 8.79689 4.00007C8.79689 2.45512 7.54495 1.20318 6 1.20318C4.45505 1.20318 3.20311 2.45512 3.20311 4.00007Z\" fill=\"white\"></path></svg>");
            }
            else if (Type == RoundButtonType.Play)
            {
                builder.AddMarkupContent(4, "<svg width=\"6\" height=\"8\" viewBox=\"0 0 6 8\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"M5.3 4.39909C5.56667 4.19909 5.56667 3.79909 5.3 3.59909L1.3 0.599092C0.970381 0.351878 0.5 0.58707 0.5 0.999092L0.5 6.99909C0.5 7.41111 0.970382 7.64631 1.3 7.39909L5.3 4.39909Z\" fill=\"white\"></path></svg>");
            }
            else if (Type == RoundButtonType.Close)
            {
                builder.AddMarkupContent(5, "<svg width=\"10\" height=\"10\" viewBox=\"0 0 10 10\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"M8.95068 7.93355C9.23858 8.22173 9.23858 8.67002 8.95068 8.95821C8.80672 9.1023 8.63079 9.16634 8.43885 9.16634C8.24691 9.16634 8.07097 9.1023 7.92702 8.95821L4.99995 6.02834L2.07288 8.95821C1.92892 9.1023 1.75299 9.16634 1.56105 9.16634C1.36911 9.16634 1.19318 9.1023 1.04922 8.95821C0.761313 8.67002 0.761313 8.22173 1.04922 7.93355L3.97627 5.00368L1.04922 2.0738C0.761313 1.78562 0.761313 1.33733 1.04922 1.04914C1.33713 0.76096 1.78497 0.76096 2.07288 1.04914L4.99995 3.97902L7.92702 1.04914C8.21493 0.76096 8.66277 0.76096 8.95068 1.04914C9.23858 1.33733 9.23858 1.78562 8.95068 2.0738L6.02361 5.00368L8.95068 7.93355Z\" fill=\"white\"></path></svg>");
            }
            else if (Type == RoundButtonType.Edit)
            {
                builder.AddMarkupContent(6, "<svg width=\"10\" height=\"10\" viewBox=\"0 0 10 10\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"M6.21873 1.68515L8.25296 3.71936L3.10377 8.86855L1.0707 6.83434L6.21873 1.68515ZM9.79654 1.19455L8.88936 0.287361C8.53876 -0.063235 7.96947 -0.063235 7.61768 0.287361L6.74868 1.15636L8.78291 3.19058L9.79654 2.17695C10.0685 1.905 10.0685 1.46647 9.79654 1.19455ZM0.00614905 9.69358C-0.0308712 9.86019 0.119554 10.0095 0.286184 9.96896L2.55299 9.41935L0.519915 7.38514L0.00614905 9.69358Z\" fill=\"white\" fill-opacity=\"0.65\"></path></svg>");
            }
            else if (Type == RoundButtonType.Remove)
            {
                builder.AddMarkupContent(7, "<svg width=\"10\" height=\"10\" viewBox=\"0 0 10 10\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"M6.25 0V0.624995H9.37499V1.87499H0.625V0.624995H3.75V0H6.25Z\" fill=\"white\" fill-opacity=\"0.65\"></path>\r\n            <path d=\"M2.49999 9.99998C1.8106 9.99998 1.25 9.43907 1.25 8.74999V2.5H8.74998V8.74999C8.74998 9.43907 8.18938 9.99998 7.49999 9.99998H2.49999Z\" fill=\"white\" fill-opacity=\"0.65\"></path></svg>");
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Invokes the parent's callback with a null argument and waits for it. If OnClick was
        /// never set, the default EventCallback completes without doing anything.
        /// </summary>
        private async Task OnClickLocal()
        {
            await OnClick.InvokeAsync(null);
        }
    }
}
