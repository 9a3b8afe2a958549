/*
 * Detects when the cached web app is older than the version the server reports and offers to clear
 * browser storage and reload. On initialization it fetches the server version only when online,
 * then reads the version saved in local storage, seeding it on first use. Each time parameters are
 * set with TriggerValidation true, the two versions are compared, and a mismatch opens a
 * confirmation dialog. Confirming runs ClearStorage, which shows a spinner, removes session
 * storage, chosen local storage keys, invoice templates and fonts and matching caches, writes the
 * server version back and reloads the page. Blazor finishes OnInitializedAsync before the first
 * OnParametersSetAsync, so the first check sees both loaded versions.
 */
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using PointOfSale.Client.Components;
using PointOfSale.Client.Helpers;
using PointOfSale.Client.Services;
using Syncfusion.Blazor.Popups;

namespace PointOfSale.Client.Components;

public class VersionControl : ComponentBase
{
    [Inject]
    public DictionaryService DictionaryService { get; set; }

    [Inject]
    public LocalHttpClientHelper HttpClient { get; set; }

    [Inject]
    public ILocalStorageService localStorageService { get; set; }

    [Inject]
    public IJSRuntime JSRuntime { get; set; }

    [Inject]
    public NavigationManager NavigationManager { get; set; }

    [Inject]
    public HelperMethods _HelperMethods { get; set; }

    [Parameter]
    public bool TriggerValidation { get; set; }


    /// <summary>
    /// Version reported by the server; stays empty when offline or when the request fails, which
    /// turns validation off.
    /// </summary>
    public string CurrentPosVersion { get; set; } = string.Empty;

    public string ClientPosVersion { get; set; } = string.Empty;

    /// <summary>
    /// Local storage key under which the version of the cached app is kept.
    /// </summary>
    public string ClientPosVersionKey { get; set; } = "ClientPosVersion";

    public bool CheckPosVersions { get; set; }

    public bool ShowSpinnerDialogBox { get; set; }

    public bool ShowConfirmationDialog { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SfDialog>(0);
        builder.AddAttribute(1, "IsModal", true);
        builder.AddAttribute(2, "Width", "570px");
        builder.AddAttribute(3, "ShowCloseIcon", true);
        builder.AddAttribute(4, "EnableRtl", !DictionaryService.IsEnglish);
        builder.AddAttribute(5, "Visible", ShowConfirmationDialog);
        // Keeps ShowConfirmationDialog in step when the dialog closes itself, for example through
        // its close icon.
        builder.AddAttribute(6, "VisibleChanged", EventCallback.Factory.Create<bool>(this, (bool value) => { ShowConfirmationDialog = value; }));
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(dialogBuilder =>
        {
            dialogBuilder.OpenComponent<DialogTemplates>(8);
            dialogBuilder.AddAttribute(9, "Header", (RenderFragment)(headerBuilder =>
            {
                headerBuilder.AddContent(10, DictionaryExtension.GetValueOrDefault(DictionaryService.ChosenDictionary, "Warning"));
            }));
            dialogBuilder.AddAttribute(11, "Content", (RenderFragment)(contentBuilder =>
            {
                contentBuilder.OpenComponent<WarningAlert>(12);
                contentBuilder.AddAttribute(13, "Message", DictionaryExtension.GetValueOrDefault(DictionaryService.ChosenDictionary, "The current cached application is not up-to-date. We strongly encourage you to verify and confirm the update process."));
                contentBuilder.CloseComponent();
            }));
            dialogBuilder.CloseComponent();
            dialogBuilder.AddMarkupContent(14, "\n     ");

            dialogBuilder.OpenComponent<DialogButtons>(15);
            dialogBuilder.AddAttribute(16, "ChildContent", (RenderFragment)(buttonsBuilder =>
            {
                buttonsBuilder.OpenElement(17, "div");
                buttonsBuilder.AddAttribute(18, "class", "display-property");

                buttonsBuilder.OpenComponent<DialogButton>(19);
                buttonsBuilder.AddAttribute(20, "IsPrimary", false);
                buttonsBuilder.AddAttribute(21, "CssClass", "white-button");
                buttonsBuilder.AddAttribute(22, "IconCss", "fa-solid fa-times");
                buttonsBuilder.AddAttribute(23, "Content", DictionaryExtension.GetValueOrDefault(DictionaryService.ChosenDictionary, "Cancel"));
                // Cancel only hides the dialog; the stored version is unchanged, so the next
                // validation that finds the mismatch opens it again.
                buttonsBuilder.AddAttribute(24, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ShowConfirmationDialog = false; }));
                buttonsBuilder.CloseComponent();
                buttonsBuilder.AddMarkupContent(25, "\n             ");

                buttonsBuilder.OpenComponent<DialogButton>(26);
                buttonsBuilder.AddAttribute(27, "IsPrimary", true);
                buttonsBuilder.AddAttribute(28, "CssClass", "default-button");
                buttonsBuilder.AddAttribute(29, "IconCss", "fa-solid fa-check fa-solid-white");
                buttonsBuilder.AddAttribute(30, "Content", DictionaryExtension.GetValueOrDefault(DictionaryService.ChosenDictionary, "Confirm"));
                buttonsBuilder.AddAttribute(31, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearStorage));
                buttonsBuilder.CloseComponent();

                buttonsBuilder.CloseElement();
            }));
            dialogBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(32, "\n\n ");

        // The spinner dialog is shown by ClearStorage while it removes data and before the page
        // reloads.
        builder.OpenComponent<PosSpinnerDialogBox>(33);
        builder.AddAttribute(34, "Message", DictionaryExtension.GetValueOrDefault(DictionaryService.ChosenDictionary, "Upgrade in Progress"));
        builder.AddAttribute(35, "ShowSpinner", ShowSpinnerDialogBox);
        builder.AddAttribute(36, "ShowSpinnerChanged", EventCallback.Factory.Create<bool>(this, (bool value) => { ShowSpinnerDialogBox = value; }));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        try
        {
            // Inner catch only logs fetch failures, and the outer finally makes the stored version
            // load whether the fetch succeeds, fails or is skipped offline.
            try
            {
                if (await _HelperMethods.IsConnectedToInternetAsync())
                {
                    var response = await HttpClient.Get<object>("/PosVersion");
                    // The response is typed as object, so the version is taken as its string form.
                    CurrentPosVersion = response.ToString() ?? string.Empty;
                }
            }
            catch (Exception e) { Console.WriteLine(e.Message); }
        }
        finally { await GetClientPosVersion(); }
    }

    protected override async Task OnParametersSetAsync()
    {
        // Runs on every parameter update while the flag is true, so the dialog can reopen after a
        // cancel.
        if (TriggerValidation) { ValidatePosVersions(); }
    }

    private async Task GetClientPosVersion()
    {
        var clientPosVersionKeyExists = await localStorageService.ContainKeyAsync(ClientPosVersionKey);

        // On first use the client version is taken from the server version and saved, so a fresh
        // install never sees a mismatch; if that first visit was offline an empty string is saved,
        // and a later online visit with "2.1" opens the dialog.
        ClientPosVersion = clientPosVersionKeyExists ? await localStorageService.GetItemAsync<string>(ClientPosVersionKey) : CurrentPosVersion ?? "";

        if (!clientPosVersionKeyExists) { await localStorageService.SetItemAsync(ClientPosVersionKey, CurrentPosVersion); }
    }

    private void ValidatePosVersions()
    {
        // The comparison ignores case and surrounding spaces, so " 2.1a" and "2.1A" count as
        // equal; an empty server version skips the check altogether.
        if (string.IsNullOrEmpty(CurrentPosVersion) || ClientPosVersion.Trim().ToUpper() == CurrentPosVersion.Trim().ToUpper()) return;
        ShowConfirmationDialog = true;
    }

    private async Task ClearStorage()
    {
        try
        {
            // The confirmation is hidden and the spinner shown before any storage work starts.
            ShowConfirmationDialog = false;
            ShowSpinnerDialogBox = true;

            await JSRuntime.InvokeVoidAsync("sessionStorage.clear");

            await _HelperMethods.RemoveInvoiceTemplatesAndFonts();

            // local storage
            await JSRuntime.InvokeVoidAsync("localStorage.removeItem", "PaymentSidebarIsOpen");
            // Only these named keys are removed; other local storage entries are left in place.
            await JSRuntime.InvokeVoidAsync("localStorage.removeItem", "NumPadIsOpen");
            await JSRuntime.InvokeVoidAsync("localStorage.removeItem", "debug");
            await JSRuntime.InvokeVoidAsync("localStorage.removeItem", "CreditNoteBarcode");
            await JSRuntime.InvokeVoidAsync("localStorage.removeItem", "token");

            // Cache Storage is touched only when the browser exposes a service worker container.
            var hasServiceWorker = await JSRuntime.InvokeAsync<bool>("eval", "navigator.serviceWorker != null");

            if (hasServiceWorker)
            {
                // Clear cache names that contain 'SqliteWasmHelper' or 'offline-cache'
                var cacheNames = await JSRuntime.InvokeAsync<string[]>("caches.keys");
                if (cacheNames.Length != 0)
                {
                    // Only caches whose names contain either substring are deleted; any other
                    // cache is kept.
                    cacheNames = cacheNames.Where(v => v.Contains("SqliteWasmHelper") || v.Contains("offline-cache")).ToArray();

                    foreach (var cacheName in cacheNames) { await JSRuntime.InvokeVoidAsync("caches.delete", cacheName); }

                    Console.WriteLine("Cache cleared successfully.");
                }
            }

            // Saving the server version before the reload makes the versions match afterwards, so
            // the dialog does not come back.
            await JSRuntime.InvokeVoidAsync("localStorage.setItem", ClientPosVersionKey, CurrentPosVersion);
            await JSRuntime.InvokeVoidAsync("location.reload", true);

        }
        catch (Exception e)
        {
            // A failure stops the remaining steps, including the reload, and is only written to
            // the console.
            Console.WriteLine("Error clearing storage: " + e.Message);
        }
    }
}
