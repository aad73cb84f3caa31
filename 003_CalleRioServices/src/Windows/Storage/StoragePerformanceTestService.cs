using System.Diagnostics;
using System.Runtime.InteropServices;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;

namespace CalleRio.Services.Windows.Storage;

/// <summary>
/// Sequential read test of one drive: writes a 64 MB test file (in the temp folder when it is on
/// that drive, otherwise in the drive's root) straight through to the drive, reads it back in 1 MB
/// blocks past the operating system's file cache until it ends or the time is up, and deletes it.
/// The figure is the drive's own read speed.
/// </summary>
public sealed class StoragePerformanceTestService : IStoragePerformanceTestService
{
    private const int BlockBytes = 1024 * 1024;
    private const int FileBlocks = 64;
    // Unbuffered reads need a buffer aligned to the sector size; 4096 covers common drives.
    private const int Alignment = 4096;
    // FILE_FLAG_NO_BUFFERING: reads bypass the operating system's file cache.
    private const FileOptions NoBuffering = (FileOptions)0x20000000;
    private static readonly TimeSpan DefaultDuration = TimeSpan.FromSeconds(5);

    private readonly IAppLogger _logger;

    public StoragePerformanceTestService(IAppLogger logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Accepts "C", "C:" or "C:\". Throws when the letter is not a drive letter or the drive's
    /// folder does not exist; no speed is reported for a test that did not run.
    /// </summary>
    public async Task<StoragePerformanceResult> RunSequentialReadTestAsync(
        string driveLetter,
        TimeSpan? duration = null,
        CancellationToken cancellationToken = default)
    {
        var letter = driveLetter.Trim();
        if (letter.Length == 0 || !char.IsAsciiLetter(letter[0]) || (letter.Length > 1 && letter[1] != ':'))
        {
            throw new ArgumentException($"Not a drive letter: '{driveLetter}'.", nameof(driveLetter));
        }

        var drive = $"{char.ToUpperInvariant(letter[0])}:";
        var root = drive + @"\";
        var tempPath = Path.GetTempPath();
        var folder = string.Equals(Path.GetPathRoot(tempPath), root, StringComparison.OrdinalIgnoreCase) ? tempPath : root;
        if (!Directory.Exists(folder))
        {
            throw new DirectoryNotFoundException($"Drive {drive} is not available.");
        }

        var megabytesPerSecond = await MeasureAsync(folder, duration ?? DefaultDuration, cancellationToken).ConfigureAwait(false);
        return new StoragePerformanceResult { DriveLetter = drive, SequentialReadMegabytesPerSecond = megabytesPerSecond };
    }

    private async Task<double> MeasureAsync(string folder, TimeSpan duration, CancellationToken cancellationToken)
    {
        var path = Path.Combine(folder, $"CalleRio-read-test-{Guid.NewGuid():N}.tmp");
        var pinned = GC.AllocateArray<byte>(BlockBytes + Alignment, pinned: true);
        var address = (long)Marshal.UnsafeAddrOfPinnedArrayElement(pinned, 0);
        var buffer = pinned.AsMemory((int)((Alignment - address % Alignment) % Alignment), BlockBytes);
        Random.Shared.NextBytes(buffer.Span);
        try
        {
            // A buffer size of 0 turns off FileStream's own buffering; every call goes to the file,
            // and write-through puts the data on the drive before the timing starts.
            await using (var writer = new FileStream(path, FileMode.CreateNew, FileAccess.Write, FileShare.None, 0, FileOptions.Asynchronous | FileOptions.WriteThrough))
            {
                for (var i = 0; i < FileBlocks; i++)
                {
                    await writer.WriteAsync(buffer, cancellationToken).ConfigureAwait(false);
                }
            }

            long bytesRead = 0;
            var stopwatch = Stopwatch.StartNew();
            await using (var reader = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None, 0, FileOptions.Asynchronous | NoBuffering))
            {
                int read;
                while (stopwatch.Elapsed < duration
                       && (read = await reader.ReadAsync(buffer, cancellationToken).ConfigureAwait(false)) > 0)
                {
                    bytesRead += read;
                }
            }

            // Megabytes of 1,000,000 bytes.
            return bytesRead / 1_000_000.0 / stopwatch.Elapsed.TotalSeconds;
        }
        finally
        {
            try
            {
                File.Delete(path);
            }
            catch (Exception ex)
            {
                _logger.Warning("Could not delete the storage read test file.", ("path", path), ("error", ex.Message));
            }
        }
    }
}
