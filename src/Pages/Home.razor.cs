/*
 * Drives the cashier home page. Initialization loads permissions, company, profile and cashier
 * data and works out connectivity; after the first render it tries to connect to the print
 * manager. The session starters open the billing, replacement or pro forma pages. Ending a shift
 * runs through EndSession, optional funds reconciliation and PrintxReport. Closing the PDF dialog
 * then starts a one-second timer countdown that ends in HandleLogout. The EndShiftWithStatus3/4
 * flags set earlier in that chain decide which shift-ending call HandleLogout makes before it logs
 * the user out.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;

using Neodynamic.Blazor;

using PointOfSale.client.Extensions;
using PointOfSale.Client.Enums;
using PointOfSale.Client.Helpers;
using PointOfSale.Client.Services;
using PointOfSale.Shared;
using PointOfSale.Shared.ViewModels;
using PointOfSale.ViewModels;

using Syncfusion.Blazor.Popups;

namespace PointOfSale.Client.Pages;

[Authorize]
[Layout(typeof(PointOfSale.Shared.Layout))]
public partial class Home : ComponentBase, IDisposable
{
    [Inject] public PosPermissionService? posPermissionService { get; set; }

    [Inject] public PosUserShiftService? posShiftService { get; set; }

    [Inject] public NavigationManager NavManager { get; set; } = null!;

    [Inject] public LogoutService _LogoutService { get; set; } = null!;

    [Inject] public NavigationManager? navigationManager { get; set; }

    [Inject] public CompanyService? CompanyService { get; set; }

    [Inject] public DictionaryService DictionaryService { get; set; } = default!;

    [Inject] public Blazored.SessionStorage.ISessionStorageService? sessionStorageService { get; set; }

    [Inject] public SignalrConnectionHelper _SignalrConnectionHelper { get; set; } = null!;

    [Inject] public Blazored.Toast.Services.IToastService? toastService { get; set; }

    [Inject] public PosProfileService? posProfileService { get; set; }

    [Inject] public Blazored.LocalStorage.ILocalStorageService localStorageService { get; set; } = null!;

    [Inject] public IJSRuntime jSRuntime { get; set; } = null!;
    [Inject] public PrintingService PrintingService { get; set; } = null!;

    [Inject] public PosPermissionService PosPermissionService { get; set; } = null!;

    [Inject] public JSPrintManager jSPrintManager { get; set; } = null!;

    [Inject] public PosUserShiftService posUserShiftService { get; set; } = null!;

    [Inject] public ConnectivityHelper _ConnectivityHelper { get; set; } = null!;

    [Inject] public IConfiguration Configuration { get; set; } = null!;

    [Inject] public PosShiftInvoiceService PosInvoiceService { get; set; } = null!;

    [Inject] public HelperMethods _HelperMethods { get; set; } = null!;

    /// <summary>
    /// Filled at initialization from ApplicationSettings:LocalBaseAddress, with every "pos"
    /// replaced by the GetSubDomain result plus ".pos". For example, with subdomain "abc", a value
    /// whose host starts with "pos" gets "abc.pos" there. It prefixes the print manager license
    /// path.
    /// </summary>
    private string BaseAddress { get; set; } = string.Empty;

    public bool ShowConfirmationDialogBox { get; set; } = false;

    public bool ShowReconcilDialogBox { get; set; } = false;

    public bool ReconciliationTableDialogBox { get; set; } = false;

    public bool ShowLogoutDialogBox { get; set; } = false;

    bool showAlertDialogBox { get; set; } = false;

    public bool ShowOptions { get; set; } = false;

    public bool IsConnected { get; set; } = true;

    public bool ShowCalculator { get; set; } = false;

    public bool ShowPriceCheck { get; set; } = false;

    public bool ShowPrinterDialogBox { get; set; } = false;

    public bool ShowSpinnerDialogBox { get; set; } = false;

    public bool UserShiftIsClosed { get; set; } = false;

    /// <summary>
    /// Despite its name, this gates ConnectPrinter. It is cleared once the print manager opens,
    /// when no printers are found, or after an EndSession error. TryConnectPrinter sets it back to
    /// true when the auto-connect key is absent.
    /// </summary>
    public bool IsFirstRender { get; set; } = true;

    private SfDialog PrintDialog { get; set; } = new();

    /// <summary>
    /// Closing the alert also clears AlertMessage. Callers must therefore set the flag to true
    /// before or after the message, but must never set it to false after writing a new one.
    /// </summary>
    public bool ShowAlertDialogBox
    {
        get => showAlertDialogBox;
        set
        {
            if (showAlertDialogBox != value)
            {
                showAlertDialogBox = value;
                if (!value)
                {
                    AlertMessage = string.Empty;
                }
            }
        }
    }

    /// <summary>
    /// Acts only on a real change. Closing the X report dialog after the shift has been marked
    /// closed starts the logout countdown.
    /// </summary>
    public bool ShowPDFDialog
    {
        get => showPDFDialog;
        set
        {
            if (showPDFDialog != value)
            {
                showPDFDialog = value;
                if (!value && UserShiftIsClosed)
                {
                    OnDialogClose();
                }
            }
        }
    }

    public string Base64 { get; set; } = string.Empty;
    /// <summary>
    /// Shared by the Blocked and Closed branches of StatusChangedHandler, so only the first of
    /// those two warnings is shown per component instance.
    /// </summary>
    public bool isToastShown { get; set; } = false;
    /// <summary>
    /// Read by HandleLogout: Status3 ends the shift through the ERP and takes precedence; Status4
    /// runs the deferred reconciliation call instead.
    /// </summary>
    public bool EndShiftWithStatus3 { get; set; } = false;
    public bool EndShiftWithStatus4 { get; set; } = false;

    public bool ShowPasswordChangeDialog { get; set; } = false;
    private string message { get; set; } = string.Empty;

    private string DeviceInfo { get; set; } = string.Empty;

    /// <summary>
    /// Seconds left before logout. Each timer tick decrements it, and nothing here resets it.
    /// </summary>
    private int countdown { get; set; } = 3;
    private bool showPDFDialog = false;
    /// <summary>
    /// Created only in OnDialogClose, so it may still be null when Dispose runs; hence the
    /// null-conditional dispose.
    /// </summary>
    private System.Timers.Timer timer = null!;

    /// <summary>
    /// If any load step throws, the session token is removed and the user is sent to /Login. The
    /// storePreviousUrl call and the initial logout message still run after the catch.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        try
        {
            Console.WriteLine("----------------Initialize Home page----------------------");
            _ConnectivityHelper.StartMonitoringConnectionState();
            BaseAddress = Configuration.GetSection("ApplicationSettings").GetSection("LocalBaseAddress").Value ?? string.Empty;
            BaseAddress = BaseAddress.Replace("pos", navigationManager.GetSubDomain() + ".pos");
            Perms = await posPermissionService!.GetUserPermissions();
            CompanyInfo = await CompanyService!.GetCompanyInfo();
            posProfile = await posProfileService!.GetProfile();
            CashierInfo = await _HelperMethods.GetCashierInfo();

            // Connected means the SignalR link is up and the internet check passes. The internet
            // check is skipped when SignalR is already down.
            bool isConnected = _SignalrConnectionHelper.IsConnected();

            if (isConnected)
            {
                isConnected = await _HelperMethods.IsConnectedToInternetAsync();
            }

            IsConnected = isConnected;
            DeviceInfo = await localStorageService.GetItemAsync<string>("Machine");
            // Reconnection events recompute IsConnected through Refresh; Dispose removes this
            // subscription.
            _ConnectivityHelper.OnConnect += Refresh;
            StateHasChanged();
        }
        catch (Exception)
        {
            await sessionStorageService!.RemoveItemAsync("token");
            navigationManager!.NavigateTo("/Login", false);
        }

        await jSRuntime.InvokeVoidAsync("storePreviousUrl");
        // Initial text for the logout dialog, shown before the first timer tick replaces it.
        message = DictionaryService.ChosenDictionary.GetValueOrDefault("Logging Out The Cashier In 3 Seconds...");
    }

    /// <summary>
    /// On the first render only, reloads the profile and attempts the print manager connection.
    /// </summary>
    protected override void OnAfterRender(bool firstRender)
    {
        if (firstRender)
        {
            RefreshProfiles();
            TryConnectPrinter();
        }

        base.OnAfterRender(firstRender);
    }

    public async Task RefreshProfiles()
    {
        posProfile = await posProfileService!.GetProfile();
    }

    /// <summary>
    /// Calls ConnectPrinter only when the ConnectPrinterAutomatically key exists. Otherwise it sets
    /// IsFirstRender back to true so that a later ConnectPrinter call is not blocked.
    /// </summary>
    public async Task TryConnectPrinter()
    {
        if (await localStorageService.ContainKeyAsync("ConnectPrinterAutomatically"))
        {
            await localStorageService.GetItemAsync<bool>("ConnectPrinterAutomatically");
            ConnectPrinter();
        }
        else IsFirstRender = true;
    }

    public void ConnectPrinter()
    {
        if (IsFirstRender && jSPrintManager.Status != JSPMWSStatus.Open)
        {
            // Fired after TryGetPrinters in StatusChangedHandler. A non-empty list rerenders; an
            // empty or missing list warns once and clears IsFirstRender.
            jSPrintManager.OnGetPrinters += () =>
            {
                if (jSPrintManager.Printers != null && jSPrintManager.Printers.Length > 0)
                {
                    StateHasChanged();
                }
                else
                {
                    toastService!.ShowWarning(DictionaryService.ChosenDictionary.GetValueOrDefault("No Installed Printers Found"));
                    IsFirstRender = false;
                }
            };

            jSPrintManager.OnStatusChanged += StatusChangedHandler;
            jSPrintManager.Start(BaseAddress + "licenses/jsprintmanager", 27443, "127.0.0.1");
            localStorageService.SetItemAsync("ConnectPrinterAutomatically", true);
        }
    }

    /// <summary>
    /// When the status is Open, shows success, clears IsFirstRender and requests the printer list,
    /// which triggers the OnGetPrinters handler. Blocked and Closed each warn only if no warning
    /// has been shown yet. Closed also detaches this handler, so later status changes are not
    /// observed. If Blocked was reported first, a later Closed neither toasts nor detaches.
    /// </summary>
    void StatusChangedHandler()
    {
        StateHasChanged();
        if (jSPrintManager.Status == JSPMWSStatus.Open) // Connection established and working fine.
        {
            toastService!.ShowSuccess(DictionaryService.ChosenDictionary.GetValueOrDefault("The Print Manager has been successfully established and connected"));
            IsFirstRender = false;
            jSPrintManager.TryGetPrinters();
        }
        else if (jSPrintManager.Status == JSPMWSStatus.Blocked && !isToastShown)
        {
            isToastShown = true;
            toastService!.ShowWarning(DictionaryService.ChosenDictionary.GetValueOrDefault("The Point of Sale is blocked by the Print Manager"));
        }
        else if (jSPrintManager.Status == JSPMWSStatus.Closed && !isToastShown)
        {
            toastService!.ShowError(DictionaryService.ChosenDictionary.GetValueOrDefault("Print Manager is not found. Contact IT Support"));
            isToastShown = true;
            jSPrintManager.OnStatusChanged -= StatusChangedHandler;
        }
    }
    /// <summary>
    /// Same connectivity rule as initialization. It is async void because it is attached to the
    /// OnConnect event.
    /// </summary>
    public async void Refresh()
    {
        bool isConnected = _SignalrConnectionHelper.IsConnected();

        if (isConnected)
        {
            isConnected = await _HelperMethods.IsConnectedToInternetAsync();
        }

        IsConnected = isConnected;
        StateHasChanged();
    }

    public void Dispose()
    {
        timer?.Dispose();
        _ConnectivityHelper.OnConnect -= Refresh;
    }

    /// <summary>
    /// Starts the user session, then opens PosPageMin when the ShowProductsInfoInBillingPage policy
    /// is active and PosPage otherwise. A failure is logged and shown through SetError without
    /// navigating.
    /// </summary>
    public async Task StartASession()
    {
        try
        {
            await posShiftService!.StartUserSession();
            if (posProfile.PosProfilePolicies.Any())
            {
                if (posProfile.PosProfilePolicies.Any(policy => policy.PolicyId == Policies.ShowProductsInfoInBillingPage && policy.IsActive))
                {
                    NavManager!.NavigateTo("PosPageMin", false);

                    return;
                }
            }

            NavManager!.NavigateTo("PosPage", false);
        }
        catch (Exception ex)
        {
            Console.WriteLine("---------------------------------");
            Console.WriteLine("Error Starting Session");
            Console.WriteLine("---------------------------------");
            Console.WriteLine(ex.Message);
            Console.WriteLine("---------------------------------");
            Console.WriteLine(ex.InnerException);
            Console.WriteLine("---------------------------------");
            Console.WriteLine("Error Starting Session");
            Console.WriteLine("---------------------------------");
            SetError(ex.Message);
        }
    }

    /// <summary>
    /// Re-reads the machine name. Returns are allowed only if the
    /// AllowAccesstoReturnsForUnlistedDevices policy is active or a customer service device name
    /// matches case-insensitively; for example, stored "till-02" matches "TILL-02". A null machine
    /// name matches no device. When blocked, no session is started.
    /// </summary>
    public async Task StartAReplacementSession()
    {
        DeviceInfo = await localStorageService.GetItemAsync<string>("Machine");

        string? deviceInfoUpper = DeviceInfo?.ToUpperInvariant();
        if (posProfile.PosProfilePolicies.FirstOrDefault(policy => policy.PolicyId == Policies.AllowAccesstoReturnsForUnlistedDevices && policy.IsActive) == null &&
            !posProfile.CustomerServiceDevices.Any(device => device.DeviceName.ToUpperInvariant() == deviceInfoUpper))
        {
            AlertMessage = DictionaryService.ChosenDictionary.GetValueOrDefault("The device is not authorized to access returns. Please contact IT Support for assistance.");
            ShowAlertDialogBox = true;
            return;
        }

        try
        {
            await posShiftService!.StartUserSession();
            NavManager!.NavigateTo("ReplacementPage", false);
        }
        catch (Exception ex)
        {
            SetError(ex.Message);
        }
    }

    /// <summary>
    /// Pro forma requires IsOnline to be true; offline it only shows an alert, with no session
    /// started.
    /// </summary>
    public async Task StartAProFormaSession()
    {
        if (await _ConnectivityHelper.IsOnline())
        {
            try
            {
                await posShiftService!.StartUserSession();
                NavManager!.NavigateTo("ProFormaPage", false);
            }
            catch (Exception ex)
            {
                SetError(ex.Message);
            }
        }
        else
        {
            ShowAlertDialogBox = true;
            AlertMessage = DictionaryService.ChosenDictionary.GetValueOrDefault("The Creation of Proforma Invoice is Not Feasible in Offline Mode.");
        }
    }
    public void passwordChangeDialog()
    {
        ShowPasswordChangeDialog = true;
    }

    public void ShowPOSOptions()
    {
        ShowOptions = !ShowOptions;
    }

    public void ShowCalculatorEvent()
    {
        ShowOptions = false;
        ShowCalculator = !ShowCalculator;
    }

    public void ShowPriceCheckEvent()
    {
        ShowOptions = false;
        ShowPriceCheck = !ShowPriceCheck;
    }

    /// <summary>
    /// When a username and password are both supplied, they must hold the "Open Drawer" claim.
    /// Otherwise the thrown "Not Authorized" text reaches SetError. With no credentials, no check
    /// is made. Printer settings are loaded on demand, and a failed drawer command opens the
    /// printer dialog.
    /// </summary>
    public async Task OpenPOSDrawer(userAuth? userAuth = null)
    {
        try
        {
            if (userAuth != null && !string.IsNullOrEmpty(userAuth.Username) && !string.IsNullOrEmpty(userAuth.Password))
            {
                CheckPermView checkPerm = new()
                {
                    Id = userAuth.Username,
                    Password = userAuth.Password,
                    Claim = "Open Drawer"
                };

                bool checkPermResult = await PosPermissionService.CheckPerm(checkPerm);

                if (!checkPermResult)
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

    public void HandleLanguageChange()
    {
        DictionaryService.ChangeLanguage();
    }

    /// <summary>
    /// Sets the flag before the message so the setter cannot wipe it, then plays the beep through
    /// JS.
    /// </summary>
    public void SetError(string message)
    {
        ShowAlertDialogBox = true;
        AlertMessage = message;
        jSRuntime.InvokeVoidAsync("beep");
    }

    /// <summary>
    /// Offline, this refuses and alerts; online, it only opens the confirmation dialog.
    /// </summary>
    public async Task HandlePrintClicked(userAuth? userAuth = null)
    {
        if (!await _ConnectivityHelper.IsOnline())
        {
            AlertMessage = DictionaryService.ChosenDictionary.GetValueOrDefault("Cannot End Shift while Offline, please retry after connecting to the Internet");
            ShowAlertDialogBox = true;
            jSRuntime.InvokeVoidAsync("beep");
        }
        else
        {
            ShowConfirmationDialogBox = true;
        }
    }

    /// <summary>
    /// Sends a raw command string to the configured printer through the print manager. True means
    /// the job was handed over without an exception, not that the drawer opened. Any exception,
    /// including missing printer settings, returns false.
    /// </summary>
    public bool OpenDrawer()
    {
        try
        {
            PrinterView Printer = PrintingService!.PrinterSettings;

            ClientPrintJob cpj = new();
            cpj.ClientPrinter = new InstalledPrinter { PrinterName = Printer.PrinterName };
            string ESC = "\u001B" + "p" + "0" + (char)25 + (char)250;
            cpj.PrinterCommands = ESC;
            jSPrintManager!.SendClientPrintJob(cpj);
            return true;
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Starts the one-second logout countdown and shows the logout dialog.
    /// </summary>
    public void OnDialogClose()
    {
        timer = new(1000);
        timer.Elapsed += TimerElapsed;
        ShowLogoutDialogBox = true;
        timer.Start();
    }

    /// <summary>
    /// Runs off the renderer's context, so UI updates go through InvokeAsync. With countdown at 3,
    /// the ticks show 2, then 1, then "Redirecting...". On that third tick the timer stops and
    /// HandleLogout runs, about three seconds after the start.
    /// </summary>
    private async void TimerElapsed(object? sender, System.Timers.ElapsedEventArgs e)
    {
        ShowLogoutDialogBox = true;
        countdown--;
        if (countdown > 0)
        {
            message = $"{DictionaryService.ChosenDictionary.GetValueOrDefault("Logging Out The Cashier In")} {countdown} {DictionaryService.ChosenDictionary.GetValueOrDefault("Second(s)")}...";
            InvokeAsync(StateHasChanged);
        }
        else
        {
            message = DictionaryService.ChosenDictionary.GetValueOrDefault("Redirecting...");
            timer.Stop();
            InvokeAsync(StateHasChanged);
            await HandleLogout();
        }
    }

    /// <summary>
    /// The shift-ending call is chosen by the flags, then the logout ping, logout and disconnect
    /// run in that order. Any failure only shows an error toast: the success toast and the redirect
    /// to /Login still follow.
    /// </summary>
    public async Task HandleLogout()
    {
        try
        {
            if (EndShiftWithStatus3)
            {
                await posShiftService!.EndUserShiftFromTheErp();
            }
            else if (EndShiftWithStatus4)
            {
                await posUserShiftService.ReconcilUserSesion();
            }
            await _SignalrConnectionHelper.LogoutPing();
            await _LogoutService.Logout();
            await _SignalrConnectionHelper.DisconnectConnection();
        }
        catch (Exception e)
        {
            toastService!.ShowError(e.Message);
        }

        toastService!.ShowSuccess(DictionaryService.ChosenDictionary.GetValueOrDefault("Logout Successful!"));
        navigationManager!.NavigateTo("/Login", false);
    }

    /// <summary>
    /// Switches from the confirmation/reconcile prompts to the reconciliation table.
    /// </summary>
    public void PerformUserFundsReconciliation()
    {
        ShowConfirmationDialogBox = false;
        ShowReconcilDialogBox = false;
        ReconciliationTableDialogBox = true;
    }

    /// <summary>
    /// Defers reconciliation: Status4 makes HandleLogout call ReconcilUserSesion when the countdown
    /// ends.
    /// </summary>
    public void PerformUserFundsReconciliationLater()
    {
        EndShiftWithStatus4 = true;
        ShowConfirmationDialogBox = false;
        ShowReconcilDialogBox = false;
        ReconciliationTableDialogBox = false;

        OnDialogClose();
    }

    #region CashierLogout

    /// <summary>
    /// Clears both flags, then refuses to end the shift while a recent invoice or pro forma exists;
    /// a failed lookup counts as none. With cash handover required, optional handover opens the
    /// reconcile prompt; otherwise the shift is ended and refreshed from the ERP before the
    /// reconciliation table shows. Without that policy, it marks Status3 and goes to the X report.
    /// </summary>
    public async Task EndSession()
    {
        try
        {
            ShowConfirmationDialogBox = false;
            EndShiftWithStatus3 = false;
            EndShiftWithStatus4 = false;

            InvoiceHeaderViewModel? lastResponse = null;

            try
            {
                lastResponse = await PosInvoiceService.GetRecentInvoice();
                lastResponse ??= await PosInvoiceService.GetRecentPerformaInvoice();
            }
            catch
            {
                // ignored
            }

            if (lastResponse != null)
            {
                ShowSpinnerDialogBox = false;
                throw new Exception("User has a pending invoice");
            }

            if (posProfile != null && posProfile.PosProfilePolicies.Any(policy => policy.PolicyId == Policies.UserCashHandoverBeforeClosingUserShift && policy.IsActive))
            {
                EndShiftWithStatus3 = false;
                if (posProfile != null && posProfile.PosProfilePolicies.Any(policy => policy.PolicyId == Policies.PosCashHandoverIsOptional && policy.IsActive))
                {
                    ShowReconcilDialogBox = true;
                }
                else
                {
                    await posUserShiftService.EndUserShift(true);
                    await posUserShiftService.UpdateUserShiftFromTheErp();
                    ReconciliationTableDialogBox = true;
                }
            }
            else
            {
                ShowConfirmationDialogBox = false;
                ShowSpinnerDialogBox = true;
                EndShiftWithStatus3 = true;
                await PrintxReport();
            }
        }
        catch (Exception ex)
        {
            ShowConfirmationDialogBox = false;
            ShowReconcilDialogBox = false;
            ShowSpinnerDialogBox = false;
            ShowAlertDialogBox = true;
            // The exception message is used as the dictionary key for the displayed text.
            AlertMessage = DictionaryService.ChosenDictionary.GetValueOrDefault(ex.Message);
            IsFirstRender = false;
        }
    }

    /// <summary>
    /// With the "get X reports" permission, shows the report PDF. Marking the shift closed means
    /// that dismissing the PDF starts the logout countdown. Without the permission, the countdown
    /// starts at once.
    /// </summary>
    public async Task PrintxReport()
    {
        if (Perms.ContainsKey("get X reports"))
        {
            Base64 = await posUserShiftService.GenerateXReportFromERP();
            ShowSpinnerDialogBox = false;
            ShowPDFDialog = true;
            UserShiftIsClosed = true;
        }
        else
        {
            UserShiftIsClosed = true;
            OnDialogClose();
        }
    }

    /// <summary>
    /// After reconciliation, Status3 makes HandleLogout end the shift through the ERP once the X
    /// report flow finishes.
    /// </summary>
    public async Task CloseUserShiftAfterFundsReconciliation(ShiftUserBaseView SelectedRowForFundsReconciliation)
    {
        ShowReconcilDialogBox = false;
        ReconciliationTableDialogBox = false;
        EndShiftWithStatus3 = true;
        EndShiftWithStatus4 = false;

        await PrintxReport();
    }

    #endregion

    #region Properties
    /// <summary>
    /// Permission keys from GetUserPermissions; only key presence is checked, as with "get X
    /// reports".
    /// </summary>
    private Dictionary<string, string> Perms { get; set; } = new();
    public CompanyView CompanyInfo { get; set; } = new();
    public ShiftUserView CashierInfo { get; set; } = new();
    /// <summary>
    /// Static, so the loaded profile is shared by all Home instances and outlives this component.
    /// </summary>
    public static PosProfileView posProfile { get; set; } = new();
    public string AlertMessage { get; set; } = string.Empty;
    #endregion
}
