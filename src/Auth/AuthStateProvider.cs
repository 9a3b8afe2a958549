/*
 * Derives the current user from the JWT kept under "token" in session storage; AuthService calls
 * NotifyUserAuthentication after a login so pages update without a reload.
 */
using System.Security.Claims;
using Blazored.SessionStorage;
using Microsoft.AspNetCore.Components.Authorization;
using PointOfSale.Client.Authentication;

namespace PointOfSale.Client.Auth;

/// <summary>
/// The user is the one named by the token in session storage ("token"); no token, nobody.
/// </summary>
public class AuthStateProvider(ISessionStorageService sessionStorage) : AuthenticationStateProvider
{
    /// <summary>
    /// Shared unauthenticated principal, since its identity has no authentication type.
    /// </summary>
    private static readonly AuthenticationState Anonymous = new(new ClaimsPrincipal(new ClaimsIdentity()));

    public override async Task<AuthenticationState> GetAuthenticationStateAsync()
    {
        var token = await sessionStorage.GetItemAsync<string>("token");
        // A blank or whitespace token counts as none.
        return string.IsNullOrWhiteSpace(token) ? Anonymous : StateOf(token);
    }

    public void NotifyUserAuthentication(string token) => NotifyAuthenticationStateChanged(Task.FromResult(StateOf(token)));

    public void NotifyUserLogout() => NotifyAuthenticationStateChanged(Task.FromResult(Anonymous));

    /// <summary>
    /// Giving the identity an authentication type is what makes IsAuthenticated true.
    /// </summary>
    private static AuthenticationState StateOf(string token) =>
        new(new ClaimsPrincipal(new ClaimsIdentity(JwtParser.ParseClaimsFromJwt(token), "jwtAuthType")));
}
