using System.Diagnostics;
using System.Linq;
using CalleRio.Core.Abstractions;

namespace CalleRio.Services.Windows.Storage;

/// <summary>
/// Uses the "PhysicalDisk" performance counter's "% Disk Time" (the fraction of
/// time a disk spent servicing requests) to tell whether a drive is currently
/// busy. Two samples 250ms apart are taken (a fresh counter needs at least two
/// reads to produce a meaningful rate). Detection only — no file I/O, no registry
/// writes, no driver changes.
/// </summary>
public sealed class StorageBackgroundLoadReader
{
    private const double HighDiskTimePercent = 50.0;

    private readonly IAppLogger _logger;

    public StorageBackgroundLoadReader(IAppLogger logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Samples the "PhysicalDisk" performance counter for the given physical drive
    /// index (the counter's instance name starts with the same index:
    /// <c>"0 C:"</c>, <c>"1 D:"</c>, etc.). Returns <see langword="null"/>
    /// (unknown) — without guessing — if the counter category isn't available on
    /// this machine or no matching instance exists.
    /// </summary>
    public bool? TryDetectBackgroundLoad(int physicalDriveIndex)
    {
        try
        {
            if (!PerformanceCounterCategory.Exists("PhysicalDisk"))
            {
                return null;
            }

            var category = new PerformanceCounterCategory("PhysicalDisk");
            // The trailing space in the prefix keeps index 1 from matching an instance such as "10
            // E:".
            var instanceName = category.GetInstanceNames()
                .FirstOrDefault(n => n.StartsWith($"{physicalDriveIndex} ", StringComparison.Ordinal));
            if (instanceName is null)
            {
                return null;
            }

            using var counter = new PerformanceCounter("PhysicalDisk", "% Disk Time", instanceName, readOnly: true);
            // The first NextValue on a new counter has no earlier sample to compare with, so it is
            // thrown away. Only the second read, 250 ms later, is used.
            counter.NextValue();
            Thread.Sleep(250);
            // Busy means at least 50% disk time. The call blocks the calling thread for about 250
            // ms.
            return counter.NextValue() >= HighDiskTimePercent;
        }
        catch (Exception ex)
        {
            _logger.Warning("Could not measure background disk activity.", ("error", ex.Message));
            return null;
        }
    }
}
