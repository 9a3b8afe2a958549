// Stand-in written for this project in place of the commercial Syncfusion.Blazor package.
// The stand-in components need no services; the call is kept so Program.cs reads as before.
using Microsoft.Extensions.DependencyInjection;

namespace Syncfusion.Blazor;

public static class SyncfusionBlazorServiceCollectionExtensions
{
    public static IServiceCollection AddSyncfusionBlazor(this IServiceCollection services) => services;
}
