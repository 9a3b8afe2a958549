// Stand-in written for this project in place of the commercial Syncfusion.Blazor package:
// SfCard, CardHeader and CardContent as plain <div>s.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Syncfusion.Blazor.Cards;

public class SfCard : ComponentBase
{
    [Parameter] public string? ID { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object>? HtmlAttributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddMultipleAttributes(1, HtmlAttributes);
        b.AddAttribute(2, "id", ID);
        b.AddAttribute(3, "class", "e-card");
        b.AddContent(4, ChildContent);
        b.CloseElement();
    }
}

/// <summary>
/// Unlike Syncfusion's CardHeader, which also takes SubTitle and ImageUrl, this stub renders only
/// the title.
/// </summary>
public class CardHeader : ComponentBase
{
    [Parameter] public string? Title { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "e-card-header");
        b.OpenElement(2, "div");
        b.AddAttribute(3, "class", "e-card-header-caption");
        b.OpenElement(4, "div");
        b.AddAttribute(5, "class", "e-card-header-title");
        b.AddContent(6, Title);
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();
    }
}

public class CardContent : ComponentBase
{
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "e-card-content");
        b.AddContent(2, ChildContent);
        b.CloseElement();
    }
}
