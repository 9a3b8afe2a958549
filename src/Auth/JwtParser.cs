using System.Security.Claims;
using System.Text.Json;

namespace PointOfSale.Client.Authentication;

/// <summary>
/// Reads the claims of a JWT's payload (the token is trusted as the server or the offline login
/// issued it; the signature is not checked here).
/// </summary>
public static class JwtParser
{
    public static IEnumerable<Claim> ParseClaimsFromJwt(string jwt)
    {
        var payload = jwt.Split('.')[1].Replace('-', '+').Replace('_', '/');
        payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
        var values = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(Convert.FromBase64String(payload))!;

        return values.SelectMany(pair => pair.Value.ValueKind == JsonValueKind.Array
            ? pair.Value.EnumerateArray().Select(item => new Claim(pair.Key, item.ToString()))
            : new[] { new Claim(pair.Key, pair.Value.ToString()) });
    }
}
