/*
 * Drives the client's SignalR helper from the server side. A broadcast InitiateLogout must sign
 * the user out before the page reloads and end the server session. A price changed on the server
 * must reach the local products, and EndUserSession must copy the server's end date into the local
 * session.
 */
extern alias server;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using PointOfSale.Client.Helpers;
using PointOfSale.Client.Services;
using RemoteLogoutHub = server::PosServer.RemoteLogoutHub;

namespace PointOfSale.Client.Tests.Helpers;

public class SignalrConnectionHelperTests : OnlineTerminal
{
    server::PosServer.Store Store => PosServer.Services.GetRequiredService<server::PosServer.Store>();

    [Fact]
    public async Task InitiateLogoutEndsTheSessionAndClearsTheToken()
    {
        await LogInOnlineAsync();
        await Get<PosUserShiftService>().StartUserSession();

        bool? signedOutAtReload = null;
        // The handler records the authentication state at the moment navigation fires, which is
        // how the test checks the order of clearing and reloading.
        Get<NavigationManager>().LocationChanged += (_, _) =>
            signedOutAtReload = !Get<AuthenticationStateProvider>().GetAuthenticationStateAsync().Result.User.Identity!.IsAuthenticated;

        // Sent through the hub context, the way the server itself pushes to every connected
        // client.
        await PosServer.Services.GetRequiredService<IHubContext<RemoteLogoutHub>>().Clients.All.SendAsync("InitiateLogout");

        await Eventually(() => Task.FromResult(signedOutAtReload != null));
        Assert.True(signedOutAtReload); // the token was cleared before the page reloads
        Assert.NotNull(Assert.Single(Store.Sessions).EndDate);
    }

    [Fact]
    public async Task UpdateProductsBringsAChangedPriceIntoTheLocalCopy()
    {
        await LogInOnlineAsync();

        // The price changes only on the server, so the local row can reach 3.75 only through the
        // helper's update.
        var changed = await new HttpClient { BaseAddress = new Uri(Configuration["ApplicationSettings:BaseAddress"]!) }
            .PostAsync("api/StandIn/ProductPrice/1?price=3.75", null);
        changed.EnsureSuccessStatusCode();

        await Eventually(async () =>
        {
            await using var db = await Db();
            return (await db.PosProducts.SingleOrDefaultAsync(p => p.Id == 1))?.Price == 3.75m; // absent while the list is replaced
        });
    }

    [Fact]
    public async Task EndUserSessionEndsTheLocalCopyOfTheSessionTheServerEnded()
    {
        await LogInOnlineAsync();
        await Get<PosUserShiftService>().StartUserSession();

        await Get<SignalrConnectionHelper>().EndUserSession();

        var ended = Assert.Single(Store.Sessions);
        await using var db = await Db();
        // The local row must carry exactly the end date the server recorded.
        Assert.Equal(ended.EndDate, (await db.UserSessions.SingleAsync(s => s.Id == ended.Id)).EndDate);
    }
}
