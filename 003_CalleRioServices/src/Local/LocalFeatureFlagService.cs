/*
 * Keeps feature flags in memory, seeded from the platform defaults; overrides last only for the
 * life of the process.
 */
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;

namespace CalleRio.Services.Local;

/// <summary>In-memory feature flags, seeded from <see cref="FeatureFlagKeys.PlatformDefaults"/>.</summary>
public sealed class LocalFeatureFlagService : IFeatureFlagService
{
    /// <summary>
    /// Copies the defaults, so SetOverride changes this instance and not the shared source.
    /// </summary>
    private readonly Dictionary<string, bool> _flags = new(FeatureFlagKeys.PlatformDefaults);

    public event EventHandler? FlagsChanged;

    /// <summary>
    /// Keys that are not present count as disabled.
    /// </summary>
    public bool IsEnabled(string flagKey) => _flags.TryGetValue(flagKey, out var value) && value;

    public IReadOnlyDictionary<string, bool> GetAll() => _flags;

    public void SetOverride(string flagKey, bool enabled)
    {
        _flags[flagKey] = enabled;
        FlagsChanged?.Invoke(this, EventArgs.Empty);
    }
}
