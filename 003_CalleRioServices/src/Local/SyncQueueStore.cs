/*
 * Keeps a local queue of sync work as a JSON list in sync-queue.json. Every public method takes
 * one lock and runs a full load, change and save cycle on the file, so the file is the only shared
 * state and, within one instance, each call sees the result of the previous one. Load treats a
 * missing or unreadable file as an empty queue, and Save logs rather than throws, so a failed save
 * leaves a change unpersisted without telling the caller.
 */
using System.Text.Json;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;

namespace CalleRio.Services.Local;

public sealed class SyncQueueStore : ISyncQueueStore
{
    private readonly string _filePath;
    private readonly IAppLogger _logger;
    private readonly object _lock = new();

    public SyncQueueStore(IAppLogger logger, string? directoryOverride = null)
    {
        _logger = logger;
        var dir = directoryOverride
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CalleRio");
        _filePath = Path.Combine(dir, "sync-queue.json");
    }

    public IReadOnlyList<SyncQueueItem> GetAll()
    {
        lock (_lock)
        {
            return Load();
        }
    }

    /// <summary>
    /// Each new item gets a fresh GUID id, a UTC creation time and Pending status, and is appended
    /// to the end of the list.
    /// </summary>
    public SyncQueueItem Enqueue(SyncItemType type, string idempotencyKey, string payloadJson)
    {
        lock (_lock)
        {
            var items = Load();
            var item = new SyncQueueItem
            {
                Id = Guid.NewGuid().ToString(),
                Type = type,
                CreatedAt = DateTimeOffset.UtcNow,
                Status = SyncItemStatus.Pending,
                IdempotencyKey = idempotencyKey,
                PayloadJson = payloadJson
            };
            items.Add(item);
            Save(items);
            return item;
        }
    }

    /// <summary>
    /// Any status change counts as an attempt: AttemptCount rises by one and LastAttemptAt becomes
    /// now. An unknown id returns without writing.
    /// </summary>
    public void UpdateStatus(string id, SyncItemStatus status)
    {
        lock (_lock)
        {
            var items = Load();
            var idx = items.FindIndex(i => i.Id == id);
            if (idx < 0)
            {
                return;
            }

            var item = items[idx];
            items[idx] = item with
            {
                Status = status,
                AttemptCount = item.AttemptCount + 1,
                LastAttemptAt = DateTimeOffset.UtcNow
            };
            Save(items);
        }
    }

    /// <summary>
    /// Once the incremented attempt count reaches maxAttempts, the item becomes Failed with no
    /// retry time; below that, it goes back to Pending with the given retry time. For example, with
    /// maxAttempts 3 and AttemptCount 2, nextAttempt is 3, so the item is marked Failed.
    /// </summary>
    public void RecordFailure(string id, string error, DateTimeOffset nextRetryAt, int maxAttempts)
    {
        lock (_lock)
        {
            var items = Load();
            var idx = items.FindIndex(i => i.Id == id);
            if (idx < 0)
            {
                return;
            }

            var item = items[idx];
            var nextAttempt = item.AttemptCount + 1;
            items[idx] = item with
            {
                AttemptCount = nextAttempt,
                LastAttemptAt = DateTimeOffset.UtcNow,
                LastError = Truncate(error, 500),
                NextRetryAt = nextAttempt >= maxAttempts ? null : nextRetryAt,
                Status = nextAttempt >= maxAttempts ? SyncItemStatus.Failed : SyncItemStatus.Pending
            };
            Save(items);
        }
    }

    public void Remove(string id)
    {
        lock (_lock)
        {
            var items = Load();
            // Removes every item with this id; if none match, the unchanged list is still written
            // back.
            items.RemoveAll(i => i.Id == id);
            Save(items);
        }
    }

    /// <summary>
    /// Keeps the first maxLength characters, so a 700-character error is stored as its first 500.
    /// </summary>
    private static string Truncate(string value, int maxLength) =>
        value.Length <= maxLength ? value : value[..maxLength];

    /// <summary>
    /// Called only while _lock is held, and returns a new mutable list that callers edit and then
    /// pass to Save.
    /// </summary>
    private List<SyncQueueItem> Load()
    {
        try
        {
            if (!File.Exists(_filePath))
            {
                return new List<SyncQueueItem>();
            }

            var json = File.ReadAllText(_filePath);
            return JsonSerializer.Deserialize<List<SyncQueueItem>>(json) ?? new List<SyncQueueItem>();
        }
        catch (Exception ex)
        {
            _logger.Warning("Failed to load local sync queue; starting empty.", ("error", ex.Message));
            return new List<SyncQueueItem>();
        }
    }

    private void Save(List<SyncQueueItem> items)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_filePath)!);
            var json = JsonSerializer.Serialize(items, new JsonSerializerOptions { WriteIndented = true });
            File.WriteAllText(_filePath, json);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Failed to persist local sync queue.");
        }
    }
}
