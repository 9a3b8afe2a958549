/*
 * Modal that looks up a Performa invoice by barcode or phone number and hands it to the parent.
 * The entry string Barcode is edited both by the Syncfusion text box and by the NumPad handlers,
 * which append, drop the last character or clear it. Retrieve sends Barcode with UserAuth to
 * PosShiftInvoiceService, passes the result to InvoiceChosen, then asks the parent to hide the
 * dialog through ShowRetrievalModalChanged; any failure, including an empty entry, goes to
 * SetError instead. Visibility is owned by the parent through the ShowRetrievalModal pair.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using PointOfSale.Client.Helpers;
using PointOfSale.Client.Services;
using PointOfSale.Shared.ViewModels;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace PointOfSale.Client.Components
{
    public class PerformaRetrivalModal : ComponentBase
    {
        [Inject]
        public PosShiftInvoiceService posInvoiceService { get; set; } = default!;
        [Inject]
        public DictionaryService DictionaryService { get; set; } = default!;
        [Parameter]
        public bool ShowRetrievalModal { get; set; }
        /// <summary>
        /// Paired with ShowRetrievalModal so the parent can bind the flag both ways; CloseDialog
        /// raises it with false.
        /// </summary>
        [Parameter]
        public EventCallback<bool> ShowRetrievalModalChanged { get; set; }
        [Parameter]
        public List<InvoiceHeaderViewModel> HoldedInvoices { get; set; } = new List<InvoiceHeaderViewModel>();
        [Parameter]
        public EventCallback<InvoiceHeaderViewModel> InvoiceChosen { get; set; }
        [Parameter]
        public EventCallback<string> SetError { get; set; }
        [Parameter]
        public bool ForReturns { get; set; }
        /// <summary>
        /// Passed to the service along with Barcode on every lookup.
        /// </summary>
        [Parameter]
        public userAuth UserAuth { get; set; } = default!;

        /// <summary>
        /// Shared by the text box binding and the NumPad handlers, so typed and keyed digits build
        /// one string.
        /// </summary>
        public string Barcode { get; set; } = string.Empty;
        public byte InputHighligted { get; set; } = 1;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SfDialog>(0);
            builder.AddAttribute(1, "Width", "400px");
            builder.AddAttribute(2, "IsModal", true);
            builder.AddAttribute(3, "ShowCloseIcon", true);
            builder.AddAttribute(4, "EnableRtl", !DictionaryService.IsEnglish);
            builder.AddAttribute(5, "Visible", ShowRetrievalModal);
            // Only the local copy of the parameter changes here; the parent learns of the close
            // through OnClose and CloseDialog.
            builder.AddAttribute(6, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => ShowRetrievalModal = value));
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(dialogBuilder =>
            {
                dialogBuilder.OpenComponent<DialogEvents>(8);
                // Any close of the dialog, such as through the close icon, runs CloseDialog; the
                // BeforeCloseEventArgs are not used.
                dialogBuilder.AddAttribute(9, "OnClose", EventCallback.Factory.Create<BeforeCloseEventArgs>(this, CloseDialog));
                dialogBuilder.CloseComponent();
                dialogBuilder.AddMarkupContent(10, "\n\t\t");
                dialogBuilder.OpenComponent<DialogTemplates>(11);
                dialogBuilder.AddAttribute(12, "Header", (RenderFragment)(headerBuilder =>
                {
                    headerBuilder.AddContent(13, DictionaryService.ChosenDictionary["Retrieve Performa Invoice"]);
                }));
                dialogBuilder.AddAttribute(14, "Content", (RenderFragment)(contentBuilder =>
                {
                    contentBuilder.OpenElement(15, "div");
                    contentBuilder.AddAttribute(16, "class", "d-flex flex-column gap-5");
                    contentBuilder.OpenElement(17, "div");
                    contentBuilder.AddAttribute(18, "class", "dialog-barcode-input");
                    contentBuilder.AddAttribute<MouseEventArgs>(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { InputHighligted = 3; }));
                    contentBuilder.AddContent(20, DictionaryService.ChosenDictionary["Barcode or Phone Number"]);
                    contentBuilder.AddMarkupContent(21, "\n\t\t\t\t\t");
                    contentBuilder.OpenComponent<SfTextBox>(22);
                    contentBuilder.AddAttribute(23, "Placeholder", DictionaryService.ChosenDictionary["Barcode or Phone Number"]);
                    contentBuilder.AddAttribute(24, "Value", Barcode);
                    contentBuilder.AddAttribute(25, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Barcode = value));
                    contentBuilder.AddAttribute(26, "ValueExpression", (Expression<Func<string>>)(() => Barcode));
                    contentBuilder.CloseComponent();
                    contentBuilder.CloseElement();
                    contentBuilder.AddMarkupContent(27, "\n\n\t\t\t\t");
                    contentBuilder.OpenComponent<NumPad>(28);
                    // Each NumPad key goes to its own handler below, which edits Barcode; the
                    // EventCallback then re-renders this component so the text box shows the new
                    // value.
                    contentBuilder.AddAttribute(29, "NumKeyClicked", EventCallback.Factory.Create<string>(this, HandleNumKeyClicked));
                    contentBuilder.AddAttribute(30, "BackSpaceClicked", EventCallback.Factory.Create(this, HandleBackSpaceClicked));
                    contentBuilder.AddAttribute(31, "ClearClicked", EventCallback.Factory.Create(this, HandleClearClicked));
                    contentBuilder.CloseComponent();
                    contentBuilder.CloseElement();
                }));
                dialogBuilder.CloseComponent();
                dialogBuilder.AddMarkupContent(32, "\n\t");
                dialogBuilder.OpenComponent<DialogButtons>(33);
                dialogBuilder.AddAttribute(34, "ChildContent", (RenderFragment)(buttonsBuilder =>
                {
                    buttonsBuilder.OpenComponent<DialogButton>(35);
                    buttonsBuilder.AddAttribute(36, "CssClass", "default-button");
                    buttonsBuilder.AddAttribute(37, "IsPrimary", true);
                    buttonsBuilder.AddAttribute(38, "IconCss", "fa-solid fa-external-link");
                    buttonsBuilder.AddAttribute(39, "Content", DictionaryService.ChosenDictionary["Retrieve"]);
                    buttonsBuilder.AddAttribute(40, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CallPerformaInvoice));
                    buttonsBuilder.CloseComponent();
                }));
                dialogBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Tells the parent to set its bound flag to false, which then flows back in as
        /// ShowRetrievalModal.
        /// </summary>
        public void CloseDialog()
        {
            ShowRetrievalModalChanged.InvokeAsync(false);
        }

        public async void CallPerformaInvoice()
        {
            try
            {
                // An empty entry is thrown as a localized message so it reaches SetError through
                // the same catch as service failures, without calling the service.
                if (string.IsNullOrEmpty(Barcode))
                {
                    throw new Exception(DictionaryService.ChosenDictionary.GetValueOrDefault("Please enter a barcode or phone number"));
                }
                var PerformaInvoice = await posInvoiceService.CallPerformaInvoice(Barcode, UserAuth, "Get Performa Invoice");
                // The parent's handler is awaited, so its failure reaches SetError below and the
                // dialog then stays open.
                await InvoiceChosen.InvokeAsync(PerformaInvoice);
                // Reached only when both the lookup and the parent's handler returned without
                // throwing.
                CloseDialog();
            }
            catch (Exception e)
            {
                // The dialog stays open with Barcode unchanged, so the user can correct it and
                // retry.
                _ = SetError.InvokeAsync(e.Message);
            }
        }

        public void HandleClearClicked()
        {
            // Empties the entry, which the Retrieve check then rejects until new digits are
            // entered.
            Barcode = "";
        }

        public void HandleBackSpaceClicked()
        {
            // The guard matters because Remove with index -1 throws for an empty string; "123"
            // becomes "12".
            if (!string.IsNullOrEmpty(Barcode))
                Barcode = Barcode.Remove(Barcode.Length - 1);
        }

        public void HandleNumKeyClicked(string value)
        {
            // Keys are appended as given with no length check: "12" plus "3" gives "123".
            Barcode += value;
        }
    }
}
