using System.Runtime.Versioning;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;
using CalleRio.Core.Rules;

namespace CalleRio.Services.Windows.Diagnostics;

/// <summary>
/// Storage diagnostic module, consuming the <see cref="IStorageInventoryProvider"/> drive inventory.
///
/// Each physical drive produces findings across the implemented checks:
/// <list type="bullet">
///   <item><b>Health</b> — the drive's health status with the inventory's health detection method.</item>
///   <item><b>Connection</b> — the drive's link information.</item>
///   <item><b>Temperature</b> — the inventory's reading; "not reported" when no value is available.</item>
///   <item><b>Performance</b> <i>(partial)</i> — evaluated without a benchmark result, from link, bus type, health, and free space.</item>
///   <item><b>Capacity</b> — per-partition free space against size.</item>
/// </list>
/// Reporting-only posture: never mounts, formats, repartitions, or mutates a drive. An empty inventory is
/// a single "no storage devices detected" warning rather than an all-clear.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class StorageDiagnosticModule : IDiagnosticModule
{
    private readonly IStorageInventoryProvider _storageInventory;
    private readonly IAppLogger _logger;

    /// <summary>Initializes the module.</summary>
    public StorageDiagnosticModule(IStorageInventoryProvider storageInventory, IAppLogger logger)
    {
        _storageInventory = storageInventory;
        _logger = logger;
    }

    /// <summary>Storage diagnostic category identity.</summary>
    public DiagnosticCategory Category => DiagnosticCategory.Storage;

    /// <summary>
    /// Enumerates storage inventory through the provider, evaluates every physical drive
    /// through the pure <see cref="StorageDiagnosticRules"/> decision table, and returns an ordered
    /// finding list with a worst-severity rolled-up category status.
    /// </summary>
    public async Task<DiagnosticCategoryResult> RunAsync(CancellationToken cancellationToken = default)
    {
        var now = DateTimeOffset.Now;

        IReadOnlyList<PhysicalDiskInfo> disks;
        try
        {
            // A thrown inventory read is logged and treated the same as an empty inventory. The
            // caller's cancellation is not caught, so it propagates.
            disks = await _storageInventory.GetDisksAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
        {
            _logger.Warning("Storage diagnostic could not read drive inventory.", ("error", ex.Message));
            disks = Array.Empty<PhysicalDiskInfo>();
        }

        // An empty inventory yields an explicit Warning status rather than a rollup over zero
        // findings, so "nothing found" is never reported as healthy.
        if (disks.Count == 0)
        {
            var emptyFinding = new DiagnosticFinding
            {
                FindingId = "storage-none-detected",
                Category = Category,
                Title = "Storage",
                Description = "No storage devices could be detected.",
                Evidence = "The storage inventory query returned no drives.",
                Confidence = ConfidenceLevel.Low,
                Severity = FindingSeverity.Warning,
                RequiresConfirmation = false,
                Timestamp = now,
                Source = nameof(StorageDiagnosticModule),
            };
            return new DiagnosticCategoryResult
            {
                Category = Category,
                Status = HealthStatus.Warning,
                Findings = new[] { emptyFinding },
            };
        }

        var findings = new List<DiagnosticFinding>();
        // Each drive contributes four findings in a fixed order (health, connection, temperature,
        // performance), followed by one capacity finding per volume. A drive with no volumes
        // contributes only the four.
        foreach (var disk in disks)
        {
            // The same label is reused across all of this drive's findings so they group together.
            var label = StorageDiagnosticRules.BuildDriveLabel(disk.FriendlyName, disk.DeviceId);

            // Health
            findings.Add(StorageDiagnosticRules.EvaluateHealth(
                disk.DeviceId,
                label,
                disk.Health,
                disk.HealthDetection,
                now));

            // Connection
            findings.Add(StorageDiagnosticRules.EvaluateConnection(
                disk.DeviceId,
                label,
                disk.Link,
                now));

            // Temperature — "not reported" when the inventory has no value.
            findings.Add(StorageDiagnosticRules.EvaluateTemperature(
                disk.DeviceId,
                label,
                disk.TemperatureCelsius,
                disk.TemperatureCelsius.HasValue ? DetectionMethod.SmartAttribute : DetectionMethod.Unavailable,
                now));

            // Performance (partial): no benchmark result from passive enumeration.
            findings.Add(StorageDiagnosticRules.EvaluatePerformance(
                disk.DeviceId,
                label,
                result: null,
                currentLink: disk.Link.CurrentLink,
                currentLinkDetection: disk.Link.CurrentLinkDetection,
                busType: disk.BusType,
                health: disk.Health,
                freePercent: FreePercent(disk),
                backgroundLoadDetected: null,
                now: now));

            // Capacity (one finding per partition).
            foreach (var volume in disk.Volumes)
            {
                findings.Add(StorageDiagnosticRules.EvaluateCapacity(
                    disk.DeviceId,
                    label,
                    volume.DriveLetter,
                    volume.TotalBytes,
                    volume.FreeBytes,
                    now));
            }
        }

        return new DiagnosticCategoryResult
        {
            Category = Category,
            Status = DiagnosticRollup.ComputeCategoryStatus(findings),
            Findings = findings,
        };
    }

    // Whole-drive free% across the drive's partitions (sum(free)/sum(total)).
    // Null when no partition reports a total size.
    private static double? FreePercent(PhysicalDiskInfo disk)
    {
        // Summing across volumes weights each by its size. Example: 10 GB free of 100 GB plus 90
        // GB free of 100 GB gives 100/200 = 50%, not the mean of per-volume percentages.
        var free = disk.Volumes.Sum(v => v.FreeBytes);
        var total = disk.Volumes.Sum(v => v.TotalBytes);
        // When total is 0, which includes a drive with no volumes, this returns null so there is
        // no division by zero.
        return total > 0L ? (double)free / total * 100.0 : null;
    }
}
