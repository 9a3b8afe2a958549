/*
 * Keeps one SignalR hub connection per instance to the API's RemoteLogout endpoint, built from the
 * HTTP base address, the user token and the page's subdomain. EstablishConnection must run first.
 * It registers the handlers through which the server can force a logout, refresh product and
 * category data in the local SQLite store, or check that the client still answers. The other
 * members reuse the same _hubConnecation field: ActivateSession and LogoutPing call the hub only
 * while it is connected, EndUserSession ends the session over HTTP and closes the matching local
 * row, and DisconnectConnection and Dispose stop the hub. Most failures are swallowed or written
 * to the console rather than thrown.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.EntityFrameworkCore;
using PointOfSale.Client.Data;
using PointOfSale.Client.Services;
using PointOfSale.client.Extensions;
using PointOfSale.Shared.ViewModels;
using SqliteWasmHelper;
using System.Net.Http;

namespace PointOfSale.Client.Helpers
{

    public class SignalrConnectionHelper : IDisposable
    {

        private readonly ISqliteWasmDbContextFactory<POSDbContext> _dbContextFactory;
        private readonly HttpClientHelper httpClientHelper;
        /// <summary>
        /// Null until EstablishConnection runs and replaced each time it runs; DisconnectConnection
        /// stops it but leaves it assigned, so HasConnection and IsConnected keep reading its
        /// State.
        /// </summary>
        private HubConnection _hubConnecation;
        private readonly LogoutService _LogoutService;

        private readonly Microsoft.AspNetCore.Components.NavigationManager navigationManager;
        private readonly HttpClient http;
        private readonly HelperMethods _HelperMethods;
        private readonly SQlitePopulatorHelper _SQlitePopulatorHelper;
        public SignalrConnectionHelper(ISqliteWasmDbContextFactory<POSDbContext> _dbContextFactory,
			 HttpClientHelper httpClientHelper, LogoutService LogoutService, Microsoft.AspNetCore.Components.NavigationManager navigationManager, Microsoft.Extensions.Configuration.IConfiguration configuration, HttpClient http, HelperMethods _HelperMethods, SQlitePopulatorHelper _SQlitePopulatorHelper)
        {
            this.http = http;
            this._dbContextFactory = _dbContextFactory;
            this.httpClientHelper = httpClientHelper;
            _LogoutService = LogoutService;
            this.navigationManager = navigationManager;
            this._HelperMethods = _HelperMethods;
            this._SQlitePopulatorHelper = _SQlitePopulatorHelper;
        }

        public string ApiAddress
        {
            get
            {
                return http.BaseAddress.AbsoluteUri;
            }
            set
            {
            }
        }

        public async Task EstablishConnection()
        {
            string token = await _HelperMethods.GetUserToken();
            string subDomain = navigationManager.GetSubDomain();
            // The subdomain is sent both in the query string and as a header. InfiniteRetryPolicy
            // keeps automatic reconnects going without limit.
            _hubConnecation = new HubConnectionBuilder().WithUrl($"{ApiAddress}RemoteLogout?Token={token}&subdomain={subDomain}", options =>
            {
                options.Headers.Add("subdomain", subDomain);
            }).WithAutomaticReconnect(new InfiniteRetryPolicy()).Build();

            // Configures custom connection timeout
            _hubConnecation.ServerTimeout = TimeSpan.FromSeconds(30);
            _hubConnecation.HandshakeTimeout = TimeSpan.FromSeconds(15);
            // Keep-alive pings go out every 15 seconds, half of the 30-second ServerTimeout set
            // above.
            _hubConnecation.KeepAliveInterval = TimeSpan.FromSeconds(15);

            // Order matters here: LogoutPing invokes through the hub and EndUserSession runs only
            // while it is connected, so both must run before DisconnectConnection stops and disposes
            // it. Failures in EndUserSession are swallowed so that the local logout still runs. The
            // forced reload comes last, once the token is gone.
            _hubConnecation.On("InitiateLogout", async () =>
            {
                Console.WriteLine("Received Logout message from API - InitiateLogout");
                await LogoutPing();
                try
                {
                    await EndUserSession();
                }
                catch (Exception)
                {
                }
                await DisconnectConnection();
                await _LogoutService.Logout();
                // forceLoad reloads the app from the server, so client state built up in this tab
                // starts over.
                navigationManager.NavigateTo("/", forceLoad: true);
            });

            // The server signals that product data changed, and the local SQLite copy is refreshed
            // through the populator.
            _hubConnecation.On("UpdateProducts", () =>
            {
                Console.WriteLine("Received message from API - UpdateProducts");
                _SQlitePopulatorHelper.UploadProductInformation();
            });

            _hubConnecation.On("UpdateCategories", () =>
            {
                Console.WriteLine("Received message from API - UpdateCategories");
                _SQlitePopulatorHelper.StoreCategories();
            });

            _hubConnecation.On("CheckConnection", () =>
            {
                // Answers the server's liveness probe by invoking PingResponse on the same hub.
                _hubConnecation.InvokeAsync("PingResponse");            
            });


            try
            {
                await _hubConnecation.StartAsync();
                // A state other than Connected after StartAsync is turned into an exception so
                // that both failure paths end in the same console message. EstablishConnection
                // therefore returns normally even when the hub is unreachable, and callers check
                // IsConnected or HasConnection.
                if (_hubConnecation.State == HubConnectionState.Connected)
                {
                    Console.WriteLine("Connected to SignalR hub");

                }
                else
                {
                    throw new Exception("SignalR connection failed");
                }
            }
            catch (Exception ex)
            {

                // Log the exception details
                Console.WriteLine("Error connecting to SignalR hub: " + ex.Message);
            }
        }

        public async Task ActivateSession()
        {

            try
            {
                // Only a connected hub is sent EditPosUserSession with the current token;
                // otherwise, or on any error, the call does nothing.
                if (IsConnected())
                {

                    if (_hubConnecation != null)
                    {
                        string token = await _HelperMethods.GetUserToken();

                        await (_hubConnecation.InvokeAsync("EditPosUserSession", token));
                    }

                }
            }
            catch (Exception)
            {
            }
        }
        public async Task DisconnectConnection()
        {
            try
            {
                // Errors while stopping are swallowed so that the logout sequence in
                // InitiateLogout still reaches the local logout.
                if (_hubConnecation != null)
                {
                    await _hubConnecation.StopAsync();
                }
                _hubConnecation?.DisposeAsync();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>The tab's circuit ends its scoped services: the hub connection ends with them.</summary>
        public void Dispose() => _ = DisconnectConnection();

        /// <summary>A hub that is connected or reconnecting; not one that was stopped or never started.</summary>
        public bool HasConnection() => _hubConnecation is { State: not HubConnectionState.Disconnected };

        public bool IsConnected()
        {
            // False when EstablishConnection never ran and in every state except Connected,
            // whereas HasConnection is true in any state except Disconnected.
            return _hubConnecation != null ? _hubConnecation?.State == HubConnectionState.Connected : false;
        }

        public async Task<UserSessionView> EndUserSession()
        {
            try
            {
                using var dbContext = await _dbContextFactory.CreateDbContextAsync();
                await _HelperMethods.GetShiftIdAndUserIdFromClaimsAsync();

                if (IsConnected())
                {
                    // Ending the session is tried only while the hub is connected. The returned
                    // view supplies the ids used to find the local row and the end date it
                    // receives.
                    var response = await httpClientHelper.Update<UserSessionView>("api/Shifts/EndSession");

                    // The open local session row that matches the server's user, shift and
                    // shift-user ids takes the server's end date.
                    if (response != null && await dbContext.UserSessions
                           .Where(v => v.UserId == response.UserId && v.ShiftId == response.ShiftId && v.ShiftUserId == response.ShiftUserId && v.EndDate == null).FirstOrDefaultAsync() is UserSessionView session)
                    {
                        session.EndDate = response.EndDate;
                        await dbContext.SaveChangesAsync();
                    }
                    // Callers always get a non-null view, which is empty when the server returned
                    // nothing, the hub is not connected or any step throws.
                    return response ?? new UserSessionView();
                }
                else
                {
                    return new UserSessionView();
                }
            }
            catch (Exception)
            {
            }
            return new UserSessionView();
        }


        /// <summary>
        /// Does nothing when the hub is not connected.
        /// </summary>
        public async Task LogoutPing()
        {
            if (IsConnected())
            {
                // Both calls are awaited in this order, so the server has received PingResponse
                // and then Logout before InitiateLogout goes on to stop the hub.
                await _hubConnecation.InvokeAsync("PingResponse");
                await _hubConnecation.InvokeAsync("Logout");
            }

        }

    }
    /// <summary>
    /// Never returns null, so automatic reconnect never gives up. The first retry comes after 5
    /// seconds and each later one after 30, so attempts start roughly 5, 35 and 65 seconds after
    /// the drop, plus the time each attempt takes.
    /// </summary>
    public class InfiniteRetryPolicy : IRetryPolicy
    {
        public TimeSpan? NextRetryDelay(RetryContext retryContext)
        {
            if (retryContext.PreviousRetryCount == 0)
            {
                return TimeSpan.FromSeconds(5); // Default first retry delay
            }
            else
            {
                return TimeSpan.FromSeconds(30); // Default subsequent retry delay
            }
        }
    }
}
