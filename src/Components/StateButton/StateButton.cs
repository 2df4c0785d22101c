/*
 * Renders a clickable icon button whose icon is chosen by Type and whose highlight reflects
 * IsActive when SaveState is on. A click flips IsActive locally and then notifies the parent
 * through OnClickCallback, after which Blazor re-renders the button with the updated class. The
 * parent is told only that a click happened, not the new state. Any IsActive value the parent
 * passes on a later render replaces the locally toggled one.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalveren.Components.StateButton
{
    /// <summary>
    /// The component has no fields of its own. IsActive serves both as the incoming parameter and
    /// as the toggle state the component flips on each click.
    /// </summary>
    public class StateButton : ComponentBase
    {
        /// <summary>
        /// Default value "false"
        /// </summary>
        [Parameter] public bool IsActive { get; set; } = false;
        
        /// <summary>
        /// Default value "1" (StateButtonType.Bookmark)
        /// </summary>
        [Parameter] public StateButtonType Type { get; set; } = StateButtonType.Bookmark;
        
        /// <summary>
        /// Default value "true"
        /// </summary>
        [Parameter] public bool SaveState { get; set; } = true;
        
        /// <summary>
        /// Raised after IsActive has already been flipped, and it carries no payload.
        /// </summary>
        [Parameter] public EventCallback OnClickCallback { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
            // The active class is added only when SaveState and IsActive are both true. With
            // SaveState off, the button never looks active, although IsActive still toggles on
            // each click. When inactive, the class value is "stateButton " with a trailing space.
            builder.AddAttribute(2, "class", "stateButton " + (SaveState && IsActive ? "stateButtonActive" : ""));

            // Each case emits a fixed SVG inside a div whose class is named after the type. A Type
            // value that is no member of the enum, such as 0, matches no case and leaves the outer
            // div empty.
            switch (Type)
            {
                case StateButtonType.Bookmark:
                    builder.AddMarkupContent(3, "<div class=\"stateButtonBookmark\"><svg width=\"10\" height=\"12\" viewBox=\"0 0 10 12\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"M8.50014 0H1.5376C0.970551 0 0.472656 0.466486 0.472656 1.01865V11.3184C0.472656 11.5032 0.524098 11.6572 0.607005 11.7762C0.706154 11.9185 0.865799 12.0001 1.03699 12C1.19884 12 1.37116 11.928 1.5303 11.792L4.64534 9.14721C4.74154 9.06504 4.87974 9.01795 5.02343 9.01795C5.16706 9.01795 5.30497 9.06504 5.40146 9.14744L8.50608 11.7916C8.66578 11.928 8.82622 12.0001 8.98779 12.0001C9.26102 12.0001 9.52734 11.7893 9.52734 11.3184V1.01865C9.52734 0.466486 9.06719 0 8.50014 0Z\" fill=\"white\" fill-opacity=\"0.35\"></path></svg></div>");
                    break;
                case StateButtonType.Pin:
                    builder.AddMarkupContent(4, "<div class=\"stateButtonPin\"><svg width=\"12\" height=\"12\" viewBox=\"0 0 12 12\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"M7.18073 8.73489C7.16569 8.75356 7.16714 8.78055 7.18409 8.7975C7.85056 9.46397 7.96148 10.4783 7.5175 11.261C7.37929 11.5047 7.0504 11.5062 6.85233 11.3082L0.691124 5.14696C0.493052 4.94889 0.494633 4.61999 0.738279 4.48178C1.52096 4.0378 2.53532 4.14872 3.20179 4.81519C3.21872 4.83213 3.2457 4.83358 3.26436 4.81855L6.19753 2.45545C6.39718 2.2946 6.4132 1.99611 6.23191 1.81481L6.21705 1.79996C6.05688 1.63978 6.05688 1.38009 6.21705 1.21991C7.01715 0.419808 8.31899 0.419828 9.11907 1.21991L10.7794 2.8802C11.5795 3.68031 11.5795 4.98213 10.7794 5.78223C10.6192 5.94241 10.3595 5.94241 10.1993 5.78223L10.1845 5.76737C10.0032 5.58607 9.70465 5.60209 9.5438 5.80175L7.18073 8.73489Z\" fill=\"white\" fill-opacity=\"0.35\"></path>\r\n                <path d=\"M0.149457 10.8527C0.160049 10.7362 0.211143 10.6272 0.29385 10.5445L2.25763 8.58067C2.45289 8.38541 2.76947 8.38541 2.96473 8.58067L3.41861 9.03455C3.61387 9.22981 3.61387 9.5464 3.41861 9.74166L1.45484 11.7054C1.37213 11.7881 1.26305 11.8392 1.14656 11.8498L0.647281 11.8952C0.336307 11.9235 0.0757835 11.663 0.10406 11.352L0.149457 10.8527Z\" fill=\"white\" fill-opacity=\"0.35\"></path></svg></div>");
                    break;
                case StateButtonType.ExclamationMark:
                    builder.AddMarkupContent(5, "<div class=\"stateButtonExclamationMark\"><svg width=\"12\" height=\"12\" viewBox=\"0 0 12 12\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"M6 0C2.68624 0 0 2.68634 0 6C0 9.31385 2.68624 12 6 12C9.31376 12 12 9.31385 12 6C12 2.68634 9.31376 0 6 0ZM6 9C5.58577 9 5.25 8.66438 5.25 8.25C5.25 7.83581 5.58577 7.5 6 7.5C6.41423 7.5 6.75 7.83581 6.75 8.25C6.75 8.66438 6.41423 9 6 9ZM6.75 6.375H5.25L4.875 3.375C4.875 3.16791 5.04291 3 5.25 3H6.75C6.95709 3 7.125 3.16791 7.125 3.375L6.75 6.375Z\" fill=\"white\" fill-opacity=\"0.35\"></path></svg></div>");
                    break;
                case StateButtonType.Trash:
                    builder.AddMarkupContent(6, "<div class=\"stateButtonTrash\"><svg width=\"12\" height=\"12\" viewBox=\"0 0 12 12\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"M7.125 0C7.3321 0 7.49999 0.167892 7.49999 0.374997C7.49999 0.582102 7.66789 0.749994 7.87499 0.749994H10.75C11.0261 0.749994 11.25 0.973852 11.25 1.24999V1.74998C11.25 2.02612 11.0261 2.24998 10.75 2.24998H1.25C0.973858 2.24998 0.75 2.02612 0.75 1.74998V1.24999C0.75 0.973852 0.973858 0.749994 1.25 0.749994H4.125C4.3321 0.749994 4.49999 0.582102 4.49999 0.374997C4.49999 0.167892 4.66789 0 4.87499 0H7.125Z\" fill=\"white\" fill-opacity=\"0.35\"></path>\r\n                <path d=\"M2.99999 12C2.17272 12 1.5 11.3269 1.5 10.5V3.5C1.5 3.22386 1.72386 3 2 3H9.99998C10.2761 3 10.5 3.22386 10.5 3.5V10.5C10.5 11.3269 9.82726 12 8.99999 12H2.99999Z\" fill=\"white\" fill-opacity=\"0.35\"></path></svg></div>");
                    break;
                case StateButtonType.Edit:
                    builder.AddMarkupContent(7, "<div class=\"stateButtonEdit\"><svg width=\"12\" height=\"12\" viewBox=\"0 0 12 12\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"M7.46238 2.02218L9.90345 4.46323L3.72443 10.6423L1.28474 8.20121L7.46238 2.02218ZM11.7558 1.43346L10.6671 0.344833C10.2464 -0.075882 9.56326 -0.075882 9.14112 0.344833L8.09832 1.38763L10.5394 3.8287L11.7558 2.61234C12.0821 2.28601 12.0821 1.75977 11.7558 1.43346ZM0.00728121 11.6323C-0.0371432 11.8322 0.143368 12.0114 0.343323 11.9628L3.06349 11.3032L0.6238 8.86217L0.00728121 11.6323Z\" fill=\"white\" fill-opacity=\"0.65\"></path></svg></div>");
                    break;
                case StateButtonType.Refresh:
                    builder.AddMarkupContent(8, "<div class=\"stateButtonRefresh\"><svg width=\"10\" height=\"10\" viewBox=\"0 0 10 10\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"M9.99718 4.37499V0.603553C9.99718 0.380827 9.72789 0.269285 9.5704 0.426777L8.70552 1.29166C8.60777 1.38941 8.44965 1.38877 8.34733 1.29581C7.46202 0.491495 6.2883 0 4.99716 0C2.23467 0 0.00341797 2.23749 0.00341797 5.00001C0.00341797 7.76254 2.23467 10 4.99716 10C7.21246 10 9.08539 8.55702 9.73827 6.55947C9.789 6.40427 9.66948 6.25003 9.5062 6.25003H8.70513C8.59922 6.25003 8.50555 6.31713 8.46554 6.41518C7.90684 7.78456 6.56907 8.75002 4.99719 8.75002C2.92532 8.75002 1.24719 7.07189 1.24719 5.00001C1.24719 2.92814 2.92532 1.25001 4.99719 1.25001C5.94172 1.25001 6.79765 1.60959 7.45552 2.18838C7.55918 2.27958 7.55867 2.43854 7.46104 2.53617L6.04896 3.94825C5.89147 4.10574 6.00301 4.37502 6.22574 4.37502H9.99715C9.99716 4.37502 9.99718 4.37501 9.99718 4.37499Z\" fill=\"white\"></path></svg></div>");
                    break;
            }

            builder.CloseElement();
        }

        /// <summary>
        /// IsActive is flipped before the callback is awaited. The re-render that Blazor performs
        /// for this bound handler therefore shows the new state even if the parent's handler
        /// changes nothing.
        /// </summary>
        private async Task OnClick()
        {
            IsActive = !IsActive;
            // A non-generic EventCallback takes an object argument, and null is passed because
            // there is nothing to report. If the parent bound no delegate, InvokeAsync completes
            // without doing anything.
            await OnClickCallback.InvokeAsync(null);
        }

        /// <summary>
        /// Numbering starts at 1, so 0, the default of this enum, names no member and matches no
        /// case in BuildRenderTree. The Type parameter defaults to Bookmark, so this only happens
        /// when a 0 or another unlisted value is passed in explicitly.
        /// </summary>
        public enum StateButtonType
        {
            Bookmark = 1,
            Pin = 2,
            ExclamationMark = 3,
            Trash = 4,
            Edit = 5,
            Refresh = 6
        }
    }
}
