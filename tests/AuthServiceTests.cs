/*
 * AuthService: first-administrator setup and sign-in.
 */
namespace belvonix.Tests;

/// <summary>
/// Runs first-administrator setup and sign-in against an emptied users table. Some checks read the
/// table directly through TestDatabase.Query, to confirm that only one row was written and that the
/// password text itself was not stored.
/// </summary>
public class AuthServiceTests
{
    private readonly AuthService service = new();

    public AuthServiceTests() => TestDatabase.Reset();

    [Fact]
    public async Task FirstAdminIsCreatedOnlyWhileNoAccountExists()
    {
        Assert.Equal(AdminSetupStatus.NeedsFirstAdmin, await service.GetAdminSetupStatusAsync());

        Assert.Equal(FirstAdminResult.Created, await service.CreateFirstAdminAsync("labadmin", "password1"));

        Assert.NotEqual(AdminSetupStatus.NeedsFirstAdmin, await service.GetAdminSetupStatusAsync());
        // The INSERT's NOT EXISTS condition now fails, so no row is inserted and the count below
        // stays 1.
        Assert.Equal(FirstAdminResult.AlreadyExists, await service.CreateFirstAdminAsync("second", "password2"));
        Assert.Equal(1L, Convert.ToInt64(TestDatabase.Query("SELECT COUNT(*) FROM users")));
        Assert.NotEqual("password1", TestDatabase.Query("SELECT password_hash FROM users"));
    }

    [Fact]
    public async Task LoginSucceedsOnlyForAnActiveAccountWithItsPassword()
    {
        await service.CreateFirstAdminAsync("labadmin", "password1");
        // The row is inserted directly because CreateFirstAdminAsync only works on an empty table
        // and always sets the account active. It has the same password hash as labadmin, so only
        // is_active tells the two apart.
        TestDatabase.Query("""
            INSERT INTO users (username, password_hash, is_active) VALUES ('disabled', @hash, 0)
            """, ("@hash", AuthService.HashPassword("password1")));

        Assert.Equal(LoginResult.Success, await service.LoginAsync("labadmin", "password1"));
        // "LabAdmin" matches because the username column's collation ignores case. The next line
        // shows the password does not: "Password1" hashes to a different value.
        Assert.Equal(LoginResult.Success, await service.LoginAsync("LabAdmin", "password1"));
        Assert.Equal(LoginResult.InvalidCredentials, await service.LoginAsync("labadmin", "Password1"));
        Assert.Equal(LoginResult.InvalidCredentials, await service.LoginAsync("nobody", "password1"));
        Assert.Equal(LoginResult.InvalidCredentials, await service.LoginAsync("disabled", "password1"));
    }
}
