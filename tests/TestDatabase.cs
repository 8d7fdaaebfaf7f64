/*
 * Test helper: empties every table before a test, runs the SQL that stands in for the client agent
 * and the students' logbook, and runs a check in another local time zone. Tests share one database
 * and the process's time zone, so none run in parallel.
 */
using MySql.Data.MySqlClient;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace belvonix.Tests;

public static class TestDatabase
{
    public static void Reset()
    {
        Query("""
            DELETE FROM users;
            DELETE FROM computers;
            DELETE FROM client_logbook_submissions;
            DELETE FROM client_commands;
            DELETE FROM client_pairing_codes;
            """);
    }

    /// <summary>Runs the SQL and returns the first column of its first row, if any.</summary>
    public static object? Query(string sql, params (string Name, object? Value)[] parameters)
    {
        using var connection = new Database().GetConnection();
        using var command = new MySqlCommand(sql, connection);
        foreach (var (name, value) in parameters)
            command.Parameters.AddWithValue(name, value ?? DBNull.Value);
        connection.Open();
        return command.ExecuteScalar();
    }

    /// <summary>Runs the check with the process's local time zone set to the given tz database ID.</summary>
    public static async Task InTimeZoneAsync(string timeZoneId, Func<Task> check)
    {
        var previous = Environment.GetEnvironmentVariable("TZ");
        Environment.SetEnvironmentVariable("TZ", timeZoneId);
        TimeZoneInfo.ClearCachedData();
        try
        {
            await check();
        }
        finally
        {
            Environment.SetEnvironmentVariable("TZ", previous);
            TimeZoneInfo.ClearCachedData();
        }
    }
}
