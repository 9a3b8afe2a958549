/*
 * Holds an injected HttpClient in a public field and reports its BaseAddress as a string.
 */
using System.Net.Http;

namespace PointOfSale.Client.Services.HttpClients;

public class ApiService
{
    public HttpClient httpClient;

    public ApiService(HttpClient httpClient)
    {
        this.httpClient = httpClient;
    }
    
    public string GetBaseUrl()
    {
        return httpClient.BaseAddress.ToString();
    }
}
