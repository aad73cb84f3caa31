/*
 * Identifies a GPU vendor from its adapter name by upper-casing it and checking for marker
 * substrings, NVIDIA first, then AMD, then Intel. The first list with a hit wins and is reported
 * as Certain. A missing adapter, a blank name, or a name with no hit yields Unknown with Possible
 * confidence. Evidence always quotes the name as originally reported.
 */
using CalleRio.Core.Models;

namespace CalleRio.Core.Rules;

public static class GpuVendorRules
{
    /// <summary>
    /// Markers must stay upper case because matching runs against the upper-cased name. A name
    /// containing markers from two lists goes to whichever vendor is checked earlier.
    /// </summary>
    private static readonly string[] NvidiaMarkers = ["NVIDIA", "GEFORCE", "QUADRO", "TESLA", "RTX", "GTX"];
    /// <summary>
    /// Because of its trailing space, "ATI " matches only where those letters are followed by a
    /// space.
    /// </summary>
    private static readonly string[] AmdMarkers = ["AMD", "RADEON", "ATI "];
    private static readonly string[] IntelMarkers = ["INTEL", "IRIS", "UHD GRAPHICS", "ARC A", "ARC B"];

    public static GpuVendorIdentification Identify(GpuAdapterInfo? adapter)
    {
        if (adapter is null || string.IsNullOrWhiteSpace(adapter.Name))
        {
            return new()
            {
                Vendor = GpuVendor.Unknown,
                Confidence = ConfidenceLevel.Possible,
                Evidence = "No GPU adapter was detected.",
            };
        }

        var name = adapter.Name.ToUpperInvariant();

        if (NvidiaMarkers.Any(name.Contains))
        {
            return new()
            {
                Vendor = GpuVendor.Nvidia,
                Confidence = ConfidenceLevel.Certain,
                Evidence = $"GPU name \"{adapter.Name}\" matches a known NVIDIA marker.",
            };
        }

        if (AmdMarkers.Any(name.Contains))
        {
            return new()
            {
                Vendor = GpuVendor.Amd,
                Confidence = ConfidenceLevel.Certain,
                Evidence = $"GPU name \"{adapter.Name}\" matches a known AMD marker.",
            };
        }

        if (IntelMarkers.Any(name.Contains))
        {
            return new()
            {
                Vendor = GpuVendor.Intel,
                Confidence = ConfidenceLevel.Certain,
                Evidence = $"GPU name \"{adapter.Name}\" matches a known Intel marker.",
            };
        }

        return new()
        {
            Vendor = GpuVendor.Unknown,
            Confidence = ConfidenceLevel.Possible,
            Evidence = $"GPU name \"{adapter.Name}\" did not match a recognized vendor marker.",
        };
    }
}
