extern alias server;
using System.Collections.Concurrent;
using Bunit;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop.Infrastructure;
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

    /// <summary>Browser storage by "storage.key"; written and read on whichever thread invokes, so not bunit's invocation list.</summary>
    readonly ConcurrentDictionary<string, string?> storage = new() { ["localStorage.Machine"] = $"\"{Device}\"" };

    protected readonly WebApplication PosServer = PosServerHost.Create(["--urls", "http://127.0.0.1:0"]);

    protected OnlineTerminal() : base(seed: false)
    {
        PosServer.StartAsync().GetAwaiter().GetResult();
        var address = PosServer.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        Configuration["ApplicationSettings:BaseAddress"] = address.TrimEnd('/') + "/";
        SetOnline(true);
        JSInterop.AddInvocationHandler(new BrowserStorageWrite(storage));
        JSInterop.AddInvocationHandler(new BrowserStorage<string?>(storage, "getItem", value => value));
        JSInterop.AddInvocationHandler(new BrowserStorage<bool>(storage, "hasOwnProperty", value => value != null));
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

    static string Key(JSRuntimeInvocation invocation) =>
        $"{invocation.Identifier[..invocation.Identifier.IndexOf('.')]}.{invocation.Arguments[0]}";

    sealed class BrowserStorage<T>(ConcurrentDictionary<string, string?> storage, string method, Func<string?, T> answer)
        : JSRuntimeInvocationHandlerBase<T>(i => i.Identifier == $"localStorage.{method}" || i.Identifier == $"sessionStorage.{method}", isCatchAllHandler: false)
    {
        protected override Task<T> HandleAsync(JSRuntimeInvocation invocation)
        {
            base.HandleAsync(invocation);
            return Task.FromResult(answer(storage.GetValueOrDefault(Key(invocation))));
        }
    }

    sealed class BrowserStorageWrite(ConcurrentDictionary<string, string?> storage)
        : JSRuntimeInvocationHandlerBase<IJSVoidResult>(i => i.Identifier is "localStorage.setItem" or "sessionStorage.setItem"
            or "localStorage.removeItem" or "sessionStorage.removeItem", isCatchAllHandler: false)
    {
        public override bool IsVoidResultHandler => true;

        protected override Task<IJSVoidResult> HandleAsync(JSRuntimeInvocation invocation)
        {
            base.HandleAsync(invocation);
            storage[Key(invocation)] = invocation.Identifier.EndsWith(".setItem") ? (string?)invocation.Arguments[1] : null;
            return Task.FromResult<IJSVoidResult>(null!);
        }
    }
}
