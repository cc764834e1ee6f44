using System;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using Microsoft.IdentityModel.Tokens;

namespace RalreVia.Services
{
    /// <summary>
    /// Builds the token that the account binding site reads to learn which SteamID is binding.
    /// </summary>
    public static class JwtService
    {
        // Shared with the binding site, which checks the signature with the same secret.
        private const string BindSecret = "RalreVia-cs2-bind-shared-secret-2024";

        /// <summary>
        /// An HS256 token carrying the claim "steamid", valid for ten minutes.
        /// </summary>
        public static string GenerateBindToken(string steamId)
        {
            var credentials = new SigningCredentials(
                new SymmetricSecurityKey(Encoding.UTF8.GetBytes(BindSecret)), SecurityAlgorithms.HmacSha256);
            var token = new JwtSecurityToken(
                claims: new[] { new Claim("steamid", steamId) },
                expires: DateTime.UtcNow.AddMinutes(10),
                signingCredentials: credentials);
            return new JwtSecurityTokenHandler().WriteToken(token);
        }
    }
}
