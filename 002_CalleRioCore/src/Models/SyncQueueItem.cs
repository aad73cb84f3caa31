/*
 * Immutable record of one queued sync payload, holding its version, idempotency key and retry
 * bookkeeping; updates such as a higher attempt count are copies made with a with expression.
 */
namespace CalleRio.Core.Models;

public sealed record SyncQueueItem
{
    public required string Id { get; init; }
    public required SyncItemType Type { get; init; }
    public required DateTimeOffset CreatedAt { get; init; }
    public int AttemptCount { get; init; }
    public DateTimeOffset? LastAttemptAt { get; init; }
    public DateTimeOffset? NextRetryAt { get; init; }
    public string? LastError { get; init; }
    public SyncItemStatus Status { get; init; }
    public required string IdempotencyKey { get; init; }
    public required string PayloadJson { get; init; }
    public int PayloadVersion { get; init; } = 1;
}
