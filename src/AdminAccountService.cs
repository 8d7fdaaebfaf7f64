/*
 * Lists, creates, edits, disables or activates and deletes admin accounts in the users table for
 * the Settings page. Passwords are hashed with AuthService.HashPassword. A taken username reaches
 * the caller as MySqlException 1062 from the UNIQUE key; a rule the admin broke comes back as an
 * InvalidOperationException whose message is shown as it is.
 */
using MySql.Data.MySqlClient;

namespace belvonix;

/// <summary>Manages the admin accounts in the users table.</summary>
public sealed class AdminAccountService
{
    private readonly Database database = new();

    /// <summary>Returns every account, ordered by username.</summary>
    public async Task<List<AdminAccountRecord>> GetAllAsync()
    {
        var accounts = new List<AdminAccountRecord>();

        await using var connection = database.GetConnection();
        await using var command = new MySqlCommand("""
            SELECT user_id, username, is_active
            FROM users
            ORDER BY username
            """, connection);

        await connection.OpenAsync();
        await using var reader = await command.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            accounts.Add(new AdminAccountRecord
            {
                Id = Convert.ToUInt64(reader["user_id"]),
                Username = Convert.ToString(reader["username"]) ?? string.Empty,
                IsActive = Convert.ToBoolean(reader["is_active"])
            });
        }

        return accounts;
    }

    /// <summary>Creates an active account.</summary>
    public async Task CreateAsync(string username, string password)
    {
        await using var connection = database.GetConnection();
        await using var command = new MySqlCommand("""
            INSERT INTO users (username, password_hash, is_active)
            VALUES (@username, @passwordHash, 1)
            """, connection);
        command.Parameters.AddWithValue("@username", username);
        command.Parameters.AddWithValue("@passwordHash", AuthService.HashPassword(password));
        await connection.OpenAsync();
        await command.ExecuteNonQueryAsync();
    }

    /// <summary>Renames the account; a null password keeps the stored hash.</summary>
    public async Task UpdateAsync(ulong id, string username, string? password)
    {
        await using var connection = database.GetConnection();
        await using var command = new MySqlCommand("""
            UPDATE users
            SET username = @username, password_hash = COALESCE(@passwordHash, password_hash)
            WHERE user_id = @id
            """, connection);
        command.Parameters.AddWithValue("@username", username);
        command.Parameters.AddWithValue("@passwordHash", password is null ? DBNull.Value : AuthService.HashPassword(password));
        command.Parameters.AddWithValue("@id", id);
        await connection.OpenAsync();
        await command.ExecuteNonQueryAsync();
    }

    /// <summary>Disables or activates the account; throws InvalidOperationException when it does not exist.</summary>
    public async Task SetActiveAsync(ulong id, bool isActive)
    {
        await using var connection = database.GetConnection();
        await using var command = new MySqlCommand("""
            UPDATE users SET is_active = @isActive WHERE user_id = @id
            """, connection);
        command.Parameters.AddWithValue("@isActive", isActive);
        command.Parameters.AddWithValue("@id", id);
        await connection.OpenAsync();
        // The connector counts matched rows, so an account already in that state still counts.
        if (await command.ExecuteNonQueryAsync() == 0)
            throw new InvalidOperationException("That admin account no longer exists.");
    }

    /// <summary>
    /// Deletes the account; throws InvalidOperationException when it is the signed-in account
    /// (usernames compared ignoring case) or no longer exists.
    /// </summary>
    public async Task DeleteAsync(ulong id, string currentAdminUsername)
    {
        await using var connection = database.GetConnection();
        await connection.OpenAsync();

        await using var select = new MySqlCommand("SELECT username FROM users WHERE user_id = @id", connection);
        select.Parameters.AddWithValue("@id", id);
        if (await select.ExecuteScalarAsync() is not string username)
            throw new InvalidOperationException("That admin account no longer exists.");
        if (string.Equals(username, currentAdminUsername, StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException("You cannot delete the account you are signed in with.");

        await using var delete = new MySqlCommand("DELETE FROM users WHERE user_id = @id", connection);
        delete.Parameters.AddWithValue("@id", id);
        await delete.ExecuteNonQueryAsync();
    }
}

/// <summary>An admin account as the Settings page lists it.</summary>
public sealed class AdminAccountRecord
{
    public ulong Id { get; set; }
    public string Username { get; set; } = string.Empty;
    public bool IsActive { get; set; }
}
