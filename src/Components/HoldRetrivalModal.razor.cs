/*
 * Shows a modal dialog where the cashier enters a held invoice's barcode and retrieves that
 * invoice through PosShiftInvoiceService. The barcode can be typed into the text box or entered
 * with a numeric pad, and both edit the same Barcode string. Retrieve looks up the invoice, hands
 * it to the parent through InvoiceChosen and then closes the dialog. Any failure is reported
 * through SetError instead. The parent owns visibility and learns of closing through
 * ShowRetrievalModalChanged.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using PointOfSale.Client.Services;
using PointOfSale.Shared.ViewModels;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;

namespace PointOfSale.Client.Components;

public class HoldRetrivalModal : ComponentBase
{
    [Inject] public PosShiftInvoiceService posInvoiceService { get; set; } = default!;
    [Inject] public Helpers.SignalrConnectionHelper _SignalrConnectionHelper { get; set; } = default!;
    [Inject] public DictionaryService DictionaryService { get; set; } = default!;

    [Parameter] public bool ShowRetrievalModal { get; set; }

    public string Barcode { get; set; } = string.Empty;

    [Parameter] public EventCallback<bool> ShowRetrievalModalChanged { get; set; }

    [Parameter] public EventCallback<InvoiceHeaderViewModel> InvoiceChosen { get; set; }

    [Parameter] public EventCallback<string> SetError { get; set; }

    [Parameter] public userAuth UserAuth { get; set; } = default!;

    /// <summary>
    /// Clears the barcode first so the next opening starts empty, then asks the parent to hide the
    /// dialog through the two-way ShowRetrievalModal binding. The dialog's own close event also
    /// calls this, so closing with the close icon resets the barcode in the same way a successful
    /// retrieval does.
    /// </summary>
    public void CloseDialog()
    {
        Barcode = string.Empty;
        ShowRetrievalModalChanged.InvokeAsync(false);
    }

    /// <summary>
    /// Async void because it is bound as a click handler. Every failure, including the two
    /// localized validation exceptions thrown below, lands in the catch and reaches the user only
    /// as a SetError message.
    /// </summary>
    public async void CallHoldedInvoice()
    {
        try
        {   
            //Check if the invoice barcode is valid
            if(string.IsNullOrEmpty(Barcode))
            {
                throw new Exception(DictionaryService.ChosenDictionary["The barcode field is empty."]);
            }

            // The current user and a fixed action label are sent along with the barcode; a null
            // result means no held invoice matched.
            var result = await posInvoiceService.CallHoldedInvoice(Barcode, UserAuth, "Get hold receipt");

            if (result is null)
            {
                throw new Exception(DictionaryService.ChosenDictionary["No Invoice With Matching Invoice is Found"]);
            }

            //Send back the Hold Invoice with its info
            await InvoiceChosen.InvokeAsync(result);

            //Close the retrieval modal
            CloseDialog();
        }
        catch (Exception e)
        {
            // Not awaited. The message is the exception text, so an empty barcode and a missing
            // invoice each show their own dictionary entry, while a service failure shows its own
            // message.
            SetError.InvokeAsync(e.Message);
        }
    }

    public void HandleClearClicked()
    {
        Barcode = string.Empty;
    }

    /// <summary>
    /// Drops the last character. On an empty barcode nothing happens, so repeated presses never
    /// throw; "4071" becomes "407".
    /// </summary>
    public void HandleBackSpaceClicked()
    {
        if (Barcode.Length > 0)
        {
            Barcode = Barcode.Remove(Barcode.Length - 1);
        }
    }

    /// <summary>
    /// Appends the pressed key with no length limit, so "40" plus key "7" gives "407".
    /// </summary>
    public void HandleNumKeyClicked(string value)
    {
        Barcode += value;
    }

    /// <summary>
    /// Sequence numbers must stay the same on every render so the diff can match nodes; gaps
    /// between them do no harm.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SfDialog>(0);
        builder.AddAttribute(1, "Width", "400px");
        builder.AddAttribute(2, "IsModal", true);
        builder.AddAttribute(3, "ShowCloseIcon", true);
        builder.AddAttribute(4, "EnableRtl", !DictionaryService.IsEnglish);
        builder.AddAttribute(5, "Visible", ShowRetrievalModal);
        // Only updates the local copy. The parent learns of a close through the OnClose handler
        // below, which calls CloseDialog.
        builder.AddAttribute(6, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => ShowRetrievalModal = value));
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(dialog =>
        {
            dialog.OpenComponent<DialogEvents>(8);
            dialog.AddAttribute(9, "OnClose", EventCallback.Factory.Create<BeforeCloseEventArgs>(this, CloseDialog));
            dialog.CloseComponent();

            dialog.OpenComponent<DialogTemplates>(11);
            dialog.AddAttribute(12, "Header", (RenderFragment)(header =>
            {
                header.AddContent(13, DictionaryService.ChosenDictionary["Retrieve Hold Invoice"]);
            }));
            dialog.AddAttribute(14, "Content", (RenderFragment)(content =>
            {
                content.OpenElement(15, "div");
                content.AddAttribute(16, "class", "d-flex flex-column gap-5");

                content.OpenElement(17, "div");
                content.AddAttribute(18, "class", "dialog-barcode-input");
                content.AddContent(19, DictionaryService.ChosenDictionary["Barcode"]);
                content.OpenComponent<SfTextBox>(21);
                content.AddAttribute(22, "Placeholder", DictionaryService.ChosenDictionary["Barcode"]);
                // Value, ValueChanged and ValueExpression together form a two-way binding, so
                // typed text and NumPad keys edit the same Barcode.
                content.AddAttribute(23, "Value", Barcode);
                content.AddAttribute(24, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Barcode = value));
                content.AddAttribute(25, "ValueExpression", (Expression<Func<string>>)(() => Barcode));
                content.CloseComponent();
                content.CloseElement();

                content.OpenComponent<NumPad>(27);
                content.AddAttribute(28, "NumKeyClicked", EventCallback.Factory.Create<string>(this, HandleNumKeyClicked));
                content.AddAttribute(29, "BackSpaceClicked", EventCallback.Factory.Create(this, HandleBackSpaceClicked));
                content.AddAttribute(30, "ClearClicked", EventCallback.Factory.Create(this, HandleClearClicked));
                content.CloseComponent();

                content.CloseElement();
            }));
            dialog.CloseComponent();

            dialog.OpenComponent<DialogButtons>(32);
            dialog.AddAttribute(33, "ChildContent", (RenderFragment)(buttons =>
            {
                buttons.OpenComponent<DialogButton>(34);
                buttons.AddAttribute(35, "CssClass", "default-button");
                buttons.AddAttribute(36, "IsPrimary", true);
                buttons.AddAttribute(37, "IconCss", "fa-solid fa-external-link");
                buttons.AddAttribute(38, "Content", DictionaryService.ChosenDictionary["Retrieve"]);
                buttons.AddAttribute(39, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CallHoldedInvoice));
                buttons.CloseComponent();
            }));
            dialog.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
