/*
 * Replays items from the sync queue to the backend. It takes the pending items whose retry time
 * has come, posts each stored body to its stored URL with the stored idempotency key, and removes
 * items that succeed or cannot be read; failures are rescheduled with a doubling delay. A drain
 * runs when called directly, as DeviceSyncService does before each live send, and whenever
 * connectivity reports Online. A semaphore lets only one drain run at a time.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;
using CalleRio.Services.Local;

namespace CalleRio.Services.Remote;

/// <summary>
/// Drains <see cref="ISyncQueueStore"/> to the backend in order, with exponential backoff per item.
/// Triggered opportunistically (before each new sync) and on connectivity restoration.
/// </summary>
public sealed class SyncQueueDrainService : ISyncQueueDrainService
{
    private static readonly TimeSpan BaseBackoff = TimeSpan.FromSeconds(30);
    private static readonly TimeSpan MaxBackoff = TimeSpan.FromHours(1);
    /// <summary>
    /// Passed to the queue store with each failure; the drain itself does not count attempts
    /// against it.
    /// </summary>
    private const int MaxAttempts = 8;

    private readonly HttpClient _http;
    private readonly ISyncQueueStore _queue;
    private readonly LocalStateStore _store;
    private readonly IAppLogger _logger;
    private readonly SemaphoreSlim _drainLock = new(1, 1);

    public SyncQueueDrainService(
        IHttpClientFactory httpClientFactory,
        ISyncQueueStore queue,
        LocalStateStore store,
        IConnectivityService connectivity,
        IAppLogger logger)
    {
        _http = httpClientFactory.CreateClient("PccareApi");
        _queue = queue;
        _store = store;
        _logger = logger;

        // The handler is async void, so every exception is caught inside it. It drains with no
        // cancellation token and ignores every state except Online.
        connectivity.StateChanged += async (_, state) =>
        {
            if (state != ConnectivityState.Online)
            {
                return;
            }

            try
            {
                await DrainAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.Warning("Sync queue drain (triggered by connectivity restore) failed.", ("error", ex.Message));
            }
        };
    }

    public async Task DrainAsync(CancellationToken cancellationToken = default)
    {
        // A zero timeout means a second caller returns at once rather than waiting, so returning
        // does not mean the queue was sent.
        if (!await _drainLock.WaitAsync(0, cancellationToken).ConfigureAwait(false))
        {
            return;
        }

        try
        {
            var persisted = _store.Load();
            // Without a token nothing is sent and every item stays queued untouched.
            if (string.IsNullOrWhiteSpace(persisted.AccessToken))
            {
                return;
            }

            var now = DateTimeOffset.UtcNow;
            // The due list is taken once against a single clock reading, so items enqueued during
            // this drain wait for the next one. Order follows what GetAll returns.
            var due = _queue.GetAll()
                .Where(i => i.Status == SyncItemStatus.Pending && (i.NextRetryAt is null || i.NextRetryAt <= now))
                .ToList();

            foreach (var item in due)
            {
                // Cancellation is checked between items and throws; the finally block still
                // releases the lock.
                cancellationToken.ThrowIfCancellationRequested();
                await DrainOneAsync(item, persisted.AccessToken, cancellationToken).ConfigureAwait(false);
            }
        }
        finally
        {
            _drainLock.Release();
        }
    }

    private async Task DrainOneAsync(SyncQueueItem item, string accessToken, CancellationToken cancellationToken)
    {
        QueuedSyncPayload? payload;
        try
        {
            payload = JsonSerializer.Deserialize<QueuedSyncPayload>(item.PayloadJson);
        }
        catch (JsonException)
        {
            payload = null;
        }

        // A payload that is invalid JSON or deserializes to null is removed, not retried.
        if (payload is null)
        {
            _queue.Remove(item.Id);
            return;
        }

        try
        {
            // The stored body is sent as is, as UTF-8 JSON, with the item's original idempotency
            // key.
            using var request = new HttpRequestMessage(HttpMethod.Post, payload.RelativeUrl)
            {
                Content = new StringContent(payload.BodyJson, Encoding.UTF8, "application/json"),
            };
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);
            request.Headers.Add("Idempotency-Key", item.IdempotencyKey);

            using var response = await _http.SendAsync(request, cancellationToken).ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
            {
                _queue.Remove(item.Id);
                return;
            }

            // Any unsuccessful status still advances the attempt counter so a
            // persistently failing item doesn't grow unbounded.
            RecordFailure(item, $"HTTP {(int)response.StatusCode}");
        }
        catch (Exception ex) when ((ex is HttpRequestException or TaskCanceledException) && !cancellationToken.IsCancellationRequested)
        {
            // Transport errors and timeouts count as an attempt, just as bad statuses do; the
            // caller's own cancellation does not, and propagates.
            RecordFailure(item, ex.Message);
        }
    }

    private void RecordFailure(SyncQueueItem item, string error)
    {
        // The delay is 30 s times 2 to the item's attempt count, capped at one hour: a count of 0
        // gives 30 s, 3 gives 240 s, and 7 gives 3840 s, which is cut to 3600 s.
        var delaySeconds = Math.Min(
            BaseBackoff.TotalSeconds * Math.Pow(2, item.AttemptCount),
            MaxBackoff.TotalSeconds);
        var nextRetryAt = DateTimeOffset.UtcNow.AddSeconds(delaySeconds);

        _queue.RecordFailure(item.Id, error, nextRetryAt, MaxAttempts);
        // Logs the count as read before this failure plus one, i.e. the number of the attempt that
        // just failed.
        _logger.Warning(
            "Queued sync item failed; will retry with backoff.",
            ("type", item.Type.ToString()),
            ("attempt", item.AttemptCount + 1),
            ("error", error));
    }
}
