/*
 * Prompts the user to upload offline data and sign in again once back online. On init it checks
 * internet and SignalR connectivity with the stored sync logs: offline, it makes sure at least one
 * unsynced log exists; online with any unsynced log, it beeps through JS and opens the modal. The
 * SYNC button uploads through SyncController, switches the dialog to login mode and opens the lock
 * button's auth dialog; a successful sign-in there runs ReLogin, which refreshes local data, may
 * restart the shift session and raises SyncComplete. Sign Out takes the logout path instead, and
 * OnConnect events run Refresh until Dispose unsubscribes.
 */
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using PointOfSale.Client.Auth;
using PointOfSale.Client.Helpers;
using PointOfSale.Client.Services;
using PointOfSale.Shared.ViewModels;
using Syncfusion.Blazor.Popups;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace PointOfSale.Client.Components
{
    public class OfflineSync : ComponentBase, IDisposable
    {
        [Inject]
        public SyncController _SyncController { get; set; } = default!;
        [Inject]
        public DictionaryService DictionaryService { get; set; } = default!;
        [Inject]
        public HelperMethods _HelperMethods { get; set; } = default!;
        [Inject]
        public IToastService _toastService { get; set; } = default!;
        [Inject]
        public LogoutService _LogoutService { get; set; } = default!;
        [Inject]
        public NavigationManager navigationManager { get; set; } = default!;
        [Inject]
        public PosUserShiftService posShiftService { get; set; } = default!;
        [Inject]
        public SignalrConnectionHelper _SignalrConnectionHelper { get; set; } = default!;
        [Inject]
        public ConnectivityHelper _ConnectivityHelper { get; set; } = default!;
        [Inject]
        public AuthService _authService { get; set; } = default!;
        [Inject]
        public IJSRuntime jSRuntime { get; set; }

        public bool ShowSyncDialog { get; set; }
        public bool ShowSpinnerDialogBox { get; set; }
        /// <summary>
        /// Copied from CheckSyncStatus's RestartSession argument on every call, whether or not the
        /// dialog opens, and read by ReLogin to decide whether a new user session is started.
        /// </summary>
        public bool RestartSessionAfterRelogin { get; set; } = false;
        /// <summary>
        /// Switches the dialog between its two modes: false shows the pending-data message with
        /// SYNC, true shows the re-login message with Login and Sign Out.
        /// </summary>
        public bool NeedToLogin { get; set; }
        [Parameter]
        public EventCallback SyncComplete { get; set; }

        /// <summary>
        /// Filled by the reference capture in BuildRenderTree, so it stays null until the dialog
        /// content has rendered once.
        /// </summary>
        public PosLockButton ReloginButton { get; set; } = default!;

        /// <summary>
        /// The sequence numbers are fixed per source position and Blazor's diffing matches frames
        /// by them, so each branch keeps its own numbers (14–15 vs 16–17, 22–27 vs 28–40) and an
        /// edit must not reuse another position's number.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SfDialog>(0);
            builder.AddAttribute(1, "IsModal", true);
            builder.AddAttribute(2, "Width", "400px");
            builder.AddAttribute(3, "EnableRtl", !DictionaryService.IsEnglish);
            builder.AddAttribute(4, "Visible", ShowSyncDialog);
            // Writes the dialog's own visibility changes back, so a close from inside SfDialog is
            // seen on the next render.
            builder.AddAttribute(5, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => ShowSyncDialog = value));
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(dialogBuilder =>
            {
                dialogBuilder.OpenComponent<DialogTemplates>(7);
                dialogBuilder.AddAttribute(8, "Content", (RenderFragment)(contentBuilder =>
                {
                    contentBuilder.OpenComponent<PosLockButton>(9);
                    // ReLogin takes no argument, so the userAuth value the lock button raises is
                    // not used here.
                    contentBuilder.AddAttribute(10, "OnClick", EventCallback.Factory.Create<userAuth>(this, ReLogin));
                    contentBuilder.AddAttribute(11, "DisableButton", true);
                    contentBuilder.AddAttribute(12, "ReloginOnly", true);
                    contentBuilder.AddAttribute(13, "ChildContent", (RenderFragment)(lockBuilder =>
                    {
                        if (!NeedToLogin)
                        {
                            lockBuilder.OpenElement(14, "h2");
                            lockBuilder.AddContent(15, DictionaryService.ChosenDictionary.GetValueOrDefault("There is Offline Data Waiting To be synced"));
                            lockBuilder.CloseElement();
                        }
                        else
                        {
                            lockBuilder.OpenElement(16, "h2");
                            lockBuilder.AddContent(17, DictionaryService.ChosenDictionary.GetValueOrDefault("Re-Login to continue Shift"));
                            lockBuilder.CloseElement();
                        }
                    }));
                    // Captures the lock button instance so SyncData, the Login button and Refresh
                    // can open or close its auth dialog.
                    contentBuilder.AddComponentReferenceCapture(18, value => ReloginButton = (PosLockButton)value);
                    contentBuilder.CloseComponent();
                }));
                dialogBuilder.CloseComponent();
                dialogBuilder.AddMarkupContent(19, "\n    ");
                dialogBuilder.OpenComponent<DialogButtons>(20);
                dialogBuilder.AddAttribute(21, "ChildContent", (RenderFragment)(buttonsBuilder =>
                {
                    if (!NeedToLogin)
                    {
                        buttonsBuilder.OpenComponent<DialogButton>(22);
                        buttonsBuilder.AddAttribute(23, "CssClass", "default-button");
                        buttonsBuilder.AddAttribute(24, "IconCss", "fa-solid fa-rotate fa-solid-white");
                        buttonsBuilder.AddAttribute(25, "IsPrimary", true);
                        buttonsBuilder.AddAttribute(26, "Content", DictionaryService.ChosenDictionary.GetValueOrDefault("SYNC"));
                        buttonsBuilder.AddAttribute(27, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SyncData));
                        buttonsBuilder.CloseComponent();
                    }
                    else
                    {
                        buttonsBuilder.OpenComponent<DialogButton>(28);
                        buttonsBuilder.AddAttribute(29, "CssClass", "default-button");
                        buttonsBuilder.AddAttribute(30, "IconCss", "fa-solid fa-rotate fa-solid-white");
                        buttonsBuilder.AddAttribute(31, "IsPrimary", true);
                        buttonsBuilder.AddAttribute(32, "Content", DictionaryService.ChosenDictionary.GetValueOrDefault("Login"));
                        // Lets the user reopen the auth dialog after dismissing the one SyncData
                        // opened.
                        buttonsBuilder.AddAttribute(33, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ReloginButton.OpenAuthDialog(); }));
                        buttonsBuilder.CloseComponent();
                        buttonsBuilder.AddMarkupContent(34, "\n            ");
                        buttonsBuilder.OpenComponent<DialogButton>(35);
                        buttonsBuilder.AddAttribute(36, "CssClass", "white-button");
                        buttonsBuilder.AddAttribute(37, "IconCss", "fa-solid fa-arrow-right-from-bracket");
                        buttonsBuilder.AddAttribute(38, "IsPrimary", true);
                        buttonsBuilder.AddAttribute(39, "Content", DictionaryService.ChosenDictionary.GetValueOrDefault("Sign Out"));
                        buttonsBuilder.AddAttribute(40, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleLogout));
                        buttonsBuilder.CloseComponent();
                    }
                }));
                dialogBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(41, "\n\n");
            // The spinner is a separate component outside the dialog, shown while SyncData uploads
            // and while ReLogin refreshes local data.
            builder.OpenComponent<PosSpinnerDialogBox>(42);
            builder.AddAttribute(43, "Message", DictionaryService.ChosenDictionary.GetValueOrDefault("Syncing Offline Data"));
            builder.AddAttribute(44, "ShowSpinner", ShowSpinnerDialogBox);
            builder.AddAttribute(45, "ShowSpinnerChanged", EventCallback.Factory.Create<bool>(this, value => ShowSpinnerDialogBox = value));
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            try
            {
                // Both checks must pass; with && the SignalR state is not read when the internet
                // check already returned false.
                bool IsConnected = await _HelperMethods.IsConnectedToInternetAsync() && _SignalrConnectionHelper.IsConnected();
                await CheckSyncStatus(IsConnected);
                // Subscription happens only after the first status check completes, so Refresh is
                // not run while that check is in progress.
                _ConnectivityHelper.OnConnect += Refresh;

            }
            catch (Exception e)
            {
                // If the check throws, initialization ends without subscribing to OnConnect;
                // removing that handler in Dispose is then a no-op.
                return;
            }
        }

        /// <summary>
        /// Offline, a sync log is added only when none is unsynced, so repeated offline checks do
        /// not stack entries: logs [synced, synced] gain one, logs [unsynced] stay as they are.
        /// Online, any unsynced log opens the dialog; online with all logs synced does nothing.
        /// </summary>
        public async Task CheckSyncStatus(bool IsConnected, bool RestartSession = false)
        {
            RestartSessionAfterRelogin = RestartSession;
            var Synclogs = await _HelperMethods.GetAllSyncLogs();
            if (!IsConnected)
            {
                if (!Synclogs.Any(l => !l.IsSynced))
                    await _HelperMethods.AddSyncLog();
            }
            else if (Synclogs.Any(l => !l.IsSynced))
            {
                // The beep is not awaited, so the dialog opens without waiting on the JS call.
                _ = jSRuntime.InvokeVoidAsync("beep");

                ShowSyncDialog = true;
                // Needed because this public method can be called outside a UI event, where Blazor
                // would not re-render on its own.
                this.StateHasChanged();
            }
        }

        /// <summary>
        /// This runs in order: upload, then switch to login mode, then open the auth dialog, where
        /// the user signs in again with their password; no stored password is read for this. A
        /// successful sign-in there comes back through the lock button's OnClick into ReLogin.
        /// </summary>
        public async Task SyncData()
        {
            try
            {
                ShowSpinnerDialogBox = true;
                await _SyncController.SyncOfflineData();
                // Set once the upload is done, so the dialog moves to the Login/Sign Out buttons
                // rather than SYNC.
                NeedToLogin = true;
                ShowSpinnerDialogBox = false;
                // Null-conditional because the lock button reference exists only after the dialog
                // content has rendered.
                ReloginButton?.OpenAuthDialog();
                Console.WriteLine("Syncing data: Successful");
            }
            catch (Exception e)
            {
                // On failure NeedToLogin stays false, so the dialog keeps its SYNC button for
                // another try.
                ShowSpinnerDialogBox = false;
                Console.WriteLine(e.Message);
                Console.WriteLine(e.InnerException);
                _toastService.ShowInfo("Sync Failed, Please Try again");
            }
        }

        /// <summary>
        /// Local data is refreshed first, then the session may be restarted, then the parent is
        /// told through SyncComplete, so the parent's handler runs against refreshed data before
        /// the flags are cleared and the dialog closes.
        /// </summary>
        public async Task ReLogin()
        {
            ShowSpinnerDialogBox = true;
            await _SyncController.UpdateLocalData();
            if (RestartSessionAfterRelogin)
            {
                await posShiftService.StartUserSession();
            }
            await SyncComplete.InvokeAsync();
            ShowSpinnerDialogBox = false;
            ShowSyncDialog = false;
            // Reset so the next time the dialog opens it starts in SYNC mode again.
            NeedToLogin = false;
            StateHasChanged();
        }

        /// <summary>
        /// Local data is updated and the server is pinged before the session is torn down. A
        /// failure shows its error and leaves the dialog open; only a completed sign-out shows the
        /// success toast and goes to the login page.
        /// </summary>
        public async Task HandleLogout()
        {
            try
            {
                await _SyncController.UpdateLocalData();
                await _SignalrConnectionHelper.LogoutPing();
                await _LogoutService.Logout();
                await _SignalrConnectionHelper.DisconnectConnection();

            }
            catch (Exception ex)
            {
                _toastService.ShowError(ex.Message);
                return;
            }

            _toastService.ShowSuccess(DictionaryService.ChosenDictionary.GetValueOrDefault("Logout Successful!"));
            // Client-side navigation without a forced reload, adding a history entry instead of
            // replacing the current one.
            navigationManager.NavigateTo("/Login", false, false);
        }

        /// <summary>
        /// Run on each OnConnect event; it re-checks both connections and, if either is down, hides
        /// the dialog, the spinner and the auth dialog. When both are up it only re-renders.
        /// </summary>
        public async void Refresh()
        {
            bool IsConnected = await _HelperMethods.IsConnectedToInternetAsync();
            bool IsSIgnalrConnected = _SignalrConnectionHelper.IsConnected();
            if (!(IsConnected && IsSIgnalrConnected))
            {
                ShowSyncDialog = false;
                ShowSpinnerDialogBox = false;
                ReloginButton?.CloseAuthDialog();
            }
            StateHasChanged();

        }

        public void Dispose()
        {
            // Detaches Refresh so the connectivity helper stops calling into this component after
            // it is disposed.
            _ConnectivityHelper.OnConnect -= Refresh;
        }
    }
}
