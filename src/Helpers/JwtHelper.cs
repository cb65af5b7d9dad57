using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using Microsoft.IdentityModel.Tokens;
using TozinProject.Data;
using TozinProject.Models;

namespace TozinProject.Helpers;

/// <summary>
/// The login token: made at login, kept in a Tokens row and in Settings.JwtToken, and read back
/// for the current user's id.
/// </summary>
public class JwtHelper
{
    // Made once per run of the program, so a token is good only in the run that issued it.
    private static readonly SymmetricSecurityKey SigningKey = new SymmetricSecurityKey(RandomNumberGenerator.GetBytes(32));
    private readonly ApplicationDbContext _dbContext;

    /// <summary>
    /// With a null context, each call opens its own.
    /// </summary>
    public JwtHelper(ApplicationDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    /// <summary>
    /// Issues a token for the user, good for a day, and stores it in the Tokens table.
    /// </summary>
    public string CreateToken(int userId)
    {
        var expiration = DateTime.Now.AddDays(1);
        var token = new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(
            claims: new[] { new Claim("UserId", userId.ToString()) },
            expires: expiration.ToUniversalTime(),
            signingCredentials: new SigningCredentials(SigningKey, SecurityAlgorithms.HmacSha256)));

        var dbContext = _dbContext ?? new ApplicationDbContext();
        dbContext.Tokens.Add(new Token { TokenValue = token, Expiration = expiration, UserId = userId });
        dbContext.SaveChanges();
        return token;
    }

    /// <summary>
    /// The user id of the stored token, or 0 when the token is missing, forged, expired or not in
    /// the Tokens table.
    /// </summary>
    public int getUserId()
    {
        string token = Properties.Settings.Default.JwtToken;
        if (string.IsNullOrEmpty(token))
            return 0;
        try
        {
            var principal = new JwtSecurityTokenHandler().ValidateToken(token, new TokenValidationParameters
            {
                ValidateIssuer = false,
                ValidateAudience = false,
                IssuerSigningKey = SigningKey
            }, out _);
            int userId = int.Parse(principal.FindFirst("UserId").Value);
            var dbContext = _dbContext ?? new ApplicationDbContext();
            return dbContext.Tokens.Any(t => t.TokenValue == token && t.UserId == userId) ? userId : 0;
        }
        catch (SecurityTokenException)
        {
            return 0;
        }
        catch (ArgumentException)
        {
            return 0;
        }
    }
}
