/*
 * Runs a point-of-sale screen for pro forma invoices. Typed or scanned barcodes become invoice
 * lines, and an issue step collects customer, address and delivery-slot details before the invoice
 * is marked issued and printed. OnInitializedAsync lets the user in only with an active session
 * and the "Pro Forma Page" permission, then loads the latest pro forma and the profile, company
 * and shortcut data. Enter goes through EnterClicked and AddProduct. Issue opens a three-step
 * dialog, driven by ShowCustomerDetailsSecondStep and ShowCustomerDetailsThirdStep, that ends in
 * HandleFinalClicked. BuildRenderTree redraws the page and its dialogs from these flags and the
 * shared PosInvoice on every render.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using PointOfSale.Client.Components;
using PointOfSale.Client.Enums;
using PointOfSale.Client.Services;
using PointOfSale.Shared.ViewModels;
using Syncfusion.Blazor.Calendars;
using Syncfusion.Blazor.Cards;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using DictionaryExtension = PointOfSale.Client.Helpers.DictionaryExtension;
namespace PointOfSale.Client.Pages
{
    /// <summary>
    /// [Authorize] requires an authenticated user before the page can be reached. The session and
    /// "Pro Forma Page" permission checks in OnInitializedAsync then narrow access further. The
    /// route takes no parameters, so each visit opens on the invoice GetRecentPerformaInvoice
    /// returns, or on the PosInvoice already held when that call fails.
    /// </summary>
    [Authorize]
    [Layout(typeof(PointOfSale.Shared.Layout))]
    [Route("/ProFormaPage")]
    public class ProFormaPage : CommonPOSFunctions
    {
        /// <summary>
        /// This value is added as a valueless attribute to every element this page renders,
        /// including its style block. It is also written out literally inside each AddMarkupContent
        /// string. Those strings repeat the text rather than reading this constant. Changing the
        /// scope therefore means changing both the constant and every markup literal, or scoped
        /// rules stop matching part of the page.
        /// </summary>
        private const string CssScope = "b-5mg2kcmdqs";

        /// <summary>
        /// Queried only by GetAvailableReservationSlotsAsync, once per candidate window, to count
        /// the deliveries already booked in that window.
        /// </summary>
        [Inject]
        public PointOfSale.Client.Services.TimeSlotService timeSlotService { get; set; }

        /// <summary>
        /// These are the drop-down choices for the delivery step. Each Value must keep the fixed
        /// layout "hh:mm tt - hh:mm tt". GetAvailableReservationSlotsAsync reads characters 0-7 as
        /// the start and 11-18 as the end, so "05:00 AM - 12:00 PM" yields 05:00 AM and 12:00 PM. A
        /// value with different spacing or a one-digit hour would shift those offsets and break the
        /// parse.
        /// </summary>
        List<PartsOfTheDay> PartsOfTheDayList = new List<PartsOfTheDay>()
            {
                new PartsOfTheDay(){ Text = "Morning" , Value = "05:00 AM - 12:00 PM" } , new PartsOfTheDay(){ Text = "Afternoon" , Value = "12:00 PM - 05:00 PM" } ,
                new PartsOfTheDay(){ Text = "Evening" , Value = "05:00 PM - 09:00 PM" } ,new PartsOfTheDay(){ Text = "Night" , Value = "06:00 PM - 04:00 AM" }
            };
        /// <summary>
        /// Holds the chosen Value string, not the Text label. Empty means no part of the day is
        /// chosen, and HandleFinalClicked rejects that when delivery is enabled.
        /// </summary>
        private string _selectedPartOfTheday = string.Empty;

        public string selectedPartOfTheday
        {
            get { return _selectedPartOfTheday; }
            // Assigning the same value does nothing. A new non-empty value starts the slot search
            // without awaiting it, so the setter returns at once and OnOptionSelected re-renders
            // when the list arrives. Setting the value to empty leaves availableSlots as it was.
            set
            {
                if (_selectedPartOfTheday != value)
                {
                    _selectedPartOfTheday = value;
                    if (!string.IsNullOrEmpty(value))
                    {
                        OnOptionSelected();
                    }
                }
            }
        }

        /// <summary>
        /// Copied from posProfile.EnableDelivery during initialization. It decides whether the
        /// dialog shows the pickup warning and which footer button step one gets. It also sets the
        /// default IsDelivered flag for a new form and decides whether a part of the day and a slot
        /// are required before issuing.
        /// </summary>
        public bool DeliveryEnabled { get; set; } = true;
        /// <summary>
        /// Shown in red at the top of the customer dialog. Validation handlers set it, and
        /// HandleIssueClicked clears it each time the dialog opens, so an old message does not
        /// carry over.
        /// </summary>
        public string CustomerDetailsError { get; set; } = string.Empty;
        /// <summary>
        /// Holds either "Next" or "Done". It is used as a key into ChosenDictionary for the footer
        /// button label, so any new value needs a matching entry there.
        /// </summary>
        public string CustomerDetailsButtons { get; set; } = string.Empty;
        /// <summary>
        /// Two-letter country code bound to the main phone drop-down, whose Value field is
        /// TwoLetterCode. ValidatePersonalInfo requires it and uses it to check the phone number,
        /// and HandleNextClicked uses it to format the number. It is reset to "BH" at startup and
        /// whenever a fresh delivery form is created.
        /// </summary>
        public string SelectedCountry { get; set; } = "BH";

        /// <summary>
        /// Country for the alternate phone. ValidatePersonalInfo requires it only when an alternate
        /// phone is entered, and never checks the alternate number against it.
        /// </summary>
        public string SelectedCountry2 { get; set; } = "BH";

        /// <summary>
        /// Starts at tomorrow to match the date picker's Min, so the first slot search covers the
        /// earliest allowed day.
        /// </summary>
        private DateTime _SelectedDay = DateTime.Today.AddDays(1);

        public DateTime SelectedDay
        {
            get { return _SelectedDay; }
            // A changed date reruns the slot search, again without awaiting it. OnOptionSelected
            // does nothing until a part of the day has been picked.
            set
            {
                if (_SelectedDay != value)
                {
                    _SelectedDay = value;
                    OnOptionSelected();
                }
            }
        }
        /// <summary>
        /// These three flags define the dialog state. With the dialog open and neither step flag
        /// set, step one (personal info) shows; Second shows the address grid; Third shows the slot
        /// picker. The handlers in this class keep at most one step flag set at a time.
        /// BuildRenderTree reads the flags for the back button, the step indicator, grid visibility
        /// and the footer button.
        /// </summary>
        public bool ShowCustomerDetailsDialog { get; set; }
        public bool ShowCustomerDetailsSecondStep { get; set; }
        public bool ShowCustomerDetailsThirdStep { get; set; }
        /// <summary>
        /// Form model for the customer dialog, bound field by field to its text boxes. Its
        /// InvoiceHeaderId records which invoice the form was filled for. HandleIssueClicked keeps
        /// the typed values only while that id still matches PosInvoice.Id.
        /// </summary>
        public InvoiceDeliveryDetailView NewDeliveryLine { get; set; } = new InvoiceDeliveryDetailView();
        /// <summary>
        /// AssignTimeSlot sets this when a slot card is clicked, and only EnterClicked's
        /// new-invoice reset clears it. HandleFinalClicked requires it when delivery is enabled.
        /// </summary>
        public bool DeliveryDateSelected { get; set; } = false;

        /// <summary>
        /// Result of the latest slot search. It is null until a search completes, and the slot grid
        /// is drawn only when it is non-null. Each search replaces the whole list.
        /// </summary>
        public List<ReservationSlot> availableSlots { get; set; }


        /// <summary>
        /// The permission gate runs before any profile data is loaded. Returning early there skips
        /// every load below while the page navigates away.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Connectivity monitoring and the JS navigation check start before the permission
            // gate, so they run even for a user who is then sent home.
            _ConnectivityHelper.StartMonitoringConnectionState();
            // Hands JavaScript a reference to this component. The script reports back through
            // NavigationCheckResult, which exits to the root when the answer is false.
            await jSRuntime.InvokeVoidAsync("checkNavigation", DotNetObjectReference.Create(this));
            try
            {
                var isUserSessionValid = await PosShiftService.CheckUserHasActiveSession();
                Perms = await PosPermissionService.GetUserPermissions();

                // An inactive session or a missing "Pro Forma Page" entry in Perms sends the user
                // to the root with a client-side navigation (no forced reload). The return skips
                // everything below, including the profile loads.
                if (!isUserSessionValid || !Perms.ContainsKey("Pro Forma Page"))
                {
                    NavigationManager.NavigateTo("/", false ,false);
                    return;
                }

                PosInvoice.InvoiceDeliveryDetail = new List<InvoiceDeliveryDetailView>();
                // Replaces PosInvoice with the most recent pro forma from the service. If this
                // call throws, the catch below keeps the invoice already held.
                PosInvoice = await PosInvoiceService.GetRecentPerformaInvoice();
                // Puts the cursor in the barcode input, which BuildRenderTree gives the id
                // "Barcode-line".
                await jSRuntime.InvokeVoidAsync("Focus", "Barcode-line");

            }
            catch (Exception)
            {
                // No pending pro-forma is refused too and the page opens empty; a session or
                // permission check that fails sends the user home like a failed check.
                if (!Perms.ContainsKey("Pro Forma Page"))
                {
                    NavigationManager.NavigateTo("/", false ,false);
                    return;
                }
            }
            // These loads sit after the try, so they also run when the invoice lookup failed but
            // the permission was present. Exceptions raised here are not caught in this method.
            Currencies = await PosProfileService.GetCurrencies();
            posProfile = await PosProfileService.GetProfile();
            CompanyInfo = await CompanyService.GetCompanyInfo();
            // The tax rate is copied once from the company settings and is not refreshed until the
            // page initializes again.
            TaxPercentage = CompanyInfo.SalesTaxPercentage;
            posShortcuts.AddRange(await posShortcutsService.GetShortcuts());
            // Maps each command name to its tooltip text: the key in upper case, prefixed by the
            // text that assignments holds for the item's (Alt, Ctrl, Shift) combination. For
            // example, key "f4" with a combination whose entry is X becomes "X + F4"; with no
            // entry it stays "F4". ToDictionary throws on a repeated CommandName, so command names
            // must be unique.
            ShortcutsDictionary = posShortcuts.ToDictionary(item => item.CommandName, item =>
            {
                var innerText = item.KeyboardKey.ToUpper();

                if (assignments.TryGetValue((item.AltPressed, item.CtrlPressed, item.ShiftPressed), out string? keyString))
                {
                    innerText = keyString + " + " + innerText;
                }

                return innerText;
            });
            // LastActivity is written before the timer is created because the timer's due time is
            // zero. Its first CheckIdle call fires immediately, then every two hours.
            await sessionStorage.SetItemAsync("LastActivity", DateTime.Now);
            _timer = new Timer(CheckIdle,null, TimeSpan.Zero, TimeSpan.FromHours(2));
            SelectedCountry = "BH";
            SelectedCountry2 = "BH";
            // Delivery availability is read from the profile once, here; the dialog reads
            // DeliveryEnabled from then on.
            DeliveryEnabled = posProfile.EnableDelivery;
            await _SignalrConnectionHelper.ActivateSession();
            // Index is set to the number of entries in _HelperMethods.Invoices. EnterClicked
            // repeats this whenever it starts a new invoice.
            Index = _HelperMethods.Invoices.Count;
            // Subscribes HandleLocationChanged to every later navigation event of the app.
            NavigationManager.LocationChanged += HandleLocationChanged;
        }
        /// <summary>
        /// Focuses the barcode input once after the first render, using the element reference
        /// captured in BuildRenderTree. The JS call is not awaited, so hasFocus becomes true
        /// straight away. The catch only sees errors raised while the call is being started.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender && !hasFocus)
            {
                try
                {
                    jSRuntime.InvokeVoidAsync("focusElement", BarcodeLineElement);
                    hasFocus = true;
                }
                catch (Exception ex)
                {
                    SetError(ex.Message);
                }
            }

        }

        /// <summary>
        /// Target of QuantityValidation's Update callback. It sends the selected line's change,
        /// with the authorizing user and the page name, to the service. It then clears the
        /// selection, which makes the barcode input the highlighted field again.
        /// </summary>
        public async Task UpdateDetails(userAuth? userAuth = null)
        {
            await PosInvoiceService.UpdateDetail(SelectedLine, userAuth, "Pro Forma Page");
            LineIsSelected = false;
            SelectedLine = null;
        }

        /// <summary>
        /// Printing a still-pending pro forma requires the active
        /// AllowPrintingOfInvoicesBeforePayment policy; without it the user gets an error. An
        /// invoice with no barcode is skipped without a message. When PrintPerformaInvoice returns
        /// false, the spinner is hidden and the printer-offline dialog opens.
        /// </summary>
        public async Task Print()
        {
            if (PosInvoice.StatusId == InvoiceStatuses.PerformaPending)
            {
                if (!posProfile.PosProfilePolicies.Any(policy => policy.PolicyId == Policies.AllowPrintingOfInvoicesBeforePayment && policy.IsActive) )
                {
                    SetError(DictionaryService.ChosenDictionary["Printing of the invoice is not possible until it has been issued."]);
                    return;
                }
            }
            if (!string.IsNullOrEmpty(PosInvoice.Barcode))
            {
                ShowSpinnerDialogBox = true;
                var printed = await PrintPerformaInvoice(PosInvoice);
                ShowSpinnerDialogBox = false;
                if (!printed)
                {
                    ShowPrinterDialogBox = true;
                }
            }
        }
        /// <summary>
        /// Clicking the barcode input leaves any selected line through the base class's
        /// UnFocusFromLine. Errors go to the error dialog.
        /// </summary>
        public async Task BarcodeLineClicked()
        {
            try
            {
                await UnFocusFromLine();
            }
            catch (Exception ex)
            {
                SetError(ex.Message);
            }
        }

        /// <summary>
        /// Only Enter and NumpadEnter act. When the error or printer dialog is open, the key closes
        /// both and stops there, so the Enter that dismisses a message does not also submit the
        /// barcode.
        /// </summary>
        public async Task keyboardEnterClicked(KeyboardEventArgs e)
        {
            if (e.Code == "Enter" || e.Code == "NumpadEnter")
            {
                if (ShowErrorDialog || ShowPrinterDialogBox)
                {
                    ShowErrorDialog = false;
                    ShowPrinterDialogBox = false;
                    return;
                }
                await EnterClicked();
            }
        }
        
        /// <summary>
        /// Handles both the Enter key and the Enter button. If the current invoice is no longer
        /// pending, for example after HandleFinalClicked issued it, a new pending invoice and a
        /// fresh delivery form are created first. Then the method either leaves line editing, or
        /// turns BarcodeLine into a quantity and a product. Above the profile's maximum quantity
        /// the authorization dialog opens; otherwise AddProduct runs. Every failure ends in
        /// SetError.
        /// </summary>
        public async Task EnterClicked()
        {
            if (PosInvoice.StatusId != InvoiceStatuses.PerformaPending)
            {
                // The new invoice is created on the client with status PerformaPending. The
                // delivery form is tied to its Id, so HandleIssueClicked keeps what is typed while
                // this invoice lasts.
                PosInvoice = new InvoiceHeaderViewModel();
                PosInvoice.StatusId = InvoiceStatuses.PerformaPending;
                Index = _HelperMethods.Invoices.Count;
                PosInvoice.InvoiceDeliveryDetail = new List<InvoiceDeliveryDetailView>();
                NewDeliveryLine = new InvoiceDeliveryDetailView();
                NewDeliveryLine.InvoiceHeaderId = PosInvoice.Id;
                ShowCustomerDetailsSecondStep = false;
                ShowCustomerDetailsThirdStep = false;
                DeliveryDateSelected = false;
                CustomerDetailsButtons = "Next";
                SelectedCountry2 = "BH";
                SelectedCountry = "BH";
            }

            try
            {
                // While a line is selected, Enter finishes editing that line instead of reading
                // the barcode.
                if (LineIsSelected)
                {
                    await UnFocusFromLine();
                }
                else
                {
                    if (string.IsNullOrEmpty(BarcodeLine))
                    {
                        throw new Exception(DictionaryService.ChosenDictionary["The barcode field requires your attention. Kindly provide the necessary information"]);
                    }

                    var Count = 1;
                    // A leading "N*" sets the quantity. "3*12345" gives Count 3 and barcode
                    // "12345". "0*12345" and "x*12345" fail the check and are looked up whole with
                    // Count 1. "2*3*4" gives Count 2 and barcode "4", because only the first and
                    // last pieces are used.
                    if (BarcodeLine.Contains('*') && int.TryParse(BarcodeLine.Split('*').First(), out var itemCount) && itemCount >= 1)
                    {
                        Count = itemCount;
                        BarcodeLine = BarcodeLine.Split('*').Last();
                    }
                    // Quantity is stored on the page before either branch, so AddProduct sees it
                    // whether it runs now or after authorization.
                    Quantity = Count;

                    // A MaximumQtyPermissible of 0 means no limit. With a limit of 10, "12*123"
                    // opens the quantity dialog with route 1 instead of adding the line, and
                    // BarcodeLine keeps "123" meanwhile. That dialog's Confirmed callback then
                    // calls AddProduct with the authorizing user.
                    if (posProfile.MaximumQtyPermissible != 0 && Count > posProfile.MaximumQtyPermissible)
                    {
                        ShowProductAuthDialog = true;
                        ProductAuthDialog = 1;
                    }
                    else
                    {
                        await AddProduct();
                    }
                }
            }
            catch (Exception ex)
            {
                SetError(ex.Message);
            }
            // Runs after success and after a caught error alike, keeping the newest row of the
            // "lines" container in view.
            await jSRuntime.InvokeVoidAsync("scrollContainerToBottom", "lines");
        }
        /// <summary>
        /// Looks up BarcodeLine and adds the product, either directly or after the service price
        /// dialog. EnterClicked calls it with no user; QuantityValidation calls it with the
        /// authorizing user. A missing or disabled product raises an error, which HandleException
        /// handles.
        /// </summary>
        public async Task AddProduct(userAuth? userAuth = null)
        {
            try
            {
                await CheckPermission(userAuth, "Quantity Supervision");
                // The authorizing user is remembered in TempAuth, which BuildRenderTree passes to
                // the hold retrieval modal.
                TempAuth = userAuth;

                var product = await posProductService.GetProduct(BarcodeLine);
                if (product is null)
                    throw new Exception(DictionaryService.ChosenDictionary["Product was not found"]);
                if (product is not null && product.IsDisabled)
                    throw new Exception(DictionaryService.ChosenDictionary.GetValueOrDefault("Product is Deactivated! it is Not Meant to be Sold"));
                // When the AllowChangingPriceofService policy is active, service and
                // custom-service products go to the price change dialog. The product is parked in
                // SelectedProduct and the input is cleared. The dialog's OnSave then calls
                // AddProductToDetails with the edited product. All other products are added
                // immediately.
                if ((product?.ProductTypeId == ProductTypes.Service || product?.ProductTypeId == ProductTypes.CustomService) && posProfile is not null && posProfile.PosProfilePolicies.Any(policy => policy.PolicyId == Policies.AllowChangingPriceofService && policy.IsActive))
                {
                    SelectedProduct = product;
                    BarcodeLine = string.Empty;
                    ShowpriceChangeDialog = true;
                    return;
                }
                await AddProductToDetails(product);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }
        /// <summary>
        /// Bound to the Cancel PosButton, which passes in the authorizing user. An invoice with Id
        /// 0 is ignored, and only a pending pro forma may be cancelled. On success the page
        /// switches to a blank invoice and closes the customer dialog. Any failure goes to
        /// SetError.
        /// </summary>
        public async Task Cancel(userAuth userAuth)
        {

            try
            {
                if (PosInvoice.Id == 0) return;
                if (PosInvoice.StatusId != InvoiceStatuses.PerformaPending)
                {
                    throw new Exception(DictionaryService.ChosenDictionary["Invoice has been issued"]);
                }
                // The status is set to Cancelled before the call, so the invoice sent to
                // CancelInvoice already carries it. The inner catch restores PerformaPending and
                // rethrows.
                PosInvoice.StatusId = InvoiceStatuses.Cancelled;
                InvoiceHeaderViewModel updatedInvoice;
                try
                {
                    updatedInvoice = await PosInvoiceService.CancelInvoice(PosInvoice, userAuth);
                }
                catch
                {
                    // Not cancelled: the invoice stays open.
                    PosInvoice.StatusId = InvoiceStatuses.PerformaPending;
                    throw;
                }
                // The returned barcode is copied onto the cancelled invoice object before the page
                // switches to a new, empty InvoiceHeaderViewModel.
                PosInvoice.Barcode = updatedInvoice.Barcode;
                PosInvoice = new InvoiceHeaderViewModel();
                ShowCustomerDetailsDialog = false;
            }
            catch (Exception ex)
            {
                SetError(ex.Message);
            }
        }

        /// <summary>
        /// Opens the customer dialog for the current pending pro forma. Invoices that are not
        /// pending are ignored, and an invoice with no lines is refused with an error. The delivery
        /// form is rebuilt only when it belongs to another invoice, so closing and reopening the
        /// dialog for the same invoice keeps what was typed.
        /// </summary>
        public void HandleIssueClicked()
        {
            try
            {
                if (PosInvoice.StatusId != InvoiceStatuses.PerformaPending) return;

                if(PosInvoice.InvoiceDetails.Count == 0)
                {
                    throw new Exception(DictionaryService.ChosenDictionary["No PerForma Invoice Details Have Been Entered"]);
                }

                if (NewDeliveryLine.InvoiceHeaderId != PosInvoice.Id)
                {
                    NewDeliveryLine = new InvoiceDeliveryDetailView();
                    NewDeliveryLine.InvoiceHeaderId = PosInvoice.Id;
                    // With delivery disabled, a new form starts with IsDelivered set, matching the
                    // dialog's warning that the customer must pick up.
                    NewDeliveryLine.IsDelivered = !DeliveryEnabled;
                    ShowCustomerDetailsSecondStep = false;
                    CustomerDetailsButtons = "Next";
                    SelectedCountry2 = "BH";
                    SelectedCountry = "BH";
                    ShowCustomerDetailsSecondStep = false;
                    ShowCustomerDetailsThirdStep = false;
                }
                CustomerDetailsError = string.Empty;
                ShowCustomerDetailsDialog = true;
                
            }
            catch(Exception ex)
            {
                SetError(ex.Message);
            }
        }

        /// <summary>
        /// Checks step one. Name, phone and main country must be filled; an alternate phone also
        /// needs a second country; and the main phone must pass countryService's check for the
        /// chosen country. On failure it writes the translated message to CustomerDetailsError and
        /// returns false. It does not re-render by itself.
        /// </summary>
        public bool ValidatePersonalInfo()
        {
            if (string.IsNullOrEmpty(NewDeliveryLine.Name)
                || string.IsNullOrEmpty(NewDeliveryLine.Phone)
                || string.IsNullOrEmpty(SelectedCountry)
                || (!string.IsNullOrEmpty(NewDeliveryLine.AltPhone) && string.IsNullOrEmpty(SelectedCountry2)))
            {
                CustomerDetailsError = DictionaryService.ChosenDictionary["Name, Phone, And Countries Fields Are Required!"];
                return false;
            }
            if (!countryService.IsValidPhoneNumber(NewDeliveryLine.Phone, SelectedCountry))
            {
                CustomerDetailsError = DictionaryService.ChosenDictionary["Phone Number or Country Is Not Valid"];
                return false;
            }
            return true;
        }
        /// <summary>
        /// Step one's footer action when delivery is enabled. It is async void and bound as a plain
        /// callback, so Blazor renders only after the part before the first await. The explicit
        /// StateHasChanged calls make the later changes visible. Exceptions are caught here because
        /// none may escape an async void method.
        /// </summary>
        public async void HandleNextClicked()
        {
            try
            {
                if (!ValidatePersonalInfo()) return;
                
                
                // The phone is normalized for its country before the lookup and stored in that
                // form. The final step's ValidatePersonalInfo therefore checks the formatted
                // number.
                NewDeliveryLine.Phone = countryService.FormatPhoneNumber(NewDeliveryLine.Phone, SelectedCountry);
                if (posProfile.EnableDelivery)
                {
                    // Looks up an earlier delivery by the URL-encoded phone, so a '+' travels as
                    // %2B. When one exists, its address fields overwrite the form. This includes
                    // any address typed before going back to step one.
                    var oldData = await PosInvoiceService.GetoldDelivery(HttpUtility.UrlEncode(NewDeliveryLine.Phone));
                    if (oldData != null)
                    {
                        NewDeliveryLine.Road = oldData.Road;
                        NewDeliveryLine.Building = oldData.Building;
                        NewDeliveryLine.Apartment = oldData.Apartment;
                        NewDeliveryLine.Block = oldData.Block;
                        NewDeliveryLine.Area = oldData.Area;
                        NewDeliveryLine.AdditionalDirections = oldData.AdditionalDirections;
                    }
                    CustomerDetailsButtons = "Next";
                    ShowCustomerDetailsSecondStep = true;
                }
                else
                {
                    // Without delivery the form stays on step one, marks the line delivered and
                    // relabels the button "Done".
                    CustomerDetailsButtons = "Done";
                    NewDeliveryLine.IsDelivered = true;
                }
                StateHasChanged();
            }
            catch (Exception ex)
            {
                CustomerDetailsError = ex.Message;
                StateHasChanged();
            }
        }
        /// <summary>
        /// Step two's action. Road, building, apartment, block and area must all be filled;
        /// additional directions are optional. On success it moves to step three with the button
        /// labelled "Done". It has no await, so the render after the event already shows an error
        /// set here.
        /// </summary>
        public async void HandleDeliveryClicked()
        {
            if (string.IsNullOrEmpty(NewDeliveryLine.Road)
                || string.IsNullOrEmpty(NewDeliveryLine.Building)
                || string.IsNullOrEmpty(NewDeliveryLine.Apartment)
                || string.IsNullOrEmpty(NewDeliveryLine.Block)
                || string.IsNullOrEmpty(NewDeliveryLine.Area))
            {
                CustomerDetailsError = DictionaryService.ChosenDictionary["Some Fields Are Incomplete!"];
                return;
            }
            CustomerDetailsButtons = "Done";
            ShowCustomerDetailsSecondStep = false;
            ShowCustomerDetailsThirdStep = true;
            StateHasChanged();
        }
        /// <summary>
        /// Final step, reached from step three, or directly from step one when delivery is
        /// disabled. It revalidates personal info, and requires a part of the day and a chosen slot
        /// only when delivery is enabled. It then saves the delivery line, marks the invoice
        /// issued, registers and prints it, and refreshes the header. Like HandleNextClicked it is
        /// async void, so it handles its own awaited failures and calls StateHasChanged after the
        /// awaits.
        /// </summary>
        public async void HandleFinalClicked()
        {
            if (!ValidatePersonalInfo()) return;
            if ((string.IsNullOrEmpty(selectedPartOfTheday)
                || !DeliveryDateSelected) && DeliveryEnabled)
            {
                CustomerDetailsError = DictionaryService.ChosenDictionary["Some Fields Are Incomplete!"];
                return;
            }
            // The Id is zeroed before every save. IsDelivered is taken from the profile, not from
            // DeliveryEnabled.
            NewDeliveryLine.Id = 0;
            NewDeliveryLine.IsDelivered = !posProfile.EnableDelivery;
            InvoiceDeliveryDetailView result;
            try
            {
                result = await PosInvoiceService.AddDelivery(NewDeliveryLine);
            }
            catch (Exception ex)
            {
                // A refusal is shown in the dialog; thrown out of this async void it would end the circuit.
                CustomerDetailsError = ex.Message;
                StateHasChanged();
                return;
            }
            // The saved line returned by the service is appended, not the form object. The list is
            // created first if the invoice had none.
            PosInvoice.InvoiceDeliveryDetail ??= new List<InvoiceDeliveryDetailView>();
            PosInvoice.InvoiceDeliveryDetail.Add(result);
            PosInvoice.StatusId = InvoiceStatuses.PerformaIssued;
            // The last barcode character is replaced by the string form of PerformaIssued. With
            // status text S, "PF1230" becomes "PF123" followed by S. A null barcode yields just S,
            // since string concatenation treats null as empty.
            PosInvoice.Barcode = PosInvoice.Barcode?.Remove(PosInvoice.Barcode.Length - 1) + InvoiceStatuses.PerformaIssued;
            BarcodeLine = string.Empty;
            // The invoice is handed to the service's list together with a flag saying whether the
            // UpdateInventoryStock policy is active.
            PosInvoiceService.AddInvoiceToList(PosInvoice, posProfile.PosProfilePolicies.Any(policy => policy.PolicyId == Policies.UpdateInventoryStock && policy.IsActive));

            ShowCustomerDetailsDialog = false;
            // The dialog closes and the spinner shows before printing. A print that returns false
            // or throws opens the printer-offline dialog.
            ShowSpinnerDialogBox = true;
            bool printed;
            try
            {
                printed = await PrintPerformaInvoice(PosInvoice);
            }
            catch (Exception ex)
            {
                // Thrown out of this async void it would end the circuit.
                Console.WriteLine(ex.Message);
                printed = false;
            }
            ShowSpinnerDialogBox = false;
            if (!printed)
            {
                ShowPrinterDialogBox = true;
            }
            ShowCustomerDetailsDialog = false;

            // PosPageHeader is captured by reference in BuildRenderTree and stays null until the
            // header has rendered.
            if(PosPageHeader != null)
            {
                PosPageHeader.ReRender();
            }

            StateHasChanged();
        }
        /// <summary>
        /// Refreshes availableSlots for the current part of the day and SelectedDay, then
        /// re-renders. It runs from both property setters and from the drop-down's and date
        /// picker's OnChange, so one selection can start more than one search. Whichever search
        /// finishes last sets the list.
        /// </summary>
        private async Task OnOptionSelected()
        {
            if (!string.IsNullOrEmpty(selectedPartOfTheday))
            {
                availableSlots = await GetAvailableReservationSlotsAsync(selectedPartOfTheday);
                StateHasChanged();
            }
        }

        /// <summary>
        /// Stores the clicked slot's start time as the delivery time; the slot's end time is not
        /// kept.
        /// </summary>
        public void AssignTimeSlot(DateTime TimeSlot)
        {
            NewDeliveryLine.DeliveryDateTime = TimeSlot;
            DeliveryDateSelected = true;
            StateHasChanged();
        }

        /// <summary>
        /// Builds the bookable slots for SelectedDay within the chosen part of the day, clamped to
        /// the profile's delivery hours. The range is cut into TimeSlot-minute windows, and each
        /// window's reservations are fetched one at a time. A window is kept while fewer than
        /// DriverCount deliveries are booked in it. Lookup failures propagate to the caller.
        /// </summary>
        private async Task<List<ReservationSlot>> GetAvailableReservationSlotsAsync(string selectedOption)
        {
            // Parsing a time-only string gives that time on today's date, so "05:00 AM" becomes
            // today at 05:00 before the day shift below.
            DateTime start = DateTime.Parse(selectedOption.Substring(0, 8));
            DateTime end = DateTime.Parse(selectedOption.Substring(11, 8));
            // Shifts today's times onto SelectedDay. At 15:00 today, with SelectedDay tomorrow at
            // midnight, the difference is 9 hours: Days is 0 and days is 1. For the day after
            // tomorrow the difference is 1 day 9 hours, giving days 2.
            TimeSpan Diff = SelectedDay - DateTime.Now;
            var days = Diff.Days + 1;
            start = start.AddDays(days);
            end = end.AddDays(days);
            TimeSpan startTime = start.TimeOfDay;
            TimeSpan endTime = end.TimeOfDay;
            // Only the time of day of the policy dates is used. With delivery hours 08:00 to
            // 20:00, Morning (05:00-12:00) narrows to 08:00-12:00 and Evening (17:00-21:00)
            // narrows to 17:00-20:00.
            TimeSpan deliveryStart = posProfile.PosDeliveryPolicies.DeliveryStartDate.TimeOfDay;
            TimeSpan deliveryEnd = posProfile.PosDeliveryPolicies.DeliveryEndDate.TimeOfDay;
            if (startTime < deliveryStart)
            {
                start = start.Date + deliveryStart;
            }
            if (endTime > deliveryEnd)
            {
                end = end.Date + deliveryEnd;
            }
            var availableSlots = new List<ReservationSlot>();
            var time = start;

            // Windows advance by TimeSlot minutes while a window's start is before end, so the
            // last window may run past end. For example, 08:00-12:00 with 45-minute slots gives
            // starts 08:00 through 11:45, and the last window ends at 12:30. The loop relies on a
            // positive TimeSlot to advance.
            while (time < end)
            {
                List<InvoiceDeliveryDetailView> reservations = new();
                try
                {
                    reservations = await timeSlotService.GetReservations(time, time.AddMinutes(posProfile.PosDeliveryPolicies.TimeSlot));
                }
                catch (Exception) { throw; }
                int reservationsCount = reservations.Count();
                // With DriverCount 3, a window holding 1 reservation is offered with 2 remaining.
                // A window holding 3 or more is left out.
                if (reservationsCount < posProfile.PosDeliveryPolicies.DriverCount)
                {
                    var endSlot = time.AddMinutes(posProfile.PosDeliveryPolicies.TimeSlot);
                    availableSlots.Add(new ReservationSlot
                    {
                        Start = time,
                        End = endSlot,
                        AvailableReservations = posProfile.PosDeliveryPolicies.DriverCount - reservationsCount
                    });
                }

                time = time.AddMinutes(posProfile.PosDeliveryPolicies.TimeSlot);
            }
            return availableSlots;
        }

        /// <summary>
        /// Builds the text of the first delivery summary row. Name and phone always appear;
        /// alternate phone and notes appear only when non-empty. For example, ("X", "123", "",
        /// "Gate") gives "Name: X, Phone: 123, Notes: Gate".
        /// </summary>
        public string FormatPersonalInfo(string name, string phone, string altPhone, string notes)
        {
            StringBuilder Details = new($"Name: {name}, Phone: {phone}");

            if (!string.IsNullOrEmpty(altPhone))
            {
                Details.Append($", Alt. Phone: {altPhone}");
            }

            if (!string.IsNullOrEmpty(notes))
            {
                Details.Append($", Notes: {notes}");
            }

            return Details.ToString();
        }

        /// <summary>
        /// Builds the address row in the order flat, building, road, area, block, with directions
        /// appended only when present. Empty parts still leave their separators: flat "4", building
        /// "12", road "", area "A", block "300" gives "Address: 4, 12, , A, 300".
        /// </summary>
        public string FormatAddress(string flatNo, string building, string road, string area, string block, string additionalDirection)
        {
            string Address = $"Address: {flatNo}, {building}, {road}, {area}, {block}";

            if (!string.IsNullOrEmpty(additionalDirection))
            {
                Address += ", " + additionalDirection;
            }

            return Address;
        }
        /// <summary>
        /// Steps the dialog back one stage, from three to two or from two to one. Leaving step
        /// three keeps the chosen slot and DeliveryDateSelected. The button label returns to "Next"
        /// in every case.
        /// </summary>
        public void Goback()
        {
            if (ShowCustomerDetailsThirdStep)
            {
                ShowCustomerDetailsThirdStep = false;
                ShowCustomerDetailsSecondStep = true;
            }
            else if (ShowCustomerDetailsSecondStep)
            {
                ShowCustomerDetailsSecondStep = false;
            }

            CustomerDetailsButtons = "Next";
        }

        /// <summary>
        /// Records that the barcode input holds focus, so SetFocusAsync does not try to take it
        /// again.
        /// </summary>
        public void OnFocusIn(FocusEventArgs e)
        {
            hasFocus = true;
        }
        /// <summary>
        /// When the barcode input loses focus, the page tries to take it back unless a dialog or a
        /// line edit is in progress. Errors from that attempt are ignored.
        /// </summary>
        public async Task OnFocusOutAsync(FocusEventArgs e)
        {
            hasFocus = false;
            try
            {
                await SetFocusAsync();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Returns focus to the barcode input only when nothing else should hold it. That means no
        /// PosButton auth dialog, no open dialog or modal, no customer step, no selected line, and
        /// the input not already focused. JS errors are swallowed.
        /// </summary>
        public async Task SetFocusAsync()
        {
            // This page's render tree captures only Void, Cancel, Discount and the hold-retrieve
            // button (stored in RetrieveRefundButton). The null check covers the references it
            // does not capture.
            var buttonList = new List<PosButton>
            {
                VoidButton , HoldButton , ReplaceButton ,
                RefundButton , CancelButton , DiscountButton ,
                RetrieveRefundButton , DrawerButton
            };
            if (buttonList.Any(b => b != null && b.ShowAuthDialog) || hasFocus || ShowOptions || ShowPriceCheckDialog || ShowCalculatorDialog || ShowKeyboard || ShowDiscountModal || ShowHoldedInvoices
                || ShowReplacementInvoices || ShowProductAuthDialog || ShowIssuedPerformaInvoices|| ShowCustomerDetailsDialog || ShowCustomerDetailsSecondStep
                || ShowCustomerDetailsThirdStep || ShowCommentsDialog || LineIsSelected || ShowCustomerDialogBox || ShowCustomServiceDialog || ShowpriceChangeDialog)
            {
                return;
            }
            hasFocus = true;
            try
            {
                await jSRuntime.InvokeVoidAsync("Focus", "Barcode-line");
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Called from JavaScript through the reference handed to "checkNavigation" in
        /// OnInitializedAsync. A false result runs HandleExit(true), then navigates to the root.
        /// </summary>
        [JSInvokable]
        public void NavigationCheckResult(bool result)
        {
            if(!result)
            {
                HandleExit(true);
                NavigationManager.NavigateTo("/", false, false);
            }
        }

        /// <summary>
        /// Draws the whole page by hand. Sequence numbers identify each call site for Blazor's
        /// diffing, so they must stay fixed per call, and a new call site needs a number not
        /// already used in this method. Every render re-reads the page state: invoice lines, step
        /// flags, dialog visibility flags and the translated texts from DictionaryService.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The outer div is focusable (tabindex 0) so keydown events anywhere in it reach
            // ExecuteShortcut.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "tabindex", "0");
            builder.AddAttribute(2, "id", "MainScreen");
            builder.AddAttribute(3, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, ExecuteShortcut));
            builder.AddAttribute(4, CssScope);
            // PosInvoice is cascaded to every component inside this div, so they can read the
            // current invoice without a parameter.
            builder.OpenComponent<CascadingValue<InvoiceHeaderViewModel>>(5);
            builder.AddAttribute(6, "Value", PosInvoice);
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(builder2 =>
            {
                builder2.OpenElement(8, "section");
                // A non-English language adds "rtl" and an open sidebar adds "section-expand"; the
                // two parts are joined with a space.
                builder2.AddAttribute(9, "class", (!DictionaryService.IsEnglish ? "rtl" : "") + " " + (SidebarIsOpen ? "section-expand" : ""));
                builder2.AddAttribute(10, CssScope);
                builder2.OpenElement(11, "div");
                builder2.AddAttribute(12, "class", "header");
                builder2.AddAttribute(13, CssScope);
                builder2.OpenComponent<PosPageHeader>(14);
                builder2.AddAttribute(15, "lang", DictionaryService.IsEnglish);
                // Stores the header component so HandleFinalClicked can ask it to re-render after
                // issuing.
                builder2.AddComponentReferenceCapture(1054, value => PosPageHeader = (PosPageHeader)value);
                builder2.CloseComponent();
                builder2.CloseElement();
                builder2.AddMarkupContent(16, "\n\n\n\t\t\t");

                builder2.OpenElement(17, "div");
                builder2.AddAttribute(18, "class", "functions " + (!DictionaryService.IsEnglish ? "ltr" : "") + " ");
                builder2.AddAttribute(19, CssScope);

                builder2.OpenElement(20, "div");
                builder2.AddAttribute(21, "class", "button " + (DictionaryService.IsEnglish ? "togglebutton" : "togglebutton-ar") + " " + (SidebarIsOpen ? (DictionaryService.IsEnglish ? "togglebutton-expand" : "togglebutton-expand-ar") : ""));
                builder2.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ChangeSideBar));
                builder2.AddAttribute(23, "flow", DictionaryService.IsEnglish ? "left" : "right");
                // Each tooltip shows the shortcut text built in OnInitializedAsync for the named
                // command. When that name is not a key in ShortcutsDictionary, it shows the
                // translated "No Shortcut". The names used here must match CommandName values
                // exactly.
                builder2.AddAttribute(24, "tooltip", ShortcutsDictionary.TryGetValue("Toggle POS Button", out var toggleKey) ? toggleKey : DictionaryService.ChosenDictionary["No Shortcut"]);
                builder2.AddAttribute(25, CssScope);
                builder2.OpenElement(26, "i");
                // The arrow depends on both sidebar state and language. With the sidebar open,
                // English shows double-right and other languages show double-left; with it closed,
                // each is reversed.
                builder2.AddAttribute(27, "class", "fa-solid " + (SidebarIsOpen ? (DictionaryService.IsEnglish ? "fa-angle-double-right" : "fa-angle-double-left") : (DictionaryService.IsEnglish ? "fa-angle-double-left" : "fa-angle-double-right")));
                builder2.AddAttribute(28, CssScope);
                builder2.CloseElement();
                builder2.CloseElement();
                builder2.AddMarkupContent(29, "\n\t\t\t\t\n\t\t\t\t");

                builder2.OpenElement(30, "div");
                // Opens the on-screen keyboard, which is two-way bound to BarcodeLine further
                // down.
                builder2.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ShowKeyboard = true; }));
                builder2.AddAttribute(32, "class", "button");
                builder2.AddAttribute(33, "tooltip", ShortcutsDictionary.TryGetValue("Keyboard", out var keyboardKey) ? keyboardKey : DictionaryService.ChosenDictionary["No Shortcut"]);
                builder2.AddAttribute(34, CssScope);
                builder2.AddMarkupContent(35, "<i class=\"fa-solid fa-keyboard\" b-5mg2kcmdqs></i>\n\t\t\t\t\t");
                builder2.AddMarkupContent(36, "<div b-5mg2kcmdqs><span b-5mg2kcmdqs>\t\t\t\tلوحة المفاتيح</span>\n\t\t\t\t\t\t<span b-5mg2kcmdqs>KEYBOARD</span></div>");
                builder2.CloseElement();
                builder2.AddMarkupContent(37, "\n\n\t\t\t\t");

                builder2.OpenElement(38, "div");
                builder2.AddAttribute(39, "class", "options");
                builder2.AddAttribute(40, CssScope);
                builder2.OpenElement(41, "div");
                builder2.AddAttribute(42, "class", "button");
                builder2.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowOptionsEvent));
                builder2.AddAttribute(44, "tooltip", ShortcutsDictionary.TryGetValue("Options", out var optionsKey) ? optionsKey : DictionaryService.ChosenDictionary["No Shortcut"]);
                builder2.AddAttribute(45, CssScope);
                builder2.AddMarkupContent(46, "<i class=\"fa-solid fa-bars\" b-5mg2kcmdqs></i>\n\t\t\t\t\t\t");
                builder2.AddMarkupContent(47, "<div b-5mg2kcmdqs><span b-5mg2kcmdqs>خيارات</span>\n\t\t\t\t\t\t\t<span b-5mg2kcmdqs>OPTIONS</span></div>");
                builder2.CloseElement();
                builder2.AddMarkupContent(48, "\n\t\t\t\t\t");
                builder2.OpenElement(49, "div");
                builder2.AddAttribute(50, "class", "button");
                // The Exit button calls HandleExit(false), while the JS navigation check calls
                // HandleExit(true).
                builder2.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleExit(false)));
                builder2.AddAttribute(52, "tooltip", ShortcutsDictionary.TryGetValue("Exit", out var exitKey) ? exitKey : DictionaryService.ChosenDictionary["No Shortcut"]);
                builder2.AddAttribute(53, CssScope);
                builder2.AddMarkupContent(54, "<i class=\"fa-solid fa-right-from-bracket\" b-5mg2kcmdqs></i>\n\t\t\t\t\t\t");
                builder2.AddMarkupContent(55, "<div b-5mg2kcmdqs><span b-5mg2kcmdqs>خروج</span>\n\t\t\t\t\t\t\t<span b-5mg2kcmdqs>EXIT</span></div>");
                builder2.CloseElement();
                builder2.CloseElement();
                builder2.AddMarkupContent(56, "\n\n\t\t\t\t");

                builder2.OpenElement(57, "div");
                builder2.AddAttribute(58, "class", "button");
                // The button itself is never disabled; the pending-invoice policy check lives in
                // Print.
                builder2.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Print));
                builder2.AddAttribute(60, "tooltip", ShortcutsDictionary.TryGetValue("Print", out var printKey) ? printKey : DictionaryService.ChosenDictionary["No Shortcut"]);
                builder2.AddAttribute(61, CssScope);
                builder2.AddMarkupContent(62, "<i class=\"fa-solid fa-print\" b-5mg2kcmdqs></i>\n\t\t\t\t\t");
                builder2.AddMarkupContent(63, "<div b-5mg2kcmdqs><span b-5mg2kcmdqs>طباعة</span>\n\t\t\t\t\t\t<span b-5mg2kcmdqs>PRINT</span></div>");
                builder2.CloseElement();
                builder2.AddMarkupContent(64, "\n\n\t\t\t\t");

                builder2.OpenElement(65, "div");
                builder2.AddAttribute(66, "class", "customer-info");
                builder2.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CustomerDialogBox));
                builder2.AddAttribute(68, "tooltip", ShortcutsDictionary.TryGetValue("Show Customer", out var customerKey) ? customerKey : DictionaryService.ChosenDictionary["No Shortcut"]);
                builder2.AddAttribute(69, CssScope);
                builder2.AddMarkupContent(70, "<div class=\"fs-2\" style=\"font-weight:600\" b-5mg2kcmdqs>\n\t\t\t\t\t\tزبون\n\t\t\t\t\t\tCUSTOMER\n\t\t\t\t\t</div>\n\t\t\t\t\t");
                builder2.OpenElement(71, "div");
                builder2.AddAttribute(72, "class", "name-title fs-3");
                builder2.AddAttribute(73, "style", "font-weight:600");
                builder2.AddAttribute(74, CssScope);
                // Shows the active customer's name. ActiveCustomer is replaced through
                // CustomerModal's ActiveCustomerChanged.
                builder2.AddContent(75, ActiveCustomer.Name);
                builder2.CloseElement();
                builder2.AddMarkupContent(76, "\n\t\t\t\t\t");
                // Balance and limit are fixed "0.000" text in this markup and are not bound to the
                // customer.
                builder2.AddMarkupContent(77, "<div class=\"d-flex justify-content-between align-items-center fs-5\" style=\"width:100%\" b-5mg2kcmdqs><div class=\"d-flex flex-column align-items-start\" b-5mg2kcmdqs><span b-5mg2kcmdqs>BALANCE</span>\n\t\t\t\t\t\t\t<span class=\"info\" b-5mg2kcmdqs>0.000</span></div>\n\t\t\t\t\t\t<div class=\"d-flex flex-column align-items-start\" b-5mg2kcmdqs><span b-5mg2kcmdqs>LIMIT</span>\n\t\t\t\t\t\t\t<span class=\"info\" b-5mg2kcmdqs>0.000</span></div></div>");
                builder2.CloseElement();
                builder2.AddMarkupContent(78, "\n\n\t\t\t\t");

                builder2.OpenElement(79, "div");
                builder2.AddAttribute(80, "class", "button");
                builder2.AddAttribute(81, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowCalculator));
                builder2.AddAttribute(82, "tooltip", ShortcutsDictionary.TryGetValue("Calculator", out var calculatorKey) ? calculatorKey : DictionaryService.ChosenDictionary["No Shortcut"]);
                builder2.AddAttribute(83, CssScope);
                builder2.AddMarkupContent(84, "<i class=\"fa-solid fa-calculator \" b-5mg2kcmdqs></i>\n\t\t\t\t\t");
                builder2.AddMarkupContent(85, "<div b-5mg2kcmdqs><span b-5mg2kcmdqs>آلة حاسبة</span>\n\t\t\t\t\t\t<span b-5mg2kcmdqs>Calculator</span></div>");
                builder2.CloseElement();
                builder2.AddMarkupContent(86, "\n\n\t\t\t\t");

                builder2.OpenElement(87, "div");
                builder2.AddAttribute(88, "class", "d-flex gap-2");
                builder2.AddAttribute(89, CssScope);
                builder2.OpenElement(90, "div");
                builder2.AddAttribute(91, "class", "button extra-large");
                builder2.AddAttribute(92, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, MoveUp));
                builder2.AddAttribute(93, CssScope);
                builder2.AddMarkupContent(94, "<i class=\"fa-solid fa-chevron-up\" b-5mg2kcmdqs></i>");
                builder2.CloseElement();
                builder2.AddMarkupContent(95, "\n\t\t\t\t\t");
                builder2.OpenElement(96, "div");
                builder2.AddAttribute(97, "class", "button extra-large");
                // The plus and minus buttons call QtyOperationClicked with +1 and -1.
                builder2.AddAttribute(98, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { QtyOperationClicked(1m); }));
                builder2.AddAttribute(99, "tooltip", ShortcutsDictionary.TryGetValue("Add Item Quantity", out var addQuantityKey) ? addQuantityKey : DictionaryService.ChosenDictionary["No Shortcut"]);
                builder2.AddAttribute(100, CssScope);
                builder2.AddMarkupContent(101, "<i class=\"fa-solid fa-plus\" b-5mg2kcmdqs></i>");
                builder2.CloseElement();
                builder2.CloseElement();
                builder2.AddMarkupContent(102, "\n\n\n\t\t\t\t");

                builder2.OpenElement(103, "div");
                builder2.AddAttribute(104, "class", "num-pad");
                builder2.AddAttribute(105, CssScope);
                // Draws one button per NumPad value. Each lambda captures its own iteration
                // variable, so each button sends its own value. The repeated sequence numbers are
                // fine because they come from the same call sites.
                foreach (var value in NumPad)
                {
                    builder2.OpenElement(106, "div");
                    builder2.AddAttribute(107, "class", "num");
                    builder2.AddAttribute(108, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { NumPadClicked(value); }));
                    builder2.AddAttribute(109, "tooltip", value);
                    builder2.AddAttribute(110, CssScope);
                    builder2.AddContent(111, value);
                    builder2.CloseElement();
                }
                builder2.CloseElement();
                builder2.AddMarkupContent(112, "\n\n\t\t\t\t");

                builder2.OpenElement(113, "div");
                builder2.AddAttribute(114, "class", "d-flex gap-2");
                builder2.AddAttribute(115, CssScope);
                builder2.OpenElement(116, "div");
                builder2.AddAttribute(117, "class", "button extra-large");
                builder2.AddAttribute(118, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, MoveDown));
                builder2.AddAttribute(119, CssScope);
                builder2.AddMarkupContent(120, "<i class=\"fa-solid fa-chevron-down\" b-5mg2kcmdqs></i>");
                builder2.CloseElement();
                builder2.AddMarkupContent(121, "\n\t\t\t\t\t");
                builder2.OpenElement(122, "div");
                builder2.AddAttribute(123, "class", "button extra-large");
                builder2.AddAttribute(124, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { QtyOperationClicked(-1m); }));
                builder2.AddAttribute(125, "tooltip", ShortcutsDictionary.TryGetValue("Minus Item Quantity", out var minusQuantityKey) ? minusQuantityKey : DictionaryService.ChosenDictionary["No Shortcut"]);
                builder2.AddAttribute(126, CssScope);
                builder2.AddMarkupContent(127, "<i class=\"fa-solid fa-minus\" b-5mg2kcmdqs></i>");
                builder2.CloseElement();
                builder2.CloseElement();
                builder2.AddMarkupContent(128, "\n\n\t\t\t\t");

                builder2.OpenElement(129, "div");
                builder2.AddAttribute(130, "class", "button");
                builder2.AddAttribute(131, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearClicked));
                builder2.AddAttribute(132, "tooltip", ShortcutsDictionary.TryGetValue("Clear", out var clearKey) ? clearKey : DictionaryService.ChosenDictionary["No Shortcut"]);
                builder2.AddAttribute(133, CssScope);
                builder2.AddMarkupContent(134, "<i class=\"fa-solid fa-broom\" b-5mg2kcmdqs></i>");
                builder2.CloseElement();
                builder2.AddMarkupContent(135, "\n\n\t\t\t\t");

                builder2.OpenElement(136, "div");
                builder2.AddAttribute(137, "class", "button");
                builder2.AddAttribute(138, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BackSpaceClicked));
                builder2.AddAttribute(139, "tooltip", "Backspace");
                builder2.AddAttribute(140, CssScope);
                builder2.AddMarkupContent(141, "<i class=\"fa-solid fa-delete-left\" b-5mg2kcmdqs></i>");
                builder2.CloseElement();

                // Void needs the "Void" permission and is disabled unless the AllowItemVoid policy
                // is active. PosButton passes the authorizing user on to VoidClicked.
                var hasVoidPermission = Perms.ContainsKey("Void");
                builder2.OpenComponent<PosButton>(142);
                builder2.AddAttribute(143, "Claim", "Void");
                builder2.AddAttribute(144, "HasPerm", hasVoidPermission);
                builder2.AddAttribute(145, "Error", EventCallback.Factory.Create<string>(this, SetError));
                builder2.AddAttribute(146, "OnClick", EventCallback.Factory.Create<userAuth>(this, VoidClicked));
                builder2.AddAttribute(147, "IsDisabled", !posProfile.PosProfilePolicies.Any(policy => policy.PolicyId == Policies.AllowItemVoid && policy.IsActive));
                builder2.AddAttribute(148, "Tooltip", ShortcutsDictionary.TryGetValue("Void", out var voidKey) ? voidKey : DictionaryService.ChosenDictionary["No Shortcut"]);
                builder2.AddAttribute(149, "ChildContent", (RenderFragment)(builder3 =>
                {
                    builder3.AddMarkupContent(150, "<i class=\"fa-solid fa-file-export\" b-5mg2kcmdqs></i>\n\t\t\t\t\t\t");
                    builder3.AddMarkupContent(151, "<div b-5mg2kcmdqs><span b-5mg2kcmdqs>\n\t\t\t\t\t\t\t\tإلغاء الصنف\n\t\t\t\t\t\t\t</span>\n\t\t\t\t\t\t\t<span b-5mg2kcmdqs>VOID</span></div>");
                }));
                builder2.AddComponentReferenceCapture(152, component => VoidButton = (PosButton)component);
                builder2.CloseComponent();

                builder2.OpenElement(153, "div");
                builder2.AddAttribute(154, "class", "final-button");
                // Clicking Enter runs the same EnterClicked path as the keyboard.
                builder2.AddAttribute(155, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EnterClicked));
                builder2.AddAttribute(156, "tooltip", "Enter");
                builder2.AddAttribute(157, CssScope);
                builder2.AddMarkupContent(158, "<i class=\"fa-solid fa-arrow-right-to-bracket fa-solid-white\" b-5mg2kcmdqs></i>\n\t\t\t\t\t");
                builder2.AddMarkupContent(159, "<div b-5mg2kcmdqs><span b-5mg2kcmdqs>إدخال</span>\n\t\t\t\t\t\t<span b-5mg2kcmdqs>ENTER</span></div>");
                builder2.CloseElement();
                builder2.AddMarkupContent(160, "\n\n\t\t\t\t");

                builder2.OpenComponent<PosButton>(161);
                builder2.AddAttribute(162, "Claim", "Cancel");
                builder2.AddAttribute(163, "Error", EventCallback.Factory.Create<string>(this, SetError));
                builder2.AddAttribute(164, "HasPerm", Perms.ContainsKey("Cancel"));
                // Cancel forwards the authorizing user from PosButton into Cancel. The button is
                // disabled unless AllowInvoiceCancelation is active.
                builder2.AddAttribute(165, "OnClick", EventCallback.Factory.Create<userAuth>(this, Cancel));
                builder2.AddAttribute(166, "IsDisabled", !posProfile.PosProfilePolicies.Any(policy => policy.PolicyId == Policies.AllowInvoiceCancelation && policy.IsActive));
                builder2.AddAttribute(167, "Tooltip", ShortcutsDictionary.TryGetValue("Cancel", out var cancelKey) ? cancelKey : DictionaryService.ChosenDictionary["No Shortcut"]);
                builder2.AddAttribute(168, "ChildContent", (RenderFragment)(builder3 =>
                {
                    builder3.AddMarkupContent(169, "<i class=\"fa-solid fa-file-circle-xmark\" b-5mg2kcmdqs></i>\n\t\t\t\t\t");
                    builder3.AddMarkupContent(170, "<div b-5mg2kcmdqs><span b-5mg2kcmdqs>\n\t\t\t\t\t\t\tإلغاء الفاتورة\n\t\t\t\t\t\t</span>\n\t\t\t\t\t\t<span b-5mg2kcmdqs>CANCEL</span></div>");
                }));
                builder2.AddComponentReferenceCapture(171, component => CancelButton = (PosButton)component);
                builder2.CloseComponent();
                builder2.AddMarkupContent(172, "\n\n\n\t\t\t\t");

                builder2.OpenElement(173, "div");
                builder2.AddAttribute(174, "class", "final-button issue");
                // Issue opens the customer dialog through HandleIssueClicked and has no permission
                // wrapper.
                builder2.AddAttribute(175, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleIssueClicked));
                builder2.AddAttribute(176, "tooltip", ShortcutsDictionary.TryGetValue("Issue Performa Invoice", out var issueKey) ? issueKey : DictionaryService.ChosenDictionary["No Shortcut"]);
                builder2.AddAttribute(177, CssScope);
                builder2.AddMarkupContent(178, "<i class=\"fa-solid fa-cash-register fa-solid-white\" b-5mg2kcmdqs></i>\n\t\t\t\t\t");
                builder2.AddMarkupContent(179, "<div b-5mg2kcmdqs><span b-5mg2kcmdqs>إصدار فاتورة</span>\n\t\t\t\t\t\t<span b-5mg2kcmdqs>ISSUE</span></div>");
                builder2.CloseElement();
                builder2.AddMarkupContent(180, "\n\n\t\t\t\t");

                builder2.OpenComponent<PosButton>(181);
                builder2.AddAttribute(182, "Claim", "Discount");
                builder2.AddAttribute(183, "Error", EventCallback.Factory.Create<string>(this, SetError));
                builder2.AddAttribute(184, "HasPerm", Perms.ContainsKey("Discount"));
                // Discount requires the "Discount" permission and an active AllowDiscounts policy.
                builder2.AddAttribute(185, "OnClick", EventCallback.Factory.Create<userAuth>(this, DiscountClicked));
                builder2.AddAttribute(186, "IsDisabled", !posProfile.PosProfilePolicies.Any(policy => policy.PolicyId == Policies.AllowDiscounts && policy.IsActive));
                builder2.AddAttribute(187, "Tooltip", ShortcutsDictionary.TryGetValue("Discount", out var discountKey) ? discountKey : DictionaryService.ChosenDictionary["No Shortcut"]);
                builder2.AddAttribute(188, "ChildContent", (RenderFragment)(builder3 =>
                {
                    builder3.AddMarkupContent(189, "<i class=\"fa-solid fa-file-shield\" b-5mg2kcmdqs></i>\n\t\t\t\t\t");
                    builder3.AddMarkupContent(190, "<div b-5mg2kcmdqs><span b-5mg2kcmdqs>خصم</span>\n\t\t\t\t\t\t<span b-5mg2kcmdqs>DISCOUNT</span></div>");
                }));
                builder2.AddComponentReferenceCapture(191, component => DiscountButton = (PosButton)component);
                builder2.CloseComponent();
                builder2.AddMarkupContent(192, "\n\n\t\t\t\t");

                builder2.OpenComponent<PosButton>(193);
                builder2.AddAttribute(194, "Error", EventCallback.Factory.Create<string>(this, SetError));
                builder2.AddAttribute(195, "Claim", "Get hold receipt");
                builder2.AddAttribute(196, "HasPerm", Perms.ContainsKey("Get hold receipt"));
                // The hold-retrieve button needs the "Get hold receipt" permission and the
                // AllowInvoiceHold policy. Its reference is kept in RetrieveRefundButton, so
                // SetFocusAsync can see its auth dialog.
                builder2.AddAttribute(197, "OnClick", EventCallback.Factory.Create<userAuth>(this, HandleRetrieveClicked));
                builder2.AddAttribute(198, "IsDisabled", !posProfile.PosProfilePolicies.Any(policy => policy.PolicyId == Policies.AllowInvoiceHold && policy.IsActive));
                builder2.AddAttribute(199, "Tooltip", ShortcutsDictionary.TryGetValue("Retrieve", out var retrieveKey) ? retrieveKey : DictionaryService.ChosenDictionary["No Shortcut"]);
                builder2.AddAttribute(200, "ChildContent", (RenderFragment)(builder3 =>
                {
                    builder3.AddMarkupContent(201, "<i class=\"fa-solid fa-file-shield\" b-5mg2kcmdqs></i>\n\t\t\t\t\t");
                    builder3.AddMarkupContent(202, "<div b-5mg2kcmdqs><span b-5mg2kcmdqs>\n\t\t\t\t\t\t\tاسترجاع تعليق الفاتورة\n\t\t\t\t\t\t</span>\n\t\t\t\t\t\t<span b-5mg2kcmdqs>RETRIEVE HOLD</span></div>");
                }));
                builder2.AddComponentReferenceCapture(203, component => RetrieveRefundButton = (PosButton)component);
                builder2.CloseComponent();
                builder2.CloseElement();
                builder2.AddMarkupContent(204, "\n\n\n\t\t\t");

                builder2.OpenElement(205, "div");
                builder2.AddAttribute(206, "id", "lines");
                builder2.AddAttribute(207, "class", "lines " + (!DictionaryService.IsEnglish ? "rtl" : ""));
                builder2.AddAttribute(208, CssScope);
                builder2.OpenElement(209, "table");
                builder2.AddAttribute(210, CssScope);
                builder2.OpenElement(211, "thead");
                builder2.AddAttribute(212, CssScope);
                builder2.OpenElement(213, "tr");
                builder2.AddAttribute(214, CssScope);
                builder2.OpenElement(215, "td");
                builder2.AddAttribute(216, CssScope);
                builder2.AddContent(217, DictionaryService.ChosenDictionary["LINE"]);
                builder2.CloseElement();
                builder2.AddMarkupContent(218, "\n\t\t\t\t\t\t\t");
                builder2.OpenElement(219, "td");
                builder2.AddAttribute(220, CssScope);
                builder2.AddContent(221, DictionaryService.ChosenDictionary["ITEM CODE"]);
                builder2.CloseElement();
                builder2.AddMarkupContent(222, "\n\t\t\t\t\t\t\t");
                builder2.OpenElement(223, "td");
                builder2.AddAttribute(224, CssScope);
                builder2.AddContent(225, DictionaryService.ChosenDictionary["DESCRIPTION"]);
                builder2.CloseElement();
                builder2.AddMarkupContent(226, "\n\t\t\t\t\t\t\t");
                builder2.OpenElement(227, "td");
                builder2.AddAttribute(228, CssScope);
                builder2.AddContent(229, DictionaryService.ChosenDictionary["PRICE"]);
                builder2.CloseElement();
                builder2.AddMarkupContent(230, "\n\t\t\t\t\t\t\t");
                builder2.OpenElement(231, "td");
                builder2.AddAttribute(232, CssScope);
                builder2.AddContent(233, DictionaryService.ChosenDictionary["QTY"]);
                builder2.CloseElement();
                // The discount column appears only when LinesHaveDicounts is true. Body rows and
                // delivery rows add a matching cell under the same condition, so the columns stay
                // aligned.
                if (LinesHaveDicounts)
                {
                    builder2.OpenElement(234, "td");
                    builder2.AddAttribute(235, "style", "max-width: 8rem;");
                    builder2.AddAttribute(236, CssScope);
                    builder2.AddContent(237, DictionaryService.ChosenDictionary["Discount Amount"]);
                    builder2.CloseElement();
                }
                builder2.OpenElement(238, "td");
                builder2.AddAttribute(239, CssScope);
                builder2.AddContent(240, DictionaryService.ChosenDictionary["TAX"]);
                builder2.CloseElement();
                builder2.AddMarkupContent(241, "\n\t\t\t\t\t\t\t");
                builder2.OpenElement(242, "td");
                builder2.AddAttribute(243, CssScope);
                builder2.AddContent(244, DictionaryService.ChosenDictionary["AMOUNT"]);
                builder2.CloseElement();
                builder2.CloseElement();
                builder2.CloseElement();
                builder2.AddMarkupContent(245, "\n\t\t\t\t\t");

                builder2.OpenElement(246, "div");
                builder2.AddAttribute(247, "class", "water-mark");
                builder2.AddAttribute(248, CssScope);
                builder2.AddMarkupContent(249, "<span b-5mg2kcmdqs>Pro Forma</span>\n\t\t\t\t\t\t");
                builder2.AddMarkupContent(250, "<span b-5mg2kcmdqs>فاتورة غير مدفوعة</span>\n\t\t\t\t\t\t");
                builder2.OpenElement(251, "span");
                builder2.AddAttribute(252, CssScope);
                // The watermark shows no status for PerformaPending or Pending invoices, and
                // otherwise the English or Arabic status name depending on the language.
                builder2.AddContent(253, PosInvoice.StatusId == InvoiceStatuses.PerformaPending ? "" : PosInvoice.StatusId == InvoiceStatuses.Pending ? "" : DictionaryService.IsEnglish ? Enums.InvoiceStatuses.GetStatusName(PosInvoice.StatusId) : Enums.InvoiceStatuses.GetStatusNameAr(PosInvoice.StatusId));
                builder2.CloseElement();
                builder2.CloseElement();
                builder2.AddMarkupContent(254, "\n\t\t\t\t\t");

                builder2.OpenElement(255, "tbody");
                builder2.AddAttribute(256, CssScope);
                // Rows are numbered from their position in InvoiceDetails, so the first line shows
                // 1. Voided lines get the "void" class and the line equal to SelectedLine gets
                // "active". Clicking a row passes it to ProductLineClicked.
                foreach (var (line, lineIndex) in PosInvoice.InvoiceDetails.Select((detail, i) => (detail, i)))
                {
                    var activeClass = SelectedLine != null && SelectedLine == line ? "active" : "";
                    var voidClass = line.IsVoided ? "void" : "";
                    builder2.OpenElement(257, "tr");
                    builder2.AddAttribute(258, "class", activeClass + " " + voidClass);
                    builder2.AddAttribute(259, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ProductLineClicked(line)));
                    builder2.AddAttribute(260, CssScope);
                    builder2.OpenElement(261, "td");
                    builder2.AddAttribute(262, CssScope);
                    builder2.AddContent(263, lineIndex + 1);
                    builder2.CloseElement();
                    builder2.AddMarkupContent(264, "\n\t\t\t\t\t\t\t\t");
                    builder2.OpenElement(265, "td");
                    builder2.AddAttribute(266, CssScope);
                    // Lines of type Service show the translated word "Service" instead of a code;
                    // custom services still show their ProductCode.
                    builder2.AddContent(267, line.ProductTypeId == ProductTypes.Service ? DictionaryExtension.GetValueOrDefault(DictionaryService.ChosenDictionary, "Service") : line.ProductCode);
                    builder2.CloseElement();
                    builder2.AddMarkupContent(268, "\n\t\t\t\t\t\t\t\t");
                    builder2.OpenElement(269, "td");
                    builder2.AddAttribute(270, "style", "text-align: left;");
                    builder2.AddAttribute(271, CssScope);
                    builder2.AddContent(272, line.ProductDescription);
                    builder2.CloseElement();
                    builder2.AddMarkupContent(273, "\n\t\t\t\t\t\t\t\t");
                    builder2.OpenElement(274, "td");
                    builder2.AddAttribute(275, CssScope);
                    // CompanyInfo.CurrencyDecimalPlaces is used here and below as a .NET numeric
                    // format string. With "F3", for example, a price of 2.5 shows as "2.500".
                    builder2.AddContent(276, line.Price.ToString(CompanyInfo.CurrencyDecimalPlaces));
                    builder2.CloseElement();
                    builder2.AddMarkupContent(277, "\n\t\t\t\t\t\t\t\t");
                    builder2.OpenElement(278, "td");
                    builder2.AddAttribute(279, CssScope);
                    builder2.AddContent(280, line.Quantity);
                    builder2.CloseElement();
                    if (LinesHaveDicounts)
                    {
                        builder2.OpenElement(281, "td");
                        builder2.AddAttribute(282, CssScope);
                        // Builds "{0:fmt}" from the same format, so string.Format gives the same
                        // text as ToString(fmt) does in the other columns.
                        var discountFormat = "{0:" + CompanyInfo.CurrencyDecimalPlaces + "}";
                        builder2.AddContent(283, string.Format(discountFormat, line.DiscountAmount));
                        builder2.CloseElement();
                    }
                    // The amount column shows Amount plus Tax: an Amount of 10 with Tax 1 shows 11
                    // in the company format.
                    var lineTotal = line.Amount + line.Tax;
                    builder2.OpenElement(284, "td");
                    builder2.AddAttribute(285, CssScope);
                    builder2.AddContent(286, line.Tax.ToString(CompanyInfo.CurrencyDecimalPlaces));
                    builder2.CloseElement();
                    builder2.AddMarkupContent(287, "\n\t\t\t\t\t\t\t\t");
                    builder2.OpenElement(288, "td");
                    builder2.AddAttribute(289, CssScope);
                    builder2.AddContent(290, lineTotal.ToString(CompanyInfo.CurrencyDecimalPlaces));
                    builder2.CloseElement();
                    builder2.CloseElement();
                }

                // Delivery rows come from the first delivery detail only, and appear once it has a
                // name. InvoiceDeliveryDetail must not be null at render time; EnterClicked and
                // HandleFinalClicked set it up for the invoices they handle.
                var delivery = PosInvoice.InvoiceDeliveryDetail.FirstOrDefault();
                if (delivery != null && !string.IsNullOrEmpty(delivery.Name))
                {
                    builder2.OpenElement(291, "tr");
                    builder2.AddAttribute(292, "class", "payment-lines");
                    builder2.AddAttribute(293, CssScope);
                    builder2.OpenElement(294, "td");
                    // A colspan of 7 covers the seven base columns. When the discount column is
                    // shown, the extra empty cell makes eight.
                    builder2.AddAttribute(295, "colspan", "7");
                    builder2.AddAttribute(296, "style", "text-align: left;");
                    builder2.AddAttribute(297, CssScope);
                    builder2.AddContent(298, FormatPersonalInfo(delivery.Name, delivery.Phone, delivery.AltPhone, delivery.Notes));
                    builder2.CloseElement();
                    if (LinesHaveDicounts)
                    {
                        builder2.AddMarkupContent(299, "<td b-5mg2kcmdqs></td>");
                    }
                    builder2.CloseElement();
                    // The address and slot rows appear only when a building was entered, so an
                    // entry without an address shows just the name row.
                    if (!string.IsNullOrEmpty(delivery.Building))
                    {
                        builder2.OpenElement(300, "tr");
                        builder2.AddAttribute(301, "class", "payment-lines CreditNoteBG");
                        builder2.AddAttribute(302, CssScope);
                        builder2.OpenElement(303, "td");
                        builder2.AddAttribute(304, "colspan", "7");
                        builder2.AddAttribute(305, "style", "text-align: left;");
                        builder2.AddAttribute(306, CssScope);
                        builder2.AddContent(307, FormatAddress(delivery.Apartment, delivery.Building, delivery.Road, delivery.Area, delivery.Block, delivery.AdditionalDirections));
                        builder2.AddMarkupContent(308, ";\n\t\t\t\t\t\t\t\t\t");
                        builder2.CloseElement();
                        if (LinesHaveDicounts)
                        {
                            builder2.AddMarkupContent(309, "<td b-5mg2kcmdqs></td>");
                        }
                        builder2.CloseElement();
                        builder2.OpenElement(310, "tr");
                        builder2.AddAttribute(311, "class", "payment-lines ForignBG");
                        builder2.AddAttribute(312, CssScope);
                        builder2.OpenElement(313, "td");
                        builder2.AddAttribute(314, "colspan", "7");
                        builder2.AddAttribute(315, "style", "text-align: left;");
                        builder2.AddAttribute(316, CssScope);
                        builder2.AddMarkupContent(317, "\n\t\t\t\t\t\t\t\t\t\tSelected Delivery Slot: ");
                        // The slot is shown as the default DateTime text, while the slot cards use
                        // "h:mm tt".
                        builder2.AddContent(318, delivery.DeliveryDateTime);
                        builder2.CloseElement();
                        if (LinesHaveDicounts)
                        {
                            builder2.AddMarkupContent(319, "<td b-5mg2kcmdqs></td>");
                        }
                        builder2.CloseElement();
                    }
                }
                builder2.CloseElement();
                builder2.CloseElement();
                builder2.CloseElement();
                builder2.AddMarkupContent(320, "\n\n\t\t\t");

                builder2.OpenElement(321, "div");
                builder2.AddAttribute(322, "class", "summary-lines " + (!DictionaryService.IsEnglish ? "rtl" : "") + " ");
                builder2.AddAttribute(323, CssScope);
                // The barcode input. Its focus events drive hasFocus and the refocus logic, and it
                // is highlighted as active whenever no line is selected.
                builder2.OpenElement(324, "input");
                builder2.AddAttribute(325, "onfocusin", EventCallback.Factory.Create<FocusEventArgs>(this, OnFocusIn));
                builder2.AddAttribute(326, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, OnFocusOutAsync));
                builder2.AddAttribute(327, "id", "Barcode-line");
                builder2.AddAttribute(328, "class", " summary-line " + (LineIsSelected ? "" : "active"));
                builder2.AddAttribute(329, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, keyboardEnterClicked));
                builder2.AddAttribute(330, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BarcodeLineClicked));
                builder2.AddAttribute(331, "value", BindConverter.FormatValue(BarcodeLine));
                // value plus oninput form a two-way binding: each keystroke writes BarcodeLine.
                // SetUpdatesAttributeName marks "value" as changed by the browser, so the diff
                // accounts for what the user typed.
                builder2.AddAttribute(332, "oninput", EventCallback.Factory.CreateBinder(this, newValue => BarcodeLine = newValue, BarcodeLine));
                builder2.SetUpdatesAttributeName("value");
                builder2.AddAttribute(333, CssScope);
                // OnAfterRender focuses this captured reference on the first render.
                builder2.AddElementReferenceCapture(334, element => BarcodeLineElement = element);
                builder2.CloseElement();
                builder2.AddMarkupContent(335, "\n\n\t\t\t\t");

                builder2.OpenElement(336, "div");
                builder2.AddAttribute(337, "class", "summary-line");
                builder2.AddAttribute(338, CssScope);
                builder2.OpenElement(339, "span");
                builder2.AddAttribute(340, "class", "title");
                builder2.AddAttribute(341, CssScope);
                builder2.AddContent(342, DictionaryService.ChosenDictionary["LINE:"]);
                builder2.AddContent(343, "  \u00A0");
                builder2.CloseElement();
                builder2.AddMarkupContent(344, "\n\t\t\t\t\t");
                builder2.OpenElement(345, "span");
                builder2.AddAttribute(346, "class", "info");
                builder2.AddAttribute(347, CssScope);
                // GetSelectedLine comes from the base class and fills the "LINE:" indicator.
                builder2.AddContent(348, GetSelectedLine());
                builder2.CloseElement();
                builder2.CloseElement();
                builder2.AddMarkupContent(349, "\n\n\t\t\t\t");

                builder2.OpenElement(350, "div");
                builder2.AddAttribute(351, "class", "summary-line payment-info");
                builder2.AddAttribute(352, CssScope);
                builder2.OpenElement(353, "span");
                builder2.AddAttribute(354, CssScope);
                builder2.AddContent(355, DictionaryExtension.GetValueOrDefault(DictionaryService.ChosenDictionary, "Gross Amount"));
                builder2.CloseElement();
                builder2.AddMarkupContent(356, "\n                    ");
                builder2.OpenElement(357, "span");
                builder2.AddAttribute(358, CssScope);
                // The gross total, grand total and tax totals are rounded to
                // CompanyInfo.DecimalPlaces by _HelperMethods. Line values instead use
                // CurrencyDecimalPlaces as a format string.
                builder2.AddContent(359, _HelperMethods.RoundValueString(GrossAmount, CompanyInfo.DecimalPlaces));
                builder2.CloseElement();
                builder2.CloseElement();

                // The discount block appears only when TotalDisocunt is positive.
                if (TotalDisocunt > 0)
                {
                    builder2.OpenElement(360, "div");
                    builder2.AddAttribute(361, "class", "summary-line payment-info discount-info");
                    builder2.AddAttribute(362, CssScope);
                    builder2.OpenElement(363, "span");
                    builder2.AddAttribute(364, CssScope);
                    builder2.AddContent(365, DictionaryExtension.GetValueOrDefault(DictionaryService.ChosenDictionary, "Discount"));
                    builder2.CloseElement();
                    // The discount including tax is D + tax% / 100 × D, and the percentage is that
                    // amount over GrossAmount. With D 10, tax 10 and GrossAmount 110: 10 + 0.1 ×
                    // 10 = 11, and 11 / 110 × 100 = 10%.
                    var discountWithTax = TotalDisocunt + CompanyInfo.SalesTaxPercentage / 100 * TotalDisocunt;
                    var discountPercentage = discountWithTax / GrossAmount * 100;
                    builder2.OpenElement(366, "div");
                    builder2.AddAttribute(367, "class", "d-flex gap-4");
                    builder2.AddAttribute(368, CssScope);
                    builder2.OpenElement(369, "div");
                    builder2.AddAttribute(370, "class", "d-flex flex-column");
                    builder2.AddAttribute(371, CssScope);
                    builder2.OpenElement(372, "span");
                    builder2.AddAttribute(373, "style", "font-size: calc(0.1rem + 0.55vw);");
                    builder2.AddAttribute(374, CssScope);
                    builder2.AddContent(375, DictionaryExtension.GetValueOrDefault(DictionaryService.ChosenDictionary, "Percentage"));
                    builder2.CloseElement();
                    builder2.AddMarkupContent(376, "\n                                ");
                    builder2.OpenElement(377, "span");
                    builder2.AddAttribute(378, CssScope);
                    builder2.AddContent(379, discountPercentage.ToString(CompanyInfo.CurrencyDecimalPlaces));
                    builder2.AddContent(380, "%");
                    builder2.CloseElement();
                    builder2.CloseElement();
                    builder2.AddMarkupContent(381, "\n\n                            ");
                    builder2.OpenElement(382, "div");
                    builder2.AddAttribute(383, "class", "d-flex flex-column");
                    builder2.AddAttribute(384, CssScope);
                    builder2.OpenElement(385, "span");
                    builder2.AddAttribute(386, "style", "font-size: calc(0.1rem + 0.55vw);");
                    builder2.AddAttribute(387, CssScope);
                    builder2.AddContent(388, DictionaryExtension.GetValueOrDefault(DictionaryService.ChosenDictionary, "Tax Exclusive"));
                    builder2.CloseElement();
                    builder2.AddMarkupContent(389, "\n                                ");
                    builder2.OpenElement(390, "span");
                    builder2.AddAttribute(391, CssScope);
                    builder2.AddContent(392, _HelperMethods.RoundValueString(TotalDisocunt, CompanyInfo.DecimalPlaces));
                    builder2.CloseElement();
                    builder2.CloseElement();
                    builder2.AddMarkupContent(393, "\n\n                            ");
                    builder2.OpenElement(394, "div");
                    builder2.AddAttribute(395, "class", "d-flex flex-column");
                    builder2.AddAttribute(396, CssScope);
                    builder2.OpenElement(397, "span");
                    builder2.AddAttribute(398, "style", "font-size: calc(0.1rem + 0.55vw);");
                    builder2.AddAttribute(399, CssScope);
                    builder2.AddContent(400, DictionaryExtension.GetValueOrDefault(DictionaryService.ChosenDictionary, "Tax Inclusive"));
                    builder2.CloseElement();
                    builder2.AddMarkupContent(401, "\n                                ");
                    builder2.OpenElement(402, "span");
                    builder2.AddAttribute(403, CssScope);
                    builder2.AddContent(404, discountWithTax.ToString(CompanyInfo.CurrencyDecimalPlaces));
                    builder2.CloseElement();
                    builder2.CloseElement();
                    builder2.CloseElement();
                    builder2.CloseElement();
                }

                // The tax line shows only while TaxColumnIsOpen; the info icon next to Grand Total
                // toggles it through ChangeTaxColumn.
                if (TaxColumnIsOpen)
                {
                    builder2.OpenElement(405, "div");
                    builder2.AddAttribute(406, "class", "summary-line payment-info tax-info");
                    builder2.AddAttribute(407, CssScope);
                    builder2.OpenElement(408, "span");
                    builder2.AddAttribute(409, CssScope);
                    builder2.AddContent(410, DictionaryExtension.GetValueOrDefault(DictionaryService.ChosenDictionary, "Tax Amount"));
                    builder2.CloseElement();
                    builder2.AddMarkupContent(411, "\n                        ");
                    builder2.OpenElement(412, "span");
                    builder2.AddAttribute(413, CssScope);
                    builder2.AddContent(414, _HelperMethods.RoundValueString(TotalTax, CompanyInfo.DecimalPlaces));
                    builder2.CloseElement();
                    builder2.CloseElement();
                }

                builder2.OpenElement(415, "div");
                builder2.AddAttribute(416, "class", "summary-line payment-info");
                builder2.AddAttribute(417, CssScope);
                builder2.OpenElement(418, "span");
                builder2.AddAttribute(419, CssScope);
                builder2.OpenElement(420, "i");
                builder2.AddAttribute(421, "class", "fa-solid fa-info-circle fa-solid-white");
                builder2.AddAttribute(422, "aria-hidden", "true");
                builder2.AddAttribute(423, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ChangeTaxColumn));
                builder2.AddAttribute(424, CssScope);
                builder2.CloseElement();
                builder2.AddMarkupContent(425, "\n\t\t\t\t\t\t");
                builder2.AddContent(426, DictionaryExtension.GetValueOrDefault(DictionaryService.ChosenDictionary, "Grand Total"));
                builder2.CloseElement();
                builder2.AddMarkupContent(427, "\n\t\t\t\t\t");
                builder2.OpenElement(428, "span");
                builder2.AddAttribute(429, CssScope);
                builder2.AddContent(430, _HelperMethods.RoundValueString(Total, CompanyInfo.DecimalPlaces));
                builder2.CloseElement();
                builder2.CloseElement();
                builder2.CloseElement();
                builder2.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(431, "\n\n");

            // Options dialog. Its content div is focusable, so keydown goes to
            // ExecuteDialogShortcut with "Options". Closing it through the dialog writes false
            // back to ShowOptions.
            builder.OpenComponent<SfDialog>(432);
            builder.AddAttribute(433, "IsModal", true);
            builder.AddAttribute(434, "Width", "600px");
            builder.AddAttribute(435, "ShowCloseIcon", true);
            builder.AddAttribute(436, "EnableRtl", !DictionaryService.IsEnglish);
            builder.AddAttribute(437, "Visible", ShowOptions);
            builder.AddAttribute(438, "VisibleChanged", EventCallback.Factory.Create<bool>(this, visible => ShowOptions = visible));
            builder.AddAttribute(439, "ChildContent", (RenderFragment)(builder2 =>
            {
                builder2.OpenComponent<DialogTemplates>(440);
                builder2.AddAttribute(441, "Header", (RenderFragment)(builder3 =>
                {
                    builder3.AddContent(442, DictionaryService.ChosenDictionary["OPTIONS"]);
                }));
                builder2.AddAttribute(443, "Content", (RenderFragment)(builder3 =>
                {
                    builder3.OpenElement(444, "div");
                    builder3.AddAttribute(445, "tabindex", "0");
                    builder3.AddAttribute(446, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, args => ExecuteDialogShortcut(args, "Options")));
                    builder3.AddAttribute(447, CssScope);
                    builder3.OpenElement(448, "div");
                    builder3.AddAttribute(449, "class", "options-grid");
                    builder3.AddAttribute(450, "id", "Options");
                    builder3.AddAttribute(451, CssScope);
                    builder3.OpenComponent<LanguageButton>(452);
                    builder3.AddAttribute(453, "IsChecked", !DictionaryService.IsEnglish);
                    builder3.AddAttribute(454, "IsStyleCheckbox", false);
                    builder3.AddAttribute(455, "Change", EventCallback.Factory.Create(this, HandleLanguageChange));
                    builder3.AddAttribute(456, "Tooltip", ShortcutsDictionary.TryGetValue("Switch Language", out var languageKey) ? languageKey : DictionaryService.ChosenDictionary["No Shortcut"]);
                    builder3.CloseComponent();
                    builder3.AddMarkupContent(457, "\n\n\t\t\t\t\t");
                    builder3.OpenElement(458, "div");
                    builder3.AddAttribute(459, "class", "option-type");
                    builder3.AddAttribute(460, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowPriceCheckEvent));
                    builder3.AddAttribute(461, "tooltip", ShortcutsDictionary.TryGetValue("Price Check", out var priceCheckKey) ? priceCheckKey : DictionaryService.ChosenDictionary["No Shortcut"]);
                    builder3.AddAttribute(462, CssScope);
                    builder3.OpenElement(463, "span");
                    builder3.AddAttribute(464, "style", "text-align: center;");
                    builder3.AddAttribute(465, CssScope);
                    builder3.AddContent(466, DictionaryExtension.GetValueOrDefault(DictionaryService.ChosenDictionary, "Product Price Check"));
                    builder3.CloseElement();
                    builder3.CloseElement();
                    builder3.AddMarkupContent(467, "\n\n\t\t\t\t\t");
                    builder3.OpenComponent<PosButton>(468);
                    builder3.AddAttribute(469, "Error", EventCallback.Factory.Create<string>(this, SetError));
                    // HasPerm is passed as true here instead of being read from Perms. The click
                    // goes to ShowServiceEvent.
                    builder3.AddAttribute(470, "HasPerm", true);
                    builder3.AddAttribute(471, "OnClick", EventCallback.Factory.Create<userAuth>(this, ShowServiceEvent));
                    builder3.AddAttribute(472, "CssClass", "option-type");
                    builder3.AddAttribute(473, "Tooltip", ShortcutsDictionary.TryGetValue("Service", out var serviceKey) ? serviceKey : DictionaryService.ChosenDictionary["No Shortcut"]);
                    builder3.AddAttribute(474, "ChildContent", (RenderFragment)(builder4 =>
                    {
                        builder4.OpenElement(475, "span");
                        builder4.AddAttribute(476, CssScope);
                        builder4.AddContent(477, DictionaryExtension.GetValueOrDefault(DictionaryService.ChosenDictionary, "SERVICE"));
                        builder4.CloseElement();
                    }));
                    builder3.CloseComponent();
                    builder3.CloseElement();
                    builder3.CloseElement();
                }));
                builder2.CloseComponent();
                builder2.AddMarkupContent(478, "\n\t");
                builder2.OpenComponent<DialogButtons>(479);
                builder2.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(480, "\n\n");

            // Customer details dialog. Its visibility follows ShowCustomerDetailsDialog, and all
            // three step grids inside are rendered on every pass and shown or hidden by style.
            builder.OpenComponent<SfDialog>(481);
            builder.AddAttribute(482, "IsModal", true);
            builder.AddAttribute(483, "Width", "765px");
            builder.AddAttribute(484, "ShowCloseIcon", true);
            builder.AddAttribute(485, "EnableRtl", !DictionaryService.IsEnglish);
            builder.AddAttribute(486, "Visible", ShowCustomerDetailsDialog);
            builder.AddAttribute(487, "VisibleChanged", EventCallback.Factory.Create<bool>(this, visible => ShowCustomerDetailsDialog = visible));
            builder.AddAttribute(488, "ChildContent", (RenderFragment)(builder2 =>
            {
                builder2.OpenComponent<DialogTemplates>(489);
                builder2.AddAttribute(490, "Header", (RenderFragment)(builder3 =>
                {
                    builder3.OpenElement(491, "div");
                    builder3.AddAttribute(492, "class", " d-flex justify-content-start");
                    builder3.AddAttribute(493, CssScope);
                    // The back button appears only on steps two and three.
                    if (ShowCustomerDetailsSecondStep || ShowCustomerDetailsThirdStep)
                    {
                        builder3.OpenElement(494, "div");
                        builder3.AddAttribute(495, "class", "d-flex gap-3");
                        builder3.AddAttribute(496, CssScope);
                        builder3.OpenElement(497, "button");
                        builder3.AddAttribute(498, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Goback));
                        builder3.AddAttribute(499, "type", "button");
                        builder3.AddAttribute(500, "class", "btn-left-arrow blue-button transparent");
                        builder3.AddAttribute(501, "style", "margin: 0 10px;");
                        builder3.AddAttribute(502, CssScope);
                        builder3.AddContent(503, DictionaryService.ChosenDictionary["Back"]);
                        builder3.CloseElement();
                        builder3.CloseElement();
                    }
                    builder3.OpenElement(504, "div");
                    builder3.AddAttribute(505, CssScope);
                    builder3.AddContent(506, DictionaryService.ChosenDictionary["Customer Details"]);
                    builder3.CloseElement();
                    builder3.CloseElement();
                }));
                builder2.AddAttribute(507, "Content", (RenderFragment)(builder3 =>
                {
                    builder3.OpenElement(508, "div");
                    builder3.AddAttribute(509, "class", "customer-details " + (!DictionaryService.IsEnglish ? "customer-detailsV2" : ""));
                    builder3.AddAttribute(510, CssScope);
                    builder3.OpenElement(511, "div");
                    builder3.AddAttribute(512, CssScope);
                    builder3.OpenElement(513, "h4");
                    builder3.AddAttribute(514, "style", "font-weight: 700; color: red; padding-bottom: 18px;");
                    builder3.AddAttribute(515, CssScope);
                    builder3.AddContent(516, CustomerDetailsError);
                    builder3.CloseElement();
                    // With delivery disabled, a warning tells the cashier that the customer must
                    // pick up.
                    if (!DeliveryEnabled)
                    {
                        builder3.OpenElement(517, "h4");
                        builder3.AddAttribute(518, "style", "font-weight: 700; color: #c99700; padding-bottom: 18px;");
                        builder3.AddAttribute(519, CssScope);
                        builder3.AddContent(520, DictionaryService.ChosenDictionary["Warning: The Delivery is Not Enabled! Customer Needs to Pickup."]);
                        builder3.CloseElement();
                    }
                    // Once a slot card has been clicked, the chosen start time is repeated here,
                    // above the steps.
                    if (DeliveryDateSelected)
                    {
                        builder3.OpenElement(521, "h4");
                        builder3.AddAttribute(522, "style", "font-weight: 700; color: blue; padding-bottom: 18px;");
                        builder3.AddAttribute(523, CssScope);
                        builder3.AddContent(524, DictionaryService.ChosenDictionary["Selected Delivery Slot"]);
                        builder3.AddContent(525, ": ");
                        builder3.AddContent(526, NewDeliveryLine.DeliveryDateTime);
                        builder3.CloseElement();
                    }
                    builder3.CloseElement();
                    builder3.AddMarkupContent(527, "\n\n\t\t\t\t");

                    builder3.OpenElement(528, "div");
                    builder3.AddAttribute(529, "style", "margin-top: 22px;");
                    builder3.AddAttribute(530, CssScope);
                    builder3.OpenElement(531, "ol");
                    builder3.AddAttribute(532, "class", "steps");
                    builder3.AddAttribute(533, CssScope);
                    builder3.OpenElement(534, "li");
                    // Step one carries "is-active" on steps one and two (with "is-complete" added
                    // on two) and only "is-complete" on step three. Step two is active on step two
                    // and complete on step three. Step three is active only on step three.
                    builder3.AddAttribute(535, "class", "step " + (ShowCustomerDetailsSecondStep ? "is-complete" : "") + " " + (ShowCustomerDetailsThirdStep ? "is-complete" : "is-active"));
                    builder3.AddAttribute(536, "data-step", "1");
                    builder3.AddAttribute(537, CssScope);
                    builder3.AddContent(538, DictionaryService.ChosenDictionary["Personal Information"]);
                    builder3.CloseElement();
                    builder3.AddMarkupContent(539, "\n\t\t\t\t\t\t");
                    builder3.OpenElement(540, "li");
                    builder3.AddAttribute(541, "class", "step " + (ShowCustomerDetailsSecondStep ? "is-active" : "") + " " + (ShowCustomerDetailsThirdStep ? "is-complete" : ""));
                    builder3.AddAttribute(542, "data-step", "2");
                    builder3.AddAttribute(543, CssScope);
                    builder3.AddContent(544, DictionaryService.ChosenDictionary["Address"]);
                    builder3.CloseElement();
                    builder3.AddMarkupContent(545, "\n\t\t\t\t\t\t");
                    builder3.OpenElement(546, "li");
                    builder3.AddAttribute(547, "class", "step " + (ShowCustomerDetailsThirdStep ? "is-active" : ""));
                    builder3.AddAttribute(548, "data-step", "3");
                    builder3.AddAttribute(549, CssScope);
                    builder3.AddContent(550, DictionaryService.ChosenDictionary["Delivery"]);
                    builder3.CloseElement();
                    builder3.CloseElement();
                    builder3.CloseElement();
                    builder3.AddMarkupContent(551, "\n\n\t\t\t\t\n\t\t\t\t");

                    builder3.OpenElement(552, "div");
                    builder3.AddAttribute(553, "class", "customer-details-grid");
                    // The grids stay in the tree and are hidden by style, where the later
                    // declaration wins. On step three this grid's style is "display: grid;
                    // display: none;", which hides it.
                    builder3.AddAttribute(554, "style", (ShowCustomerDetailsSecondStep ? "display: none;" : "display: grid;") + " " + (ShowCustomerDetailsThirdStep ? "display: none;" : ""));
                    builder3.AddAttribute(555, CssScope);

                    builder3.OpenElement(556, "div");
                    builder3.AddAttribute(557, "class", " d-flex justify-content-between");
                    builder3.AddAttribute(558, CssScope);
                    builder3.OpenElement(559, "h4");
                    builder3.AddAttribute(560, "class", "title");
                    builder3.AddAttribute(561, "style", "font-weight: normal;");
                    builder3.AddAttribute(562, CssScope);
                    builder3.AddContent(563, DictionaryService.ChosenDictionary["Name"]);
                    builder3.CloseElement();
                    builder3.AddMarkupContent(564, "\n\t\t\t\t\t\t");
                    builder3.OpenElement(565, "div");
                    builder3.AddAttribute(566, "style", "width: 80%;");
                    builder3.AddAttribute(567, CssScope);
                    builder3.OpenComponent<SfTextBox>(568);
                    builder3.AddAttribute(569, "Autocomplete", Syncfusion.Blazor.Inputs.AutoComplete.Off);
                    builder3.AddAttribute(570, "Value", NewDeliveryLine.Name);
                    builder3.AddAttribute(571, "ValueChanged", EventCallback.Factory.Create<string>(this, text => NewDeliveryLine.Name = text));
                    builder3.AddAttribute(572, "ValueExpression", (Expression<Func<string>>)(() => NewDeliveryLine.Name));
                    builder3.CloseComponent();
                    builder3.CloseElement();
                    builder3.CloseElement();
                    builder3.AddMarkupContent(573, "\n\n\t\t\t\t\t");

                    builder3.OpenElement(574, "div");
                    builder3.AddAttribute(575, "class", " d-flex justify-content-between");
                    builder3.AddAttribute(576, CssScope);
                    builder3.OpenElement(577, "h4");
                    builder3.AddAttribute(578, "class", "title");
                    builder3.AddAttribute(579, "style", "font-weight: normal;");
                    builder3.AddAttribute(580, CssScope);
                    builder3.AddContent(581, DictionaryService.ChosenDictionary["Phone Number"]);
                    builder3.CloseElement();
                    builder3.AddMarkupContent(582, "\n\t\t\t\t\t\t");
                    builder3.OpenElement(583, "div");
                    builder3.AddAttribute(584, "style", "width: 80%; display: flex; direction: ltr;");
                    builder3.AddAttribute(585, CssScope);
                    // Country picker for the main phone, filtered by substring. Its Value field is
                    // TwoLetterCode, so SelectedCountry receives codes such as "BH", and each item
                    // shows a flag image with the country name.
                    builder3.OpenComponent<SfDropDownList<string, Countries>>(586);
                    builder3.AddAttribute(587, "Width", "35%");
                    builder3.AddAttribute(588, "AllowFiltering", true);
                    builder3.AddAttribute(589, "FilterType", FilterType.Contains);
                    builder3.AddAttribute(590, "Placeholder", "Select Country");
                    builder3.AddAttribute(591, "DataSource", (IEnumerable<Countries>)countryService.CountriesList);
                    builder3.AddAttribute(592, "Value", SelectedCountry);
                    builder3.AddAttribute(593, "ValueChanged", EventCallback.Factory.Create<string>(this, country => SelectedCountry = country));
                    builder3.AddAttribute(594, "ValueExpression", (Expression<Func<string>>)(() => SelectedCountry));
                    builder3.AddAttribute(595, "ChildContent", (RenderFragment)(builder4 =>
                    {
                        builder4.OpenComponent<DropDownListFieldSettings>(596);
                        builder4.AddAttribute(597, "Value", "TwoLetterCode");
                        builder4.AddAttribute(598, "Text", "Name");
                        builder4.CloseComponent();
                        builder4.AddMarkupContent(599, "\n\t\t\t\t\t\t\t\t");
                        builder4.OpenComponent<DropDownListTemplates<Countries>>(600);
                        builder4.AddAttribute(601, "ItemTemplate", (RenderFragment<Countries>)(context => builder5 =>
                        {
                            builder5.OpenElement(602, "div");
                            builder5.AddAttribute(603, CssScope);
                            builder5.OpenElement(604, "img");
                            builder5.AddAttribute(605, "src", context.CountryImage);
                            builder5.AddAttribute(606, "width", "16");
                            builder5.AddAttribute(607, "height", "12");
                            builder5.AddAttribute(608, "alt", context.Name);
                            builder5.AddAttribute(609, CssScope);
                            builder5.CloseElement();
                            builder5.AddMarkupContent(610, "\n\t\t\t\t\t\t\t\t\t\t\t");
                            builder5.OpenElement(611, "span");
                            builder5.AddAttribute(612, CssScope);
                            builder5.AddContent(613, context.Name);
                            builder5.CloseElement();
                            builder5.CloseElement();
                        }));
                        builder4.AddAttribute(614, "ValueTemplate", (RenderFragment<Countries>)(context => builder5 =>
                        {
                            builder5.OpenElement(615, "div");
                            builder5.AddAttribute(616, CssScope);
                            builder5.OpenElement(617, "img");
                            builder5.AddAttribute(618, "src", context.CountryImage);
                            builder5.AddAttribute(619, "width", "16");
                            builder5.AddAttribute(620, "height", "12");
                            builder5.AddAttribute(621, "alt", context.Name);
                            builder5.AddAttribute(622, CssScope);
                            builder5.CloseElement();
                            builder5.AddMarkupContent(623, "\n\t\t\t\t\t\t\t\t\t\t\t");
                            builder5.OpenElement(624, "span");
                            builder5.AddAttribute(625, CssScope);
                            builder5.AddContent(626, context.Name);
                            builder5.CloseElement();
                            builder5.CloseElement();
                        }));
                        builder4.CloseComponent();
                    }));
                    builder3.CloseComponent();
                    builder3.AddMarkupContent(627, "\n\n\t\t\t\t\t\t\t");
                    builder3.OpenElement(628, "div");
                    builder3.AddAttribute(629, "style", "width: 100%; padding-left: 7px;");
                    builder3.AddAttribute(630, CssScope);
                    builder3.OpenComponent<SfTextBox>(631);
                    builder3.AddAttribute(632, "Autocomplete", Syncfusion.Blazor.Inputs.AutoComplete.Off);
                    builder3.AddAttribute(633, "Value", NewDeliveryLine.Phone);
                    builder3.AddAttribute(634, "ValueChanged", EventCallback.Factory.Create<string>(this, text => NewDeliveryLine.Phone = text));
                    builder3.AddAttribute(635, "ValueExpression", (Expression<Func<string>>)(() => NewDeliveryLine.Phone));
                    builder3.CloseComponent();
                    builder3.CloseElement();
                    builder3.CloseElement();
                    builder3.CloseElement();
                    builder3.AddMarkupContent(636, "\n\n\t\t\t\t\t");

                    builder3.OpenElement(637, "div");
                    builder3.AddAttribute(638, "class", " d-flex justify-content-between");
                    builder3.AddAttribute(639, CssScope);
                    builder3.OpenElement(640, "h4");
                    builder3.AddAttribute(641, "class", "title");
                    builder3.AddAttribute(642, "style", "font-weight: normal;");
                    builder3.AddAttribute(643, CssScope);
                    builder3.AddContent(644, DictionaryService.ChosenDictionary["Alt. Phone Number"]);
                    builder3.CloseElement();
                    builder3.AddMarkupContent(645, "\n\t\t\t\t\t\t");
                    builder3.OpenElement(646, "div");
                    builder3.AddAttribute(647, "style", "width: 80%; display: flex; direction: ltr;");
                    builder3.AddAttribute(648, CssScope);
                    builder3.OpenComponent<SfDropDownList<string, Countries>>(649);
                    builder3.AddAttribute(650, "Width", "35%");
                    builder3.AddAttribute(651, "AllowFiltering", true);
                    builder3.AddAttribute(652, "FilterType", FilterType.Contains);
                    builder3.AddAttribute(653, "Placeholder", "Select Country");
                    builder3.AddAttribute(654, "DataSource", (IEnumerable<Countries>)countryService.CountriesList);
                    builder3.AddAttribute(655, "Value", SelectedCountry2);
                    builder3.AddAttribute(656, "ValueChanged", EventCallback.Factory.Create<string>(this, country => SelectedCountry2 = country));
                    builder3.AddAttribute(657, "ValueExpression", (Expression<Func<string>>)(() => SelectedCountry2));
                    builder3.AddAttribute(658, "ChildContent", (RenderFragment)(builder4 =>
                    {
                        builder4.OpenComponent<DropDownListFieldSettings>(659);
                        builder4.AddAttribute(660, "Value", "TwoLetterCode");
                        builder4.AddAttribute(661, "Text", "Name");
                        builder4.CloseComponent();
                        builder4.AddMarkupContent(662, "\n\t\t\t\t\t\t\t\t");
                        builder4.OpenComponent<DropDownListTemplates<Countries>>(663);
                        builder4.AddAttribute(664, "ItemTemplate", (RenderFragment<Countries>)(context => builder5 =>
                        {
                            builder5.OpenElement(665, "div");
                            builder5.AddAttribute(666, CssScope);
                            builder5.OpenElement(667, "img");
                            builder5.AddAttribute(668, "src", context.CountryImage);
                            builder5.AddAttribute(669, "width", "16");
                            builder5.AddAttribute(670, "height", "12");
                            builder5.AddAttribute(671, "alt", context.Name);
                            builder5.AddAttribute(672, CssScope);
                            builder5.CloseElement();
                            builder5.AddMarkupContent(673, "\n\t\t\t\t\t\t\t\t\t\t\t");
                            builder5.OpenElement(674, "span");
                            builder5.AddAttribute(675, CssScope);
                            builder5.AddContent(676, context.Name);
                            builder5.CloseElement();
                            builder5.CloseElement();
                        }));
                        builder4.AddAttribute(677, "ValueTemplate", (RenderFragment<Countries>)(context => builder5 =>
                        {
                            builder5.OpenElement(678, "div");
                            builder5.AddAttribute(679, CssScope);
                            builder5.OpenElement(680, "img");
                            builder5.AddAttribute(681, "src", context.CountryImage);
                            builder5.AddAttribute(682, "width", "16");
                            builder5.AddAttribute(683, "height", "12");
                            builder5.AddAttribute(684, "alt", context.Name);
                            builder5.AddAttribute(685, CssScope);
                            builder5.CloseElement();
                            builder5.AddMarkupContent(686, "\n\t\t\t\t\t\t\t\t\t\t\t");
                            builder5.OpenElement(687, "span");
                            builder5.AddAttribute(688, CssScope);
                            builder5.AddContent(689, context.Name);
                            builder5.CloseElement();
                            builder5.CloseElement();
                        }));
                        builder4.CloseComponent();
                    }));
                    builder3.CloseComponent();
                    builder3.AddMarkupContent(690, "\n\n\t\t\t\t\t\t\t");
                    builder3.OpenElement(691, "div");
                    builder3.AddAttribute(692, "style", "width: 100%; padding-left: 7px;");
                    builder3.AddAttribute(693, CssScope);
                    builder3.OpenComponent<SfTextBox>(694);
                    builder3.AddAttribute(695, "Autocomplete", Syncfusion.Blazor.Inputs.AutoComplete.Off);
                    builder3.AddAttribute(696, "Value", NewDeliveryLine.AltPhone);
                    builder3.AddAttribute(697, "ValueChanged", EventCallback.Factory.Create<string>(this, text => NewDeliveryLine.AltPhone = text));
                    builder3.AddAttribute(698, "ValueExpression", (Expression<Func<string>>)(() => NewDeliveryLine.AltPhone));
                    builder3.CloseComponent();
                    builder3.CloseElement();
                    builder3.CloseElement();
                    builder3.CloseElement();
                    builder3.AddMarkupContent(699, "\n\n\t\t\t\t\t");

                    builder3.OpenElement(700, "div");
                    builder3.AddAttribute(701, "class", " d-flex justify-content-between");
                    builder3.AddAttribute(702, CssScope);
                    builder3.OpenElement(703, "h4");
                    builder3.AddAttribute(704, "class", "title");
                    builder3.AddAttribute(705, "style", "font-weight: normal;");
                    builder3.AddAttribute(706, CssScope);
                    builder3.AddContent(707, DictionaryService.ChosenDictionary["Notes"]);
                    builder3.CloseElement();
                    builder3.AddMarkupContent(708, "\n\t\t\t\t\t\t");
                    builder3.OpenElement(709, "div");
                    builder3.AddAttribute(710, "style", "width: 80%;");
                    builder3.AddAttribute(711, CssScope);
                    builder3.OpenComponent<SfTextBox>(712);
                    builder3.AddAttribute(713, "Multiline", true);
                    builder3.AddAttribute(714, "Autocomplete", Syncfusion.Blazor.Inputs.AutoComplete.Off);
                    builder3.AddAttribute(715, "Value", NewDeliveryLine.Notes);
                    builder3.AddAttribute(716, "ValueChanged", EventCallback.Factory.Create<string>(this, text => NewDeliveryLine.Notes = text));
                    builder3.AddAttribute(717, "ValueExpression", (Expression<Func<string>>)(() => NewDeliveryLine.Notes));
                    builder3.CloseComponent();
                    builder3.CloseElement();
                    builder3.CloseElement();
                    builder3.CloseElement();
                    builder3.AddMarkupContent(718, "\n\n\n\t\t\t\t\n\t\t\t\t");

                    builder3.OpenElement(719, "div");
                    builder3.AddAttribute(720, "class", "customer-details-gridV2");
                    // The address grid is shown only while the second step flag is set; on every
                    // other step it gets "display: none;".
                    builder3.AddAttribute(721, "style", (ShowCustomerDetailsSecondStep ? "display: grid;" : "display: none;") + " " + (ShowCustomerDetailsThirdStep ? "display: none;" : ""));
                    builder3.AddAttribute(722, CssScope);

                    builder3.OpenElement(723, "div");
                    builder3.AddAttribute(724, "class", " d-flex justify-content-between");
                    builder3.AddAttribute(725, CssScope);
                    builder3.OpenElement(726, "h4");
                    builder3.AddAttribute(727, "class", "title titleV2 " + (!DictionaryService.IsEnglish ? "title-align-right" : ""));
                    builder3.AddAttribute(728, CssScope);
                    builder3.AddContent(729, DictionaryService.ChosenDictionary["Building Name/Number"]);
                    builder3.CloseElement();
                    builder3.AddMarkupContent(730, "\n\t\t\t\t\t\t");
                    builder3.OpenElement(731, "div");
                    builder3.AddAttribute(732, "style", "width: 75%;");
                    builder3.AddAttribute(733, CssScope);
                    builder3.OpenComponent<SfTextBox>(734);
                    builder3.AddAttribute(735, "Autocomplete", Syncfusion.Blazor.Inputs.AutoComplete.Off);
                    builder3.AddAttribute(736, "Value", NewDeliveryLine.Building);
                    builder3.AddAttribute(737, "ValueChanged", EventCallback.Factory.Create<string>(this, text => NewDeliveryLine.Building = text));
                    builder3.AddAttribute(738, "ValueExpression", (Expression<Func<string>>)(() => NewDeliveryLine.Building));
                    builder3.CloseComponent();
                    builder3.CloseElement();
                    builder3.CloseElement();
                    builder3.AddMarkupContent(739, "\n\n\t\t\t\t\t");

                    builder3.OpenElement(740, "div");
                    builder3.AddAttribute(741, "class", " d-flex justify-content-between");
                    builder3.AddAttribute(742, CssScope);
                    builder3.OpenElement(743, "h4");
                    builder3.AddAttribute(744, "class", "title titleV2 " + (!DictionaryService.IsEnglish ? "title-align-right" : ""));
                    builder3.AddAttribute(745, CssScope);
                    builder3.AddContent(746, DictionaryService.ChosenDictionary["Apartment Number"]);
                    builder3.CloseElement();
                    builder3.AddMarkupContent(747, "\n\t\t\t\t\t\t");
                    builder3.OpenElement(748, "div");
                    builder3.AddAttribute(749, "style", "width: 75%;");
                    builder3.AddAttribute(750, CssScope);
                    builder3.OpenComponent<SfTextBox>(751);
                    builder3.AddAttribute(752, "Autocomplete", Syncfusion.Blazor.Inputs.AutoComplete.Off);
                    builder3.AddAttribute(753, "Value", NewDeliveryLine.Apartment);
                    builder3.AddAttribute(754, "ValueChanged", EventCallback.Factory.Create<string>(this, text => NewDeliveryLine.Apartment = text));
                    builder3.AddAttribute(755, "ValueExpression", (Expression<Func<string>>)(() => NewDeliveryLine.Apartment));
                    builder3.CloseComponent();
                    builder3.CloseElement();
                    builder3.CloseElement();
                    builder3.AddMarkupContent(756, "\n\n\t\t\t\t\t");

                    builder3.OpenElement(757, "div");
                    builder3.AddAttribute(758, "class", " d-flex justify-content-between");
                    builder3.AddAttribute(759, CssScope);
                    builder3.OpenElement(760, "h4");
                    builder3.AddAttribute(761, "class", "title titleV2 " + (!DictionaryService.IsEnglish ? "title-align-right" : ""));
                    builder3.AddAttribute(762, CssScope);
                    builder3.AddContent(763, DictionaryService.ChosenDictionary["Road"]);
                    builder3.CloseElement();
                    builder3.AddMarkupContent(764, "\n\t\t\t\t\t\t");
                    builder3.OpenElement(765, "div");
                    builder3.AddAttribute(766, "style", "width: 75%;");
                    builder3.AddAttribute(767, CssScope);
                    builder3.OpenComponent<SfTextBox>(768);
                    builder3.AddAttribute(769, "Autocomplete", Syncfusion.Blazor.Inputs.AutoComplete.Off);
                    builder3.AddAttribute(770, "Value", NewDeliveryLine.Road);
                    builder3.AddAttribute(771, "ValueChanged", EventCallback.Factory.Create<string>(this, text => NewDeliveryLine.Road = text));
                    builder3.AddAttribute(772, "ValueExpression", (Expression<Func<string>>)(() => NewDeliveryLine.Road));
                    builder3.CloseComponent();
                    builder3.CloseElement();
                    builder3.CloseElement();
                    builder3.AddMarkupContent(773, "\n\n\t\t\t\t\t");

                    builder3.OpenElement(774, "div");
                    builder3.AddAttribute(775, "class", " d-flex justify-content-between");
                    builder3.AddAttribute(776, CssScope);
                    builder3.OpenElement(777, "h4");
                    builder3.AddAttribute(778, "class", "title titleV2 " + (!DictionaryService.IsEnglish ? "title-align-right" : ""));
                    builder3.AddAttribute(779, CssScope);
                    builder3.AddContent(780, DictionaryService.ChosenDictionary["Area"]);
                    builder3.CloseElement();
                    builder3.AddMarkupContent(781, "\n\t\t\t\t\t\t");
                    builder3.OpenElement(782, "div");
                    builder3.AddAttribute(783, "style", "width: 75%;");
                    builder3.AddAttribute(784, CssScope);
                    builder3.OpenComponent<SfTextBox>(785);
                    builder3.AddAttribute(786, "Autocomplete", Syncfusion.Blazor.Inputs.AutoComplete.Off);
                    builder3.AddAttribute(787, "Value", NewDeliveryLine.Area);
                    builder3.AddAttribute(788, "ValueChanged", EventCallback.Factory.Create<string>(this, text => NewDeliveryLine.Area = text));
                    builder3.AddAttribute(789, "ValueExpression", (Expression<Func<string>>)(() => NewDeliveryLine.Area));
                    builder3.CloseComponent();
                    builder3.CloseElement();
                    builder3.CloseElement();
                    builder3.AddMarkupContent(790, "\n\n\t\t\t\t\t");

                    builder3.OpenElement(791, "div");
                    builder3.AddAttribute(792, "class", " d-flex justify-content-between");
                    builder3.AddAttribute(793, CssScope);
                    builder3.OpenElement(794, "h4");
                    builder3.AddAttribute(795, "class", "title titleV2 " + (!DictionaryService.IsEnglish ? "title-align-right" : ""));
                    builder3.AddAttribute(796, CssScope);
                    builder3.AddContent(797, DictionaryService.ChosenDictionary["Block/Zip Code"]);
                    builder3.CloseElement();
                    builder3.AddMarkupContent(798, "\n\t\t\t\t\t\t");
                    builder3.OpenElement(799, "div");
                    builder3.AddAttribute(800, "style", "width: 75%;");
                    builder3.AddAttribute(801, CssScope);
                    builder3.OpenComponent<SfTextBox>(802);
                    builder3.AddAttribute(803, "Autocomplete", Syncfusion.Blazor.Inputs.AutoComplete.Off);
                    builder3.AddAttribute(804, "Value", NewDeliveryLine.Block);
                    builder3.AddAttribute(805, "ValueChanged", EventCallback.Factory.Create<string>(this, text => NewDeliveryLine.Block = text));
                    builder3.AddAttribute(806, "ValueExpression", (Expression<Func<string>>)(() => NewDeliveryLine.Block));
                    builder3.CloseComponent();
                    builder3.CloseElement();
                    builder3.CloseElement();
                    builder3.AddMarkupContent(807, "\n\n\t\t\t\t\t");

                    builder3.OpenElement(808, "div");
                    builder3.AddAttribute(809, "class", " d-flex justify-content-between");
                    builder3.AddAttribute(810, CssScope);
                    builder3.OpenElement(811, "h4");
                    builder3.AddAttribute(812, "class", "title titleV2 " + (!DictionaryService.IsEnglish ? "title-align-right" : ""));
                    builder3.AddAttribute(813, CssScope);
                    builder3.AddContent(814, DictionaryService.ChosenDictionary["Additional Directions"]);
                    builder3.CloseElement();
                    builder3.AddMarkupContent(815, "\n\t\t\t\t\t\t");
                    builder3.OpenElement(816, "div");
                    builder3.AddAttribute(817, "style", "width: 75%;");
                    builder3.AddAttribute(818, CssScope);
                    builder3.OpenComponent<SfTextBox>(819);
                    builder3.AddAttribute(820, "Multiline", true);
                    builder3.AddAttribute(821, "Autocomplete", Syncfusion.Blazor.Inputs.AutoComplete.Off);
                    builder3.AddAttribute(822, "Value", NewDeliveryLine.AdditionalDirections);
                    builder3.AddAttribute(823, "ValueChanged", EventCallback.Factory.Create<string>(this, text => NewDeliveryLine.AdditionalDirections = text));
                    builder3.AddAttribute(824, "ValueExpression", (Expression<Func<string>>)(() => NewDeliveryLine.AdditionalDirections));
                    builder3.CloseComponent();
                    builder3.CloseElement();
                    builder3.CloseElement();
                    builder3.CloseElement();
                    builder3.AddMarkupContent(825, "\n\n\n\t\t\t\t\n\t\t\t\t");

                    builder3.OpenElement(826, "div");
                    builder3.AddAttribute(827, "class", "customer-details-gridV2");
                    // The slot grid is shown only on step three.
                    builder3.AddAttribute(828, "style", ShowCustomerDetailsThirdStep ? "display: grid;" : "display: none;");
                    builder3.AddAttribute(829, CssScope);

                    builder3.OpenElement(830, "div");
                    builder3.AddAttribute(831, "class", " d-flex justify-content-between");
                    builder3.AddAttribute(832, CssScope);
                    builder3.OpenElement(833, "h4");
                    builder3.AddAttribute(834, "class", "title titleV2 " + (!DictionaryService.IsEnglish ? "title-align-right" : ""));
                    builder3.AddAttribute(835, CssScope);
                    builder3.AddContent(836, DictionaryService.ChosenDictionary["Parts Of The Day"]);
                    builder3.CloseElement();
                    builder3.AddMarkupContent(837, "\n\t\t\t\t\t\t");
                    builder3.OpenElement(838, "div");
                    builder3.AddAttribute(839, "style", "width: 75%;");
                    builder3.AddAttribute(840, CssScope);
                    // Part-of-day picker. Its Value field is "Value", so selectedPartOfTheday
                    // receives strings such as "05:00 AM - 12:00 PM", the form
                    // GetAvailableReservationSlotsAsync parses. Both ValueChanged (through the
                    // setter) and OnChange start a slot search.
                    builder3.OpenComponent<SfDropDownList<string, PartsOfTheDay>>(841);
                    builder3.AddAttribute(842, "OnChange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnOptionSelected));
                    builder3.AddAttribute(843, "AllowFiltering", true);
                    builder3.AddAttribute(844, "FilterType", FilterType.Contains);
                    builder3.AddAttribute(845, "Placeholder", "Select Part");
                    builder3.AddAttribute(846, "DataSource", (IEnumerable<PartsOfTheDay>)PartsOfTheDayList);
                    builder3.AddAttribute(847, "Value", selectedPartOfTheday);
                    builder3.AddAttribute(848, "ValueChanged", EventCallback.Factory.Create<string>(this, part => selectedPartOfTheday = part));
                    builder3.AddAttribute(849, "ValueExpression", (Expression<Func<string>>)(() => selectedPartOfTheday));
                    builder3.AddAttribute(850, "ChildContent", (RenderFragment)(builder4 =>
                    {
                        builder4.OpenComponent<DropDownListFieldSettings>(851);
                        builder4.AddAttribute(852, "Value", "Value");
                        builder4.AddAttribute(853, "Text", "Text");
                        builder4.CloseComponent();
                    }));
                    builder3.CloseComponent();
                    builder3.CloseElement();
                    builder3.CloseElement();
                    builder3.AddMarkupContent(854, "\n\n\t\t\t\t\t");

                    builder3.OpenElement(855, "div");
                    builder3.AddAttribute(856, "class", " d-flex justify-content-between");
                    builder3.AddAttribute(857, CssScope);
                    builder3.OpenElement(858, "h4");
                    builder3.AddAttribute(859, "class", "title titleV2 " + (!DictionaryService.IsEnglish ? "title-align-right" : ""));
                    builder3.AddAttribute(860, CssScope);
                    builder3.AddContent(861, DictionaryService.ChosenDictionary["Delivery Date"]);
                    builder3.CloseElement();
                    builder3.AddMarkupContent(862, "\n\t\t\t\t\t\t");
                    builder3.OpenElement(863, "div");
                    builder3.AddAttribute(864, "style", "width: 75%;");
                    builder3.AddAttribute(865, CssScope);
                    // Dates run from tomorrow to 180 days ahead. ValueChanged goes through the
                    // SelectedDay setter, which starts a search when the date changes.
                    builder3.OpenComponent<SfDatePicker<DateTime>>(866);
                    builder3.AddAttribute(867, "OnChange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnOptionSelected));
                    builder3.AddAttribute(868, "EnableRtl", !DictionaryService.IsEnglish);
                    builder3.AddAttribute(869, "Placeholder", "Choose a date");
                    builder3.AddAttribute(870, "Min", DateTime.Today.AddDays(1));
                    builder3.AddAttribute(871, "Max", DateTime.Today.AddDays(180));
                    builder3.AddAttribute(872, "ShowClearButton", true);
                    builder3.AddAttribute(873, "Value", SelectedDay);
                    builder3.AddAttribute(874, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, day => SelectedDay = day));
                    builder3.AddAttribute(875, "ValueExpression", (Expression<Func<DateTime>>)(() => SelectedDay));
                    builder3.CloseComponent();
                    builder3.CloseElement();
                    builder3.CloseElement();
                    builder3.AddMarkupContent(876, "\n\n\t\t\t\t\t");

                    builder3.OpenElement(877, "div");
                    builder3.AddAttribute(878, "style", "grid-column: 1 / 3; grid-row: 2 / 3;");
                    builder3.AddAttribute(879, CssScope);
                    // No grid is drawn before the first search; an empty result draws an empty
                    // grid.
                    if (availableSlots != null)
                    {
                        builder3.OpenElement(880, "div");
                        builder3.AddAttribute(881, "class", "timeslot-grid");
                        builder3.AddAttribute(882, CssScope);
                        foreach (var item in availableSlots)
                        {
                            builder3.OpenComponent<SfCard>(883);
                            // Each card's lambda captures its own slot, so clicking a card assigns
                            // that slot's start time.
                            builder3.AddAttribute(884, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { AssignTimeSlot(item.Start); }));
                            builder3.AddAttribute(885, "ChildContent", (RenderFragment)(builder4 =>
                            {
                                builder4.OpenComponent<CardContent>(886);
                                builder4.AddAttribute(887, "ChildContent", (RenderFragment)(builder5 =>
                                {
                                    builder5.OpenElement(888, "div");
                                    // A card is green when more than one driver is free and yellow
                                    // when exactly one is left. Cards with none are never listed.
                                    builder5.AddAttribute(889, "style", "background: " + (item.AvailableReservations > 1 ? "#90ee909e" : "lightgoldenrodyellow") + "; margin: 4px; padding: 4px;");
                                    builder5.AddAttribute(890, CssScope);
                                    builder5.OpenElement(891, "h5");
                                    builder5.AddAttribute(892, "style", "margin-bottom: 1px;");
                                    builder5.AddAttribute(893, CssScope);
                                    builder5.AddContent(894, item.Start.ToString("h:mm tt"));
                                    builder5.CloseElement();
                                    builder5.AddMarkupContent(895, "\n\t\t\t\t\t\t\t\t\t\t\t\t");
                                    builder5.AddMarkupContent(896, "<p style=\"margin: 0;font-size: 1.1rem;\" b-5mg2kcmdqs>till</p>\n\t\t\t\t\t\t\t\t\t\t\t\t");
                                    builder5.OpenElement(897, "h5");
                                    builder5.AddAttribute(898, CssScope);
                                    builder5.AddContent(899, item.End.ToString("h:mm tt"));
                                    builder5.CloseElement();
                                    builder5.AddMarkupContent(900, "\n\n\t\t\t\t\t\t\t\t\t\t\t\t");
                                    builder5.OpenElement(901, "h5");
                                    builder5.AddAttribute(902, CssScope);
                                    builder5.AddContent(903, item.AvailableReservations);
                                    builder5.AddContent(904, " Slot(s) Remaining");
                                    builder5.CloseElement();
                                    builder5.CloseElement();
                                }));
                                builder4.CloseComponent();
                            }));
                            builder3.CloseComponent();
                        }
                        builder3.CloseElement();
                    }
                    builder3.CloseElement();
                    builder3.CloseElement();
                    builder3.CloseElement();
                }));
                builder2.CloseComponent();
                builder2.AddMarkupContent(905, "\n\t");
                builder2.OpenComponent<DialogButtons>(906);
                builder2.AddAttribute(907, "ChildContent", (RenderFragment)(builder3 =>
                {
                    // One footer button is drawn, chosen in this order. On step three it submits
                    // with HandleFinalClicked, and on step two it checks the address with
                    // HandleDeliveryClicked. On step one with delivery disabled it submits
                    // directly with HandleFinalClicked; otherwise step one continues with
                    // HandleNextClicked.
                    if (ShowCustomerDetailsThirdStep)
                    {
                        builder3.OpenComponent<DialogButton>(908);
                        builder3.AddAttribute(909, "CssClass", "default-button");
                        builder3.AddAttribute(910, "IsPrimary", true);
                        builder3.AddAttribute(911, "Content", DictionaryService.ChosenDictionary[CustomerDetailsButtons]);
                        builder3.AddAttribute(912, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleFinalClicked));
                        builder3.CloseComponent();
                    }
                    else if (ShowCustomerDetailsSecondStep)
                    {
                        builder3.OpenComponent<DialogButton>(913);
                        builder3.AddAttribute(914, "CssClass", "default-button");
                        builder3.AddAttribute(915, "IsPrimary", true);
                        builder3.AddAttribute(916, "Content", DictionaryService.ChosenDictionary[CustomerDetailsButtons]);
                        builder3.AddAttribute(917, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleDeliveryClicked));
                        builder3.CloseComponent();
                    }
                    else if (!DeliveryEnabled)
                    {
                        builder3.OpenComponent<DialogButton>(918);
                        builder3.AddAttribute(919, "CssClass", "default-button");
                        builder3.AddAttribute(920, "IsPrimary", true);
                        builder3.AddAttribute(921, "Content", DictionaryService.ChosenDictionary[CustomerDetailsButtons]);
                        builder3.AddAttribute(922, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleFinalClicked));
                        builder3.CloseComponent();
                    }
                    else
                    {
                        builder3.OpenComponent<DialogButton>(923);
                        builder3.AddAttribute(924, "CssClass", "default-button");
                        builder3.AddAttribute(925, "IsPrimary", true);
                        builder3.AddAttribute(926, "Content", DictionaryService.ChosenDictionary[CustomerDetailsButtons]);
                        builder3.AddAttribute(927, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleNextClicked));
                        builder3.AddAttribute(928, "class", "form-submit-button");
                        builder3.CloseComponent();
                    }
                }));
                builder2.CloseComponent();
                builder2.AddMarkupContent(929, "\n\t");
                builder2.OpenComponent<DialogButtons>(930);
                builder2.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(931, "\n\n\n");

            // Error dialog showing ErrorMessage. Both its Ok button and the Enter key in
            // keyboardEnterClicked close it.
            builder.OpenComponent<SfDialog>(932);
            builder.AddAttribute(933, "Width", "500px");
            builder.AddAttribute(934, "IsModal", true);
            builder.AddAttribute(935, "ShowCloseIcon", true);
            builder.AddAttribute(936, "EnableRtl", !DictionaryService.IsEnglish);
            builder.AddAttribute(937, "Visible", ShowErrorDialog);
            builder.AddAttribute(938, "VisibleChanged", EventCallback.Factory.Create<bool>(this, visible => ShowErrorDialog = visible));
            builder.AddAttribute(939, "ChildContent", (RenderFragment)(builder2 =>
            {
                builder2.OpenComponent<DialogTemplates>(940);
                builder2.AddAttribute(941, "Header", (RenderFragment)(builder3 =>
                {
                    builder3.AddContent(942, DictionaryService.ChosenDictionary["Error"]);
                }));
                builder2.AddAttribute(943, "Content", (RenderFragment)(builder3 =>
                {
                    builder3.OpenComponent<WarningAlert>(944);
                    builder3.AddAttribute(945, "Color", "#CC3300");
                    builder3.AddAttribute(946, "Message", ErrorMessage);
                    builder3.CloseComponent();
                }));
                builder2.CloseComponent();
                builder2.AddMarkupContent(947, "\n\t");
                builder2.OpenComponent<DialogButtons>(948);
                builder2.AddAttribute(949, "ChildContent", (RenderFragment)(builder3 =>
                {
                    builder3.OpenComponent<DialogButton>(950);
                    builder3.AddAttribute(951, "CssClass", "default-button");
                    builder3.AddAttribute(952, "IconCss", "fa-solid fa-check fa-solid-white");
                    builder3.AddAttribute(953, "Content", DictionaryService.ChosenDictionary["Ok"]);
                    builder3.AddAttribute(954, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ShowErrorDialog = false; }));
                    builder3.CloseComponent();
                }));
                builder2.CloseComponent();
            }));
            builder.CloseComponent();

            var priceCheckDialog = "Price Check";

            // The discount modal receives the current invoice; a confirmed discount goes to
            // HandleDiscountConfirmation.
            builder.OpenComponent<DiscountModal>(955);
            builder.AddAttribute(956, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, args => ExecuteDialogShortcut(args, "Discount")));
            builder.AddAttribute(957, "Error", EventCallback.Factory.Create<string>(this, SetError));
            builder.AddAttribute(958, "Invoice", PosInvoice);
            builder.AddAttribute(959, "OnDisocuntConfirmed", EventCallback.Factory.Create<InvoiceDiscountView>(this, HandleDiscountConfirmation));
            builder.AddAttribute(960, "ShowDiscountModal", ShowDiscountModal);
            builder.AddAttribute(961, "ShowDiscountModalChanged", EventCallback.Factory.Create<bool>(this, visible => ShowDiscountModal = visible));
            builder.CloseComponent();
            builder.AddMarkupContent(962, "\n\n");

            // On-screen keyboard two-way bound to BarcodeLine, so text typed there lands in the
            // same field Enter reads.
            builder.OpenComponent<Keyboard>(963);
            builder.AddAttribute(964, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, args => ExecuteDialogShortcut(args, "Keyboard")));
            builder.AddAttribute(965, "Visible", ShowKeyboard);
            builder.AddAttribute(966, "VisibleChanged", EventCallback.Factory.Create<bool>(this, visible => ShowKeyboard = visible));
            builder.AddAttribute(967, "Value", BarcodeLine);
            builder.AddAttribute(968, "ValueChanged", EventCallback.Factory.Create<string>(this, text => BarcodeLine = text));
            builder.CloseComponent();
            builder.AddMarkupContent(969, "\n\n");

            // Held-invoice retrieval. A chosen invoice goes to HandleEditClicked, and UserAuth is
            // TempAuth as AddProduct last set it.
            builder.OpenComponent<HoldRetrivalModal>(970);
            builder.AddAttribute(971, "InvoiceChosen", EventCallback.Factory.Create<InvoiceHeaderViewModel>(this, HandleEditClicked));
            builder.AddAttribute(972, "UserAuth", TempAuth);
            builder.AddAttribute(973, "SetError", EventCallback.Factory.Create<string>(this, SetError));
            builder.AddAttribute(974, "ShowRetrievalModal", ShowHoldedInvoices);
            builder.AddAttribute(975, "ShowRetrievalModalChanged", EventCallback.Factory.Create<bool>(this, visible => ShowHoldedInvoices = visible));
            builder.CloseComponent();
            builder.AddMarkupContent(976, "\n\n");

            // Quantity authorization dialog. Route carries ProductAuthDialog, which EnterClicked
            // sets to 1 for an over-limit quantity. Confirmed re-runs AddProduct with the
            // authorizing user, Update runs UpdateDetails and CancelChange runs CancelDetails.
            builder.OpenComponent<QuantityValidation>(977);
            builder.AddAttribute(978, "Confirmed", EventCallback.Factory.Create<userAuth>(this, AddProduct));
            builder.AddAttribute(979, "Update", EventCallback.Factory.Create<userAuth>(this, UpdateDetails));
            builder.AddAttribute(980, "CancelChange", EventCallback.Factory.Create<userAuth>(this, CancelDetails));
            builder.AddAttribute(981, "Route", ProductAuthDialog);
            builder.AddAttribute(982, "ShowAuthDialog", ShowProductAuthDialog);
            builder.AddAttribute(983, "ShowAuthDialogChanged", EventCallback.Factory.Create<bool>(this, visible => ShowProductAuthDialog = visible));
            builder.CloseComponent();
            builder.AddMarkupContent(984, "\n\n");

            // Both this checker and the LanguageButton in the options dialog call
            // HandleLanguageChange.
            builder.OpenComponent<LanguageChecker>(985);
            builder.AddAttribute(986, "IsChecked", !DictionaryService.IsEnglish);
            builder.AddAttribute(987, "Change", EventCallback.Factory.Create(this, HandleLanguageChange));
            builder.CloseComponent();
            builder.AddMarkupContent(988, "\n\n");

            builder.OpenComponent<CalculatorV2>(989);
            builder.AddAttribute(990, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, args => ExecuteDialogShortcut(args, "Calculator")));
            builder.AddAttribute(991, "Visible", ShowCalculatorDialog);
            builder.AddAttribute(992, "VisibleChanged", EventCallback.Factory.Create<bool>(this, visible => ShowCalculatorDialog = visible));
            builder.CloseComponent();
            builder.AddMarkupContent(993, "\n\n");

            // Price check receives CompanyInfo and posProfile and reports keys under the "Price
            // Check" dialog name.
            builder.OpenComponent<PriceCheck>(994);
            builder.AddAttribute(995, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, args => ExecuteDialogShortcut(args, priceCheckDialog)));
            builder.AddAttribute(996, "CompanyInfo", CompanyInfo);
            builder.AddAttribute(997, "posProfile", posProfile);
            builder.AddAttribute(998, "Visible", ShowPriceCheckDialog);
            builder.AddAttribute(999, "VisibleChanged", EventCallback.Factory.Create<bool>(this, visible => ShowPriceCheckDialog = visible));
            builder.CloseComponent();
            builder.AddMarkupContent(1000, "\n\n");

            // Printer-offline warning, opened when a print returns false. It is draggable and
            // closes with Ok or with Enter.
            builder.OpenComponent<SfDialog>(1001);
            builder.AddAttribute(1002, "IsModal", true);
            builder.AddAttribute(1003, "Width", "500px");
            builder.AddAttribute(1004, "ShowCloseIcon", true);
            builder.AddAttribute(1005, "AllowDragging", true);
            builder.AddAttribute(1006, "EnableRtl", !DictionaryService.IsEnglish);
            builder.AddAttribute(1007, "Visible", ShowPrinterDialogBox);
            builder.AddAttribute(1008, "VisibleChanged", EventCallback.Factory.Create<bool>(this, visible => ShowPrinterDialogBox = visible));
            builder.AddAttribute(1009, "ChildContent", (RenderFragment)(builder2 =>
            {
                builder2.OpenComponent<DialogTemplates>(1010);
                builder2.AddAttribute(1011, "Header", (RenderFragment)(builder3 =>
                {
                    builder3.AddContent(1012, DictionaryService.ChosenDictionary["Warning"]);
                }));
                builder2.AddAttribute(1013, "Content", (RenderFragment)(builder3 =>
                {
                    builder3.OpenComponent<WarningAlert>(1014);
                    builder3.AddAttribute(1015, "Message", DictionaryService.ChosenDictionary["The Printer is Currently Offline!"]);
                    builder3.CloseComponent();
                }));
                builder2.CloseComponent();
                builder2.AddMarkupContent(1016, "\n\t\t");
                builder2.OpenComponent<DialogButtons>(1017);
                builder2.AddAttribute(1018, "ChildContent", (RenderFragment)(builder3 =>
                {
                    builder3.OpenComponent<DialogButton>(1019);
                    builder3.AddAttribute(1020, "CssClass", "default-button");
                    builder3.AddAttribute(1021, "IconCss", "fa-solid fa-check fa-solid-white");
                    builder3.AddAttribute(1022, "IsPrimary", true);
                    builder3.AddAttribute(1023, "Content", DictionaryExtension.GetValueOrDefault(DictionaryService.ChosenDictionary, "Ok"));
                    builder3.AddAttribute(1024, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ShowPrinterDialogBox = false; }));
                    builder3.CloseComponent();
                }));
                builder2.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(1025, "\n\n");

            // Customer modal. Changes it reports through its Changed callbacks replace the page's
            // PosInvoice and ActiveCustomer.
            builder.OpenComponent<CustomerModal>(1026);
            builder.AddAttribute(1027, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, args => ExecuteDialogShortcut(args, priceCheckDialog)));
            builder.AddAttribute(1028, "Error", EventCallback.Factory.Create<string>(this, SetError));
            builder.AddAttribute(1029, "posProfile", posProfile);
            builder.AddAttribute(1030, "Visible", ShowCustomerDialogBox);
            builder.AddAttribute(1031, "VisibleChanged", EventCallback.Factory.Create<bool>(this, visible => ShowCustomerDialogBox = visible));
            builder.AddAttribute(1032, "CustomerErrorMessage", CustomerErrorMessage);
            builder.AddAttribute(1033, "CustomerErrorMessageChanged", EventCallback.Factory.Create<string>(this, message => CustomerErrorMessage = message));
            builder.AddAttribute(1034, "PosInvoice", PosInvoice);
            builder.AddAttribute(1035, "PosInvoiceChanged", EventCallback.Factory.Create<InvoiceHeaderViewModel>(this, invoice => PosInvoice = invoice));
            builder.AddAttribute(1036, "ActiveCustomer", ActiveCustomer);
            builder.AddAttribute(1037, "ActiveCustomerChanged", EventCallback.Factory.Create<PosCustomerView>(this, customer => ActiveCustomer = customer));
            builder.CloseComponent();
            builder.AddMarkupContent(1038, "\n\n");

            // Spinner shown while printing, driven by ShowSpinnerDialogBox in Print and
            // HandleFinalClicked.
            builder.OpenComponent<PosSpinnerDialogBox>(1039);
            builder.AddAttribute(1040, "Message", DictionaryService.ChosenDictionary["Printing Invoice..."]);
            builder.AddAttribute(1041, "ShowSpinner", ShowSpinnerDialogBox);
            builder.AddAttribute(1042, "ShowSpinnerChanged", EventCallback.Factory.Create<bool>(this, visible => ShowSpinnerDialogBox = visible));
            builder.CloseComponent();
            builder.AddMarkupContent(1043, "\n\n");

            // Custom service dialog; saving adds the product through AddCustomServiceToDetails.
            builder.OpenComponent<CustomServiceDialog>(1044);
            builder.AddAttribute(1045, "OnSave", EventCallback.Factory.Create<ProductView>(this, AddCustomServiceToDetails));
            builder.AddAttribute(1046, "Visibility", ShowCustomServiceDialog);
            builder.AddAttribute(1047, "VisibilityChanged", EventCallback.Factory.Create<bool>(this, visible => ShowCustomServiceDialog = visible));
            builder.CloseComponent();
            builder.AddMarkupContent(1048, "\n\n");

            // Service price dialog opened by AddProduct. It edits SelectedProduct, and its OnSave
            // adds the edited product with AddProductToDetails.
            builder.OpenComponent<ServicePriceChange>(1055);
            builder.AddAttribute(1056, "OnSave", EventCallback.Factory.Create<ProductView>(this, AddProductToDetails));
            builder.AddAttribute(1057, "Visibility", ShowpriceChangeDialog);
            builder.AddAttribute(1058, "VisibilityChanged", EventCallback.Factory.Create<bool>(this, visible => ShowpriceChangeDialog = visible));
            builder.AddAttribute(1059, "Product", SelectedProduct);
            builder.AddAttribute(1060, "ProductChanged", EventCallback.Factory.Create<ProductView>(this, product => SelectedProduct = product));
            builder.CloseComponent();

            // Page-level style block. The button rule takes its direction from
            // DictionaryService.dir at render time, so it follows a language switch on the next
            // render.
            builder.OpenElement(1049, "style");
            builder.AddAttribute(1050, CssScope);
            builder.AddMarkupContent(1051, "\n\t.e-dialog .e-footer-content {\n\t\tpadding: 8px !important;\n\t}\n\n\t.e-dlg-header, .e-dlg-header * {\n\t\tfont-size: 1.8rem;\n\t}\n\n\t.payment-type {\n\t\theight: 9rem !important;\n\t}\n\n\t.titleV2 {\n\t\tfont-weight: normal;\n\t\ttext-align: left;\n\t\twidth: 35%;\n\t}\n\n\t.title-align-right {\n\t\ttext-align: right;\n\t}\n\n\t.customer-detailsV2 .steps > .step:after {\n\t\tright: 50%;\n\t}\n\n\t.e-input-value {\n\t\tmargin: 7px 0 !important;\n\t}\n\n\t.btn-left-arrow {\n\t\tbackground-color: #007bff;\n\t\tcolor: #fff;\n\t\tborder: none;\n\t\tpadding: 5px 10px;\n\t\tfont-size: 16px;\n\t\tcursor: pointer;\n\t}\n\n\t.left-arrow:before {\n\t\tcontent: \"\\2190\";\n\t\tdisplay: inline-block;\n\t\tmargin-right: 5px;\n\t}\n\n\t.timeslot-grid {\n\t\tdisplay: grid;\n\t\tgrid-template-columns: repeat(6,1fr);\n\t\tgap: 1rem;\n\t}\n\n\t.e-card .e-card-content {\n\t\tcolor: black;\n\t\tpadding: 0 !important;\n\t\tborder: 0.5px solid black;\n\t}\n\n\t\t.button {\n\t\t\tdirection: ");
            builder.AddContent(1052, DictionaryService.dir);
            builder.AddMarkupContent(1053, ";\n\t}\n");
            builder.CloseElement();
        }
    }
}
