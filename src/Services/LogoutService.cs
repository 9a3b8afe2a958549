/*
 * Signs the current user out by deleting the stored session token, telling the app's
 * authentication state provider about the logout, and emptying the shared HttpClient's default
 * request headers. None of this happens unless the current authentication state holds an
 * authenticated user.
 */
using Blazored.SessionStorage;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using PointOfSale.Client.Auth;

namespace PointOfSale.Client.Services
{
    public class LogoutService
    {
        private readonly HttpClient _httpClient;
        private readonly AuthenticationStateProvider _authStateProvider;
        private readonly ISessionStorageService _sessionStorageService;

        public LogoutService(HttpClient httpClient,
                        AuthenticationStateProvider authenticationStateProvider,
            ISessionStorageService sessionStorageService)
        {
            _httpClient = httpClient;
            _authStateProvider = authenticationStateProvider;
            _sessionStorageService = sessionStorageService;
        }
        public async Task Logout()
        {
            var state = await _authStateProvider.GetAuthenticationStateAsync();

            var user = state.User;

            if (!user.Identity.IsAuthenticated)
            {
                return;
            }
            // The cast on the next line requires the registered provider to be an
            // AuthStateProvider. Any other type throws InvalidCastException after the token has
            // already been removed from session storage.
            await _sessionStorageService.RemoveItemAsync("token");
            ((AuthStateProvider)_authStateProvider).NotifyUserLogout();
            _httpClient.DefaultRequestHeaders.Remove("token");
            resetHttpHeaders();
        }

        public void resetHttpHeaders()
        {
            // The null-conditional makes this a no-op when no client was injected.
            _httpClient?.DefaultRequestHeaders.Clear();
        }
    }
}
