/*
 * Declares the one call that fetches the signed-in user's claims.
 */
using System.Security.Claims;

namespace EvlaLio.Client.Interfaces;

public interface ITokenService
{
    Task<IEnumerable<Claim>> GetClaims();
}
