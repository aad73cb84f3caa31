/*
 * Exercises the file-backed stores directly over a fresh temp folder. Each store is reopened as a
 * new object to show what is read back from disk. xUnit creates one class instance per test, so
 * each test gets its own folder and logger, and both are disposed afterwards.
 */
using CalleRio.Core.Models;
using CalleRio.Services.Local;
using CalleRio.Services.Logging;

namespace CalleRio.Tests.Services;

public sealed class LocalStoreTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("callerio-store-").FullName;
    private readonly SerilogAppLogger _logger = new();

    public void Dispose()
    {
        _logger.Dispose();
        Directory.Delete(_folder, recursive: true);
    }

    [Fact]
    public void Activation_state_survives_a_restart_and_a_corrupt_file_reads_as_unactivated()
    {
        var store = new LocalStateStore(_logger, _folder);
        Assert.False(store.Load().IsActivated);

        store.Save(new PersistedAppState { IsActivated = true, AccessToken = "t" });
        Assert.Equal("t", new LocalStateStore(_logger, _folder).Load().AccessToken);

        // Overwriting the state file with invalid JSON must make Load fall back to an unactivated
        // state instead of throwing.
        File.WriteAllText(Path.Combine(_folder, "activation-state.json"), "{ not json");
        Assert.False(new LocalStateStore(_logger, _folder).Load().IsActivated);
    }

    [Fact]
    public async Task Consent_is_kept_for_the_current_policy_version()
    {
        var consent = new LocalConsentService(_logger, _folder);
        Assert.False(consent.HasAcceptedCurrentVersion);

        await consent.RecordAcceptanceAsync();

        // A new service over the same folder still sees the acceptance, so it is persisted rather
        // than held in memory.
        Assert.True(new LocalConsentService(_logger, _folder).HasAcceptedCurrentVersion);
    }

    [Fact]
    public void Sync_queue_counts_attempts_fails_an_item_at_the_limit_and_removes_it()
    {
        var queue = new SyncQueueStore(_logger, _folder);
        var item = queue.Enqueue(SyncItemType.DiagnosticRun, "key", "{}");
        var retryAt = DateTimeOffset.UtcNow.AddMinutes(1);

        // With maxAttempts 2, the first failure keeps the item Pending with the given retry time,
        // even after reopening the store.
        queue.RecordFailure(item.Id, "HTTP 500", retryAt, maxAttempts: 2);
        var once = Assert.Single(new SyncQueueStore(_logger, _folder).GetAll());
        Assert.Equal((1, SyncItemStatus.Pending, retryAt), (once.AttemptCount, once.Status, once.NextRetryAt));

        queue.RecordFailure(item.Id, "HTTP 500", retryAt, maxAttempts: 2);
        var twice = Assert.Single(queue.GetAll());
        // The second failure reaches the limit: the item turns Failed and NextRetryAt is cleared.
        Assert.Equal((2, SyncItemStatus.Failed, null), (twice.AttemptCount, twice.Status, twice.NextRetryAt));

        queue.Remove(item.Id);
        Assert.Empty(queue.GetAll());
    }

    [Fact]
    public void Histories_keep_entries_oldest_first_across_restarts()
    {
        var optimization = new OptimizationHistoryStore(_logger, _folder);
        var performance = new PerformanceHistoryStore(_logger, _folder);
        // Each store gets two entries, appended as "first" then "second", with CPU averages 10 and
        // 20.
        foreach (var id in new[] { "first", "second" })
        {
            optimization.Append(new OptimizationHistoryEntry { Timestamp = DateTimeOffset.Now, ActionId = id, Title = id, Status = OptimizationResultStatus.Completed });
            performance.Append(new PerformanceHistoryEntry
            {
                Timestamp = DateTimeOffset.Now, DurationRequested = TimeSpan.FromSeconds(10), PrimaryLimitation = PerformanceLimitation.None,
                Confidence = ConfidenceLevel.Likely, CpuAverage = id == "first" ? 10 : 20
            });
        }

        // Fresh store instances must read the entries back in append order.
        Assert.Equal(["first", "second"], new OptimizationHistoryStore(_logger, _folder).GetHistory().Select(e => e.ActionId));
        Assert.Equal([10d, 20d], new PerformanceHistoryStore(_logger, _folder).GetHistory().Select(e => e.CpuAverage!.Value));
    }
}
