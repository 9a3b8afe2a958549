// Stand-in written for this project in place of the commercial Syncfusion.Blazor package:
// SfDialog and its children, rendering a plain HTML dialog while Visible.
// The dialog renders its ChildContent once per part (header, content, footer) with the part
// cascaded; DialogTemplates and DialogButtons each render only what belongs to that part.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Syncfusion.Blazor.Popups;

/// <summary>
/// SfDialog renders nothing while Visible is false. Each time it turns visible it takes a z-index
/// from a counter shared by all dialogs, so the newest sits on top. DialogEvents, found through the
/// cascaded dialog, copies its OnClose onto it on every parameter set. The close icon and Escape
/// raise OnClose first, and hide the dialog and raise VisibleChanged only if no handler set Cancel.
/// A non-modal dialog's full-screen container lets clicks pass to the page, while the dialog box
/// itself takes them again.
/// </summary>
internal enum DialogPart { Header, Content, Footer }

public class SfDialog : ComponentBase, IHandleEvent
{
    [Parameter] public bool Visible { get; set; }
    [Parameter] public EventCallback<bool> VisibleChanged { get; set; }
    [Parameter] public string? Width { get; set; }
    [Parameter] public bool IsModal { get; set; }
    [Parameter] public bool ShowCloseIcon { get; set; }
    [Parameter] public bool EnableRtl { get; set; }
    /// <summary>
    /// Accepted but ignored: with this set, Syncfusion's dialog can be dragged by its header, while
    /// this one stays centred.
    /// </summary>
    [Parameter] public bool AllowDragging { get; set; }
    [Parameter] public string? ID { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    internal EventCallback<BeforeCloseEventArgs> OnClose { get; set; }

    // A dialog shown later stacks above those already open.
    private static int shown;
    private int zIndex = 1000;
    private bool wasVisible;

    protected override void OnParametersSet()
    {
        if (Visible && !wasVisible) zIndex = 1000 + Interlocked.Increment(ref shown);
        wasVisible = Visible;
    }

    // Closing by the user (close icon or Escape): OnClose may cancel it.
    private async Task CloseByUserAsync()
    {
        var args = new BeforeCloseEventArgs();
        await OnClose.InvokeAsync(args);
        if (args.Cancel) return;
        Visible = false;
        await VisibleChanged.InvokeAsync(false);
    }

    private async Task OnKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Escape") await CloseByUserAsync();
    }

    // A key other than Escape changes nothing: no render, so the content's components are not
    // given their parameters again (which would reload a screen and drop what was typed).
    async Task IHandleEvent.HandleEventAsync(EventCallbackWorkItem item, object? arg)
    {
        await item.InvokeAsync(arg);
        if (arg is not KeyboardEventArgs { Key: not "Escape" }) StateHasChanged();
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        if (!Visible) return;
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "e-dlg-container");
        b.AddAttribute(2, "style", "position:fixed;inset:0;display:flex;align-items:center;justify-content:center;z-index:" + zIndex + ";" + (IsModal ? "" : "pointer-events:none;"));
        if (IsModal)
        {
            b.OpenElement(3, "div");
            b.AddAttribute(4, "class", "e-dlg-overlay");
            b.AddAttribute(5, "style", "position:absolute;inset:0;background:rgba(0,0,0,.4);");
            b.CloseElement();
        }
        b.OpenElement(6, "div");
        b.AddAttribute(7, "id", ID);
        b.AddAttribute(8, "class", "e-control e-dialog e-lib e-popup" + (EnableRtl ? " e-rtl" : ""));
        b.AddAttribute(9, "role", "dialog");
        b.AddAttribute(10, "dir", EnableRtl ? "rtl" : null);
        b.AddAttribute(11, "tabindex", "-1");
        b.AddAttribute(12, "style", $"position:relative;pointer-events:auto;background:#fff;max-height:95vh;overflow:auto;width:{Width ?? "auto"};max-width:100%;");
        b.AddAttribute(13, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));

        b.OpenElement(14, "div");
        b.AddAttribute(15, "class", "e-dlg-header-content");
        if (ShowCloseIcon)
        {
            b.OpenElement(16, "button");
            b.AddAttribute(17, "type", "button");
            b.AddAttribute(18, "class", "e-dlg-closeicon-btn e-control e-btn e-lib e-flat e-icon-btn");
            b.AddAttribute(19, "title", "Close");
            b.AddAttribute(20, "style", "float:" + (EnableRtl ? "left" : "right") + ";");
            b.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseByUserAsync));
            b.AddMarkupContent(22, "<span class=\"e-btn-icon e-icon-dlg-close e-icons\">&times;</span>");
            b.CloseElement();
        }
        b.OpenElement(23, "div");
        b.AddAttribute(24, "class", "e-dlg-header");
        b.AddContent(25, Part(DialogPart.Header));
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(26, "div");
        b.AddAttribute(27, "class", "e-dlg-content");
        b.AddContent(28, Part(DialogPart.Content));
        b.CloseElement();

        b.OpenElement(29, "div");
        b.AddAttribute(30, "class", "e-footer-content");
        b.AddContent(31, Part(DialogPart.Footer));
        b.CloseElement();

        b.CloseElement();
        b.CloseElement();
    }

    private RenderFragment Part(DialogPart part) => b =>
    {
        b.OpenComponent<CascadingValue<SfDialog>>(0);
        b.AddComponentParameter(1, "Value", this);
        b.AddComponentParameter(2, "IsFixed", true);
        b.AddComponentParameter(3, "ChildContent", (RenderFragment)(b2 =>
        {
            b2.OpenComponent<CascadingValue<DialogPart>>(0);
            b2.AddComponentParameter(1, "Value", part);
            b2.AddComponentParameter(2, "ChildContent", ChildContent);
            b2.CloseComponent();
        }));
        b.CloseComponent();
    };
}

/// <summary>Header and Content of the dialog.</summary>
public class DialogTemplates : ComponentBase
{
    [CascadingParameter] private DialogPart Part { get; set; }
    [Parameter] public RenderFragment? Header { get; set; }
    [Parameter] public RenderFragment? Content { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        if (Part == DialogPart.Header) b.AddContent(0, Header);
        else if (Part == DialogPart.Content) b.AddContent(1, Content);
    }
}

/// <summary>The dialog's footer buttons.</summary>
public class DialogButtons : ComponentBase
{
    [CascadingParameter] private DialogPart Part { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        if (Part == DialogPart.Footer) b.AddContent(0, ChildContent);
    }
}

public class DialogButton : ComponentBase
{
    [Parameter] public string? Content { get; set; }
    [Parameter] public bool IsPrimary { get; set; }
    [Parameter] public string? CssClass { get; set; }
    [Parameter] public string? IconCss { get; set; }
    [Parameter] public EventCallback<MouseEventArgs> OnClick { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object>? HtmlAttributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        var extraClass = HtmlAttributes != null && HtmlAttributes.TryGetValue("class", out var c) ? " " + c : "";
        b.OpenElement(0, "button");
        b.AddMultipleAttributes(1, HtmlAttributes);
        b.AddAttribute(2, "type", "button");
        b.AddAttribute(3, "class", "e-control e-btn e-lib e-flat" + (IsPrimary ? " e-primary" : "") + (string.IsNullOrEmpty(CssClass) ? "" : " " + CssClass) + extraClass);
        b.AddAttribute(4, "onclick", OnClick);
        if (!string.IsNullOrEmpty(IconCss))
        {
            b.OpenElement(5, "span");
            b.AddAttribute(6, "class", "e-btn-icon " + IconCss);
            b.CloseElement();
        }
        b.AddContent(7, Content);
        b.CloseElement();
    }
}

/// <summary>Dialog events: OnClose is raised before the user closes the dialog.</summary>
public class DialogEvents : ComponentBase
{
    [CascadingParameter] private SfDialog? Dialog { get; set; }
    [Parameter] public EventCallback<BeforeCloseEventArgs> OnClose { get; set; }

    protected override void OnParametersSet()
    {
        if (Dialog != null) Dialog.OnClose = OnClose;
    }
}

public class BeforeCloseEventArgs
{
    public bool Cancel { get; set; }
}
