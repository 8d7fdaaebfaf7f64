/*
 * Lists active client PCs from the computers table, sorted by name, and decides which are online.
 * The database works out the online flag against its own UTC clock, so the client's clock plays no
 * part. Each row becomes a ComputerRecord with display-ready Status and LastSeen strings; LastSeen
 * turns the stored UTC time into the local time of the PC that runs the dashboard.
 */
using MySql.Data.MySqlClient;

namespace belvonix;

/// <summary>Reads client PC status from the monitoring database.</summary>
public sealed class ComputerService
{
    private readonly Database database = new();

    /// <summary>Returns every active client PC; a client counts as online when it was seen within the last 60 seconds.</summary>
    public async Task<List<ComputerRecord>> GetActiveComputersAsync()
    {
        var computers = new List<ComputerRecord>();

        await using var connection = database.GetConnection();
        // A PC counts as online only if last_seen falls within the last 60 seconds, up to now:
        // seen 45 seconds ago is online, seen 70 seconds ago is offline, and a last_seen in the
        // future is also offline.
        await using var command = new MySqlCommand("""
            SELECT computer_id, pc_name, last_seen,
                   CASE WHEN last_seen IS NOT NULL
                             AND last_seen >= UTC_TIMESTAMP() - INTERVAL 60 SECOND
                             AND last_seen <= UTC_TIMESTAMP()
                        THEN 1 ELSE 0 END AS is_online
            FROM computers
            WHERE is_active = 1
            ORDER BY pc_name
            """, connection);

        await connection.OpenAsync();
        await using var reader = await command.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            int idOrdinal = reader.GetOrdinal("computer_id");
            int nameOrdinal = reader.GetOrdinal("pc_name");
            int lastSeenOrdinal = reader.GetOrdinal("last_seen");
            int isOnlineOrdinal = reader.GetOrdinal("is_online");

            // last_seen can be NULL for a PC that has never reported, so it is checked before
            // GetDateTime is called on it.
            var lastSeen = reader.IsDBNull(lastSeenOrdinal)
                ? (DateTime?)null
                : reader.GetDateTime(lastSeenOrdinal);
            bool isOnline = reader.GetBoolean(isOnlineOrdinal);

            computers.Add(new ComputerRecord
            {
                Id = reader.GetInt64(idOrdinal),
                Name = reader.GetString(nameOrdinal),
                IsOnline = isOnline,
                Status = isOnline ? "Online" : "Offline",
                LastSeen = lastSeen.HasValue ? lastSeen.Value.ToLocalTime().ToString("MMM d, yyyy h:mm tt") : "Never"
            });
        }

        return computers;
    }
}

/// <summary>Client PC status loaded from the computers table.</summary>
public sealed class ComputerRecord
{
    public long Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Status { get; set; } = "Offline";
    public bool IsOnline { get; set; }
    public string LastSeen { get; set; } = "Never";
}
