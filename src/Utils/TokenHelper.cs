/*
 * Issues and checks HMAC-SHA256 JWTs. CreateToken turns the given pairs into claims and signs them
 * with the configured issuer, audience, secret and lifetime. ValidateToken accepts a token only
 * when those same settings verify it. The key is rebuilt from configuration on each use, so both
 * methods must see the same Jwt:SecretKey.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Text;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;

namespace Utils.Jwt
{
    public class TnToken
    {
        public string TokenStr { get; set; }
        /// <summary>
        /// UTC, the same instant that is written into the token's exp claim.
        /// </summary>
        public DateTime Expires { get; set; }
    }

    public interface ITokenHelper
    {
        TnToken CreateToken(Dictionary<string, string> keyValuePairs);

        bool ValidateToken(string tokenStr);
    }

    /// <summary>Signs and checks JWTs with the "Jwt" settings (Issuer, Audience, SecretKey, ExpireMinutes).</summary>
    public class TokenHelper : ITokenHelper
    {
        private readonly IConfiguration configuration;

        public TokenHelper(IConfiguration configuration)
        {
            this.configuration = configuration;
        }

        /// <summary>
        /// A missing Jwt:SecretKey gives null here and GetBytes throws. This happens in CreateToken
        /// and in ValidateToken alike, where it falls outside the try.
        /// </summary>
        private SymmetricSecurityKey SigningKey => new SymmetricSecurityKey(Encoding.UTF8.GetBytes(configuration["Jwt:SecretKey"]));

        public TnToken CreateToken(Dictionary<string, string> keyValuePairs)
        {
            // GetValue<int> gives 0 when ExpireMinutes is absent, so the token expires at the
            // moment it is made.
            var expires = DateTime.UtcNow.AddMinutes(configuration.GetValue<int>("Jwt:ExpireMinutes"));
            var token = new JwtSecurityToken(configuration["Jwt:Issuer"], configuration["Jwt:Audience"],
                keyValuePairs.Select(pair => new Claim(pair.Key, pair.Value)), expires: expires,
                signingCredentials: new SigningCredentials(SigningKey, SecurityAlgorithms.HmacSha256));
            return new TnToken { TokenStr = new JwtSecurityTokenHandler().WriteToken(token), Expires = expires };
        }

        /// <summary>True when the token is well formed, signed with our key, from our issuer to our audience, and not expired.</summary>
        public bool ValidateToken(string tokenStr)
        {
            // A ClockSkew of zero drops the usual five-minute grace, so a token fails as soon as
            // Expires passes.
            var parameters = new TokenValidationParameters
            {
                ValidIssuer = configuration["Jwt:Issuer"],
                ValidAudience = configuration["Jwt:Audience"],
                IssuerSigningKey = SigningKey,
                ClockSkew = TimeSpan.Zero
            };
            try
            {
                // Failures arrive as exceptions. Only the SecurityTokenException and
                // ArgumentException kinds become false; any other exception reaches the caller.
                new JwtSecurityTokenHandler().ValidateToken(tokenStr, parameters, out _);
                return true;
            }
            catch (Exception ex) when (ex is SecurityTokenException || ex is ArgumentException)
            {
                return false;
            }
        }
    }
}
