/*
 * Loads client logbook submissions from client_logbook_submissions and marks unread ones as read.
 * Each method takes its own connection from a private Database and disposes it when the call ends,
 * so calls share no connection state. Rows become ClientLogbookSubmission objects, whose Status
 * text follows IsRead.
 */
using MySql.Data.MySqlClient;

namespace belvonix;

/// <summary>Reads and updates client logbook submissions.</summary>
public sealed class ClientLogbookService
{
    private readonly Database database = new();

    /// <summary>
    /// Returns at most limit rows, those with the largest submission_id first; an empty table gives
    /// an empty list.
    /// </summary>
    public async Task<List<ClientLogbookSubmission>> GetLatestAsync(int limit = 250)
    {
        var submissions = new List<ClientLogbookSubmission>();

        await using var connection = database.GetConnection();
        await using var command = new MySqlCommand("""
            SELECT submission_id, student_name, grade, pc_name, submitted_at, is_read
            FROM client_logbook_submissions
            ORDER BY submission_id DESC
            LIMIT @limit
            """, connection);
        command.Parameters.AddWithValue("@limit", limit);

        await connection.OpenAsync();
        await using var reader = await command.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            // Convert.ToString turns a NULL text column into an empty string, and the ?? guards a
            // null result, so the text properties are never null.
            submissions.Add(new ClientLogbookSubmission
            {
                Id = Convert.ToUInt64(reader["submission_id"]),
                StudentName = Convert.ToString(reader["student_name"]) ?? string.Empty,
                Grade = Convert.ToString(reader["grade"]) ?? string.Empty,
                PcName = Convert.ToString(reader["pc_name"]) ?? string.Empty,
                SubmittedAt = Convert.ToDateTime(reader["submitted_at"]),
                IsRead = Convert.ToBoolean(reader["is_read"])
            });
        }

        return submissions;
    }

    /// <summary>Marks every unread submission as read.</summary>
    public async Task MarkAllAsReadAsync()
    {
        await using var connection = database.GetConnection();
        // Only rows still at is_read = 0 are changed, so a repeated call updates nothing.
        await using var command = new MySqlCommand("""
            UPDATE client_logbook_submissions SET is_read = 1 WHERE is_read = 0
            """, connection);
        await connection.OpenAsync();
        await command.ExecuteNonQueryAsync();
    }
}

/// <summary>One client logbook submission.</summary>
public sealed class ClientLogbookSubmission
{
    public ulong Id { get; set; }
    public string StudentName { get; set; } = string.Empty;
    public string Grade { get; set; } = string.Empty;
    public string PcName { get; set; } = string.Empty;
    public DateTime SubmittedAt { get; set; }
    public bool IsRead { get; set; }

    /// <summary>
    /// Derived on every read, so flipping IsRead changes the displayed text without a separate
    /// update.
    /// </summary>
    public string Status => IsRead ? "Read" : "New";

    /// <summary>
    /// SubmittedAt, stored in UTC, in local time and the format of ComputerService's LastSeen, for
    /// the log book grid.
    /// </summary>
    public string SubmittedDisplay => SubmittedAt.ToLocalTime().ToString("MMM d, yyyy h:mm tt");
}
