// Stand-in written for this project in place of the commercial Syncfusion.Blazor package:
// SfTextBox and SfNumericTextBox<TValue>, rendering plain <input>/<textarea> elements bound to Value.
using System.Globalization;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Syncfusion.Blazor.Inputs;

/// <summary>
/// SfTextBox and SfNumericTextBox each render one input inside a span and report edits through
/// ValueChanged. The text box updates Value on every keystroke and skips ValueChanged when the text
/// is unchanged. The numeric box acts only on change: it parses in the invariant culture, then the
/// current one, rounds to Decimals and raises the result to Min only when Min was passed. An empty
/// entry gives zero for non-nullable value types and null otherwise.
/// </summary>
public enum InputType { Text, Password, Email, Number, Tel, Search, Url }

public enum FloatLabelType { Never, Always, Auto }

public enum AutoComplete { On, Off }

public class SfTextBox : ComponentBase
{
    [Parameter] public string? Value { get; set; }
    [Parameter] public EventCallback<string> ValueChanged { get; set; }
    [Parameter] public Expression<Func<string>>? ValueExpression { get; set; }
    [Parameter] public string? Placeholder { get; set; }
    [Parameter] public InputType Type { get; set; } = InputType.Text;
    [Parameter] public string? CssClass { get; set; }
    [Parameter] public FloatLabelType FloatLabelType { get; set; }
    [Parameter] public bool Enabled { get; set; } = true;
    [Parameter] public bool Multiline { get; set; }
    [Parameter] public AutoComplete Autocomplete { get; set; } = AutoComplete.On;
    [Parameter] public bool ShowClearButton { get; set; }
    [Parameter] public EventCallback<ChangeEventArgs> OnInput { get; set; }
    [Parameter] public EventCallback<ChangeEventArgs> OnChange { get; set; }
    [Parameter] public EventCallback<FocusEventArgs> OnFocus { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object>? HtmlAttributes { get; set; }

    // Typing updates Value and raises ValueChanged, then OnInput.
    private async Task HandleInput(ChangeEventArgs e)
    {
        await SetValueAsync(e.Value?.ToString() ?? string.Empty);
        await OnInput.InvokeAsync(e);
    }

    private async Task SetValueAsync(string value)
    {
        if (value == Value) return;
        Value = value;
        await ValueChanged.InvokeAsync(value);
    }

    private async Task Clear()
    {
        await SetValueAsync(string.Empty);
        await OnChange.InvokeAsync(new ChangeEventArgs { Value = string.Empty });
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "span");
        b.AddAttribute(1, "class", "e-input-group e-control-wrapper" + (FloatLabelType != FloatLabelType.Never ? " e-float-input" : "")
            + (Enabled ? "" : " e-disabled") + (string.IsNullOrEmpty(CssClass) ? "" : " " + CssClass));
        b.OpenElement(2, Multiline ? "textarea" : "input");
        b.AddMultipleAttributes(3, HtmlAttributes);
        b.AddAttribute(4, "class", "e-control e-textbox e-lib e-input");
        if (!Multiline) b.AddAttribute(5, "type", Type.ToString().ToLowerInvariant());
        b.AddAttribute(6, "placeholder", Placeholder);
        b.AddAttribute(7, "autocomplete", Autocomplete == AutoComplete.Off ? "off" : "on");
        b.AddAttribute(8, "disabled", !Enabled);
        b.AddAttribute(9, "value", Value);
        b.AddAttribute(10, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleInput));
        b.AddAttribute(11, "onchange", OnChange);
        if (OnFocus.HasDelegate) b.AddAttribute(12, "onfocus", OnFocus);
        b.CloseElement();
        if (ShowClearButton && Enabled && !string.IsNullOrEmpty(Value))
        {
            b.OpenElement(13, "span");
            b.AddAttribute(14, "class", "e-clear-icon");
            b.AddAttribute(15, "role", "button");
            b.AddAttribute(16, "style", "cursor:pointer;");
            b.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Clear));
            b.AddContent(18, "×");
            b.CloseElement();
        }
        b.CloseElement();
    }
}

public class SfNumericTextBox<TValue> : ComponentBase
{
    [Parameter] public TValue? Value { get; set; }
    [Parameter] public EventCallback<TValue> ValueChanged { get; set; }
    [Parameter] public Expression<Func<TValue>>? ValueExpression { get; set; }
    [Parameter] public TValue? Min { get; set; }
    [Parameter] public string? Format { get; set; }
    [Parameter] public int? Decimals { get; set; }
    /// <summary>
    /// Accepted but ignored here: with this set, Syncfusion's numeric box stops typing past the
    /// allowed decimals, while this stub rounds only when the change is committed.
    /// </summary>
    [Parameter] public bool ValidateDecimalOnType { get; set; }
    [Parameter] public bool ReadOnly { get; set; }
    [Parameter] public bool Enabled { get; set; } = true;
    [Parameter] public string? Width { get; set; }
    [Parameter] public string? Placeholder { get; set; }
    [Parameter] public EventCallback<ChangeEventArgs> OnChange { get; set; }
    [Parameter] public EventCallback<FocusEventArgs> OnBlur { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object>? HtmlAttributes { get; set; }

    // A caller passes onkeypress="@((e) => Enter(e))"; as a typed parameter the lambda gets its
    // KeyboardEventArgs. It is handed on to the input.
    [Parameter] public EventCallback<KeyboardEventArgs> onkeypress { get; set; }

    private bool minSet;

    public override Task SetParametersAsync(ParameterView parameters)
    {
        minSet = parameters.TryGetValue<TValue>(nameof(Min), out _);
        return base.SetParametersAsync(parameters);
    }

    private static decimal? ToDecimal(object? v) =>
        v == null ? null : Convert.ToDecimal(v, CultureInfo.InvariantCulture);

    private static TValue? FromDecimal(decimal? d)
    {
        if (d == null) return default;
        var type = Nullable.GetUnderlyingType(typeof(TValue)) ?? typeof(TValue);
        return (TValue)Convert.ChangeType(d.Value, type, CultureInfo.InvariantCulture);
    }

    private string Display()
    {
        if (Value is not IFormattable f) return Value?.ToString() ?? string.Empty;
        if (!string.IsNullOrEmpty(Format)) return f.ToString(Format, CultureInfo.InvariantCulture);
        if (Decimals is int n) return f.ToString("F" + n, CultureInfo.InvariantCulture);
        // With neither Format nor Decimals this stub shows the value unformatted, while
        // Syncfusion's numeric box defaults Format to n2.
        return f.ToString(null, CultureInfo.InvariantCulture);
    }

    private async Task HandleChange(ChangeEventArgs e)
    {
        var text = e.Value?.ToString();
        decimal? parsed = null;
        if (!string.IsNullOrWhiteSpace(text) &&
            (decimal.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out var d) ||
             decimal.TryParse(text, NumberStyles.Any, CultureInfo.CurrentCulture, out d)))
            parsed = d;
        if (parsed == null && Nullable.GetUnderlyingType(typeof(TValue)) == null && typeof(TValue).IsValueType)
            parsed = 0;
        if (parsed != null)
        {
            if (Decimals is int n) parsed = Math.Round(parsed.Value, n, MidpointRounding.AwayFromZero);
            if (minSet && ToDecimal(Min) is decimal min && parsed < min) parsed = min;
        }
        var value = FromDecimal(parsed);
        Value = value;
        await ValueChanged.InvokeAsync(value);
        await OnChange.InvokeAsync(new ChangeEventArgs { Value = value });
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "span");
        b.AddAttribute(1, "class", "e-input-group e-control-wrapper e-numeric" + (Enabled ? "" : " e-disabled"));
        b.AddAttribute(2, "style", Width == null ? null : $"width:{Width};");
        // Syncfusion's numeric box draws spin buttons by default; this stub renders only the
        // input.
        b.OpenElement(3, "input");
        b.AddMultipleAttributes(4, HtmlAttributes);
        b.AddAttribute(5, "class", "e-control e-numerictextbox e-lib e-input");
        b.AddAttribute(6, "type", "text");
        b.AddAttribute(7, "inputmode", "decimal");
        b.AddAttribute(8, "placeholder", Placeholder);
        b.AddAttribute(9, "readonly", ReadOnly);
        b.AddAttribute(10, "disabled", !Enabled);
        b.AddAttribute(11, "value", Display());
        b.AddAttribute(12, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleChange));
        // The typed text counts as the box's value, so a page that corrects it is shown anew.
        b.SetUpdatesAttributeName("value");
        if (OnBlur.HasDelegate) b.AddAttribute(13, "onblur", OnBlur);
        if (onkeypress.HasDelegate) b.AddAttribute(14, "onkeypress", onkeypress);
        b.CloseElement();
        b.CloseElement();
    }
}
