extern alias server;
using Bunit;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using PointOfSale.Client.Auth;
using PointOfSale.Shared.ViewModels;
using PosServerHost = server::PosServer.PosServerHost;

namespace PointOfSale.Client.Tests;

/// <summary>
/// The client's services as Program registers them, online (getOnlineStatus answers true), against
/// the back-office stand-in started in the test process on a loopback port; the local copy starts
/// empty. Browser storage keeps what the client writes: localStorage/sessionStorage getItem and
/// hasOwnProperty answer with the last setItem of the key, or as absent after a later removeItem;
/// before any, localStorage holds the device name Device under "Machine", as Login's Configure leaves it.
/// </summary>
public abstract class OnlineTerminal : OfflineTerminal
{
    /// <summary>The seeded machine the supervisor's open shift is on.</summary>
    protected const string Device = "POS-01";

    protected readonly WebApplication PosServer = PosServerHost.Create(["--urls", "http://127.0.0.1:0"]);

    protected OnlineTerminal() : base(seed: false)
    {
        PosServer.StartAsync().GetAwaiter().GetResult();
        var address = PosServer.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        Configuration["ApplicationSettings:BaseAddress"] = address.TrimEnd('/') + "/";
        SetOnline(true);
        JSInterop.AddInvocationHandler(new BrowserStorage<string?>(JSInterop, "getItem", value => value));
        JSInterop.AddInvocationHandler(new BrowserStorage<bool>(JSInterop, "hasOwnProperty", value => value != null));
    }

    /// <summary>Logs the seeded supervisor (user 1) in online on Device, as the Login page does.</summary>
    protected Task LogInOnlineAsync(string password = "1111") =>
        Get<AuthService>().Login(new userAuth { Id = "1", Password = password, DeviceInfo = Device });

    /// <summary>Waits (up to 10 s) for what a push or the connectivity monitor does in the background.</summary>
    protected static async Task Eventually(Func<Task<bool>> done)
    {
        for (var tries = 0; !await done(); tries++)
        {
            Assert.True(tries < 100, "timed out");
            await Task.Delay(100);
        }
    }

    protected void SetOnline(bool online) => JSInterop.Setup<bool>("getOnlineStatus").SetResult(online);

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        PosServer.DisposeAsync().AsTask().GetAwaiter().GetResult();
    }

    sealed class BrowserStorage<T>(BunitJSInterop js, string method, Func<string?, T> answer)
        : JSRuntimeInvocationHandlerBase<T>(i => i.Identifier == $"localStorage.{method}" || i.Identifier == $"sessionStorage.{method}", isCatchAllHandler: false)
    {
        protected override Task<T> HandleAsync(JSRuntimeInvocation invocation)
        {
            base.HandleAsync(invocation);
            var storage = invocation.Identifier[..invocation.Identifier.IndexOf('.')];
            var written = js.Invocations.LastOrDefault(i => (i.Identifier == $"{storage}.setItem" || i.Identifier == $"{storage}.removeItem")
                && Equals(i.Arguments[0], invocation.Arguments[0]));
            var configured = storage == "localStorage" && Equals(invocation.Arguments[0], "Machine") ? $"\"{Device}\"" : null;
            return Task.FromResult(answer(written.Identifier == null ? configured
                : written.Identifier == $"{storage}.setItem" ? (string?)written.Arguments[1] : null));
        }
    }
}
