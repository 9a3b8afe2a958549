// Stand-in written for this project in place of the commercial Syncfusion.Blazor package:
// SfDropDownList<TValue,TItem> (a <select>) and SfComboBox<TValue,TItem> (an input with a
// datalist), listing DataSource by the Text and Value fields their field settings name.
using System.Globalization;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Syncfusion.Blazor.DropDowns;

public enum FilterType { StartsWith, EndsWith, Contains }

/// <summary>What the field settings and templates talk to.</summary>
internal interface IDropDownHost
{
    void SetFields(string? text, string? value);
}

internal interface IDropDownTemplateHost<TItem>
{
    void SetTemplates(RenderFragment<TItem>? itemTemplate, RenderFragment<TItem>? valueTemplate);
}

public abstract class DropDownBase<TValue, TItem> : ComponentBase, IDropDownHost, IDropDownTemplateHost<TItem>
{
    [Parameter] public IEnumerable<TItem>? DataSource { get; set; }
    [Parameter] public TValue? Value { get; set; }
    [Parameter] public EventCallback<TValue> ValueChanged { get; set; }
    [Parameter] public Expression<Func<TValue>>? ValueExpression { get; set; }
    [Parameter] public string? Placeholder { get; set; }
    [Parameter] public string? Width { get; set; }
    /// <summary>
    /// Never read here: unlike Syncfusion, where AllowFiltering adds a filter box matching by
    /// FilterType, this stub filters nothing, apart from the combo box's datalist, which the
    /// browser matches on its own.
    /// </summary>
    [Parameter] public bool AllowFiltering { get; set; }
    [Parameter] public FilterType FilterType { get; set; } = FilterType.StartsWith;
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object>? HtmlAttributes { get; set; }

    private string? textField, valueField;
    protected RenderFragment<TItem>? ItemTemplate, ValueTemplate;
    protected readonly string Id = "sf-dd-" + Guid.NewGuid().ToString("N");

    void IDropDownHost.SetFields(string? text, string? value)
    {
        if (text == textField && value == valueField) return;
        (textField, valueField) = (text, value);
        StateHasChanged();
    }

    void IDropDownTemplateHost<TItem>.SetTemplates(RenderFragment<TItem>? item, RenderFragment<TItem>? value)
    {
        var first = ItemTemplate == null && ValueTemplate == null;
        (ItemTemplate, ValueTemplate) = (item, value);
        if (first) StateHasChanged();
    }

    protected IReadOnlyList<TItem> Items => DataSource?.ToList() ?? (IReadOnlyList<TItem>)Array.Empty<TItem>();

    protected string TextOf(TItem item) => Convert.ToString(FieldPath.Read(item, textField ?? valueField), CultureInfo.CurrentCulture) ?? string.Empty;

    protected TValue? ValueOf(TItem item)
    {
        var raw = FieldPath.Read(item, valueField ?? textField);
        if (raw is TValue v) return v;
        if (raw is not IConvertible) return default; // e.g. before the field settings have registered
        var type = Nullable.GetUnderlyingType(typeof(TValue)) ?? typeof(TValue);
        return (TValue)Convert.ChangeType(raw, type, CultureInfo.InvariantCulture);
    }

    protected int SelectedIndex()
    {
        var items = Items;
        for (int i = 0; i < items.Count; i++)
            if (EqualityComparer<TValue>.Default.Equals(ValueOf(items[i]), Value)) return i;
        return -1;
    }

    protected virtual Task RaiseChangedAsync(TValue? value) => Task.CompletedTask;

    protected async Task SelectAsync(TValue? value)
    {
        if (EqualityComparer<TValue>.Default.Equals(value, Value)) return;
        Value = value;
        await ValueChanged.InvokeAsync(value!);
        await RaiseChangedAsync(value);
    }

    /// <summary>Renders the child settings with this box cascaded, so they register.</summary>
    protected RenderFragment Children => b =>
    {
        b.OpenComponent<CascadingValue<DropDownBase<TValue, TItem>>>(0);
        b.AddComponentParameter(1, "Value", this);
        b.AddComponentParameter(2, "IsFixed", true);
        b.AddComponentParameter(3, "ChildContent", ChildContent);
        b.CloseComponent();
    };
}

public class SfDropDownList<TValue, TItem> : DropDownBase<TValue, TItem>
{
    [Parameter] public EventCallback<ChangeEventArgs> OnChange { get; set; }

    protected override Task RaiseChangedAsync(TValue? value) => OnChange.InvokeAsync(new ChangeEventArgs { Value = value });

    private async Task HandleChange(ChangeEventArgs e)
    {
        var items = Items;
        if (int.TryParse(e.Value?.ToString(), out var i) && i >= 0 && i < items.Count)
            await SelectAsync(ValueOf(items[i]));
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        var items = Items;
        var selected = SelectedIndex();
        b.OpenElement(0, "span");
        b.AddMultipleAttributes(1, HtmlAttributes);
        b.AddAttribute(2, "class", "e-control-wrapper e-ddl e-input-group");
        b.AddAttribute(3, "style", $"display:inline-flex;align-items:center;gap:4px;width:{Width ?? "100%"};");
        // A native option holds plain text only, so unlike Syncfusion, where ItemTemplate shapes
        // each popup item, the templates here render just the selected item beside the select.
        var shown = ValueTemplate ?? ItemTemplate;
        if (selected >= 0 && shown != null) b.AddContent(4, shown(items[selected]));
        b.OpenElement(5, "select");
        b.AddAttribute(6, "class", "e-control e-dropdownlist e-input");
        b.AddAttribute(7, "style", "flex:1;");
        b.AddAttribute(8, "value", selected.ToString(CultureInfo.InvariantCulture));
        b.AddAttribute(9, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleChange));
        b.OpenElement(10, "option");
        b.AddAttribute(11, "value", "-1");
        b.AddAttribute(12, "disabled", true);
        b.AddContent(13, Placeholder);
        b.CloseElement();
        for (int i = 0; i < items.Count; i++)
        {
            b.OpenElement(14, "option");
            b.AddAttribute(15, "value", i.ToString(CultureInfo.InvariantCulture));
            b.AddContent(16, TextOf(items[i]));
            b.CloseElement();
        }
        b.CloseElement();
        b.AddContent(17, Children);
        b.CloseElement();
    }
}

public class SfComboBox<TValue, TItem> : DropDownBase<TValue, TItem>
{
    private string? typed;

    /// <summary>
    /// Typed text selects the first item whose text matches it ignoring case, and empty text
    /// selects default; other text stays shown while Value keeps its old value, unlike Syncfusion,
    /// where AllowCustom, on by default, lets typed text become the value.
    /// </summary>
    private async Task HandleChange(ChangeEventArgs e)
    {
        typed = e.Value?.ToString() ?? string.Empty;
        var match = Items.Where(i => string.Equals(TextOf(i), typed, StringComparison.CurrentCultureIgnoreCase)).Take(1).ToList();
        if (match.Count == 1) { typed = null; await SelectAsync(ValueOf(match[0])); }
        else if (typed.Length == 0) { typed = null; await SelectAsync(default); }
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        var items = Items;
        var selected = SelectedIndex();
        b.OpenElement(0, "span");
        b.AddAttribute(1, "class", "e-control-wrapper e-combobox e-input-group");
        b.AddAttribute(2, "style", $"display:inline-block;width:{Width ?? "100%"};");
        b.OpenElement(3, "input");
        b.AddMultipleAttributes(4, HtmlAttributes);
        b.AddAttribute(5, "class", "e-control e-combobox e-input");
        b.AddAttribute(6, "style", "width:100%;");
        b.AddAttribute(7, "list", Id);
        b.AddAttribute(8, "placeholder", Placeholder);
        b.AddAttribute(9, "autocomplete", "off");
        b.AddAttribute(10, "value", typed ?? (selected >= 0 ? TextOf(items[selected]) : string.Empty));
        b.AddAttribute(11, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleChange));
        b.CloseElement();
        b.OpenElement(12, "datalist");
        b.AddAttribute(13, "id", Id);
        foreach (var item in items)
        {
            b.OpenElement(14, "option");
            b.AddAttribute(15, "value", TextOf(item));
            b.CloseElement();
        }
        b.CloseElement();
        b.AddContent(16, Children);
        b.CloseElement();
    }
}

public class DropDownListFieldSettings : ComponentBase
{
    [CascadingParameter] private IDropDownHost? Host { get; set; }
    [Parameter] public string? Text { get; set; }
    [Parameter] public string? Value { get; set; }

    protected override void OnParametersSet() => Host?.SetFields(Text, Value);
}

public class ComboBoxFieldSettings : ComponentBase
{
    [CascadingParameter] private IDropDownHost? Host { get; set; }
    [Parameter] public string? Text { get; set; }
    [Parameter] public string? Value { get; set; }

    protected override void OnParametersSet() => Host?.SetFields(Text, Value);
}

public class DropDownListTemplates<TItem> : ComponentBase
{
    [CascadingParameter] private IDropDownTemplateHost<TItem>? Host { get; set; }
    [Parameter] public RenderFragment<TItem>? ItemTemplate { get; set; }
    [Parameter] public RenderFragment<TItem>? ValueTemplate { get; set; }

    protected override void OnParametersSet() => Host?.SetTemplates(ItemTemplate, ValueTemplate);
}

/// <summary>The combo box's events; the client sets none of them.</summary>
public class ComboBoxEvents<TValue, TItem> : ComponentBase
{
}
