extern alias server;
using Blazored.SessionStorage;
using PointOfSale.Client.Helpers;
using PointOfSale.Shared;
using PosServerHost = server::PosServer.PosServerHost;

namespace PointOfSale.Client.Tests.Shared;

public class LayoutTests : OnlineTerminal
{
    [Fact]
    public async Task ATabReloadedWhileTheServerIsDownConnectsItsHubOnceTheServerIsBack()
    {
        var address = Configuration["ApplicationSettings:BaseAddress"]!;
        await PosServer.StopAsync();
        await Get<ISessionStorageService>().SetItemAsync("token", "a signed-in user's token");

        Render<Layout>();
        var hub = Get<SignalrConnectionHelper>();
        Assert.False(hub.IsConnected());

        await using var back = PosServerHost.Create(["--urls", address.TrimEnd('/')]);
        await back.StartAsync();
        await Eventually(() => Task.FromResult(hub.IsConnected()));
    }
}
