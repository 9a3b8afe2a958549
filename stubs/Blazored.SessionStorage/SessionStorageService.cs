// Stand-in for the third-party package Blazored.SessionStorage, written for this project.
using System.Text.Json;
using Microsoft.JSInterop;

namespace Blazored.SessionStorage
{
    /// <summary>
    /// ISessionStorageService over window.sessionStorage through JS interop.
    /// </summary>
    public class SessionStorageService : ISessionStorageService
    {
        private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

        private readonly IJSRuntime _jsRuntime;

        public SessionStorageService(IJSRuntime jsRuntime)
        {
            _jsRuntime = jsRuntime;
        }

        public async ValueTask<T?> GetItemAsync<T>(string key, CancellationToken cancellationToken = default)
        {
            CheckKey(key);
            string? json = await _jsRuntime.InvokeAsync<string?>("sessionStorage.getItem", cancellationToken, key);
            if (string.IsNullOrEmpty(json))
                return default;

            if (typeof(T) == typeof(string))
            {
                // Strings are written JSON-encoded; a value set directly by script may be raw text.
                if (json.StartsWith('"'))
                {
                    try
                    {
                        return JsonSerializer.Deserialize<T>(json, JsonOptions);
                    }
                    catch (JsonException)
                    {
                    }
                }
                return (T)(object)json;
            }

            return JsonSerializer.Deserialize<T>(json, JsonOptions);
        }

        /// <summary>
        /// This stub raises no Changing or Changed event around the write and always uses fixed
        /// web-default JSON options, unlike Blazored.SessionStorage, which raises those events and
        /// lets its serializer options be configured.
        /// </summary>
        public async ValueTask SetItemAsync<T>(string key, T data, CancellationToken cancellationToken = default)
        {
            CheckKey(key);
            string json = JsonSerializer.Serialize(data, JsonOptions);
            await _jsRuntime.InvokeVoidAsync("sessionStorage.setItem", cancellationToken, key, json);
        }

        public async ValueTask RemoveItemAsync(string key, CancellationToken cancellationToken = default)
        {
            CheckKey(key);
            await _jsRuntime.InvokeVoidAsync("sessionStorage.removeItem", cancellationToken, key);
        }

        private static void CheckKey(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
                throw new ArgumentNullException(nameof(key));
        }
    }
}
