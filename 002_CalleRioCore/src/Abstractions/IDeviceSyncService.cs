/*
 * Declares one backend sync entry point per kind of device record: hardware snapshot, diagnostic
 * run, performance session, optimization history, driver history, BIOS history and service
 * request. Each takes the record's fields and a cancellation token and returns a Task with no
 * result, so the caller is not told whether a record was sent or queued.
 */
using CalleRio.Core.Models;

namespace CalleRio.Core.Abstractions;

/// <summary>
/// Sends device records to the backend, or queues them when they cannot be sent now.
/// </summary>
public interface IDeviceSyncService
{
    Task SyncHardwareSnapshotAsync(DeviceSnapshot snapshot, CancellationToken cancellationToken = default);

    Task SyncDiagnosticRunAsync(DiagnosticRunResult result, string runType, CancellationToken cancellationToken = default);

    /// <summary>
    /// Each observation is a metric name, its value and the unit that value is in.
    /// </summary>
    Task SyncPerformanceSessionAsync(
        string sessionType,
        DateTimeOffset startedAt,
        DateTimeOffset completedAt,
        IReadOnlyList<(string MetricName, double Value, string Unit)> observations,
        CancellationToken cancellationToken = default);

    Task SyncOptimizationHistoryAsync(
        string action,
        DateTimeOffset timestamp,
        string? beforeState,
        string? afterState,
        string? verification,
        bool? rollbackAvailable,
        CancellationToken cancellationToken = default);

    Task SyncDriverHistoryAsync(
        string inventorySummaryJson,
        string healthFindingsSummaryJson,
        string? officialSourceManufacturer,
        string? officialSourceUrl,
        CancellationToken cancellationToken = default);

    Task SyncBiosHistoryAsync(
        string? manufacturer,
        string? model,
        string? version,
        DateOnly? biosDate,
        string? uefiState,
        string? secureBootState,
        string? tpmStatus,
        CancellationToken cancellationToken = default);

    Task SyncServiceRequestAsync(string category, string description, string priority, CancellationToken cancellationToken = default);
}
