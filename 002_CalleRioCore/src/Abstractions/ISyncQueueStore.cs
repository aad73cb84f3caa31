using CalleRio.Core.Models;

namespace CalleRio.Core.Abstractions;

/// <summary>
/// The local queue of records waiting to be sent to the backend.
/// </summary>
public interface ISyncQueueStore
{
    IReadOnlyList<SyncQueueItem> GetAll();

    SyncQueueItem Enqueue(SyncItemType type, string idempotencyKey, string payloadJson);

    void UpdateStatus(string id, SyncItemStatus status);

    void RecordFailure(string id, string error, DateTimeOffset nextRetryAt, int maxAttempts);

    void Remove(string id);
}
