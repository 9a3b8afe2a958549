using System.Net;
using Microsoft.AspNetCore.Components;

namespace PointOfSale.client.Extensions;

public static class Extensions
{
    /// <summary>
    /// The first label of the host the app is served from ("acme" for acme.pos.example.com);
    /// empty for an IP address or a single-label host such as localhost.
    /// </summary>
    public static string GetSubDomain(this NavigationManager navigationManager)
    {
        var host = new Uri(navigationManager.BaseUri).Host;
        var labels = host.Split('.');
        return IPAddress.TryParse(host, out _) || labels.Length < 3 ? string.Empty : labels[0];
    }

    public static bool IsNullOrEmpty(this string? value) => string.IsNullOrEmpty(value);

    public static bool IsNullOrEmpty<T>(this IEnumerable<T>? values) => values == null || !values.Any();
}
