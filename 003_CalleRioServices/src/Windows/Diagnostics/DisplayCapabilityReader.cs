using System.Management;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;

namespace CalleRio.Services.Windows.Diagnostics;

/// <summary>
/// Reads a monitor's reported preferred/native display mode. Used ONLY to provide clean display
/// context — it is never treated as a graphics defect, and the current refresh rate is
/// measured separately.
/// </summary>
public sealed class DisplayCapabilityReader
{
    private readonly CimQuery m_cim;
    private readonly IAppLogger m_logger;

    public DisplayCapabilityReader(CimQuery cim, IAppLogger logger)
    {
        m_cim = cim;
        m_logger = logger;
    }

    /// <summary>
    /// Reads the first monitor's <c>IsPreferredSourceMode</c> entry. Falls back to
    /// <c>Undetected</c> when no monitor exposes one, or when the preferred mode's dimensions
    /// are missing/zero.
    /// </summary>
    public (int? PreferredWidthPixels, int? PreferredHeightPixels, int? PreferredRefreshRateHz, DetectionMethod Method) TryGetPreferredMode()
    {
        try
        {
            // WmiMonitorListedSupportedSourceModes reports every mode the EDID claims to
            // support; the entry flagged IsPreferredSourceMode is the monitor's reported
            // preferred/native resolution.
            var monitors = m_cim.TryGetAll(
                "SELECT * FROM WmiMonitorListedSupportedSourceModes",
                "root\\wmi");
            // Only the first monitor returned is inspected; other monitors are ignored.
            var firstMonitor = monitors.FirstOrDefault();
            if (firstMonitor is null)
            {
                return (null, null, null, DetectionMethod.Undetected);
            }

            var modes = firstMonitor["MonitorSourceModes"] as ManagementBaseObject[];
            if (modes is null)
            {
                return (null, null, null, DetectionMethod.Undetected);
            }

            foreach (var mode in modes)
            {
                // A mode counts only when the flag is literally boolean true; a missing or null
                // value is skipped.
                if (mode["IsPreferredSourceMode"] is not true)
                {
                    continue;
                }

                var width = CimQuery.GetUInt(mode, "HorizontalActivePixels");
                var height = CimQuery.GetUInt(mode, "VerticalActivePixels");
                // A preferred mode with missing or zero size yields Undetected rather than a
                // partial result.
                if (width is null or <= 0 || height is null or <= 0)
                {
                    return (null, null, null, DetectionMethod.Undetected);
                }

                var refreshRate = TryComputeRefreshRate(mode);
                // Width and height can still be returned when the refresh rate is unknown.
                return ((int) width.Value, (int) height.Value, refreshRate, DetectionMethod.Real);
            }

            return (null, null, null, DetectionMethod.Undetected);
        }
        catch (Exception ex)
        {
            m_logger.Warning("Could not read monitor preferred resolution.", ("error", ex.Message));
            return (null, null, null, DetectionMethod.Undetected);
        }
    }

    private static int? TryComputeRefreshRate(ManagementBaseObject mode)
    {
        var numerator = CimQuery.GetUInt(mode, "VerticalRefreshRateNumerator");
        var denominator = CimQuery.GetUInt(mode, "VerticalRefreshRateDenominator");

        // Both parts must be positive, which also prevents division by zero.
        if (numerator is null or <= 0 || denominator is null or <= 0)
        {
            return null;
        }

        // The refresh rate is a rational number; for example 59940/1000 = 59.94 rounds to 60, and
        // 60/1 gives 60.
        return (int) Math.Round((double) numerator.Value / denominator.Value, MidpointRounding.AwayFromZero);
    }
}
