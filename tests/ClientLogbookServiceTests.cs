/*
 * ClientLogbookService: the latest submissions and marking them read.
 */
namespace belvonix.Tests;

/// <summary>
/// The constructor empties the tables and adds three submissions in the order Ana, Ben, Cara. Each
/// has grade 7 and a PC named after the student. The tests check GetLatestAsync's order and limit,
/// its status text, and how it shows the time.
/// </summary>
public class ClientLogbookServiceTests
{
    private readonly ClientLogbookService service = new();

    public ClientLogbookServiceTests()
    {
        TestDatabase.Reset();
        // All three rows may get the same UTC_TIMESTAMP second, so the test also checks
        // newest-first order through Id.
        foreach (var student in new[] { "Ana", "Ben", "Cara" })
        {
            TestDatabase.Query("""
                INSERT INTO client_logbook_submissions (student_name, grade, pc_name, submitted_at)
                VALUES (@student, '7', @pc, UTC_TIMESTAMP())
                """, ("@student", student), ("@pc", "PC-" + student));
        }
    }

    [Fact]
    public async Task GetLatestAsync_ReturnsNewestFirstUpToTheLimit()
    {
        var submissions = await service.GetLatestAsync(2);

        Assert.Equal(["Cara", "Ben"], submissions.Select(s => s.StudentName));
        Assert.Equal("PC-Cara", submissions[0].PcName);
        Assert.True(submissions[0].Id > submissions[1].Id);
        // Rows that were never marked read show as "New".
        Assert.All(submissions, s => Assert.Equal("New", s.Status));
    }

    [Fact]
    public async Task MarkAllAsReadAsync_TurnsEveryRowRead()
    {
        await service.MarkAllAsReadAsync();

        // With no argument, all three rows come back, so the default limit is at least three.
        var submissions = await service.GetLatestAsync();
        Assert.Equal(3, submissions.Count);
        Assert.All(submissions, s => Assert.Equal("Read", s.Status));
    }

    [Fact]
    public async Task SubmittedDisplay_ShowsTheStoredUtcTimeInLocalTime()
    {
        // Gives every row the same fixed UTC time, so the expected display does not depend on when
        // the test runs.
        TestDatabase.Query("UPDATE client_logbook_submissions SET submitted_at = '2026-03-01 10:00:00'");

        // tz names of the form Etc/GMT-5 have an inverted sign and mean UTC+5. So 10:00 UTC should
        // show as 15:00 local.
        await TestDatabase.InTimeZoneAsync("Etc/GMT-5", async () =>
        {
            var submissions = await service.GetLatestAsync(1);
            Assert.Equal(new DateTime(2026, 3, 1, 15, 0, 0).ToString("MMM d, yyyy h:mm tt"), submissions[0].SubmittedDisplay);
        });
    }
}
