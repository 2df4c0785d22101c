/*
 * Renders fixed markup with no parameters, a pulsar div holding four ring divs, emitted as one
 * markup block that never changes between renders.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalveren.Components.Pulsar
{
    public class Pulsar : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<div class=\"pulsar\"><div class=\"ring\"></div>\r\n    <div class=\"ring\"></div>\r\n    <div class=\"ring\"></div>\r\n    <div class=\"ring\"></div></div>");
        }
    }
}
