/*
 * Turns hardware snapshots, diagnostic runs, performance sessions, optimization, driver and BIOS
 * history, and service requests into request DTOs and POSTs them to the backend, each through the
 * shared TrySyncAsync path. That path first checks the persisted activation state and device id.
 * It then either queues the serialized body when connectivity reports offline, or drains earlier
 * queued items and sends the new one with a bearer token. A rejected or failed send puts the item
 * in the sync queue, where SyncQueueDrainService later replays it with the same idempotency key
 * and URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;
using CalleRio.Services.Local;

namespace CalleRio.Services.Remote;

/// <summary>
/// Single synchronization surface for the app. Every call first consults connectivity; if the
/// backend is unreachable the payload is serialized into <see cref="ISyncQueueStore"/> instead,
/// preserving local user control. When online, a POST is made and any failure re-queues.
/// </summary>
public sealed class DeviceSyncService(
    IHttpClientFactory httpClientFactory,
    LocalStateStore store,
    IConnectivityService connectivity,
    ISyncQueueStore queue,
    ISyncQueueDrainService drainService,
    IAppLogger logger) : IDeviceSyncService
{
    private static readonly string AppVersion = Assembly.GetEntryAssembly()
        ?.GetName().Version?.ToString(3) ?? "0.1.0";

    /// <summary>
    /// Every URL built below is relative, so it resolves against the base address of this named
    /// client.
    /// </summary>
    private readonly HttpClient _http = httpClientFactory.CreateClient("PccareApi");

    public Task SyncHardwareSnapshotAsync(DeviceSnapshot snapshot, CancellationToken cancellationToken = default)
    {
        // Each fixed component is copied field by field. Network may be absent on a snapshot and
        // is then sent as null rather than passed to Map.
        var request = new HardwareSnapshotRequestDto
        {
            Processor = Map(snapshot.Processor),
            Memory = Map(snapshot.Memory),
            Graphics = Map(snapshot.Graphics),
            Storage = Map(snapshot.Storage),
            Motherboard = Map(snapshot.Motherboard),
            Monitor = Map(snapshot.Monitor),
            OperatingSystem = Map(snapshot.OperatingSystem),
            Network = snapshot.Network is null ? null : Map(snapshot.Network),
            CapturedAt = snapshot.CapturedAt,
        };
        // The URL is built from the device GUID that TrySyncAsync parses from stored state, so no
        // URL is made when the device is not activated.
        return TrySyncAsync(SyncItemType.HardwareSnapshot, id => $"api/v1/devices/{id}/snapshot", request, cancellationToken);
    }

    public Task SyncDiagnosticRunAsync(DiagnosticRunResult result, string runType, CancellationToken cancellationToken = default)
    {
        // Findings from every category are flattened into one list, keeping category order and
        // then finding order; enum values go out as their names via ToString.
        var findings = result.Categories
            .SelectMany(c => c.Findings)
            .Select(f => new DiagnosticFindingRequestDto
            {
                Category = f.Category.ToString(),
                Title = f.Title,
                Description = f.Description,
                Evidence = f.Evidence,
                Confidence = f.Confidence.ToString(),
                Severity = f.Severity.ToString(),
                Recommendation = f.Recommendation,
                Source = f.Source,
            })
            .ToList();

        var request = new DiagnosticRunRequestDto
        {
            RunType = runType,
            StartedAt = result.CompletedAt,
            CompletedAt = result.CompletedAt,
            Status = "Completed",
            HealthStatus = result.OverallStatus.ToString(),
            AppVersion = AppVersion,
            Findings = findings,
        };
        return TrySyncAsync(SyncItemType.DiagnosticRun, id => $"api/v1/devices/{id}/diagnostics", request, cancellationToken);
    }

    public Task SyncPerformanceSessionAsync(
        string sessionType,
        DateTimeOffset startedAt,
        DateTimeOffset completedAt,
        IReadOnlyList<(string MetricName, double Value, string Unit)> observations,
        CancellationToken cancellationToken = default)
    {
        // Each (MetricName, Value, Unit) tuple becomes one observation DTO; an empty list yields
        // an empty Observations array.
        var request = new PerformanceSessionRequestDto
        {
            SessionType = sessionType,
            StartedAt = startedAt,
            CompletedAt = completedAt,
            Observations = observations
                .Select(o => new PerformanceObservationRequestDto { MetricName = o.MetricName, Value = o.Value, Unit = o.Unit })
                .ToList(),
        };
        return TrySyncAsync(SyncItemType.PerformanceSession, id => $"api/v1/devices/{id}/performance-sessions", request, cancellationToken);
    }

    public Task SyncOptimizationHistoryAsync(
        string action,
        DateTimeOffset timestamp,
        string? beforeState,
        string? afterState,
        string? verification,
        bool? rollbackAvailable,
        CancellationToken cancellationToken = default)
    {
        // The nullable rollback flag becomes one of three strings: true gives "Available", false
        // gives "NotAvailable" and null gives "Unknown".
        var request = new OptimizationHistoryRequestDto
        {
            Action = action,
            Timestamp = timestamp,
            BeforeState = beforeState,
            AfterState = afterState,
            Verification = verification,
            RollbackAvailable = rollbackAvailable switch
            {
                true => "Available",
                false => "NotAvailable",
                _ => "Unknown",
            },
        };
        return TrySyncAsync(SyncItemType.OptimizationHistory, id => $"api/v1/devices/{id}/optimization-history", request, cancellationToken);
    }

    public Task SyncDriverHistoryAsync(
        string inventorySummaryJson,
        string healthFindingsSummaryJson,
        string? officialSourceManufacturer,
        string? officialSourceUrl,
        CancellationToken cancellationToken = default)
    {
        // CapturedAt is stamped in UTC when this method runs. Because the body is serialized once,
        // a queued retry still carries this original time rather than the upload time.
        var request = new DriverHistoryRequestDto
        {
            InventorySummaryJson = inventorySummaryJson,
            HealthFindingsSummaryJson = healthFindingsSummaryJson,
            OfficialSourceManufacturer = officialSourceManufacturer,
            OfficialSourceUrl = officialSourceUrl,
            CapturedAt = DateTimeOffset.UtcNow,
        };
        return TrySyncAsync(SyncItemType.DriverHistory, id => $"api/v1/devices/{id}/driver-history", request, cancellationToken);
    }

    public Task SyncBiosHistoryAsync(
        string? manufacturer,
        string? model,
        string? version,
        DateOnly? biosDate,
        string? uefiState,
        string? secureBootState,
        string? tpmStatus,
        CancellationToken cancellationToken = default)
    {
        var request = new BiosHistoryRequestDto
        {
            Manufacturer = manufacturer,
            Model = model,
            Version = version,
            BiosDate = biosDate,
            UefiState = uefiState,
            SecureBootState = secureBootState,
            TpmStatus = tpmStatus,
            CapturedAt = DateTimeOffset.UtcNow,
        };
        return TrySyncAsync(SyncItemType.BiosHistory, id => $"api/v1/devices/{id}/bios-history", request, cancellationToken);
    }

    public Task SyncServiceRequestAsync(
        string category,
        string description,
        string priority,
        CancellationToken cancellationToken = default)
    {
        var request = new ServiceRequestRequestDto
        {
            Category = category,
            Description = description,
            Priority = priority,
        };
        // This URL ignores the device id, yet the request still passes through the activation and
        // device-id checks in TrySyncAsync. It is therefore dropped without queueing when the
        // device has no valid backend id.
        return TrySyncAsync(SyncItemType.ServiceRequest, _ => "api/v1/service-requests", request, cancellationToken);
    }

    /// <summary>
    /// Shared send path for every public method. It returns without queueing when there is nothing
    /// to sync against, queues when offline or when a send fails, and otherwise posts once.
    /// </summary>
    private async Task TrySyncAsync<TRequest>(
        SyncItemType type,
        Func<Guid, string> urlFactory,
        TRequest request,
        CancellationToken cancellationToken)
    {
        var persisted = store.Load();
        // All four conditions must hold: the device is activated, the access token is non-blank, a
        // backend device id is stored, and that id parses as a GUID. For example, an id of "abc"
        // fails TryParse and the call does nothing.
        if (!persisted.IsActivated
            || string.IsNullOrWhiteSpace(persisted.AccessToken)
            || persisted.Device?.BackendDeviceId is not { } deviceIdString
            || !Guid.TryParse(deviceIdString, out var deviceGuid))
        {
            // Not activated or missing device identity; nothing to sync against.
            return;
        }

        var url = urlFactory(deviceGuid);
        // The body is serialized here, once, for the queue; the live POST below builds its content
        // separately from the same request object.
        var bodyJson = JsonSerializer.Serialize(request);
        // One fresh key per call. It is sent with the live POST and stored with any queued copy,
        // so every retry of this item reuses it.
        var idempotencyKey = Guid.NewGuid().ToString();

        // Offline means no send and no drain: the item is queued and the method returns.
        if (await connectivity.CheckNowAsync(cancellationToken).ConfigureAwait(false) == ConnectivityState.Offline)
        {
            Enqueue(type, idempotencyKey, url, bodyJson);
            return;
        }

        // Opportunistically drain any previously-queued items first, in order, before this new one.
        try
        {
            // Runs before the new POST so older due items go out first. Items still waiting on
            // backoff, or all items when another drain already holds the lock, are skipped, so the
            // new item can still reach the server ahead of older ones.
            await drainService.DrainAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Any drain failure, including a cancelled token, is only logged, so the new item is
            // still attempted.
            logger.Warning("Opportunistic sync queue drain failed.", ("error", ex.Message));
        }

        try
        {
            using var httpRequest = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = JsonContent.Create(request),
            };
            httpRequest.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(
                "Bearer", persisted.AccessToken);
            httpRequest.Headers.Add("Idempotency-Key", idempotencyKey);

            using var response = await _http.SendAsync(httpRequest, cancellationToken).ConfigureAwait(false);
            // A non-success status does not throw; the same key, URL and body are queued so the
            // drain service can resend them.
            if (!response.IsSuccessStatusCode)
            {
                Enqueue(type, idempotencyKey, url, bodyJson);
                logger.Warning("Sync upload rejected by server; queued for retry.", ("type", type.ToString()), ("status", (int)response.StatusCode));
            }
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            // Transport errors and timeouts, which HttpClient reports as TaskCanceledException,
            // are queued too, and so is a send cut short by the caller's own cancelled token. Any
            // other exception type propagates to the caller.
            Enqueue(type, idempotencyKey, url, bodyJson);
            logger.Warning("Sync upload failed; queued for retry.", ("type", type.ToString()), ("error", ex.Message));
        }
    }

    private void Enqueue(SyncItemType type, string idempotencyKey, string url, string bodyJson)
    {
        // The payload stores the final relative URL, with the device id already embedded,
        // alongside the body JSON, so the drain service replays it without rebuilding the URL.
        var payloadJson = JsonSerializer.Serialize(new QueuedSyncPayload(url, bodyJson));
        queue.Enqueue(type, idempotencyKey, payloadJson);
    }

    /// <summary>
    /// Copies Label, Value and Detail; a null component would throw here, which is why Network is
    /// checked for null before calling.
    /// </summary>
    private static ComponentSnapshotDto Map(ComponentInfo component) => new()
    {
        Label = component.Label,
        Value = component.Value,
        Detail = component.Detail,
    };
}

/// <summary>
/// Wire shape of one hardware component; Detail is the only optional field.
/// </summary>
public sealed class ComponentSnapshotDto
{
    public required string Label { get; init; }
    public required string Value { get; init; }
    public string? Detail { get; init; }
}

/// <summary>
/// Request body for the snapshot endpoint. The required members force all seven fixed components
/// and CapturedAt to be set, while Network may be left null.
/// </summary>
public sealed class HardwareSnapshotRequestDto
{
    public required ComponentSnapshotDto Processor { get; init; }
    public required ComponentSnapshotDto Memory { get; init; }
    public required ComponentSnapshotDto Graphics { get; init; }
    public required ComponentSnapshotDto Storage { get; init; }
    public required ComponentSnapshotDto Motherboard { get; init; }
    public required ComponentSnapshotDto Monitor { get; init; }
    public required ComponentSnapshotDto OperatingSystem { get; init; }
    public ComponentSnapshotDto? Network { get; init; }
    public required DateTimeOffset CapturedAt { get; init; }
}

public sealed class DiagnosticFindingRequestDto
{
    public required string Category { get; init; }
    public required string Title { get; init; }
    public required string Description { get; init; }
    public required string Evidence { get; init; }
    public required string Confidence { get; init; }
    public required string Severity { get; init; }
    public string? Recommendation { get; init; }
    public required string Source { get; init; }
}

/// <summary>
/// StartedAt is required but CompletedAt is nullable on the wire, though SyncDiagnosticRunAsync
/// fills both.
/// </summary>
public sealed class DiagnosticRunRequestDto
{
    public required string RunType { get; init; }
    public required DateTimeOffset StartedAt { get; init; }
    public DateTimeOffset? CompletedAt { get; init; }
    public required string Status { get; init; }
    public required string HealthStatus { get; init; }
    public required string AppVersion { get; init; }
    public required IReadOnlyList<DiagnosticFindingRequestDto> Findings { get; init; }
}

public sealed class PerformanceObservationRequestDto
{
    public required string MetricName { get; init; }
    public required double Value { get; init; }
    public required string Unit { get; init; }
}

public sealed class PerformanceSessionRequestDto
{
    public required string SessionType { get; init; }
    public required DateTimeOffset StartedAt { get; init; }
    public required DateTimeOffset CompletedAt { get; init; }
    public required IReadOnlyList<PerformanceObservationRequestDto> Observations { get; init; }
}

/// <summary>
/// RollbackAvailable carries one of the three strings chosen in SyncOptimizationHistoryAsync.
/// </summary>
public sealed class OptimizationHistoryRequestDto
{
    public required string Action { get; init; }
    public required DateTimeOffset Timestamp { get; init; }
    public string? BeforeState { get; init; }
    public string? AfterState { get; init; }
    public string? Verification { get; init; }
    public required string RollbackAvailable { get; init; }
}

public sealed class DriverHistoryRequestDto
{
    public required string InventorySummaryJson { get; init; }
    public required string HealthFindingsSummaryJson { get; init; }
    public string? OfficialSourceManufacturer { get; init; }
    public string? OfficialSourceUrl { get; init; }
    public required DateTimeOffset CapturedAt { get; init; }
}

public sealed class BiosHistoryRequestDto
{
    public string? Manufacturer { get; init; }
    public string? Model { get; init; }
    public string? Version { get; init; }
    public DateOnly? BiosDate { get; init; }
    public string? UefiState { get; init; }
    public string? SecureBootState { get; init; }
    public string? TpmStatus { get; init; }
    public required DateTimeOffset CapturedAt { get; init; }
}

public sealed class ServiceRequestRequestDto
{
    public required string Category { get; init; }
    public required string Description { get; init; }
    public required string Priority { get; init; }
}

/// <summary>
/// What gets serialized into the offline sync queue for <see cref="DeviceSyncService"/> /
/// <see cref="SyncQueueDrainService"/>: the full relative request URL (which already embeds the
/// device id) plus the JSON body to POST.
/// </summary>
public sealed record QueuedSyncPayload(string RelativeUrl, string BodyJson);
