/*
 * Keeps its own injected HttpClient in a public field and returns that client's BaseAddress as
 * text.
 */
using System.Net.Http;

namespace PointOfSale.Client.Services.HttpClients;

public class LocalApiService
{
    public HttpClient httpClient;

    public LocalApiService(HttpClient httpClient)
    {
        this.httpClient = httpClient;
    }
    
    public string GetBaseUrl()
    {
        return httpClient.BaseAddress.ToString();
    }
}
