/*
 * Names each feature flag as a string constant and maps every one of them to a default in a
 * read-only dictionary that is built once for the class.
 */
namespace CalleRio.Core.Models;

/// <summary>
/// Per-module feature gating keys and their platform-level defaults.
/// <see cref="RemoteSupport"/> is off by default.
/// </summary>
public static class FeatureFlagKeys
{
    public const string DisplayDoctor = "DisplayDoctor";
    public const string GraphicsDoctor = "GraphicsDoctor";
    public const string DriverCenter = "DriverCenter";
    public const string StorageHealth = "StorageHealth";
    public const string MemoryHealth = "MemoryHealth";
    public const string Optimization = "Optimization";
    public const string BIOSAssistant = "BIOSAssistant";
    public const string ServiceRequests = "ServiceRequests";
    public const string CloudSync = "CloudSync";
    public const string HealthScore = "HealthScore";

    /// <summary>
    /// Disabled by default.
    /// </summary>
    public const string RemoteSupport = "RemoteSupport";

    /// <summary>
    /// Keys reuse the constants above, so each flag has one spelling. Ten flags default to true and
    /// only RemoteSupport to false. The default Dictionary comparer is case-sensitive, and its
    /// indexer throws KeyNotFoundException for an unlisted key, whereas TryGetValue does not.
    /// </summary>
    public static IReadOnlyDictionary<string, bool> PlatformDefaults { get; } =
        new Dictionary<string, bool>
        {
            [DisplayDoctor] = true,
            [GraphicsDoctor] = true,
            [DriverCenter] = true,
            [StorageHealth] = true,
            [MemoryHealth] = true,
            [Optimization] = true,
            [BIOSAssistant] = true,
            [ServiceRequests] = true,
            [CloudSync] = true,
            [HealthScore] = true,
            [RemoteSupport] = false,
        };
}
