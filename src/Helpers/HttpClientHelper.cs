/*
 * Wraps one shared HttpClient so that each GET, POST, PUT and DELETE first stamps its default
 * headers with the subdomain, a session-stored token and a language code, then sends the request.
 * Every method follows the same order: read the token, compute the subdomain and language, update
 * the headers, send, throw on a non-success status, return the default value on 204, and otherwise
 * read the body as JSON or, for GetArrayOfBytes, as raw bytes. The headers live on
 * DefaultRequestHeaders, so each call's values stay on the client and go out with any later
 * request made through that same instance. All but the bodiless Update write failures to the
 * console before rethrowing them unchanged.
 */
using Blazored.SessionStorage;
using Microsoft.AspNetCore.Components;
using Newtonsoft.Json;
using PointOfSale.client.Extensions;
using PointOfSale.Client.Services;
using PointOfSale.Client.Services.HttpClients;
using System.Net;
using System.Net.Http.Json;

namespace PointOfSale.Client.Helpers
{
    /// <summary>
    /// Generic parameters name the expected response shape, so the caller must match ResultDto to
    /// the JSON the endpoint returns, or reading the reply throws.
    /// </summary>
    public class HttpClientHelper
    {
        /// <summary>
        /// Source of the auth token, read fresh on every call so that a login or logout between
        /// calls is reflected in the next request's token header.
        /// </summary>
        private readonly ISessionStorageService sessionStorageService;
        /// <summary>
        /// Only its IsEnglish flag is used: true maps to "en" and false to "ar" for the langcode
        /// header.
        /// </summary>
        private readonly DictionaryService dictionaryService;
        /// <summary>
        /// Used only to derive the subdomain header value through GetSubDomain.
        /// </summary>
        private readonly NavigationManager navigationManager;
        public HttpClientHelper(ApiService httpClient, ISessionStorageService sessionStorageService, DictionaryService dictionaryService, NavigationManager navigationManager)
        {
            // Keeps a reference to the ApiService client rather than creating a new one, so header
            // changes made here also apply to other code that sends through that same HttpClient.
            HttpClient = httpClient.httpClient;
            this.sessionStorageService = sessionStorageService;
            this.dictionaryService = dictionaryService;
            this.navigationManager = navigationManager;
        }
        /// <summary>
        /// Exposed so callers can send requests directly; such requests carry whatever headers the
        /// last helper call left in place.
        /// </summary>
        public HttpClient HttpClient { get; }
        /// <summary>
        /// Sends GET to Route and deserializes the JSON reply into ResultDto; a 204 reply yields
        /// null when ResultDto is a class and 0 when it is int.
        /// </summary>
        public async Task<ResultDto> Get<ResultDto>(string Route)
        {
            try
            {
                var token = await sessionStorageService.GetItemAsync<string>("token");
                var subDomain = navigationManager.GetSubDomain();
                var langCode = dictionaryService.IsEnglish ? "en" : "ar";
                // The subdomain header is added only when it is absent, so the value from the
                // first call stays on the client even if GetSubDomain later returns something
                // else.
                if (!HttpClient.DefaultRequestHeaders.Contains("subdomain"))
                {
                    HttpClient.DefaultRequestHeaders.Add("subdomain", subDomain);
                }
                // Remove followed by Add replaces the token; a plain Add on an existing name would
                // append a second value instead of overwriting it.
                if (HttpClient.DefaultRequestHeaders.Contains("token"))
                {
                    HttpClient.DefaultRequestHeaders.Remove("token");
                    HttpClient.DefaultRequestHeaders.Add("token", token);
                }
                else
                {
                    HttpClient.DefaultRequestHeaders.Add("token", token);
                }
                // Like the token, langcode is replaced on every call, so a language switch
                // reaches the next request.
                HttpClient.DefaultRequestHeaders.Remove("langcode");
                HttpClient.DefaultRequestHeaders.Add("langcode", langCode);
                var response = await HttpClient.GetAsync(Route);
                // Any status outside 200–299 becomes a plain Exception whose message is the raw
                // response body, so the server's error text reaches the catch block and the
                // caller.
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception(await response.Content.ReadAsStringAsync());
                }
                // A 204 counts as success and has no body, so it is checked before reading JSON,
                // which would fail on empty content.
                if(response.StatusCode == HttpStatusCode.NoContent)
                {
                    return default(ResultDto);
                }
                return await response.Content.ReadFromJsonAsync<ResultDto>();
            }
            catch (JsonReaderException ex)
            {
                // Logs the inner exception's message when there is one, otherwise the exception's
                // own message, then rethrows with throw; so the original stack trace is kept.
                if (ex.InnerException != null)
                {
                    Console.WriteLine("Inner exception: " + ex.InnerException.Message);
                    throw;
                }
                else
                {
                    Console.WriteLine("Exception: " + ex.Message);
                    throw;
                }

            }
            catch (Exception ex)
            {
                // Any other failure, including the Exception raised above for a non-success
                // status, is logged by message only and rethrown unchanged.
                Console.WriteLine(ex.Message);
                throw;
            }
        }
        /// <summary>
        /// Uses the same header steps as Get, but returns the body as raw bytes without JSON
        /// parsing; a 204 returns null rather than an empty array.
        /// </summary>
        public async Task<byte[]?> GetArrayOfBytes(string Route)
        {
            try
            {
                var token = await sessionStorageService.GetItemAsync<string>("token");
                var subDomain = navigationManager.GetSubDomain();
                var langCode = dictionaryService.IsEnglish ? "en" : "ar";
                if (!HttpClient.DefaultRequestHeaders.Contains("subdomain"))
                {
                    HttpClient.DefaultRequestHeaders.Add("subdomain", subDomain);
                }
                if (HttpClient.DefaultRequestHeaders.Contains("token"))
                {
                    HttpClient.DefaultRequestHeaders.Remove("token");
                    HttpClient.DefaultRequestHeaders.Add("token", token);
                }
                else
                {
                    HttpClient.DefaultRequestHeaders.Add("token", token);
                }
                HttpClient.DefaultRequestHeaders.Remove("langcode");
                HttpClient.DefaultRequestHeaders.Add("langcode", langCode);

                var response = await HttpClient.GetAsync(Route);
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception(await response.Content.ReadAsStringAsync());
                }
                if (response.StatusCode == HttpStatusCode.NoContent)
                {
                    return null;
                }
               // The whole body is buffered in memory before the array is returned.
               return await response.Content.ReadAsByteArrayAsync();
            }
            catch (JsonReaderException ex)
            {
                if (ex.InnerException != null)
                {
                    Console.WriteLine("Inner exception: " + ex.InnerException.Message);
                    throw;
                }
                else
                {
                    Console.WriteLine("Exception: " + ex.Message);
                    throw;
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// POSTs requestDto serialized as JSON and reads ResultDto from the reply, with the same
        /// 204 handling as Get.
        /// </summary>
        public async Task<ResultDto> Add<ResultDto, RequestDto>(string Route, RequestDto requestDto)
        {
            try
            {
                var token = await sessionStorageService.GetItemAsync<string>("token");
                var subDomain = navigationManager.GetSubDomain();
                var langCode = dictionaryService.IsEnglish ? "en" : "ar";
                if (!HttpClient.DefaultRequestHeaders.Contains("subdomain"))
                {
                    HttpClient.DefaultRequestHeaders.Add("subdomain", subDomain);
                }
                if (HttpClient.DefaultRequestHeaders.Contains("token"))
                {
                    HttpClient.DefaultRequestHeaders.Remove("token");
                    HttpClient.DefaultRequestHeaders.Add("token", token);
                }
                else
                {
                    HttpClient.DefaultRequestHeaders.Add("token", token);
                }
                HttpClient.DefaultRequestHeaders.Remove("langcode");
                HttpClient.DefaultRequestHeaders.Add("langcode", langCode);
                var response = await HttpClient.PostAsJsonAsync(Route, requestDto);
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception(await response.Content.ReadAsStringAsync());
                }
                return response.StatusCode != HttpStatusCode.NoContent ? await response.Content.ReadFromJsonAsync<ResultDto>() : default(ResultDto);
            }
            catch (JsonReaderException ex)
            {
                if (ex.InnerException != null)
                {
                    Console.WriteLine("Inner exception: " + ex.InnerException.Message);
                    throw;
                }
                else
                {
                    Console.WriteLine("Exception: " + ex.Message);
                    throw;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                throw;
            }
        }

        
        /// <summary>
        /// POST variant without a DTO: the body is the JSON form of a string rather than no body,
        /// and unlike the other Add it has no separate JsonReaderException handler.
        /// </summary>
        public async Task<ResultDto> Add<ResultDto>(string Route)
        {
            try
            {
                var token = await sessionStorageService.GetItemAsync<string>("token");
                var subDomain = navigationManager.GetSubDomain();
                var langCode = dictionaryService.IsEnglish ? "en" : "ar";
                if (!HttpClient.DefaultRequestHeaders.Contains("subdomain"))
                {
                    HttpClient.DefaultRequestHeaders.Add("subdomain", subDomain);
                }
                if (HttpClient.DefaultRequestHeaders.Contains("token"))
                {
                    HttpClient.DefaultRequestHeaders.Remove("token");
                    HttpClient.DefaultRequestHeaders.Add("token", token);
                }
                else
                {
                    HttpClient.DefaultRequestHeaders.Add("token", token);
                }
                HttpClient.DefaultRequestHeaders.Remove("langcode");
                HttpClient.DefaultRequestHeaders.Add("langcode", langCode);
                var response = await HttpClient.PostAsJsonAsync(Route, "");
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception(await response.Content.ReadAsStringAsync());
                }
                return response.StatusCode != HttpStatusCode.NoContent ? await response.Content.ReadFromJsonAsync<ResultDto>() : default(ResultDto);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                throw;
            }
        }


        /// <summary>
        /// Sends DELETE with the same subdomain, token and langcode headers as Get.
        /// </summary>
        public async Task<ResultDto> Delete<ResultDto>(string Route)
        {
            try
            {
                var token = await sessionStorageService.GetItemAsync<string>("token");
                var subDomain = navigationManager.GetSubDomain();
                var langCode = dictionaryService.IsEnglish ? "en" : "ar";
                if (!HttpClient.DefaultRequestHeaders.Contains("subdomain"))
                {
                    HttpClient.DefaultRequestHeaders.Add("subdomain", subDomain);
                }
                if (HttpClient.DefaultRequestHeaders.Contains("token"))
                {
                    HttpClient.DefaultRequestHeaders.Remove("token");
                    HttpClient.DefaultRequestHeaders.Add("token", token);
                }
                else
                {
                    HttpClient.DefaultRequestHeaders.Add("token", token);
                }
                HttpClient.DefaultRequestHeaders.Remove("langcode");
                HttpClient.DefaultRequestHeaders.Add("langcode", langCode);
                // DeleteAsync sends no body, so the route alone identifies what is removed.
                var response = await HttpClient.DeleteAsync(Route);
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception(await response.Content.ReadAsStringAsync());
                }
                // Callers whose endpoint answers 204 receive default(ResultDto), so they must
                // accept null or a zero value.
                return response.StatusCode != HttpStatusCode.NoContent ? await response.Content.ReadFromJsonAsync<ResultDto>() : default(ResultDto);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                throw;
            }
        }
        /// <summary>
        /// PUTs requestDto as JSON, with the same headers as Get.
        /// </summary>
        public async Task<ResultDto> Update<ResultDto, RequestDto>(string Route, RequestDto requestDto)
        {
            try
            {
                var token = await sessionStorageService.GetItemAsync<string>("token");
                var subDomain = navigationManager.GetSubDomain();
                var langCode = dictionaryService.IsEnglish ? "en" : "ar";
                if (!HttpClient.DefaultRequestHeaders.Contains("subdomain"))
                {
                    HttpClient.DefaultRequestHeaders.Add("subdomain", subDomain);
                }
                if (HttpClient.DefaultRequestHeaders.Contains("token"))
                {
                    HttpClient.DefaultRequestHeaders.Remove("token");
                    HttpClient.DefaultRequestHeaders.Add("token", token);
                }
                else
                {
                    HttpClient.DefaultRequestHeaders.Add("token", token);
                }
                HttpClient.DefaultRequestHeaders.Remove("langcode");
                HttpClient.DefaultRequestHeaders.Add("langcode", langCode);
                // PutAsJsonAsync serializes requestDto with the System.Net.Http.Json web defaults
                // before sending.
                var response = await HttpClient.PutAsJsonAsync(Route, requestDto);
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception(await response.Content.ReadAsStringAsync());
                }
                return response.StatusCode != HttpStatusCode.NoContent ? await response.Content.ReadFromJsonAsync<ResultDto>() : default(ResultDto);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                throw;
            }
        }
        /// <summary>
        /// PUT with no content at all, unlike Add&lt;ResultDto&gt;, which always sends a JSON
        /// string body.
        /// </summary>
        public async Task<ResultDto> Update<ResultDto>(string Route)
        {
            try
            {
                var token = await sessionStorageService.GetItemAsync<string>("token");
                var subDomain = navigationManager.GetSubDomain();
                var langCode = dictionaryService.IsEnglish ? "en" : "ar";
                if (!HttpClient.DefaultRequestHeaders.Contains("subdomain"))
                {
                    HttpClient.DefaultRequestHeaders.Add("subdomain", subDomain);
                }
                if (HttpClient.DefaultRequestHeaders.Contains("token"))
                {
                    HttpClient.DefaultRequestHeaders.Remove("token");
                    HttpClient.DefaultRequestHeaders.Add("token", token);
                }
                else
                {
                    HttpClient.DefaultRequestHeaders.Add("token", token);
                }
                HttpClient.DefaultRequestHeaders.Remove("langcode");
                HttpClient.DefaultRequestHeaders.Add("langcode", langCode);
				var response = await HttpClient.PutAsync(Route, null);
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception(await response.Content.ReadAsStringAsync());
                }
                return response.StatusCode != HttpStatusCode.NoContent ? await response.Content.ReadFromJsonAsync<ResultDto>() : default(ResultDto);
            }
            catch (Exception)
            {
                // Rethrows without writing to the console, so failures from this overload are not
                // logged here, unlike every other method in the class.
                throw;
            }
        }
    }
}
