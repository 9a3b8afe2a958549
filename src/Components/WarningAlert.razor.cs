/*
 * Renders a warning icon next to a heading that shows the given message, with the icon colour
 * taken from a parameter.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace PointOfSale.Client.Components
{
    public class WarningAlert : ComponentBase
    {
        [Parameter]
        public string Message { get; set; } = string.Empty;

        [Parameter]
        public string Color { get; set; } = "#ffcc00";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex justify-content-start");

            builder.OpenElement(2, "i");
            builder.AddAttribute(3, "class", "fa-solid fa-warning");
            builder.AddAttribute(4, "aria-hidden", "true");
            // Color is inserted into the inline style as given, so any CSS colour value works; the
            // default is an amber hex value.
            builder.AddAttribute(5, "style", "font-size: 4rem; color: " + Color + ";");
            builder.CloseElement();
            builder.AddMarkupContent(6, "\n    ");

            builder.OpenElement(7, "h2");
            builder.AddAttribute(8, "class", "new-title");
            builder.AddAttribute(9, "style", "padding: 0 1.5rem; display: inline-block;");
            // The message is added as text content, so any markup characters in it are shown
            // literally rather than parsed.
            builder.AddContent(10, Message);
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
