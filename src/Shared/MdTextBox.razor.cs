/*
 * Wraps a Syncfusion SfTextBox as a Blazor component with two-way binding through Value and
 * ValueChanged. BuildRenderTree draws either a multi-line box with a length counter above it or a
 * plain single-line box. Input events reach OnInputHandler, which sets Value. The Value setter
 * raises ValueChanged only when the text differs, and afterwards the parent's OnInput callback
 * fires.
 */
using System;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using PointOfSale.Client.Services;
using Syncfusion.Blazor.Inputs;

namespace PointOfSale.Client.Shared;

public class MdTextBox : ComponentBase
{
    /// <summary>
    /// Only its dir value is read, to add a direction class to the counter span, so the service
    /// must be injected before a multi-line render.
    /// </summary>
    [Inject] public DictionaryService dictionaryService { get; set; }
    private string _value { get; set; } = string.Empty;
    [Parameter]
    public string Value
    {
        get { return _value; }
        set
        {

            // The equality check stops a loop: when the parent passes the same text back after
            // ValueChanged, the setter returns without raising the event again.
            if (_value == value)
                return;
            _value = value;
            // The returned task is not awaited, so the setter returns before the parent's handler
            // completes.
            ValueChanged.InvokeAsync(_value);
        }
    }
    [Parameter] public bool Enabled { get; set; } = true;
    [Parameter] public EventCallback<string> ValueChanged { get; set; }
    [Parameter] public bool Multiline { get; set; }
    [Parameter] public int MaxLength { get; set; } = 100; // Default max length is 100
    [Parameter] public string Placeholder { get; set; } = string.Empty; // Placeholder text
    [Parameter] public string CssClass { get; set; } = string.Empty;
    [Parameter] public EventCallback OnInput { get; set; } = EventCallback.Empty;
    [Parameter] public EventCallback<ChangeEventArgs> OnChange { get; set; }

    // Event handler for the text box input event
    public void OnInputHandler(ChangeEventArgs args)
    {
        // A null args or a null Value becomes an empty string, so input never sets Value to null.
        Value = args?.Value?.ToString() ?? string.Empty;
        OnInput.InvokeAsync(); // Trigger the custom oninput event if assigned
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Multiline)
        {
            // Multi-line box with a character counter above it
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "txt_box");
            builder.AddAttribute(2, "b-xwss7vp825");

            builder.OpenElement(3, "span");
            builder.AddAttribute(4, "class", "word_count " + dictionaryService.dir);
            builder.AddAttribute(5, "b-xwss7vp825");
            // For a null Value, Length gives null and the counter shows nothing before the slash;
            // with "abc" and MaxLength 100 it reads 3 / 100.
            builder.AddContent(6, Value?.Length);
            builder.AddContent(7, " / ");
            builder.AddContent(8, MaxLength);
            builder.CloseElement();

            builder.AddMarkupContent(9, "\n        ");

            builder.OpenComponent<SfTextBox>(10);
            builder.AddAttribute(11, "Multiline", true);
            builder.AddAttribute(12, "Type", InputType.Text);
            builder.AddAttribute(13, "FloatLabelType", FloatLabelType.Auto);
            builder.AddAttribute(14, "Enabled", Enabled);
            builder.AddAttribute(15, "Placeholder", Placeholder);
            builder.AddAttribute(16, "OnInput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInputHandler));
            // OnChange is forwarded as is; only input events pass through OnInputHandler.
            builder.AddAttribute(17, "OnChange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChange));
            builder.AddAttribute(18, "Value", Value);
            builder.AddAttribute(19, "maxlength", MaxLength);
            builder.CloseComponent();

            builder.CloseElement();
            // Returning here keeps the single-line markup out of the multi-line render.
            return;
        }

        // Single-line box bound to Value
        builder.OpenComponent<SfTextBox>(20);
        builder.AddAttribute(21, "Enabled", Enabled);
        builder.AddAttribute(22, "Type", InputType.Text);
        builder.AddAttribute(23, "FloatLabelType", FloatLabelType.Auto);
        builder.AddAttribute(24, "CssClass", CssClass);
        builder.AddAttribute(25, "Placeholder", Placeholder);
        builder.AddAttribute(26, "OnInput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInputHandler));
        builder.AddAttribute(27, "OnChange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChange));
        builder.AddAttribute(28, "maxlength", MaxLength);
        builder.AddAttribute(29, "Value", Value);
        // Unlike the multi-line branch, this box also binds ValueChanged and ValueExpression, so
        // committed changes set Value as well.
        builder.AddAttribute(30, "ValueChanged", EventCallback.Factory.Create<string>(this, (string newValue) => { Value = newValue; }));
        builder.AddAttribute(31, "ValueExpression", (Expression<Func<string>>)(() => Value));
        builder.CloseComponent();
    }
}
