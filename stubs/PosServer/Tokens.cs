// Stand-in for the back-office server, written for this project.
// Issues and reads the HS256 tokens the client carries in its "token" header.
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using Microsoft.IdentityModel.Tokens;
using PointOfSale.Shared.ViewModels;
using PointOfSale.ViewModels;

namespace PosServer;

/// <summary>Who is acting, as read from a token.</summary>
public record Caller(int UserId, int ShiftId, int ShiftUserId, string UserName, string Machine);

public class Tokens
{
    private readonly SymmetricSecurityKey _key;

    public Tokens(string key)
    {
        var bytes = Encoding.UTF8.GetBytes(key ?? "");
        if (bytes.Length < 32) throw new InvalidOperationException("PosServer:JwtKey must be at least 32 bytes.");
        _key = new SymmetricSecurityKey(bytes);
    }

    /// <summary>Claims as the client reads them: id, shiftId, shiftUserId, date (dd/MM/yyyy), machine, unique_name.</summary>
    public string Issue(SeedUser user, Shift shift, ShiftUserView shiftUser, int days = 1)
    {
        var claims = new[]
        {
            new Claim("id", user.Id.ToString()),
            new Claim("unique_name", user.UserName ?? ""),
            new Claim("email", user.Email ?? ""),
            new Claim("shiftId", shift.Id.ToString()),
            new Claim("shiftUserId", shiftUser.Id.ToString()),
            new Claim("date", shift.StartingDate.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture)),
            new Claim("machine", shiftUser.MachineName ?? ""),
        };
        var token = new JwtSecurityToken(
            claims: claims,
            notBefore: DateTime.UtcNow.AddMinutes(-1),
            expires: DateTime.UtcNow.AddDays(days),
            signingCredentials: new SigningCredentials(_key, SecurityAlgorithms.HmacSha256));
        return new JwtSecurityTokenHandler().WriteToken(token);
    }

    /// <summary>The caller of a valid token, or null.</summary>
    public Caller Read(string token)
    {
        if (string.IsNullOrWhiteSpace(token)) return null;
        try
        {
            var handler = new JwtSecurityTokenHandler { MapInboundClaims = false };
            var principal = handler.ValidateToken(token.Trim(), new TokenValidationParameters
            {
                ValidateIssuer = false,
                ValidateAudience = false,
                ValidateLifetime = true,
                ValidateIssuerSigningKey = true,
                IssuerSigningKey = _key,
                ClockSkew = TimeSpan.FromMinutes(1),
            }, out _);
            string Get(string type) => principal.FindFirst(type)?.Value;
            return new Caller(int.Parse(Get("id")), int.Parse(Get("shiftId")), int.Parse(Get("shiftUserId")),
                Get("unique_name"), Get("machine"));
        }
        catch (Exception)
        {
            return null;
        }
    }
}
