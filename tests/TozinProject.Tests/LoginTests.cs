using TozinProject.Data;
using TozinProject.Helpers;

namespace TozinProject.Tests;

[Collection("Database")]
public class LoginTests
{
    [Fact]
    public async Task LoginStoresATokenThatGivesTheUserBackUntilItsRowIsGone()
    {
        // As LoginWindow does it.
        Assert.False(await new UseCases.User().LoginCheke("123", "1234"));
        Assert.True(await new UseCases.User().LoginCheke("123", "123"));
        string token;
        using (var _dbContext = new ApplicationDbContext())
            token = new JwtHelper(_dbContext).CreateToken(1);
        Properties.Settings.Default.JwtToken = token;

        using (var _dbContext = new ApplicationDbContext())
            Assert.Equal(1, new JwtHelper(_dbContext).getUserId());
        // A null context, as WinSetting once passed, opens its own.
        Assert.Equal(1, new JwtHelper(null).getUserId());

        // A token with a changed signature, or whose row was removed at close, is refused.
        Properties.Settings.Default.JwtToken = token[..^2] + (token.EndsWith("AA") ? "BB" : "AA");
        Assert.Equal(0, new JwtHelper(null).getUserId());
        Properties.Settings.Default.JwtToken = token;
        using (var _dbContext = new ApplicationDbContext())
        {
            _dbContext.Tokens.RemoveRange(_dbContext.Tokens.Where(t => t.TokenValue == token));
            _dbContext.SaveChanges();
        }
        Assert.Equal(0, new JwtHelper(null).getUserId());
    }
}
