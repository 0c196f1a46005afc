using EvlaLio.Client.Interfaces;
using System.Net.Http.Json;
using System.Security.Claims;

namespace EvlaLio.Client.Services;

public class TokenService : ITokenService
{
    private HttpClient _client;

    public TokenService(HttpClient client)
    {
        this._client = client;
    }

    /// <summary>
    /// The signed-in user's claims, read from the server as a map of claim type to value. Nobody
    /// signed in, or a failed request, gives no claims.
    /// </summary>
    public async Task<IEnumerable<Claim>> GetClaims()
    {
        try
        {
            var claims = await _client.GetFromJsonAsync<Dictionary<string, string>>("/api/auth/claims");
            return claims?.Select(c => new Claim(c.Key, c.Value)).ToList() ?? new List<Claim>();
        }
        catch (Exception)
        {
            return new List<Claim>();
        }
    }
}
