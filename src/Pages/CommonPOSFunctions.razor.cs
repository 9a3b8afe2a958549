/*
 * Base component for a point-of-sale billing page. It holds the current invoice, the selected line
 * and the dialog flags, derives totals from the invoice's non-voided lines, and turns numpad,
 * keyboard-shortcut and button actions into invoice-service calls and receipt printing. A scanned
 * product goes through AddProductToDetails, CreateInvoiceDetail and
 * UpdateInvoiceAndCreateIfNeeded; the first line also creates the invoice on the server. Lines are
 * selected with ProductLineClicked, edited in place and recalculated by CalculateLine, then saved
 * by UnFocusFromLine. Hold, Cancel and Refund each check the invoice status, save through the
 * service, print, and then start a fresh invoice. posProfile, CompanyInfo, ShowOptions and the
 * scroll timer are static, so every instance of the class shares them.
 */
using Blazored.LocalStorage;
using Blazored.SessionStorage;
using Blazored.Toast.Services;
using ISO3166;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using PointOfSale.client.Extensions;
using Microsoft.JSInterop;
using Neodynamic.Blazor;
using PointOfSale.Client.Components;
using PointOfSale.Client.Enums;
using PointOfSale.Client.Helpers;
using PointOfSale.Client.Services;
using PointOfSale.Shared.ViewModels;
using PointOfSale.ViewModels;
using System.Reflection;
using System.Security.Claims;
using System.Text.RegularExpressions;
using System.Timers;
using Syncfusion.Blazor.Buttons;
namespace PointOfSale.Client.Pages
{
    /// <summary>
    /// Implements IDisposable so that Dispose can release the idle timer, the scroll timer and the
    /// LocationChanged subscription when the component is torn down.
    /// </summary>
    public class CommonPOSFunctions : ComponentBase, IDisposable
    {
        #region service injection
        /// <summary>
        /// Every [Inject] property is filled in by Blazor's dependency injection after
        /// construction, so none of these services can be used in a constructor or in a field
        /// initializer.
        /// </summary>
        [Inject] public PrintingService PrintingService { get; set; }
        [Inject] public PosProductService posProductService { get; set; }
        [Inject] public NavigationManager NavigationManager { get; set; }
        [Inject] public PosProfileService PosProfileService { get; set; }
        [Inject] public PosPermissionService PosPermissionService { get; set; }
        [Inject] public HttpClientHelper HttpClient { get; set; }
        [Inject] public IJSRuntime jSRuntime { get; set; }
        [Inject] public PosShiftInvoiceService PosInvoiceService { get; set; }
        [Inject] public PosUserShiftService PosShiftService { get; set; }
        [Inject] public DictionaryService DictionaryService { get; set; }
        [Inject] public CompanyService CompanyService { get; set; }
        [Inject] public PosShortcutsService posShortcutsService { get; set; }
        [Inject] public Blazored.SessionStorage.ISessionStorageService sessionStorage { get; set; }
        [Inject] public Blazored.LocalStorage.ILocalStorageService localStorageService { get; set; }
        [Inject] public SignalrConnectionHelper _SignalrConnectionHelper { get; set; }
        [Inject] public PosCustomerService posCustomerService { get; set; }
        [Inject] public CountryService countryService { get; set; }
        [Inject] public HelperMethods _HelperMethods { get; set; }
        [Inject] public IToastService toastService { get; set; }
        [Inject] public ConnectivityHelper _ConnectivityHelper { get; set; }
        [Inject] public JSPrintManager jSPrintManager { get; set; }
        [Inject] public InvoiceBitmapHelper _InvoiceBitmapHelper { get; set; }
        #endregion
        #region Properties
        /// <summary>
        /// Bound from the query-string key of the same name each time parameters are set.
        /// CreateCreditNote navigates to the replacement page with Referrer=CRNote.
        /// </summary>
        [Parameter]
        [SupplyParameterFromQuery]
        public string Referrer { get; set; } = string.Empty;
        /// <summary>
        /// Counts numpad presses since the current line was selected. While it is 0, the next digit
        /// replaces the quantity instead of appending to it. ProductLineClicked and UnFocusFromLine
        /// reset it to 0.
        /// </summary>
        private int NumpadkeyPressCount = 0;
        /// <summary>
        /// Static, so the profile assigned here is shared by every instance and survives navigation
        /// between pages. Its policies, MaximumQtyPermissible, RefundExpiryPeriod and
        /// NumberOfPrints drive many checks below.
        /// </summary>
        public static PosProfileView posProfile { get; set; } = new PosProfileView();
        /// <summary>
        /// Static and shared like posProfile. Its DecimalPlaces sets the rounding used by Balance,
        /// GrossAmount, Total, TotalPayments and the price helpers.
        /// </summary>
        public static CompanyView CompanyInfo { get; set; } = new CompanyView();
        /// <summary>
        /// Idle-check timer. HandleExit, CheckIdle and Dispose all dispose it, and the
        /// null-conditional calls allow it never to have been created.
        /// </summary>
        public System.Threading.Timer _timer;
        /// <summary>
        /// Static repeating timer that drives the line-list scrolling started by mousedown. Being
        /// static, one press-and-hold timer is shared by all instances.
        /// </summary>
        public static System.Timers.Timer aTimer;
        /// <summary>
        /// Loyalty points earned by the invoice: the sum of RoyaltyPts over non-voided lines, with
        /// null counted as 0. AddCustomerPts sends this value when the loyalty program is enabled.
        /// </summary>
        public decimal TotalRoyaltyPoints => PosInvoice.InvoiceDetails.Where(v => !v.IsVoided).Sum(v => v.RoyaltyPts ?? 0.0m);
        /// <summary>
        /// Amount still owed. A positive value means money is due, and a negative value means the
        /// customer paid more than the total. Example: Total 10.50 and TotalPayments 12.00 give
        /// -1.50. HandlePayClicked needs a positive value, while RefundClicked needs zero or less.
        /// </summary>
        public decimal Balance => Math.Round(Total - TotalPayments, (int)CompanyInfo.DecimalPlaces);
        /// <summary>
        /// Gross total rebuilt from Price times Quantity plus tax, ignoring each line's
        /// DiscountAmount and stored Amount. Example: price 2.50, quantity "3" and 5% tax give 7.50
        /// + 0.375 = 7.875, which rounds (to-even by default) to 7.88 with two decimal places.
        /// </summary>
        public decimal GrossAmount
        {
            get
            {
                decimal total = 0;
                if (PosInvoice is not null && PosInvoice.InvoiceDetails is not null)
                {
                    foreach (var data in PosInvoice.InvoiceDetails.Where(v => v.IsVoided == false).ToList())
                    {
                        // A line whose quantity text is empty or cannot be parsed is skipped
                        // rather than failing the whole total, since the quantity text can be
                        // mid-edit (for example after ClearClicked).
                        if (string.IsNullOrEmpty(data.Quantity)|| !decimal.TryParse(data.Quantity, out decimal quantity))
                        {
                            continue;
                        }
                        decimal subTotal = data.Price * quantity;
                        decimal tax = subTotal * (data.TaxPercentage / 100);
                        total += subTotal + tax;
                    }
                }
                return Math.Round(total, (int)CompanyInfo.DecimalPlaces);
            }
        }
        /// <summary>
        /// Sums the stored Amount and Tax of the non-voided lines. Because CalculateLine subtracts
        /// the discount from Amount, this total reflects discounts, unlike GrossAmount. A null
        /// invoice or null line list yields 0.
        /// </summary>
        public decimal Total => Math.Round(PosInvoice?.InvoiceDetails?.Where(v => !v.IsVoided).Sum(v => v.Amount + v.Tax) ?? 0, (int)CompanyInfo.DecimalPlaces);
        public decimal TotalTax => PosInvoice?.InvoiceDetails?.Where(v => !v.IsVoided).Sum(v => v.Tax) ?? 0;
        public decimal TotalDisocunt => PosInvoice?.InvoiceDetails?.Where(v => !v.IsVoided).Sum(v => v.DiscountAmount) ?? 0;
        /// <summary>
        /// Discount expressed with tax added back, line by line. Example: a pre-tax discount of 10
        /// at 5% counts as 10.50. UpdateinvoiceHeaderSummary stores the same figure as
        /// TaxInclusiveDiscountAmt.
        /// </summary>
        public decimal TotalDisocuntWithTax => PosInvoice?.InvoiceDetails?.Where(v => !v.IsVoided).Sum(v => v.DiscountAmount + v.DiscountAmount * (v.TaxPercentage / 100)) ?? 0;
        /// <summary>
        /// Parses each non-voided line's quantity text as a double, so fractional quantities such
        /// as scale weights are included.
        /// </summary>
        public double TotalQuantities => PosInvoice?.InvoiceDetails?.Where(v => v.IsVoided == false).Sum(v => Double.Parse(v.Quantity)) ?? 0;
        /// <summary>
        /// Each payment is converted with its Rate (1 when null), and ExtraAmount counts alongside
        /// Amount. Example: Amount 20 at Rate 0.5 plus ExtraAmount 0 adds 10. The result is 0 when
        /// there is no invoice or no payment list.
        /// </summary>
        public decimal TotalPayments
        {
            get
            {
                if (PosInvoice != null)
                {
                    if (PosInvoice?.InvoicePayments != null)
                    {
                        decimal TotalPayments = 0.0m;
                        foreach (var payment in PosInvoice.InvoicePayments)
                        {
                            var rate = payment.Rate ?? 1.0m;
                            TotalPayments += (payment.Amount + payment.ExtraAmount) * rate;
                        }
                        return Math.Round(TotalPayments, (int)CompanyInfo.DecimalPlaces);
                    }
                }
                return 0.0m;
            }
        }
        /// <summary>
        /// Each Show* flag stands for an open dialog or panel; the handlers below set or toggle
        /// them, and several also move keyboard focus through the JS "Focus" function.
        /// </summary>
        public bool ShowPaymentDialog { get; set; }
        public bool ShowCommentsDialog { get; set; }
        public bool ShowDiscountModal { get; set; }
        public bool ShowCalculatorDialog { get; set; }
        public bool ShowPriceCheckDialog { get; set; }
        public bool MouseDown { get; set; }
        public int Index { get; set; } = 0;
        public bool ShowKeyboard { get; set; } = false;
        public bool ShowCurrencies { get; set; } = false;
        /// <summary>
        /// Static, so the options menu state is shared by all instances; many handlers below clear
        /// it when they open another dialog.
        /// </summary>
        public static bool ShowOptions { get; set; }
        public bool ShowHoldedInvoices { get; set; } = false;
        public bool ShowIssuedPerformaInvoices { get; set; } = false;
        public bool ShowReplacementInvoices { get; set; } = false;
        public string CreditNoteBarcode { get; set; } = string.Empty;
        public bool ShowNewPaymentDialogue { get; set; }
        public bool LinesHaveDicounts => PosInvoice.InvoiceDetails.Any(v => v.DiscountAmount > 0);
        public bool LineIsSelected { get; set; }
        public bool ShowErrorDialog { get; set; } = false;
        public bool ShowPrinterDialogBox { get; set; }
        public bool ShowProductAuthDialog { get; set; } = false;
        /// <summary>
        /// UnFocusFromLine sets this to 2 together with ShowProductAuthDialog when a quantity
        /// exceeds the profile maximum.
        /// </summary>
        public int ProductAuthDialog { get; set; } = 1;

        public bool hasFocus { get; set; } = false;
        public bool ShowCustomerDialogBox { get; set; }
        public bool ShowSpinnerDialogBox { get; set; }
        public bool AddNewCustomerOnly { get; set; }
        public string CustomerErrorMessage { get; set; } = string.Empty;
        public bool ShowCustomServiceDialog { get; set; } = false;
        public string ErrorMessage { get; set; } = string.Empty;
        public string OldBarcode { get; set; } = string.Empty;
        public decimal Quantity { get; set; }
        public decimal TaxPercentage { get; set; }
        public string BarcodeLine { get; set; } = string.Empty;
        /// <summary>
        /// Credentials from the last supervisor prompt, kept for the next service call.
        /// DiscountClicked and the retrieve handlers fill it, HandleDiscountConfirmation and
        /// ReplaceClicked reset it, AddProductToDetails passes it as the billing-page credentials,
        /// and AddCustomServiceToDetails sets it to null.
        /// </summary>
        public userAuth TempAuth { get; set; } = new userAuth();
        public Dictionary<string, string> Perms { get; set; } = new Dictionary<string, string>();
        /// <summary>
        /// Keys laid out row by row for a 3x4 grid. NumPadClicked gives "*" no special case: on a
        /// selected line it fails the decimal parse and is ignored, otherwise it is appended to
        /// BarcodeLine.
        /// </summary>
        public List<string> NumPad { get; set; } = new List<string>()
        {
              "1","2","3",
              "4","5","6",
              "7","8","9",
              ".","0","*"
        };
        /// <summary>
        /// The invoice being worked on. An Id of 0 means it has not yet been created on the server,
        /// and several handlers return early or create it in that state.
        /// </summary>
        public InvoiceHeaderViewModel PosInvoice { get; set; } = new InvoiceHeaderViewModel();
        public PosCustomerView ActiveCustomer { get; set; } = new PosCustomerView();
        /// <summary>
        /// Reference to an entry of PosInvoice.InvoiceDetails, so edits through it change the
        /// invoice's own line. It is meaningful only while LineIsSelected is true.
        /// </summary>
        public InvoiceDetailViewModel SelectedLine { get; set; }
        /// <summary>
        /// Clone taken by ProductLineClicked when the line is selected. CancelDetails restores from
        /// it, and CalculateLine uses its RoyaltyPts and OriginalQuantity to rescale points.
        /// </summary>
        public InvoiceDetailViewModel SelectedLineCopy { get; set; }
        public bool SidebarIsOpen { get; set; } = true;
        public bool TaxColumnIsOpen { get; set; } = true;
        public Dictionary<string, string> ShortcutsDictionary { get; set; } = new Dictionary<string, string> { };
        /// <summary>
        /// Button references used by ExecutePosShortcut. A keyboard shortcut calls ButtonClicked on
        /// them, so any permission dialog the button runs also runs for the shortcut. They must be
        /// assigned before a matching shortcut fires.
        /// </summary>
        public PosButton VoidButton { get; set; }
        public PosButton HoldButton { get; set; }
        public PosButton ReplaceButton { get; set; }
        public PosButton RefundButton { get; set; }
        public PosButton CancelButton { get; set; }
        public PosButton DiscountButton { get; set; }
        public PosButton RetrieveRefundButton { get; set; }
        public PosButton DrawerButton { get; set; }
        public PosButton RetrievePerformaButton { get; set; }
        public PosPageHeader PosPageHeader { get; set; }
        public InvoicePaymentView NewPaymentLine { get; set; } = new InvoicePaymentView();
        /// <summary>
        /// Passed to the replacement page as the Origin query value by GoToReplacementPage and
        /// CreateCreditNote.
        /// </summary>
        public string Origin { get; set; } = "PosPageMin";
        public IEnumerable<Currency> Currencies { get; set; } = new List<Currency>();
        public bool ShowpriceChangeDialog { get; set; }
        public bool ShowProductTagsButton { get; set; } = false;
        public bool ShowSimilarProductsPopup { get; set; } = false;
        public List<PosShortcutsView> posShortcuts { get; set; } = new List<PosShortcutsView>();
        public ProductView SelectedProduct { get; set; } = new ProductView();
        /// <summary>
        /// Keys that count as shortcuts only when pressed with no modifier; any other key counts
        /// only with Alt, Ctrl or Shift held (see IsValidShortcutKey).
        /// </summary>
        private readonly HashSet<string> functionKeys = new HashSet<string> { "F1", "F4", "F5", "F7", "F11", "F12" };
        /// <summary>
        /// Maps a modifier state to its display name. Only the three single-modifier combinations
        /// have entries, so a lookup for any combined state finds nothing.
        /// </summary>
        public readonly Dictionary<(bool Alt, bool Ctrl, bool Shift), string> assignments = new Dictionary<(bool ALT, bool CTRL, bool SHIFT), string>
        {
            { (true, false, false), "Alt" },
            { (false, true, false), "Ctrl" },
            { (false, false, true), "Shift" }
        };
        #endregion
        #region Methods
        /// <summary>
        /// The pending line is saved without awaiting, so an invalid-quantity exception from
        /// UnFocusFromLine stays in the discarded task and the error dialog still opens. The
        /// spinner is closed first so that it does not cover the error. The JS beep call is not
        /// awaited either.
        /// </summary>
        public void SetError(string message)
        {
            _ = UnFocusFromLine();
            ShowSpinnerDialogBox = false;
            ShowErrorDialog = true;
            ErrorMessage = message;
            jSRuntime.InvokeVoidAsync("beep");
        }
        /// <summary>
        /// The new state is written to browser local storage under "SideBarIsOpen" so that it can
        /// be restored later.
        /// </summary>
        public async Task ChangeSideBar()
        {
            SidebarIsOpen = !SidebarIsOpen;
            await localStorageService.SetItemAsync<bool>("SideBarIsOpen", SidebarIsOpen);
        }
        /// <summary>
        /// Same pattern as ChangeSideBar, under the key "TaxColumnIsOpen".
        /// </summary>
        public async Task ChangeTaxColumn()
        {
            TaxColumnIsOpen = !TaxColumnIsOpen;
            await localStorageService.SetItemAsync<bool>("TaxColumnIsOpen", TaxColumnIsOpen);
        }
        /// <summary>
        /// Does nothing for a paid invoice, an invoice with no lines, or when the connectivity
        /// check reports offline. Otherwise it toggles the dialog and clears any earlier customer
        /// error.
        /// </summary>
        public async Task CustomerDialogBox()
        {
            if (PosInvoice.StatusId == InvoiceStatuses.Paid || PosInvoice.InvoiceDetails.IsNullOrEmpty())
            {
                return;
            }
            if (!await _ConnectivityHelper.IsOnline())
            {
                return;
            }
            ShowCustomerDialogBox = !ShowCustomerDialogBox;
            CustomerErrorMessage = string.Empty;
        }
        /// <summary>
        /// Ends editing of the selected line by validating its quantity text and saving it. It
        /// throws for an empty value, exactly "0", or text ending in "." such as "2.", so callers
        /// that switch lines or act on the invoice stop there. The selection stays in place when it
        /// throws or when the supervisor dialog opens.
        /// </summary>
        public async Task UnFocusFromLine(userAuth userAuth = null)
        {
            if (!LineIsSelected || SelectedLine is null || string.IsNullOrEmpty(SelectedLine?.ProductCode))
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(SelectedLine.Quantity) || (SelectedLine.Quantity == "0") || SelectedLine.Quantity.EndsWith("."))
            {
                throw new Exception(DictionaryService.ChosenDictionary.GetValueOrDefault("The quantity entered is invalid."));
            }
            // A MaximumQtyPermissible of 0 means no limit. Example: with a maximum of 10, a
            // quantity of "12" opens the supervisor dialog instead of saving, and the line stays
            // selected until that dialog settles it.
            if (Double.TryParse(SelectedLine.Quantity, out double qty) && qty > posProfile.MaximumQtyPermissible && posProfile.MaximumQtyPermissible != 0)
            {
                ProductAuthDialog = 2;
                ShowProductAuthDialog = true;
            }
            else
            {
                await UpdateDetails();
            }
            NumpadkeyPressCount = 0;
        }
        /// <summary>
        /// Saves SelectedLine through the service. The quantity the service returns then becomes
        /// the line's OriginalQuantity, which is the baseline that CancelDetails restores and that
        /// CalculateLine uses to rescale royalty points. The selection is cleared only after the
        /// header totals are refreshed.
        /// </summary>
        public async Task UpdateDetails(userAuth userAuth = null)
        {
            var response = await PosInvoiceService.UpdateDetail(SelectedLine, userAuth, "Billing page");
            if (LineIsSelected && SelectedLine is not null && decimal.TryParse(response.Quantity, out decimal newQty))
            {
                SelectedLine.OriginalQuantity = newQty;
            }
            // The header totals follow the line's new amount, as after a void or a discount.
            UpdateinvoiceHeaderSummary(PosInvoice);
            LineIsSelected = false;
            SelectedLine = null;
        }
        /// <summary>
        /// True when the last four characters are "PB" followed by "01" or "02". Example:
        /// "12345PB02" gives true and "12345PB03" gives false. Input shorter than four characters
        /// gives false.
        /// </summary>
        public bool CheckLoyaltyBarcodeString(string inputString)
        {
            return inputString.Length >= 4 && inputString.Substring(inputString.Length - 4, 2) == "PB" && (inputString.Substring(inputString.Length - 2, 2) == "01" || inputString.Substring(inputString.Length - 2, 2) == "02");
        }
        /// <summary>
        /// Reverts the selected line to its last saved quantity. SelectedLineCopy must be set, as
        /// ProductLineClicked does. Afterwards SelectedLine points at a fresh clone, while the list
        /// entry found by Id is the object actually reset and recalculated.
        /// </summary>
        public void CancelDetails(userAuth userAuth = null)
        {
            SelectedLine = SelectedLineCopy.Clone();
            var line = PosInvoice.InvoiceDetails.FirstOrDefault(p => p.Id == SelectedLine.Id);
            if (line is not null)
            {
                line.Quantity = SelectedLine.OriginalQuantity.ToString();
                // Because SelectedLineCopy has the same Id as this line, CalculateLine also
                // rescales the royalty points back to the restored quantity.
                CalculateLine(line);
                StateHasChanged();
            }
        }
        /// <summary>
        /// Rebuilds a line's money from its quantity text: Amount = Price x quantity -
        /// DiscountAmount, and Tax is charged on that discounted amount. Example: price 4, quantity
        /// "2.5", discount 1 and 5% tax give Amount 9 and Tax 0.45. The quantity must parse as a
        /// decimal or decimal.Parse throws.
        /// </summary>
        public void CalculateLine(InvoiceDetailViewModel invoiceDetail)
        {
            decimal quantity = decimal.Parse(invoiceDetail.Quantity);
            invoiceDetail.Amount = invoiceDetail.Price * quantity;
            invoiceDetail.Amount = invoiceDetail.Amount - (invoiceDetail.DiscountAmount ?? 0);
            invoiceDetail.Tax = (invoiceDetail.Amount) * ((invoiceDetail.TaxPercentage / 100));
            // Only the snapshot's own line is rescaled; other lines (an invoice discount, a
            // discounted product being added) keep the points they have.
            if (invoiceDetail.RoyaltyPts is not null && SelectedLineCopy is not null && SelectedLineCopy.Id == invoiceDetail.Id)
            {
                // A zero baseline is replaced by 1 on the snapshot so the per-unit division below
                // cannot divide by zero. Example: 6 points on an original quantity of 3 are 2 per
                // unit, so a quantity of 5 gets 10 points.
                SelectedLineCopy.OriginalQuantity = SelectedLineCopy.OriginalQuantity == 0 ? 1 : SelectedLineCopy.OriginalQuantity;
                decimal? OriginalQuantityOnePointRoyality = SelectedLineCopy.RoyaltyPts / SelectedLineCopy.OriginalQuantity;
                invoiceDetail.RoyaltyPts = OriginalQuantityOnePointRoyality * quantity;
            }
        }
        /// <summary>
        /// Turns a tax-inclusive discount into its pre-tax value before CalculateLine subtracts it.
        /// Example: 10.50 at 5% becomes 10.00. Call it once per entered discount, because each call
        /// divides the stored DiscountAmount again.
        /// </summary>
        public void CalculateDiscountLine(InvoiceDetailViewModel invoiceDetail)
        {
            invoiceDetail.DiscountAmount = invoiceDetail.DiscountAmount / ((invoiceDetail.TaxPercentage / 100) + 1);
            CalculateLine(invoiceDetail);
        }
        /// <summary>
        /// Leaves the POS session. It unsubscribes from navigation, ends the user session on the
        /// server and stops the idle timer, ignoring any failure. It navigates to "/" only when the
        /// caller is not already a browser navigation, since in that case the browser is moving to
        /// the root page anyway.
        /// </summary>
        public async Task HandleExit(bool browserButtonClicked = false)
        {
            try
            {
                // Unsubscribe from the LocationChanged event when leaving the page
                NavigationManager.LocationChanged -= HandleLocationChanged;

                // End the user session
                _ = await PosShiftService.EndUserSession();
                _timer?.Dispose(); //Stop checking Idle;
            }
            catch
            {
                // Continue even if an exception occurs since the page is being closed
            }
            if (!browserButtonClicked)
            {
                // The arguments are forceLoad false and replace false: a client-side navigation
                // that adds a history entry.
                NavigationManager.NavigateTo("/",false,false);
            }
        }
        /// <summary>
        /// Navigation to the root path counts as leaving the POS page, so it runs HandleExit
        /// without a second NavigateTo. Removing the handler again after HandleExit has removed it
        /// has no effect, because removing an unsubscribed delegate does nothing.
        /// </summary>
        public void HandleLocationChanged(object sender, LocationChangedEventArgs e)
        {
            var uri = new Uri(e.Location);
            // Check if the user is navigating away from the page you are interested in
            if (string.IsNullOrEmpty(uri.AbsolutePath) || uri.AbsolutePath == "/")
            {
                _ = HandleExit(true);
                // Unsubscribe from the LocationChanged event to avoid multiple subscriptions
                NavigationManager.LocationChanged -= HandleLocationChanged;
            }
        }
        /// <summary>
        /// Reprints the current invoice with the receipt layout for its status. Pending and pending
        /// pro-forma invoices can print only when the AllowPrintingOfInvoicesBeforePayment policy
        /// is active. Any other status throws, and a false result from a print method opens the
        /// printer dialog.
        /// </summary>
        public async Task Print()
        {
            try
            {
                if (PosInvoice is null || string.IsNullOrEmpty(PosInvoice?.Barcode)) { return; }
                if (PosInvoice.StatusId == InvoiceStatuses.Pending || PosInvoice.StatusId == InvoiceStatuses.PerformaPending)
                {
                    if (!posProfile.PosProfilePolicies.Any(policy => policy.PolicyId == (byte)Policies.AllowPrintingOfInvoicesBeforePayment && policy.IsActive))
                    {
                        throw new Exception(DictionaryService.ChosenDictionary.GetValueOrDefault("Printing of the invoice is not possible until payment is made."));
                    }
                }
                ShowSpinnerDialogBox = true;
                bool printed = false;
                // Marks the live invoice, not a copy, as a reprint before it is handed to the
                // print method.
                PosInvoice.IsRePrint = true;
                switch (PosInvoice.StatusId)
                {
                    case InvoiceStatuses.Pending:
                        printed = await Print(PosInvoice);
                        break;
                    case InvoiceStatuses.Paid:
                        printed = await Print(PosInvoice);
                        break;
                    case InvoiceStatuses.Hold:
                        printed = await PrintHoldInvoice(PosInvoice);
                        break;
                    case InvoiceStatuses.Return:
                        printed = await PrintReplacementReceipt(PosInvoice);
                        break;
                    case InvoiceStatuses.PerformaPending:
                    case InvoiceStatuses.PerformaIssued:
                        printed = await PrintPerformaInvoice(PosInvoice);
                        break;
                    default:
                        throw new Exception($"The Invoice with Status '{InvoiceStatuses.GetStatusName(PosInvoice.StatusId)}' Cannot be Printed");
                }
                ShowSpinnerDialogBox = false;
                if (!printed)
                {
                    ShowPrinterDialogBox = true;
                }

            }
            catch (Exception e)
            {
                ShowSpinnerDialogBox = false;
                SetError(e.Message);
            }
        }
        /// <summary>
        /// Opens the cash drawer. Credentials are checked against the "Open Drawer" claim only when
        /// both username and password are supplied; without them the drawer opens with no check.
        /// Printer settings are loaded first because OpenDrawer reads the printer name from them.
        /// </summary>
        public async Task OpenPOSDrawer(userAuth userAuth = null)
        {
            try
            {
                if (userAuth is not null && !string.IsNullOrEmpty(userAuth.Username) && !string.IsNullOrEmpty(userAuth.Password))
                {
                    bool authorized = await PosPermissionService.CheckPerm(new CheckPermView { Id = userAuth.Username, Password = userAuth.Password, Claim = "Open Drawer" });
                    if (!authorized)
                    {
                        throw new Exception(DictionaryService.ChosenDictionary.GetValueOrDefault("Not Authorized"));
                    }
                }
                if (PrintingService.PrinterSettings == null)
                {
                    await PrintingService.PopulatePrinterSettings();
                }
                if (!OpenDrawer())
                {
                    ShowPrinterDialogBox = true;
                }
            }
            catch (Exception e)
            {
                SetError(e.Message);
            }

        }
        /// <summary>
        /// Applies a returned credit note as a payment on the current invoice. Only the listed
        /// fields are copied, so ExtraAmount starts at its default. If the invoice does not exist
        /// on the server yet, it is created first and the payment is saved through AddPayment,
        /// keeping the service's copy. Otherwise the payment is only added to the local list here.
        /// </summary>
        public async Task ReplaceClicked(InvoicereturnedpaymentView invoicePaymentReturned)
        {
            InvoicePaymentView invoicePayment = new()
            {
                Id = invoicePaymentReturned.Id,
                InvoiceHeaderId = invoicePaymentReturned.InvoiceHeaderId,
                PaymentTypeId = invoicePaymentReturned.PaymentTypeId,
                PaymentTypeName = invoicePaymentReturned.PaymentTypeName,
                Amount = invoicePaymentReturned.Amount,
                Rate = invoicePaymentReturned.Rate,
                CurrencyId = invoicePaymentReturned.CurrencyId,
                CurrencyName = invoicePaymentReturned.CurrencyName,
                ReturnInvoiceBarcode = invoicePaymentReturned.ReturnInvoiceBarcode,
            };
            // Kept for later use: this is the barcode carried by the returned credit-note payment.
            OldBarcode = invoicePaymentReturned.OldBarcode;
            PosInvoice.InvoicePayments ??= new List<InvoicePaymentView>();
            if (PosInvoice.Id == 0)
            {
                await CreateInvoice();
                // CreateInvoice replaces PosInvoice with the server's copy, so the new Id has to
                // be read after that call.
                invoicePayment.InvoiceHeaderId = PosInvoice.Id;
                var paymentResult = await PosInvoiceService.AddPayment(invoicePayment);
                PosInvoice.InvoicePayments.Add(paymentResult);
            }
            else
            {
                PosInvoice.InvoicePayments.Add(invoicePayment);
            }
            // The credit note's customer is attached only when the invoice has none yet, and the
            // association is then saved and announced with a toast.
            if (PosInvoice.PosCustomer == null && invoicePaymentReturned.PosCustomer is not null)
            {
                PosInvoice.PosCustomer = invoicePaymentReturned.PosCustomer;
                PosInvoice.PosCustomerId = invoicePaymentReturned.PosCustomer.Id;
                await PosInvoiceService.AddCustomerToInvoice(PosInvoice);
                toastService.ShowSuccess(DictionaryService.ChosenDictionary.GetValueOrDefault("The Customer Us Automatically Associated From The Credit Note"));
            }
            TempAuth = new();
        }
        /// <summary>
        /// Completes an invoice paid with a credit note. It runs only when nothing is owed and
        /// payments exist, and it rejects invoices whose status is above Pending. It then marks the
        /// invoice Paid, sends the credit-note payment to Refund, records the invoice offline, adds
        /// customer points and prints it. Any failure is reported through SetError.
        /// </summary>
        public async Task RefundClicked(userAuth userAuth)
        {
            try
            {
                if (Balance > decimal.Zero || PosInvoice.InvoicePayments.IsNullOrEmpty())
                {
                    return;
                }
                if (PosInvoice.StatusId > InvoiceStatuses.Pending)
                {
                    throw new Exception(DictionaryService.ChosenDictionary.GetValueOrDefault("The Invoice Has Been Processed"));
                }
                await UnFocusFromLine();
                // Both the display name "Credit Note" and the CreditNote payment type must match
                // for the payment to be used.
                InvoicePaymentView CreditNoteToRefundWith = PosInvoice.InvoicePayments?.Where(v => v.PaymentTypeName == "Credit Note" && v.PaymentTypeId == PaymentTypes.CreditNote).FirstOrDefault();
                if (CreditNoteToRefundWith is null)
                {
                    throw new Exception(DictionaryService.ChosenDictionary.GetValueOrDefault("The credit note you are looking for could not be found."));
                }
                // Blocks an overpaid invoice only when the cashback-refund policy is present and
                // inactive. A profile without that policy entry at all is not blocked here.
                if (posProfile.PosProfilePolicies.Any(policy => policy.PolicyId == (byte)Policies.AllowCashbackRefunding && policy.IsActive == false) && Balance < decimal.Zero)
                {
                    throw new Exception(DictionaryService.ChosenDictionary.GetValueOrDefault("Whole Amount can't be refunded"));
                }
                InvoiceHeaderViewModel invoice = await PosInvoiceService.GetInvoiceByGuid(CreditNoteToRefundWith.ReturnInvoiceBarcode);
                // Example: with RefundExpiryPeriod 30, a credit note from an invoice 45 days old
                // cannot pay back an overpayment (Balance below 0). A Balance of exactly 0 passes
                // whatever the age.
                if ((DateTime.Now - invoice.InvoiceDate).TotalDays > posProfile.RefundExpiryPeriod && Balance < decimal.Zero)
                {
                    throw new Exception(DictionaryService.ChosenDictionary.GetValueOrDefault("Refund Period Exceeded! Whole Amount can't be refunded"));
                }
                PosInvoice.StatusId = InvoiceStatuses.Paid;
                var refunded = await PosInvoiceService.Refund(PosInvoice.InvoicePayments.Where(v => v.PaymentTypeName == "Credit Note").FirstOrDefault());
                // The page's copy, which is stored and printed below, takes the payment as the
                // service saved it: what the invoice owed, and the excess paid back.
                if (refunded != null) (CreditNoteToRefundWith.Amount, CreditNoteToRefundWith.ExtraAmount) = (refunded.Amount, refunded.ExtraAmount);
                PosInvoice.StatusId = InvoiceStatuses.Paid;
                // Replaces the barcode's last character with "2". Example: "100231" becomes
                // "100232".
                PosInvoice.Barcode = PosInvoice.Barcode.Remove(PosInvoice.Barcode.Length - 1) + 2;
                // Save the invoice to the offline invoice list
                _ = PosInvoiceService.AddInvoiceToList(PosInvoice, posProfile.PosProfilePolicies.Any(policy => policy.PolicyId == (byte)Policies.UpdateInventoryStock && policy.IsActive));
                await AddCustomerPts(PosInvoice.InvoiceGuid, PosInvoice.InvoiceDate);
                ActiveCustomer = new PosCustomerView();
                ShowSpinnerDialogBox = true;
                // Print the Invoice
                var printed = await Print(PosInvoice);
                ShowSpinnerDialogBox = false;
                if (!printed)
                {
                    ShowPrinterDialogBox = true;
                }
            }
            catch (Exception e)
            {
                SetError(e.Message);
            }
        }
        /// <summary>
        /// Records earned points for the active customer. It does so only when the customer has a
        /// barcode, the invoice has a payment list, and no payment used loyalty points. NetAmount
        /// is the pre-tax, post-discount sum of the non-voided lines. Points are sent as 0 when the
        /// loyalty program policy is off. The active customer is cleared in every case.
        /// </summary>
        public async Task AddCustomerPts(string Guid, DateTime TransactionDate)
        {
            if (ActiveCustomer is not null)
            {
                if (!string.IsNullOrEmpty(ActiveCustomer?.Barcode))
                {
                    if (PosInvoice.InvoicePayments != null)
                    {
                        if (!PosInvoice.InvoicePayments.Any(v => v.PaymentTypeId == PaymentTypes.Loyalty))
                        {
                            var customerPoints = new PosCustomerPtsView()
                            {
                                Id = 0,
                                PosCustomersId = ActiveCustomer.Id,
                                NetAmount = PosInvoice.InvoiceDetails.Where(v => !v.IsVoided).Sum(v => v.Amount),
                                PtsReceived = posProfile.PosProfilePolicies.Any(policy => policy.PolicyId == (byte)Policies.EnableLoyaltyProgram && policy.IsActive) ? TotalRoyaltyPoints : 0,
                                InvoiceHeaderGuid = Guid,
                                TransactionDate = TransactionDate
                            };
                            await posCustomerService.AddCustomerPoints(customerPoints);
                        }
                    }
                }
            }

            ActiveCustomer = new PosCustomerView();
        }
        /// <summary>
        /// Steps the selected line's quantity by operation (+1 or -1) without saving; saving
        /// happens when the line loses focus. Discounted lines are refused. A result below 1 is
        /// ignored. Example: "2.5" minus 1 gives "1.5", but "1.5" minus 1 would give 0.5 and the
        /// quantity stays unchanged.
        /// </summary>
        public void QtyOperationClicked(decimal operation)
        {
            if (!LineIsSelected || SelectedLine is null)
            {
                return;
            }
            if (SelectedLine.DiscountAmount > 0)
            {
                SetError(DictionaryService.ChosenDictionary.GetValueOrDefault("Cant Update have Discount"));
                return;
            }
            if (operation == -1 && SelectedLine.Quantity == "1")
            {
                return;
            }
            if (decimal.TryParse(SelectedLine.Quantity, out decimal quantity))
            {
                quantity += operation;
                if (quantity >= 1)
                {
                    SelectedLine.Quantity = quantity.ToString();
                    CalculateLine(SelectedLine);
                }
            }

        }
        /// <summary>
        /// With a line selected, a key edits that line's quantity; otherwise it is appended to
        /// BarcodeLine, the scan/entry text. Discounted lines are refused.
        /// </summary>
        public void NumPadClicked(string value)
        {
            if (LineIsSelected && SelectedLine != null)
            {
                if (SelectedLine.DiscountAmount > 0)
                {
                    SetError(DictionaryService.ChosenDictionary.GetValueOrDefault("Cant Update have Discount"));
                    return;
                }
                string qty = SelectedLine.Quantity;
                if (value == ".")
                {
                    if (qty.Contains("."))
                    {
                        return;
                    }
                    // On the first press, a one-character quantity keeps its value ("3" becomes
                    // "3."), while a longer one restarts as "0.". Later presses append the point.
                    // The amount is not recalculated here, and UnFocusFromLine refuses "3." until
                    // a digit follows.
                    SelectedLine.Quantity = NumpadkeyPressCount > 0 ? qty + value : qty.Length == 1 ? qty + "." : "0.";
                }
                else
                {
                    // The first digit after selecting a line replaces the quantity; later digits
                    // append. Round-tripping through decimal normalises leading zeros, for example
                    // "05" becomes "5", and keeps zeros after the point, so "1.0" can go on to "1.05".
                    qty = NumpadkeyPressCount > 0 ? qty + value : value;
                    // An unparseable result returns before the press counter advances, so the next
                    // key still counts as the first.
                    if (!decimal.TryParse(qty, out decimal parsedQty))
                    {
                        return;
                    }
                    SelectedLine.Quantity = parsedQty.ToString();
                    CalculateLine(SelectedLine);
                }
                NumpadkeyPressCount += 1;
            }
            else
            {
                BarcodeLine += value;
            }
        }
        /// <summary>
        /// Removes the last character from the selected line's quantity, or from BarcodeLine when
        /// no line is selected. Empty text is left alone, and discounted lines are not edited.
        /// </summary>
        public void BackSpaceClicked()
        {
            if (LineIsSelected && SelectedLine is not null)
            {
                if (string.IsNullOrEmpty(SelectedLine.Quantity))
                {
                    return;
                }
                if (SelectedLine.DiscountAmount > 0)
                {
                    return;
                }
                SelectedLine.Quantity = SelectedLine.Quantity.Remove(SelectedLine.Quantity.Length - 1);
                // Amount is recomputed only when the remaining text is an integer, with the line's
                // own tax rate (discounted lines returned above).
                if (!int.TryParse(SelectedLine.Quantity, out int qty))
                {
                    return;
                }
                // Example: "12" becomes "1", so Amount = Price x 1. "1.5" becomes "1.", which is
                // not an integer, so the previous Amount is left. Royalty points are not rescaled
                // on this path.
                SelectedLine.Amount = SelectedLine.Price * qty;
                SelectedLine.Tax = SelectedLine.Amount * (SelectedLine.TaxPercentage / 100);
            }
            else
            {
                if (string.IsNullOrEmpty(BarcodeLine))
                {
                    return;
                }
                BarcodeLine = BarcodeLine.Remove(BarcodeLine.Length - 1);
            }
        }
        /// <summary>
        /// Empties the selected line's quantity, or BarcodeLine. An empty quantity then blocks
        /// UnFocusFromLine and switching lines until a digit is entered. Discounted lines are left
        /// unchanged.
        /// </summary>
        public void ClearClicked()
        {
            if (LineIsSelected && SelectedLine is not null)
            {
                if (string.IsNullOrEmpty(SelectedLine.Quantity))
                {
                    return;
                }
                if (SelectedLine.DiscountAmount > 0)
                {
                    return;
                }
                SelectedLine.Quantity = string.Empty;
            }
            else
            {
                if (string.IsNullOrEmpty(BarcodeLine))
                {
                    return;
                }
                BarcodeLine = string.Empty;
            }
        }
        /// <summary>
        /// Returns the selected line's 1-based position as text, found with IndexOf on the
        /// invoice's line list. Returns an empty string when no line is selected.
        /// </summary>
        public string GetSelectedLine()
        {
            if (LineIsSelected && SelectedLine is not null)
            {
                return (PosInvoice.InvoiceDetails.IndexOf(SelectedLine) + 1).ToString();
            }
            return string.Empty;
        }
        public ElementReference BarcodeLineElement;
        /// <summary>
        /// Cancels the current invoice on the server. On success, if a loyalty payment was used, it
        /// posts the redeemed points back as a negative entry, then starts a fresh invoice and
        /// clears the customer. Errors, including the Pending rollback below, reach SetError.
        /// </summary>
        public async Task Cancel(userAuth userAuth)
        {
            try
            {
                // Only Opened or pending pro-forma invoices can be cancelled, and only once they
                // exist on the server (Id not 0).
                if (PosInvoice.StatusId != InvoiceStatuses.Pending && PosInvoice.StatusId != InvoiceStatuses.PerformaPending)
                {
                    return;
                }
                if (PosInvoice.Id == 0)
                {
                    return;
                }
                // A pending pro-forma passes the first check but still reaches this throw when its
                // status value is above Opened.
                if (PosInvoice.StatusId > InvoiceStatuses.Pending)
                {
                    throw new Exception(DictionaryService.ChosenDictionary.GetValueOrDefault($"Invoice has been {InvoiceStatuses.GetStatusName(PosInvoice.StatusId)}"));
                }
                await UnFocusFromLine();
                // The status is set before the call so that the service receives the invoice
                // already marked Cancelled.
                PosInvoice.StatusId = InvoiceStatuses.Cancelled;
                InvoiceHeaderViewModel response;
                try
                {
                    response = await PosInvoiceService.CancelInvoice(PosInvoice, userAuth);
                }
                catch
                {
                    // Not cancelled: the invoice stays open.
                    PosInvoice.StatusId = InvoiceStatuses.Pending;
                    throw;
                }
                PosInvoice.Barcode = response.Barcode;
                ShowPaymentDialog = false;
                if (PosInvoice.InvoicePayments != null)
                {
                    if (PosInvoice.InvoicePayments.Any(v => v.PaymentTypeId == PaymentTypes.Loyalty))
                    {
                        // Example: a PtsDistribution with PtsReceived 50 is posted as -50,
                        // crediting the points back. Without a distribution, 0 is posted.
                        var returnedPoints = new PosCustomerPtsView()
                        {
                            Id = 0,
                            PosCustomersId = ActiveCustomer.Id,
                            NetAmount = PosInvoice.InvoiceDetails?.Where(v => !v.IsVoided).Sum(v => v.Amount) ?? 0.0m,
                            PtsReceived = PosInvoice.PtsDistribution != null ? PosInvoice.PtsDistribution.PtsReceived * (-1) : 0.0m,
                            TransactionDate = PosInvoice.InvoiceDate,
                            Description = "Points Redemption",
                            InvoiceHeaderGuid = PosInvoice.InvoiceGuid
                        };
                        await posCustomerService.AddCustomerPoints(returnedPoints);
                    }
                }
                PosInvoice = new InvoiceHeaderViewModel();
                ActiveCustomer = new PosCustomerView();
            }
            catch (Exception e)
            {
                SetError(e.Message);
            }
        }
        /// <summary>
        /// Parks a server-created invoice whose status is at most Pending. It saves the line being
        /// edited, marks the invoice Hold, saves it through the service, records the service's copy
        /// in the offline list, and prints a hold slip. It then starts a fresh invoice, even when
        /// printing failed and the printer dialog opened.
        /// </summary>
        public async Task Hold(userAuth userAuth)
        {
            try
            {

                if (PosInvoice.Id == 0)
                {
                    return;
                }
                if (PosInvoice.StatusId > InvoiceStatuses.Pending)
                {
                    throw new Exception(DictionaryService.ChosenDictionary.GetValueOrDefault($"Invoice has been {InvoiceStatuses.GetStatusName(PosInvoice.StatusId)}"));
                }
                await UnFocusFromLine();
                PosInvoice.StatusId = InvoiceStatuses.Hold;
                InvoiceHeaderViewModel response = await PosInvoiceService.HoldInvoice(PosInvoice, userAuth, "Hold Receipt");
                await PosInvoiceService.AddInvoiceToList(response, posProfile.PosProfilePolicies.Any(policy => policy.PolicyId == (byte)Policies.UpdateInventoryStock && policy.IsActive));
                // PrintHoldInvoice reads only the barcode, so the one the service assigned has to
                // be copied here before printing.
                PosInvoice.Barcode = response.Barcode;
                ShowSpinnerDialogBox = true;
                var printed = await PrintHoldInvoice(PosInvoice);
                ShowSpinnerDialogBox = false;
                if (!printed)
                {
                    ShowPrinterDialogBox = true;
                }
                PosInvoice = new InvoiceHeaderViewModel();
                ShowPaymentDialog = false;
                ActiveCustomer = new PosCustomerView();
            }
            catch (Exception e)
            {
                SetError(e.Message);
            }
        }
        /// <summary>
        /// Voids the selected line through the service. If BarcodeLine holds a 1-based line number
        /// no larger than the line count, that line is selected first. Example: "3" selects
        /// InvoiceDetails[2]. The local line is then marked voided, the selection cleared and the
        /// header totals recomputed.
        /// </summary>
        public async Task VoidClicked(userAuth userAuth)
        {
            try
            {
                if (!string.IsNullOrEmpty(BarcodeLine) && Regex.IsMatch(BarcodeLine, "^[0-9 ]+$") && int.Parse(BarcodeLine) <= PosInvoice.InvoiceDetails.Count())
                {
                    var line = this.PosInvoice.InvoiceDetails[int.Parse(BarcodeLine) - 1];
                    await ProductLineClicked(line);
                    BarcodeLine = string.Empty;
                }
                // While the supervisor dialog holds the previous line, nothing is voided.
                if (!LineIsSelected || SelectedLine == null || ShowProductAuthDialog)
                {
                    return;
                }
                // An empty or "0" quantity is rejected before anything is sent to the service.
                if (string.IsNullOrWhiteSpace(SelectedLine.Quantity) || string.IsNullOrEmpty(SelectedLine.Quantity) || SelectedLine.Quantity == "0")
                {
                    throw new Exception(DictionaryService.ChosenDictionary.GetValueOrDefault("The quantity entered is invalid."));
                }
                await PosInvoiceService.VoidDetail(SelectedLine, userAuth, "Void");
                SelectedLine.IsVoided = true;
                SelectedLine = null;
                LineIsSelected = false;
                if (!PosInvoice.InvoiceDetails.IsNullOrEmpty())
                {
                    UpdateinvoiceHeaderSummary(PosInvoice);
                }
            }
            catch (Exception e)
            {
                SetError(e.Message);
            }
        }
        /// <summary>
        /// An id of 1 scrolls up; any other value scrolls down.
        /// </summary>
        public void mousedown(int id)
        {
            // Each press creates a new repeating timer that scrolls the lines every 90 ms until
            // mouseup; a timer left running by a release outside the arrow is stopped first.
            aTimer?.Dispose();
            aTimer = new System.Timers.Timer
            {
                Interval = 90
            };
            aTimer.Elapsed += id == 1 ? ScrollUp : ScrollDown;
            aTimer.AutoReset = true;
            aTimer.Start();
        }
        /// <summary>
        /// Stops and releases the scroll timer; calling it with no timer running does nothing.
        /// </summary>
        public void mouseup()
        {
            aTimer?.Stop();
            aTimer?.Dispose();
        }
        /// <summary>
        /// Steps back through the session's invoice history (_HelperMethods.Invoices) by Index. It
        /// does not move while a Pending invoice has lines, or when already at the first entry.
        /// &amp;&amp; binds tighter than ||, so Index 0 blocks whatever the status.
        /// </summary>
        public void MoveUp()
        {
            if (PosInvoice.StatusId == InvoiceStatuses.Pending && PosInvoice.InvoiceDetails.Count > 0 || Index == 0)
            {
                return;
            }
            Index--;
            PosInvoice = _HelperMethods.Invoices.ElementAt(Index);
        }
        /// <summary>
        /// Steps forward through the history, refusing while a Pending or pending pro-forma invoice
        /// is open or when the history is empty. Example: with 3 stored invoices and Index 2, the
        /// next step sets Index to 3 and shows a blank invoice for new sales.
        /// </summary>
        public void MoveDown()
        {
            if (PosInvoice.StatusId == InvoiceStatuses.Pending || PosInvoice.StatusId == InvoiceStatuses.PerformaPending || _HelperMethods.Invoices.Count == 0)
            {
                return;
            }
            if (Index == (_HelperMethods.Invoices.Count() - 1))
            {
                Index++;
                PosInvoice = new InvoiceHeaderViewModel();
            }
            else
            {
                Index++;
                PosInvoice = _HelperMethods.Invoices.ElementAt(Index);
            }
        }
        /// <summary>
        /// Timer callback, so it runs off the render cycle. Any JS failure is swallowed, since an
        /// exception leaving an async void method would be raised with no caller to catch it.
        /// </summary>
        public async void ScrollUp(Object source, ElapsedEventArgs e)
        {
            try
            {
                await jSRuntime.InvokeVoidAsync("ScrollTop", "lines");
            }
            catch (Exception)
            {
            }
        }
        public async void ScrollDown(Object source, ElapsedEventArgs e)
        {
            try
            {
                await jSRuntime.InvokeVoidAsync("ScrollDown", "lines");
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Applies a discount confirmed in the discount dialog, refusing once any payment exists.
        /// With no Line, every non-voided line gets the percentage of its tax-inclusive gross.
        /// Otherwise only the given 1-based line gets the entered Amount. Both are converted to
        /// pre-tax by CalculateDiscountLine, totals are refreshed, and the invoice is saved with
        /// TempAuth, which is then cleared.
        /// </summary>
        public async void HandleDiscountConfirmation(InvoiceDiscountView invoiceDiscount)
        {
            try
            {
                //make sure that there is no payments associated with these invoice
                if (!PosInvoice.InvoicePayments.IsNullOrEmpty())
                {
                    throw new Exception("Cannot Add Discount After The Payment Has Started");
                }
                invoiceDiscount.InvoiceId = PosInvoice.Id;
                //if we are applying to the overall invoice pay attention to spliting the discount amount to all lines
                PosInvoice.TaxInclusiveDiscountAmt = invoiceDiscount.Amount;
                //Loop the lines and if percent then calculate based on the percent for each line else set the normalized value
                if (invoiceDiscount.Line is null)
                {
                    // Example: price 10, quantity "2" and 5% tax give a gross of 21. At 10% the
                    // discount is 2.10, which converts to 2.00, so Amount becomes 18 and Tax 0.90.
                    // This branch always reads Percent, whatever ByPercent says.
                    foreach (var line in PosInvoice.InvoiceDetails.Where(r => !r.IsVoided).ToList())
                    {
                        var amount = line.Price * decimal.Parse(line.Quantity);
                        var tax = amount * (line.TaxPercentage / 100);
                        line.DiscountAmount = (amount + tax) * (invoiceDiscount.Percent / 100);
                        line.IsDiscountByPercent = invoiceDiscount.ByPercent;
                        CalculateDiscountLine(line);
                    }
                }
                else
                {
                    // Line is 1-based. An out-of-range number makes ElementAt throw, and the error
                    // is shown through SetError.
                    var line = PosInvoice.InvoiceDetails.ElementAt(invoiceDiscount.Line.Value - 1);
                    if (line is null || line.IsVoided)
                    {
                        throw new Exception(DictionaryService.ChosenDictionary.GetValueOrDefault("Discount Cannot be Applied to Voided Lines"));
                    }
                    invoiceDiscount.DetailId = line.Id;
                    line.DiscountAmount = invoiceDiscount.Amount;
                    line.IsDiscountByPercent = invoiceDiscount.ByPercent;
                    CalculateDiscountLine(line);
                }
                if (!PosInvoice.InvoiceDetails.IsNullOrEmpty())
                {

                    UpdateinvoiceHeaderSummary(PosInvoice);
                }
                //save it through the service
                await PosInvoiceService.DiscountInvoice(PosInvoice, TempAuth, "Discount");
                TempAuth = new();
            }
            catch (Exception e)
            {
                SetError(e.Message);
            }
        }
        /// <summary>
        /// Opens or closes the discount dialog for a Pending or pending pro-forma invoice. When
        /// credentials are supplied they are checked against the "Discount" claim and kept in
        /// TempAuth, so HandleDiscountConfirmation can send them with the discount. An invoice with
        /// no lines or with payments already taken is refused. Focus moves to the dialog or back to
        /// the barcode input.
        /// </summary>
        public async Task DiscountClicked(userAuth userAuth = null)
        {
            try
            {
                if (PosInvoice.StatusId != InvoiceStatuses.Pending && PosInvoice.StatusId != InvoiceStatuses.PerformaPending)
                {
                    return;
                }
                await UnFocusFromLine();
                if (userAuth is not null && !string.IsNullOrEmpty(userAuth.Username) && !string.IsNullOrEmpty(userAuth.Password))
                {
                    bool authorized = await PosPermissionService.CheckPerm(new CheckPermView { Id = userAuth.Username, Password = userAuth.Password, Claim = "Discount" });
                    TempAuth ??= new();
                    TempAuth.Username = userAuth.Username;
                    TempAuth.Password = userAuth.Password;
                    if (!authorized)
                    {
                        throw new Exception(DictionaryService.ChosenDictionary.GetValueOrDefault("Not Authorized"));
                    }
                }
                await UnFocusFromLine();
                if (PosInvoice.InvoiceDetails.IsNullOrEmpty())
                {
                    throw new Exception(DictionaryService.ChosenDictionary.GetValueOrDefault("No InvoiceDetails have been entered"));
                }
                if (!PosInvoice.InvoicePayments.IsNullOrEmpty())
                {
                    throw new Exception(DictionaryService.ChosenDictionary.GetValueOrDefault("Payment processing has commenced."));
                }
                ShowDiscountModal = !ShowDiscountModal;
                jSRuntime.InvokeVoidAsync("Focus", ShowDiscountModal ? "Discount" : "Barcode-line");
            }
            catch (Exception e)
            {
                SetError(e.Message);
            }
        }
        /// <summary>
        /// Page-wide key handler. A digit or "." with a line selected goes to the numpad logic. A
        /// shortcut combination runs the configured action. Escape closes the printer and error
        /// dialogs. Every key, except a digit routed to the numpad, refreshes the idle timestamp.
        /// </summary>
        public async Task ExecuteShortcut(KeyboardEventArgs e)
        {
            // Check if the pressed key is an unmodified digit or decimal point
            if (IsDigitOrDecimalKey(e) && LineIsSelected)
            {
                NumPadClicked(e.Key[0].ToString());
                return;
            }

            // Check if the pressed key is a valid shortcut
            if (IsValidShortcutKey(e))
            {
                await ExecutePosShortcut(e);
            }
            else if (e.Key == EscapeKey)
            {
                ShowPrinterDialogBox = false;
                ShowErrorDialog = false;
            }
            RecordActivity();
        }
        /// <summary>
        /// Key handler for an open dialog. Only shortcuts whose CommandName matches the dialog name
        /// (compared upper-cased) can run, and digits get no numpad handling here.
        /// </summary>
        public async Task ExecuteDialogShortcut(KeyboardEventArgs e, string dialogBox)
        {
            if (IsValidShortcutKey(e))
            {
                await ExecutePosShortcut(e, dialogBox.ToUpper());
            }
            else if (e.Key == EscapeKey)
            {
                ShowPrinterDialogBox = false;
                ShowErrorDialog = false;
            }
            RecordActivity();
        }
        private const string EscapeKey = "Escape";
        /// <summary>
        /// Looks only at the first character of Key, so "." and any key name starting with a digit
        /// qualify.
        /// </summary>
        private bool IsDigitOrDecimalKey(KeyboardEventArgs e)
        {
            return (e.Key is not null && (char.IsDigit(e.Key[0]) || e.Key[0] == '.'));
        }
        /// <summary>
        /// Example: Alt+V and a bare F5 qualify, while Ctrl+F5 and a bare "A" do not.
        /// </summary>
        private bool IsValidShortcutKey(KeyboardEventArgs e)
        {
            return ((e.AltKey || e.CtrlKey || e.ShiftKey) && !functionKeys.Contains(e.Key))
                    || (!e.AltKey && !e.CtrlKey && !e.ShiftKey && functionKeys.Contains(e.Key));
        }
        /// <summary>
        /// Finds the first configured shortcut with exactly the same Alt, Ctrl and Shift state and
        /// the same key, compared upper-cased. When commandName is given, the shortcut's command
        /// must also match. When a shortcut runs, BarcodeLine is cleared afterwards.
        /// </summary>
        private async Task ExecutePosShortcut(KeyboardEventArgs e, string commandName = null)
        {
            string key = e.Key?.ToUpper();
            var KeyFunction =
                    posShortcuts.FirstOrDefault(v =>
                        v.ShiftPressed == e.ShiftKey &&
                        v.AltPressed == e.AltKey &&
                        v.CtrlPressed == e.CtrlKey &&
                        v.KeyboardKey.ToUpper() == key &&
                        (commandName == null || v.CommandName.ToUpper() == commandName));
            if (KeyFunction != null)
            {
                // Button-backed actions go through their PosButton so any permission dialog runs, and
                // the quantity actions share one method; all others are looked up on the running page
                // by name and invoked with no arguments, so they must be parameterless.
                var method = GetType().GetMethod(KeyFunction.Action);
                switch (KeyFunction.Action)
                {
                    case nameof(VoidClicked):
                        await VoidButton.ButtonClicked();
                        break;
                    case nameof(Hold):
                        await HoldButton.ButtonClicked();
                        break;
                    case nameof(ReplaceClicked):
                        await ReplaceButton.ButtonClicked();
                        break;
                    case nameof(Cancel):
                        await CancelButton.ButtonClicked();
                        break;
                    case "DrawerButtonClicked":
                        await DrawerButton.ButtonClicked();
                        break;
                    case nameof(DiscountClicked):
                        await DiscountButton.ButtonClicked();
                        break;
                    case nameof(RefundClicked):
                        await RefundButton.ButtonClicked();
                        break;
                    case nameof(HandleRetrieveClicked):
                        await RetrieveRefundButton.ButtonClicked();
                        break;
                    case nameof(HandleRetrievePerformaClicked):
                        await RetrievePerformaButton.ButtonClicked();
                        break;
                    case "AddQtyOperationClicked":
                        QtyOperationClicked(1);
                        break;
                    case "MinusQtyOperationClicked":
                        QtyOperationClicked(-1);
                        break;
                    default:
                        // The reflected method runs with no arguments. For a Task-returning
                        // method, the task is not awaited here.
                        method?.Invoke(this, null);
                        break;
                }
                BarcodeLine = string.Empty;
            }
        }
        /// <summary>
        /// Does nothing for a paid invoice or one without lines. Otherwise it flips the options
        /// menu and opens the customer dialog in add-only mode.
        /// </summary>
        public void ShowAddNewCustomer()
        {
            if (PosInvoice.StatusId == InvoiceStatuses.Paid || PosInvoice.InvoiceDetails.IsNullOrEmpty())
            {
                return;
            }
            ShowOptions = !ShowOptions;
            AddNewCustomerOnly = true;
            ShowCustomerDialogBox = true;

        }
        /// <summary>
        /// The element to focus is chosen from the state before the toggle: closing returns focus
        /// to the barcode input, opening focuses the dialog.
        /// </summary>
        public void ShowPriceCheckEvent()
        {
            string element = ShowPriceCheckDialog ? "Barcode-line" : "PriceCheckDialog";
            ShowOptions = false;
            ShowPriceCheckDialog = !ShowPriceCheckDialog;
            jSRuntime.InvokeVoidAsync("Focus", element);

        }
        /// <summary>
        /// Same focus rule as ShowPriceCheckEvent, applied to the on-screen keyboard.
        /// </summary>
        public void ShowKeyboardEvent()
        {
            string element = ShowKeyboard ? "Barcode-line" : "Keyboard";
            ShowOptions = false;
            ShowKeyboard = !ShowKeyboard;
            jSRuntime.InvokeVoidAsync("Focus", element);
        }
        public void ShowServiceEvent()
        {
            ShowOptions = false;
            ShowCustomServiceDialog = true;
        }
        public void ShowOptionsEvent()
        {
            ShowOptions = !ShowOptions;
            jSRuntime.InvokeVoidAsync("Focus", ShowOptions ? "Options" : "Barcode-line");
        }
        /// <summary>
        /// Does the same as ShowOptionsEvent: flips the options menu and focuses it or the barcode
        /// input.
        /// </summary>
        public void CloseErrorScreens()
        {
            ShowOptions = !ShowOptions;
            jSRuntime.InvokeVoidAsync("Focus", ShowOptions ? "Options" : "Barcode-line");

        }
        public void ShowCalculator()
        {
            ShowOptions = false;
            ShowCalculatorDialog = !ShowCalculatorDialog;
        }
        /// <summary>
        /// After the language changes, "Mode" is stored as true when the new language is not
        /// English. This method is async void, so callers cannot await the write.
        /// </summary>
        public async void SwitchLanguage()
        {
            HandleLanguageChange();
            await localStorageService.SetItemAsync<bool>("Mode", !DictionaryService.IsEnglish);
        }
        /// <summary>
        /// Saves the line being edited, checks supplied credentials against the "Refund" claim
        /// (keeping them in TempAuth), then opens the replacement-invoice list with an empty
        /// credit-note barcode. It has no catch, so a failure throws to the caller.
        /// </summary>
        public async Task HandleReplacedInvoiceClickedAsync(userAuth userAuth)
        {
            await UnFocusFromLine();
            if (userAuth is not null && !string.IsNullOrEmpty(userAuth.Username) && !string.IsNullOrEmpty(userAuth.Password))
            {
                bool authorized = await PosPermissionService.CheckPerm(new CheckPermView { Id = userAuth.Username, Password = userAuth.Password, Claim = "Refund" });
                TempAuth ??= new();
                TempAuth.Username = userAuth.Username;
                TempAuth.Password = userAuth.Password;
                if (!authorized)
                {
                    throw new Exception(DictionaryService.ChosenDictionary.GetValueOrDefault("Not Authorized"));
                }
            }
            CreditNoteBarcode = string.Empty;
            ShowReplacementInvoices = true;
        }
        public void HandleLanguageChange()
        {
            DictionaryService.ChangeLanguage();
            ShowOptions = false;
        }
        /// <summary>
        /// The idle timer, the scroll timer and the navigation handler go with the page, whether it
        /// is left through HandleExit, for another page, or its tab is closed.
        /// </summary>
        public void Dispose()
        {
            _timer?.Dispose();
            aTimer?.Dispose();
            NavigationManager.LocationChanged -= HandleLocationChanged;
        }

        /// <summary>
        /// Idle-timer callback. Once two hours have passed since the last recorded activity, it
        /// ends the session, stops the timer and returns to "/". Example: last activity at 09:00
        /// logs out on the first check after 11:00.
        /// </summary>
        public async void CheckIdle(object state)
        {
            DateTime lastActivity = await sessionStorage.GetItemAsync<DateTime>("LastActivity");
            if (lastActivity.AddHours(2) < DateTime.Now)
            {
                await PosShiftService.EndUserSession();
                _timer?.Dispose();
                NavigationManager.NavigateTo("/",false,false);
            }
        }

        /// <summary>
        /// Stamps session storage with the current time, which is the value CheckIdle compares
        /// against.
        /// </summary>
        public async void RecordActivity()
        {
            try
            {
                await sessionStorage.SetItemAsync("LastActivity", DateTime.Now);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Opens the list of held invoices. An invoice in progress (Pending or pending pro-forma
        /// with a Guid) blocks this. Supplied credentials are checked against the "Get hold
        /// receipt" claim and kept in TempAuth.
        /// </summary>
        public async Task HandleRetrieveClicked(userAuth userAuth)
        {
            try
            {
                if (PosInvoice.StatusId == InvoiceStatuses.Pending || PosInvoice.StatusId == InvoiceStatuses.PerformaPending)
                {
                    if (!string.IsNullOrEmpty(PosInvoice.InvoiceGuid))
                    {
                        throw new Exception(DictionaryService.ChosenDictionary.GetValueOrDefault("Kindly complete your current transaction before proceeding further."));
                    }
                }
                if (userAuth is not null && !string.IsNullOrEmpty(userAuth.Username) && !string.IsNullOrEmpty(userAuth.Password))
                {
                    bool authorized = await PosPermissionService.CheckPerm(new CheckPermView { Id = userAuth.Username, Password = userAuth.Password, Claim = "Get hold receipt" });
                    TempAuth ??= new();
                    TempAuth.Username = userAuth.Username;
                    TempAuth.Password = userAuth.Password;
                    if (!authorized)
                    {
                        throw new Exception(DictionaryService.ChosenDictionary.GetValueOrDefault("Not Authorized"));
                    }
                }
                ShowHoldedInvoices = true;
                ShowOptions = false;
            }
            catch (Exception e)
            {
                SetError(e.Message);
            }
        }
        /// <summary>
        /// Makes the chosen held invoice the current one and takes its customer, or an empty
        /// customer, as the active one.
        /// </summary>
        public void HandleEditClicked(InvoiceHeaderViewModel invoiceHeaderView)
        {
            try
            {
                if (invoiceHeaderView is null)
                {
                    throw new Exception(DictionaryService.ChosenDictionary.GetValueOrDefault("The invoice you are looking for could not be found."));
                }
                ShowHoldedInvoices = false;
                ShowOptions = false;
                PosInvoice = invoiceHeaderView;
                ActiveCustomer = PosInvoice.PosCustomer ?? new PosCustomerView();
            }
            catch (Exception e)
            {
                SetError(e.Message);
            }
        }
        public async Task HandleRetrievePerformaClicked(userAuth userAuth)
        {
            try
            {
                // Unlike HandleRetrieveClicked, a pending pro-forma in progress does not
                // block this retrieval.
                if (PosInvoice.StatusId == InvoiceStatuses.Pending)
                {
                    if (!string.IsNullOrEmpty(PosInvoice.InvoiceGuid))
                    {
                        throw new Exception(DictionaryService.ChosenDictionary.GetValueOrDefault("Kindly complete your current transaction before proceeding further."));
                    }
                }
                if (userAuth is not null && !string.IsNullOrEmpty(userAuth.Username) && !string.IsNullOrEmpty(userAuth.Password))
                {
                    // Credentials here are checked against the "Get Performa Invoice" claim and
                    // kept in TempAuth.
                    bool authorized = await PosPermissionService.CheckPerm(new CheckPermView { Id = userAuth.Username, Password = userAuth.Password, Claim = "Get Performa Invoice" });
                    TempAuth ??= new();
                    TempAuth.Username = userAuth.Username;
                    TempAuth.Password = userAuth.Password;
                    if (!authorized)
                    {
                        throw new Exception(DictionaryService.ChosenDictionary.GetValueOrDefault("Not Authorized"));
                    }
                }
                ShowIssuedPerformaInvoices = true;
                ShowOptions = false;
            }
            catch (Exception e)
            {
                SetError(e.Message);
            }
        }
        /// <summary>
        /// Same as HandleEditClicked, but it closes the issued pro-forma list instead of the held
        /// list.
        /// </summary>
        public async Task HandleEditPerformaClicked(InvoiceHeaderViewModel invoiceHeaderView)
        {
            try
            {
                if (invoiceHeaderView is null)
                {
                    throw new Exception(DictionaryService.ChosenDictionary.GetValueOrDefault("The invoice you are looking for could not be found."));
                }
                ShowIssuedPerformaInvoices = false;
                ShowOptions = false;
                PosInvoice = invoiceHeaderView;
                ActiveCustomer = PosInvoice.PosCustomer ?? new PosCustomerView();
            }
            catch (Exception e)
            {
                SetError(e.Message);
            }
        }
        /// <summary>
        /// Checks the "Billing page" claim only when both username and password are present. Null
        /// or blank credentials pass with no check, which is how AddCustomServiceToDetails adds its
        /// line.
        /// </summary>
        public async Task CheckBillingPagePermission(userAuth userAuth)
        {
            if (userAuth is not null && !string.IsNullOrEmpty(userAuth.Username) && !string.IsNullOrEmpty(userAuth.Password))
            {
                bool authorized = await PosPermissionService.CheckPerm(new CheckPermView { Id = userAuth.Username, Password = userAuth.Password, Claim = "Billing page" });
                if (!authorized)
                {
                    throw new Exception(DictionaryService.ChosenDictionary.GetValueOrDefault("Not Authorized"));
                }
            }
        }
        /// <summary>
        /// Same rule as CheckBillingPagePermission for any claim name: a check happens only when
        /// both username and password are filled, and it throws "Not Authorized" when refused.
        /// </summary>
        public async Task CheckPermission(userAuth userAuth, String ClaimName)
        {
            if (userAuth is not null && !string.IsNullOrEmpty(userAuth.Username) && !string.IsNullOrEmpty(userAuth.Password))
            {
                bool authorized = await PosPermissionService.CheckPerm(new CheckPermView { Id = userAuth.Username, Password = userAuth.Password, Claim = ClaimName });
                if (!authorized)
                {
                    throw new Exception(DictionaryService.ChosenDictionary.GetValueOrDefault("Not Authorized"));
                }
            }
        }
        /// <summary>
        /// Example: a tax-inclusive price of 10.50 at 5% gives 10.50 / 1.05 = 10.00. An exclusive
        /// price is only rounded. Both are rounded to the company's decimal places.
        /// </summary>
        public double CalculateProductPriceNoTax(ProductView product)
        {
            return (double)(product.IsTaxInclusive ? _HelperMethods.RoundValue(product.Price / (1 + (product.Tax / 100)), (int)CompanyInfo.DecimalPlaces) : _HelperMethods.RoundValue(product.Price, (int)CompanyInfo.DecimalPlaces));
        }
        /// <summary>
        /// Points are percentage x pre-tax unit price x the page's Quantity, or 0 when the loyalty
        /// program policy is off. Example: 2% of 10.00 x 3 gives 0.6.
        /// </summary>
        public double CalculateRoyaltyPoints(double productPriceNoTax, double? RoyaltyPtsPercentage)
        {
            return posProfile.PosProfilePolicies.Any(policy => policy.PolicyId == (byte)Policies.EnableLoyaltyProgram && policy.IsActive) ? ((RoyaltyPtsPercentage ?? 0) / 100) * productPriceNoTax * (double)Quantity : 0;
        }
        /// <summary>
        /// Builds an unsaved line (Id 0) for the current invoice. For a scale product, the first
        /// value from CalculateScaleProductAmountOrWeight becomes the quantity and the second the
        /// amount. Other products use the page's Quantity. DiscountAmount is copied as given;
        /// AddProductToDetails converts it afterwards.
        /// </summary>
        public InvoiceDetailViewModel CreateInvoiceDetail(ProductView product, double productPriceNoTax, double points)
        {
            double productAmount = 0.0, weight = 0.0;

            bool isScaleProduct = product.BarcodeTypeId == (byte)BarcodeTypesEnum.Scale;
            if (isScaleProduct)
            {
                (productAmount, weight) = CalculateScaleProductAmountOrWeight(product);
            }

            string finalQuantity = isScaleProduct ? productAmount.ToString() : Quantity.ToString();
            double amount = isScaleProduct ? weight : productPriceNoTax * (double)Quantity;
            // Tax is the tax rate x pre-tax unit price x the line's quantity: the first scale
            // value for scale products, otherwise Quantity.
            decimal tax = isScaleProduct ? ((product.Tax / 100) * (decimal)productPriceNoTax) * (decimal)productAmount : (product.Tax / 100) * (decimal)productPriceNoTax * Quantity;
            return new InvoiceDetailViewModel
            {
                Id = 0,
                InvoiceHeaderId = PosInvoice.Id,
                ProductBarcodeId = product.Id,
                ProductCode = product.Barcode ?? string.Empty,
                ProductDescription = product.ProductName,
                ProductDescription2 = product.ProductName2,
                Price = (decimal)productPriceNoTax,
                Quantity = finalQuantity,
                Amount = (decimal)amount,
                Tax = tax,
                TaxPercentage = product.Tax,
                TaxId = product.TaxId ?? 0,
                ProductTypeId = product.ProductTypeId,
                RoyaltyPts = (decimal)_HelperMethods.RoundValue(points, 3),
                DiscountAmount = product.DiscountAmount
            };
        }
        /// <summary>
        /// Reads a 13-character scale barcode from BarcodeLine. The five characters from index 7
        /// are read with three implied decimals, so "01250" gives 1.250. With PrintWeight, that
        /// value is the weight and the amount is price x weight: at 8.00 the result is (1.25,
        /// 10.0). Otherwise it is a price: tax is removed when IsBarcodeTaxInclusive, and the
        /// weight is derived. For example, 10.500 inclusive at 5% gives 10.00, which at 8.00 gives
        /// (1.25, 10.00).
        /// </summary>
        public (double, double) CalculateScaleProductAmountOrWeight(ProductView product)
        {
            if (BarcodeLine.Length != 13)
            {
                throw new Exception(DictionaryService.ChosenDictionary.GetValueOrDefault("The Barcode Does Not Conform to The Designated PLU Barcode Standards"));
            }

            string weightDigits = BarcodeLine.Substring(7, 5);
            string decimalPlaces = "3";
            double value = 0;

            if (int.TryParse(decimalPlaces, out int decimalPlacesInput))
            {
                double rawValue = double.Parse(weightDigits) / Math.Pow(10, decimalPlacesInput);
                // Formatting to three decimals and parsing back rounds the value to three places.
                // The five digits cap it at 99.999, so no group separator appears.
                value = double.Parse(rawValue.ToString("N" + decimalPlacesInput.ToString()));
            }
            if (product.PrintWeight)
            {
                return (value, CalculateProductPriceNoTax(product) * value);
            }
            double productPriceNoTax = CalculateProductPriceNoTax(product);
            double productAmount = product.IsBarcodeTaxInclusive ? _HelperMethods.RoundValue(value / (1 + ((double)product.Tax / 100)), (int)CompanyInfo.DecimalPlaces) : _HelperMethods.RoundValue(value, (int)CompanyInfo.DecimalPlaces);
            // The weight is rounded to four places, which is finer than the money rounding above.
            double weight = _HelperMethods.RoundValue(productAmount / productPriceNoTax, 4);
            return (weight, productAmount);
        }
        /// <summary>
        /// Adds a line to the invoice on the server, after the billing-page permission check
        /// passes. A new invoice (Id 0) gets the line locally and is then created as a whole;
        /// PosInvoice is replaced by the returned invoice, Id included. An existing invoice gets
        /// the line through CreateDetail, and only the service's non-null result is added to the
        /// list.
        /// </summary>
        public async Task UpdateInvoiceAndCreateIfNeeded(InvoiceDetailViewModel line, userAuth userAuth)
        {
            // Check billing page permission
            await CheckBillingPagePermission(userAuth);

            if (PosInvoice.Id == 0)
            {
                // Create a new invoice
                PosInvoice.InvoiceDetails ??= new();
                PosInvoice.InvoiceDetails.Add(line);
                PosInvoice = await PosInvoiceService.CreateInvoice(PosInvoice, userAuth, "Billing page");
            }
            else
            {
                // Create new detail for existing invoice
                InvoiceDetailViewModel response = await PosInvoiceService.CreateDetail(line, userAuth, "Billing page");
                if (response is not null)
                {
                    PosInvoice.InvoiceDetails.Add(response);
                }
            }
        }
        /// <summary>
        /// Creates the current invoice on the server with no credentials and replaces PosInvoice
        /// with the result.
        /// </summary>
        public async Task CreateInvoice()
        {
            PosInvoice = await PosInvoiceService.CreateInvoice(PosInvoice, null, "Billing page");
        }
        /// <summary>
        /// Clears the entry text so that a failed scan does not stay in the input, then shows the
        /// error.
        /// </summary>
        public void HandleException(Exception e)
        {
            BarcodeLine = string.Empty;
            SetError(e.Message);
        }
        /// <summary>
        /// Full add-a-product path: pre-tax price, then points, then the line, with a product
        /// discount converted to pre-tax, then the save, creating the invoice when needed. On
        /// success the entry text is cleared and the header totals recomputed. Any failure goes
        /// through HandleException.
        /// </summary>
        public async Task AddProductToDetails(ProductView product)
        {
            try
            {
                double productPriceNoTax = CalculateProductPriceNoTax(product);
                double points = CalculateRoyaltyPoints(productPriceNoTax, (double?)product.RoyalityPtsPercentage);
                InvoiceDetailViewModel lineToAdd = CreateInvoiceDetail(product, productPriceNoTax, points);
                if (lineToAdd.DiscountAmount > 0)
                {
                    CalculateDiscountLine(lineToAdd);
                }
                await UpdateInvoiceAndCreateIfNeeded(lineToAdd, TempAuth);
                BarcodeLine = string.Empty;
                if (!PosInvoice.InvoiceDetails.IsNullOrEmpty())
                {
                    UpdateinvoiceHeaderSummary(PosInvoice);
                }
            }
            catch (Exception e)
            {
                HandleException(e);
            }
        }
        /// <summary>
        /// Adds a one-off service line starting from the default service product, with the entered
        /// name, price and discount. An entered price that includes tax sets the tax to 0, so that
        /// price goes in unchanged with no tax added. Quantity is forced to 1, and TempAuth is set
        /// to null so no permission check happens. A finished invoice is replaced by a fresh one,
        /// with Index moved past the history.
        /// </summary>
        public async Task AddCustomServiceToDetails(ProductView CustomService)
        {
            ProductView product = await posProductService.GetDefaultService();
            product.ProductName = CustomService.ProductName;
            product.ProductName2 = string.Empty;
            product.Price = CustomService.Price;
            product.DiscountAmount = CustomService.DiscountAmount;
            if (!CustomService.IsTaxInclusive)
            {
                product.Tax = product.Tax;
            }
            else
            {
                product.Tax = 0;
            }
            TempAuth = null;
            Quantity = 1;
            if (PosInvoice.StatusId != InvoiceStatuses.Pending && PosInvoice.StatusId != InvoiceStatuses.PerformaPending)
            {
                PosInvoice = new InvoiceHeaderViewModel();
                Index = _HelperMethods.Invoices.Count();
            }
            await AddProductToDetails(product);
        }
        /// <summary>
        /// Selects a line for editing, only on a Pending or pending pro-forma invoice and never on
        /// a voided line. The selection resets the numpad counter and takes a fresh snapshot for
        /// CancelDetails and points scaling. Errors are translated before being shown.
        /// </summary>
        public async Task ProductLineClicked(InvoiceDetailViewModel line)
        {
            try
            {
                if (PosInvoice.StatusId != InvoiceStatuses.Pending && PosInvoice.StatusId != InvoiceStatuses.PerformaPending)
                {
                    return;
                }
                if (line.IsVoided)
                {
                    return;
                }
                // Switching lines saves the previous line first, so an unsaved quantity is not
                // lost. An empty quantity blocks the switch; a quantity above the profile maximum
                // keeps the previous line selected until the supervisor dialog settles it.
                if (SelectedLine is not null && SelectedLine != line)
                {
                    if (string.IsNullOrEmpty(SelectedLine.Quantity))
                    {
                        throw new Exception("The quantity entered is invalid.");
                    }
                    await UnFocusFromLine();
                    if (ShowProductAuthDialog)
                    {
                        return;
                    }
                }
                NumpadkeyPressCount = 0;
                LineIsSelected = true;
                SelectedLine = line;
                // A line never edited before has no baseline yet: its saved quantity is the one it
                // has when first selected.
                if (line.OriginalQuantity == 0 && decimal.TryParse(line.Quantity, out decimal saved))
                {
                    line.OriginalQuantity = saved;
                }
                SelectedLineCopy = line.Clone();
            }
            catch (Exception e)
            {
                SetError(DictionaryService.ChosenDictionary.GetValueOrDefault(e.Message));
            }
        }

        /// <summary>
        /// Starts payment for a Pending invoice with lines and a positive balance, saving any line
        /// being edited first. With the advanced payment policy it opens an empty payment dialog.
        /// Otherwise the tendered amount comes from BarcodeLine and must be a positive plain
        /// number: "25.50" passes, while "25." and "-5" are refused.
        /// </summary>
        public async Task HandlePayClicked()
        {
            try
            {
                if (PosInvoice.StatusId != InvoiceStatuses.Pending)
                {
                    return;
                }
                if (PosInvoice.InvoiceDetails.Count == 0)
                {
                    throw new Exception(DictionaryService.ChosenDictionary["No InvoiceDetails have been entered"]);
                }
                if (Balance <= 0)
                {
                    return;
                }
                await UnFocusFromLine();
                if (posProfile.PosProfilePolicies.Any(policy => policy.PolicyId == (byte)Policies.ShowcaseAdvancedPaymentDialogue && policy.IsActive))
                {
                    NewPaymentLine = new InvoicePaymentView();
                    ShowNewPaymentDialogue = true;
                }
                else
                {
                    bool parsed = decimal.TryParse(BarcodeLine, out decimal tenderedAmount);
                    if (string.IsNullOrEmpty(BarcodeLine) || !parsed || tenderedAmount <= 0 || !Regex.IsMatch(BarcodeLine, @"^\d+(\.\d+)?$"))
                    {
                        throw new Exception(DictionaryService.ChosenDictionary["Amount is null"]);
                    }
                    NewPaymentLine = new InvoicePaymentView()
                    {
                        Amount = tenderedAmount,
                        InvoiceHeaderId = PosInvoice.Id,
                    };
                    ShowPaymentDialog = true;
                }
            }
            catch (Exception e)
            {
                SetError(e.Message);
            }
        }
        /// <summary>
        /// Toggles the comments dialog only for invoices at or below Pending that have lines.
        /// </summary>
        public void CommentsDialogBox()
        {
            if (PosInvoice.StatusId > InvoiceStatuses.Pending || PosInvoice.InvoiceDetails.IsNullOrEmpty())
            {
                return;
            }
            ShowCommentsDialog = !ShowCommentsDialog;
        }
        /// <summary>
        /// The line being edited is saved first; if it is invalid, the dialog stays closed and the
        /// error is shown.
        /// </summary>
        public async Task OpenServiceDialogBox()
        {
            try
            {
                await UnFocusFromLine();
                ShowCustomServiceDialog = true;
            }
            catch (Exception e)
            {
                SetError(e.Message);
            }
        }
        /// <summary>
        /// Recomputes the header totals from the non-voided lines: GrandTotal is Amount + Tax, and
        /// the discount has tax added back. It reads the given header but writes to PosInvoice;
        /// every caller here passes PosInvoice. Example: Amount 18, Tax 0.90 and discount 2 at 5%
        /// give 18.90, 0.90 and 2.10. No lines gives zeros.
        /// </summary>
        public void UpdateinvoiceHeaderSummary(InvoiceHeaderViewModel invoiceHeader)
        {
            decimal TotalPrice = 0;
            decimal taxAmount = 0;
            decimal discountAmount = 0;
            if (!invoiceHeader.InvoiceDetails.IsNullOrEmpty())
            {
                TotalPrice = invoiceHeader.InvoiceDetails.Where(det => !det.IsVoided).Sum(v => v.Amount + v.Tax);
                taxAmount = invoiceHeader.InvoiceDetails.Where(det => !det.IsVoided).Sum(v => v.Tax);
                discountAmount = invoiceHeader.InvoiceDetails.Where(det => !det.IsVoided).Sum(v => v.DiscountAmount.GetValueOrDefault(0) + ((v.DiscountAmount.GetValueOrDefault(0)) * (v.TaxPercentage / 100)));
            }
            PosInvoice.GrandTotal = TotalPrice;
            PosInvoice.TaxAmount = taxAmount;
            PosInvoice.TaxInclusiveDiscountAmt = discountAmount;
        }
        /// <summary>
        /// Opens the replacement page, passing Origin so that page knows where it was opened from.
        /// </summary>
        public void GoToReplacementPage()
        {
            NavigationManager.NavigateTo($"ReplacementPage?Origin={Origin}");
        }
        /// <summary>
        /// Same page as GoToReplacementPage, with Referrer=CRNote added to the query.
        /// </summary>
        public void CreateCreditNote()
        {
            NavigationManager.NavigateTo($"ReplacementPage?Origin={Origin}&Referrer=CRNote");
        }
        /// <summary>
        /// Sends a raw printer command string to the configured printer through JSPrintManager.
        /// Returns false, after logging, when anything throws, for example when no printer settings
        /// are loaded.
        /// </summary>
        public bool OpenDrawer()
        {
            try
            {
                PrinterView printerSettings = PrintingService.PrinterSettings;
                ClientPrintJob cpj = new ClientPrintJob();
                string openDrawer = "\u001bp0\u0019ú";
                cpj.ClientPrinter = new InstalledPrinter { PrinterName = printerSettings.PrinterName };
                cpj.PrinterCommands = openDrawer;
                jSPrintManager.SendClientPrintJob(cpj);
                return true;
            }
            catch (Exception error)
            {
                Console.WriteLine(error.Message);
                return false;
            }
        }

        /// <summary>
        /// Prints a sales receipt. It returns false without trying when the JSPrintManager
        /// connection is not open. Printer settings, profile and shift details are loaded once and
        /// cached on PrintingService. The receipt is built from a clone of the invoice and sent in
        /// the profile's number of copies (1 when unset), and the drawer is opened after sending.
        /// Only rendering and sending are inside the try.
        /// </summary>
        public async Task<bool> Print(InvoiceHeaderViewModel invoiceHeaderView)
        {
            // this is very important that never needs to be deleted
            // start 
            if (jSPrintManager.Status != JSPMWSStatus.Open)
            {
                return false;
            }
            // end
            if (PrintingService.PrinterSettings == null)
            {
                await PrintingService.PopulatePrinterSettings();
            }
            PrintingService.PosProfile ??= await PosProfileService.GetProfile();
            PrintingService.ShiftDeatils ??= await _HelperMethods.GetCashierInfo();
            // The claims must include shiftId, date, unique_name and machine; First throws for a
            // missing one, and because this is outside the try, the exception reaches the caller
            // instead of returning false.
            IEnumerable<Claim> Claims = await _HelperMethods.GetUserClaimsAsync();
            var Company = await CompanyService.GetCompanyInfo();
            PrintRequest Dto = new()
            {
                InvoiceHeaderView = invoiceHeaderView.Clone(),
                PrinterView = PrintingService.PrinterSettings,
                CompanyInfoView = Company,
                PosProfile = PrintingService.PosProfile,
                IsArabic = Company.LanguageId != (byte)LanguagesEnum.English,
                ShiftId = Claims.First(c => c.Type.Equals("shiftId")).Value,
                Date = Claims.First(c => c.Type.Equals("date")).Value,
                UserName = Claims.First(c => c.Type.Equals("unique_name")).Value,
                MachineName = Claims.First(c => c.Type.Equals("machine")).Value,
                SellerName = PrintingService.PosProfile.Header,
                ShiftDetails = PrintingService.ShiftDeatils,
                Trn = PrintingService.PosProfile.Footer,
            };
            try
            {
                String script = await _InvoiceBitmapHelper.CreateReceipt(Dto.IsArabic, Dto.InvoiceHeaderView, Dto.PrinterView, Dto.PosProfile, Dto.CompanyInfoView, Dto.SellerName, Dto.Trn, Dto.UserName, Dto.MachineName);
                ClientPrintJob cpj = new ClientPrintJob();
                cpj.GenerateUniqueId();
                cpj.ClientPrinter = new InstalledPrinter { PrinterName = Dto.PrinterView.PrinterName };
                int copies = Dto.PosProfile.NumberOfPrints ?? 1;
                PrintFilePDF document = PrintingService.createClientPrintJob(copies, script);
                cpj.Files.Clear();
                cpj.Files.Add(document);
                jSPrintManager.SendClientPrintJob(cpj);
                OpenDrawer();
                return true;
            }
            catch (Exception error)
            {
                Console.WriteLine(error.Message);
                return false;
            }
        }
        /// <summary>
        /// Same flow as Print, using the pro-forma receipt layout.
        /// </summary>
        public async Task<bool> PrintPerformaInvoice(InvoiceHeaderViewModel invoiceHeaderView)
        {
            // this is very important that never needs to be deleted
            // start 
            if (jSPrintManager.Status != JSPMWSStatus.Open)
            {
                return false;
            }
            // end
            if (PrintingService.PrinterSettings == null)
            {
                await PrintingService.PopulatePrinterSettings();
            }
            PrintingService.PosProfile ??= await PosProfileService.GetProfile();
            PrintingService.ShiftDeatils ??= await _HelperMethods.GetCashierInfo();
            IEnumerable<Claim> Claims = await _HelperMethods.GetUserClaimsAsync();
            var Company = await CompanyService.GetCompanyInfo();
            PrintRequest Dto = new()
            {
                InvoiceHeaderView = invoiceHeaderView.Clone(),
                PrinterView = PrintingService.PrinterSettings,
                CompanyInfoView = Company,
                PosProfile = PrintingService.PosProfile,
                IsArabic = Company.LanguageId != (byte)LanguagesEnum.English,
                ShiftId = Claims.First(c => c.Type.Equals("shiftId")).Value,
                Date = Claims.First(c => c.Type.Equals("date")).Value,
                UserName = Claims.First(c => c.Type.Equals("unique_name")).Value,
                MachineName = Claims.First(c => c.Type.Equals("machine")).Value,
                SellerName = PrintingService.PosProfile.Header,
                ShiftDetails = PrintingService.ShiftDeatils,
                Trn = PrintingService.PosProfile.Footer,
            };
            try
            {
                String script = await _InvoiceBitmapHelper.CreatePerformaReceipt(Dto.IsArabic, Dto.InvoiceHeaderView, Dto.PrinterView, Dto.PosProfile, Dto.CompanyInfoView, Dto.SellerName, Dto.Trn, Dto.UserName, Dto.MachineName);
                ClientPrintJob cpj = new ClientPrintJob();
                cpj.GenerateUniqueId();
                cpj.ClientPrinter = new InstalledPrinter { PrinterName = Dto.PrinterView.PrinterName };
                int copies = Dto.PosProfile.NumberOfPrints ?? 1;
                PrintFilePDF document = PrintingService.createClientPrintJob(copies, script);
                cpj.Files.Clear();
                cpj.Files.Add(document);
                jSPrintManager.SendClientPrintJob(cpj);
                OpenDrawer();
                return true;
            }
            catch (Exception error)
            {
                Console.WriteLine(error.Message);
                return false;
            }
        }
        /// <summary>
        /// Same flow as Print, using the credit-note receipt layout; Print() sends Return-status
        /// invoices here.
        /// </summary>
        public async Task<bool> PrintReplacementReceipt(InvoiceHeaderViewModel invoiceHeaderView)
        {
            // this is very important that never needs to be deleted
            // start 
            if (jSPrintManager.Status != JSPMWSStatus.Open)
            {
                return false;
            }
            // end
            if (PrintingService.PrinterSettings == null)
            {
                await PrintingService.PopulatePrinterSettings();
            }
            PrintingService.PosProfile ??= await PosProfileService.GetProfile();
            PrintingService.ShiftDeatils ??= await _HelperMethods.GetCashierInfo();
            IEnumerable<Claim> Claims = await _HelperMethods.GetUserClaimsAsync();
            var Company = await CompanyService.GetCompanyInfo();
            PrintRequest Dto = new()
            {
                InvoiceHeaderView = invoiceHeaderView.Clone(),
                PrinterView = PrintingService.PrinterSettings,
                CompanyInfoView = Company,
                PosProfile = PrintingService.PosProfile,
                IsArabic = Company.LanguageId != (byte)LanguagesEnum.English,
                ShiftId = Claims.First(c => c.Type.Equals("shiftId")).Value,
                Date = Claims.First(c => c.Type.Equals("date")).Value,
                UserName = Claims.First(c => c.Type.Equals("unique_name")).Value,
                MachineName = Claims.First(c => c.Type.Equals("machine")).Value,
                SellerName = PrintingService.PosProfile.Header,
                ShiftDetails = PrintingService.ShiftDeatils,
                Trn = PrintingService.PosProfile.Footer,
            };
            try
            {
                String script = await _InvoiceBitmapHelper.CreateCreditNoteReceipt(Dto.IsArabic, Dto.InvoiceHeaderView, Dto.PrinterView, Dto.PosProfile, Dto.CompanyInfoView, Dto.SellerName, Dto.Trn, Dto.UserName, Dto.MachineName);
                ClientPrintJob cpj = new ClientPrintJob();
                cpj.GenerateUniqueId();
                cpj.ClientPrinter = new InstalledPrinter { PrinterName = Dto.PrinterView.PrinterName };
                int copies = Dto.PosProfile.NumberOfPrints ?? 1;
                PrintFilePDF document = PrintingService.createClientPrintJob(copies, script);
                cpj.Files.Clear();
                cpj.Files.Add(document);
                jSPrintManager.SendClientPrintJob(cpj);
                OpenDrawer();
                return true;
            }
            catch (Exception error)
            {
                Console.WriteLine(error.Message);
                return false;
            }
        }
        /// <summary>
        /// Prints a hold slip built from the barcode alone. It always prints one copy, whatever
        /// NumberOfPrints says.
        /// </summary>
        public async Task<bool> PrintHoldInvoice(InvoiceHeaderViewModel invoiceHeaderView)
        {
            // this is very important that never needs to be deleted
            // start 
            if (jSPrintManager.Status != JSPMWSStatus.Open)
            {
                return false;
            }
            // end
            if (PrintingService.PrinterSettings == null)
            {
                await PrintingService.PopulatePrinterSettings();
            }
            PrintingService.PosProfile ??= await PosProfileService.GetProfile();
            PrintingService.ShiftDeatils ??= await _HelperMethods.GetCashierInfo();
            IEnumerable<Claim> Claims = await _HelperMethods.GetUserClaimsAsync();
            var Company = await CompanyService.GetCompanyInfo();
            PrintHoldRequest Dto = new()
            {
                InvoiceBarcode = invoiceHeaderView.Barcode,
                PrinterView = PrintingService.PrinterSettings,
                CompanyInfoView = Company,
                IsArabic = Company.LanguageId != (byte)LanguagesEnum.English,
                ShiftId = Claims.First(c => c.Type.Equals("shiftId")).Value,
                Date = Claims.First(c => c.Type.Equals("date")).Value,
                UserName = Claims.First(c => c.Type.Equals("unique_name")).Value,
                MachineName = Claims.First(c => c.Type.Equals("machine")).Value,
                SellerName = PrintingService.PosProfile.Header,
                ShiftDetails = PrintingService.ShiftDeatils,
                Trn = PrintingService.PosProfile.Footer,
            };
            try
            {
                String script = await _InvoiceBitmapHelper.CreateHoldReceipt(Dto.IsArabic, Dto.InvoiceBarcode, Dto.PrinterView, Dto.CompanyInfoView, Dto.SellerName, Dto.Trn, Dto.UserName, Dto.MachineName);
                ClientPrintJob cpj = new ClientPrintJob();
                cpj.GenerateUniqueId();
                cpj.ClientPrinter = new InstalledPrinter { PrinterName = Dto.PrinterView.PrinterName };
                PrintFilePDF document = PrintingService.createClientPrintJob(1, script);
                cpj.Files.Clear();
                cpj.Files.Add(document);
                jSPrintManager.SendClientPrintJob(cpj);
                OpenDrawer();
                return true;
            }
            catch (Exception error)
            {
                Console.WriteLine(error.Message);
                return false;
            }
        }
        /// <summary>
        /// Refreshes the page after a sync. Index is moved past the end of the history, and the
        /// most recent invoice from the service, if there is one, becomes the current invoice along
        /// with its customer. A re-render is requested even when no invoice was found, and errors
        /// are ignored.
        /// </summary>
        public async Task UpdateAfterSync()
        {
            try
            {
                Index = this._HelperMethods.Invoices.Count();
                var invoice = await PosInvoiceService.GetRecentInvoice();
                if (invoice is not null)
                {
                    PosInvoice = invoice;
                    ActiveCustomer = PosInvoice.PosCustomer ?? new PosCustomerView();
                }
                StateHasChanged();
            }
            catch (Exception)
            {
            }
        }
        #endregion
        /// <summary>
        /// Plain text/value pair; both properties default to empty strings.
        /// </summary>
        public class PartsOfTheDay
        {
            public string Text { get; set; } = string.Empty;
            public string Value { get; set; } = string.Empty;
        }
    }
}
