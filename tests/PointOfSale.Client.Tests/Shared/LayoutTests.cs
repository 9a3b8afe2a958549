/*
 * Checks that a sign-out, followed by a login while the server is stopped, leaves the hub
 * disconnected even once the Layout renders. It then checks that the hub connects when a new
 * server host starts on the same base address.
 */
extern alias server;
using PointOfSale.Client.Auth;
using PointOfSale.Client.Helpers;
using PointOfSale.Shared;
using PointOfSale.Shared.ViewModels;
using PosServerHost = server::PosServer.PosServerHost;

namespace PointOfSale.Client.Tests.Shared;

public class LayoutTests : OnlineTerminal
{
    [Fact]
    public async Task AfterASignOutALoginWhileTheServerIsDownConnectsTheHubOnceTheServerIsBack()
    {
        var credentials = new userAuth { Id = "1", Password = "1111", DeviceInfo = Device };
        await Get<AuthService>().Login(credentials);
        var hub = Get<SignalrConnectionHelper>();
        await hub.DisconnectConnection(); // as signing out does
        var address = Configuration["ApplicationSettings:BaseAddress"]!;
        await PosServer.StopAsync();
        await Get<AuthService>().Login(credentials); // on the local copy

        Render<Layout>();
        Assert.False(hub.IsConnected());

        // The trailing slash is trimmed from the configured base address before it is passed to
        // --urls.
        await using var back = PosServerHost.Create(["--urls", address.TrimEnd('/')]);
        await back.StartAsync();
        await Eventually(() => Task.FromResult(hub.IsConnected()));
    }
}
