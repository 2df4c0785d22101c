/*
 * Renders one breadcrumb as a row inside a div: a left edge SVG, a content box with an optional
 * image and the text, and a right edge SVG. BreadcrumbTypeParam sets both the content box's CSS
 * class and how RenderEdge draws each edge. RenderEdge is called once per side with that side's
 * path and gradient coordinates. Default edges use a translucent white fill, Green edges a fixed
 * gradient, and Red edges a gradient whose stop colors follow the injected ThemeService's current
 * theme; IsBlocked changes only the cursor.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Jalveren.Components.Breadcrumb
{
    public class Breadcrumb : ComponentBase
    {
        /// <summary>
        /// The numeric values double as indexes into typeClasses, so a new member needs a class
        /// name appended there at the same position.
        /// </summary>
        public enum BreadcrumbType
        {
            Default = 0,
            Green = 1,
            Red = 2
        }

        private const string PreviousPath = "M8 0H0.955514C0.246117 0 -0.215273 0.782315 0.101979 1.44722L3.96948 9.55279C4.10381 9.83431 4.10381 10.1657 3.96948 10.4472L0.101978 18.5528C-0.215274 19.2177 0.246118 20 0.955514 20H8L8 0Z";
        private const string AfterPath = "M2 2.65535e-05H0V20H2C2.07959 20.001 2.16016 19.979 2.23779 19.9319C2.3291 19.8765 2.4165 19.7862 2.49414 19.6565L7.79541 10.8235C7.87695 10.688 7.93408 10.5274 7.9668 10.3567C8.04395 9.95437 7.98682 9.49588 7.79541 9.17654L2.49414 0.343532C2.35059 0.103786 2.17334 -0.00192657 2 2.65535e-05Z";
        private const string SvgOpening = "<svg width=\"8\" height=\"20\" viewBox=\"0 0 8 20\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\">";

        [Inject] private ThemeService ThemeService { get; set; }
        [Parameter] public BreadcrumbType BreadcrumbTypeParam { get; set; }
        /// <summary>
        /// Indexed by the enum's numeric value (Default 0, Green 1, Red 2); a value past the end of
        /// the array throws IndexOutOfRangeException during rendering.
        /// </summary>
        private string[] typeClasses = new string[] { "breadcrumbContentDefault", "breadcrumbContentGreen", "breadcrumbContentRed" };
        private string BreadTypeStyle { get; set; } = "breadcrumbContentDefault";
        [Parameter] public bool IsBlocked { get; set; }
        [Parameter] public string Icon { get; set; } = "";
        [Parameter] public string Text { get; set; } = "";
        protected override void OnInitialized()
        {
            
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // When the crumb is not blocked, the style attribute is still emitted, with an empty
            // value.
            builder.AddAttribute(1, "style", IsBlocked ? "cursor: not-allowed" : "");
            builder.AddAttribute(2, "class", "breadcrumbCustomComponent");
            // The two edges take outer sequences 3 and 10. RenderEdge wraps its output in a
            // region, so its inner sequence numbers restart at 0 and do not clash with these.
            RenderEdge(builder, 3, "breadcrumbPreviousDefault", PreviousPath, "4", "20");

            builder.OpenElement(4, "div");
            // For Green this yields "breadcrumbContentGreen breadcrumbContent medium12".
            builder.AddAttribute(5, "class", typeClasses[(int)BreadcrumbTypeParam] + " breadcrumbContent medium12");
            // Only the empty string skips the image, and Icon defaults to empty, so the image
            // appears only when a caller sets Icon.
            if (Icon != "")
            {
                builder.OpenElement(6, "img");
                builder.AddAttribute(7, "src", Icon);
                builder.AddAttribute(8, "alt");
                builder.CloseElement();
            }
            builder.AddContent(9, Text);
            builder.CloseElement();

            RenderEdge(builder, 10, "breadcrumbAfterDefault", AfterPath, "4.00002", "20.0001");
            builder.CloseElement();
        }

        /// <summary>
        /// Emits one edge SVG for the current type inside a region keyed by sequence. gradientX is
        /// used for both x1 and x2 and gradientY2 for y2, so each gradient runs vertically from the
        /// top of the 8 by 20 view box; the Default branch ignores both values. Each branch uses
        /// its own inner sequence numbers, so a change of type replaces the edge's frames instead
        /// of diffing one branch against another.
        /// </summary>
        private void RenderEdge(RenderTreeBuilder builder, int sequence, string defaultClass, string path, string gradientX, string gradientY2)
        {
            builder.OpenRegion(sequence);
            if (BreadcrumbTypeParam == BreadcrumbType.Default)
            {
                // Only this branch puts defaultClass on the svg; green and red edges are emitted
                // without a class.
                builder.AddMarkupContent(0,
                    "<svg class=\"" + defaultClass + "\" width=\"8\" height=\"20\" viewBox=\"0 0 8 20\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\">"
                    + "<path d=\"" + path + "\" fill=\"white\" fill-opacity=\"0.1\"></path></svg>");
            }
            else if (BreadcrumbTypeParam == BreadcrumbType.Green)
            {
                // Every green edge defines the id paint0_linear with the same two stops, so
                // whichever definition the document resolves first supplies those colors.
                builder.AddMarkupContent(1,
                    SvgOpening
                    + "<path d=\"" + path + "\" fill=\"url(#paint0_linear)\"></path>"
                    + "<defs><linearGradient id=\"paint0_linear\" x1=\"" + gradientX + "\" y1=\"0\" x2=\"" + gradientX + "\" y2=\"" + gradientY2 + "\" gradientUnits=\"userSpaceOnUse\">"
                    + "<stop stop-color=\"#2EBA98\"></stop><stop offset=\"1\" stop-color=\"#0B9B79\"></stop>"
                    + "</linearGradient></defs></svg>");
            }
            else
            {
                // Only the exact string "light" selects the lighter pair of stops; any other theme
                // value gets the darker pair.
                bool isLight = ThemeService.ThemeData.Theme == "light";
                // Unlike the other branches, the red edge is built as elements and attributes, so
                // the theme-dependent colors are set per attribute; only the path goes in as raw
                // markup.
                builder.OpenElement(2, "svg");
                builder.AddAttribute(3, "width", "8");
                builder.AddAttribute(4, "height", "20");
                builder.AddAttribute(5, "viewBox", "0 0 8 20");
                builder.AddAttribute(6, "fill", "none");
                builder.AddAttribute(7, "xmlns", "http://www.w3.org/2000/svg");
                // Red edges define their gradient under an id of their own: the document resolves
                // a url reference to the first definition with that id, which for the green id may
                // be a green crumb's.
                builder.AddMarkupContent(8, "<path d=\"" + path + "\" fill=\"url(#paint0_linear_red)\"></path>");
                builder.OpenElement(9, "defs");
                builder.OpenElement(10, "linearGradient");
                builder.AddAttribute(11, "id", "paint0_linear_red");
                builder.AddAttribute(12, "x1", gradientX);
                builder.AddAttribute(13, "y1", "0");
                builder.AddAttribute(14, "x2", gradientX);
                builder.AddAttribute(15, "y2", gradientY2);
                builder.AddAttribute(16, "gradientUnits", "userSpaceOnUse");
                builder.OpenElement(17, "stop");
                builder.AddAttribute(18, "stop-color", isLight ? "#FA8080" : "#B95E5E");
                builder.CloseElement();
                builder.OpenElement(19, "stop");
                builder.AddAttribute(20, "offset", "1");
                builder.AddAttribute(21, "stop-color", isLight ? "#CA4848" : "#903434");
                builder.CloseElement();
                // These three closes end linearGradient, defs and svg, in that order.
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseRegion();
        }
    }
}
