/*
 * Compares an installed driver version with an official one as text, not as version numbers. A
 * blank installed version gives Unknown; a blank official version gives InstalledVersionKnown.
 */
using CalleRio.Core.Models;

namespace CalleRio.Core.Rules;

public static class DriverVersionComparisonRules
{
    public static DriverVersionComparisonState Compare(string? installedVersion, string? officialVersion)
    {
        if (string.IsNullOrWhiteSpace(installedVersion))
            return DriverVersionComparisonState.Unknown;

        if (string.IsNullOrWhiteSpace(officialVersion))
            return DriverVersionComparisonState.InstalledVersionKnown;

        // Only surrounding whitespace and letter case are ignored. So "1.2.0" against "1.2" does
        // not match and gives UpdatePotentiallyAvailable.
        var matches = string.Equals(installedVersion.Trim(), officialVersion.Trim(), StringComparison.OrdinalIgnoreCase);
        return matches ? DriverVersionComparisonState.OfficialVersionVerified : DriverVersionComparisonState.UpdatePotentiallyAvailable;
    }
}
