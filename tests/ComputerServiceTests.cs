/*
 * ComputerService: which PCs are listed, in what order, and when one counts as online.
 */
namespace belvonix.Tests;

/// <summary>
/// Inserts PCs directly with chosen last_seen values and active flags. It then checks what
/// GetActiveComputersAsync lists and in what order, its Online or Offline status, and how it shows
/// the last-seen time in local time.
/// </summary>
public class ComputerServiceTests
{
    private readonly ComputerService service = new();

    public ComputerServiceTests() => TestDatabase.Reset();

    /// <summary>
    /// The lastSeenSql text is placed straight into the SQL so a test can pass NULL, a literal or a
    /// UTC_TIMESTAMP() expression. The name and active flag go in as parameters.
    /// </summary>
    private static void AddComputer(string name, string lastSeenSql, int isActive = 1) =>
        TestDatabase.Query($"INSERT INTO computers (pc_name, last_seen, is_active) VALUES (@name, {lastSeenSql}, @active)",
            ("@name", name), ("@active", isActive));

    [Fact]
    public async Task OnlineMeansSeenWithinTheLastSixtySeconds()
    {
        // 45 seconds ago is inside the window, 70 seconds is outside it, NULL means never seen,
        // and 5 minutes in the future also counts as offline. So the window is bounded on both
        // sides.
        AddComputer("PC-A", "UTC_TIMESTAMP() - INTERVAL 45 SECOND");
        AddComputer("PC-B", "UTC_TIMESTAMP() - INTERVAL 70 SECOND");
        AddComputer("PC-C", "NULL");
        AddComputer("PC-D", "UTC_TIMESTAMP() + INTERVAL 5 MINUTE");

        var computers = await service.GetActiveComputersAsync();

        // The names PC-A to PC-D sort in insertion order, so each expected status lines up with
        // the row added above.
        Assert.Equal(["Online", "Offline", "Offline", "Offline"], computers.Select(c => c.Status));
        Assert.Equal([true, false, false, false], computers.Select(c => c.IsOnline));
        Assert.Equal("Never", computers[2].LastSeen);
        Assert.NotEqual("Never", computers[1].LastSeen);
    }

    [Fact]
    public async Task ListsOnlyActiveRowsSortedByName()
    {
        AddComputer("LAB-PC-03", "NULL");
        AddComputer("LAB-PC-01", "NULL");
        // The inactive row must be left out, and LAB-PC-01 must be listed first even though it was
        // inserted after LAB-PC-03.
        AddComputer("LAB-PC-02", "NULL", isActive: 0);

        var computers = await service.GetActiveComputersAsync();

        Assert.Equal(["LAB-PC-01", "LAB-PC-03"], computers.Select(c => c.Name));
    }

    [Fact]
    public async Task LastSeenIsShownInTheLocalTimeZone()
    {
        AddComputer("PC-A", "'2026-03-01 10:00:00'");

        // The same UTC+5 zone moves the stored 10:00 UTC to a 15:00 display.
        await TestDatabase.InTimeZoneAsync("Etc/GMT-5", async () =>
        {
            var computers = await service.GetActiveComputersAsync();
            Assert.Equal(new DateTime(2026, 3, 1, 15, 0, 0).ToString("MMM d, yyyy h:mm tt"), computers[0].LastSeen);
        });
    }
}
