/*
 * Persists a single PersistedAppState as indented JSON in activation-state.json, in a "CalleRio"
 * folder under the user's local application data unless a directory override is given. Load
 * returns a fresh default state when the file is absent, when it deserializes to null, or when any
 * read or parse exception occurs, logging a warning only in that last case. Save creates the
 * directory first and logs failures rather than throwing them.
 */
using System.Text.Json;
using CalleRio.Core.Abstractions;

namespace CalleRio.Services.Local;

public sealed class LocalStateStore
{
    private readonly string _directoryPath;
    private readonly string _filePath;
    private readonly IAppLogger _logger;

    public LocalStateStore(IAppLogger logger, string? directoryOverride = null)
    {
        _logger = logger;
        _directoryPath = directoryOverride
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CalleRio");
        _filePath = Path.Combine(_directoryPath, "activation-state.json");
    }

    public PersistedAppState Load()
    {
        try
        {
            if (!File.Exists(_filePath))
            {
                return new PersistedAppState();
            }

            var json = File.ReadAllText(_filePath);
            var state = JsonSerializer.Deserialize<PersistedAppState>(json);
            // A file holding the JSON literal null deserializes to null, so fall back to a default
            // state.
            return state ?? new PersistedAppState();
        }
        catch (Exception ex)
        {
            _logger.Warning("Failed to load local activation state; starting unactivated.", ("error", ex.Message));
            return new PersistedAppState();
        }
    }

    public void Save(PersistedAppState state)
    {
        try
        {
            Directory.CreateDirectory(_directoryPath);
            var json = JsonSerializer.Serialize(state, new JsonSerializerOptions { WriteIndented = true });
            File.WriteAllText(_filePath, json);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Failed to persist local activation state.");
        }
    }
}
