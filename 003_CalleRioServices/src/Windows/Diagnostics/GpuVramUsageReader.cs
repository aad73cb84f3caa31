using System.Diagnostics;
using CalleRio.Core.Abstractions;

namespace CalleRio.Services.Windows.Diagnostics;

public sealed class GpuVramUsageReader(IAppLogger logger)
{
    /// <summary>
    /// Sums "Dedicated Usage" across every instance of the "GPU Adapter
    /// Memory" category — one aggregate across all GPU adapters, which is
    /// what a "is VRAM nearly full" check actually wants.
    /// </summary>
    public long? TryReadDedicatedUsageBytes()
    {
        try
        {
            if (!PerformanceCounterCategory.Exists("GPU Adapter Memory"))
                return null;

            // Each instance is read from a freshly opened counter with a single NextValue call, no
            // baseline read first.
            var category = new PerformanceCounterCategory("GPU Adapter Memory");
            var instanceNames = category.GetInstanceNames();
            if (instanceNames.Length == 0)
                return null;

            long totalBytes = 0;
            var anyValid = false;

            foreach (var instanceName in instanceNames)
            {
                // A failing instance is logged and skipped; the total covers only instances that
                // were read.
                try
                {
                    using var counter = new PerformanceCounter("GPU Adapter Memory", "Dedicated Usage", instanceName, readOnly: true);
                    // The float value is truncated to whole bytes before summing.
                    totalBytes += (long)counter.NextValue();
                    anyValid = true;
                }
                catch (Exception ex)
                {
                    logger.Warning("Could not read a GPU Adapter Memory counter instance.", ("instance", instanceName), ("error", ex.Message));
                }
            }

            // Null when no instance could be read, so a real total of 0 stays distinct from
            // unknown.
            return anyValid ? totalBytes : null;
        }
        catch (Exception ex)
        {
            logger.Warning("Could not read GPU dedicated memory usage.", ("error", ex.Message));
            return null;
        }
    }
}
