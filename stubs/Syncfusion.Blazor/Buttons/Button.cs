// Stand-in written for this project in place of the commercial Syncfusion.Blazor package:
// SfButton as a plain <button>.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Syncfusion.Blazor.Buttons;

public class SfButton : ComponentBase
{
    [Parameter] public EventCallback<MouseEventArgs> OnClick { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "button");
        b.AddAttribute(1, "type", "button");
        b.AddAttribute(2, "class", "e-control e-btn e-lib");
        b.AddAttribute(3, "onclick", OnClick);
        b.AddContent(4, ChildContent);
        b.CloseElement();
    }
}
