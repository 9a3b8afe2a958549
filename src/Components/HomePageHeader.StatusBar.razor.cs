/*
 * Draws the home page's header strip with the device name, shift date, a lock state, the clerk's
 * name, the location, a live clock and a connection indicator, each label translated through the
 * chosen dictionary. On initialization it loads cashier info, the user's claims and the machine,
 * then reads the internet and server status. Nothing but the sync component is drawn until all of
 * that has succeeded. A connectivity event reruns the status checks, passes the combined result to
 * the embedded OfflineSync component and redraws. Dispose removes the subscription made at start.
 */
using Blazored.SessionStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using PointOfSale.Client.Helpers;
using PointOfSale.Client.Services;
using PointOfSale.ViewModels;
using System.Globalization;
using System.Security.Claims;

namespace PointOfSale.Client.Components;

public partial class HomePageHeader : ComponentBase, IDisposable
{
    /// <summary>
    /// Added as a valueless attribute to every element, and written into the raw markup strings
    /// too, so the component's scoped stylesheet rules match them.
    /// </summary>
    private const string CssScope = "b-lu5fq1yo99";

    [Inject] public ISessionStorageService sessionStorageService { get; set; } = default!;

    [Inject] public DictionaryService DictionaryService { get; set; } = default!;
    [Inject] public NavigationManager navigationManager { get; set; } = default!;

    [Inject] public HelperMethods _HelperMethods { get; set; } = default!;
    [Inject] public SignalrConnectionHelper _SignalrConnectionHelper { get; set; } = default!;
    [Inject] public ConnectivityHelper _ConnectivityHelper { get; set; } = default!;

    [Parameter] public bool lang { get; set; }

    /// <summary>
    /// IsConnectedToInternet covers network reachability and IsConnected the link reported by the
    /// SignalR helper. Together they choose one of three indicator states at the end of
    /// BuildRenderTree.
    /// </summary>
    public bool IsConnectedToInternet { get; set; } = true;
    public bool IsConnected { get; set; } = true;
    public IEnumerable<Claim> Claims { get; set; } = Enumerable.Empty<Claim>();
    public ShiftUserView CashierInfo { get; set; } = new();
    /// <summary>
    /// Stays false until initialization completes, which keeps the header from drawing with empty
    /// claims.
    /// </summary>
    public bool IsRender { get; set; }
    /// <summary>
    /// Placeholder instance only; the reference capture in BuildRenderTree replaces it with the
    /// rendered OfflineSync.
    /// </summary>
    public OfflineSync OfflineSyncComponent { get; set; } = new OfflineSync();

    /// <summary>
    /// The steps run in order. Any exception sends the user to the login page without a forced
    /// reload. IsRender then stays false, and if the failure came before the subscription, Refresh
    /// is never hooked up.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        try
        {
            CashierInfo = await _HelperMethods.GetCashierInfo();
            Claims = await _HelperMethods.GetUserClaimsAsync();
            await LoadMachineAsync();

            IsConnectedToInternet = await _HelperMethods.IsConnectedToInternetAsync();
            IsConnected = _SignalrConnectionHelper.IsConnected();

            // Subscribed only after the first status reads succeed. Dispose removes this handler,
            // and removing one that was never added does nothing.
            _ConnectivityHelper.OnConnect += Refresh;

            IsRender = true;
        }
        catch (Exception)
        {
            navigationManager.NavigateTo("/Login", false, false);
        }
    }

    /// <summary>
    /// Async void because it is an event handler. The sync check gets true only when both the
    /// internet and the server are reachable; with the internet up and the server down, it gets
    /// false. StateHasChanged is needed because the event arrives from outside the component's own
    /// render cycle.
    /// </summary>
    public async void Refresh()
    {
        IsConnectedToInternet = await _HelperMethods.IsConnectedToInternetAsync();
        IsConnected = _SignalrConnectionHelper.IsConnected();

        Console.WriteLine($"Refresh in HOME PAGE is Triggered : Connection Status {IsConnectedToInternet}");
        Console.WriteLine($"Refresh in HOME PAGE is Triggered : Server Status {IsConnected}");


        await OfflineSyncComponent.CheckSyncStatus(IsConnectedToInternet && IsConnected, false);
        StateHasChanged();
    }

    public void Dispose()
    {
        _ConnectivityHelper.OnConnect -= Refresh;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // When IsRender is false, only the OfflineSync component at the end is emitted.
        if (IsRender)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex align-items-center justify-content-between header");
            builder.AddAttribute(2, "style", "height:100%;");
            builder.AddAttribute(3, CssScope);

            // Machine
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "header-info");
            builder.AddAttribute(6, CssScope);
            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", "title");
            builder.AddAttribute(9, CssScope);
            builder.AddContent(10, DictionaryExtension.GetValueOrDefault(DictionaryService.ChosenDictionary, "POS"));
            builder.CloseElement();
            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "class", "info");
            builder.AddAttribute(14, CssScope);
            // Without a machine claim the device name stored on this machine is shown.
            builder.AddContent(15, Claims.FirstOrDefault(c => c.Type.Equals("machine"))?.Value ?? machine);
            builder.CloseElement();
            builder.CloseElement();

            // Shift date
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "header-info NoDisplay");
            builder.AddAttribute(19, CssScope);
            builder.OpenElement(20, "span");
            builder.AddAttribute(21, "class", "title");
            builder.AddAttribute(22, CssScope);
            builder.AddContent(23, DictionaryExtension.GetValueOrDefault(DictionaryService.ChosenDictionary, "Shift Date"));
            builder.CloseElement();
            // The formats are tried in order, so a value with a two-digit day and month is read
            // day first, while single-digit parts are read month first. If the claim is missing or
            // no format matches, TryParseExact leaves shiftDate at DateTime's default value, and
            // the header shows that instead of failing.
            DateTime.TryParseExact(Claims.FirstOrDefault(c => c.Type.Equals("date"))?.Value,
                new[] { "dd/MM/yyyy", "M/d/yyyy", "MM/dd/yyyy" },
                CultureInfo.InvariantCulture, DateTimeStyles.None, out var shiftDate);
            builder.OpenElement(24, "span");
            builder.AddAttribute(25, "class", "info");
            builder.AddAttribute(26, CssScope);
            // The day name follows the current culture, and the pattern fixes the day, month, year
            // order.
            builder.AddContent(27, shiftDate.ToString("ddd, dd/MM/yyyy"));
            builder.CloseElement();
            builder.CloseElement();

            // State
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "header-info");
            builder.AddAttribute(31, CssScope);
            builder.OpenElement(32, "span");
            builder.AddAttribute(33, "class", "title");
            builder.AddAttribute(34, CssScope);
            builder.AddContent(35, DictionaryExtension.GetValueOrDefault(DictionaryService.ChosenDictionary, "State"));
            builder.CloseElement();
            builder.OpenElement(37, "span");
            builder.AddAttribute(38, "class", "info");
            builder.AddAttribute(39, CssScope);
            // The state cell shows the Locked label and the lock icon on every render; no field
            // changes it.
            builder.AddContent(40, DictionaryExtension.GetValueOrDefault(DictionaryService.ChosenDictionary, "Locked"));
            builder.AddMarkupContent(41, " <i class=\"fa-solid fa-lock\" " + CssScope + "></i>");
            builder.CloseElement();
            builder.CloseElement();

            // Clerk
            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "header-info");
            builder.AddAttribute(45, CssScope);
            builder.OpenElement(46, "span");
            builder.AddAttribute(47, "class", "title");
            builder.AddAttribute(48, CssScope);
            builder.AddContent(49, DictionaryExtension.GetValueOrDefault(DictionaryService.ChosenDictionary, "Clerk"));
            builder.CloseElement();
            builder.OpenElement(51, "span");
            builder.AddAttribute(52, "class", "info");
            builder.AddAttribute(53, CssScope);
            // With no unique_name claim the value is null, and the cell is left empty.
            builder.AddContent(54, Claims.FirstOrDefault(c => c.Type.Equals("unique_name"))?.Value);
            builder.CloseElement();
            builder.CloseElement();

            // Location
            if (CashierInfo != null && !string.IsNullOrEmpty(CashierInfo.LocationName))
            {
                // Reached only when cashier info exists and has a location name; otherwise the
                // whole cell is left out.
                builder.OpenElement(55, "div");
                builder.AddAttribute(56, "class", "header-info");
                builder.AddAttribute(57, CssScope);
                builder.OpenElement(58, "span");
                builder.AddAttribute(59, "class", "title");
                builder.AddAttribute(60, CssScope);
                builder.AddContent(61, DictionaryExtension.GetValueOrDefault(DictionaryService.ChosenDictionary, "Location"));
                builder.CloseElement();
                builder.OpenElement(63, "span");
                builder.AddAttribute(64, "class", "info");
                builder.AddAttribute(65, CssScope);
                builder.AddContent(66, CashierInfo.LocationName);
                builder.CloseElement();
                builder.CloseElement();
            }

            // Time
            builder.OpenElement(67, "div");
            builder.AddAttribute(68, "class", "header-info");
            builder.AddAttribute(69, CssScope);
            builder.OpenElement(70, "span");
            builder.AddAttribute(71, "class", "title");
            builder.AddAttribute(72, CssScope);
            builder.AddContent(73, DictionaryExtension.GetValueOrDefault(DictionaryService.ChosenDictionary, "Time"));
            builder.CloseElement();
            builder.OpenElement(75, "span");
            builder.AddAttribute(76, "class", "info");
            builder.AddAttribute(77, CssScope);
            builder.OpenComponent<Clock>(78);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            // Connection status
            if (!IsConnectedToInternet)
            {
                // No internet takes priority over the server status. The cell shows a blinking red
                // wifi icon and Disconnected whatever IsConnected says. This branch uses its own
                // sequence numbers, so the diff replaces the cell when the state switches.
                builder.OpenElement(79, "div");
                builder.AddAttribute(80, "class", "header-info blink_text");
                builder.AddAttribute(81, CssScope);
                builder.AddMarkupContent(82, "<span class=\"title\" " + CssScope + "><i class=\"fa-solid fa-wifi\" style=\"color: red\" " + CssScope + "></i></span>");
                builder.OpenElement(83, "span");
                builder.AddAttribute(84, "class", "info");
                builder.AddAttribute(85, "style", "color: red");
                builder.AddAttribute(86, CssScope);
                builder.AddContent(87, DictionaryExtension.GetValueOrDefault(DictionaryService.ChosenDictionary, "Disconnected"));
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // With the internet up, the desktop icon and text are green and read Connected
                // while the server link is up. They turn red, blink and read Disconnected when it
                // is down.
                builder.OpenElement(88, "div");
                builder.AddAttribute(89, "class", "header-info  " + (IsConnected ? "" : "blink_text"));
                builder.AddAttribute(90, CssScope);
                builder.OpenElement(91, "span");
                builder.AddAttribute(92, "class", "title");
                builder.AddAttribute(93, CssScope);
                builder.OpenElement(94, "i");
                builder.AddAttribute(95, "class", "fa-solid fa-desktop");
                builder.AddAttribute(96, "style", "color: " + (IsConnected ? "green" : "red") + ";");
                builder.AddAttribute(97, CssScope);
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(99, "span");
                builder.AddAttribute(100, "class", "info");
                builder.AddAttribute(101, "style", "color: " + (IsConnected ? "green;" : "red;"));
                builder.AddAttribute(102, CssScope);
                builder.AddContent(103, IsConnected
                    ? DictionaryExtension.GetValueOrDefault(DictionaryService.ChosenDictionary, "Connected")
                    : DictionaryExtension.GetValueOrDefault(DictionaryService.ChosenDictionary, "Disconnected"));
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        // Emitted outside the IsRender check, so the sync component exists and its reference is
        // captured even while the header is hidden or after a failed initialization.
        builder.OpenComponent<OfflineSync>(104);
        builder.AddComponentReferenceCapture(105, value => OfflineSyncComponent = (OfflineSync)value);
        builder.CloseComponent();
    }
}
