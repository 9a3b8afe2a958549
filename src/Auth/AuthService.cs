/*
 * Each network call first probes the server through ServerIsReachable, then either posts to an
 * api/PosAuth route or passes the same input to PosAuthController on the local copy. After an
 * online login or re-login, SignIn stores the returned token, sets it on the shared HttpClient,
 * tells AuthStateProvider and then refills the local tables in a fixed order. Post turns any
 * non-success reply into the client's JsonException.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Blazored.SessionStorage;
using Microsoft.AspNetCore.Components.Authorization;
using PointOfSale.Client.Helpers;
using PointOfSale.Client.Services;
using PointOfSale.Shared.ViewModels;
using JsonException = PointOfSale.Client.Shared.ViewModels.JsonException;

namespace PointOfSale.Client.Auth;

/// <summary>
/// Logs in against the server when the browser is online and the server answers, else on the
/// local copy (PosAuthController). An online login fills the local copy, keeps the password for
/// offline work and connects the session hub, unless the tab has one.
/// </summary>
public class AuthService(HttpClient httpClient, ISessionStorageService sessionStorage, AuthenticationStateProvider authStateProvider,
    HelperMethods helperMethods, CheckServerConnectivity checkServerConnectivity, PosAuthController posAuthController,
    SQlitePopulatorHelper sqlitePopulatorHelper, SyncController syncController, SignalrConnectionHelper signalrConnectionHelper)
{
    /// <summary>
    /// Removes the "token" header from the HttpClient that Program registers once per tab, so
    /// requests through it, ApiService's included, go without a token until SignIn adds one again.
    /// </summary>
    public void resetHttpHeaders() => httpClient.DefaultRequestHeaders.Remove("token");

    public async Task Login(userAuth credentials)
    {
        if (await ServerIsReachable())
            await SignIn(await Post<string, userAuth>("api/PosAuth/Login", credentials), credentials);
        else
            await posAuthController.OfflineLogin(credentials);
    }

    public async Task ReLogin(userAuth credentials)
    {
        if (await ServerIsReachable())
            await SignIn(await Post<string, userAuth>("api/PosAuth/ReLogin", credentials), credentials);
        else
            await posAuthController.OfflineReLogin(credentials);
    }

    public async Task<PosNameChangeResponseDto> CheckPOSNameChangePermission(userAuth credentials)
    {
        var response = await ServerIsReachable()
            ? await Post<PosNameChangeResponseDto, userAuth>("api/PosAuth/CheckPOSNameChangePermission", credentials)
            : await posAuthController.CheckNamePermission(credentials);
        if (!response.HasPermission)
            throw new JsonException(false, false, response.Message);
        return response;
    }

    public async Task<IEnumerable<UserProfileOpeningBalanceDto>> GetUserProfileOpeningBalance(userAuth credentials) =>
        await ServerIsReachable()
            ? await Post<List<UserProfileOpeningBalanceDto>, userAuth>("api/PosAuth/UserProfileOpeningBalance", credentials)
            : await posAuthController.GetUserProfileOpeningBalance(credentials);

    /// <summary>Opens a shift for the user; the login that follows finds it.</summary>
    public async Task CreateUserPosShift(NewUserShiftView credentials)
    {
        if (await ServerIsReachable())
            await Post<string, NewUserShiftView>("api/PosAuth/CreateUserPosShift", credentials);
        else
            await posAuthController.CreateUserPosShift(credentials);
    }

    /// <summary>
    /// Online means the browser reports a network and a probe connection to the server comes up;
    /// with no network the probe is skipped. The probe is closed before returning, so each of the
    /// five calls above opens and closes its own first.
    /// </summary>
    private async Task<bool> ServerIsReachable()
    {
        if (!await helperMethods.IsConnectedToInternetAsync())
            return false;
        await checkServerConnectivity.EstablishConnection();
        var reachable = checkServerConnectivity.IsConnected();
        await checkServerConnectivity.DisconnectConnection();
        return reachable;
    }

    /// <summary>A refusal carries the flags Login's dialogs read, as a JsonException.</summary>
    private async Task<T> Post<T, TBody>(string route, TBody body)
    {
        // Dropping the header first keeps a login or re-login from sending a token left by an
        // earlier sign-in.
        resetHttpHeaders();
        var response = await httpClient.PostAsJsonAsync(route, body);
        var text = await response.Content.ReadAsStringAsync();
        // Web defaults read camelCase names case-insensitively; for Login and ReLogin T is string,
        // so the body must be a JSON string literal, not bare text.
        if (response.IsSuccessStatusCode)
            return JsonSerializer.Deserialize<T>(text, JsonSerializerOptions.Web)!;

        try
        {
            // Keys are rebuilt case-insensitively so "message" and "Message" both match; a body
            // that is not a JSON object throws System.Text.Json's JsonException, caught below.
            var refusal = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(text, JsonSerializerOptions.Web)!
                .ToDictionary(p => p.Key, p => p.Value, StringComparer.OrdinalIgnoreCase);
            // A missing flag reads as false, so {"message":"Shift closed","isSessionActive":true}
            // gives IsSuccessfull false, IsSessionActive true and CanOpenNewSession false.
            bool Flag(string name) => refusal.TryGetValue(name, out var value) && value.GetBoolean();
            // This throw leaves the try untouched, because the catch takes only System.Text.Json's
            // exception and this is the client's own type aliased above.
            throw new JsonException(Flag("IsSuccessfull"), Flag("IsSessionActive"), refusal["Message"].GetString() ?? text, Flag("CanOpenNewSession"));
        }
        catch (System.Text.Json.JsonException)
        {
            // An unparsed reply, such as an HTML error page, surfaces as its raw text with both
            // flags false.
            throw new JsonException(false, false, text);
        }
    }

    private async Task SignIn(string token, userAuth credentials)
    {
        await sessionStorage.SetItemAsync("token", token);
        httpClient.DefaultRequestHeaders.Add("token", token);
        ((AuthStateProvider)authStateProvider).NotifyUserAuthentication(token);

        await sqlitePopulatorHelper.StoreCompanyInfo();
        var (shiftId, _) = await helperMethods.GetShiftIdAndUserIdFromClaimsAsync();
        var profile = await sqlitePopulatorHelper.StorePosProfile(shiftId);
        await syncController.UpdateLocalData();
        await sqlitePopulatorHelper.StorePosUsers((short)profile.LocationId);
        await sqlitePopulatorHelper.StoreUserPermissions();
        await sqlitePopulatorHelper.UploadPosMachines();
        await sqlitePopulatorHelper.StorePaymentTypes();
        await sqlitePopulatorHelper.StorePosCurrencies();
        await sqlitePopulatorHelper.StorePosShortcuts();
        await sqlitePopulatorHelper.UploadProductInformation();
        await sqlitePopulatorHelper.StoreCategories();
        await sqlitePopulatorHelper.StorePosInvoiceDesign();
        await sqlitePopulatorHelper.StoreLoyaltyPgrmSetting();
        // The password is saved last, so a refill step that throws leaves no saved password from
        // this sign-in, and the exception reaches Login's caller.
        await helperMethods.SavePassword(credentials.Id, credentials.Password);

        // A re-login keeps the tab's hub while it is up or reconnecting: a new one would take its
        // place unstarted, read as down, and leave the old one running.
        if (!signalrConnectionHelper.HasConnection())
            await signalrConnectionHelper.EstablishConnection();
    }
}
