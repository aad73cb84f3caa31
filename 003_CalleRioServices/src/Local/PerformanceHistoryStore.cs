/*
 * Records PerformanceHistoryEntry items in performance-history.json as a list that holds at most
 * the latest 50. One lock guards both reading and appending, so each append's load, add, trim and
 * save sequence runs as a unit within this instance. An absent or corrupt file is treated as
 * empty, and save errors are logged without being rethrown.
 */
using System.Text.Json;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;

namespace CalleRio.Services.Local;

public sealed class PerformanceHistoryStore : IPerformanceHistoryStore
{
    private const int MaxEntries = 50;

    private readonly string _filePath;
    private readonly IAppLogger _logger;
    private readonly object _lock = new();

    public PerformanceHistoryStore(IAppLogger logger, string? directoryOverride = null)
    {
        _logger = logger;
        var dir = directoryOverride
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CalleRio");
        _filePath = Path.Combine(dir, "performance-history.json");
    }

    public IReadOnlyList<PerformanceHistoryEntry> GetHistory()
    {
        lock (_lock)
        {
            try
            {
                if (!File.Exists(_filePath))
                {
                    return Array.Empty<PerformanceHistoryEntry>();
                }

                var json = File.ReadAllText(_filePath);
                // A file containing the JSON literal null yields an empty list instead of null.
                return JsonSerializer.Deserialize<List<PerformanceHistoryEntry>>(json) ?? new();
            }
            catch (Exception ex)
            {
                _logger.Warning("Could not read performance history; starting empty.", ("error", ex.Message));
                return Array.Empty<PerformanceHistoryEntry>();
            }
        }
    }

    public void Append(PerformanceHistoryEntry entry)
    {
        lock (_lock)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_filePath)!);
                // The nested lock inside GetHistory succeeds because the same thread already holds
                // it. An unreadable file yields an empty list here, so the save replaces whatever
                // was on disk.
                var items = GetHistory().ToList();
                items.Add(entry);
                if (items.Count > MaxEntries)
                {
                    // Trims from the front: 52 items skip 2, so the two oldest go and the last 50
                    // remain.
                    items = items.Skip(items.Count - MaxEntries).ToList();
                }

                var json = JsonSerializer.Serialize(items, new JsonSerializerOptions { WriteIndented = true });
                File.WriteAllText(_filePath, json);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to persist performance history entry.");
            }
        }
    }
}
