/*
 * ClientControlService: queued commands, their status text and pairing codes.
 */
namespace belvonix.Tests;

/// <summary>
/// The service is built with AdminUsername set, so every queued command and pairing code should
/// record "labadmin" as its creator.
/// </summary>
public class ClientControlServiceTests
{
    private readonly ClientControlService service = new() { AdminUsername = "labadmin" };

    public ClientControlServiceTests() => TestDatabase.Reset();

    [Fact]
    public async Task RecentStatusListsThatPcsTenLatestQueuedCommandsNewestFirst()
    {
        Assert.Equal("No commands have been sent to this PC yet.", await service.GetRecentStatusAsync(1));

        // Loops i = 0 through 10, which queues eleven commands for PC 1. That is one more than the
        // LIMIT 10, so command-0 must drop out.
        for (int i = 0; i <= 10; i++)
            await service.EnqueueAsync(1, $"command-{i}", "");
        await service.EnqueueAsync(2, "restart", "");

        // The status text has its trailing newline trimmed, so splitting gives exactly ten pieces.
        // Where AppendLine writes "\r\n", each piece keeps a '\r', which the TrimEnd below
        // removes.
        var lines = (await service.GetRecentStatusAsync(1)).Split('\n');

        Assert.Equal(10, lines.Length);
        Assert.Contains("command-10", lines[0]);
        // The trailing space tells the command-1 line apart from command-10, since the format puts
        // spaces after the command.
        Assert.Contains("command-1 ", lines[9]);
        Assert.All(lines, line => Assert.EndsWith("queued", line.TrimEnd()));
        Assert.DoesNotContain(lines, line => line.Contains("restart"));
        Assert.Equal("labadmin", TestDatabase.Query("SELECT requested_by FROM client_commands WHERE computer_id = 2"));
    }

    [Fact]
    public async Task PairingCodeIsStoredWithAdminAndFifteenMinuteExpiry()
    {
        var code = await service.CreatePairingCodeAsync();
        var secondCode = await service.CreatePairingCodeAsync();

        Assert.NotEqual(code, secondCode);
        Assert.Equal("labadmin", TestDatabase.Query("SELECT created_by FROM client_pairing_codes WHERE code = @code", ("@code", code)));
        var secondsLeft = Convert.ToInt64(TestDatabase.Query(
            "SELECT TIMESTAMPDIFF(SECOND, UTC_TIMESTAMP(), expires_at) FROM client_pairing_codes WHERE code = @code",
            ("@code", code)));
        // Allows up to a minute between the insert and this query, so a slow run still sees 14–15
        // minutes left.
        Assert.InRange(secondsLeft, 14 * 60, 15 * 60);
    }
}
