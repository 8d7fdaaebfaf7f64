/*
 * Queues remote commands for the client agent in client_commands, reads back their status, and
 * creates pairing codes in client_pairing_codes. The agent, a separate program on each lab PC,
 * runs the commands and writes their status. Every command and code records AdminUsername; times
 * are the database's UTC_TIMESTAMP().
 */
using System.Security.Cryptography;
using System.Text;
using MySql.Data.MySqlClient;

namespace belvonix;

/// <summary>Sends commands to client PCs and creates pairing codes.</summary>
public sealed class ClientControlService
{
    /// <summary>Letters and digits that are hard to confuse when typed (no 0/O or 1/I).</summary>
    private const string PairingCodeCharacters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

    private readonly Database database = new();

    /// <summary>The signed-in admin, recorded with every command and pairing code.</summary>
    public string AdminUsername { get; set; } = string.Empty;

    /// <summary>Queues a command for the PC's agent; success means queued, not run.</summary>
    public async Task EnqueueAsync(long computerId, string command, string payload)
    {
        await using var connection = database.GetConnection();
        await using var insert = new MySqlCommand("""
            INSERT INTO client_commands (computer_id, command, payload, status, requested_by, created_at)
            VALUES (@computerId, @command, @payload, @status, @requestedBy, UTC_TIMESTAMP())
            """, connection);
        insert.Parameters.AddWithValue("@computerId", computerId);
        insert.Parameters.AddWithValue("@command", command);
        insert.Parameters.AddWithValue("@payload", payload);
        insert.Parameters.AddWithValue("@status", "queued");
        insert.Parameters.AddWithValue("@requestedBy", AdminUsername);
        await connection.OpenAsync();
        await insert.ExecuteNonQueryAsync();
    }

    /// <summary>Returns the PC's ten latest commands, newest first, one line each: time (UTC), command and status.</summary>
    public async Task<string> GetRecentStatusAsync(long computerId)
    {
        var lines = new StringBuilder();

        await using var connection = database.GetConnection();
        await using var select = new MySqlCommand("""
            SELECT created_at, command, status
            FROM client_commands
            WHERE computer_id = @computerId
            ORDER BY command_id DESC
            LIMIT 10
            """, connection);
        select.Parameters.AddWithValue("@computerId", computerId);

        await connection.OpenAsync();
        await using var reader = await select.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            var createdAt = Convert.ToDateTime(reader["created_at"]);
            lines.AppendLine($"{createdAt:MMM d, yyyy h:mm tt} UTC  {reader["command"]}  {reader["status"]}");
        }

        return lines.Length == 0 ? "No commands have been sent to this PC yet." : lines.ToString().TrimEnd();
    }

    /// <summary>Stores a new eight-character code that expires 15 minutes after the database's UTC time, and returns it.</summary>
    public async Task<string> CreatePairingCodeAsync()
    {
        var code = RandomNumberGenerator.GetString(PairingCodeCharacters, 8);

        await using var connection = database.GetConnection();
        await using var insert = new MySqlCommand("""
            INSERT INTO client_pairing_codes (code, created_by, expires_at)
            VALUES (@code, @createdBy, UTC_TIMESTAMP() + INTERVAL 15 MINUTE)
            """, connection);
        insert.Parameters.AddWithValue("@code", code);
        insert.Parameters.AddWithValue("@createdBy", AdminUsername);
        await connection.OpenAsync();
        await insert.ExecuteNonQueryAsync();
        return code;
    }
}
