// Stand-in written for this project in place of the commercial Syncfusion.Blazor package:
// SfDatePicker<TValue>, a plain <input type="date"> bound to Value.
using System.Globalization;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Syncfusion.Blazor.Calendars;

/// <summary>
/// Unlike Syncfusion's picker, which shows its own calendar popup and parses typed text by its
/// Format, this stub leaves both to the browser's native date input.
/// </summary>
public class SfDatePicker<TValue> : ComponentBase
{
    [Parameter] public TValue? Value { get; set; }
    [Parameter] public EventCallback<TValue> ValueChanged { get; set; }
    [Parameter] public Expression<Func<TValue>>? ValueExpression { get; set; }
    [Parameter] public DateTime Min { get; set; } = new(1900, 1, 1);
    [Parameter] public DateTime Max { get; set; } = new(2099, 12, 31);
    [Parameter] public string? Placeholder { get; set; }
    [Parameter] public bool EnableRtl { get; set; }
    [Parameter] public bool ShowClearButton { get; set; } = true;
    [Parameter] public EventCallback<ChangeEventArgs> OnChange { get; set; }

    private const string DateFormat = "yyyy-MM-dd";
    private static readonly bool Nullable = System.Nullable.GetUnderlyingType(typeof(TValue)) != null || !typeof(TValue).IsValueType;

    private static DateTime? AsDate(TValue? v) => v switch
    {
        DateTime d => d,
        DateTimeOffset o => o.DateTime,
        DateOnly d => d.ToDateTime(TimeOnly.MinValue),
        _ => null,
    };

    private static TValue? FromDate(DateTime? d)
    {
        if (d == null) return default;
        var type = System.Nullable.GetUnderlyingType(typeof(TValue)) ?? typeof(TValue);
        object value = type == typeof(DateTimeOffset) ? new DateTimeOffset(d.Value)
            : type == typeof(DateOnly) ? DateOnly.FromDateTime(d.Value)
            : d.Value;
        return (TValue)value;
    }

    private async Task SetAsync(DateTime? date)
    {
        if (date != null && (date < Min.Date || date > Max.Date)) return; // out of range: kept as it was
        var value = FromDate(date);
        Value = value;
        await ValueChanged.InvokeAsync(value!);
        await OnChange.InvokeAsync(new ChangeEventArgs { Value = value });
    }

    /// <summary>
    /// A native date input reports yyyy-MM-dd or an empty string; text that fails to parse clears a
    /// nullable value and changes nothing otherwise.
    /// </summary>
    private Task HandleChange(ChangeEventArgs e) =>
        DateTime.TryParseExact(e.Value?.ToString(), DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
            ? SetAsync(d)
            : Nullable ? SetAsync(null) : Task.CompletedTask;

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        var date = AsDate(Value);
        b.OpenElement(0, "span");
        b.AddAttribute(1, "class", "e-control-wrapper e-date-wrapper e-input-group" + (EnableRtl ? " e-rtl" : ""));
        b.AddAttribute(2, "dir", EnableRtl ? "rtl" : null);
        b.OpenElement(3, "input");
        b.AddAttribute(4, "class", "e-control e-datepicker e-lib e-input");
        b.AddAttribute(5, "type", "date");
        b.AddAttribute(6, "placeholder", Placeholder);
        b.AddAttribute(7, "aria-label", Placeholder);
        b.AddAttribute(8, "min", Min.ToString(DateFormat, CultureInfo.InvariantCulture));
        b.AddAttribute(9, "max", Max.ToString(DateFormat, CultureInfo.InvariantCulture));
        b.AddAttribute(10, "value", date?.ToString(DateFormat, CultureInfo.InvariantCulture) ?? string.Empty);
        b.AddAttribute(11, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleChange));
        b.CloseElement();
        if (ShowClearButton && Nullable && date != null)
        {
            b.OpenElement(12, "span");
            b.AddAttribute(13, "class", "e-clear-icon");
            b.AddAttribute(14, "role", "button");
            b.AddAttribute(15, "style", "cursor:pointer;");
            b.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetAsync(null)));
            b.AddContent(17, "×");
            b.CloseElement();
        }
        b.CloseElement();
    }
}
