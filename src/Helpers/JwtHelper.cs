using System.IdentityModel.Tokens.Jwt;
using TozinProject.Data;

namespace TozinProject.Helpers;

/// <summary>
/// Reads the session token the login keeps in Settings.Default.JwtToken. The token counts only
/// while it is a readable JWT and its Tokens row exists and has not expired; that row names the
/// user.
/// </summary>
public class JwtHelper
{
    private readonly ApplicationDbContext? _dbContext;

    public JwtHelper(ApplicationDbContext? dbContext)
    {
        _dbContext = dbContext;
    }

    /// <summary>
    /// The user id of the stored token, or 0 when there is no valid token.
    /// </summary>
    public int getUserId()
    {
        string token = Properties.Settings.Default.JwtToken;
        if (string.IsNullOrEmpty(token) || !new JwtSecurityTokenHandler().CanReadToken(token))
            return 0;
        var context = _dbContext ?? new ApplicationDbContext();
        var row = context.Tokens.FirstOrDefault(t => t.TokenValue == token && t.Expiration > DateTime.Now);
        return row?.UserId ?? 0;
    }
}
