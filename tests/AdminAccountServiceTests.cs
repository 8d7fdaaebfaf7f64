/*
 * AdminAccountService: the Settings page's account rules, checked through sign-in where a password
 * or the active flag matters.
 */
using MySql.Data.MySqlClient;

namespace belvonix.Tests;

/// <summary>
/// Each test starts from emptied tables and creates its accounts through the service. It then
/// checks the results two ways: by listing accounts with GetAllAsync, and by signing in with
/// AuthService.LoginAsync. Sign-in is the only way these tests observe a stored password or the
/// active flag, because the service never returns a hash.
/// </summary>
public class AdminAccountServiceTests
{
    private readonly AdminAccountService service = new();
    private readonly AuthService auth = new();

    /// <summary>
    /// xUnit builds a new instance for every test, so this reset runs before each one.
    /// </summary>
    public AdminAccountServiceTests() => TestDatabase.Reset();

    /// <summary>
    /// Looks up the new account's generated id by listing all accounts. Single throws unless
    /// exactly one listed username equals the given one, compared case-sensitively in C#.
    /// </summary>
    private async Task<AdminAccountRecord> CreateAsync(string username, string password)
    {
        await service.CreateAsync(username, password);
        return (await service.GetAllAsync()).Single(account => account.Username == username);
    }

    [Fact]
    public async Task CreateAsync_ListsActiveAccountsByNameAndRejectsTakenName()
    {
        await service.CreateAsync("zeta", "password1");
        await service.CreateAsync("alpha", "password2");

        var accounts = await service.GetAllAsync();
        Assert.Equal(["alpha", "zeta"], accounts.Select(a => a.Username));
        Assert.All(accounts, a => Assert.True(a.IsActive));

        // "Alpha" differs from the stored "alpha" only in case, yet the test expects duplicate-key
        // error 1062. The UNIQUE key on username therefore treats them as the same name.
        var error = await Assert.ThrowsAsync<MySqlException>(() => service.CreateAsync("Alpha", "password3"));
        Assert.Equal(1062, error.Number);
    }

    [Fact]
    public async Task UpdateAsync_KeepsPasswordWhenNullAndReplacesItOtherwise()
    {
        var account = await CreateAsync("teacher", "password1");

        // A null password binds DBNull, so COALESCE keeps the old hash and the old password still
        // works under the new name.
        await service.UpdateAsync(account.Id, "teacher2", null);
        Assert.Equal(LoginResult.Success, await auth.LoginAsync("teacher2", "password1"));

        await service.UpdateAsync(account.Id, "teacher2", "newpassword");
        Assert.Equal(LoginResult.InvalidCredentials, await auth.LoginAsync("teacher2", "password1"));
        Assert.Equal(LoginResult.Success, await auth.LoginAsync("teacher2", "newpassword"));
    }

    [Fact]
    public async Task SetActiveAsync_DisablesSignInAndRejectsUnknownId()
    {
        var account = await CreateAsync("teacher", "password1");

        await service.SetActiveAsync(account.Id, false);
        Assert.Equal(LoginResult.InvalidCredentials, await auth.LoginAsync("teacher", "password1"));
        await service.SetActiveAsync(account.Id, true);
        Assert.Equal(LoginResult.Success, await auth.LoginAsync("teacher", "password1"));

        // The tables were just emptied and hold one account, so no row has this id. The update
        // matches zero rows and becomes InvalidOperationException.
        await Assert.ThrowsAsync<InvalidOperationException>(() => service.SetActiveAsync(account.Id + 1000, false));
    }

    [Fact]
    public async Task DeleteAsync_KeepsSignedInAccountAndRemovesAnother()
    {
        var signedIn = await CreateAsync("labadmin", "password1");
        var other = await CreateAsync("teacher", "password2");

        // The OrdinalIgnoreCase comparison makes "LABADMIN" match the stored "labadmin", so the
        // signed-in account is refused.
        await Assert.ThrowsAsync<InvalidOperationException>(() => service.DeleteAsync(signedIn.Id, "LABADMIN"));
        await service.DeleteAsync(other.Id, "labadmin");

        Assert.Equal(["labadmin"], (await service.GetAllAsync()).Select(a => a.Username));
        // The row is already gone, so the SELECT returns no string and the "no longer exists"
        // error is thrown.
        await Assert.ThrowsAsync<InvalidOperationException>(() => service.DeleteAsync(other.Id, "labadmin"));
    }
}
