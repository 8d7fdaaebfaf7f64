/*
 * One local file on the Transfer Files page: its name, size text and full path as read when it was
 * added, the destination path relative to the client that the admin may edit in the grid, and its
 * delivery status.
 */
namespace belvonix.Dashboard;

/// <summary>A row of the local transfer list.</summary>
public sealed class TransferFileRow
{
    public string Name { get; set; } = string.Empty;
    public string Size { get; set; } = string.Empty;
    public string FullPath { get; set; } = string.Empty;
    public string RelativeDestinationPath { get; set; } = string.Empty;

    /// <summary>Nothing sends files yet, so every row stays "Not sent".</summary>
    public string Status { get; set; } = "Not sent";
}
