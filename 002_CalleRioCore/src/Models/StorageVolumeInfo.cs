namespace CalleRio.Core.Models;

/// <summary>
/// One volume on a physical disk, with the sizes Windows reports for it.
/// </summary>
public sealed class StorageVolumeInfo
{
    /// <summary>
    /// Drive letter with its colon ("C:"), or empty when the volume has none.
    /// </summary>
    public required string DriveLetter { get; init; }
    public required long TotalBytes { get; init; }
    public required long FreeBytes { get; init; }
}
