// Stand-in written for this project in place of the commercial Syncfusion.Blazor package:
// SfGrid<TValue>, a plain <table> listing DataSource by its columns (property read by Field,
// or the column's Template), with an optional pager.
// The grid renders its ChildContent in the header row and again in each body row, with the row
// cascaded; each GridColumn renders its <th> or <td> accordingly.
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Syncfusion.Blazor.Grids;

/// <summary>
/// SfGrid cascades itself to the tags in its ChildContent, so GridPageSettings and GridEvents
/// placed there hand it their settings whenever they get parameters: the page size and size choices
/// through IGridPaging, and the double-click callback by assignment. Because that content renders
/// again for every row, GridPageSettings calls SetPaging many times per render. The value check in
/// SetPaging is what keeps these calls from re-rendering the grid without end. Each render copies
/// the data, clamps the current page into range and takes that page's slice. Any size choice that
/// is not a positive number shows every row on one page.
/// </summary>
public enum TextAlign { Left, Right, Center, Justify }

/// <summary>The row a column is rendered for; null in the header row.</summary>
internal sealed record GridRow(object? Data);

internal interface IGridPaging
{
    void SetPaging(int pageSize, object? pageSizes);
}

public class SfGrid<TValue> : ComponentBase, IGridPaging
{
    [Parameter] public IEnumerable<TValue>? DataSource { get; set; }
    [Parameter] public string? Height { get; set; }
    [Parameter] public bool AllowPaging { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    internal EventCallback<RecordDoubleClickEventArgs<TValue>> OnRecordDoubleClick { get; set; }

    private int pageSize = 12;           // the grid's own default page size; the pager may change it
    private int? settingSize;            // as last given by GridPageSettings
    private List<string> pageSizeChoices = new();
    private int page;                    // zero-based
    private static readonly GridRow HeaderRow = new(null);

    // Settings are compared by value: the caller builds a new PageSizes array on each render.
    void IGridPaging.SetPaging(int size, object? sizes)
    {
        var choices = sizes switch
        {
            IEnumerable<string> s => s.ToList(),
            IEnumerable<int> n => n.Select(i => i.ToString(CultureInfo.InvariantCulture)).ToList(),
            true => new List<string> { "12", "24", "36", "48" },
            _ => new List<string>(),
        };
        if (size == settingSize && choices.SequenceEqual(pageSizeChoices)) return;
        (settingSize, pageSize, pageSizeChoices) = (size, size, choices);
        StateHasChanged();
    }

    private void ChangePageSize(ChangeEventArgs e)
    {
        var s = e.Value?.ToString();
        pageSize = int.TryParse(s, out var n) && n > 0 ? n : int.MaxValue; // "All"
        page = 0;
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        var all = DataSource?.ToList() ?? new List<TValue>();
        var size = AllowPaging ? Math.Max(1, pageSize) : int.MaxValue;
        var pages = Math.Max(1, (int)Math.Ceiling(all.Count / (double)size));
        page = Math.Clamp(page, 0, pages - 1);
        var rows = AllowPaging ? all.Skip(page * size).Take(size).ToList() : all;

        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "e-control e-grid e-lib");
        b.AddAttribute(2, "style", Height == null ? null : $"height:{Height};overflow:auto;");
        b.OpenElement(3, "table");
        b.AddAttribute(4, "class", "e-table");
        b.AddAttribute(5, "style", "width:100%;border-collapse:collapse;");
        b.OpenElement(6, "thead");
        b.OpenElement(7, "tr");
        b.AddAttribute(8, "class", "e-columnheader");
        b.AddContent(9, Columns(HeaderRow));
        b.CloseElement();
        b.CloseElement();
        b.OpenElement(10, "tbody");
        foreach (var item in rows)
        {
            b.OpenElement(11, "tr");
            b.AddAttribute(12, "class", "e-row");
            b.AddAttribute(13, "style", "cursor:pointer;");
            b.AddAttribute(14, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => OnRecordDoubleClick.InvokeAsync(new RecordDoubleClickEventArgs<TValue> { RowData = item })));
            b.AddContent(15, Columns(new GridRow(item)));
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();

        if (AllowPaging)
        {
            b.OpenElement(16, "div");
            b.AddAttribute(17, "class", "e-gridpager e-pager");
            b.AddAttribute(18, "style", "display:flex;gap:8px;align-items:center;padding:4px;");
            b.OpenElement(19, "button");
            b.AddAttribute(20, "type", "button");
            b.AddAttribute(21, "class", "e-prev");
            b.AddAttribute(22, "disabled", page == 0);
            b.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => page--));
            b.AddContent(24, "‹");
            b.CloseElement();
            b.AddContent(25, $"{page + 1} / {pages} ({all.Count})");
            b.OpenElement(26, "button");
            b.AddAttribute(27, "type", "button");
            b.AddAttribute(28, "class", "e-next");
            b.AddAttribute(29, "disabled", page >= pages - 1);
            b.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => page++));
            b.AddContent(31, "›");
            b.CloseElement();
            var choices = pageSizeChoices;
            if (choices.Count > 0)
            {
                b.OpenElement(32, "select");
                b.AddAttribute(33, "class", "e-pagesizes");
                b.AddAttribute(34, "value", pageSize == int.MaxValue ? "All" : pageSize.ToString(CultureInfo.InvariantCulture));
                b.AddAttribute(35, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, ChangePageSize));
                foreach (var c in choices)
                {
                    b.OpenElement(36, "option");
                    b.AddAttribute(37, "value", c);
                    b.AddContent(38, c);
                    b.CloseElement();
                }
                b.CloseElement();
            }
            b.CloseElement();
        }
        b.CloseElement();
    }

    private RenderFragment Columns(GridRow row) => b =>
    {
        b.OpenComponent<CascadingValue<SfGrid<TValue>>>(0);
        b.AddComponentParameter(1, "Value", this);
        b.AddComponentParameter(2, "IsFixed", true);
        b.AddComponentParameter(3, "ChildContent", (RenderFragment)(b2 =>
        {
            b2.OpenComponent<CascadingValue<GridRow>>(0);
            b2.AddComponentParameter(1, "Value", row);
            b2.AddComponentParameter(2, "ChildContent", ChildContent);
            b2.CloseComponent();
        }));
        b.CloseComponent();
    };
}

public class GridColumns : ComponentBase
{
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b) => b.AddContent(0, ChildContent);
}

public class GridColumn : ComponentBase
{
    [CascadingParameter] private GridRow? Row { get; set; }
    [Parameter] public string? Field { get; set; }
    [Parameter] public string? HeaderText { get; set; }
    [Parameter] public bool IsPrimaryKey { get; set; }
    [Parameter] public bool Visible { get; set; } = true;
    [Parameter] public TextAlign TextAlign { get; set; } = TextAlign.Left;
    [Parameter] public RenderFragment<object>? Template { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        if (!Visible || Row == null) return;
        var style = "text-align:" + TextAlign.ToString().ToLowerInvariant() + ";";
        if (Row.Data == null)
        {
            b.OpenElement(0, "th");
            b.AddAttribute(1, "class", "e-headercell");
            b.AddAttribute(2, "style", style);
            b.AddContent(3, HeaderText ?? Field);
            b.CloseElement();
            return;
        }
        b.OpenElement(4, "td");
        b.AddAttribute(5, "class", "e-rowcell");
        b.AddAttribute(6, "style", style);
        if (Template != null) b.AddContent(7, Template(Row.Data));
        else if (!string.IsNullOrEmpty(Field)) b.AddContent(8, FieldPath.Read(Row.Data, Field)?.ToString());
        b.CloseElement();
    }
}

public class GridEvents<TValue> : ComponentBase
{
    [CascadingParameter] private SfGrid<TValue>? Grid { get; set; }
    [Parameter] public EventCallback<RecordDoubleClickEventArgs<TValue>> OnRecordDoubleClick { get; set; }

    protected override void OnParametersSet()
    {
        if (Grid != null) Grid.OnRecordDoubleClick = OnRecordDoubleClick;
    }
}

public class GridPageSettings : ComponentBase
{
    [CascadingParameter] private IGridPaging? Grid { get; set; }
    [Parameter] public int PageSize { get; set; } = 12;
    [Parameter] public object? PageSizes { get; set; }

    protected override void OnParametersSet() => Grid?.SetPaging(PageSize, PageSizes);
}

public class RecordDoubleClickEventArgs<T>
{
    public T? RowData { get; set; }
}
