using CalleRio.Core.Models;

namespace CalleRio.Core.Abstractions;

/// <summary>
/// Feature flags that switch pages and features on or off.
/// </summary>
public interface IFeatureFlagService
{
    event EventHandler? FlagsChanged;

    bool IsEnabled(string flagKey);

    IReadOnlyDictionary<string, bool> GetAll();

    void SetOverride(string flagKey, bool enabled);
}
