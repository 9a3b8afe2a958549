// Stand-in for the third-party package Blazored.SessionStorage, written for this project.
namespace Blazored.SessionStorage
{
    /// <summary>
    /// Reads and writes the browser's sessionStorage. Values are stored JSON-encoded.
    /// </summary>
    public interface ISessionStorageService
    {
        ValueTask<T?> GetItemAsync<T>(string key, CancellationToken cancellationToken = default);

        ValueTask SetItemAsync<T>(string key, T data, CancellationToken cancellationToken = default);

        ValueTask RemoveItemAsync(string key, CancellationToken cancellationToken = default);
    }
}
