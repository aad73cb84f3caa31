namespace CalleRio.Core.Models;

/// <summary>
/// Outcome of analysing the temp cleanup locations before any action is
/// confirmed. Locations that could not be read are listed in
/// <see cref="InaccessibleLocations"/>.
/// </summary>
public sealed class TempCleanupPreview
{
    /// <summary>
    /// An estimate before cleanup; the actual outcome is in TempCleanupResult.
    /// </summary>
    public required long PotentiallyRemovableBytes { get; init; }
    public required int FileCount { get; init; }
    public IReadOnlyList<string> Locations { get; init; } = [];
    public IReadOnlyList<string> InaccessibleLocations { get; init; } = [];
    /// <summary>
    /// Null when the system drive's free space could not be read.
    /// </summary>
    public double? SystemDriveFreePercent { get; init; }
}

/// <summary>Actual outcome after a completed cleanup.</summary>
public sealed class TempCleanupResult
{
    /// <summary>
    /// May be less than the preview estimate when files are skipped.
    /// </summary>
    public required long BytesRecovered { get; init; }
    public required int FilesRemoved { get; init; }
    public required int FilesSkipped { get; init; }
    public required DateTimeOffset CompletedAt { get; init; }
}
