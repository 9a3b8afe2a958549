using Blazored.SessionStorage;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using PointOfSale.Client.Components;
using PointOfSale.Client.Enums;
using PointOfSale.Client.Helpers;
using PointOfSale.Client.Shared;
using PointOfSale.Shared;
using PointOfSale.Shared.ViewModels;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Navigations;
using Syncfusion.Blazor.Popups;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Color = PointOfSale.Client.Shared.MdButton.Colors;

namespace PointOfSale.Client.Pages
{

    /// <summary>
    /// Only authenticated users reach this page, and it renders inside the shared Layout at
    /// "/PosPageMin". It inherits from CommonPOSFunctions, which supplies the invoice, totals,
    /// permission map, dialog flags and most of the handlers the render binds to. Members such as
    /// posProfile and ShowOptions are static there, so their values belong to the base type and are
    /// not owned by this page instance.
    /// </summary>
    [Authorize]
    [Layout(typeof(global::PointOfSale.Shared.Layout))]
    [Route("/PosPageMin")]
    public class PosPageMin : CommonPOSFunctions
    {
        /// <summary>
        /// Id of the category chosen in the combo box; 0 selects the "All" entry that
        /// OnInitializedAsync puts first. The combo box, ProductsGrid and SimilarProductsGrid all
        /// bind to it two-way, so a change made in any of them is seen by the others on the next
        /// render.
        /// </summary>
        public int SelectedCategoryId { get; set; }
        /// <summary>
        /// Starts as an empty list so the combo box has a data source on the first render. The
        /// awaited category load later replaces it with the "All" entry followed by the categories
        /// from the service.
        /// </summary>
        public IEnumerable<PosCategoryView> PosCategories { get; set; } = new List<PosCategoryView>();
        /// <summary>
        /// Search text shared by both product grids. SearchProduct and the grids'
        /// SearchStringChanged callbacks write it, and SearchProduct turns a null into an empty
        /// string instead of storing it.
        /// </summary>
        public string ProductName { get; set; } = string.Empty;
        /// <summary>
        /// True while the category combo box or the product search box has focus. ShiftFocus flips
        /// it on each focus-in and focus-out, and SetFocusAsync will not pull focus back to the
        /// barcode input while it is true.
        /// </summary>
        public bool ProductSearchHasFocus { get; set; }



        /// <summary>
        /// The steps run in a fixed order: start connectivity monitoring and the browser navigation
        /// check, check that the user may use the page, restore the recent invoice, load lookup
        /// data, then start the idle timer, the SignalR session and the location handler. The
        /// permission check has to come before the lookup loads, because its early return is the
        /// only way this method ends without loading them.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // A failure in any step after the inner block, such as a lookup call or building the
            // shortcut map, is only logged here. Every step after the failing one is skipped,
            // including the idle timer, the SignalR session and the LocationChanged subscription.
            try
            {
                // Starting The Connectivtiy Monitorin Service
                _ConnectivityHelper.StartMonitoringConnectionState();

                // The script receives a .NET object reference to this page, which lets it call
                // back into the [JSInvokable] NavigationCheckResult below with the user's answer.
                await jSRuntime.InvokeVoidAsync("checkNavigation", DotNetObjectReference.Create(this));

                Origin = "PosPageMin";

                // get Active Shift
                try
                {
                    // get Active Shift
                    var UserHasActiveSession = await PosShiftService.CheckUserHasActiveSession();

                    // Get Permissions
                    // Perms is keyed by permission name and is checked with ContainsKey throughout
                    // the page and the render. Only the presence of a key matters.
                    Perms = await PosPermissionService.GetUserPermissions();
                    // The profile must be loaded before the check below, which reads its policies.
                    // The same object also feeds PolicyActive in the render, the payment-type grid
                    // and the maximum-quantity check in EnterClicked.
                    posProfile = await PosProfileService.GetProfile();

                    // Navigate to Client if no active shift for User
                    if (!UserHasActiveSession
                        || !Perms.ContainsKey("Billing page")
                        || !posProfile.PosProfilePolicies.Any(policy => policy.PolicyId == Policies.ShowProductsInfoInBillingPage && policy.IsActive)
                        )
                    {
                        // Close Shift
                        try
                        {
                            // If ending the session fails, the exception is swallowed, so the
                            // redirect below still happens.
                            await PosShiftService.EndUserSession();
                        }
                        catch (Exception)
                        {

                        }

                        // _timer is only created later in this method, so on this path it can
                        // still be null; the null-conditional call allows for that.
                        _timer?.Dispose();
                        // NavigateTo does not stop this method, so it returns here: a rejected
                        // user gets no invoice, idle timer, hub session or navigation handler.
                        NavigationManager.NavigateTo("/", false, false);
                        return;
                    }

                    // Index is set to the number of invoices held by _HelperMethods. EnterClicked
                    // assigns the same value when it starts a fresh invoice.
                    Index = _HelperMethods.Invoices.Count;

                    // When the service returns an invoice, it replaces PosInvoice and the screen
                    // resumes it. When it returns null, the invoice the base class already holds
                    // is kept.
                    var recentInvoice = await PosInvoiceService.GetRecentInvoice();
                    if (recentInvoice != null)
                    {
                        PosInvoice = recentInvoice;
                        // If the invoice has no customer, ActiveCustomer becomes an empty object
                        // rather than null, so bindings such as CustomerModal's ActiveCustomer
                        // always get an instance.
                        ActiveCustomer = PosInvoice.PosCustomer ?? new();
                    }
                    // "Barcode-line" is the id of the barcode input built in the summary section,
                    // so entry can start without a click.
                    await jSRuntime.InvokeVoidAsync("Focus", "Barcode-line");
                }
                catch (Exception ex)
                {
                    // Any failure in the session, permission or profile calls, or in restoring the
                    // invoice, is only logged. If one of the first calls throws, the check above
                    // is never evaluated and loading carries on with the lookups below.
                    Helpers.WriteErrorInConsole.WriteToConsole("OnIntialized", "Inner Try Catch", ex.Message, ex.InnerException, null);
                }

                // An extra "All" category with Id 0 and no parent or level is placed in front of
                // the server list. Its Id matches the default of SelectedCategoryId, so the combo
                // box opens on "All".
                PosCategories = new List<PosCategoryView> { new() { Id = 0, CategoryName = "All", PosCategoryName = "All", CategoryLevel = null, ParentId = null } }.Concat(await posProductService.GetListOfCategories());

                // The currencies are shown by the currency dialog and also passed to
                // PaymentDialogue.
                Currencies = await PosProfileService.GetCurrencies();

                // CompanyInfo supplies the tax rate and the DecimalPlaces and
                // CurrencyDecimalPlaces settings. Every rounding and number format in the render
                // uses them, and ConfirmPayment and RedeemPoints use them to check the balance.
                CompanyInfo = await CompanyService.GetCompanyInfo();
                TaxPercentage = CompanyInfo.SalesTaxPercentage;

                // AddRange appends to the existing posShortcuts list rather than replacing it. The
                // same list is later handed to PaymentDialogue.
                posShortcuts.AddRange(await posShortcutsService.GetShortcuts());

                // Maps each command name to a display label used by Tip in the render.
                // ToDictionary throws if two shortcuts share a CommandName; that lands in the
                // outer catch and skips everything after this point.
                ShortcutsDictionary = posShortcuts.ToDictionary(
                    item => item.CommandName,
                    item =>
                    {
                        // The label starts as the key in upper case, so "p" becomes "P".
                        string prefix = item.KeyboardKey.ToUpper();

                        // assignments is looked up with the (Alt, Ctrl, Shift) flags as a tuple.
                        // If it maps (false, true, false) to some label M, a Ctrl-only shortcut on
                        // "p" ends up as "M + P"; a combination with no entry keeps just the bare
                        // key.
                        if (assignments.TryGetValue((item.AltPressed, item.CtrlPressed, item.ShiftPressed), out var modifiers))
                        {
                            prefix = modifiers + " + " + prefix;
                        }

                        return prefix;
                    });


                // Renders once with the loaded data before the remaining awaits, so categories,
                // totals and tooltips appear without waiting for the timer and SignalR setup.
                StateHasChanged();


                // LastActivity is written to session storage before the timer is created, so the
                // timer's first tick, which fires immediately, already finds a value.
                await sessionStorage.SetItemAsync("LastActivity", DateTime.Now);
                // A due time of TimeSpan.Zero runs CheckIdle right away, and the period then
                // repeats it every two hours for as long as the timer is alive.
                _timer = new System.Threading.Timer(CheckIdle, null, TimeSpan.Zero, TimeSpan.FromHours(2));

                // Start The Signal R to Receive Orders And Update System With New Orders
                await _SignalrConnectionHelper.ActivateSession();


                // Attach event handler
                NavigationManager.LocationChanged += HandleLocationChanged;
            }
            catch (Exception ex)
            {
                // The label "Outer Try Catch" tells this log entry apart from the inner one, which
                // uses the same method name.
                Helpers.WriteErrorInConsole.WriteToConsole("OnIntialized", "Outer Try Catch", ex.Message, ex.InnerException, null);
            }

        }


        /// <summary>
        /// Runs on every parameter update, not only once. When a Referrer is present and session
        /// storage holds a credit-note barcode, the replacement-invoice modal opens and receives
        /// that barcode through ExsisitingCreditNoteBarcode.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            // Check if Referrer is present (page got started by Client App , Dues Page )
            if (!string.IsNullOrEmpty(Referrer))
            {
                // Get CreditNote Barcode from Session Storage
                // Reads sessionStorage directly through JS rather than through the Blazored
                // service.
                CreditNoteBarcode = await jSRuntime.InvokeAsync<string>("sessionStorage.getItem", new object[] { "CreditNoteBarcode" });

                // If there is no Barcode
                if (string.IsNullOrEmpty(CreditNoteBarcode))
                {
                    // No stored barcode means there is nothing to resume, and
                    // ShowReplacementInvoices is left as it was.
                    return;
                }

                // While this modal is shown it counts as an open dialog in SetFocusAsync, so the
                // barcode input will not take focus back.
                ShowReplacementInvoices = true;
            }
        }


        /// <summary>
        /// Sets the first focus on the barcode input. This has to happen after rendering, because
        /// BarcodeLineElement is only filled once the element reference has been captured.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            // hasFocus guards this as well: if a focus-in event has already set it, the call is
            // skipped.
            if (firstRender && !hasFocus)
            {
                try
                {
                    // The returned task is not awaited, so hasFocus becomes true as soon as the
                    // call starts, and only an exception thrown while starting the call reaches
                    // SetError.
                    jSRuntime.InvokeVoidAsync("focusElement", BarcodeLineElement);
                    hasFocus = true;
                }
                catch (Exception ex)
                {
                    SetError(ex.Message);
                }
            }
        }

        // Function to Shift Focus if the Barcode-Line is Clicked Outside
        public async Task BarcodeLineClicked()
        {
            // Clicking the barcode input ends any line selection through UnFocusFromLine.
            // AddProduct also calls this after merging a duplicate barcode. Errors are shown in
            // the error dialog instead of being thrown to the caller.
            try
            {
                await UnFocusFromLine();
            }
            catch (Exception ex)
            {
                SetError(ex.Message);

            }

        }

        // Function to be Triggered when Barcode is Typed
        public async Task keyboardEnterClicked(string Barcode)
        {

            // Used by the product grids' BarcodeField callback. If the typed line already holds a
            // quantity prefix, the picked code is appended, so "3*" plus "AB12" gives "3*AB12" and
            // the pick gets quantity 3. Otherwise the pick replaces whatever was typed.
            BarcodeLine = BarcodeLine.Contains("*") ? BarcodeLine + Barcode : Barcode;

            // From here a grid pick follows exactly the same path as pressing Enter in the barcode
            // input.
            await EnterClicked();
        }

        // Function to be Triggered when Barcode is Typed
        public async Task keyboardEnterClicked(KeyboardEventArgs e)
        {

            // Bound to the barcode input's onkeydown. Both the main Enter and the numeric-keypad
            // Enter submit; any other key is ignored here, while oninput keeps BarcodeLine
            // current.
            if (e.Code == "Enter" || e.Code == "NumpadEnter")
            {
                // If the error dialog or the printer-offline dialog is open, Enter only closes
                // both and returns. The keystroke that dismisses a message therefore never also
                // submits the barcode.
                if (ShowErrorDialog || ShowPrinterDialogBox)
                {
                    ShowErrorDialog = false;
                    ShowPrinterDialogBox = false;
                    return;
                }


                await EnterClicked();

            }
        }

        public async Task EnterClicked()
        {
            // An invoice past Pending, for example one ConfirmPayment has just marked Paid, is
            // finished. The next entry starts a new empty invoice and resets Index before anything
            // is added.
            if (PosInvoice.StatusId > InvoiceStatuses.Pending)
            {
                PosInvoice = new();
                Index = _HelperMethods.Invoices.Count;
            }
            try
            {

                // While an invoice line is selected, Enter ends the selection instead of reading
                // the barcode, and BarcodeLine is left as it is.
                if (LineIsSelected)
                {
                    await UnFocusFromLine();
                }

                // Check if barcode is null or empty
                else
                {

                    // An empty input is reported with the localized message. Throwing sends it to
                    // SetError in the catch below, and the scroll at the end still runs.
                    if (string.IsNullOrEmpty(BarcodeLine))
                    {
                        BarcodeLine = string.Empty;
                        throw new Exception(DictionaryService.ChosenDictionary["The barcode field requires your attention. Kindly provide the necessary information"]);

                    }


                    // If Customer Loyalty Barcode

                    if (CheckLoyaltyBarcodeString(BarcodeLine))
                    {
                        // If Loyalty policy is Active
                        if (posProfile.PosProfilePolicies.Any(policy => policy.PolicyId == Policies.EnableLoyaltyProgram && policy.IsActive))
                        {
                            // A loyalty card only applies once the invoice has at least one line.
                            // With no lines, the message goes to the error dialog and no customer
                            // lookup is made.
                            if (PosInvoice.InvoiceDetails.Count == 0)
                            {
                                throw new Exception(DictionaryService.ChosenDictionary["No InvoiceDetails have been entered"]);

                            }

                            // Looks up the customer by the scanned card value.
                            var customer = await posCustomerService.CustomerDetails(BarcodeLine);

                            // If Customer is Not Found
                            if (customer == null)
                            {
                                // When no customer is found, the customer dialog opens with the
                                // error message and ActiveCustomer is reset to an empty object, so
                                // no earlier customer stays selected.
                                CustomerErrorMessage = DictionaryService.ChosenDictionary["Customer Not Found"];
                                ShowCustomerDialogBox = true;
                                ActiveCustomer = new();

                            }
                            else
                            {
                                // When a customer is found, it is set on both the page and the
                                // invoice, including its id, before AddCustomerToInvoice sends the
                                // invoice to the service.
                                ActiveCustomer = customer;
                                PosInvoice.PosCustomer = customer;
                                PosInvoice.PosCustomerId = customer.Id;
                                await PosInvoiceService.AddCustomerToInvoice(PosInvoice);
                            }

                            // Both outcomes clear the input and return, so a loyalty card is never
                            // added as a product line.
                            BarcodeLine = string.Empty;
                            return;
                        }

                    }

                    // Reached by product codes, and also by loyalty-format codes when the loyalty
                    // policy is not active; those are then looked up as products. The quantity
                    // defaults to 1 unless a "qty*code" prefix overrides it.
                    decimal quantity = 1;
                    if (this.BarcodeLine.Contains('*'))
                    {
                        // The line is split on every '*', but only the first and last parts are
                        // used, so "2*5*AB12" gives quantity 2 and code "AB12".
                        var parts = BarcodeLine.Split('*');
                        var qty = parts.First();
                        // The prefix must parse as a number of at least 0.1, using the current
                        // culture's number format. "0.05*AB12" fails this check, so the quantity
                        // stays 1 and BarcodeLine keeps the whole text, star included, which is
                        // then looked up as the code.
                        if (double.TryParse(qty, out var n) && n >= 0.1)
                        {
                            quantity = (decimal)n;
                            BarcodeLine = parts.Last();
                        }
                    }

                    // Quantity is stored on the page because AddProduct, which may run later from
                    // the validation dialog, reads it from there rather than from a parameter.
                    Quantity = quantity;

                    // if Quantity is greater than maximum quantitty , push dialog
                    if (posProfile.MaximumQtyPermissible != 0 && quantity > posProfile.MaximumQtyPermissible)
                    {
                        // A MaximumQtyPermissible of 0 means no limit. With a limit of 10,
                        // "12*AB12" opens QuantityValidation with route 1 instead of adding the
                        // product; its Confirmed callback then calls AddProduct with the
                        // authorizing user.
                        ShowProductAuthDialog = true;
                        ProductAuthDialog = 1;
                    }
                    else
                    {
                        // Within the limit, the product is added straight away with no authorizing
                        // user.
                        await AddProduct();
                    }
                }
            }
            catch (Exception ex)
            {
                // Every error above, including the thrown validation messages, ends up in the
                // error dialog.
                SetError(ex.Message);
            }

            // "lines" is the id of the invoice-lines container. The scroll runs after success and
            // failure alike, so the newest line stays visible.
            await jSRuntime.InvokeVoidAsync("scrollContainerToBottom", "lines");
        }


        /// <summary>
        /// userAuth is null when EnterClicked calls this and holds the approving user when
        /// QuantityValidation confirms. The permission check runs first, so nothing changes if it
        /// throws. All exceptions here go to HandleException rather than SetError.
        /// </summary>
        public async Task AddProduct(userAuth userAuth = null)
        {
            try
            {

                await CheckPermission(userAuth, "Quantity Supervision");

                // TempAuth keeps the approving user. The render passes it as UserAuth to the hold,
                // proforma and replacement modals.
                TempAuth = userAuth;

                // If the user wants to Manage InvoiceDetails , and the Barcode used exists in the list then we just expand its row
                if (posProfile.PosProfilePolicies.Any(policy => policy.PolicyId == Policies.AllowDuplicateBarcodes && !policy.IsActive))
                {
                    // get InvoiceDetails with entered Barcode
                    var existingLine = PosInvoice.InvoiceDetails.FirstOrDefault(v => v.ProductCode.ToUpper() == BarcodeLine.ToUpper()) ?? new();

                    // Merging only applies when an AllowDuplicateBarcodes policy exists and is
                    // inactive; with no such policy, Any finds nothing and every scan adds a new
                    // line. The code comparison ignores case. new() stands for "no match", so a
                    // matching line whose Id is still 0 is treated the same as no match.
                    if (existingLine.Id != 0)
                    {
                        // expand its row
                        await ProductLineClicked(existingLine);
                        // call QtyOperationClicked
                        QtyOperationClicked(Quantity);


                        //Update InvoiceHeader Summary
                        UpdateinvoiceHeaderSummary(PosInvoice);

                        // ReFocus On Barcode Line
                        await BarcodeLineClicked();

                        // The merge path never calls the product service. ProductLineClicked runs
                        // before QtyOperationClicked, which takes no line argument, and the header
                        // totals are recomputed after the quantity change.
                        BarcodeLine = string.Empty;

                        return;
                    }
                }

                // Get the product which should exist in the list for the user to add it to a list. We show an error message otherwise.
                var product = await posProductService.GetProduct(BarcodeLine);

                // Products that are not found and products that are deactivated both stop here
                // with a localized message.
                if (product == null)
                {
                    throw new Exception(DictionaryService.ChosenDictionary["Product was not found"]);
                }

                if (product != null && product.IsDisabled)
                {
                    // This message uses GetValueOrDefault, so a missing translation gives a null
                    // message rather than a failed lookup.
                    throw new Exception(DictionaryService.ChosenDictionary.GetValueOrDefault("Product is Deactivated! it is Not Meant to be Sold"));
                }

                // Only Service and CustomService products can have their price changed, and only
                // when the AllowChangingPriceofService policy is active.
                if (product?.ProductTypeId == ProductTypes.Service || product?.ProductTypeId == ProductTypes.CustomService)
                {
                    // posProfile is read through the base class name because it is a static member
                    // there.
                    if (CommonPOSFunctions.posProfile != null)
                    {
                        if (posProfile.PosProfilePolicies.Any(policy => policy.PolicyId == Policies.AllowChangingPriceofService && policy.IsActive))
                        {
                            // The product is parked in SelectedProduct and the input is cleared.
                            // ServicePriceChange, which is bound to SelectedProduct, later passes
                            // the edited product to AddProductToDetails through OnSave, so no line
                            // is added on this call.
                            SelectedProduct = product;
                            BarcodeLine = string.Empty;
                            ShowpriceChangeDialog = true;
                            return;
                        }

                    }
                }

                // Every other product is added directly. product cannot be null here, because a
                // null result already threw above.
                await AddProductToDetails(product!);
            }
            catch (Exception ex)
            {
                // Errors from this method go to HandleException, whereas errors raised in
                // EnterClicked itself go to SetError.
                HandleException(ex);
            }
        }

        /// <summary>
        /// Called from the currency dialog. It turns the payment line into a foreign-currency cash
        /// payment with the currency's id, name and rate. Amount is not set here, so whatever
        /// NewPaymentLine already holds is sent. The stored rate is what the lines table later
        /// multiplies by when it shows this payment.
        /// </summary>
        public async Task OnCurrencyTypeSelected(Currency currency)
        {
            NewPaymentLine.PaymentTypeName = "Cash";
            NewPaymentLine.PaymentTypeId = PaymentTypes.ForeignCurrency;
            NewPaymentLine.CurrencyId = currency.Id;
            NewPaymentLine.Rate = currency.Rate;
            NewPaymentLine.CurrencyName = currency.CurrencyName;
            ShowCurrencies = false;

            await ConfirmPayment();
        }

        public async Task OnPaymentTypeSelected(PosProfilePaymentView posProfilePaymentView)
        {
            // Choosing the foreign-currency type only opens the currency dialog;
            // OnCurrencyTypeSelected completes the payment later. PaymentTypeId is nullable, and
            // .Value requires it to have a value.
            if (posProfilePaymentView.PaymentTypeId.Value == PaymentTypes.ForeignCurrency)
            { ShowCurrencies = true; return; }

            // Any other type copies its name and id onto NewPaymentLine and is confirmed straight
            // away.
            NewPaymentLine.PaymentTypeName = posProfilePaymentView.PaymentTypeName;
            NewPaymentLine.PaymentTypeId = posProfilePaymentView.PaymentTypeId.Value;
            await ConfirmPayment();

        }

        /// <summary>
        /// DialogueNewPaymentLine comes from PaymentDialogue's ConfirmPayment callback. The
        /// payment-type grid and the currency dialog call without it and rely on NewPaymentLine
        /// already being filled in.
        /// </summary>
        public async Task ConfirmPayment(InvoicePaymentView? DialogueNewPaymentLine = null)
        {
            try
            {
                if (DialogueNewPaymentLine != null)
                {
                    NewPaymentLine = DialogueNewPaymentLine;
                }

                // The dialogs are closed and the input is cleared before the service call, and
                // StateHasChanged renders that at once, so the dialogs disappear while the awaited
                // call runs.
                ShowPaymentDialog = false;
                ShowCurrencies = false;
                BarcodeLine = string.Empty;

                StateHasChanged();

                // The line returned by the service replaces the local one, and that returned line
                // is what gets added to the invoice.
                NewPaymentLine = await PosInvoiceService.AddPayment(NewPaymentLine);

                // InvoicePayments can be null on a new invoice, so it is created on first use.
                PosInvoice.InvoicePayments ??= new();
                PosInvoice.InvoicePayments.Add(NewPaymentLine);

                // Checked after the payment has been appended, with Balance rounded to
                // CompanyInfo.DecimalPlaces. With 2 places, a remaining 0.004 rounds to 0.00 and
                // settles the invoice, while 0.006 rounds to 0.01 and leaves it open for another
                // payment. A negative balance (overpayment) also settles it.
                if (_HelperMethods.RoundValue(Balance, (int)CompanyInfo.DecimalPlaces) <= 0)
                {
                    ShowNewPaymentDialogue = false;
                    // The spinner shows "Printing Invoice..." while the three tasks below run.
                    ShowSpinnerDialogBox = true;

                    StateHasChanged();

                    // The status is set to Paid before anything is saved. Even if saving fails,
                    // the next EnterClicked sees a finished invoice and starts a new one.
                    PosInvoice.StatusId = InvoiceStatuses.Paid;
                    // The barcode's last character is replaced by the Paid status number as text,
                    // so a barcode "ABCD" becomes "ABC" followed by InvoiceStatuses.Paid. A null
                    // or empty barcode becomes an empty string.
                    PosInvoice.Barcode = PosInvoice.Barcode?.Length > 0 ? (PosInvoice.Barcode.Remove(PosInvoice.Barcode.Length - 1) + InvoiceStatuses.Paid.ToString()) : string.Empty;

                    // Saving, awarding loyalty points and printing are started without awaiting,
                    // so they run at the same time. The inventory flag passed to the save is true
                    // only when the UpdateInventoryStock policy is active.
                    var addInvoiceTask = PosInvoiceService.AddInvoiceToList(PosInvoice, posProfile.PosProfilePolicies.Any(policy => policy.PolicyId == Policies.UpdateInventoryStock && policy.IsActive));

                    var addCustomerPtsTask = AddCustomerPts(PosInvoice.InvoiceGuid, PosInvoice.InvoiceDate);
                    var printTask = Print(PosInvoice);

                    try
                    {
                        // WhenAll throws only after all three tasks have finished. The catch then
                        // checks IsFaulted on each task and shows one warning per failed step; a
                        // print failure gets no toast here.
                        await Task.WhenAll(new List<Task> { addInvoiceTask, addCustomerPtsTask, printTask });
                    }
                    catch (Exception)
                    {
                        // Handle or log individual task failure
                        if (addInvoiceTask.IsFaulted)
                        {
                            Console.WriteLine("Warning: Failed to add invoice to the list.");
                            toastService.ShowWarning(DictionaryService.ChosenDictionary.GetValueOrDefault("Updating stock is currently unavailable"));
                        }

                        if (addCustomerPtsTask.IsFaulted)
                        {
                            Console.WriteLine("Warning: Failed to add customer points.");
                            toastService.ShowWarning(DictionaryService.ChosenDictionary.GetValueOrDefault("Failed to add customer loyalty points."));
                        }
                    }

                    // A false result from Print opens the printer dialog. If the print task itself
                    // faulted, reading Result rethrows; that goes to the outer catch, which shows
                    // the retry message.
                    if (!printTask.Result)
                    {
                        ShowPrinterDialogBox = true;
                        StateHasChanged();
                    }

                    // Refreshes the header after the payment. PosPageHeader is null until the
                    // first render captures its reference, which the null-conditional call allows
                    // for.
                    PosPageHeader?.ReRender();
                    ShowSpinnerDialogBox = false;
                    StateHasChanged();


                }

            }
            catch (Exception ex)
            {
                // Log or handle the main exception
                Console.WriteLine($"Error during payment confirmation: {ex.InnerException}");
                // Any failure while adding the payment or along the paid path ends here with the
                // retry message. A payment that was already appended to the invoice's list before
                // the failure stays there.
                toastService.ShowError(DictionaryService.ChosenDictionary.GetValueOrDefault("Please retry the payment or cancel the invoice and redo it again"));
            }
            finally
            {
                // The spinner is hidden on every way out of this method, errors included.
                ShowSpinnerDialogBox = false;
                StateHasChanged();
            }
        }

        public async Task RedeemPoints(RedeemPointsView PointsInfo)
        {
            try
            {
                // CustomerModal's AddPayment calls this with the points to redeem. It builds a new
                // loyalty payment for the current invoice with Id 0 and the points' Amount, then
                // follows the same completion path as ConfirmPayment, so a change to that paid
                // path has to be made in both methods.
                NewPaymentLine = new InvoicePaymentView { Id = 0, InvoiceHeaderId = PosInvoice.Id, PaymentTypeId = PaymentTypes.Loyalty, PaymentTypeName = "Loyalty Points", Amount = PointsInfo.Amount };
                NewPaymentLine = await PosInvoiceService.AddPayment(NewPaymentLine);

                PosInvoice.InvoicePayments ??= new();
                PosInvoice.InvoicePayments.Add(NewPaymentLine);

                // Same rounding rule as ConfirmPayment: redeeming points that cover the rest of
                // the balance closes the invoice.
                if (_HelperMethods.RoundValue(Balance, (int)CompanyInfo.DecimalPlaces) <= 0)
                {
                    ShowNewPaymentDialogue = false;
                    ShowSpinnerDialogBox = true;

                    StateHasChanged();

                    PosInvoice.StatusId = InvoiceStatuses.Paid;
                    PosInvoice.Barcode = PosInvoice.Barcode?.Length > 0 ? (PosInvoice.Barcode.Remove(PosInvoice.Barcode.Length - 1) + InvoiceStatuses.Paid.ToString()) : string.Empty;

                    var addInvoiceTask = PosInvoiceService.AddInvoiceToList(PosInvoice, posProfile.PosProfilePolicies.Any(policy => policy.PolicyId == Policies.UpdateInventoryStock && policy.IsActive));

                    var addCustomerPtsTask = AddCustomerPts(PosInvoice.InvoiceGuid, PosInvoice.InvoiceDate);
                    var printTask = Print(PosInvoice);

                    try
                    {
                        await Task.WhenAll(new List<Task> { addInvoiceTask, addCustomerPtsTask, printTask });
                    }
                    catch (Exception)
                    {
                        // Handle or log individual task failure
                        if (addInvoiceTask.IsFaulted)
                        {
                            Console.WriteLine("Warning: Failed to add invoice to the list.");
                            toastService.ShowWarning(DictionaryService.ChosenDictionary.GetValueOrDefault("Updating stock is currently unavailable"));
                        }

                        if (addCustomerPtsTask.IsFaulted)
                        {
                            Console.WriteLine("Warning: Failed to add customer points.");
                            toastService.ShowWarning(DictionaryService.ChosenDictionary.GetValueOrDefault("Failed to add customer loyalty points."));
                        }
                    }

                    // As in ConfirmPayment, a faulted print task rethrows here and ends in the
                    // catch below.
                    if (!printTask.Result)
                    {
                        ShowPrinterDialogBox = true;
                        StateHasChanged();
                    }

                    PosPageHeader?.ReRender();

                    ShowSpinnerDialogBox = false;

                    StateHasChanged();
                }

            }
            catch (Exception ex)
            {
                // Log or handle the main exception
                Console.WriteLine($"Error during payment confirmation: {ex.InnerException}");
                toastService.ShowError(DictionaryService.ChosenDictionary.GetValueOrDefault("Please retry the payment or cancel the invoice and redo it again"));
            }
            finally
            {
                ShowSpinnerDialogBox = false;

                StateHasChanged();
            }
        }

        [JSInvokable]
        public void NavigationCheckResult(bool result)
        {
            // Script calls this through the reference passed to checkNavigation in
            // OnInitializedAsync. A true result changes nothing. A false result runs HandleExit
            // with true, unlike the Exit button which passes false, and then returns to "/".
            if (!result)
            {
                HandleExit(true);
                // Navigate back if user chooses to stay
                NavigationManager.NavigateTo("/", false, false);
            }

        }


        /// <summary>
        /// Bound to both focus-in and focus-out of the category combo box and the search box, so
        /// each event flips ProductSearchHasFocus. Starting from false, a focus-in makes it true,
        /// and the matching focus-out makes it false and schedules the barcode refocus. This relies
        /// on in and out events arriving in pairs. Being async void, nothing awaits its work.
        /// </summary>
        public async void ShiftFocus()
        {

            ProductSearchHasFocus = !ProductSearchHasFocus;

            if (!ProductSearchHasFocus)
            {
                hasFocus = false;
                await SetFocusAsync();
            }
        }


        /// <summary>
        /// The barcode input has gained focus, so SetFocusAsync will not try to focus it again.
        /// </summary>
        public void OnFocusIn(FocusEventArgs e)
        {
            hasFocus = true;
        }

        public async Task OnFocusOutAsync(FocusEventArgs e)
        {
            // The barcode input has lost focus. The flag is cleared first, so SetFocusAsync can
            // take focus back after its delay if no dialog or search field is in use.
            hasFocus = false;

            // Shuold avoid causing an error if the page is not rendered yet
            try
            {
                // Reset focus to the barcode line after a delay
                await SetFocusAsync();

            }
            catch (Exception)
            {
            }

        }

        public async Task SetFocusAsync()
        {
            // The checks below run after the one-second wait, so they see the dialog and focus
            // flags as they stand after that second, not at the moment focus left.
            await Task.Delay(1000); // Delay is in milliseconds

            // Create a list of buttons to check for modals or dialogs
            List<PosButton> ButtonsInDialog = new()
            {
                VoidButton, HoldButton, ReplaceButton, RefundButton, CancelButton, DiscountButton, RetrieveRefundButton, DrawerButton
            };

            // Focus returns only when none of the listed buttons shows its auth dialog, no modal
            // flag is set, no line is selected and neither search field has focus; a true hasFocus
            // also stops it. Buttons whose references have not been captured yet are null, and the
            // null-conditional check skips them.
            Console.WriteLine(ProductSearchHasFocus);

            // Check conditions to determine whether to set focus to the barcode line
            if (ButtonsInDialog.Any(b => b?.ShowAuthDialog == true) || hasFocus || CommonPOSFunctions.ShowOptions == true || ShowPriceCheckDialog == true || ShowCalculatorDialog == true || ShowKeyboard == true || ShowDiscountModal == true || ShowHoldedInvoices == true || ShowReplacementInvoices == true || ShowProductAuthDialog == true || ShowIssuedPerformaInvoices || ProductSearchHasFocus == true || LineIsSelected == true || ShowCommentsDialog == true || ShowpriceChangeDialog == true || ShowNewPaymentDialogue == true || ShowCustomerDialogBox == true || ShowCustomServiceDialog == true)
            {
                // Conditions are met, do not set focus on the barcode line
                return;
            }


            // hasFocus is set before the script call, so another pending SetFocusAsync will not
            // focus the input again. A failed call is ignored.
            if (hasFocus == false)
            {
                hasFocus = true;
                try
                {
                    await jSRuntime.InvokeVoidAsync("Focus", "Barcode-line");
                }
                catch (Exception)
                {
                }
            }


        }

        /// <summary>
        /// Called on every keystroke in the search box. A null or empty search hides the "Show
        /// Similar Products" button, and the header field widths switch between 50% and 40% along
        /// with it.
        /// </summary>
        public void SearchProduct(string SearchString)
        {
            ProductName = SearchString ?? string.Empty;
            ShowProductTagsButton = !string.IsNullOrEmpty(SearchString);
        }

        /// <summary>
        /// Builds the whole page: the main grid (header, function buttons, products, invoice lines,
        /// summary) inside a CascadingValue of PosInvoice, followed by the dialogs, each bound to
        /// one flag. Each builder call has a fixed sequence number that the renderer uses to match
        /// frames between renders, so a call site's number must stay the same from one render to
        /// the next.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Scope attribute of the page's isolated stylesheet
            const string Scope = "b-0v9svc64w7";

            // Lookup uses the dictionary indexer, so the key has to exist in the chosen language.
            // Translate uses GetValueOrDefault and gives null for a missing key, which renders as
            // empty text.
            string Lookup(string key) => DictionaryService.ChosenDictionary[key];
            string Translate(string key) => DictionaryService.ChosenDictionary.GetValueOrDefault(key);
            // Tip returns the shortcut label built in OnInitializedAsync for a command, or the
            // localized "No Shortcut" text when no shortcut is mapped.
            string Tip(string command) => ShortcutsDictionary.TryGetValue(command, out var shortcut) ? shortcut : DictionaryService.ChosenDictionary["No Shortcut"];
            // A policy counts as active only when the profile lists it with IsActive set. A policy
            // missing from the profile is treated as inactive.
            bool PolicyActive(int policyId) => posProfile.PosProfilePolicies.Any(policy => policy.PolicyId == policyId && policy.IsActive);

            __builder.OpenElement(0, "div");
            // tabindex 0 lets the outer div take keyboard focus, so ExecuteShortcut receives key
            // presses that bubble up from anywhere inside the page grid.
            __builder.AddAttribute(1, "tabindex", "0");
            __builder.AddAttribute(2, "id", "MainScreen");
            __builder.AddAttribute(3, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, ExecuteShortcut));
            __builder.AddAttribute(4, Scope);
            // PosInvoice is cascaded to every component inside, so those children can read the
            // current invoice without a parameter.
            __builder.OpenComponent<CascadingValue<InvoiceHeaderViewModel>>(5);
            __builder.AddAttribute(6, "Value", PosInvoice);
            __builder.AddAttribute(7, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenElement(8, "section");
                // The section switches to right-to-left when the chosen language is not English;
                // in that case the function and product panels below add "ltr".
                __builder2.AddAttribute(9, "class", !DictionaryService.IsEnglish ? "rtl" : "");
                __builder2.AddAttribute(10, Scope);

                // Header
                __builder2.OpenElement(11, "div");
                __builder2.AddAttribute(12, "class", "header");
                __builder2.AddAttribute(13, Scope);
                __builder2.OpenComponent<PosPageHeader>(14);
                __builder2.AddAttribute(15, "lang", DictionaryService.IsEnglish);
                // After a sync, the header calls UpdateAfterSync on this page. The captured
                // reference is what lets the payment paths call ReRender on it.
                __builder2.AddAttribute(16, "SyncComplete", EventCallback.Factory.Create(this, async () => await UpdateAfterSync()));
                __builder2.AddComponentReferenceCapture(17, value => PosPageHeader = (PosPageHeader)value);
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(18, "\n\n\n            ");

                // Function buttons
                __builder2.OpenElement(19, "div");
                __builder2.AddAttribute(20, "class", "functions " + (!DictionaryService.IsEnglish ? "ltr" : "") + " ");
                __builder2.AddAttribute(21, Scope);

                __builder2.OpenElement(22, "div");
                __builder2.AddAttribute(23, "class", "button");
                // The Exit button passes false to HandleExit, while a negative answer from the
                // browser navigation check passes true.
                __builder2.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleExit(false)));
                __builder2.AddAttribute(25, "tooltip", Tip("Exit"));
                __builder2.AddAttribute(26, Scope);
                __builder2.AddMarkupContent(27, "<i class=\"fa-solid fa-right-from-bracket\" b-0v9svc64w7></i>\n                    ");
                __builder2.OpenElement(28, "span");
                __builder2.AddAttribute(29, Scope);
                __builder2.AddContent(30, Translate("EXIT"));
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(31, "\n\n                ");

                // Each PosButton pairs a permission claim with a policy: HasPerm tells it whether
                // Perms holds the claim, IsDisabled comes from the profile policy, and OnClick
                // receives a userAuth. Errors the button reports go to SetError.
                __builder2.OpenComponent<PosButton>(32);
                __builder2.AddAttribute(33, "Error", EventCallback.Factory.Create<string>(this, SetError));
                __builder2.AddAttribute(34, "Claim", "Return");
                __builder2.AddAttribute(35, "HasPerm", Perms.ContainsKey("Return"));
                __builder2.AddAttribute(36, "OnClick", EventCallback.Factory.Create<userAuth>(this, HandleReplacedInvoiceClickedAsync));
                __builder2.AddAttribute(37, "IsDisabled", !PolicyActive(Policies.AllowReplacements));
                __builder2.AddAttribute(38, "Tooltip", Tip("Replace"));
                __builder2.AddAttribute(39, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.AddMarkupContent(40, "<i class=\"fa-solid fa-arrow-right-arrow-left\" b-0v9svc64w7></i>\n                    ");
                    __builder3.OpenElement(41, "span");
                    __builder3.AddAttribute(42, Scope);
                    __builder3.AddContent(43, Translate("CR NOTE"));
                    __builder3.CloseElement();
                }));
                // The buttons' references are kept so SetFocusAsync can check their ShowAuthDialog
                // state. Replace, Refund, Hold, Void, Cancel, Discount, Retrieve and Drawer are
                // captured for that list.
                __builder2.AddComponentReferenceCapture(44, value => ReplaceButton = (PosButton)value);
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(45, "\n\n                ");

                __builder2.OpenComponent<PosButton>(46);
                __builder2.AddAttribute(47, "Error", EventCallback.Factory.Create<string>(this, SetError));
                __builder2.AddAttribute(48, "Claim", "Refund");
                __builder2.AddAttribute(49, "HasPerm", Perms.ContainsKey("Refund"));
                __builder2.AddAttribute(50, "OnClick", EventCallback.Factory.Create<userAuth>(this, RefundClicked));
                __builder2.AddAttribute(51, "IsDisabled", !PolicyActive(Policies.AllowCashbackRefunding));
                __builder2.AddAttribute(52, "Tooltip", Tip("Refund"));
                __builder2.AddAttribute(53, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.AddMarkupContent(54, "<i class=\"fa-solid fa-file-shield\" b-0v9svc64w7></i>\n                    ");
                    __builder3.OpenElement(55, "span");
                    __builder3.AddAttribute(56, Scope);
                    __builder3.AddContent(57, Translate("REFUND"));
                    __builder3.CloseElement();
                }));
                __builder2.AddComponentReferenceCapture(58, value => RefundButton = (PosButton)value);
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(59, "\n\n                ");

                __builder2.OpenElement(60, "div");
                __builder2.AddAttribute(61, "class", "button");
                __builder2.AddAttribute(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowOptionsEvent));
                __builder2.AddAttribute(63, "tooltip", Tip("Options"));
                __builder2.AddAttribute(64, Scope);
                __builder2.AddMarkupContent(65, "<i class=\"fa-solid fa-bars\" b-0v9svc64w7></i>\n                    ");
                __builder2.OpenElement(66, "span");
                __builder2.AddAttribute(67, Scope);
                __builder2.AddContent(68, Translate("OPTIONS"));
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(69, "\n\n                ");

                __builder2.OpenComponent<PosButton>(70);
                __builder2.AddAttribute(71, "Error", EventCallback.Factory.Create<string>(this, SetError));
                __builder2.AddAttribute(72, "Claim", "Hold Receipt");
                __builder2.AddAttribute(73, "HasPerm", Perms.ContainsKey("Hold Receipt"));
                __builder2.AddAttribute(74, "OnClick", EventCallback.Factory.Create<userAuth>(this, Hold));
                __builder2.AddAttribute(75, "IsDisabled", !PolicyActive(Policies.AllowInvoiceHold));
                __builder2.AddAttribute(76, "Tooltip", Tip("Hold"));
                __builder2.AddAttribute(77, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.AddMarkupContent(78, "<i class=\"fa-solid fa-file-shield\" b-0v9svc64w7></i>\n                    ");
                    __builder3.OpenElement(79, "span");
                    __builder3.AddAttribute(80, Scope);
                    __builder3.AddContent(81, Translate("HOLD"));
                    __builder3.CloseElement();
                }));
                __builder2.AddComponentReferenceCapture(82, value => HoldButton = (PosButton)value);
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(83, "\n\n                ");

                __builder2.OpenComponent<PosButton>(84);
                __builder2.AddAttribute(85, "Claim", "Void");
                __builder2.AddAttribute(86, "HasPerm", Perms.ContainsKey("Void"));
                __builder2.AddAttribute(87, "Error", EventCallback.Factory.Create<string>(this, SetError));
                __builder2.AddAttribute(88, "OnClick", EventCallback.Factory.Create<userAuth>(this, VoidClicked));
                __builder2.AddAttribute(89, "IsDisabled", !PolicyActive(Policies.AllowItemVoid));
                __builder2.AddAttribute(90, "Tooltip", Tip("Void"));
                __builder2.AddAttribute(91, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.AddMarkupContent(92, "<i class=\"fa-solid fa-file-export\" b-0v9svc64w7></i>\n                    ");
                    __builder3.OpenElement(93, "span");
                    __builder3.AddAttribute(94, Scope);
                    __builder3.AddContent(95, Translate("VOID"));
                    __builder3.CloseElement();
                }));
                __builder2.AddComponentReferenceCapture(96, value => VoidButton = (PosButton)value);
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(97, "\n\n                ");

                __builder2.OpenComponent<PosButton>(98);
                __builder2.AddAttribute(99, "Error", EventCallback.Factory.Create<string>(this, SetError));
                __builder2.AddAttribute(100, "Claim", "Cancel");
                __builder2.AddAttribute(101, "HasPerm", Perms.ContainsKey("Cancel"));
                __builder2.AddAttribute(102, "OnClick", EventCallback.Factory.Create<userAuth>(this, Cancel));
                __builder2.AddAttribute(103, "IsDisabled", !PolicyActive(Policies.AllowInvoiceCancelation));
                __builder2.AddAttribute(104, "Tooltip", Tip("Cancel"));
                __builder2.AddAttribute(105, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.AddMarkupContent(106, "<i class=\"fa-solid fa-file-circle-xmark\" b-0v9svc64w7></i>\n                    ");
                    __builder3.OpenElement(107, "span");
                    __builder3.AddAttribute(108, Scope);
                    __builder3.AddContent(109, Translate("CANCEL"));
                    __builder3.CloseElement();
                }));
                __builder2.AddComponentReferenceCapture(110, value => CancelButton = (PosButton)value);
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(111, "\n\n                ");

                __builder2.OpenComponent<PosButton>(112);
                __builder2.AddAttribute(113, "Error", EventCallback.Factory.Create<string>(this, SetError));
                __builder2.AddAttribute(114, "Claim", "Discount");
                __builder2.AddAttribute(115, "HasPerm", Perms.ContainsKey("Discount"));
                __builder2.AddAttribute(116, "OnClick", EventCallback.Factory.Create<userAuth>(this, DiscountClicked));
                __builder2.AddAttribute(117, "IsDisabled", !PolicyActive(Policies.AllowDiscounts));
                __builder2.AddAttribute(118, "Tooltip", Tip("Discount"));
                __builder2.AddAttribute(119, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.AddMarkupContent(120, "<i class=\"fa-solid fa-file-shield\" b-0v9svc64w7></i>\n                    ");
                    __builder3.OpenElement(121, "span");
                    __builder3.AddAttribute(122, Scope);
                    __builder3.AddContent(123, Translate("DISCOUNT"));
                    __builder3.CloseElement();
                }));
                __builder2.AddComponentReferenceCapture(124, value => DiscountButton = (PosButton)value);
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(125, "\n\n                ");

                // The service button always gets HasPerm true and no IsDisabled, and its reference
                // is not captured, so its state never blocks the barcode refocus.
                __builder2.OpenComponent<PosButton>(126);
                __builder2.AddAttribute(127, "Error", EventCallback.Factory.Create<string>(this, SetError));
                __builder2.AddAttribute(128, "HasPerm", true);
                __builder2.AddAttribute(129, "OnClick", EventCallback.Factory.Create<userAuth>(this, OpenServiceDialogBox));
                __builder2.AddAttribute(130, "Tooltip", Tip("Service"));
                __builder2.AddAttribute(131, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.AddMarkupContent(132, "<i class=\"fa-solid fa-shield-heart\" b-0v9svc64w7></i>\n                    ");
                    __builder3.OpenElement(133, "span");
                    __builder3.AddAttribute(134, Scope);
                    __builder3.AddContent(135, Translate("SERVICE"));
                    __builder3.CloseElement();
                }));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(136, "\n\n                ");

                __builder2.OpenElement(137, "div");
                // Shows the on-screen keyboard. While it is open, SetFocusAsync leaves focus
                // alone.
                __builder2.AddAttribute(138, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ShowKeyboard = true; }));
                __builder2.AddAttribute(139, "class", "button");
                __builder2.AddAttribute(140, "flow", "down");
                __builder2.AddAttribute(141, "tooltip", Tip("Keyboard"));
                __builder2.AddAttribute(142, Scope);
                __builder2.AddMarkupContent(143, "<i class=\"fa-solid fa-keyboard\" b-0v9svc64w7></i>\n                    ");
                __builder2.OpenElement(144, "span");
                __builder2.AddAttribute(145, Scope);
                __builder2.AddContent(146, Translate("KEYBOARD"));
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(147, "\n\n                ");

                __builder2.OpenElement(148, "div");
                __builder2.AddAttribute(149, "class", "button");
                // Opens the invoice comments dialog, which edits the invoice header two-way.
                __builder2.AddAttribute(150, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CommentsDialogBox));
                __builder2.AddAttribute(151, "tooltip", Tip("Invoice Reference"));
                __builder2.AddAttribute(152, Scope);
                __builder2.AddMarkupContent(153, "<i class=\"fa-solid fa-sticky-note\" b-0v9svc64w7></i>\n                    ");
                __builder2.OpenElement(154, "div");
                __builder2.AddAttribute(155, Scope);
                __builder2.OpenElement(156, "span");
                __builder2.AddAttribute(157, Scope);
                __builder2.AddContent(158, Lookup("REFERENCE"));
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(159, "\n\n                ");

                __builder2.OpenElement(160, "div");
                __builder2.AddAttribute(161, "class", "d-flex gap-2");
                __builder2.AddAttribute(162, Scope);
                __builder2.OpenElement(163, "div");
                __builder2.AddAttribute(164, "class", "button extra-large");
                // The chevrons call MoveUp and MoveDown. The plus and minus buttons call
                // QtyOperationClicked with +1 and -1, the same method AddProduct uses to merge a
                // duplicate scan.
                __builder2.AddAttribute(165, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, MoveUp));
                __builder2.AddAttribute(166, Scope);
                __builder2.AddMarkupContent(167, "<i class=\"fa-solid fa-chevron-up\" b-0v9svc64w7></i>");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(168, "\n                    ");
                __builder2.OpenElement(169, "div");
                __builder2.AddAttribute(170, "class", "button extra-large");
                __builder2.AddAttribute(171, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { QtyOperationClicked(1); }));
                __builder2.AddAttribute(172, "tooltip", Tip("Add Item Quantity"));
                __builder2.AddAttribute(173, Scope);
                __builder2.AddMarkupContent(174, "<i class=\"fa-solid fa-plus\" b-0v9svc64w7></i>");
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(175, "\n\n                ");

                __builder2.OpenElement(176, "div");
                __builder2.AddAttribute(177, "class", "d-flex gap-2");
                __builder2.AddAttribute(178, Scope);
                __builder2.OpenElement(179, "div");
                __builder2.AddAttribute(180, "class", "button extra-large");
                __builder2.AddAttribute(181, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, MoveDown));
                __builder2.AddAttribute(182, Scope);
                __builder2.AddMarkupContent(183, "<i class=\"fa-solid fa-chevron-down\" b-0v9svc64w7></i>");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(184, "\n                    ");
                __builder2.OpenElement(185, "div");
                __builder2.AddAttribute(186, "class", "button extra-large");
                __builder2.AddAttribute(187, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { QtyOperationClicked(-1); }));
                __builder2.AddAttribute(188, "tooltip", Tip("Minus Item Quantity"));
                __builder2.AddAttribute(189, Scope);
                __builder2.AddMarkupContent(190, "<i class=\"fa-solid fa-minus\" b-0v9svc64w7></i>");
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(191, "\n\n                ");

                __builder2.OpenElement(192, "div");
                __builder2.AddAttribute(193, "class", "final-button");
                // The on-screen Enter runs the same EnterClicked as the keyboard Enter, but
                // without the step that first closes the error and printer dialogs.
                __builder2.AddAttribute(194, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EnterClicked));
                __builder2.AddAttribute(195, "tooltip", "Enter");
                __builder2.AddAttribute(196, Scope);
                __builder2.AddMarkupContent(197, "<i class=\"fa-solid fa-arrow-right-to-bracket fa-solid-white\" b-0v9svc64w7></i>\n                    ");
                __builder2.OpenElement(198, "div");
                __builder2.AddAttribute(199, Scope);
                __builder2.OpenElement(200, "span");
                __builder2.AddAttribute(201, Scope);
                __builder2.AddContent(202, Lookup("ENTER"));
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(203, "\n\n                ");

                __builder2.OpenElement(204, "div");
                __builder2.AddAttribute(205, "class", "final-button pay");
                __builder2.AddAttribute(206, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandlePayClicked));
                __builder2.AddAttribute(207, "tooltip", Tip("Pay"));
                __builder2.AddAttribute(208, Scope);
                __builder2.AddMarkupContent(209, "<i class=\"fa-solid fa-cash-register fa-solid-white\" b-0v9svc64w7></i>\n                    ");
                __builder2.OpenElement(210, "div");
                __builder2.AddAttribute(211, Scope);
                __builder2.OpenElement(212, "span");
                __builder2.AddAttribute(213, Scope);
                __builder2.AddContent(214, Lookup("PAY"));
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(215, "\n\n\n            ");

                // Products
                __builder2.OpenElement(216, "div");
                __builder2.AddAttribute(217, "class", "products " + (!DictionaryService.IsEnglish ? "ltr" : "") + " ");
                __builder2.AddAttribute(218, Scope);
                __builder2.OpenElement(219, "div");
                __builder2.AddAttribute(220, "class", "d-flex align-items-center justify-content-between CategoryHeader");
                __builder2.AddAttribute(221, Scope);

                __builder2.OpenElement(222, "div");
                __builder2.AddAttribute(223, "class", "CategoryHeader-info");
                // Both header fields narrow from 50% to 40% while the similar-products button is
                // shown, which leaves room for it.
                __builder2.AddAttribute(224, "style", "width: " + (ShowProductTagsButton ? "40%" : "50%") + ";");
                __builder2.AddAttribute(225, Scope);
                __builder2.OpenElement(226, "span");
                __builder2.AddAttribute(227, "class", "Product-title");
                __builder2.AddAttribute(228, Scope);
                __builder2.AddContent(229, Lookup("Category"));
                __builder2.CloseElement();
                __builder2.AddMarkupContent(230, "\n                        ");
                __builder2.OpenElement(231, "span");
                __builder2.AddAttribute(232, "class", "info");
                __builder2.AddAttribute(233, "style", "width: 100%;");
                __builder2.AddAttribute(234, Scope);
                __builder2.OpenComponent<SfComboBox<int, PosCategoryView>>(235);
                __builder2.AddAttribute(236, "Width", "80%");
                // Both focus-in and focus-out call ShiftFocus, which toggles
                // ProductSearchHasFocus. This keeps the barcode input from taking focus while a
                // category is being chosen.
                __builder2.AddAttribute(237, "onfocusin", EventCallback.Factory.Create<FocusEventArgs>(this, ShiftFocus));
                __builder2.AddAttribute(238, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, ShiftFocus));
                __builder2.AddAttribute(239, "DataSource", PosCategories);
                __builder2.AddAttribute(240, "FilterType", Syncfusion.Blazor.DropDowns.FilterType.Contains);
                __builder2.AddAttribute(241, "AllowFiltering", true);
                // Two-way binding on SelectedCategoryId through Value, ValueChanged and
                // ValueExpression; the product grids receive the same value.
                __builder2.AddAttribute(242, "Value", SelectedCategoryId);
                __builder2.AddAttribute(243, "ValueChanged", EventCallback.Factory.Create<int>(this, value => SelectedCategoryId = value));
                __builder2.AddAttribute(244, "ValueExpression", (Expression<Func<int>>)(() => SelectedCategoryId));
                __builder2.AddAttribute(245, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    // The combo box shows CategoryName and uses Id as its value, which is why the
                    // "All" entry needs Id 0.
                    __builder3.OpenComponent<ComboBoxEvents<int, PosCategoryView>>(246);
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(247, "\n                                ");
                    __builder3.OpenComponent<ComboBoxFieldSettings>(248);
                    __builder3.AddAttribute(249, "Text", "CategoryName");
                    __builder3.AddAttribute(250, "Value", "Id");
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(251, "\n\n                    ");

                __builder2.OpenElement(252, "div");
                __builder2.AddAttribute(253, "class", "CategoryHeader-info");
                __builder2.AddAttribute(254, "style", "width: " + (ShowProductTagsButton ? "40%" : "50%") + ";");
                __builder2.AddAttribute(255, Scope);
                __builder2.OpenElement(256, "span");
                __builder2.AddAttribute(257, "class", "Product-title");
                __builder2.AddAttribute(258, Scope);
                __builder2.AddContent(259, Lookup("Search Product"));
                __builder2.CloseElement();
                __builder2.AddMarkupContent(260, "\n                        ");
                __builder2.OpenElement(261, "span");
                __builder2.AddAttribute(262, "class", "info");
                __builder2.AddAttribute(263, "style", "width: 100%;");
                __builder2.AddAttribute(264, Scope);
                __builder2.OpenComponent<Syncfusion.Blazor.Inputs.SfTextBox>(265);
                __builder2.AddAttribute(266, "onfocusin", EventCallback.Factory.Create<FocusEventArgs>(this, ShiftFocus));
                __builder2.AddAttribute(267, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, ShiftFocus));
                __builder2.AddAttribute(268, "Placeholder", Lookup("Product Name"));
                __builder2.AddAttribute(269, "Value", ProductName);
                // OnInput fires on each keystroke, so the grids filter while the user types.
                // e.Value goes through ToString before SearchProduct gets it.
                __builder2.AddAttribute(270, "OnInput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SearchProduct(e.Value.ToString())));
                __builder2.AddAttribute(271, "ShowClearButton", false);
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.CloseElement();

                // Rendered only while there is search text. The button opens SimilarProductsGrid
                // through ShowSimilarProductsPopup.
                if (ShowProductTagsButton)
                {
                    __builder2.OpenElement(272, "div");
                    __builder2.AddAttribute(273, "class", "Products-button");
                    __builder2.AddAttribute(274, Scope);
                    __builder2.OpenComponent<MdButton>(275);
                    __builder2.AddAttribute(276, "OnClick", EventCallback.Factory.Create(this, () => { ShowSimilarProductsPopup = true; }));
                    __builder2.AddAttribute(277, "ChildContent", (RenderFragment)(__builder3 =>
                    {
                        __builder3.AddContent(278, Translate("Show Similar Products"));
                    }));
                    __builder2.CloseComponent();
                    __builder2.CloseElement();
                }
                __builder2.CloseElement();
                __builder2.AddMarkupContent(279, "\n\n                ");

                // A product picked in the grid comes back as a barcode through BarcodeField and
                // goes through keyboardEnterClicked(string). Grid picks therefore follow the same
                // rules as typed entries, including a "qty*" prefix already in the input.
                __builder2.OpenComponent<ProductsGrid>(280);
                __builder2.AddAttribute(281, "lang", DictionaryService.IsEnglish);
                __builder2.AddAttribute(282, "BarcodeField", EventCallback.Factory.Create<string>(this, keyboardEnterClicked));
                __builder2.AddAttribute(283, "SelectedCategoryId", SelectedCategoryId);
                __builder2.AddAttribute(284, "SelectedCategoryIdChanged", EventCallback.Factory.Create<int>(this, value => SelectedCategoryId = value));
                __builder2.AddAttribute(285, "SearchString", ProductName);
                __builder2.AddAttribute(286, "SearchStringChanged", EventCallback.Factory.Create<string>(this, value => ProductName = value));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(287, "\n                ");
                // SimilarProductsGrid shares the category and search text with ProductsGrid and
                // controls its own popup flag two-way.
                __builder2.OpenComponent<SimilarProductsGrid>(288);
                __builder2.AddAttribute(289, "lang", DictionaryService.IsEnglish);
                __builder2.AddAttribute(290, "BarcodeField", EventCallback.Factory.Create<string>(this, keyboardEnterClicked));
                __builder2.AddAttribute(291, "ShowSimilarProductsPopup", ShowSimilarProductsPopup);
                __builder2.AddAttribute(292, "ShowSimilarProductsPopupChanged", EventCallback.Factory.Create<bool>(this, value => ShowSimilarProductsPopup = value));
                __builder2.AddAttribute(293, "SelectedCategoryId", SelectedCategoryId);
                __builder2.AddAttribute(294, "SelectedCategoryIdChanged", EventCallback.Factory.Create<int>(this, value => SelectedCategoryId = value));
                __builder2.AddAttribute(295, "SearchString", ProductName);
                __builder2.AddAttribute(296, "SearchStringChanged", EventCallback.Factory.Create<string>(this, value => ProductName = value));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(297, "\n\n            ");

                // Invoice lines
                __builder2.OpenElement(298, "div");
                // EnterClicked scrolls this container, found by the id "lines", after each entry.
                __builder2.AddAttribute(299, "id", "lines");
                __builder2.AddAttribute(300, "class", "lines " + (!DictionaryService.IsEnglish ? "rtl" : ""));
                __builder2.AddAttribute(301, Scope);
                __builder2.OpenElement(302, "table");
                __builder2.AddAttribute(303, Scope);
                __builder2.OpenElement(304, "thead");
                __builder2.AddAttribute(305, Scope);
                __builder2.OpenElement(306, "tr");
                __builder2.AddAttribute(307, Scope);
                __builder2.OpenElement(308, "td");
                __builder2.AddAttribute(309, Scope);
                __builder2.AddContent(310, Lookup("LINE"));
                __builder2.CloseElement();
                __builder2.AddMarkupContent(311, "\n                            ");
                __builder2.OpenElement(312, "td");
                __builder2.AddAttribute(313, Scope);
                __builder2.AddContent(314, Lookup("DESCRIPTION"));
                __builder2.CloseElement();
                __builder2.AddMarkupContent(315, "\n                            ");
                __builder2.OpenElement(316, "td");
                __builder2.AddAttribute(317, Scope);
                __builder2.AddContent(318, Lookup("PRICE"));
                __builder2.CloseElement();
                __builder2.AddMarkupContent(319, "\n                            ");
                __builder2.OpenElement(320, "td");
                __builder2.AddAttribute(321, Scope);
                __builder2.AddContent(322, Lookup("QTY"));
                __builder2.CloseElement();
                // The discount column appears only when LinesHaveDicounts is true. The header,
                // every detail row and every payment row each add or leave out one cell on that
                // same condition, so the columns stay aligned.
                if (LinesHaveDicounts)
                {
                    __builder2.OpenElement(323, "td");
                    __builder2.AddAttribute(324, "style", "max-width: 8rem;");
                    __builder2.AddAttribute(325, Scope);
                    __builder2.AddContent(326, Translate("Discount"));
                    __builder2.CloseElement();
                }
                __builder2.OpenElement(327, "td");
                __builder2.AddAttribute(328, Scope);
                __builder2.AddContent(329, Lookup("TAX"));
                __builder2.CloseElement();
                __builder2.AddMarkupContent(330, "\n                            ");
                __builder2.OpenElement(331, "td");
                __builder2.AddAttribute(332, Scope);
                __builder2.AddContent(333, Lookup("AMOUNT"));
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(334, "\n                    ");
                __builder2.OpenElement(335, "tbody");
                __builder2.AddAttribute(336, Scope);

                // Rows are numbered from 1 by position. Clicking a row selects it through
                // ProductLineClicked; the lambda captures this iteration's line, so each row
                // selects its own.
                foreach (var item in PosInvoice.InvoiceDetails.Select((detail, index) => new { line = detail, index }))
                {
                    var line = item.line;
                    // The active class marks the line equal to SelectedLine. Voided lines stay
                    // visible and get the void class.
                    string activeClass = SelectedLine != null && SelectedLine == line ? "active" : "";
                    string voidClass = line.IsVoided ? "void" : "";

                    __builder2.OpenElement(337, "tr");
                    __builder2.AddAttribute(338, "class", activeClass + " " + voidClass);
                    __builder2.AddAttribute(339, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ProductLineClicked(line)));
                    __builder2.AddAttribute(340, Scope);
                    __builder2.OpenElement(341, "td");
                    __builder2.AddAttribute(342, Scope);
                    __builder2.AddContent(343, item.index + 1);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(344, "\n                                ");
                    __builder2.OpenElement(345, "td");
                    __builder2.AddAttribute(346, "style", "text-align: left;");
                    __builder2.AddAttribute(347, Scope);
                    // Only plain Service products show the translated word "Service" instead of a
                    // product code; CustomService lines show their code.
                    __builder2.AddContent(348, line.ProductTypeId == ProductTypes.Service ? Translate("Service") : line.ProductCode);
                    __builder2.AddMarkupContent(349, " <br b-0v9svc64w7> ");
                    __builder2.AddContent(350, line.ProductDescription);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(351, "\n                                ");
                    __builder2.OpenElement(352, "td");
                    __builder2.AddAttribute(353, Scope);
                    __builder2.AddContent(354, _HelperMethods.RoundValueString(line.Price, CompanyInfo.DecimalPlaces));
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(355, "\n                                ");
                    __builder2.OpenElement(356, "td");
                    __builder2.AddAttribute(357, Scope);
                    __builder2.AddContent(358, line.Quantity);
                    __builder2.CloseElement();
                    if (LinesHaveDicounts)
                    {
                        __builder2.OpenElement(359, "td");
                        __builder2.AddAttribute(360, Scope);
                        // A missing discount amount shows as zero.
                        __builder2.AddContent(361, _HelperMethods.RoundValueString(line.DiscountAmount.GetValueOrDefault(), CompanyInfo.DecimalPlaces));
                        __builder2.CloseElement();
                    }
                    // The amount column is Amount plus Tax: Amount 10.00 with Tax 1.50 shows 11.50
                    // at two decimal places. The tax column shows Tax on its own.
                    decimal lineTotal = line.Amount + line.Tax;
                    __builder2.OpenElement(362, "td");
                    __builder2.AddAttribute(363, Scope);
                    __builder2.AddContent(364, _HelperMethods.RoundValueString(line.Tax, CompanyInfo.DecimalPlaces));
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(365, "\n                                ");
                    __builder2.OpenElement(366, "td");
                    __builder2.AddAttribute(367, Scope);
                    __builder2.AddContent(368, _HelperMethods.RoundValueString(lineTotal, CompanyInfo.DecimalPlaces));
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }

                // Payments follow the detail rows in the same table, and their numbering carries
                // on: with 3 detail lines, the first payment is numbered 4.
                if (PosInvoice.InvoicePayments != null)
                {
                    foreach (var item in PosInvoice.InvoicePayments.Select((payment, index) => new { index, payment }))
                    {
                        var payment = item.payment;
                        string foreignDescription = "";
                        // CurrencyDecimalPlaces is used as a .NET format string; here it is
                        // wrapped into a composite format for the rate.
                        string format = "{0:" + CompanyInfo.CurrencyDecimalPlaces + "}";
                        if (payment.PaymentTypeId == PaymentTypes.ForeignCurrency)
                        {
                            // A foreign-currency payment's description shows the original amount,
                            // the currency name and the stored rate, for example 100 USD at its
                            // rate.
                            foreignDescription = "Foreign Currency - " + payment.Amount.ToString() + " " + payment.CurrencyName + " @ " + string.Format(format, payment.Rate) + " Rate";
                        }

                        __builder2.OpenElement(369, "tr");
                        __builder2.AddAttribute(370, "class", "payment-lines " + (payment.PaymentTypeId == PaymentTypes.CreditNote ? "CreditNoteBG" : "") + " " + (payment.PaymentTypeId == PaymentTypes.ForeignCurrency ? "ForignBG" : ""));
                        __builder2.AddAttribute(371, Scope);
                        __builder2.OpenElement(372, "td");
                        __builder2.AddAttribute(373, Scope);
                        __builder2.AddContent(374, item.index + PosInvoice.InvoiceDetails.Count + 1);
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(375, "\n                                    ");
                        __builder2.OpenElement(376, "td");
                        // colspan 4 covers DESCRIPTION, PRICE, QTY and TAX. Together with the
                        // number cell, the optional empty discount cell and the amount cell, the
                        // row matches the six or seven header columns.
                        __builder2.AddAttribute(377, "colspan", "4");
                        __builder2.AddAttribute(378, "style", "text-align: left; padding-left: 30px;");
                        __builder2.AddAttribute(379, Scope);
                        // Other payments show PaymentTypeName in English and PaymentTypeForignName
                        // in any other language.
                        __builder2.AddContent(380, payment.PaymentTypeId == PaymentTypes.ForeignCurrency ? foreignDescription : DictionaryService.IsEnglish ? payment.PaymentTypeName : payment.PaymentTypeForignName);
                        __builder2.CloseElement();
                        if (LinesHaveDicounts)
                        {
                            __builder2.AddMarkupContent(381, "<td b-0v9svc64w7></td>");
                        }
                        __builder2.OpenElement(382, "td");
                        __builder2.AddAttribute(383, Scope);
                        // The amount is converted with the payment's rate, and a null rate counts
                        // as 1. A foreign payment of 100 at rate 3.75 shows 375 in the
                        // CurrencyDecimalPlaces format.
                        __builder2.AddContent(384, (payment.Amount * (payment.Rate ?? 1)).ToString(CompanyInfo.CurrencyDecimalPlaces));
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                    }
                }
                __builder2.CloseElement();
                __builder2.CloseElement();

                // A finished invoice (status past Pending) gets a watermark with the status names
                // from GetStatusName and GetStatusNameAr. EnterClicked uses the same check to
                // decide when to start a new invoice.
                if (PosInvoice.StatusId > InvoiceStatuses.Pending)
                {
                    __builder2.OpenElement(385, "div");
                    __builder2.AddAttribute(386, "class", "Pospage-watermark");
                    __builder2.AddAttribute(387, Scope);
                    __builder2.OpenElement(388, "span");
                    __builder2.AddAttribute(389, Scope);
                    __builder2.AddContent(390, InvoiceStatuses.GetStatusName(PosInvoice.StatusId));
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(391, "\n                        ");
                    __builder2.OpenElement(392, "span");
                    __builder2.AddAttribute(393, Scope);
                    __builder2.AddContent(394, InvoiceStatuses.GetStatusNameAr(PosInvoice.StatusId));
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }
                __builder2.CloseElement();
                __builder2.AddMarkupContent(395, "\n\n            ");

                // Summary
                __builder2.OpenElement(396, "div");
                __builder2.AddAttribute(397, "class", "summary-lines " + (!DictionaryService.IsEnglish ? "rtl" : "") + " ");
                __builder2.AddAttribute(398, Scope);
                __builder2.OpenElement(399, "div");
                __builder2.AddAttribute(400, "class", "d-flex gap-2 flex-column");
                __builder2.AddAttribute(401, Scope);
                __builder2.OpenElement(402, "div");
                __builder2.AddAttribute(403, "class", "d-flex gap-2");
                __builder2.AddAttribute(404, Scope);

                // The barcode input. Its id "Barcode-line" is the target of the script Focus
                // calls.
                __builder2.OpenElement(405, "input");
                __builder2.AddAttribute(406, "style", "flex-grow: 1;");
                __builder2.AddAttribute(407, "onfocusin", EventCallback.Factory.Create<FocusEventArgs>(this, OnFocusIn));
                __builder2.AddAttribute(408, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, OnFocusOutAsync));
                __builder2.AddAttribute(409, "id", "Barcode-line");
                // The active class is on while no line is selected, which is the same state in
                // which Enter reads the barcode.
                __builder2.AddAttribute(410, "class", " summary-line " + (LineIsSelected ? "" : "active"));
                // keydown runs keyboardEnterClicked, and oninput updates BarcodeLine on every
                // character, so BarcodeLine already holds the full text when Enter is handled.
                __builder2.AddAttribute(411, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, keyboardEnterClicked));
                __builder2.AddAttribute(412, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BarcodeLineClicked));
                __builder2.AddAttribute(413, "value", BindConverter.FormatValue(BarcodeLine));
                __builder2.AddAttribute(414, "oninput", EventCallback.Factory.CreateBinder(this, value => BarcodeLine = value, BarcodeLine));
                __builder2.SetUpdatesAttributeName("value");
                __builder2.AddAttribute(415, Scope);
                // OnAfterRender uses this element reference to focus the input on the first
                // render.
                __builder2.AddElementReferenceCapture(416, value => BarcodeLineElement = value);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(417, "\n\n                        ");

                __builder2.OpenElement(418, "div");
                __builder2.AddAttribute(419, "tooltip", "Backspace");
                __builder2.AddAttribute(420, Scope);
                __builder2.OpenComponent<MdButton>(421);
                // The backspace and clear buttons call BackSpaceClicked and ClearClicked. For
                // languages other than English, the backspace icon is turned through
                // rotate-button.
                __builder2.AddAttribute(422, "OnClick", EventCallback.Factory.Create(this, BackSpaceClicked));
                __builder2.AddAttribute(423, "CssClass", DictionaryService.IsEnglish ? "" : "rotate-button");
                __builder2.AddAttribute(424, "Color", Color.White);
                __builder2.AddAttribute(425, "Height", "4.3rem");
                __builder2.AddAttribute(426, "BorderRadius", "6px");
                __builder2.AddAttribute(427, "BorderWidth", "3px");
                __builder2.AddAttribute(428, "IconClass", "fa-solid fa-delete-left");
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(429, "\n\n                        ");

                __builder2.OpenElement(430, "div");
                __builder2.AddAttribute(431, "tooltip", Tip("Clear"));
                __builder2.AddAttribute(432, Scope);
                __builder2.OpenComponent<MdButton>(433);
                __builder2.AddAttribute(434, "OnClick", EventCallback.Factory.Create(this, ClearClicked));
                __builder2.AddAttribute(435, "Color", Color.White);
                __builder2.AddAttribute(436, "Height", "4.3rem");
                __builder2.AddAttribute(437, "BorderRadius", "6px");
                __builder2.AddAttribute(438, "BorderWidth", "3px");
                __builder2.AddAttribute(439, "IconClass", "fa-solid fa-broom");
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(440, "\n\n                    \n                    ");

                __builder2.OpenElement(441, "div");
                __builder2.AddAttribute(442, "class", "d-flex gap-2");
                __builder2.AddAttribute(443, Scope);
                __builder2.OpenElement(444, "div");
                __builder2.AddAttribute(445, "class", "d-flex flex-column gap-2");
                __builder2.AddAttribute(446, "style", "width: 60%");
                __builder2.AddAttribute(447, Scope);

                __builder2.OpenElement(448, "div");
                __builder2.AddAttribute(449, "class", "summary-line payment-info");
                // Clicking the customer line opens the customer dialog through CustomerDialogBox.
                __builder2.AddAttribute(450, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CustomerDialogBox));
                __builder2.AddAttribute(451, "tooltip", Tip("Show Customer"));
                __builder2.AddAttribute(452, Scope);
                // The CUSTOMER label appears only when no customer is attached. The name span is
                // always rendered and is empty when there is no customer.
                if (PosInvoice.PosCustomer == null)
                {
                    __builder2.OpenElement(453, "span");
                    __builder2.AddAttribute(454, Scope);
                    __builder2.AddContent(455, Lookup("CUSTOMER"));
                    __builder2.CloseElement();
                }
                __builder2.OpenElement(456, "span");
                __builder2.AddAttribute(457, Scope);
                __builder2.AddContent(458, PosInvoice.PosCustomer?.Name);
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(459, "\n\n                            ");

                __builder2.OpenElement(460, "div");
                __builder2.AddAttribute(461, "class", "summary-line payment-info");
                __builder2.AddAttribute(462, Scope);
                __builder2.OpenElement(463, "span");
                __builder2.AddAttribute(464, Scope);
                __builder2.AddContent(465, Translate("Gross Amount"));
                __builder2.CloseElement();
                __builder2.AddMarkupContent(466, "\n                                ");
                __builder2.OpenElement(467, "span");
                __builder2.AddAttribute(468, Scope);
                __builder2.AddContent(469, _HelperMethods.RoundValueString(GrossAmount, CompanyInfo.DecimalPlaces));
                __builder2.CloseElement();
                __builder2.CloseElement();

                // Shown only when TotalDisocunt is positive. The percentage is
                // TotalDisocuntWithTax divided by GrossAmount: 15 on a gross of 150 shows 10. This
                // relies on GrossAmount being non-zero whenever a discount exists.
                if (TotalDisocunt > 0)
                {
                    __builder2.OpenElement(470, "div");
                    __builder2.AddAttribute(471, "class", "summary-line payment-info discount-info");
                    __builder2.AddAttribute(472, Scope);
                    __builder2.OpenElement(473, "div");
                    __builder2.AddAttribute(474, "class", "d-flex flex-column");
                    __builder2.AddAttribute(475, Scope);
                    __builder2.OpenElement(476, "span");
                    __builder2.AddAttribute(477, "style", "font-size: calc(0.1rem + 0.55vw);");
                    __builder2.AddAttribute(478, Scope);
                    __builder2.AddContent(479, (TotalDisocuntWithTax / GrossAmount * 100).ToString(CompanyInfo.CurrencyDecimalPlaces));
                    __builder2.AddContent(480, "%");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(481, "\n                                        ");
                    __builder2.OpenElement(482, "span");
                    __builder2.AddAttribute(483, Scope);
                    __builder2.AddContent(484, Translate("Discount"));
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(485, "\n\n                                    ");
                    __builder2.OpenElement(486, "div");
                    __builder2.AddAttribute(487, "class", "d-flex flex-column");
                    __builder2.AddAttribute(488, Scope);
                    __builder2.OpenElement(489, "span");
                    __builder2.AddAttribute(490, "style", "font-size: calc(0.1rem + 0.55vw);");
                    __builder2.AddAttribute(491, Scope);
                    __builder2.AddContent(492, Translate("Tax Exclusive"));
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(493, "\n                                        ");
                    __builder2.OpenElement(494, "span");
                    __builder2.AddAttribute(495, Scope);
                    __builder2.AddContent(496, _HelperMethods.RoundValueString(TotalDisocunt, CompanyInfo.DecimalPlaces));
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(497, "\n\n                                    ");
                    __builder2.OpenElement(498, "div");
                    __builder2.AddAttribute(499, "class", "d-flex flex-column");
                    __builder2.AddAttribute(500, Scope);
                    __builder2.OpenElement(501, "span");
                    __builder2.AddAttribute(502, "style", "font-size: calc(0.1rem + 0.55vw);");
                    __builder2.AddAttribute(503, Scope);
                    __builder2.AddContent(504, Translate("Tax Inclusive"));
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(505, "\n                                        ");
                    __builder2.OpenElement(506, "span");
                    __builder2.AddAttribute(507, Scope);
                    __builder2.AddContent(508, _HelperMethods.RoundValueString(TotalDisocuntWithTax, CompanyInfo.DecimalPlaces));
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }

                // The tax line is toggled by the info icon in the Grand Total row, which calls
                // ChangeTaxColumn.
                if (TaxColumnIsOpen)
                {
                    __builder2.OpenElement(509, "div");
                    __builder2.AddAttribute(510, "class", "summary-line payment-info tax-info");
                    __builder2.AddAttribute(511, Scope);
                    __builder2.OpenElement(512, "span");
                    __builder2.AddAttribute(513, Scope);
                    __builder2.AddContent(514, Translate("Tax Amount"));
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(515, "\n                                    ");
                    __builder2.OpenElement(516, "span");
                    __builder2.AddAttribute(517, Scope);
                    __builder2.AddContent(518, _HelperMethods.RoundValueString(TotalTax, CompanyInfo.DecimalPlaces));
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }

                __builder2.OpenElement(519, "div");
                __builder2.AddAttribute(520, "class", "summary-line payment-info");
                __builder2.AddAttribute(521, Scope);
                __builder2.OpenElement(522, "span");
                __builder2.AddAttribute(523, Scope);
                __builder2.OpenElement(524, "i");
                __builder2.AddAttribute(525, "class", "fa-solid fa-info-circle");
                __builder2.AddAttribute(526, "aria-hidden", "true");
                __builder2.AddAttribute(527, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ChangeTaxColumn));
                __builder2.AddAttribute(528, Scope);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(529, "\n                                    ");
                __builder2.AddContent(530, Translate("Grand Total"));
                __builder2.CloseElement();
                __builder2.AddMarkupContent(531, "\n                                ");
                __builder2.OpenElement(532, "span");
                __builder2.AddAttribute(533, Scope);
                __builder2.AddContent(534, _HelperMethods.RoundValueString(Total, CompanyInfo.DecimalPlaces));
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(535, "\n\n                            ");

                __builder2.OpenElement(536, "div");
                __builder2.AddAttribute(537, "class", "summary-line payment-info");
                __builder2.AddAttribute(538, Scope);
                __builder2.OpenElement(539, "span");
                __builder2.AddAttribute(540, Scope);
                __builder2.AddContent(541, Lookup("Paid"));
                __builder2.CloseElement();
                __builder2.AddMarkupContent(542, "\n                                ");
                __builder2.OpenElement(543, "span");
                __builder2.AddAttribute(544, Scope);
                __builder2.AddContent(545, _HelperMethods.RoundValueString(TotalPayments, CompanyInfo.DecimalPlaces));
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(546, "\n\n                            ");

                __builder2.OpenElement(547, "div");
                // The class uses the rounded balance: zero gets no extra class, a negative balance
                // gets Return-Amount, and a positive one gets Balance-Amount.
                __builder2.AddAttribute(548, "class", "summary-line balance-info " + (_HelperMethods.RoundValue(Balance, (int)CompanyInfo.DecimalPlaces) == 0 ? "" : _HelperMethods.RoundValue(Balance, (int)CompanyInfo.DecimalPlaces) < 0 ? "Return-Amount" : "Balance-Amount"));
                __builder2.AddAttribute(549, Scope);
                __builder2.OpenElement(550, "span");
                __builder2.AddAttribute(551, Scope);
                // The "Change Back" label tests the unrounded Balance. With 2 decimal places,
                // -0.001 shows "Change Back" while the class is empty and no amount is shown,
                // because the amount span below needs a non-zero rounded balance.
                __builder2.AddContent(552, Balance < 0 ? Translate("Change Back") : _HelperMethods.RoundValue(Balance, (int)CompanyInfo.DecimalPlaces) == 0 ? Translate("Setteled") : Translate("Balance"));
                __builder2.CloseElement();
                if (_HelperMethods.RoundValue(Balance, (int)CompanyInfo.DecimalPlaces) != 0)
                {
                    __builder2.OpenElement(553, "span");
                    __builder2.AddAttribute(554, Scope);
                    // The shown balance keeps its sign and uses the CurrencyDecimalPlaces format.
                    __builder2.AddContent(555, Balance.ToString(CompanyInfo.CurrencyDecimalPlaces));
                    __builder2.CloseElement();
                }
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(556, "\n\n                        \n                        ");

                __builder2.OpenElement(557, "div");
                __builder2.AddAttribute(558, "class", "num-pad");
                __builder2.AddAttribute(559, Scope);
                // Each key gets its own handler. The foreach variable is fresh on every iteration,
                // so each button passes its own value to NumPadClicked.
                foreach (var value in NumPad)
                {
                    __builder2.OpenElement(560, "div");
                    __builder2.AddAttribute(561, "class", "num");
                    __builder2.AddAttribute(562, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { NumPadClicked(value); }));
                    __builder2.AddAttribute(563, "tooltip", value);
                    __builder2.AddAttribute(564, Scope);
                    __builder2.AddContent(565, value);
                    __builder2.CloseElement();
                }
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
            }));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(566, "\n\n\n");

            // Currencies dialog
            __builder.OpenComponent<SfDialog>(567);
            // Opened by choosing the foreign-currency payment type, or by the Currency button in
            // the payment dialog header. Picking a currency completes the payment through
            // OnCurrencyTypeSelected.
            __builder.AddAttribute(568, "IsModal", true);
            __builder.AddAttribute(569, "Width", "400px");
            __builder.AddAttribute(570, "ShowCloseIcon", true);
            __builder.AddAttribute(571, "EnableRtl", !DictionaryService.IsEnglish);
            __builder.AddAttribute(572, "Visible", ShowCurrencies);
            __builder.AddAttribute(573, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => ShowCurrencies = value));
            __builder.AddAttribute(574, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<DialogTemplates>(575);
                __builder2.AddAttribute(576, "Header", (RenderFragment)(__builder3 =>
                {
                    __builder3.AddContent(577, Lookup("Currency"));
                }));
                __builder2.AddAttribute(578, "Content", (RenderFragment)(__builder3 =>
                {
                    __builder3.OpenElement(579, "div");
                    __builder3.AddAttribute(580, "class", "Payment-types-grid");
                    __builder3.AddAttribute(581, Scope);
                    foreach (var currency in Currencies)
                    {
                        __builder3.OpenElement(582, "div");
                        __builder3.AddAttribute(583, "class", "payment-type");
                        __builder3.AddAttribute(584, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnCurrencyTypeSelected(currency)));
                        __builder3.AddAttribute(585, Scope);
                        __builder3.AddContent(586, currency.CurrencyName);
                        __builder3.CloseElement();
                    }
                    __builder3.CloseElement();
                }));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(587, "\n    ");
                __builder2.OpenComponent<DialogButtons>(588);
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
            __builder.AddMarkupContent(589, "\n\n\n\n");

            // Options dialog
            __builder.OpenComponent<SfDialog>(590);
            __builder.AddAttribute(591, "IsModal", true);
            __builder.AddAttribute(592, "Width", "600px");
            __builder.AddAttribute(593, "ShowCloseIcon", true);
            __builder.AddAttribute(594, "EnableRtl", !DictionaryService.IsEnglish);
            // ShowOptions is static in CommonPOSFunctions, so it is read and written through the
            // type name.
            __builder.AddAttribute(595, "Visible", CommonPOSFunctions.ShowOptions);
            __builder.AddAttribute(596, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => CommonPOSFunctions.ShowOptions = value));
            __builder.AddAttribute(597, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<DialogTemplates>(598);
                __builder2.AddAttribute(599, "Header", (RenderFragment)(__builder3 =>
                {
                    __builder3.AddContent(600, Lookup("OPTIONS"));
                }));
                __builder2.AddAttribute(601, "Content", (RenderFragment)(__builder3 =>
                {
                    __builder3.OpenElement(602, "div");
                    __builder3.AddAttribute(603, "tabindex", "0");
                    // Keys pressed inside the options grid go to ExecuteDialogShortcut with the
                    // dialog name "Options".
                    __builder3.AddAttribute(604, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, args => ExecuteDialogShortcut(args, "Options")));
                    __builder3.AddAttribute(605, Scope);
                    __builder3.OpenElement(606, "div");
                    __builder3.AddAttribute(607, "class", "options-grid");
                    __builder3.AddAttribute(608, "id", "Options");
                    __builder3.AddAttribute(609, Scope);

                    __builder3.OpenComponent<PosButton>(610);
                    __builder3.AddAttribute(611, "Error", EventCallback.Factory.Create<string>(this, SetError));
                    __builder3.AddAttribute(612, "Claim", "Get hold receipt");
                    __builder3.AddAttribute(613, "HasPerm", Perms.ContainsKey("Get hold receipt"));
                    __builder3.AddAttribute(614, "OnClick", EventCallback.Factory.Create<userAuth>(this, HandleRetrieveClicked));
                    __builder3.AddAttribute(615, "CssClass", "option-type");
                    __builder3.AddAttribute(616, "Tooltip", Tip("Retrieve"));
                    __builder3.AddAttribute(617, "Flow", "down");
                    __builder3.AddAttribute(618, "ChildContent", (RenderFragment)(__builder4 =>
                    {
                        __builder4.OpenElement(619, "span");
                        __builder4.AddAttribute(620, Scope);
                        __builder4.AddContent(621, Lookup("Retrieve Hold Invoice"));
                        __builder4.CloseElement();
                    }));
                    // This reference fills the RetrieveRefundButton entry in SetFocusAsync's list.
                    __builder3.AddComponentReferenceCapture(622, value => RetrieveRefundButton = (PosButton)value);
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(623, "\n\n                    ");

                    __builder3.OpenComponent<LanguageButton>(624);
                    __builder3.AddAttribute(625, "IsChecked", !DictionaryService.IsEnglish);
                    __builder3.AddAttribute(626, "IsStyleCheckbox", false);
                    __builder3.AddAttribute(627, "Change", EventCallback.Factory.Create(this, HandleLanguageChange));
                    __builder3.AddAttribute(628, "Flow", "down");
                    __builder3.AddAttribute(629, "Tooltip", Tip("Switch Language"));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(630, "\n\n                    ");

                    __builder3.OpenElement(631, "div");
                    __builder3.AddAttribute(632, "class", "option-type");
                    __builder3.AddAttribute(633, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowCalculator));
                    __builder3.AddAttribute(634, "flow", "down");
                    __builder3.AddAttribute(635, "tooltip", Tip("Calculator"));
                    __builder3.AddAttribute(636, Scope);
                    __builder3.OpenElement(637, "span");
                    __builder3.AddAttribute(638, "style", "text-align: center;");
                    __builder3.AddAttribute(639, Scope);
                    __builder3.AddContent(640, Lookup("Calculator"));
                    __builder3.CloseElement();
                    __builder3.CloseElement();
                    __builder3.AddMarkupContent(641, "\n\n                    \n                    ");

                    __builder3.OpenElement(642, "div");
                    __builder3.AddAttribute(643, "class", "option-type");
                    __builder3.AddAttribute(644, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Print));
                    __builder3.AddAttribute(645, "tooltip", Tip("Print"));
                    __builder3.AddAttribute(646, Scope);
                    __builder3.OpenElement(647, "span");
                    __builder3.AddAttribute(648, "style", "text-align: center;");
                    __builder3.AddAttribute(649, Scope);
                    __builder3.AddContent(650, Lookup("Print Invoice"));
                    __builder3.CloseElement();
                    __builder3.CloseElement();
                    __builder3.AddMarkupContent(651, "\n\n                    ");

                    __builder3.OpenComponent<PosButton>(652);
                    __builder3.AddAttribute(653, "Error", EventCallback.Factory.Create<string>(this, SetError));
                    __builder3.AddAttribute(654, "Claim", "Open Drawer");
                    __builder3.AddAttribute(655, "HasPerm", Perms.ContainsKey("Open Drawer"));
                    __builder3.AddAttribute(656, "OnClick", EventCallback.Factory.Create<userAuth>(this, OpenPOSDrawer));
                    __builder3.AddAttribute(657, "CssClass", "option-type");
                    __builder3.AddAttribute(658, "Tooltip", Tip("Open Drawer"));
                    __builder3.AddAttribute(659, "ChildContent", (RenderFragment)(__builder4 =>
                    {
                        __builder4.OpenElement(660, "div");
                        __builder4.AddAttribute(661, Scope);
                        __builder4.OpenElement(662, "span");
                        __builder4.AddAttribute(663, Scope);
                        __builder4.AddContent(664, Lookup("Open Drawer"));
                        __builder4.CloseElement();
                        __builder4.CloseElement();
                    }));
                    __builder3.AddComponentReferenceCapture(665, value => DrawerButton = (PosButton)value);
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(666, "\n\n                    ");

                    __builder3.OpenComponent<PosButton>(667);
                    __builder3.AddAttribute(668, "Error", EventCallback.Factory.Create<string>(this, SetError));
                    __builder3.AddAttribute(669, "Claim", "Get Performa Invoice");
                    __builder3.AddAttribute(670, "HasPerm", Perms.ContainsKey("Get Performa Invoice"));
                    __builder3.AddAttribute(671, "OnClick", EventCallback.Factory.Create<userAuth>(this, HandleRetrievePerformaClicked));
                    __builder3.AddAttribute(672, "CssClass", "option-type");
                    __builder3.AddAttribute(673, "Tooltip", Tip("Retrieve Performa Invoice"));
                    __builder3.AddAttribute(674, "ChildContent", (RenderFragment)(__builder4 =>
                    {
                        __builder4.OpenElement(675, "span");
                        __builder4.AddAttribute(676, Scope);
                        __builder4.AddContent(677, Translate("Proforma Invoice"));
                        __builder4.CloseElement();
                    }));
                    __builder3.AddComponentReferenceCapture(911, value => RetrievePerformaButton = (PosButton)value);
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(678, "\n\n                    \n                    ");

                    __builder3.OpenElement(679, "div");
                    __builder3.AddAttribute(680, "class", "option-type");
                    __builder3.AddAttribute(681, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowPriceCheckEvent));
                    __builder3.AddAttribute(682, "tooltip", Tip("Price Check"));
                    __builder3.AddAttribute(683, Scope);
                    __builder3.OpenElement(684, "span");
                    __builder3.AddAttribute(685, "style", "text-align: center;");
                    __builder3.AddAttribute(686, Scope);
                    __builder3.AddContent(687, Translate("Product Price Check"));
                    __builder3.CloseElement();
                    __builder3.CloseElement();
                    __builder3.AddMarkupContent(688, "\n\n                    ");

                    __builder3.OpenElement(689, "div");
                    __builder3.AddAttribute(690, "class", "option-type");
                    __builder3.AddAttribute(691, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowAddNewCustomer));
                    __builder3.AddAttribute(692, Scope);
                    __builder3.OpenElement(693, "span");
                    __builder3.AddAttribute(694, "style", "text-align: center;");
                    __builder3.AddAttribute(695, Scope);
                    __builder3.AddContent(696, Lookup("Add Customer"));
                    __builder3.CloseElement();
                    __builder3.CloseElement();

                    // The replacement-page option needs the "Return page" permission and both the
                    // AllowNavToReplacementFromBillPage and AllowReplacements policies.
                    if (Perms.ContainsKey("Return page"))
                    {
                        if (PolicyActive(Policies.AllowNavToReplacementFromBillPage))
                        {
                            if (PolicyActive(Policies.AllowReplacements))
                            {
                                __builder3.OpenElement(697, "div");
                                __builder3.AddAttribute(698, "class", "option-type");
                                __builder3.AddAttribute(699, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoToReplacementPage));
                                __builder3.AddAttribute(700, Scope);
                                __builder3.OpenElement(701, "span");
                                __builder3.AddAttribute(702, "style", "text-align: center;");
                                __builder3.AddAttribute(703, Scope);
                                __builder3.AddContent(704, Translate("Replacement Page"));
                                __builder3.CloseElement();
                                __builder3.CloseElement();
                            }
                        }
                    }
                    __builder3.CloseElement();
                    __builder3.CloseElement();
                }));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(705, "\n    ");
                __builder2.OpenComponent<DialogButtons>(706);
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
            __builder.AddMarkupContent(707, "\n\n");

            // Payment types dialog
            __builder.OpenComponent<SfDialog>(708);
            __builder.AddAttribute(709, "IsModal", true);
            __builder.AddAttribute(710, "Width", "400px");
            __builder.AddAttribute(711, "ShowCloseIcon", true);
            __builder.AddAttribute(712, "EnableRtl", !DictionaryService.IsEnglish);
            // Lists the profile's payment types; choosing one goes to OnPaymentTypeSelected.
            __builder.AddAttribute(713, "Visible", ShowPaymentDialog);
            __builder.AddAttribute(714, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => ShowPaymentDialog = value));
            __builder.AddAttribute(715, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<DialogTemplates>(716);
                __builder2.AddAttribute(717, "Header", (RenderFragment)(__builder3 =>
                {
                    __builder3.OpenElement(718, "div");
                    __builder3.AddAttribute(719, "class", "d-flex justify-content-between align-items-center");
                    __builder3.AddAttribute(720, Scope);
                    __builder3.AddContent(721, Lookup("PAYMENT"));
                    __builder3.AddMarkupContent(722, "\n                ");
                    __builder3.OpenComponent<Syncfusion.Blazor.Buttons.SfButton>(723);
                    // The header button opens the currency dialog directly, without choosing a
                    // payment type first.
                    __builder3.AddAttribute(724, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ShowCurrencies = true; }));
                    __builder3.AddAttribute(725, "ChildContent", (RenderFragment)(__builder4 =>
                    {
                        __builder4.AddContent(726, "Currency");
                    }));
                    __builder3.CloseComponent();
                    __builder3.CloseElement();
                }));
                __builder2.AddAttribute(727, "Content", (RenderFragment)(__builder3 =>
                {
                    __builder3.OpenElement(728, "div");
                    __builder3.AddAttribute(729, "class", "Payment-types-grid");
                    __builder3.AddAttribute(730, Scope);
                    foreach (var paymentType in posProfile.PosProfilePayments)
                    {
                        __builder3.OpenElement(731, "div");
                        __builder3.AddAttribute(732, "class", "payment-type");
                        __builder3.AddAttribute(733, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnPaymentTypeSelected(paymentType)));
                        __builder3.AddAttribute(734, Scope);
                        __builder3.AddContent(735, paymentType.PaymentTypeName);
                        __builder3.CloseElement();
                    }
                    __builder3.CloseElement();
                }));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(736, "\n    ");
                __builder2.OpenComponent<DialogButtons>(737);
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
            __builder.AddMarkupContent(738, "\n\n");

            // Error dialog
            __builder.OpenComponent<SfDialog>(739);
            __builder.AddAttribute(740, "Width", "500px");
            __builder.AddAttribute(741, "IsModal", true);
            __builder.AddAttribute(742, "ShowCloseIcon", true);
            __builder.AddAttribute(743, "EnableRtl", !DictionaryService.IsEnglish);
            // Shows the ErrorMessage set by SetError. Enter in the barcode input also closes this
            // dialog.
            __builder.AddAttribute(744, "Visible", ShowErrorDialog);
            __builder.AddAttribute(745, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => ShowErrorDialog = value));
            __builder.AddAttribute(746, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<DialogTemplates>(747);
                __builder2.AddAttribute(748, "Header", (RenderFragment)(__builder3 =>
                {
                    __builder3.AddContent(749, Lookup("Error"));
                }));
                __builder2.AddAttribute(750, "Content", (RenderFragment)(__builder3 =>
                {
                    __builder3.OpenComponent<WarningAlert>(751);
                    __builder3.AddAttribute(752, "Color", "#CC3300");
                    __builder3.AddAttribute(753, "Message", ErrorMessage);
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(754, "\n    ");
                __builder2.OpenComponent<DialogButtons>(755);
                __builder2.AddAttribute(756, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.OpenComponent<DialogButton>(757);
                    __builder3.AddAttribute(758, "CssClass", "default-button");
                    __builder3.AddAttribute(759, "IconCss", "fa-solid fa-check fa-solid-white");
                    __builder3.AddAttribute(760, "IsPrimary", true);
                    __builder3.AddAttribute(761, "Content", Translate("Ok"));
                    __builder3.AddAttribute(762, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ShowErrorDialog = false; }));
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
            __builder.AddMarkupContent(763, "\n\n");

            // Printer warning dialog
            __builder.OpenComponent<SfDialog>(764);
            __builder.AddAttribute(765, "IsModal", true);
            __builder.AddAttribute(766, "Width", "500px");
            __builder.AddAttribute(767, "ShowCloseIcon", true);
            __builder.AddAttribute(768, "AllowDragging", true);
            __builder.AddAttribute(769, "EnableRtl", !DictionaryService.IsEnglish);
            // Opened when Print returns false after an invoice is paid. Enter in the barcode input
            // also closes it.
            __builder.AddAttribute(770, "Visible", ShowPrinterDialogBox);
            __builder.AddAttribute(771, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => ShowPrinterDialogBox = value));
            __builder.AddAttribute(772, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<DialogTemplates>(773);
                __builder2.AddAttribute(774, "Header", (RenderFragment)(__builder3 =>
                {
                    __builder3.AddContent(775, Lookup("Warning"));
                }));
                __builder2.AddAttribute(776, "Content", (RenderFragment)(__builder3 =>
                {
                    __builder3.OpenComponent<WarningAlert>(777);
                    __builder3.AddAttribute(778, "Message", Lookup("The Printer is Currently Offline!"));
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(779, "\n    ");
                __builder2.OpenComponent<DialogButtons>(780);
                __builder2.AddAttribute(781, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.OpenComponent<DialogButton>(782);
                    __builder3.AddAttribute(783, "CssClass", "default-button");
                    __builder3.AddAttribute(784, "IconCss", "fa-solid fa-check fa-solid-white");
                    __builder3.AddAttribute(785, "IsPrimary", true);
                    __builder3.AddAttribute(786, "Content", Translate("Ok"));
                    __builder3.AddAttribute(787, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ShowPrinterDialogBox = false; }));
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();

            // PaymentDialogue gets the live totals and the invoice. Its ConfirmPayment passes a
            // completed payment line into ConfirmPayment above, and it can replace PosInvoice
            // through PosInvoiceChanged.
            __builder.OpenComponent<PaymentDialogue>(788);
            __builder.AddAttribute(789, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, args => ExecuteDialogShortcut(args, "Pay")));
            __builder.AddAttribute(790, "Total", Total);
            __builder.AddAttribute(791, "TotalPayments", TotalPayments);
            __builder.AddAttribute(792, "Balance", Balance);
            __builder.AddAttribute(793, "CompanyInfo", CompanyInfo);
            __builder.AddAttribute(794, "posProfile", posProfile);
            __builder.AddAttribute(795, "ConfirmPayment", EventCallback.Factory.Create<InvoicePaymentView>(this, ConfirmPayment));
            __builder.AddAttribute(796, "posShortcuts", posShortcuts);
            __builder.AddAttribute(797, "Currencies", Currencies);
            __builder.AddAttribute(798, "Visible", ShowNewPaymentDialogue);
            __builder.AddAttribute(799, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => ShowNewPaymentDialogue = value));
            __builder.AddAttribute(800, "PosInvoice", PosInvoice);
            __builder.AddAttribute(801, "PosInvoiceChanged", EventCallback.Factory.Create<InvoiceHeaderViewModel>(this, value => PosInvoice = value));
            __builder.CloseComponent();
            __builder.AddMarkupContent(802, "\n\n");

            // Confirmed discounts come back through HandleDiscountConfirmation.
            __builder.OpenComponent<DiscountModal>(803);
            __builder.AddAttribute(804, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, args => ExecuteDialogShortcut(args, "Discount")));
            __builder.AddAttribute(805, "Error", EventCallback.Factory.Create<string>(this, SetError));
            __builder.AddAttribute(806, "Invoice", PosInvoice);
            __builder.AddAttribute(807, "OnDisocuntConfirmed", EventCallback.Factory.Create<InvoiceDiscountView>(this, HandleDiscountConfirmation));
            __builder.AddAttribute(808, "ShowDiscountModal", ShowDiscountModal);
            __builder.AddAttribute(809, "ShowDiscountModalChanged", EventCallback.Factory.Create<bool>(this, value => ShowDiscountModal = value));
            __builder.CloseComponent();
            __builder.AddMarkupContent(810, "\n\n");

            __builder.OpenComponent<Components.Keyboard>(811);
            __builder.AddAttribute(812, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, args => ExecuteDialogShortcut(args, "Keyboard")));
            __builder.AddAttribute(813, "Visible", ShowKeyboard);
            __builder.AddAttribute(814, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => ShowKeyboard = value));
            // The keyboard edits BarcodeLine two-way through Value and ValueChanged, so its text
            // is what EnterClicked reads next.
            __builder.AddAttribute(815, "Value", BarcodeLine);
            __builder.AddAttribute(816, "ValueChanged", EventCallback.Factory.Create<string>(this, value => BarcodeLine = value));
            __builder.CloseComponent();
            __builder.AddMarkupContent(817, "\n\n");

            // The hold and proforma retrieval modals pass the chosen invoice to HandleEditClicked
            // and HandleEditPerformaClicked, and both receive TempAuth.
            __builder.OpenComponent<HoldRetrivalModal>(818);
            __builder.AddAttribute(819, "InvoiceChosen", EventCallback.Factory.Create<InvoiceHeaderViewModel>(this, HandleEditClicked));
            __builder.AddAttribute(820, "UserAuth", TempAuth);
            __builder.AddAttribute(821, "SetError", EventCallback.Factory.Create<string>(this, SetError));
            __builder.AddAttribute(822, "ShowRetrievalModal", ShowHoldedInvoices);
            __builder.AddAttribute(823, "ShowRetrievalModalChanged", EventCallback.Factory.Create<bool>(this, value => ShowHoldedInvoices = value));
            __builder.CloseComponent();
            __builder.AddMarkupContent(824, "\n\n");

            __builder.OpenComponent<PerformaRetrivalModal>(825);
            __builder.AddAttribute(826, "InvoiceChosen", EventCallback.Factory.Create<InvoiceHeaderViewModel>(this, HandleEditPerformaClicked));
            __builder.AddAttribute(827, "UserAuth", TempAuth);
            __builder.AddAttribute(828, "SetError", EventCallback.Factory.Create<string>(this, SetError));
            __builder.AddAttribute(829, "ShowRetrievalModal", ShowIssuedPerformaInvoices);
            __builder.AddAttribute(830, "ShowRetrievalModalChanged", EventCallback.Factory.Create<bool>(this, value => ShowIssuedPerformaInvoices = value));
            __builder.CloseComponent();
            __builder.AddMarkupContent(831, "\n\n");

            // Receives the current invoice id and the credit-note barcode read in
            // OnParametersSetAsync. Choosing a returned payment calls ReplaceClicked, and its
            // GoToReplacementPage callback runs CreateCreditNote.
            __builder.OpenComponent<ReplacementtRetrivalModal>(832);
            __builder.AddAttribute(833, "posProfile", posProfile);
            __builder.AddAttribute(834, "Perms", Perms);
            __builder.AddAttribute(835, "GoToReplacementPage", EventCallback.Factory.Create(this, CreateCreditNote));
            __builder.AddAttribute(836, "InvoiceChosen", EventCallback.Factory.Create<InvoicereturnedpaymentView>(this, ReplaceClicked));
            __builder.AddAttribute(837, "HeaderId", PosInvoice.Id);
            __builder.AddAttribute(838, "UserAuth", TempAuth);
            __builder.AddAttribute(839, "ShowRetrievalModal", ShowReplacementInvoices);
            __builder.AddAttribute(840, "ShowRetrievalModalChanged", EventCallback.Factory.Create<bool>(this, value => ShowReplacementInvoices = value));
            __builder.AddAttribute(841, "ExsisitingCreditNoteBarcode", CreditNoteBarcode);
            __builder.AddAttribute(842, "ExsisitingCreditNoteBarcodeChanged", EventCallback.Factory.Create<string>(this, value => CreditNoteBarcode = value));
            __builder.CloseComponent();
            __builder.AddMarkupContent(843, "\n\n");

            // Route is ProductAuthDialog, which EnterClicked sets to 1 for a quantity over the
            // limit. Confirmed re-enters AddProduct with the approving user; Update and
            // CancelChange go to UpdateDetails and CancelDetails.
            __builder.OpenComponent<QuantityValidation>(844);
            __builder.AddAttribute(845, "Confirmed", EventCallback.Factory.Create<userAuth>(this, AddProduct));
            __builder.AddAttribute(846, "Update", EventCallback.Factory.Create<userAuth>(this, UpdateDetails));
            __builder.AddAttribute(847, "CancelChange", EventCallback.Factory.Create<userAuth>(this, CancelDetails));
            __builder.AddAttribute(848, "Route", ProductAuthDialog);
            __builder.AddAttribute(849, "ShowAuthDialog", ShowProductAuthDialog);
            __builder.AddAttribute(850, "ShowAuthDialogChanged", EventCallback.Factory.Create<bool>(this, value => ShowProductAuthDialog = value));
            __builder.CloseComponent();
            __builder.AddMarkupContent(851, "\n\n");

            // A second language control, outside the options dialog, wired to the same
            // HandleLanguageChange.
            __builder.OpenComponent<LanguageChecker>(852);
            __builder.AddAttribute(853, "IsChecked", !DictionaryService.IsEnglish);
            __builder.AddAttribute(854, "Change", EventCallback.Factory.Create(this, HandleLanguageChange));
            __builder.CloseComponent();
            __builder.AddMarkupContent(855, "\n\n");

            __builder.OpenComponent<CalculatorV2>(856);
            __builder.AddAttribute(857, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, args => ExecuteDialogShortcut(args, "Calculator")));
            __builder.AddAttribute(858, "Visible", ShowCalculatorDialog);
            __builder.AddAttribute(859, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => ShowCalculatorDialog = value));
            __builder.CloseComponent();
            __builder.AddMarkupContent(860, "\n\n");

            // AddPayment hands redeemed points to RedeemPoints. ChosenFromOptions mirrors
            // AddNewCustomerOnly, and CustomerErrorMessage carries the not-found text set in
            // EnterClicked.
            __builder.OpenComponent<CustomerModal>(861);
            __builder.AddAttribute(862, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, args => ExecuteDialogShortcut(args, "Price Check")));
            __builder.AddAttribute(863, "Error", EventCallback.Factory.Create<string>(this, SetError));
            __builder.AddAttribute(864, "posProfile", posProfile);
            __builder.AddAttribute(865, "AddPayment", EventCallback.Factory.Create<RedeemPointsView>(this, RedeemPoints));
            __builder.AddAttribute(866, "Visible", ShowCustomerDialogBox);
            __builder.AddAttribute(867, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => ShowCustomerDialogBox = value));
            __builder.AddAttribute(868, "ChosenFromOptions", AddNewCustomerOnly);
            __builder.AddAttribute(869, "ChosenFromOptionsChanged", EventCallback.Factory.Create<bool>(this, value => AddNewCustomerOnly = value));
            __builder.AddAttribute(870, "CustomerErrorMessage", CustomerErrorMessage);
            __builder.AddAttribute(871, "CustomerErrorMessageChanged", EventCallback.Factory.Create<string>(this, value => CustomerErrorMessage = value));
            __builder.AddAttribute(872, "PosInvoice", PosInvoice);
            __builder.AddAttribute(873, "PosInvoiceChanged", EventCallback.Factory.Create<InvoiceHeaderViewModel>(this, value => PosInvoice = value));
            __builder.AddAttribute(874, "ActiveCustomer", ActiveCustomer);
            __builder.AddAttribute(875, "ActiveCustomerChanged", EventCallback.Factory.Create<PosCustomerView>(this, value => ActiveCustomer = value));
            __builder.CloseComponent();
            __builder.AddMarkupContent(876, "\n\n");

            __builder.OpenComponent<InvoiceComments>(877);
            __builder.AddAttribute(878, "Visibility", ShowCommentsDialog);
            __builder.AddAttribute(879, "VisibilityChanged", EventCallback.Factory.Create<bool>(this, value => ShowCommentsDialog = value));
            __builder.AddAttribute(880, "InvoiceHeader", PosInvoice);
            __builder.AddAttribute(881, "InvoiceHeaderChanged", EventCallback.Factory.Create<InvoiceHeaderViewModel>(this, value => PosInvoice = value));
            __builder.CloseComponent();
            __builder.AddMarkupContent(882, "\n\n");

            __builder.OpenComponent<Components.PriceCheck>(883);
            __builder.AddAttribute(884, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, args => ExecuteDialogShortcut(args, "Price Check")));
            __builder.AddAttribute(885, "CompanyInfo", CompanyInfo);
            __builder.AddAttribute(886, "posProfile", posProfile);
            __builder.AddAttribute(887, "Visible", ShowPriceCheckDialog);
            __builder.AddAttribute(888, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => ShowPriceCheckDialog = value));
            __builder.CloseComponent();
            __builder.AddMarkupContent(889, "\n\n");

            // Driven by ShowSpinnerDialogBox, which the payment paths turn on while saving and
            // printing and always turn off at the end.
            __builder.OpenComponent<PosSpinnerDialogBox>(890);
            __builder.AddAttribute(891, "Message", Lookup("Printing Invoice..."));
            __builder.AddAttribute(892, "ShowSpinner", ShowSpinnerDialogBox);
            __builder.CloseComponent();
            __builder.AddMarkupContent(893, "\n\n");

            // OnSave adds the edited service product through AddProductToDetails, finishing the
            // path that AddProduct left open for price-changeable services.
            __builder.OpenComponent<ServicePriceChange>(894);
            __builder.AddAttribute(895, "OnSave", EventCallback.Factory.Create<ProductView>(this, AddProductToDetails));
            __builder.AddAttribute(896, "Visibility", ShowpriceChangeDialog);
            __builder.AddAttribute(897, "VisibilityChanged", EventCallback.Factory.Create<bool>(this, value => ShowpriceChangeDialog = value));
            __builder.AddAttribute(898, "Product", SelectedProduct);
            __builder.AddAttribute(899, "ProductChanged", EventCallback.Factory.Create<ProductView>(this, value => SelectedProduct = value));
            __builder.CloseComponent();
            __builder.AddMarkupContent(900, "\n\n");

            // Custom services entered in this dialog are added through AddCustomServiceToDetails.
            __builder.OpenComponent<CustomServiceDialog>(901);
            __builder.AddAttribute(902, "OnSave", EventCallback.Factory.Create<ProductView>(this, AddCustomServiceToDetails));
            __builder.AddAttribute(903, "Visibility", ShowCustomServiceDialog);
            __builder.AddAttribute(904, "VisibilityChanged", EventCallback.Factory.Create<bool>(this, value => ShowCustomServiceDialog = value));
            __builder.CloseComponent();
            __builder.AddMarkupContent(905, "\n\n");

            __builder.OpenElement(906, "style");
            __builder.AddAttribute(907, Scope);
            __builder.AddMarkupContent(908, "\n    .e-dialog .e-footer-content {\n        padding: 8px !important;\n    }\n\n    .e-dlg-header, .e-dlg-header * {\n        font-size: 1.8rem;\n    }\n\n    input.e-input, .e-input-group input.e-input, .e-input-group input, .e-input-group.e-control-wrapper input.e-input {\n        padding-left: 8px;\n        text-indent: 0;\n        padding-right: 8px;\n    }\n\n    .rotate-button {\n        transform: rotate(180deg);\n    }\n\n    .button {\n        direction: ");
            // The .button direction comes from DictionaryService.dir, so the function buttons
            // follow the chosen language's writing direction.
            __builder.AddContent(909, DictionaryService.dir);
            __builder.AddMarkupContent(910, ";\n    }\n\n");
            __builder.CloseElement();
        }
    }
}
