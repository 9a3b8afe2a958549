using System.Net.Http.Json;
using PointOfSale.Client.Services.HttpClients;

namespace PointOfSale.Client.Helpers;

/// <summary>
/// Requests to the program's own address (LocalBaseAddress): its version, report templates and fonts.
/// </summary>
public class LocalHttpClientHelper(LocalApiService localApiService)
{
    public async Task<T?> Get<T>(string route) => await localApiService.httpClient.GetFromJsonAsync<T>(route.TrimStart('/'));

    /// <summary>The file's bytes, or null when it cannot be had.</summary>
    public async Task<byte[]?> GetReport(string path)
    {
        var response = await localApiService.httpClient.GetAsync(path.TrimStart('/'));
        return response.IsSuccessStatusCode ? await response.Content.ReadAsByteArrayAsync() : null;
    }
}
