// Stand-in for System.Diagnostics.PerformanceCounter on the Windows host: answers from the samples
// listed under "counters" in the JSON file named by CALLERIO_HOST_DATA.
using WindowsHost;

namespace System.Diagnostics;

/// <summary>
/// A performance counter category listed in the host data.
/// </summary>
public sealed class PerformanceCounterCategory
{
    private readonly HostData _data;
    private readonly string _categoryName;

    public PerformanceCounterCategory(string categoryName)
    {
        _data = HostData.Load();
        _categoryName = categoryName;
    }

    public static bool Exists(string categoryName) => HostData.Load().Counters.ContainsKey(categoryName);

    /// <summary>
    /// Every instance listed under any of the category's counters, in file order.
    /// </summary>
    public string[] GetInstanceNames()
    {
        if (!_data.Counters.TryGetValue(_categoryName, out var counters))
        {
            throw new InvalidOperationException($"Category does not exist: {_categoryName}");
        }

        return counters.Values.SelectMany(c => c.Keys).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
    }
}

/// <summary>
/// One counter instance. Each counter object starts at the first listed sample.
/// </summary>
public sealed class PerformanceCounter : IDisposable
{
    private readonly float[] _samples;
    private int _next;

    public PerformanceCounter(string categoryName, string counterName, string instanceName, bool readOnly)
    {
        HostData data = HostData.Load();
        if (!data.Counters.TryGetValue(categoryName, out var counters) ||
            !counters.TryGetValue(counterName, out var instances) ||
            !instances.TryGetValue(instanceName, out float[]? samples) ||
            samples.Length == 0)
        {
            throw new InvalidOperationException($"No samples listed for {categoryName}/{counterName}/{instanceName}.");
        }

        _samples = samples;
    }

    /// <summary>
    /// The listed samples in turn, then the last one again.
    /// </summary>
    public float NextValue() => _samples[Math.Min(_next++, _samples.Length - 1)];

    public void Dispose()
    {
    }
}
