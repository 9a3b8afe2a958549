/*
 * Checks that the Offline page stays in place while getOnlineStatus answers false, and that the
 * connectivity monitor navigates back to the dashboard once it sees true.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using PointOfSale.Client.Helpers;
using PointOfSale.Client.Pages;

namespace PointOfSale.Client.Tests.Pages;

public class OfflinePageTests : OnlineTerminal
{
    [Fact]
    public async Task TheOfflinePageStaysWhileOfflineAndReturnsHomeWhenTheConnectionIsBack()
    {
        await LogInOnlineAsync();
        var connectivity = Get<ConnectivityHelper>();
        SetOnline(false);
        _ = connectivity.StartMonitoringConnectionState(); // as Home starts it; polls every 5 s
        var navigation = Get<NavigationManager>();
        navigation.NavigateTo("/Offline");

        var page = Render<OfflinePage>();
        Assert.Contains("Your Internet Connection is Currently Unavailable!", page.Markup);
        Assert.Equal("http://localhost/Offline", navigation.Uri);

        SetOnline(true);
        // Eventually waits up to ten seconds, which leaves room for two of the monitor's polls.
        await Eventually(() => Task.FromResult(navigation.Uri == "http://localhost/"));
        connectivity.LoginPageTracking = true; // ends the loop
    }
}
