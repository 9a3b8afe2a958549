/*
 * Runs a point-of-sale discount dialog where the cashier enters a discount on the whole invoice by
 * amount or by percent, or on one invoice line, using text boxes or an on-screen number pad. Each
 * edit (key, backspace, clear or typed text) acts on whichever field InputHighligted marks. Typed
 * and keyed values are checked against FindMaxAmount or against 100, and each accepted edit
 * recomputes the paired field, so amount and percent stay in step. Confirming checks the percent
 * against the POS profile limit, may first show a second dialog warning that line discounts will
 * be overwritten, then hands the discount to the parent and resets all state through CloseDialog.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using PointOfSale.Client.Helpers;
using PointOfSale.Client.Services;
using PointOfSale.Client.Shared;
using PointOfSale.Shared.ViewModels;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;


namespace PointOfSale.Client.Components
{
    /// <summary>
    /// The markup is built by hand in BuildRenderTree below, so the properties here are read during
    /// rendering and each handler's changes show on the next render.
    /// </summary>
    public class DiscountModal : ComponentBase
    {
        /// <summary>
        /// The invoice being discounted; its InvoiceDetails supply the ceilings in FindMaxAmount,
        /// the valid line range 1 to Count, and the check for existing line discounts.
        /// </summary>
        [Parameter] public InvoiceHeaderViewModel Invoice { get; set; } = new();

        /// <summary>
        /// Holds the entry in both text and number form: the strings are what the boxes show, while
        /// the numbers drive the range checks and the paired-field math.
        /// </summary>
        public InvoiceDiscountView InvoiceDiscount { get; set; } = new();

        /// <summary>
        /// Its MaxDiscountPermissible is the percent limit enforced in DiscountConfirmed; it keeps
        /// its defaults until OnParametersSetAsync loads it.
        /// </summary>
        public PosProfileView posProfile { get; set; } = new PosProfileView();

        [Inject] public DictionaryService DictionaryService { get; set; }

        [Inject] public CompanyService CompanyService { get; set; }

        [Inject] public PosProfileService PosProfileService { get; set; }
        /// <summary>
        /// DecimalPlaces here sets how FindMaxAmount rounds the ceiling.
        /// </summary>
        public CompanyView CompanyInfo{ get; set; } = new();

        [Inject] public HelperMethods _HelperMethods { get; set; }

        [Parameter]
        public bool ShowDiscountModal
        {
            // Calls StateHasChanged so a change that comes from the dialog's VisibleChanged also
            // re-renders this component.
            set
            {
                _ShowDiscountModal = value;
                StateHasChanged();
            }
            get { return _ShowDiscountModal; }
        }

        /// <summary>
        /// Backing field for ShowDiscountModal; setting it directly skips the setter's re-render.
        /// </summary>
        public bool _ShowDiscountModal;

        /// <summary>
        /// Two-way binding partner of ShowDiscountModal; CloseDialog raises it with false.
        /// </summary>
        [Parameter] public EventCallback<bool> ShowDiscountModalChanged { get; set; }

        /// <summary>
        /// Receives the finished discount from AddDiscount, and only when an amount text was
        /// entered.
        /// </summary>
        [Parameter] public EventCallback<InvoiceDiscountView> OnDisocuntConfirmed { get; set; }

        /// <summary>
        /// Target of edits: 1 amount, 2 percent, 3 line number, set by each box's click and focus
        /// handlers in BuildRenderTree.
        /// </summary>
        public byte InputHighligted { get; set; } = 1;

        [Parameter] public EventCallback<KeyboardEventArgs> OnKeyDown { get; set; }

        /// <summary>
        /// Receives the message of any exception raised in DiscountConfirmed, including the
        /// over-limit message.
        /// </summary>
        [Parameter] public EventCallback<string> Error { get; set; }

        /// <summary>
        /// Mode chosen with the three buttons: 1 by amount, 2 by percent, 3 by invoice line; it
        /// decides which boxes render and whether the overwrite warning applies.
        /// </summary>
        public byte SelectedInputoption { get; set; } = 1;

        /// <summary>
        /// Drives the second dialog; DiscountConfirmed sets it, and AddDiscount or that dialog's
        /// own close clears it.
        /// </summary>
        public bool ShowOveritingDiscountDialog { get; set; }

        /// <summary>
        /// Set when a line-mode amount or percent is entered before a positive line number exists.
        /// </summary>
        public string Errormessage { get; set; } = string.Empty;

        /// <summary>
        /// Runs on every parameter set, so company info and the POS profile are fetched again each
        /// time the parent passes parameters, such as when ShowDiscountModal toggles.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            CompanyInfo  = await CompanyService.GetCompanyInfo();
            posProfile = await PosProfileService.GetProfile();
        }
        /// <summary>
        /// Only the mode changes; the entered values and InputHighligted are kept.
        /// </summary>
        public void ChangeDiscountType(byte DiscountType)
        {
            SelectedInputoption = DiscountType;
        }

        /// <summary>
        /// Resets mode and highlight to amount and replaces InvoiceDiscount, so the next opening
        /// starts empty. It also runs from the dialog's OnClose, so closing by the icon discards
        /// the entry the same way.
        /// </summary>
        public void CloseDialog()
        {
            InputHighligted = 1;
            SelectedInputoption = 1;
            InvoiceDiscount = new();
            ShowDiscountModalChanged.InvokeAsync(false);

        }

        /// <summary>
        /// Key presses inside the content div are only forwarded; the parent decides what they do.
        /// </summary>
        public async Task HandleKeyDownEvent(KeyboardEventArgs args)
        {
            await OnKeyDown.InvokeAsync(args);
        }

        public void DiscountConfirmed()
        {
            try
            {
               
                // Percent stays in step with Amount through FindPercentageFromAmount, so this
                // limit holds in every mode. Example: with a limit of 10, a percent of 12.5
                // throws, the catch sends the message to Error, and the dialog stays open.
                if (InvoiceDiscount.Percent > posProfile.MaxDiscountPermissible)
                {
                    // The throw routes the message into the catch below; the limit is placed
                    // between two dictionary phrases.
                    throw new Exception(DictionaryService.ChosenDictionary["Discount Percentage Exceeded"] + " "+posProfile.MaxDiscountPermissible.ToString() + "% " + DictionaryService.ChosenDictionary["Margin"]);
                }

                // An existing line discount in a whole-invoice mode (1 or 2) shows the overwrite
                // warning and stops here; line mode 3 skips it, and the warning's OK later calls
                // AddDiscount.
                if (Invoice.InvoiceDetails.Any(v => v.DiscountAmount > 0))
                {
                    if (SelectedInputoption == 1 || SelectedInputoption == 2)
                    {
                        ShowOveritingDiscountDialog = true;
                        return;
                    }
                }

                AddDiscount();
            }
            catch (Exception ex)
            {
                // Not awaited, so this method does not wait on the parent's handler.
                Error.InvokeAsync(ex.Message);
            }
        }

        /// <summary>
        /// Reached from DiscountConfirmed or from the warning dialog's OK. An empty amount text
        /// sends nothing but still closes and resets.
        /// </summary>
        public void AddDiscount()
        {
            ShowOveritingDiscountDialog = false;

            if (!string.IsNullOrEmpty(InvoiceDiscount.AmountInString))
                OnDisocuntConfirmed.InvokeAsync(InvoiceDiscount);

            // CloseDialog assigns a new object rather than clearing this one, so the instance
            // passed to OnDisocuntConfirmed keeps its values.
            CloseDialog();
        }

        public void HandleClearClicked()
        {
            if (InputHighligted == 1)
            {
                InvoiceDiscount.AmountInString = string.Empty;
                InvoiceDiscount.Amount = 0;
                InvoiceDiscount.Line = null;
                // Amount 0 makes the percent 0 as well.
                FindPercentageFromAmount();
            }

            else if (InputHighligted == 2)
            {
                InvoiceDiscount.PercentInString = string.Empty;
                InvoiceDiscount.Percent = 0;
                InvoiceDiscount.Line = null;
                // Percent 0 makes the amount 0 as well.
                FindAmountFromPercentage();
            }

            else if (InputHighligted == 3)
            {
                InvoiceDiscount.Line = null;
                FindAmountFromPercentage();
            }
        }

        /// <summary>
        /// Removes the last character of the highlighted field and re-derives the paired field; an
        /// empty field is left alone.
        /// </summary>
        public void HandleBackSpaceClicked()
        {
            if (InputHighligted == 1 && !string.IsNullOrEmpty(InvoiceDiscount.AmountInString))
            {
                var Trimmed = InvoiceDiscount.AmountInString.Remove(InvoiceDiscount.AmountInString.Length - 1);
                // When the trimmed text does not parse, for example a lone ".", TrimmedAmount stays 0
                // and the text is still kept, so the amount becomes 0 while the field shows the
                // partial text.
                decimal.TryParse(Trimmed, out decimal TrimmedAmount);

                if (string.IsNullOrEmpty(Trimmed))
                {
                    InvoiceDiscount.AmountInString = string.Empty;
                    InvoiceDiscount.Amount = 0;
                    FindPercentageFromAmount();
                }
                else
                {
                    InvoiceDiscount.AmountInString = Trimmed;
                    InvoiceDiscount.Amount = TrimmedAmount;
                    FindPercentageFromAmount();
                }
            }
            else if (InputHighligted == 2 && !string.IsNullOrEmpty(InvoiceDiscount.PercentInString))
            {
                var Trimmed = InvoiceDiscount.PercentInString.Remove(InvoiceDiscount.PercentInString.Length - 1);
                // Unlike the amount branch, a percent text that no longer parses is left
                // unchanged.
                var Success = decimal.TryParse(Trimmed, out decimal TrimmedPercent);

                if (string.IsNullOrEmpty(Trimmed))
                {
                    InvoiceDiscount.PercentInString = string.Empty;
                    InvoiceDiscount.Percent = 0;
                    FindAmountFromPercentage();
                }
                else if (Success)
                {
                    InvoiceDiscount.PercentInString = Trimmed;
                    InvoiceDiscount.Percent = TrimmedPercent;
                    FindAmountFromPercentage();
                }

            }


            else if (InputHighligted == 3)
            {
                if (!string.IsNullOrEmpty(InvoiceDiscount.Line.ToString()))
                {
                    var Trimmed = InvoiceDiscount.Line.ToString().Remove(InvoiceDiscount.Line.ToString().Length - 1);
                    int.TryParse(Trimmed, out int TrimmedLine);

                    if (string.IsNullOrEmpty(Trimmed))
                    {
                        InvoiceDiscount.Line = null;
                        FindAmountFromPercentage();
                    }

                    else
                    {
                        InvoiceDiscount.Line = TrimmedLine;
                        FindAmountFromPercentage();
                    }
                }

            }
        }

        /// <summary>
        /// Turns the amount into a percent of the current ceiling. For example, 25 against a
        /// ceiling of 200 gives 12.5. A zero ceiling gives 0 so there is no division by zero. The
        /// discount is also marked as amount-based.
        /// </summary>
        public void FindPercentageFromAmount()
        {

            decimal MaxAmount = FindMaxAmount();

            InvoiceDiscount.Percent = MaxAmount == 0 ? 0 : (InvoiceDiscount.Amount / MaxAmount) * 100;
            // The text shows the full unrounded quotient; 10 against 30 gives 33.33 followed by
            // many more digits.
            InvoiceDiscount.PercentInString = InvoiceDiscount.Percent.ToString();
            InvoiceDiscount.ByPercent = false;
        }

        /// <summary>
        /// Inverse of FindPercentageFromAmount against the same ceiling, and marks the discount as
        /// percent-based. Example: 10 percent of a ceiling of 110 gives 11. The amount is not
        /// rounded here.
        /// </summary>
        public void FindAmountFromPercentage()
        {

            decimal MaxAmount = FindMaxAmount();

            InvoiceDiscount.Amount = (InvoiceDiscount.Percent / 100) * MaxAmount;
            InvoiceDiscount.AmountInString = InvoiceDiscount.Amount.ToString();
            InvoiceDiscount.ByPercent = true;
        }

        /// <summary>
        /// Appends the key to the highlighted field's text and keeps the result only if it parses
        /// and stays in range, so a key that would overshoot is ignored. Example: amount text 12,
        /// key 5, ceiling 100: 125 is refused and 12 stays.
        /// </summary>
        public void HandleNumKeyClicked(string value)
        {
            if (InputHighligted == 1)
            {
                var Concat = InvoiceDiscount.AmountInString + value;

                var Success = decimal.TryParse(Concat, out decimal AmountInDecimal);

                decimal MaxAmount = FindMaxAmount();

                if (!Success || AmountInDecimal > MaxAmount) { return; }

                InvoiceDiscount.AmountInString = Concat;
                InvoiceDiscount.Amount = AmountInDecimal;
                FindPercentageFromAmount();
            }

            else if (InputHighligted == 2)
            {
                var Concat = InvoiceDiscount.PercentInString + value;

                var Success = decimal.TryParse(Concat, out decimal PercentInDecimal);

                // Percent is capped at 100 here; the profile limit is checked only on confirm.
                if (!Success || PercentInDecimal > 100) { return; }

                InvoiceDiscount.PercentInString = Concat;
                InvoiceDiscount.Percent = PercentInDecimal;
                FindAmountFromPercentage();
            }

            else if (InputHighligted == 3)
            {
                var Success = int.TryParse(InvoiceDiscount.Line.ToString() + value, out int LineNo);

                if (!Success || LineNo <= 0 || LineNo > Invoice.InvoiceDetails.Count) { return; }

                InvoiceDiscount.Line = LineNo;
                // A new line changes the ceiling, so the amount is recomputed from the kept
                // percent.
                FindAmountFromPercentage();
            }
        }

        /// <summary>
        /// All three text boxes share this handler, so the field a value belongs to comes from
        /// InputHighligted, set by the box's OnFocus and its wrapper's onclick. Unlike the number
        /// pad, it takes the box's whole text rather than appending.
        /// </summary>
        public void HandleValueChanged(string value)
        {
            if (InputHighligted == 1)
            {

                // In line mode an amount is refused until a positive line number exists, since the
                // ceiling depends on that line.
                if (SelectedInputoption == 3)
                {
                    if (InvoiceDiscount.Line == null || InvoiceDiscount.Line <= 0)
                    {
                        Errormessage = "Invalid Line Number";

                        return;
                    }
                }

                var AmountInString = value;
                bool Success = decimal.TryParse(AmountInString, out decimal AmountInDecimal);
                decimal MaxAmount = FindMaxAmount();

                // Text that is not a number or exceeds the ceiling is not stored.
                if (!Success || AmountInDecimal > MaxAmount) { return; }

                InvoiceDiscount.AmountInString = AmountInString;
                InvoiceDiscount.Amount = AmountInDecimal;
                FindPercentageFromAmount();
            }

            //validating discount inputs
            else if (InputHighligted == 2)
            {

                // Same line-number precondition as for the amount box.
                if (SelectedInputoption == 3)
                {
                    if (InvoiceDiscount.Line == null || InvoiceDiscount.Line <= 0)
                    {
                        Errormessage = "Invalid Line Number";
                        return;
                    }
                }

                var PercentInString = value;
                var Success = decimal.TryParse(PercentInString, out decimal PercentInDecimal);

                if (!Success || PercentInDecimal > 100) { return; }

                InvoiceDiscount.PercentInString = PercentInString;
                InvoiceDiscount.Percent = PercentInDecimal;
                FindAmountFromPercentage();
            }

            else if (InputHighligted == 3)
            {

                if (InvoiceDiscount.Line == null && InvoiceDiscount.Line > 0)
                {
                    Errormessage = "Invalid Line Number";

                    return;
                }

                var Success = int.TryParse(value, out int LineNo);

                // Line must be 1 to InvoiceDetails.Count so that ElementAt(Line - 1) in
                // FindMaxAmount stays in range.
                if (!Success || LineNo <= 0 || LineNo > Invoice.InvoiceDetails.Count) { return; }

                InvoiceDiscount.Line = LineNo;
                FindAmountFromPercentage();
            }
        }

        //Calc max possible amount
        public decimal FindMaxAmount()
        {
            // With a line chosen, the ceiling is that line's Quantity times Price plus its
            // TaxPercentage of that; otherwise it is the same sum over all non-voided lines.
            // Example: quantity 2, price 50, tax 10 gives 100 + 10 = 110. Quantity is text, parsed
            // with decimal.Parse.
            decimal MaxAmount = 0;

            if (InvoiceDiscount.Line != null)
            {
                // Line is 1-based, hence the minus one; the handlers keep it within 1 to Count.
                var SelectedLine = Invoice.InvoiceDetails.ElementAt((int)InvoiceDiscount.Line - 1);
                MaxAmount = decimal.Parse(SelectedLine.Quantity) * SelectedLine.Price;

                MaxAmount += (SelectedLine.TaxPercentage / 100) * MaxAmount;
            }

            else
            {
                MaxAmount = Invoice.InvoiceDetails.Where(v => !v.IsVoided).
                Sum(v => (v.Price * decimal.Parse(v.Quantity)) + ((v.TaxPercentage / 100) * (v.Price * decimal.Parse(v.Quantity))));
            }

            // Entered amounts are compared against this rounded value, so the rounding places come
            // from CompanyInfo as loaded by OnParametersSetAsync.
            return _HelperMethods.RoundValue(MaxAmount, CompanyInfo.DecimalPlaces);
        }

        /// <summary>
        /// Builds two modal dialogs and a style block by hand. Blazor's diff matches output by
        /// these constant sequence numbers, including inside the conditional blocks, so each call
        /// site needs its own fixed number.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SfDialog>(0);
            builder.AddAttribute(1, "Width", "550px");
            builder.AddAttribute(2, "IsModal", true);
            builder.AddAttribute(3, "ShowCloseIcon", true);
            // Right-to-left layout when the chosen language is not English.
            builder.AddAttribute(4, "EnableRtl", !DictionaryService.IsEnglish);
            builder.AddAttribute(5, "Visible", ShowDiscountModal);
            // Writes back through the ShowDiscountModal setter, which re-renders.
            builder.AddAttribute(6, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => ShowDiscountModal = value));
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(dialog =>
            {
                dialog.OpenComponent<DialogEvents>(8);
                // Any close of the main dialog runs CloseDialog, which clears the entry and
                // notifies the parent.
                dialog.AddAttribute(9, "OnClose", EventCallback.Factory.Create<BeforeCloseEventArgs>(this, CloseDialog));
                dialog.CloseComponent();

                dialog.OpenComponent<DialogTemplates>(11);
                dialog.AddAttribute(12, "Header", (RenderFragment)(header =>
                {
                    header.AddContent(13, DictionaryService.ChosenDictionary["Discount"]);
                }));
                dialog.AddAttribute(14, "Content", (RenderFragment)(content =>
                {
                    content.OpenElement(15, "div");
                    // A tabindex of -1 lets the div take focus so its onkeydown can fire; keys go
                    // to the parent through HandleKeyDownEvent.
                    content.AddAttribute(16, "tabindex", "-1");
                    content.AddAttribute(17, "id", "Discount");
                    content.AddAttribute(18, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDownEvent));

                    content.OpenElement(20, "div");
                    content.AddAttribute(21, "class", "d-flex flex-column gap-5");

                    content.OpenElement(23, "div");
                    content.AddAttribute(24, "class", "d-flex gap-2");
                    content.AddAttribute(25, "style", "align-items: center; justify-content: center;");

                    // Three mode buttons; the selected one gets the selected-option class, styled
                    // in the block at the end, and a larger font.
                    content.OpenComponent<MdButton>(27);
                    content.AddAttribute(28, "OnClick", EventCallback.Factory.Create(this, () => ChangeDiscountType(1)));
                    content.AddAttribute(29, "CssClass", SelectedInputoption == 1 ? "selected-option" : "");
                    content.AddAttribute(30, "FontSize", SelectedInputoption == 1 ? 1.8 : 1.35);
                    content.AddAttribute(31, "IconClass", "fa-solid fa-money-bill-wave");
                    content.AddAttribute(32, "ChildContent", (RenderFragment)(button =>
                    {
                        button.AddContent(33, DictionaryExtension.GetValueOrDefault(DictionaryService.ChosenDictionary, "Discount By Amount"));
                    }));
                    content.CloseComponent();

                    content.OpenComponent<MdButton>(35);
                    content.AddAttribute(36, "OnClick", EventCallback.Factory.Create(this, () => ChangeDiscountType(2)));
                    content.AddAttribute(37, "CssClass", SelectedInputoption == 2 ? "selected-option" : "");
                    content.AddAttribute(38, "FontSize", SelectedInputoption == 2 ? 1.8 : 1.35);
                    content.AddAttribute(39, "IconClass", "fa-solid fa-percent");
                    content.AddAttribute(40, "ChildContent", (RenderFragment)(button =>
                    {
                        button.AddContent(41, DictionaryExtension.GetValueOrDefault(DictionaryService.ChosenDictionary, "Discount By Percentage"));
                    }));
                    content.CloseComponent();

                    content.OpenComponent<MdButton>(43);
                    content.AddAttribute(44, "OnClick", EventCallback.Factory.Create(this, () => ChangeDiscountType(3)));
                    content.AddAttribute(45, "CssClass", SelectedInputoption == 3 ? "selected-option" : "");
                    content.AddAttribute(46, "FontSize", SelectedInputoption == 3 ? 1.8 : 1.35);
                    content.AddAttribute(47, "IconClass", "fa-solid fa-cart-arrow-down");
                    content.AddAttribute(48, "ChildContent", (RenderFragment)(button =>
                    {
                        button.AddContent(49, DictionaryExtension.GetValueOrDefault(DictionaryService.ChosenDictionary, "Discount By Invoice line"));
                    }));
                    content.CloseComponent();

                    content.CloseElement();

                    // The line-number box appears only in line mode.
                    if (SelectedInputoption == 3)
                    {
                        content.OpenElement(50, "div");
                        content.AddAttribute(51, "class", "discount-input");
                        content.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => InputHighligted = 3));
                        content.AddContent(54, DictionaryService.ChosenDictionary["Line No"]);
                        content.OpenComponent<SfTextBox>(56);
                        content.AddAttribute(57, "OnFocus", EventCallback.Factory.Create<FocusEventArgs>(this, () => InputHighligted = 3));
                        content.AddAttribute(58, "Placeholder", DictionaryService.ChosenDictionary["Line No"]);
                        content.AddAttribute(59, "Value", InvoiceDiscount.Line.ToString());
                        // Value is Line.ToString(), which is empty when no line is set.
                        content.AddAttribute(60, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleValueChanged));
                        content.CloseComponent();
                        content.CloseElement();
                    }

                    // Line mode shows both the amount and percent boxes; modes 1 and 2 show one
                    // box each.
                    if (SelectedInputoption == 1 || SelectedInputoption == 2 || SelectedInputoption == 3)
                    {
                        content.OpenElement(61, "div");
                        content.AddAttribute(62, "class", "d-flex gap-2");

                        if (SelectedInputoption == 1 || SelectedInputoption == 3)
                        {
                            content.OpenElement(64, "div");
                            content.AddAttribute(65, "class", "discount-input");
                            content.AddAttribute(66, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => InputHighligted = 1));
                            content.AddContent(68, DictionaryService.ChosenDictionary["Amount"]);
                            content.OpenComponent<SfTextBox>(70);
                            // Focusing or clicking marks the amount box as the target for
                            // HandleValueChanged and the number pad.
                            content.AddAttribute(71, "OnFocus", EventCallback.Factory.Create<FocusEventArgs>(this, () => InputHighligted = 1));
                            content.AddAttribute(72, "Placeholder", DictionaryService.ChosenDictionary["Amount"]);
                            content.AddAttribute(73, "Value", InvoiceDiscount.AmountInString);
                            content.AddAttribute(74, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleValueChanged));
                            content.CloseComponent();
                            content.CloseElement();
                        }

                        if (SelectedInputoption == 2 || SelectedInputoption == 3)
                        {
                            content.OpenElement(75, "div");
                            content.AddAttribute(76, "class", "discount-input");
                            content.AddAttribute(77, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => InputHighligted = 2));
                            content.AddContent(79, DictionaryService.ChosenDictionary["Percent"]);
                            content.OpenComponent<SfTextBox>(81);
                            content.AddAttribute(82, "OnFocus", EventCallback.Factory.Create<FocusEventArgs>(this, () => InputHighligted = 2));
                            content.AddAttribute(83, "Placeholder", DictionaryService.ChosenDictionary["Percent"]);
                            content.AddAttribute(84, "Value", InvoiceDiscount.PercentInString);
                            content.AddAttribute(85, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleValueChanged));
                            content.CloseComponent();
                            content.CloseElement();
                        }

                        content.CloseElement();
                    }

                    // The pad's keys, backspace and clear act on whichever box InputHighligted
                    // marks.
                    content.OpenComponent<NumPad>(86);
                    content.AddAttribute(87, "NumKeyClicked", EventCallback.Factory.Create<string>(this, HandleNumKeyClicked));
                    content.AddAttribute(88, "BackSpaceClicked", EventCallback.Factory.Create(this, HandleBackSpaceClicked));
                    content.AddAttribute(89, "ClearClicked", EventCallback.Factory.Create(this, HandleClearClicked));
                    content.CloseComponent();

                    content.CloseElement();
                    content.CloseElement();
                }));
                dialog.CloseComponent();

                dialog.OpenComponent<DialogButtons>(91);
                dialog.AddAttribute(92, "ChildContent", (RenderFragment)(buttons =>
                {
                    buttons.OpenComponent<DialogButton>(93);
                    buttons.AddAttribute(94, "CssClass", "default-button");
                    buttons.AddAttribute(95, "IconCss", "fa-solid fa-check fa-solid-white");
                    buttons.AddAttribute(96, "IsPrimary", true);
                    buttons.AddAttribute(97, "Content", DictionaryService.ChosenDictionary["Ok"]);
                    // OK runs the limit and overwrite checks before any discount is sent.
                    buttons.AddAttribute(98, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DiscountConfirmed));
                    buttons.CloseComponent();
                }));
                dialog.CloseComponent();
            }));
            builder.CloseComponent();

            // Warning dialog, shown while ShowOveritingDiscountDialog is true.
            builder.OpenComponent<SfDialog>(100);
            builder.AddAttribute(101, "Width", "400px");
            builder.AddAttribute(102, "IsModal", true);
            builder.AddAttribute(103, "ShowCloseIcon", true);
            builder.AddAttribute(104, "EnableRtl", !DictionaryService.IsEnglish);
            builder.AddAttribute(105, "Visible", ShowOveritingDiscountDialog);
            builder.AddAttribute(106, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => ShowOveritingDiscountDialog = value));
            builder.AddAttribute(107, "ChildContent", (RenderFragment)(dialog =>
            {
                // No close handler here, so dismissing the warning only hides it and leaves the
                // main dialog and its entry as they were.
                dialog.OpenComponent<DialogEvents>(108);
                dialog.CloseComponent();

                dialog.OpenComponent<DialogTemplates>(110);
                dialog.AddAttribute(111, "Header", (RenderFragment)(header =>
                {
                    header.AddContent(112, DictionaryExtension.GetValueOrDefault(DictionaryService.ChosenDictionary, "Confirmation"));
                }));
                dialog.AddAttribute(113, "Content", (RenderFragment)(content =>
                {
                    content.OpenComponent<WarningAlert>(114);
                    content.AddAttribute(115, "Message", DictionaryExtension.GetValueOrDefault(DictionaryService.ChosenDictionary, "The invoice includes products that already have discounts applied. By applying a discount to the entire invoice, the product discounts will be overwritten"));
                    content.CloseComponent();
                }));
                dialog.CloseComponent();

                dialog.OpenComponent<DialogButtons>(117);
                dialog.AddAttribute(118, "ChildContent", (RenderFragment)(buttons =>
                {
                    buttons.OpenComponent<DialogButton>(119);
                    buttons.AddAttribute(120, "CssClass", "default-button");
                    buttons.AddAttribute(121, "IconCss", "fa-solid fa-check fa-solid-white");
                    buttons.AddAttribute(122, "IsPrimary", true);
                    buttons.AddAttribute(123, "Content", DictionaryService.ChosenDictionary["Ok"]);
                    // OK applies the discount and closes both dialogs through AddDiscount.
                    buttons.AddAttribute(124, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddDiscount));
                    buttons.CloseComponent();
                }));
                dialog.CloseComponent();
            }));
            builder.CloseComponent();

            // Sets dialog footer padding and header size and colours selected-option from the
            // --sn-secondary variable; as page CSS, these rules reach every matching dialog while
            // this component is rendered.
            builder.AddMarkupContent(126, "<style>\n    .e-dialog .e-footer-content {\n        padding: 8px !important;\n    }\n\n    .e-dlg-header, .e-dlg-header * {\n        font-size: 1.8rem;\n    }\n\n    .selected-option {\n         background-color: var(--sn-secondary) !important;\n    }\n</style>");
        }
    }
}
