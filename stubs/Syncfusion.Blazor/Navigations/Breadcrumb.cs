// Stand-in written for this project in place of the commercial Syncfusion.Blazor package:
// SfBreadcrumb, BreadcrumbItems and BreadcrumbItem as a plain list of links.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Syncfusion.Blazor.Navigations;

/// <summary>
/// Renders a nav holding an ordered list; each item becomes a link when it has a Url and a plain
/// span otherwise, and inline CSS draws the slash between items.
/// </summary>
public class SfBreadcrumb : ComponentBase
{
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "nav");
        b.AddAttribute(1, "class", "e-control e-breadcrumb e-lib");
        b.AddMarkupContent(2, "<style>.e-breadcrumb ol{display:flex;flex-wrap:wrap;list-style:none;margin:0;padding:0;gap:.4em}.e-breadcrumb li+li::before{content:'/';margin-inline-end:.4em}</style>");
        b.OpenElement(3, "ol");
        b.AddContent(4, ChildContent);
        b.CloseElement();
        b.CloseElement();
    }
}

public class BreadcrumbItems : ComponentBase
{
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b) => b.AddContent(0, ChildContent);
}

public class BreadcrumbItem : ComponentBase
{
    [Parameter] public string? Text { get; set; }
    [Parameter] public string? Url { get; set; }
    [Parameter] public string? IconCss { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "li");
        b.AddAttribute(1, "class", "e-breadcrumb-item");
        b.OpenElement(2, Url == null ? "span" : "a");
        b.AddAttribute(3, "href", Url);
        b.AddAttribute(4, "class", "e-breadcrumb-text");
        if (!string.IsNullOrEmpty(IconCss))
        {
            b.OpenElement(5, "span");
            b.AddAttribute(6, "class", "e-breadcrumb-icon " + IconCss);
            b.CloseElement();
        }
        b.AddContent(7, Text);
        b.CloseElement();
        b.CloseElement();
    }
}
