using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;

namespace CalleRio.Services.Windows.Optimization;

/// <summary>
/// The Temp Cleanup implementation — see <see cref="ITempCleanupService"/>. It
/// only ever removes files inside two fixed, approved locations, and does that
/// deliberately: a single target, reviewed in a preview first — it is not a
/// generic file-deletion surface.
///
/// It never removes a folder itself, never targets drive roots, a user
/// profile, a cache, development output, or a browser profile, and skips
/// — rather than fails on — any file it can't delete (in use, no permission,
/// etc.).
/// </summary>
public sealed class TempCleanupService : ITempCleanupService
{
    private readonly IAppLogger _logger;
    private readonly IReadOnlyList<string>? _approvedLocationsOverride;

    /// <summary>
    /// Recursive like <see cref="SearchOption.AllDirectories"/>, hidden and system files included,
    /// but a subfolder that cannot be read is skipped instead of throwing.
    /// </summary>
    private static readonly EnumerationOptions AllReadableSubfolders =
        new() { RecurseSubdirectories = true, IgnoreInaccessible = true, AttributesToSkip = 0 };

    public TempCleanupService(IAppLogger logger)
        : this(logger, approvedLocationsOverride: null)
    {
    }

    /// <summary>
    /// Same as the constructor above, plus a test seam (the real approved
    /// locations resolve to the actual user/system temp folders, which are
    /// not safe to delete in a unit test).
    /// </summary>
    public TempCleanupService(IAppLogger logger, IReadOnlyList<string>? approvedLocationsOverride)
    {
        _logger = logger;
        _approvedLocationsOverride = approvedLocationsOverride;
    }

    /// <summary>
    /// The exact locations this service is allowed to touch — overridden
    /// only for tests. Known Folder / system-path resolution only,
    /// never a hand-built absolute path (except the already-resolved
    /// <see cref="Path.GetTempPath"/>, which is itself derived from a known
    /// folder).
    /// </summary>
    private IReadOnlyList<string> ApprovedLocations()
    {
        // A non-null override replaces both real locations outright, even when it is empty, in
        // which case preview and cleanup both report zeros.
        if (_approvedLocationsOverride is not null)
        {
            return _approvedLocationsOverride;
        }

        // Path.GetTempPath returns a trailing separator, trimmed so the entry compares and reports
        // the same way as the Windows Temp entry, which has none. The user temp folder is always
        // listed first, even if it is missing.
        var locations = new List<string>
        {
            Path.GetTempPath().TrimEnd(Path.DirectorySeparatorChar),
        };

        try
        {
            string windowsTemp = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.Windows),
                "Temp");
            // Windows Temp is listed only when it exists at resolution time, so a missing folder
            // never shows up as inaccessible in the preview.
            if (Directory.Exists(windowsTemp))
            {
                locations.Add(windowsTemp);
            }
        }
        catch (Exception ex)
        {
            // Should never happen on a real Windows install — Environment.SpecialFolder.Windows
            // is not a user/profile folder — but never let it crash anything if it ever does.
            _logger.Warning(
                "Could not resolve the Windows Temp folder path.",
                ("error", ex.Message));
        }

        return locations;
    }

    /// <summary>
    /// Read-only — see <see cref="ITempCleanupService.PreviewAsync"/>.
    /// </summary>
    public Task<TempCleanupPreview> PreviewAsync(CancellationToken cancellationToken = default)
    {
        var scannedLocations = new List<string>();
        var inaccessibleLocations = new List<string>();
        long totalBytes = 0;
        int totalFiles = 0;

        foreach (string location in ApprovedLocations())
        {
            // Cancellation is checked per location here and per file inside ScanLocation, so a
            // cancelled preview throws rather than returning partial totals.
            cancellationToken.ThrowIfCancellationRequested();
            (long bytes, int count, bool accessible) = ScanLocation(location, cancellationToken);

            // Only readable locations add to the totals. A location that fails as a whole is
            // listed apart, so the preview never counts bytes it could not measure.
            if (accessible)
            {
                scannedLocations.Add(location);
                totalBytes += bytes;
                totalFiles += count;
            }
            else
            {
                inaccessibleLocations.Add(location);
            }
        }

        double? freePercent = null;
        try
        {
            // Free space is measured on the drive holding the user temp folder, taken as the
            // system drive. For example 50 GB free of 200 GB total gives 25.0.
            string? systemDriveRoot = Path.GetPathRoot(Path.GetTempPath());
            if (systemDriveRoot is not null)
            {
                var driveInfo = new DriveInfo(systemDriveRoot);
                // A zero total size would divide by zero, so the percent stays null instead.
                if (driveInfo.TotalSize > 0)
                {
                    freePercent = (double)driveInfo.AvailableFreeSpace / driveInfo.TotalSize * 100.0;
                }
            }
        }
        catch (Exception ex)
        {
            _logger.Warning(
                "Could not read system drive free space.",
                ("error", ex.Message));
        }

        return Task.FromResult(new TempCleanupPreview
        {
            PotentiallyRemovableBytes = totalBytes,
            FileCount = totalFiles,
            Locations = scannedLocations,
            InaccessibleLocations = inaccessibleLocations,
            SystemDriveFreePercent = freePercent,
        });
    }

    /// <summary>
    /// Actually removes files — see <see cref="ITempCleanupService.CleanUpAsync"/>.
    /// </summary>
    public Task<TempCleanupResult> CleanUpAsync(CancellationToken cancellationToken = default)
    {
        // This check runs before the location loop, so a token that is already cancelled throws
        // before any file is touched.
        cancellationToken.ThrowIfCancellationRequested();

        long bytesRecovered = 0;
        int filesRemoved = 0;
        int filesSkipped = 0;
        int updateCounter = 0;

        foreach (string location in ApprovedLocations())
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Between preview and cleanup a location can vanish, so a missing one is passed over
            // rather than treated as an error.
            if (!Directory.Exists(location))
            {
                continue;
            }

            IEnumerable<string> files;
            try
            {
                // EnumerateFiles is lazy, so this catch covers only errors raised when the call
                // starts and a location that cannot be read at all. Subfolders that cannot be read
                // are skipped while iterating rather than ending the run.
                _ = Directory.EnumerateFileSystemEntries(location).Any();
                files = Directory.EnumerateFiles(location, "*", AllReadableSubfolders);
            }
            catch (Exception ex)
            {
                _logger.Warning(
                    "Could not enumerate a temp location; skipping it entirely.",
                    ("location", location),
                    ("error", ex.Message));
                continue;
            }

            foreach (string file in files)
            {
                // Cheap cancellation check every 50 files rather than on
                // every single file.
                if (++updateCounter % 50 == 0)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                }

                try
                {
                    // Measure before deleting — once the file is gone its size is
                    // unrecoverable.
                    long size = new FileInfo(file).Length;
                    // Only files are deleted. Subdirectories reached by the recursive enumeration
                    // are left in place, even once they are empty.
                    File.Delete(file);
                    // Bytes and count are added only after File.Delete returns, so a skipped file
                    // never adds to the recovered total.
                    bytesRecovered += size;
                    filesRemoved++;
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                {
                    // Expected, per-file routine — file locked/in use, read-only,
                    // no permission, etc. Skip it; never a reason to fail the run.
                    filesSkipped++;
                }
            }
        }

        return Task.FromResult(new TempCleanupResult
        {
            BytesRecovered = bytesRecovered,
            FilesRemoved = filesRemoved,
            FilesSkipped = filesSkipped,
            CompletedAt = DateTimeOffset.Now,
        });
    }

    /// <summary>
    /// Recursively measures one approved location without modifying anything.
    /// An inaccessible-as-a-whole location (or one this process can't read
    /// without elevation) is reported via the returned <c>accessible</c> flag,
    /// never thrown — an elevated-only folder disappearing from the preview's
    /// free-space estimate must not crash or fail the whole run.
    /// </summary>
    private (long Bytes, int Files, bool Accessible) ScanLocation(
        string location,
        CancellationToken cancellationToken)
    {
        long bytes = 0;
        int count = 0;

        try
        {
            // The location itself must be readable, or the catch below reports it inaccessible;
            // subfolders inside it that cannot be read are skipped and the rest is still measured.
            _ = Directory.EnumerateFileSystemEntries(location).Any();
            foreach (string file in Directory.EnumerateFiles(location, "*", AllReadableSubfolders))
            {
                // Unlike cleanup, the scan checks cancellation on every file, since nothing is
                // modified and an early stop costs nothing.
                cancellationToken.ThrowIfCancellationRequested();
                try
                {
                    bytes += new FileInfo(file).Length;
                    count++;
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                {
                    // Per-file — already in use / removed between enumeration and stat — skip it and keep measuring.
                }
            }

            return (bytes, count, Accessible: true);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex) when (ex is UnauthorizedAccessException or IOException)
        {
            _logger.Warning(
                "A temp location is not accessible without elevation.",
                ("location", location),
                ("error", ex.Message));
            // A location that cannot be read at all reports zero bytes and zero files, with the
            // flag false, so callers can tell it apart from an empty folder.
            return (0, 0, Accessible: false);
        }
    }
}
