/*
 * Runs the point-of-sale replacement screen: a cashier loads a sold bill by its barcode, or
 * switches to product mode and scans products instead, moves lines from the original bill into a
 * replacement bill, trims their quantities and posts the exchange to the server.
 * OnInitializedAsync checks the shift session, the "Return page" permission and the replacement
 * policy, then loads shortcuts, company data and currencies and starts an idle timer. Numpad keys,
 * keyboard shortcuts and Enter are routed by SelectedInputType to a text field or to the quantity
 * of SelectedLine, and CalculateSelectedLine keeps that line's amount, discount, tax and points in
 * step with its quantity. ReplaceClicked totals and posts the replacement bill, subtracts the
 * customer's points, resets both bills and prints a credit-note receipt through the client print
 * manager. BuildRenderTree lays out the two bill tables, the tools column, the function buttons
 * and the dialogs, each dialog bound to one of the page's Show flags.
 */
using Blazored.SessionStorage;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using PointOfSale.Client.Components;
using PointOfSale.Client.Enums;
using PointOfSale.Client.Helpers;
using PointOfSale.Client.Services;
using PointOfSale.client.Extensions;
using PointOfSale.Shared;
using PointOfSale.Shared.ViewModels;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Popups;
using System.Text.Json;
using Action = System.Action;

namespace PointOfSale.Client.Pages
{
    /// <summary>
    /// The page needs an authorized user and uses the shared POS layout. It implements IDisposable
    /// so the idle timer, the scroll timer and the location handler are released when the component
    /// goes away.
    /// </summary>
    [Route("/ReplacementPage")]
    [Authorize]
    [Layout(typeof(PointOfSale.Shared.Layout))]
    public class ReplacementPage : ComponentBase, IDisposable
    {
        /// <summary>
        /// Attribute name added to every rendered element. The style block emitted at the end of
        /// BuildRenderTree carries the same attribute, so those rules match only elements of this
        /// page.
        /// </summary>
        private const string CssScope = "b-x2iqdcamrc";
        /// <summary>
        /// Counts numpad keys pressed since a line was selected. At zero, the next digit replaces
        /// the line's quantity instead of being appended to it. LineIsSelected resets it.
        /// </summary>
        private int NumpadkeyPressCount;
        /// <summary>
        /// Idle-check timer. It fires CheckIdle at once and then every two hours. BackClicked,
        /// CheckIdle and Dispose dispose it.
        /// </summary>
        private Timer? _timer;
        /// <summary>
        /// Static, so one scroll timer is shared by every instance of this page. mousedown replaces
        /// it on each press and mouseup stops it.
        /// </summary>
        private static System.Timers.Timer aTimer = null!;
        /// <summary>
        /// Page to return to, read from the query string. When it is empty, BackClicked also ends
        /// the user's shift session and goes to the root page.
        /// </summary>
        [Parameter]
        [SupplyParameterFromQuery]
        public string Origin { get; set; } = string.Empty;
        /// <summary>
        /// Read from the query string and passed back to Origin on return. When it is set, a
        /// finished replacement stores its barcode in browser session storage and, if Origin is
        /// also set, offers to go back.
        /// </summary>
        [Parameter]
        [SupplyParameterFromQuery]
        public string Referrer { get; set; } = string.Empty;
        /// <summary>
        /// Bill loaded by barcode or chosen from the list. Its lines fill the left table (Id "1"),
        /// from which they are moved to the replacement.
        /// </summary>
        public InvoiceHeaderViewModel OriginalBill { get; set; } = new();
        /// <summary>
        /// Lines chosen for replacement, shown in the right table (Id "2"). CalledInvoiceGuid links
        /// it to OriginalBill, and it is the bill that ReplaceClicked totals and posts.
        /// </summary>
        public InvoiceHeaderViewModel ReplacementBill { get; set; } = new();
        /// <summary>
        /// Data source of the invoice list dialog. EnterClicked resets it before each bill lookup.
        /// </summary>
        public List<InvoiceHeaderViewModel> InvoicesList { get; set; } = new();
        /// <summary>
        /// Permission names of the current user. Only the keys are read, with ContainsKey: "Return
        /// page", "Products" and "Open Drawer".
        /// </summary>
        public Dictionary<string, string> Perms { get; set; } = new();
        /// <summary>
        /// Command name mapped to its shortcut text, such as "Ctrl + R". BuildRenderTree reads it
        /// for button tooltips and falls back to the "No Shortcut" text.
        /// </summary>
        public Dictionary<string, string> ShortcutsDictionary { get; set; } = new();
        public SfGrid<InvoiceHeaderViewModel> InvoicesGrid { get; set; } = new();
        /// <summary>
        /// Keys of the on-screen numpad, rendered in this order. "*" lets a product barcode carry a
        /// quantity prefix, as in "3*12345", which GetProdcut splits.
        /// </summary>
        public List<string> NumPad { get; set; } = new() { "1", "2", "3", "4", "5", "6", "7", "8", "9", ".", "0", "*" };
        /// <summary>
        /// Line currently picked in either table. Quantity input, the +/- buttons and
        /// MoveLeft/MoveRight all act on it.
        /// </summary>
        public InvoiceDetailViewModel? SelectedLine { get; set; }
        /// <summary>
        /// Holds an InputType value as a byte. It decides where numpad, backspace, clear and Enter
        /// input goes, and whether the selected line belongs to the original table (Quantity) or
        /// the replacement table (SelectedLineQty).
        /// </summary>
        public byte SelectedInputType { get; set; } = (byte)InputType.Barcode;
        public string ErrorMessage { get; set; } = string.Empty;
        public string BarcodeLine { get; set; } = string.Empty;
        public string Reason { get; set; } = string.Empty;
        public double TaxPercentage { get; set; } = 10d;
        /// <summary>
        /// Initial page size of the invoice list grid; it must be one of the PageSizes offered
        /// there to match a choice.
        /// </summary>
        public int pageSize { get; set; } = 15;
        /// <summary>
        /// Raw shortcut records. ExecuteShortcut matches a key press against their modifier flags
        /// and key, then calls the public method named by Action.
        /// </summary>
        public List<PosShortcutsView> posShortcuts { get; set; } = new();
        public CompanyView CompanyInfo { get; set; } = new();
        public PosProfileView? posProfile { get; set; }
        /// <summary>
        /// Set in OnInitializedAsync. FormatInvoicePayments looks up currency names here when a
        /// payment carries only a currency id.
        /// </summary>
        public IEnumerable<Currency> Currencies { get; set; } = null!;
        public string? SearchString { get; set; }
        /// <summary>
        /// Passed as Filter to the original bill table. It changes only when Enter is pressed in
        /// the Find field, not while typing.
        /// </summary>
        public string? OriginalBillFilter { get; set; }
        /// <summary>
        /// Text of the barcode field: a bill code normally, a product barcode in product mode. The
        /// on-screen keyboard is bound to it as well.
        /// </summary>
        public string? BillCode { get; set; }
        /// <summary>
        /// Text shown on the "Message:" line. ReplaceClicked sets it to the completion text.
        /// </summary>
        public string? Message { get; set; }
        public bool ShowKeyboard { get; set; }
        /// <summary>
        /// Product mode. Replacement lines come from scanned products instead of a loaded bill, and
        /// quantities are not capped at OriginalQuantity.
        /// </summary>
        public bool ShowProduct { get; set; }
        /// <summary>
        /// Bound to the spinner shown while the receipt prints.
        /// </summary>
        public bool ShowSpinnerDialogBox { get; set; }
        public bool ShowErrorDialog { get; set; }
        public bool ShowPrinterDialogBox { get; set; }
        public bool ShowCalculatorDialog { get; set; }
        public bool ShowPriceCheckDialog { get; set; }
        public bool ShowOptions { get; set; }
        public bool ShowInvoicesListDialog { get; set; }
        /// <summary>
        /// Bound to the confirmation that offers to return to Origin after a replacement.
        /// </summary>
        public bool ShowGoToBillingConfirmation { get; set; }
        /// <summary>
        /// Captured from the Bill/Product button in BuildRenderTree, so the HasProductPerm shortcut
        /// can go through that button rather than call the method directly.
        /// </summary>
        public PosButton HasProductPermButton { get; set; } = null!;
        public PosButton RetrieveRefundButton { get; set; } = null!;
        public PosButton DrawerButton { get; set; } = null!;

        [Inject]
        public PosCustomerService posCustomerService { get; set; } = null!;
        [Inject]
        public HelperMethods _HelperMethods { get; set; } = null!;
        [Inject]
        public IJSRuntime jSRuntime { get; set; } = null!;
        [Inject]
        public NavigationManager NavigationManager { get; set; } = null!;
        [Inject]
        public PosShiftInvoiceService PosInvoiceService { get; set; } = null!;
        [Inject]
        public PosPermissionService PosPermissionService { get; set; } = null!;
        [Inject]
        public PosShortcutsService posShortcutsService { get; set; } = null!;
        [Inject]
        public PosUserShiftService PosShiftService { get; set; } = null!;
        [Inject]
        public DictionaryService DictionaryService { get; set; } = null!;
        [Inject]
        public ISessionStorageService sessionStorage { get; set; }
        [Inject]
        public Blazored.LocalStorage.ILocalStorageService localStorageService { get; set; } = null!;
        [Inject]
        public SignalrConnectionHelper _SignalrConnectionHelper { get; set; } = null!;
        [Inject]
        public PrintingService PrintingService { get; set; } = null!;
        [Inject]
        public PosProfileService PosProfileService { get; set; } = null!;
        [Inject]
        public CompanyService CompanyService { get; set; } = null!;
        [Inject]
        public PosProductService posProductService { get; set; } = null!;
        [Inject]
        public PosProfileService currencyDenominationService { get; set; } = null!;
        [Inject]
        public ConnectivityHelper _ConnectivityHelper { get; set; } = null!;
        [Inject]
        public Neodynamic.Blazor.JSPrintManager jSPrintManager { get; set; } = null!;
        [Inject]
        public InvoiceBitmapHelper _InvoiceBitmapHelper { get; set; } = null!;
        /// <summary>
        /// Maps exactly one held modifier to its label. Combinations of two or three modifiers, and
        /// no modifier, have no entry, so their shortcut text is the key alone.
        /// </summary>
        public readonly Dictionary<(bool Altpressed, bool CtrlPressed, bool ShiftPressed), string> assignments = new()
        {
            { (true, false, false), "Alt" },
            { (false, true, false), "Ctrl" },
            { (false, false, true), "Shift" },
        };

        /// <summary>
        /// Pair used only while building ShortcutsDictionary in OnInitializedAsync.
        /// </summary>
        public class PosShortcutsReport
        {
            public string? CommandName { get; set; }
            public string? Shortcut { get; set; }
        }

        /// <summary>
        /// Checks access, loads the page's data, starts idle tracking and subscribes to navigation,
        /// in that order.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            _ConnectivityHelper.StartMonitoringConnectionState();
            // Hands the browser script a reference to this page; the script answers through
            // NavigationCheckResult, which leaves the page on false.
            await jSRuntime.InvokeVoidAsync("checkNavigation", DotNetObjectReference.Create(this));

            bool hasActiveSession = await PosShiftService.CheckUserHasActiveSession();

            Perms = await PosPermissionService.GetUserPermissions();

            posProfile = await PosProfileService.GetProfile();

            // Staying on the page needs an active shift session, the "Return page" permission and
            // an active AllowReplacements policy in the POS profile. Missing any one sends the
            // user to the root page.
            if (!hasActiveSession || !Perms.ContainsKey("Return page") || !posProfile.PosProfilePolicies.Any(v => v.PolicyId == Policies.AllowReplacements && v.IsActive))
            {
                NavigationManager.NavigateTo("/");
            }

            // AddRange appends to the list, so it holds exactly the fetched shortcuts only because
            // the list starts empty.
            posShortcuts.AddRange(await posShortcutsService.GetShortcuts());

            CompanyInfo = await CompanyService.GetCompanyInfo();

            Currencies = await currencyDenominationService.GetCurrencies();

            // Builds the tooltip texts. A shortcut with Ctrl only and key "r" becomes "Ctrl + R";
            // one with Ctrl and Shift together has no label in assignments and becomes just "R".
            // ToDictionary throws if two shortcuts share a CommandName, which ends initialisation
            // there.
            ShortcutsDictionary = posShortcuts
                .Select(item =>
                {
                    PosShortcutsReport report = new()
                    {
                        CommandName = item.CommandName,
                        Shortcut = item.KeyboardKey.ToUpper(),
                    };

                    if (assignments.TryGetValue((item.AltPressed, item.CtrlPressed, item.ShiftPressed), out var prefix))
                    {
                        report.Shortcut = prefix + " + " + item.KeyboardKey.ToUpper();
                    }

                    return report;
                })
                .ToDictionary(item => item.CommandName!, item => item.Shortcut!);

            // Seeds LastActivity so the first CheckIdle, which runs at once because the due time
            // is zero, finds a fresh time and does not log the user out.
            await sessionStorage.SetItemAsync("LastActivity", DateTime.Now);

            // Period and idle limit are both two hours, so an idle screen is noticed between two
            // and four hours after its last recorded activity.
            _timer = new Timer(CheckIdle, null, TimeSpan.Zero, TimeSpan.FromHours(2));

            // Lets the page clean up when the browser leaves for the root page; BackClicked and
            // Dispose remove this handler again.
            NavigationManager.LocationChanged += HandleLocationChanged;

            await _SignalrConnectionHelper.ActivateSession();
        }

        /// <summary>
        /// Reacts only to navigation that ends at "/" or an empty path. Other paths leave the
        /// page's state untouched.
        /// </summary>
        public void HandleLocationChanged(object? sender, LocationChangedEventArgs e)
        {
            var uri = new Uri(e.Location);

            if (string.IsNullOrEmpty(uri.AbsolutePath) || uri.AbsolutePath == "/")
            {
                // Passing true runs BackClicked's cleanup without navigating, since a navigation
                // is already under way.
                BackClicked(true);

                if (HandleLocationChanged != null)
                {
                    // Removing the handler here stops later navigations from calling BackClicked a
                    // second time.
                    NavigationManager.LocationChanged -= HandleLocationChanged;
                }
            }
        }

        /// <summary>
        /// Runs a configured shortcut for a key press on the main screen and then records activity,
        /// whatever the key.
        /// </summary>
        public async Task ExecuteShortcut(KeyboardEventArgs e)
        {
            bool isValid = false;
            int keyLength = 0;

            keyLength = e.Key.Length;
            // Since && binds tighter than ||, a press is valid either with a modifier and any key
            // except a bare Alt, Control, Shift or F5, or with no modifier and any key except F1,
            // F4, F5, F7, F11 and F12. For example Ctrl+R and Escape are valid; Ctrl on its own
            // and a bare F5 are not.
            isValid = (e.AltKey || e.CtrlKey || e.ShiftKey)
                        && ((char.IsLetter(e.Key[0]) && keyLength == 1) || (e.Key != "Alt" && e.Key != "Control" && e.Key != "Shift" && e.Key != "F5"))
                        ||
                        (!e.AltKey && !e.CtrlKey && !e.ShiftKey
                        && (e.Key != "F1" && e.Key != "F4" && e.Key != "F5" && e.Key != "F7" && e.Key != "F11" && e.Key != "F12"));

            try
            {
                if (isValid)
                {
                    // All three modifier flags must match exactly and the key is compared
                    // case-insensitively; with several matching records the first one wins.
                    var shortcut = posShortcuts.FirstOrDefault(v => v.ShiftPressed == e.ShiftKey && v.AltPressed == e.AltKey
                    && v.CtrlPressed == e.CtrlKey && v.KeyboardKey.ToUpper() == e.Key.ToUpper());

                    // GetMethod finds public methods of this class by name. When no shortcut
                    // matched, Action is null and GetMethod throws ArgumentNullException, which
                    // the empty catch below swallows, so an unmapped key does nothing.
                    var shortcutMethod = typeof(ReplacementPage).GetMethod(shortcut?.Action!);

                    if (shortcutMethod != null)
                    {
                        if ((ShowKeyboard) && shortcut?.Action == "ShowKeyboardEvent")
                        {
                            shortcutMethod.Invoke(this, null!);
                        }
                        else if (shortcut.Action == "HasProductPerm")
                        {
                            await HasProductPermButton.ButtonClicked();
                        }
                        else if (shortcut.Action == "ReplaceClicked")
                        {
                            await ReplaceClicked();
                        }
                        else if(shortcut.Action == "AddQtyOperationClicked")
                        {
                            QtyOperationClicked(1);
                        }
                        else if(shortcut.Action == "MinusQtyOperationClicked")
                        {
                            QtyOperationClicked(-1);
                        }
                        else
                        {
                            // Any other action is invoked with no arguments, so it must be a
                            // public parameterless method; an async one runs without being
                            // awaited.
                            shortcutMethod.Invoke(this, null!);
                        }
                    }
                }
                else if (e.Key == "Escape")
                {
                    ShowPrinterDialogBox = false;
                    ShowErrorDialog = false;
                }
            }
            catch (Exception)
            {

            }
            // Refreshes LastActivity so CheckIdle sees the cashier as active.
            RecordActivity();
        }
        /// <summary>
        /// Same key test as ExecuteShortcut, but only shortcuts whose CommandName equals dialogBox,
        /// case-insensitively, are considered. The render passes "Options", "Keyboard",
        /// "Calculator" and "Price Check".
        /// </summary>
        public void ExecuteDialogShortcut(KeyboardEventArgs e, string dialogBox)
        {
            bool isValid = (e.AltKey || e.CtrlKey || e.ShiftKey)
                        && ((char.IsLetter(e.Key[0]) && e.Key.Length == 1) || (e.Key != "Alt" && e.Key != "Control" && e.Key != "Shift" && e.Key != "F5"))
                        ||
                        (!e.AltKey && !e.CtrlKey && !e.ShiftKey
                        && (e.Key != "F1" && e.Key != "F4" && e.Key != "F5" && e.Key != "F7" && e.Key != "F11" && e.Key != "F12"));

            try
            {
                if (isValid)
                {
                    //Get Command
                    var shortcut = posShortcuts.FirstOrDefault(v => v.ShiftPressed == e.ShiftKey && v.AltPressed == e.AltKey
                    && v.CtrlPressed == e.CtrlKey && v.KeyboardKey.ToUpper() == e.Key.ToUpper() && v.CommandName.ToUpper() == dialogBox.ToUpper());


                    // A key with no matching shortcut for this dialog does nothing here, unlike
                    // ExecuteShortcut, because the null check comes before GetMethod.
                    if (shortcut != null)
                    {
                        var shortcutMethod = typeof(ReplacementPage).GetMethod(shortcut.Action!);

                        if (shortcutMethod != null)
                        {
                            // Void, hold, replace and refund actions are never run from inside a
                            // dialog; every other action is invoked with no arguments.
                            if (shortcut.Action != "VoidClicked" && shortcut.Action != "Hold" && shortcut.Action != "ReplaceClicked" && shortcut.Action != "RefundClicked")
                            {
                                shortcutMethod.Invoke(this, null!);
                            }
                        }
                    }

                }
                else if (e.Key == "Escape")

                {
                    ShowPrinterDialogBox = false;
                    ShowErrorDialog = false;
                }

            }
            catch (Exception)
            {

            }

            RecordActivity();
        }
        /// <summary>
        /// async void, so the caller cannot await the storage write. "Mode" is stored after the
        /// language has changed, so it is true when the new language is not English.
        /// </summary>
        public async void SwitchLanguage()
        {
            HandleLanguageChange();
            await localStorageService.SetItemAsync("Mode", !DictionaryService.IsEnglish);
        }
        /// <summary>
        /// Changing the target field also drops the selected line, so numpad input can no longer
        /// reach a line quantity until a line is picked again.
        /// </summary>
        public void SetInpytType(byte Value)
        {
            SelectedInputType = Value;
            SelectedLine = null!;
        }
        /// <summary>
        /// Opens the error dialog with the message. The beep is sent to the browser without being
        /// awaited.
        /// </summary>
        public void SetError(string message)
        {
            ShowErrorDialog = true;
            ErrorMessage = message;
            jSRuntime.InvokeVoidAsync("beep");
        }
        /// <summary>
        /// Appends the pressed key to the field chosen by SelectedInputType; in the line quantity
        /// case it recalculates the selected line instead.
        /// </summary>
        public void NumPadClicked(string Char)
        {
            switch (SelectedInputType)
            {
                case ((byte)InputType.Find):
                    SearchString += Char;
                    break;
                case ((byte)InputType.Barcode):
                    BillCode += Char;
                    break;
                case ((byte)InputType.CustomerMessage):
                    Message += Char;
                    break;
                case ((byte)InputType.Reason):
                    Reason += Char;
                    break;
                case ((byte)InputType.SelectedLineQty):
                    if (SelectedLine != null)
                    {
                        var Qty = SelectedLine.Quantity;

                        // The first key after a line is selected replaces its quantity and later
                        // keys append. With Quantity "3" and OriginalQuantity 5, pressing "2"
                        // gives "2"; pressing "4" next gives "24".
                        Qty = NumpadkeyPressCount > 0 ? Qty + Char : Char;

                        // Text that does not parse leaves typedQty at 0, which CalculateSelectedLine
                        // accepts, so "." or "*" sets the line to zero.
                        if (int.TryParse(Qty, out var typedQty))
                        {
                            if (typedQty > SelectedLine?.OriginalQuantity && !ShowProduct)
                            {
                                Qty = Qty.Remove(Qty.Length - 1);
                            }
                        }
                        // CalculateSelectedLine applies its own OriginalQuantity cap outside
                        // product mode, so in the example above 24 is refused and the line stays
                        // at "2".
                        CalculateSelectedLine(typedQty);
                        // The count grows even when the value was refused, so later keys keep
                        // appending to the line's current quantity.
                        NumpadkeyPressCount++;
                    }


                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Removes the last character of the field chosen by SelectedInputType; empty fields are
        /// left as they are.
        /// </summary>
        public void BackSpaceClicked()
        {
            switch (SelectedInputType)
            {
                case ((byte)InputType.Find):
                    if (!string.IsNullOrEmpty(SearchString))
                        SearchString = SearchString.Remove(SearchString.Length - 1);
                    break;
                case ((byte)InputType.Barcode):
                    if (!string.IsNullOrEmpty(BillCode))
                        BillCode = BillCode.Remove(BillCode.Length - 1);
                    break;
                case ((byte)InputType.CustomerMessage):
                    if (!string.IsNullOrEmpty(Message))
                        Message = Message.Remove(Message.Length - 1);
                    break;
                case ((byte)InputType.Reason):
                    if (!string.IsNullOrEmpty(Reason))
                        Reason = Reason.Remove(Reason.Length - 1);
                    break;
                // For a line quantity, "12" becomes "1" and the line is recalculated for 1.
                // Removing the last digit leaves the quantity empty without touching the amounts,
                // and ReplaceClicked refuses a bill with such a line. A remainder that is not an
                // integer leaves the line unchanged.
                case ((byte)InputType.SelectedLineQty):
                    if (!string.IsNullOrEmpty(SelectedLine?.Quantity))
                    {
                        var Qty = SelectedLine.Quantity;
                        Qty = Qty.Remove(Qty.Length - 1);

                        if (string.IsNullOrEmpty(Qty))
                        {
                            SelectedLine.Quantity = "";
                            return;
                        }

                        if (!int.TryParse(Qty, out var FinalNum))
                        {
                            return;
                        }

                        CalculateSelectedLine(FinalNum);
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Empties the field chosen by SelectedInputType. For a line, only its quantity text is
        /// cleared; amounts keep their old values until a new quantity is entered.
        /// </summary>
        public void ClearClicked()
        {
            switch (SelectedInputType)
            {
                case ((byte)InputType.Find):
                    SearchString = string.Empty;
                    break;
                case ((byte)InputType.Barcode):
                    BillCode = string.Empty;
                    break;
                case ((byte)InputType.CustomerMessage):
                    Message = string.Empty;
                    break;
                case ((byte)InputType.Reason):
                    Reason = string.Empty;
                    break;
                case ((byte)InputType.SelectedLineQty):
                    if (SelectedLine != null)
                    {
                        // With the quantity empty, the next CalculateSelectedLine treats the line
                        // as held for its OriginalQuantity.
                        SelectedLine.Quantity = string.Empty;
                    }

                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Rescales the selected line to quantity Num. It does nothing when no line is selected or,
        /// outside product mode, when Num exceeds the line's OriginalQuantity.
        /// </summary>
        public void CalculateSelectedLine(decimal Num)
        {
            if (SelectedLine == null || Num > SelectedLine.OriginalQuantity && !ShowProduct)
                return;

            var SelectedDetail = SelectedLine;
            // The quantity the line's points and discount are now held for; with the quantity
            // cleared, the original one.
            var Qty = SelectedDetail.OriginalQuantity;

            if (!string.IsNullOrEmpty(SelectedDetail.Quantity))
            {
                Qty = decimal.Parse(SelectedDetail.Quantity);
                // The line's points follow its quantity: 2 of 3 units keep two thirds of them.
                if (Qty != decimal.Zero)
                    SelectedDetail.RoyaltyPts = SelectedDetail.RoyaltyPts / Qty * Num;
            }

            // Per-unit discount is the line's discount divided by the quantity it is held for, so
            // a partial quantity carries its share of the discount and a later edit does not shrink
            // it again. For example, a discount of 6 on a quantity of 3 gives 2 per unit. A zero
            // quantity gives a null discount, which the amount step below treats as 0.
            var UnitDisc = Qty == decimal.Zero ? default(decimal?) : (SelectedDetail.DiscountAmount / Qty);

            // Worked through: Price 10, Quantity "3", DiscountAmount 6, TaxPercentage 5 and Num 2
            // give a unit discount of 2, DiscountAmount 4, Amount 20 - 4 = 16 and Tax 0.8.
            SelectedDetail.Quantity = Num.ToString();

            SelectedDetail.DiscountAmount = UnitDisc * Num;
            SelectedDetail.Amount = SelectedDetail.Price * Num;
            SelectedDetail.Amount = SelectedDetail.Amount - SelectedDetail.DiscountAmount.GetValueOrDefault();
            // TaxPercentage is a whole percent (5 means 5%). The product is worked out in double
            // and converted back to decimal.
            SelectedDetail.Tax = (decimal)((double)SelectedDetail.Amount * (double)(SelectedDetail.TaxPercentage / 100));
        }
        /// <summary>
        /// The original table reports Quantity and the replacement table SelectedLineQty, so the
        /// input type also records which table the line sits in; MoveLeft and MoveRight rely on
        /// that. Resetting the key count makes the next digit replace the quantity.
        /// </summary>
        public void LineIsSelected(InvoiceDetailViewModel invoiceDetail, byte inputType)
        {
            NumpadkeyPressCount = 0;
            SelectedInputType = inputType;
            SelectedLine = invoiceDetail;
        }
        /// <summary>
        /// Handles Enter from the main row and from the numeric keypad; every other key is ignored
        /// here.
        /// </summary>
        public async Task keyboardEnterClicked(KeyboardEventArgs e)
        {
            if (e.Code.Equals("Enter") || e.Code.Equals("NumpadEnter"))
            {
                await EnterClicked();
            }
        }


        /// <summary>
        /// Adds operation (+1 or -1) to an integer quantity. Minus stops at 1 and, outside product
        /// mode, plus stops at OriginalQuantity. A quantity that is empty or not an integer is left
        /// alone.
        /// </summary>
        public void QtyOperationClicked(int operation)
        {
            if (SelectedLine == null)
                return;

            if (operation == -1 && SelectedLine.Quantity == "1")
            {
                return;
            }

            if (int.TryParse(SelectedLine.Quantity, out var intQty))
            {
                intQty = intQty + operation;

                // With Quantity "5" and OriginalQuantity 5, +1 gives 6, is undone to 5, and the
                // line is recalculated for the same 5.
                if (intQty > SelectedLine?.OriginalQuantity && !ShowProduct)
                {
                    intQty = intQty - operation;
                }

                // Guards against results below 1, such as a line typed down to "0" and then
                // decreased.
                if (intQty >= 1)
                {
                    // The quantity changes after CalculateSelectedLine has read the one the line's
                    // points and discount are held for.
                    CalculateSelectedLine(intQty);
                    SelectedLine.Quantity = intQty.ToString();
                }
            }
        }

        /// <summary>
        /// Applies the field chosen by SelectedInputType. Any exception ends in the error dialog,
        /// and because the throw skips the line that clears BillCode, a refused code stays in the
        /// field for correction.
        /// </summary>
        public async Task EnterClicked()
        {
            try
            {
                switch (SelectedInputType)
                {
                    case ((byte)InputType.Find):
                        // Copying the search text into OriginalBillFilter passes it to the
                        // original bill table as its Filter.
                        OriginalBillFilter = SearchString;
                        break;
                    case ((byte)InputType.Barcode):
                        if (string.IsNullOrEmpty(BillCode))
                        {
                            throw new Exception(DictionaryService.ChosenDictionary.GetValueOrDefault("The barcode field is empty."));
                        }

                        if (ShowProduct)
                        {
                            // In product mode the barcode names a product, which GetProdcut adds
                            // to the replacement bill.
                            await GetProdcut();
                        }
                        else
                        {
                            InvoicesList = new();
                            var Invoice = await PosInvoiceService.GetInvoiceByCode(BillCode);

                            if (Invoice != null)
                            {
                                OriginalBill = Invoice;

                                // A new replacement bill starts for the loaded original, carrying
                                // over its customer. Lines already chosen for an earlier bill are
                                // dropped.
                                ReplacementBill = new InvoiceHeaderViewModel
                                {
                                    CalledInvoiceGuid = OriginalBill.InvoiceGuid,
                                    PosCustomerId = Invoice.PosCustomerId,
                                    PosCustomer = Invoice.PosCustomer
                                };
                                // Queues a render so the loaded bill appears.
                                await InvokeAsync(StateHasChanged);
                            }
                            else
                            { 
                                // An empty answer is a bill the server does not know: an error, not a
                                // list with an empty row.
                                InvoicesList = new List<InvoiceHeaderViewModel> { Invoice ?? throw new Exception(DictionaryService.ChosenDictionary.GetValueOrDefault("No Invoice with Matching Barcode Found")) };
                                ShowInvoicesListDialog = true;
                            }
                        }
                        break;
                }

                BillCode = string.Empty;
            }
            catch (Exception ex)
            {
                SetError(ex.Message);
            }
        }
        /// <summary>
        /// Formats a bill's payments for the list grid, for example "Cash : 50 USD, Card : 20 USD".
        /// A payment without a currency name gets it from Currencies by id, or an empty name when
        /// no currency matches; a list with no payments gives "N/A".
        /// </summary>
        public string FormatInvoicePayments(List<InvoicePaymentView> payments)
        {
            if (payments.IsNullOrEmpty())
            { return "N/A"; }

            var builder = new System.Text.StringBuilder();

            foreach (var payment in payments)
            {
                if (builder.Length > 0)
                {
                    builder.Append(", ");
                }

                var currencyName = string.IsNullOrEmpty(payment.CurrencyName)
                    ? Currencies.FirstOrDefault(c => c.Id == payment.CurrencyId)?.CurrencyName ?? ""
                    : payment.CurrencyName;

                builder.Append($"{payment.PaymentTypeName} : {payment.Amount} {currencyName}");
            }

            return builder.ToString();
        }
        /// <summary>
        /// Double-clicking a grid row loads that bill the same way a single match in EnterClicked
        /// does, closes the dialog and clears the barcode field.
        /// </summary>
        public void InvoiceClicked(RecordDoubleClickEventArgs<InvoiceHeaderViewModel> recordClickEventArgs)
        {
            var Invoice = recordClickEventArgs.RowData;
            OriginalBill = Invoice;
            ReplacementBill = new InvoiceHeaderViewModel { CalledInvoiceGuid = Invoice.InvoiceGuid, PosCustomerId = Invoice.PosCustomerId, PosCustomer = Invoice.PosCustomer };
            ShowInvoicesListDialog = false;
            BillCode = string.Empty;
        }

        /// <summary>
        /// Validates the replacement bill, posts it, adjusts customer points, resets the screen and
        /// prints. Each check throws a localized message that ends in the error dialog, and nothing
        /// is posted once a check fails.
        /// </summary>
        public async Task ReplaceClicked()
        {
            try
            {
                // The checks run in this order: at least one line, then every line with a
                // quantity, then replacement enabled in the profile.
                if (ReplacementBill.InvoiceDetails.Count <= 0)
                {
                    throw new Exception(DictionaryService.ChosenDictionary["The replacement does not contain any lines. Kindly check and revise as needed."]);
                }

                if (ReplacementBill.InvoiceDetails.Any(v => string.IsNullOrEmpty(v.Quantity)))
                {
                    throw new Exception(DictionaryService.ChosenDictionary["A line item has an invalid quantity. Kindly check and revise as necessary."]);
                }

                int? ExpiryPeriod = posProfile?.ReplacementExpiryPeriod;

                // A null period (no profile, or no value set) makes the lifted comparison false,
                // so only a zero or negative period blocks the replacement.
                if (ExpiryPeriod <= default(int))
                    throw new Exception(DictionaryService.ChosenDictionary["Invoice Replacement is Disabled."]);

                // The reason is copied onto the bill; the input is cleared once the save succeeded,
                // so the next exchange starts empty and a refused one keeps it.
                ReplacementBill.Comment = Reason;

                if (!ReplacementBill.InvoiceDetails.IsNullOrEmpty())
                {
                    // Writes GrandTotal, TaxAmount and TaxInclusiveDiscountAmt onto
                    // ReplacementBill before it is posted.
                    UpdateinvoiceHeaderSummary(ReplacementBill);
                }

                var response = await PosInvoiceService.CreateReplacement(ReplacementBill);
                // The customer on the server's response is replaced with the one on the local bill
                // before the response is added to the invoice list.
                response.PosCustomer = ReplacementBill.PosCustomer;
                // The second argument is whether the profile's UpdateInventoryStock policy is
                // active.
                await PosInvoiceService.AddInvoiceToList(response, posProfile!.PosProfilePolicies.Any(policy => policy.PolicyId == Policies.UpdateInventoryStock && policy.IsActive));

                // Points are updated only for a customer that has a barcode. They are posted
                // once the replacement exists, so a refused save records none.
                if (ReplacementBill.PosCustomer != null && !string.IsNullOrEmpty(ReplacementBill.PosCustomer.Barcode))
                {
                    // Net amount is the sum of line Amounts without tax, over lines that are not
                    // voided. Points are subtracted: lines holding 4 and 2 points give PtsReceived
                    // -6.
                    var netAmount = ReplacementBill.InvoiceDetails.Where(v => !v.IsVoided).Sum(v => v.Amount);
                    var royaltyToSubtract = ReplacementBill.InvoiceDetails.Where(v => !v.IsVoided).Sum(v => v.RoyaltyPts ?? 0);

                    var posCustomerPts = new PosCustomerPtsView
                    {
                        Id = 0,
                        PosCustomersId = ReplacementBill.PosCustomer.Id,
                        NetAmount = netAmount,
                        PtsReceived = -1 * royaltyToSubtract,
                        InvoiceHeaderGuid = string.Empty,
                        TransactionDate = DateTime.Now,
                    };

                    await posCustomerService.AddCustomerPoints(posCustomerPts);
                }

                // The new credit note's barcode is stored under "CreditNoteBarcode" in browser
                // session storage; CancelGoingToBilling removes it again.
                if (!string.IsNullOrEmpty(Referrer) && !string.IsNullOrEmpty(response.Barcode))
                {
                    await jSRuntime.InvokeVoidAsync("sessionStorage.setItem", "CreditNoteBarcode", response.Barcode);
                }

                // Both bills and the reason are reset only after the server accepted the
                // replacement, so a failure keeps the cashier's lines on screen.
                ReplacementBill = new InvoiceHeaderViewModel();
                OriginalBill = new InvoiceHeaderViewModel();
                Reason = string.Empty;
                Message = DictionaryService.ChosenDictionary["Replacement Completed"];
                // The spinner is shown while the receipt prints. A false result from printing
                // opens the printer-offline dialog.
                ShowSpinnerDialogBox = true;
                bool printed = await PrintReplacementReceipt(response);
                ShowSpinnerDialogBox = false;
                if (!printed) ShowPrinterDialogBox = true;
                // Offers to return to Origin; confirming runs BackClicked(false) and cancelling
                // runs CancelGoingToBilling.
                if (!string.IsNullOrEmpty(Referrer) && !string.IsNullOrEmpty(Origin))
                    ShowGoToBillingConfirmation = true;
            }
            catch (Exception ex)
            {
                SetError(ex.Message);
            }
            // The search and barcode fields are cleared whether the replacement succeeded or not.
            SearchString = string.Empty;
            BillCode = string.Empty;
        }

        /// <summary>
        /// Clearing Referrer makes a later Back return to Origin without the Referrer query.
        /// </summary>
        public async Task CancelGoingToBilling()
        {
            Referrer = string.Empty;
            await jSRuntime.InvokeVoidAsync("sessionStorage.removeItem", "CreditNoteBarcode");
        }

        /// <summary>
        /// Leaves the page. Cleanup errors are ignored so navigation still happens, and
        /// browserButtonClicked true skips the navigation for callers where the browser is already
        /// moving.
        /// </summary>
        public async Task BackClicked(bool browserButtonClicked = false)
        {
            try
            {
                NavigationManager.LocationChanged -= HandleLocationChanged;

                // The shift session ends only when the page was opened without an Origin;
                // returning to an Origin keeps it.
                if (string.IsNullOrEmpty(Origin))
                {
                    await PosShiftService.EndUserSession();
                }

                _timer.Dispose();
            }
            catch
            {

            }
            if (!browserButtonClicked)
            {
                // With Origin "Billing" and Referrer "x" the target is "/Billing?Referrer=x"; with
                // only Origin it is "/Billing"; without Origin it is "/".
                var returnPath = (string.IsNullOrEmpty(Origin) ? string.Empty : Origin) + (string.IsNullOrEmpty(Origin) || string.IsNullOrEmpty(Referrer) ? string.Empty : "?Referrer=" + Referrer);

                NavigationManager.NavigateTo("/" + returnPath);
            }

        }

        /// <summary>
        /// Returns every replacement line to the original table at its full OriginalQuantity. The
        /// input type switches to Quantity so the selection now refers to the original table.
        /// </summary>
        public void MoveAllLeft()
        {
            if (SelectedInputType == ((byte)InputType.SelectedLineQty))
            {
                SelectedInputType = ((byte)InputType.Quantity);
            }

            foreach (var detail in ReplacementBill.InvoiceDetails)
            {
                // Each line is selected in turn because CalculateSelectedLine works on
                // SelectedLine; the last line moved stays selected.
                SelectedLine = detail;
                CalculateSelectedLine(SelectedLine.OriginalQuantity);
            }

            OriginalBill.InvoiceDetails.AddRange(ReplacementBill.InvoiceDetails);

            ReplacementBill.InvoiceDetails.Clear();
        }

        /// <summary>
        /// Moves every line that is not voided to the replacement table at its current quantity. A
        /// Quantity input type becomes SelectedLineQty so the selection now refers to the
        /// replacement table.
        /// </summary>
        public void MoveAllRight()
        {
            if (SelectedInputType == ((byte)InputType.Quantity))
            {
                SelectedInputType = ((byte)InputType.SelectedLineQty);
            }

            ReplacementBill.InvoiceDetails.AddRange(OriginalBill.InvoiceDetails.Where(v => !v.IsVoided).ToList());
            OriginalBill.InvoiceDetails.RemoveAll(detail => detail.IsVoided);

            // The original table ends up empty, so voided lines, which were not moved, leave the
            // screen as well.
            OriginalBill.InvoiceDetails.Clear();
        }

        /// <summary>
        /// Acts only when the selected line is in the replacement table. The line is restored to
        /// its OriginalQuantity before it goes back.
        /// </summary>
        public void MoveLeft()
        {
            if ((byte)InputType.SelectedLineQty != SelectedInputType)
                return;

            SelectedInputType = ((byte)InputType.Quantity);
            CalculateSelectedLine(SelectedLine.OriginalQuantity);
            ReplacementBill.InvoiceDetails.Remove(SelectedLine);
            OriginalBill.InvoiceDetails.Add(SelectedLine);
        }
        /// <summary>
        /// Acts only when the selected line is in the original table. The whole line moves at its
        /// current quantity; a smaller quantity is then set with the numpad or the minus button.
        /// </summary>
        public void MoveRight()
        {
            try
            {
                if ((byte)InputType.Quantity != SelectedInputType)
                    return;

                // A voided line is refused with a localized error and stays where it is.
                if (SelectedLine.IsVoided)
                {
                    throw new Exception(DictionaryService.ChosenDictionary.GetValueOrDefault("Cannot Replace Voided Items"));
                }

                SelectedInputType = ((byte)InputType.SelectedLineQty);
                OriginalBill.InvoiceDetails.Remove(SelectedLine);
                ReplacementBill.InvoiceDetails.Add(SelectedLine);
            }
            catch (Exception ex)
            {
                SetError(ex.Message);
            }

        }
        /// <summary>
        /// Sums the non-voided lines of the given bill and writes the totals onto ReplacementBill;
        /// the one call in ReplaceClicked passes ReplacementBill itself.
        /// </summary>
        public void UpdateinvoiceHeaderSummary(InvoiceHeaderViewModel invoiceHeader)
        {
            decimal totalAmount = default(decimal);
            decimal taxAmount = default(decimal);
            decimal discountAmount = default(decimal);

            if (!invoiceHeader.InvoiceDetails.IsNullOrEmpty())
            {
                // Grand total adds each line's tax to its Amount, which is already net of the line
                // discount.
                totalAmount = invoiceHeader.InvoiceDetails
                .Where(det => !det.IsVoided)
                .Sum(v => v.Amount + v.Tax);

                taxAmount = invoiceHeader.InvoiceDetails
                .Where(det => !det.IsVoided)
                .Sum(v => v.Tax);

                // The discount is reported tax-inclusive: a discount of 4 on a 5% line counts as 4
                // + 0.2 = 4.2.
                discountAmount = invoiceHeader.InvoiceDetails
                .Where(det => !det.IsVoided)
                .Sum(v => (v.DiscountAmount ?? decimal.Zero) + ((v.DiscountAmount ?? decimal.Zero) * (v.TaxPercentage / 100)));
            }

            ReplacementBill.GrandTotal = totalAmount;
            ReplacementBill.TaxAmount = taxAmount;
            ReplacementBill.TaxInclusiveDiscountAmt = discountAmount;
        }
        /// <summary>
        /// Toggles product mode and starts an empty replacement bill either way. Switching off
        /// needs nothing. Switching on with credentials needs the "Products" claim checked on the
        /// server; without credentials it needs an active AllowReplacementbyProduct policy when the
        /// profile is loaded.
        /// </summary>
        public async Task HasProductPerm(userAuth userAuth)
        {
            try
            {
                if (ShowProduct)
                {
                    ShowProduct = false;
                    ReplacementBill = new InvoiceHeaderViewModel();
                    return;
                }

                if (userAuth != null && !string.IsNullOrEmpty(userAuth.Username) && !string.IsNullOrEmpty(userAuth.Password))
                {
                    // A false answer leaves ShowProduct false before the error is thrown, so the
                    // mode stays off.
                    ShowProduct = await PosPermissionService.CheckPerm(new CheckPermView { Id = userAuth.Username, Password = userAuth.Password, Claim = "Products" });

                    if (!ShowProduct)
                    {
                        throw new Exception(DictionaryService.ChosenDictionary["Not Authorized"]);
                    }
                }
                else
                {
                    if(posProfile != null)
                    {
                        if(!posProfile.PosProfilePolicies.Any(v => v.PolicyId == Policies.AllowReplacementbyProduct && v.IsActive))
                        {
                            throw new Exception(DictionaryService.ChosenDictionary["Not Authorized"]);
                        }
                    }
                    ShowProduct = true;
                }

                ReplacementBill = new InvoiceHeaderViewModel();
            }
            catch (Exception ex)
            {
                SetError(ex.Message);
            }
        }
        /// <summary>
        /// Reads BillCode as a product barcode, with an optional "quantity*barcode" prefix, and
        /// adds the product as a replacement line.
        /// </summary>
        public async Task GetProdcut()
        {
            try
            {
                if (string.IsNullOrEmpty(BillCode))
                {
                    throw new Exception(DictionaryService.ChosenDictionary.GetValueOrDefault("The barcode field is empty."));
                }

                string Barcode = BillCode;
                decimal qty = 1;

                // "3*12345" gives quantity 3 and barcode "12345". With several stars the first
                // part is the quantity and the last part the barcode; a quantity that does not
                // parse throws and ends in the error dialog.
                if (Barcode.Contains('*'))
                {
                    string[] split = Barcode.Split("*");
                    qty = decimal.Parse(split.First());
                    Barcode = split.Last();
                }

                var product = await posProductService.GetProduct(Barcode);

                if (product == null)
                {
                    BarcodeLine = string.Empty;
                    throw new Exception(DictionaryService.ChosenDictionary["Product was not found"]);
                }

                // The parsed quantity rides on the product to HandleProductChosen, which reads it
                // from there.
                product.Quantity = qty;

                HandleProductChosen(product);
            }
            catch (Exception ex)
            {
                SetError(ex.Message);
            }

        }
        /// <summary>
        /// Turns a scanned product into a replacement line. The quantity is truncated to an
        /// integer, so 2.5 becomes 2.
        /// </summary>
        public void HandleProductChosen(ProductView product)
        {
            int qty = (int)product.Quantity;

            // A loaded bill (non-zero Id) is discarded together with its replacement, so scanned
            // products never mix with a bill's lines; once both are reset, later scans add to the
            // same replacement.
            if (OriginalBill.Id != 0)
            {
                ReplacementBill = new InvoiceHeaderViewModel();
                OriginalBill = new InvoiceHeaderViewModel();
            }

            // A tax-inclusive price is stripped of its tax before rounding: a price of 11 with 10%
            // tax gives 11 / 1.1 = 10. Both branches round to the company's decimal places.
            var Price = (double)(product.IsTaxInclusive
                ? _HelperMethods.RoundValue(product.Price / (decimal.One + (product.Tax / 100)), (int)CompanyInfo.DecimalPlaces) : _HelperMethods.RoundValue(product.Price, (int)CompanyInfo.DecimalPlaces));

            var invoiceDetail = new InvoiceDetailViewModel
            {
                ProductBarcodeId = product.Id,
                ProductCode = product.Barcode,
                ProductDescription = product.ProductName,
                ProductDescription2 = product.ProductName2,
                Price = (decimal)Price,
                Quantity = qty.ToString(),
                Amount = (decimal)Price * (decimal)qty,
                IsVoided = false,
                IsDiscountByPercent = false,
                ProductTypeId = product.ProductTypeId,
                RoyaltyPts = 0m,
                Tax = product.Tax / 100 * (decimal)Price * (decimal)qty,
                TaxPercentage = product.Tax,
                TaxId = product.TaxId,
                InvoiceHeaderId = ReplacementBill.Id,
                OriginalQuantity = qty,
            };

            ReplacementBill.InvoiceDetails.Add(invoiceDetail);
        }
        /// <summary>
        /// Starts repeating scroll while an arrow is held: id 1 scrolls up and any other id scrolls
        /// down, once every 90 ms until mouseup.
        /// </summary>
        public void mousedown(int id)
        {
            // A timer left running by a release outside the arrow is stopped first.
            aTimer?.Dispose();
            aTimer = new System.Timers.Timer();
            aTimer.Interval = 90;

            // System.Timers raises Elapsed on a thread-pool thread, which is why the handlers
            // catch their own exceptions.
            aTimer.Elapsed += id == 1 ? ScrollUp : ScrollDown;

            aTimer.AutoReset = true;
            aTimer.Start();
        }
        /// <summary>
        /// Stops and releases the scroll timer; a release before any press finds a null timer and
        /// does nothing.
        /// </summary>
        public void mouseup()
        {
            aTimer?.Stop();
            aTimer?.Dispose();
        }
        /// <summary>
        /// Timer event handlers, so async void: a failed scroll (a closed tab) is swallowed, since
        /// an exception here would end the whole program.
        /// </summary>
        public async void ScrollUp(object source, System.Timers.ElapsedEventArgs e)
        {
            // "2" targets the replacement table when a replacement line is selected, otherwise "1"
            // targets the original table, matching the Id each BillTable gets in BuildRenderTree.
            var tableId = SelectedInputType == ((byte)InputType.SelectedLineQty) ? "2" : "1";
            try
            {
                await jSRuntime.InvokeVoidAsync("ScrollTop", tableId);
            }
            catch (Exception)
            {
            }
        }
        public async void ScrollDown(object source, System.Timers.ElapsedEventArgs e)
        {
            var tableId = SelectedInputType == ((byte)InputType.SelectedLineQty) ? "2" : "1";
            try
            {
                await jSRuntime.InvokeVoidAsync("ScrollDown", tableId);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Toggles the on-screen keyboard and moves focus to it, or back to the MainScreen element
        /// that receives shortcut keys. The focus calls are not awaited.
        /// </summary>
        public void ShowKeyboardEvent()
        {
            if (ShowKeyboard)
            {
                ShowKeyboard = !ShowKeyboard;
                jSRuntime.InvokeVoidAsync("Focus", "MainScreen");
            }
            else
            {
                ShowKeyboard = !ShowKeyboard;
                jSRuntime.InvokeVoidAsync("Focus", "Keyboard");
            }
        }
        /// <summary>
        /// Shared by the language button, the language checker and SwitchLanguage; unlike
        /// SwitchLanguage it stores nothing.
        /// </summary>
        public void HandleLanguageChange()
        {
            DictionaryService.ChangeLanguage();
        }
        /// <summary>
        /// Toggles the options dialog and moves focus into it or back to the barcode line.
        /// </summary>
        public void ShowOptionsEvent()
        {
            ShowOptions = !ShowOptions;
            jSRuntime.InvokeVoidAsync("Focus", ShowOptions ? "Options" : "Barcode-line");
        }
        /// <summary>
        /// Opens the cash drawer. Credentials are optional; when given they must carry the "Open
        /// Drawer" claim. Printer settings are loaded on first use, and a failed send opens the
        /// printer-offline dialog.
        /// </summary>
        public async Task OpenPOSDrawer(userAuth? userAuth = null)
        {
            try
            {
                if (userAuth != null && !string.IsNullOrEmpty(userAuth.Username) && !string.IsNullOrEmpty(userAuth.Password))
                {
                    bool authorized = await PosPermissionService.CheckPerm(new CheckPermView { Id = userAuth.Username, Password = userAuth.Password, Claim = "Open Drawer" });

                    if (!authorized)
                    {
                        throw new Exception(DictionaryService.ChosenDictionary["Not Authorized"]);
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
            catch (Exception ex)
            {
                SetError(ex.Message);
            }
        }
        /// <summary>
        /// The focus target is chosen before the flag flips: closing returns focus to the barcode
        /// line, opening focuses the calculator. The options dialog closes either way.
        /// </summary>
        public void ShowCalculator()
        {
            var FocusedInput = ShowCalculatorDialog ? "Barcode-line" : "Calculator";
            ShowOptions = false;
            ShowCalculatorDialog = !ShowCalculatorDialog;

            jSRuntime.InvokeVoidAsync("Focus", FocusedInput);
        }
        /// <summary>
        /// Same pattern as ShowCalculator, for the price-check dialog.
        /// </summary>
        public void ShowPriceCheckEvent()
        {
            var FocusedInput = ShowPriceCheckDialog ? "Barcode-line" : "PriceCheckDialog";
            ShowOptions = false;
            ShowPriceCheckDialog = !ShowPriceCheckDialog;
            jSRuntime.InvokeVoidAsync("Focus", FocusedInput);
        }

        /// <summary>
        /// Called from the browser script registered in OnInitializedAsync. On false the page
        /// cleans up without navigating itself, then goes to the root page.
        /// </summary>
        [JSInvokable]
        public void NavigationCheckResult(bool result)
        {
            if (!result)
            {
                BackClicked(true);
                NavigationManager.NavigateTo("/");
            }
        }

        /// <summary>
        /// The idle timer, the scroll timer and the navigation handler go with the page, however it
        /// is left.
        /// </summary>
        public void Dispose()
        {
            _timer?.Dispose();
            aTimer?.Dispose();
            NavigationManager.LocationChanged -= HandleLocationChanged;
        }

        /// <summary>
        /// Runs on the timer's thread and is async void, so its result is not awaited. When
        /// LastActivity is more than two hours old it ends the shift session, stops the timer and
        /// goes to the root page.
        /// </summary>
        private async void CheckIdle(object? state)
        {
            var lastActivity = await sessionStorage.GetItemAsync<DateTime>("LastActivity");
            if (lastActivity.AddHours(2) < DateTime.Now)
            {
                await PosShiftService.EndUserSession();

                _timer.Dispose();

                NavigationManager.NavigateTo("/");
            }
        }

        /// <summary>
        /// Stamps the current time as LastActivity in session storage; called on key presses and
        /// mouse moves without being awaited.
        /// </summary>
        private async void RecordActivity()
        {
            await sessionStorage.SetItemAsync("LastActivity", DateTime.Now);
        }


        /// <summary>
        /// Sends a raw command string to the configured printer through the client print manager.
        /// True means the job was handed over without an exception, not that the drawer opened;
        /// with no printer settings loaded the access throws and false is returned.
        /// </summary>
        public bool OpenDrawer()
        {
            try
            {
                PrinterView printer = PrintingService.PrinterSettings;

                Neodynamic.Blazor.ClientPrintJob cpj = new Neodynamic.Blazor.ClientPrintJob();

                cpj.ClientPrinter = new Neodynamic.Blazor.InstalledPrinter { PrinterName = printer.PrinterName };
                string command = "\x1Bp0\x19\xFA";

                cpj.PrinterCommands = command;

                jSPrintManager.SendClientPrintJob(cpj);
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Prints the credit-note receipt for a posted replacement. It returns false at once when
        /// the print manager's connection is not open, and loads printer settings, POS profile and
        /// shift details only when they are still missing.
        /// </summary>
        public async Task<bool> PrintReplacementReceipt(InvoiceHeaderViewModel invoiceHeaderView)
        {
            if (jSPrintManager.Status != Neodynamic.Blazor.JSPMWSStatus.Open)
                return false;

            if (PrintingService.PrinterSettings == null)
                await PrintingService.PopulatePrinterSettings();

            if (PrintingService.PosProfile == null)
                PrintingService.PosProfile = await PosProfileService.GetProfile();

            if (PrintingService.ShiftDeatils == null)
                PrintingService.ShiftDeatils = await _HelperMethods.GetCashierInfo();

            // The claims shiftId, date, unique_name and machine must all exist. First throws when
            // one is missing, outside the try below, so the exception reaches ReplaceClicked and
            // ends in the error dialog.
            var Claims = await _HelperMethods.GetUserClaimsAsync();
            var company = await CompanyService.GetCompanyInfo();
            PrintRequest Dto = new()
            {
                InvoiceHeaderView = invoiceHeaderView.Clone(),
                PrinterView = PrintingService.PrinterSettings,
                CompanyInfoView = company,
                PosProfile = PrintingService.PosProfile,
                IsArabic = company.LanguageId != (byte)LanguagesEnum.English,
                ShiftId = Claims.First(c => c.Type.Equals("shiftId")).Value,
                Date = Claims.First(c => c.Type.Equals("date")).Value,
                UserName = Claims.First(c => c.Type.Equals("unique_name")).Value,
                MachineName = Claims.First(c => c.Type.Equals("machine")).Value,
                SellerName = PrintingService.PosProfile.Header,
                ShiftDetails = PrintingService.ShiftDeatils,
                Trn = PrintingService.PosProfile.Footer
            };

            try
            {
                // The receipt is produced as HTML and wrapped into a print file with the profile's
                // number of copies.
                string html = await _InvoiceBitmapHelper.CreateCreditNoteReceipt(Dto.IsArabic, Dto.InvoiceHeaderView, Dto.PrinterView, Dto.PosProfile, Dto.CompanyInfoView, Dto.SellerName, Dto.Trn, Dto.UserName, Dto.MachineName);

                var job = new Neodynamic.Blazor.ClientPrintJob();
                job.GenerateUniqueId();
                job.ClientPrinter = new Neodynamic.Blazor.InstalledPrinter { PrinterName = Dto.PrinterView.PrinterName };

                // A profile without NumberOfPrints prints one copy.
                var numberOfPrints = Dto.PosProfile.NumberOfPrints ?? 1;

                var pdfFile = PrintingService.createClientPrintJob(numberOfPrints, html);
                job.Files.Clear();
                job.Files.Add(pdfFile);

                jSPrintManager.SendClientPrintJob(job);

                // The drawer opens after every receipt sent; its result is not checked.
                OpenDrawer();
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Sequence numbers are fixed per position so the renderer can match elements between
        /// renders. The layout runs: header, original bill with its fields, replacement bill,
        /// function buttons, tools, then the dialogs.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var noShortcut = DictionaryService.ChosenDictionary["No Shortcut"];

            builder.OpenElement(0, "div");
            // tabindex makes the div focusable so it receives key presses for ExecuteShortcut;
            // mouse moves over it refresh LastActivity.
            builder.AddAttribute(1, "tabindex", "0");
            builder.AddAttribute(2, "id", "MainScreen");
            builder.AddAttribute(3, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, ExecuteShortcut));
            builder.AddAttribute(4, "onmousemove", EventCallback.Factory.Create<MouseEventArgs>(this, RecordActivity));
            builder.AddAttribute(5, CssScope);
            builder.OpenElement(6, "section");
            // Enter anywhere inside the section goes to EnterClicked.
            builder.AddAttribute(7, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, keyboardEnterClicked));
            builder.AddAttribute(8, "class", "page-container");
            builder.AddAttribute(9, CssScope);

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "header");
            builder.AddAttribute(12, CssScope);
            builder.OpenComponent<PosPageHeader>(13);
            builder.AddAttribute(14, "lang", DictionaryService.IsEnglish);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(15, "\n        ");

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "orignal-bill " + (!DictionaryService.IsEnglish ? "rtl" : ""));
            builder.AddAttribute(18, CssScope);
            builder.OpenComponent<BillTable>(19);
            // Id "1" is the table the scroll arrows target unless a replacement line is selected.
            builder.AddAttribute(20, "Id", "1");
            builder.AddAttribute(21, "PosInvoice", OriginalBill);
            builder.AddAttribute(22, "WaterMark", "ORIGINAL BILL");
            builder.AddAttribute(23, "WaterMark2", "الفاتورة الأصلية");
            builder.AddAttribute(24, "Filter", OriginalBillFilter);
            // Picking a line here marks it as belonging to the original table.
            builder.AddAttribute(25, "DetailSelected", EventCallback.Factory.Create<InvoiceDetailViewModel>(this, detail => LineIsSelected(detail, (byte)InputType.Quantity)));
            builder.AddAttribute(26, "SelectedLine", SelectedLine);
            builder.CloseComponent();
            builder.AddMarkupContent(27, "\n            ");

            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "summary-lines");
            builder.AddAttribute(30, CssScope);

            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "summary-line payment-info");
            builder.AddAttribute(33, CssScope);
            builder.OpenElement(34, "span");
            builder.AddAttribute(35, CssScope);
            builder.AddContent(36, DictionaryService.ChosenDictionary["Total"]);
            builder.CloseElement();
            builder.AddMarkupContent(37, "\n                    ");
            builder.OpenElement(38, "span");
            builder.AddAttribute(39, CssScope);
            // Sums Amount plus Tax over all lines of the original bill, voided ones included,
            // formatted with the company's currency format.
            builder.AddContent(40, OriginalBill.InvoiceDetails.Sum(v => v.Amount + v.Tax).ToString(CompanyInfo.CurrencyDecimalPlaces));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(41, "\n                ");

            builder.OpenElement(42, "div");
            // Clicking the row makes the Find field the numpad target and highlights it.
            builder.AddAttribute(43, "class", "summary-line " + (SelectedInputType == (byte)InputType.Find ? "active" : ""));
            builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetInpytType((byte)InputType.Find)));
            builder.AddAttribute(45, CssScope);
            builder.OpenElement(46, "input");
            builder.AddAttribute(47, "placeholder", DictionaryService.ChosenDictionary["FIND"]);
            builder.AddAttribute(48, "value", BindConverter.FormatValue(SearchString));
            // The binder writes each typed character into SearchString; the filter itself changes
            // only on Enter.
            builder.AddAttribute(49, "oninput", EventCallback.Factory.CreateBinder(this, value => SearchString = value, SearchString));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(50, CssScope);
            builder.CloseElement();
            builder.AddMarkupContent(51, "\n                    <i class=\"fa-solid fa-magnifying-glass\" b-x2iqdcamrc></i>");
            builder.CloseElement();
            builder.AddMarkupContent(52, "\n                ");

            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "summary-line  " + (SelectedInputType == (byte)InputType.Barcode ? "active" : ""));
            builder.AddAttribute(55, CssScope);
            builder.OpenElement(56, "input");
            builder.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetInpytType((byte)InputType.Barcode)));
            // The placeholder and the icon below follow product mode.
            builder.AddAttribute(58, "placeholder", ShowProduct ? DictionaryService.ChosenDictionary["PRODUCT BARCODE"] : DictionaryService.ChosenDictionary["BILL CODE"]);
            builder.AddAttribute(59, "value", BindConverter.FormatValue(BillCode));
            builder.AddAttribute(60, "oninput", EventCallback.Factory.CreateBinder(this, value => BillCode = value, BillCode));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(61, CssScope);
            builder.CloseElement();
            builder.AddMarkupContent(62, "\n                    ");
            builder.OpenElement(63, "i");
            builder.AddAttribute(64, "class", "fa-solid " + (ShowProduct ? "fa-tags" : "fa-receipt"));
            builder.AddAttribute(65, CssScope);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(66, "\n                ");

            builder.OpenElement(67, "div");
            builder.AddAttribute(68, "class", "summary-line  " + (SelectedInputType == (byte)InputType.Reason ? "active" : ""));
            builder.AddAttribute(69, CssScope);
            builder.OpenElement(70, "input");
            builder.AddAttribute(71, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetInpytType((byte)InputType.Reason)));
            builder.AddAttribute(72, "placeholder", DictionaryService.ChosenDictionary.GetValueOrDefault("Reason for replacement"));
            builder.AddAttribute(73, "value", BindConverter.FormatValue(Reason));
            builder.AddAttribute(74, "oninput", EventCallback.Factory.CreateBinder(this, value => Reason = value, Reason));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(75, CssScope);
            builder.CloseElement();
            builder.AddMarkupContent(76, "\n                    <i class=\"fa-solid fa-sticky-note\" b-x2iqdcamrc></i>");
            builder.CloseElement();
            builder.AddMarkupContent(77, "\n                ");

            builder.OpenElement(78, "div");
            builder.AddAttribute(79, "class", "summary-line");
            builder.AddAttribute(80, CssScope);
            builder.OpenElement(81, "span");
            builder.AddAttribute(82, CssScope);
            builder.OpenElement(83, "span");
            builder.AddAttribute(84, "class", "title");
            builder.AddAttribute(85, CssScope);
            builder.AddContent(86, DictionaryService.ChosenDictionary.GetValueOrDefault("Customer Info"));
            builder.CloseElement();
            builder.AddMarkupContent(87, "\n                        ");
            builder.OpenElement(88, "span");
            builder.AddAttribute(89, "class", "info");
            builder.AddAttribute(90, CssScope);
            builder.AddContent(91, ReplacementBill?.PosCustomer?.Name);
            builder.AddContent(92, " - ");
            builder.AddContent(93, ReplacementBill?.PosCustomer?.Contact);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(94, "\n                ");

            builder.OpenElement(95, "div");
            builder.AddAttribute(96, "class", "summary-line");
            builder.AddAttribute(97, CssScope);
            builder.OpenElement(98, "span");
            builder.AddAttribute(99, CssScope);
            builder.OpenElement(100, "span");
            builder.AddAttribute(101, "class", "title");
            builder.AddAttribute(102, CssScope);
            builder.AddContent(103, DictionaryService.ChosenDictionary["Message:"]);
            builder.CloseElement();
            builder.AddMarkupContent(104, "\n                        ");
            builder.OpenElement(105, "span");
            builder.AddAttribute(106, "class", "info");
            builder.AddAttribute(107, CssScope);
            builder.AddContent(108, Message);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(109, "\n        ");

            builder.OpenElement(110, "div");
            builder.AddAttribute(111, "class", "replacement-bill " + (!DictionaryService.IsEnglish ? "rtl" : ""));
            builder.AddAttribute(112, CssScope);
            builder.OpenComponent<BillTable>(113);
            // Id "2" is the table the scroll arrows target while a replacement line is selected.
            builder.AddAttribute(114, "Id", "2");
            builder.AddAttribute(115, "PosInvoice", ReplacementBill);
            builder.AddAttribute(116, "WaterMark", "REPLACEMENT BILL");
            builder.AddAttribute(117, "WaterMark2", "فاتورة الأستبدال");
            // Picking a line here marks it as belonging to the replacement table.
            builder.AddAttribute(118, "DetailSelected", EventCallback.Factory.Create<InvoiceDetailViewModel>(this, detail => LineIsSelected(detail, (byte)InputType.SelectedLineQty)));
            builder.AddAttribute(119, "SelectedLine", SelectedLine);
            builder.CloseComponent();
            builder.AddMarkupContent(120, "\n            ");
            builder.OpenElement(121, "div");
            builder.AddAttribute(122, "class", "summary-lines");
            builder.AddAttribute(123, CssScope);
            builder.OpenElement(124, "div");
            builder.AddAttribute(125, "class", "summary-line payment-info");
            builder.AddAttribute(126, CssScope);
            builder.OpenElement(127, "span");
            builder.AddAttribute(128, CssScope);
            builder.AddContent(129, DictionaryService.ChosenDictionary["Total"]);
            builder.CloseElement();
            builder.AddMarkupContent(130, "\n                    ");
            builder.OpenElement(131, "span");
            builder.AddAttribute(132, CssScope);
            builder.AddContent(133, ReplacementBill?.InvoiceDetails.Sum(v => v.Amount + v.Tax).ToString(CompanyInfo.CurrencyDecimalPlaces));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(134, "\n        ");

            builder.OpenElement(135, "div");
            builder.AddAttribute(136, "class", "functions");
            builder.AddAttribute(137, CssScope);
            builder.OpenElement(138, "div");
            builder.AddAttribute(139, "class", "num-pad");
            builder.AddAttribute(140, CssScope);
            // One key per NumPad entry. Reusing sequence numbers inside the loop is allowed, and
            // the foreach variable is fresh on each pass, so each key's lambda sends its own
            // character.
            foreach (var numKey in NumPad)
            {
                builder.OpenElement(141, "div");
                builder.AddAttribute(142, "class", "num");
                builder.AddAttribute(143, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NumPadClicked(numKey)));
                builder.AddAttribute(144, "tooltip", numKey);
                builder.AddAttribute(145, CssScope);
                builder.AddContent(146, numKey);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(147, "\n\n            ");

            builder.OpenElement(148, "div");
            builder.AddAttribute(149, "class", "d-flex gap-2");
            builder.AddAttribute(150, CssScope);
            builder.OpenElement(151, "div");
            builder.AddAttribute(152, "class", "button extra-large");
            builder.AddAttribute(153, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => QtyOperationClicked(1)));
            builder.AddAttribute(154, "tooltip", ShortcutsDictionary.TryGetValue("Add Item Quantity", out var addQtyShortcut) ? addQtyShortcut : noShortcut);
            builder.AddAttribute(155, CssScope);
            builder.AddMarkupContent(156, "<i class=\"fa-solid fa-plus\" b-x2iqdcamrc></i>");
            builder.CloseElement();
            builder.AddMarkupContent(157, "\n\n                ");
            builder.OpenElement(158, "div");
            builder.AddAttribute(159, "class", "button");
            builder.AddAttribute(160, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearClicked));
            builder.AddAttribute(161, "tooltip", ShortcutsDictionary.TryGetValue("Clear", out var clearShortcut) ? clearShortcut : noShortcut);
            builder.AddAttribute(162, CssScope);
            builder.AddMarkupContent(163, "<i class=\"fa-solid fa-broom\" b-x2iqdcamrc></i>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(164, "\n\n            ");

            builder.OpenComponent<PosButton>(165);
            builder.AddAttribute(166, "Error", EventCallback.Factory.Create<string>(this, SetError));
            builder.AddAttribute(167, "Claim", "Products");
            // The button counts as permitted in product mode, so switching back needs no
            // credentials, or when the user has the "Products" permission.
            builder.AddAttribute(168, "HasPerm", ShowProduct || Perms.ContainsKey("Products"));
            builder.AddAttribute(169, "OnClick", EventCallback.Factory.Create<userAuth>(this, HasProductPerm));
            builder.AddAttribute(170, "Tooltip", ShortcutsDictionary.TryGetValue("Bill/Product", out var productShortcut) ? productShortcut : noShortcut);
            builder.AddAttribute(171, "ChildContent", (RenderFragment)(childBuilder =>
            {
                childBuilder.OpenElement(172, "i");
                childBuilder.AddAttribute(173, "class", "fa-solid " + (!ShowProduct ? "fa-tags" : "fa-receipt"));
                childBuilder.AddAttribute(174, CssScope);
                childBuilder.CloseElement();
                childBuilder.AddMarkupContent(175, "\n                ");
                childBuilder.OpenElement(176, "div");
                childBuilder.AddAttribute(177, CssScope);
                if (ShowProduct)
                {
                    childBuilder.AddMarkupContent(178, "<span b-x2iqdcamrc>فاتورة</span>\n                        ");
                    childBuilder.AddMarkupContent(179, "<span b-x2iqdcamrc>Bill</span>");
                }
                else
                {
                    childBuilder.AddMarkupContent(180, "<span b-x2iqdcamrc>صنف</span>\n                        ");
                    childBuilder.AddMarkupContent(181, "<span b-x2iqdcamrc>Product</span>");
                }
                childBuilder.CloseElement();
            }));
            // The captured reference is what ExecuteShortcut uses for the HasProductPerm shortcut.
            builder.AddComponentReferenceCapture(182, value => HasProductPermButton = (PosButton)value);
            builder.CloseComponent();
            builder.AddMarkupContent(183, "\n\n            ");

            builder.OpenElement(184, "div");
            builder.AddAttribute(185, "class", "d-flex gap-2");
            builder.AddAttribute(186, CssScope);
            builder.OpenElement(187, "div");
            builder.AddAttribute(188, "class", "button extra-large");
            builder.AddAttribute(189, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => QtyOperationClicked(-1)));
            builder.AddAttribute(190, "tooltip", ShortcutsDictionary.TryGetValue("Minus Item Quantity", out var minusQtyShortcut) ? minusQtyShortcut : noShortcut);
            builder.AddAttribute(191, CssScope);
            builder.AddMarkupContent(192, "<i class=\"fa-solid fa-minus\" b-x2iqdcamrc></i>");
            builder.CloseElement();
            builder.AddMarkupContent(193, "\n\n                ");
            builder.OpenElement(194, "div");
            builder.AddAttribute(195, "class", "button");
            builder.AddAttribute(196, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BackSpaceClicked));
            builder.AddAttribute(197, "tooltip", "Backspace");
            builder.AddAttribute(198, CssScope);
            builder.AddMarkupContent(199, "<i class=\"fa-solid fa-delete-left\" b-x2iqdcamrc></i>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(200, "\n\n            ");

            builder.OpenElement(201, "div");
            // This button only opens the keyboard; ShowKeyboardEvent toggles it and moves focus.
            builder.AddAttribute(202, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowKeyboard = true));
            builder.AddAttribute(203, "class", "button");
            builder.AddAttribute(204, "tooltip", ShortcutsDictionary.TryGetValue("Keyboard", out var keyboardShortcut) ? keyboardShortcut : noShortcut);
            builder.AddAttribute(205, CssScope);
            builder.AddMarkupContent(206, "<i class=\"fa-solid fa-keyboard\" b-x2iqdcamrc></i>\n                ");
            builder.AddMarkupContent(207, "<div b-x2iqdcamrc><span b-x2iqdcamrc>لوحة المفاتيح</span>\n                    <span b-x2iqdcamrc>KEYBOARD</span></div>");
            builder.CloseElement();
            builder.AddMarkupContent(208, "\n\n            ");

            builder.OpenElement(209, "div");
            builder.AddAttribute(210, "class", "final-button");
            builder.AddAttribute(211, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EnterClicked));
            builder.AddAttribute(212, "tooltip", "Enter");
            builder.AddAttribute(213, CssScope);
            builder.AddMarkupContent(214, "<i class=\"fa-solid fa-arrow-right-to-bracket fa-solid-white\" b-x2iqdcamrc></i>\n                ");
            builder.AddMarkupContent(215, "<div b-x2iqdcamrc><span b-x2iqdcamrc>إدخال</span>\n                    <span b-x2iqdcamrc>ENTER</span></div>");
            builder.CloseElement();
            builder.AddMarkupContent(216, "\n\n            ");

            builder.OpenElement(217, "div");
            builder.AddAttribute(218, "class", "button");
            builder.AddAttribute(219, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowOptionsEvent));
            builder.AddAttribute(220, "tooltip", ShortcutsDictionary.TryGetValue("Options", out var optionsShortcut) ? optionsShortcut : noShortcut);
            builder.AddAttribute(221, CssScope);
            builder.AddMarkupContent(222, "<i class=\"fa-solid fa-bars\" b-x2iqdcamrc></i>\n                ");
            builder.AddMarkupContent(223, "<div b-x2iqdcamrc><span b-x2iqdcamrc>خيارات</span>\n                    <span b-x2iqdcamrc>OPTIONS</span></div>");
            builder.CloseElement();
            builder.AddMarkupContent(224, "\n\n            ");

            builder.OpenElement(225, "div");
            // Same ReplaceClicked path as the Replace shortcut.
            builder.AddAttribute(226, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReplaceClicked));
            builder.AddAttribute(227, "class", "final-button replace");
            builder.AddAttribute(228, "Tooltip", ShortcutsDictionary.TryGetValue("Replace", out var replaceShortcut) ? replaceShortcut : noShortcut);
            builder.AddAttribute(229, CssScope);
            builder.AddMarkupContent(230, "<i class=\"fa-solid fa-cash-register fa-solid-white\" b-x2iqdcamrc></i>\n                ");
            builder.AddMarkupContent(231, "<div b-x2iqdcamrc><span b-x2iqdcamrc>أستبدال</span>\n                    <span b-x2iqdcamrc>REPLACE</span></div>");
            builder.CloseElement();
            builder.AddMarkupContent(232, "\n\n            ");

            builder.OpenElement(233, "div");
            builder.AddAttribute(234, "class", "button");
            // Back with navigation; the session ends here only when there is no Origin.
            builder.AddAttribute(235, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => BackClicked(false)));
            builder.AddAttribute(236, "Tooltip", ShortcutsDictionary.TryGetValue("Back", out var backShortcut) ? backShortcut : noShortcut);
            builder.AddAttribute(237, CssScope);
            builder.AddMarkupContent(238, "<i class=\"fa-solid fa-right-from-bracket\" b-x2iqdcamrc></i>\n                ");
            builder.AddMarkupContent(239, "<div b-x2iqdcamrc><span b-x2iqdcamrc>رجوع</span>\n                    <span b-x2iqdcamrc>BACK</span></div>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(240, "\n        ");

            builder.OpenElement(241, "div");
            builder.AddAttribute(242, "class", "tools");
            builder.AddAttribute(243, CssScope);
            builder.OpenElement(244, "div");
            builder.AddAttribute(245, "class", "tool dark");
            builder.AddAttribute(246, CssScope);
            builder.OpenElement(247, "i");
            builder.AddAttribute(248, "class", "fa-solid fa-angle-up fa-solid-white");
            // Holding the up arrow scrolls until release; mousedown(1) chooses the upward
            // direction.
            builder.AddAttribute(249, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, () => mousedown(1)));
            builder.AddAttribute(250, "onmouseup", EventCallback.Factory.Create<MouseEventArgs>(this, mouseup));
            builder.AddAttribute(251, CssScope);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(252, "\n            ");
            builder.OpenElement(253, "div");
            builder.AddAttribute(254, "class", "tool light");
            // Double arrows move all lines, single arrows the selected one; right sends lines to
            // the replacement, left brings them back.
            builder.AddAttribute(255, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, MoveAllRight));
            builder.AddAttribute(256, CssScope);
            builder.AddMarkupContent(257, "<i class=\"fa-solid fa-angles-right fa-solid-white\" b-x2iqdcamrc></i>");
            builder.CloseElement();
            builder.AddMarkupContent(258, "\n            ");
            builder.OpenElement(259, "div");
            builder.AddAttribute(260, "class", "tool");
            builder.AddAttribute(261, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, MoveRight));
            builder.AddAttribute(262, CssScope);
            builder.AddMarkupContent(263, "<i class=\"fa-solid fa-angle-right\" b-x2iqdcamrc></i>");
            builder.CloseElement();
            builder.AddMarkupContent(264, "\n            ");
            builder.OpenElement(265, "div");
            builder.AddAttribute(266, "class", "tool");
            builder.AddAttribute(267, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, MoveLeft));
            builder.AddAttribute(268, CssScope);
            builder.AddMarkupContent(269, "<i class=\"fa-solid fa-angle-left\" b-x2iqdcamrc></i>");
            builder.CloseElement();
            builder.AddMarkupContent(270, "\n            ");
            builder.OpenElement(271, "div");
            builder.AddAttribute(272, "class", "tool light");
            builder.AddAttribute(273, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, MoveAllLeft));
            builder.AddAttribute(274, CssScope);
            builder.AddMarkupContent(275, "<i class=\"fa-solid fa-angles-left fa-solid-white\" b-x2iqdcamrc></i>");
            builder.CloseElement();
            builder.AddMarkupContent(276, "\n            ");
            builder.OpenElement(277, "div");
            builder.AddAttribute(278, "class", "tool dark");
            // Holding the down arrow scrolls down until release.
            builder.AddAttribute(279, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, () => mousedown(2)));
            builder.AddAttribute(280, "onmouseup", EventCallback.Factory.Create<MouseEventArgs>(this, mouseup));
            builder.AddAttribute(281, CssScope);
            builder.AddMarkupContent(282, "<i class=\"fa-solid fa-angle-down fa-solid-white\" b-x2iqdcamrc></i>");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(283, "\n\n");

            // Invoice list dialog; closing it with its icon writes the flag back through
            // VisibleChanged.
            builder.OpenComponent<SfDialog>(284);
            builder.AddAttribute(285, "IsModal", true);
            builder.AddAttribute(286, "Width", "80%");
            builder.AddAttribute(287, "ShowCloseIcon", true);
            builder.AddAttribute(288, "Visible", ShowInvoicesListDialog);
            builder.AddAttribute(289, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => ShowInvoicesListDialog = value));
            builder.AddAttribute(290, "ChildContent", (RenderFragment)(dialogBuilder =>
            {
                dialogBuilder.OpenComponent<DialogTemplates>(291);
                dialogBuilder.AddAttribute(292, "Header", (RenderFragment)(headerBuilder =>
                {
                    headerBuilder.AddContent(293, DictionaryService.ChosenDictionary.GetValueOrDefault("Multiple Invoices Found"));
                }));
                dialogBuilder.AddAttribute(294, "Content", (RenderFragment)(contentBuilder =>
                {
                    contentBuilder.OpenElement(295, "div");
                    contentBuilder.AddAttribute(296, "class", "description-row ");
                    contentBuilder.AddAttribute(297, CssScope);
                    contentBuilder.AddMarkupContent(298, "<i class=\"fa-solid fa-mouse-pointer\" style=\"font-size: 1.5rem;\" b-x2iqdcamrc></i> ");
                    contentBuilder.OpenElement(299, "h4");
                    contentBuilder.AddAttribute(300, "class", "description");
                    contentBuilder.AddAttribute(301, CssScope);
                    contentBuilder.AddContent(302, DictionaryService.ChosenDictionary.GetValueOrDefault("Double Click Entry To Select Invoice"));
                    contentBuilder.CloseElement();
                    contentBuilder.CloseElement();
                    contentBuilder.AddMarkupContent(303, "\n\n             ");

                    contentBuilder.OpenComponent<SfGrid<InvoiceHeaderViewModel>>(304);
                    contentBuilder.AddAttribute(305, "DataSource", InvoicesList);
                    contentBuilder.AddAttribute(306, "Height", "100%");
                    contentBuilder.AddAttribute(307, "AllowPaging", true);
                    contentBuilder.AddAttribute(308, "ChildContent", (RenderFragment)(gridBuilder =>
                    {
                        gridBuilder.OpenComponent<GridEvents<InvoiceHeaderViewModel>>(309);
                        // A double-click on a row loads that bill through InvoiceClicked.
                        gridBuilder.AddAttribute(310, "OnRecordDoubleClick", EventCallback.Factory.Create<RecordDoubleClickEventArgs<InvoiceHeaderViewModel>>(this, InvoiceClicked));
                        gridBuilder.CloseComponent();
                        gridBuilder.AddMarkupContent(311, "\n                 ");
                        gridBuilder.OpenComponent<GridPageSettings>(312);
                        // "All" is offered next to the fixed page sizes.
                        gridBuilder.AddAttribute(313, "PageSizes", new string[] { "10", "15", "20", "50", "70", "90", "All" });
                        gridBuilder.AddAttribute(314, "PageSize", pageSize);
                        gridBuilder.CloseComponent();
                        gridBuilder.AddMarkupContent(315, "\n                 ");
                        gridBuilder.OpenComponent<GridColumns>(316);
                        gridBuilder.AddAttribute(317, "ChildContent", (RenderFragment)(columnsBuilder =>
                        {
                            columnsBuilder.OpenComponent<GridColumn>(318);
                            columnsBuilder.AddAttribute(319, "Field", "Id");
                            columnsBuilder.AddAttribute(320, "IsPrimaryKey", true);
                            columnsBuilder.AddAttribute(321, "Visible", false);
                            columnsBuilder.CloseComponent();
                            columnsBuilder.AddMarkupContent(322, "\n\n                     ");

                            columnsBuilder.OpenComponent<GridColumn>(323);
                            columnsBuilder.AddAttribute(324, "Field", "Barcode");
                            columnsBuilder.AddAttribute(325, "HeaderText", DictionaryService.ChosenDictionary.GetValueOrDefault("Invoice Barcode"));
                            columnsBuilder.AddAttribute(326, "TextAlign", Syncfusion.Blazor.Grids.TextAlign.Center);
                            columnsBuilder.CloseComponent();
                            columnsBuilder.AddMarkupContent(327, "\n\n                     ");

                            columnsBuilder.OpenComponent<GridColumn>(328);
                            columnsBuilder.AddAttribute(329, "Field", "Reference");
                            columnsBuilder.AddAttribute(330, "HeaderText", DictionaryService.ChosenDictionary.GetValueOrDefault("Reference"));
                            columnsBuilder.AddAttribute(331, "TextAlign", Syncfusion.Blazor.Grids.TextAlign.Center);
                            columnsBuilder.AddAttribute(332, "Template", (RenderFragment<object>)(context => templateBuilder =>
                            {
                                var invoice = context as InvoiceHeaderViewModel;
                                // A row without a reference shows "N/A".
                                var reference = invoice == null ? "N/A" : string.IsNullOrEmpty(invoice.Reference) ? "N/A" : invoice.Reference;
                                templateBuilder.OpenElement(333, "div");
                                templateBuilder.AddAttribute(334, CssScope);
                                templateBuilder.OpenElement(335, "h4");
                                templateBuilder.AddAttribute(336, "style", "font-weight: normal;");
                                templateBuilder.AddAttribute(337, CssScope);
                                templateBuilder.AddContent(338, reference);
                                templateBuilder.CloseElement();
                                templateBuilder.CloseElement();
                            }));
                            columnsBuilder.CloseComponent();
                            columnsBuilder.AddMarkupContent(339, "\n\n                    ");

                            columnsBuilder.OpenComponent<GridColumn>(340);
                            columnsBuilder.AddAttribute(341, "Field", "LocationName");
                            columnsBuilder.AddAttribute(342, "HeaderText", DictionaryService.ChosenDictionary.GetValueOrDefault("Location"));
                            columnsBuilder.AddAttribute(343, "TextAlign", Syncfusion.Blazor.Grids.TextAlign.Center);
                            columnsBuilder.CloseComponent();
                            columnsBuilder.AddMarkupContent(344, "\n\n                    ");

                            columnsBuilder.OpenComponent<GridColumn>(345);
                            columnsBuilder.AddAttribute(346, "Field", "InvoiceDate");
                            columnsBuilder.AddAttribute(347, "HeaderText", DictionaryService.ChosenDictionary.GetValueOrDefault("Date"));
                            columnsBuilder.AddAttribute(348, "TextAlign", Syncfusion.Blazor.Grids.TextAlign.Center);
                            columnsBuilder.CloseComponent();
                            columnsBuilder.AddMarkupContent(349, "\n\n                    ");

                            columnsBuilder.OpenComponent<GridColumn>(350);
                            columnsBuilder.AddAttribute(351, "HeaderText", DictionaryService.ChosenDictionary.GetValueOrDefault("Quantity"));
                            columnsBuilder.AddAttribute(352, "TextAlign", Syncfusion.Blazor.Grids.TextAlign.Center);
                            columnsBuilder.AddAttribute(353, "Template", (RenderFragment<object>)(context => templateBuilder =>
                            {
                                var invoice = context as InvoiceHeaderViewModel;
                                // This column counts detail lines, not units.
                                var count = invoice == null ? 0 : invoice.InvoiceDetails.Count();
                                templateBuilder.OpenElement(354, "div");
                                templateBuilder.AddAttribute(355, CssScope);
                                templateBuilder.OpenElement(356, "h4");
                                templateBuilder.AddAttribute(357, "style", "font-weight: normal;");
                                templateBuilder.AddAttribute(358, CssScope);
                                templateBuilder.AddContent(359, count);
                                templateBuilder.CloseElement();
                                templateBuilder.CloseElement();
                            }));
                            columnsBuilder.CloseComponent();
                            columnsBuilder.AddMarkupContent(360, "\n\n                    ");

                            columnsBuilder.OpenComponent<GridColumn>(361);
                            columnsBuilder.AddAttribute(362, "HeaderText", DictionaryService.ChosenDictionary.GetValueOrDefault("Status"));
                            columnsBuilder.AddAttribute(363, "TextAlign", Syncfusion.Blazor.Grids.TextAlign.Center);
                            columnsBuilder.AddAttribute(364, "Template", (RenderFragment<object>)(context => templateBuilder =>
                            {
                                var invoice = context as InvoiceHeaderViewModel;
                                var statusId = invoice == null ? (byte)0 : invoice.StatusId;
                                templateBuilder.OpenElement(365, "div");
                                templateBuilder.AddAttribute(366, CssScope);
                                templateBuilder.OpenElement(367, "h4");
                                templateBuilder.AddAttribute(368, "style", "font-weight: normal;");
                                templateBuilder.AddAttribute(369, CssScope);
                                templateBuilder.AddContent(370, InvoiceStatuses.GetStatusName(statusId));
                                templateBuilder.CloseElement();
                                templateBuilder.CloseElement();
                            }));
                            columnsBuilder.CloseComponent();
                            columnsBuilder.AddMarkupContent(371, "\n\n                    ");

                            columnsBuilder.OpenComponent<GridColumn>(372);
                            columnsBuilder.AddAttribute(373, "HeaderText", DictionaryService.ChosenDictionary.GetValueOrDefault("Amount"));
                            columnsBuilder.AddAttribute(374, "TextAlign", Syncfusion.Blazor.Grids.TextAlign.Center);
                            columnsBuilder.AddAttribute(375, "Template", (RenderFragment<object>)(context => templateBuilder =>
                            {
                                var invoice = context as InvoiceHeaderViewModel;
                                // Sums Amount plus Tax over all lines of the row's bill, voided
                                // ones included.
                                var amount = invoice == null ? decimal.Zero : invoice.InvoiceDetails.Sum(v => v.Amount + v.Tax);
                                templateBuilder.OpenElement(376, "div");
                                templateBuilder.AddAttribute(377, CssScope);
                                templateBuilder.OpenElement(378, "h4");
                                templateBuilder.AddAttribute(379, "style", "font-weight: normal;");
                                templateBuilder.AddAttribute(380, CssScope);
                                templateBuilder.AddContent(381, amount.ToString(CompanyInfo.CurrencyDecimalPlaces));
                                templateBuilder.CloseElement();
                                templateBuilder.CloseElement();
                            }));
                            columnsBuilder.CloseComponent();
                            columnsBuilder.AddMarkupContent(382, "\n\n                    ");

                            columnsBuilder.OpenComponent<GridColumn>(383);
                            columnsBuilder.AddAttribute(384, "HeaderText", DictionaryService.ChosenDictionary.GetValueOrDefault("Payments"));
                            columnsBuilder.AddAttribute(385, "TextAlign", Syncfusion.Blazor.Grids.TextAlign.Center);
                            columnsBuilder.AddAttribute(386, "Template", (RenderFragment<object>)(context => templateBuilder =>
                            {
                                var invoice = context as InvoiceHeaderViewModel;
                                templateBuilder.OpenElement(387, "div");
                                templateBuilder.AddAttribute(388, CssScope);
                                templateBuilder.OpenElement(389, "h4");
                                templateBuilder.AddAttribute(390, "style", "font-weight: normal;");
                                templateBuilder.AddAttribute(391, CssScope);
                                // Payment text comes from FormatInvoicePayments.
                                templateBuilder.AddContent(392, FormatInvoicePayments(invoice.InvoicePayments));
                                templateBuilder.CloseElement();
                                templateBuilder.CloseElement();
                            }));
                            columnsBuilder.CloseComponent();
                        }));
                        gridBuilder.CloseComponent();
                    }));
                    contentBuilder.AddComponentReferenceCapture(393, value => InvoicesGrid = (SfGrid<InvoiceHeaderViewModel>)value);
                    contentBuilder.CloseComponent();
                }));
                dialogBuilder.CloseComponent();
                dialogBuilder.AddMarkupContent(394, "\n    ");
                dialogBuilder.OpenComponent<DialogButtons>(395);
                dialogBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(396, "\n\n");

            builder.OpenComponent<SfDialog>(397);
            builder.AddAttribute(398, "IsModal", true);
            builder.AddAttribute(399, "Width", "600px");
            builder.AddAttribute(400, "ShowCloseIcon", true);
            builder.AddAttribute(401, "Visible", ShowOptions);
            builder.AddAttribute(402, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => ShowOptions = value));
            builder.AddAttribute(403, "ChildContent", (RenderFragment)(dialogBuilder =>
            {
                dialogBuilder.OpenComponent<DialogTemplates>(404);
                dialogBuilder.AddAttribute(405, "Header", (RenderFragment)(headerBuilder =>
                {
                    headerBuilder.AddContent(406, DictionaryService.ChosenDictionary["OPTIONS"]);
                }));
                dialogBuilder.AddAttribute(407, "Content", (RenderFragment)(contentBuilder =>
                {
                    contentBuilder.OpenElement(408, "div");
                    contentBuilder.AddAttribute(409, "tabindex", "0");
                    // Keys inside the options dialog are matched only against shortcuts named
                    // "Options".
                    contentBuilder.AddAttribute(410, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, args => ExecuteDialogShortcut(args, "Options")));
                    contentBuilder.AddAttribute(411, CssScope);
                    contentBuilder.OpenElement(412, "div");
                    contentBuilder.AddAttribute(413, "class", "options-grid");
                    contentBuilder.AddAttribute(414, "id", "Options");
                    contentBuilder.AddAttribute(415, CssScope);

                    contentBuilder.OpenComponent<LanguageButton>(416);
                    contentBuilder.AddAttribute(417, "IsChecked", !DictionaryService.IsEnglish);
                    contentBuilder.AddAttribute(418, "IsStyleCheckbox", false);
                    contentBuilder.AddAttribute(419, "Change", EventCallback.Factory.Create(this, HandleLanguageChange));
                    contentBuilder.AddAttribute(420, "Tooltip", ShortcutsDictionary.TryGetValue("Switch Language", out var languageShortcut) ? languageShortcut : noShortcut);
                    contentBuilder.CloseComponent();
                    contentBuilder.AddMarkupContent(421, "\n\n                    ");

                    contentBuilder.OpenElement(422, "div");
                    contentBuilder.AddAttribute(423, "class", "option-type");
                    contentBuilder.AddAttribute(424, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowCalculator));
                    contentBuilder.AddAttribute(425, "tooltip", ShortcutsDictionary.TryGetValue("Calculator", out var calculatorShortcut) ? calculatorShortcut : noShortcut);
                    contentBuilder.AddAttribute(426, CssScope);
                    contentBuilder.OpenElement(427, "span");
                    contentBuilder.AddAttribute(428, "style", "text-align: center;");
                    contentBuilder.AddAttribute(429, CssScope);
                    contentBuilder.AddContent(430, DictionaryService.ChosenDictionary["Calculator"]);
                    contentBuilder.CloseElement();
                    contentBuilder.CloseElement();
                    contentBuilder.AddMarkupContent(431, "\n\n                    ");

                    contentBuilder.OpenElement(432, "div");
                    contentBuilder.AddAttribute(433, "class", "option-type");
                    contentBuilder.AddAttribute(434, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowPriceCheckEvent));
                    contentBuilder.AddAttribute(435, "tooltip", ShortcutsDictionary.TryGetValue("Price Check", out var priceCheckShortcut) ? priceCheckShortcut : noShortcut);
                    contentBuilder.AddAttribute(436, CssScope);
                    contentBuilder.OpenElement(437, "span");
                    contentBuilder.AddAttribute(438, "style", "text-align: center;");
                    contentBuilder.AddAttribute(439, CssScope);
                    contentBuilder.AddContent(440, DictionaryService.ChosenDictionary.GetValueOrDefault("Product Price Check"));
                    contentBuilder.CloseElement();
                    contentBuilder.CloseElement();
                    contentBuilder.AddMarkupContent(441, "\n\n                    ");

                    contentBuilder.OpenComponent<PosButton>(442);
                    contentBuilder.AddAttribute(443, "Claim", "Open Drawer");
                    contentBuilder.AddAttribute(444, "Error", EventCallback.Factory.Create<string>(this, SetError));
                    // The drawer button is permitted when the user has the "Open Drawer"
                    // permission; its click goes to OpenPOSDrawer with any entered credentials.
                    contentBuilder.AddAttribute(445, "HasPerm", Perms.ContainsKey("Open Drawer"));
                    contentBuilder.AddAttribute(446, "OnClick", EventCallback.Factory.Create<userAuth>(this, OpenPOSDrawer));
                    contentBuilder.AddAttribute(447, "CssClass", "option-type");
                    contentBuilder.AddAttribute(448, "Tooltip", ShortcutsDictionary.TryGetValue("Open Drawer", out var drawerShortcut) ? drawerShortcut : noShortcut);
                    contentBuilder.AddAttribute(449, "ChildContent", (RenderFragment)(drawerBuilder =>
                    {
                        drawerBuilder.OpenElement(450, "div");
                        drawerBuilder.AddAttribute(451, CssScope);
                        drawerBuilder.OpenElement(452, "span");
                        drawerBuilder.AddAttribute(453, CssScope);
                        drawerBuilder.AddContent(454, DictionaryService.ChosenDictionary["Open Drawer"]);
                        drawerBuilder.CloseElement();
                        drawerBuilder.CloseElement();
                    }));
                    contentBuilder.AddComponentReferenceCapture(455, value => DrawerButton = (PosButton)value);
                    contentBuilder.CloseComponent();

                    contentBuilder.CloseElement();
                    contentBuilder.CloseElement();
                }));
                dialogBuilder.CloseComponent();
                dialogBuilder.AddMarkupContent(456, "\n    ");
                dialogBuilder.OpenComponent<DialogButtons>(457);
                dialogBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(458, "\n\n");

            builder.OpenComponent<SfDialog>(459);
            builder.AddAttribute(460, "Width", "500px");
            builder.AddAttribute(461, "IsModal", true);
            builder.AddAttribute(462, "ShowCloseIcon", true);
            builder.AddAttribute(463, "EnableRtl", !DictionaryService.IsEnglish);
            // SetError opens this dialog; Ok or the close icon hides it.
            builder.AddAttribute(464, "Visible", ShowErrorDialog);
            builder.AddAttribute(465, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => ShowErrorDialog = value));
            builder.AddAttribute(466, "ChildContent", (RenderFragment)(dialogBuilder =>
            {
                dialogBuilder.OpenComponent<DialogTemplates>(467);
                dialogBuilder.AddAttribute(468, "Header", (RenderFragment)(headerBuilder =>
                {
                    headerBuilder.AddContent(469, DictionaryService.ChosenDictionary["Error"]);
                }));
                dialogBuilder.AddAttribute(470, "Content", (RenderFragment)(contentBuilder =>
                {
                    contentBuilder.OpenComponent<WarningAlert>(471);
                    contentBuilder.AddAttribute(472, "Color", "#CC3300");
                    contentBuilder.AddAttribute(473, "Message", ErrorMessage);
                    contentBuilder.CloseComponent();
                }));
                dialogBuilder.CloseComponent();
                dialogBuilder.AddMarkupContent(474, "\n     ");
                dialogBuilder.OpenComponent<DialogButtons>(475);
                dialogBuilder.AddAttribute(476, "ChildContent", (RenderFragment)(buttonsBuilder =>
                {
                    buttonsBuilder.OpenComponent<DialogButton>(477);
                    buttonsBuilder.AddAttribute(478, "CssClass", "default-button");
                    buttonsBuilder.AddAttribute(479, "IconCss", "fa-solid fa-check fa-solid-white");
                    buttonsBuilder.AddAttribute(480, "IsPrimary", true);
                    buttonsBuilder.AddAttribute(481, "Content", DictionaryService.ChosenDictionary.GetValueOrDefault("Ok"));
                    buttonsBuilder.AddAttribute(482, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowErrorDialog = false));
                    buttonsBuilder.CloseComponent();
                }));
                dialogBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(483, "\n\n ");

            builder.OpenComponent<SfDialog>(484);
            builder.AddAttribute(485, "IsModal", true);
            builder.AddAttribute(486, "Width", "500px");
            builder.AddAttribute(487, "ShowCloseIcon", true);
            builder.AddAttribute(488, "AllowDragging", true);
            builder.AddAttribute(489, "EnableRtl", !DictionaryService.IsEnglish);
            // Opened when printing or opening the drawer fails.
            builder.AddAttribute(490, "Visible", ShowPrinterDialogBox);
            builder.AddAttribute(491, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => ShowPrinterDialogBox = value));
            builder.AddAttribute(492, "ChildContent", (RenderFragment)(dialogBuilder =>
            {
                dialogBuilder.OpenComponent<DialogTemplates>(493);
                dialogBuilder.AddAttribute(494, "Header", (RenderFragment)(headerBuilder =>
                {
                    headerBuilder.AddContent(495, DictionaryService.ChosenDictionary["Warning"]);
                }));
                dialogBuilder.AddAttribute(496, "Content", (RenderFragment)(contentBuilder =>
                {
                    contentBuilder.OpenComponent<WarningAlert>(497);
                    contentBuilder.AddAttribute(498, "Message", DictionaryService.ChosenDictionary["The Printer is Currently Offline!"]);
                    contentBuilder.CloseComponent();
                }));
                dialogBuilder.CloseComponent();
                dialogBuilder.AddMarkupContent(499, "\n     ");
                dialogBuilder.OpenComponent<DialogButtons>(500);
                dialogBuilder.AddAttribute(501, "ChildContent", (RenderFragment)(buttonsBuilder =>
                {
                    buttonsBuilder.OpenComponent<DialogButton>(502);
                    buttonsBuilder.AddAttribute(503, "CssClass", "default-button");
                    buttonsBuilder.AddAttribute(504, "IconCss", "fa-solid fa-check fa-solid-white");
                    buttonsBuilder.AddAttribute(505, "IsPrimary", true);
                    buttonsBuilder.AddAttribute(506, "Content", DictionaryService.ChosenDictionary.GetValueOrDefault("Ok"));
                    buttonsBuilder.AddAttribute(507, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowPrinterDialogBox = false));
                    buttonsBuilder.CloseComponent();
                }));
                dialogBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(508, "\n\n ");

            // Shown after a replacement when both Referrer and Origin are set. Confirming
            // navigates back to Origin with the Referrer; cancelling clears Referrer and the
            // stored credit-note barcode.
            builder.OpenComponent<PosDialogBox>(509);
            builder.AddAttribute(510, "HeaderText", DictionaryService.ChosenDictionary.GetValueOrDefault("Confirmation"));
            builder.AddAttribute(511, "IconClass", "fa-solid fa-check-circle");
            builder.AddAttribute(512, "Message", DictionaryService.ChosenDictionary.GetValueOrDefault("Would you like to return to the current ongoing invoice?"));
            builder.AddAttribute(513, "OnClickAction", EventCallback.Factory.Create(this, () => BackClicked(false)));
            builder.AddAttribute(514, "OnCancelAction", EventCallback.Factory.Create(this, CancelGoingToBilling));
            builder.AddAttribute(515, "IconColor", "green");
            builder.AddAttribute(516, "IsVisible", ShowGoToBillingConfirmation);
            builder.AddAttribute(517, "IsVisibleChanged", EventCallback.Factory.Create<bool>(this, value => ShowGoToBillingConfirmation = value));
            builder.CloseComponent();

            // The on-screen keyboard edits BillCode both ways, and its keys are matched against
            // shortcuts named "Keyboard".
            builder.OpenComponent<Keyboard>(518);
            builder.AddAttribute(519, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, args => ExecuteDialogShortcut(args, "Keyboard")));
            builder.AddAttribute(520, "Visible", ShowKeyboard);
            builder.AddAttribute(521, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => ShowKeyboard = value));
            builder.AddAttribute(522, "Value", BillCode);
            builder.AddAttribute(523, "ValueChanged", EventCallback.Factory.Create<string>(this, value => BillCode = value));
            builder.CloseComponent();
            builder.AddMarkupContent(524, "\n\n");

            // Language switch that changes the dictionary without storing the mode.
            builder.OpenComponent<LanguageChecker>(525);
            builder.AddAttribute(526, "IsChecked", !DictionaryService.IsEnglish);
            builder.AddAttribute(527, "Change", EventCallback.Factory.Create(this, HandleLanguageChange));
            builder.CloseComponent();
            builder.AddMarkupContent(528, "\n\n");

            builder.OpenComponent<CalculatorV2>(529);
            builder.AddAttribute(530, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, args => ExecuteDialogShortcut(args, "Calculator")));
            builder.AddAttribute(531, "Visible", ShowCalculatorDialog);
            builder.AddAttribute(532, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => ShowCalculatorDialog = value));
            builder.CloseComponent();
            builder.AddMarkupContent(533, "\n\n");

            // Price check gets company data and the POS profile, and matches its keys against
            // shortcuts named "Price Check".
            builder.OpenComponent<PriceCheck>(534);
            builder.AddAttribute(535, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, args => ExecuteDialogShortcut(args, "Price Check")));
            builder.AddAttribute(536, "CompanyInfo", CompanyInfo);
            builder.AddAttribute(537, "posProfile", posProfile);
            builder.AddAttribute(538, "Visible", ShowPriceCheckDialog);
            builder.AddAttribute(539, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => ShowPriceCheckDialog = value));
            builder.CloseComponent();
            builder.AddMarkupContent(540, "\n\n");

            // Spinner shown around PrintReplacementReceipt in ReplaceClicked.
            builder.OpenComponent<PosSpinnerDialogBox>(541);
            builder.AddAttribute(542, "Message", DictionaryService.ChosenDictionary["Printing Invoice..."]);
            builder.AddAttribute(543, "ShowSpinner", ShowSpinnerDialogBox);
            builder.AddAttribute(544, "ShowSpinnerChanged", EventCallback.Factory.Create<bool>(this, value => ShowSpinnerDialogBox = value));
            builder.CloseComponent();
            builder.AddMarkupContent(545, "\n\n");
            // Page styles carrying the scope attribute, so they match only elements rendered with
            // CssScope.
            builder.AddMarkupContent(546, "<style b-x2iqdcamrc>\n    .button {\n        height: 100%;\n        font-size: 1.8rem;\n    }\n\n    .payment-type {\n        height: 9rem !important;\n    }\n\n    .description-row {\n        display: flex;\n        justify-content: flex-end;\n        gap: 0.5rem;\n    }\n</style>");
        }
    }
}
