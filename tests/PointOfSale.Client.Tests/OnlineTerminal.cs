extern alias server;
using Bunit;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using PosServerHost = server::PosServer.PosServerHost;

namespace PointOfSale.Client.Tests;

/// <summary>
/// The client's services as Program registers them, online (getOnlineStatus answers true), against
/// the back-office stand-in started in the test process on a loopback port; the local copy starts
/// empty. Browser storage keeps what the client writes: localStorage/sessionStorage getItem and
/// hasOwnProperty answer with the last setItem of the key.
/// </summary>
public abstract class OnlineTerminal : OfflineTerminal
{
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
            var written = js.Invocations[$"{storage}.setItem"].LastOrDefault(i => Equals(i.Arguments[0], invocation.Arguments[0]));
            return Task.FromResult(answer((string?)written.Arguments?[1]));
        }
    }
}
