/*
 * Signs admins in against the users table and creates the first administrator while the table is
 * empty. Passwords are kept as SHA-256 hashes in hex text, made by HashPassword, which
 * AdminAccountService uses too. A MySqlException becomes DatabaseUnavailable, so the login window
 * never sees one.
 */
using System.Security.Cryptography;
using System.Text;
using MySql.Data.MySqlClient;

namespace belvonix;

/// <summary>Checks admin credentials and sets up the first administrator.</summary>
public sealed class AuthService
{
    private readonly Database database = new();

    /// <summary>Returns the SHA-256 hash of the password's UTF-8 bytes as hex text.</summary>
    public static string HashPassword(string password)
    {
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password)));
    }

    /// <summary>Tells whether the users table has no account yet.</summary>
    public async Task<AdminSetupStatus> GetAdminSetupStatusAsync()
    {
        try
        {
            await using var connection = database.GetConnection();
            await using var command = new MySqlCommand("SELECT EXISTS (SELECT 1 FROM users)", connection);
            await connection.OpenAsync();
            bool hasAccount = Convert.ToBoolean(await command.ExecuteScalarAsync());
            return hasAccount ? AdminSetupStatus.AdminExists : AdminSetupStatus.NeedsFirstAdmin;
        }
        catch (MySqlException)
        {
            return AdminSetupStatus.DatabaseUnavailable;
        }
    }

    /// <summary>
    /// Creates an active account, but only while users has no row. The check and the insert are
    /// one statement, so two windows cannot both create a first administrator.
    /// </summary>
    public async Task<FirstAdminResult> CreateFirstAdminAsync(string username, string password)
    {
        try
        {
            await using var connection = database.GetConnection();
            await using var command = new MySqlCommand("""
                INSERT INTO users (username, password_hash, is_active)
                SELECT @username, @passwordHash, 1 FROM DUAL
                WHERE NOT EXISTS (SELECT 1 FROM users)
                """, connection);
            command.Parameters.AddWithValue("@username", username);
            command.Parameters.AddWithValue("@passwordHash", HashPassword(password));
            await connection.OpenAsync();
            int inserted = await command.ExecuteNonQueryAsync();
            return inserted == 1 ? FirstAdminResult.Created : FirstAdminResult.AlreadyExists;
        }
        catch (MySqlException)
        {
            return FirstAdminResult.DatabaseUnavailable;
        }
    }

    /// <summary>
    /// Succeeds for an active account whose stored hash matches the password. The username is
    /// compared with the column's collation, which ignores case.
    /// </summary>
    public async Task<LoginResult> LoginAsync(string username, string password)
    {
        try
        {
            await using var connection = database.GetConnection();
            await using var command = new MySqlCommand("""
                SELECT EXISTS (
                    SELECT 1 FROM users
                    WHERE username = @username AND password_hash = @passwordHash AND is_active = 1)
                """, connection);
            command.Parameters.AddWithValue("@username", username);
            command.Parameters.AddWithValue("@passwordHash", HashPassword(password));
            await connection.OpenAsync();
            bool matched = Convert.ToBoolean(await command.ExecuteScalarAsync());
            return matched ? LoginResult.Success : LoginResult.InvalidCredentials;
        }
        catch (MySqlException)
        {
            return LoginResult.DatabaseUnavailable;
        }
    }
}

/// <summary>Whether the login form must set up the first administrator.</summary>
public enum AdminSetupStatus
{
    NeedsFirstAdmin,
    AdminExists,
    DatabaseUnavailable
}

public enum FirstAdminResult
{
    Created,
    AlreadyExists,
    DatabaseUnavailable
}

/// <summary>A wrong password, an unknown username and a disabled account all give InvalidCredentials.</summary>
public enum LoginResult
{
    Success,
    InvalidCredentials,
    DatabaseUnavailable
}
