/*
 * Folds findings into one status per category, and category statuses into one overall status,
 * ranked Critical, then Attention, then Good, then Unknown. An empty list is Unknown at both
 * levels.
 */
using CalleRio.Core.Models;
namespace CalleRio.Core.Rules;
public static class DiagnosticRollup
{
    public static HealthStatus ComputeCategoryStatus(IReadOnlyList<DiagnosticFinding> findings)
    {
        if (findings.Count == 0)
        {
            return HealthStatus.Unknown;
        }

        if (findings.Any(f => f.Severity == FindingSeverity.Critical))
        {
            return HealthStatus.Critical;
        }

        if (findings.Any(f => f.Severity == FindingSeverity.Attention))
        {
            return HealthStatus.Attention;
        }

        // Good needs at least one finding above Possible confidence. A category holding only
        // Possible findings, such as the unavailable-data ones, stays Unknown.
        if (!findings.All(f => f.Confidence == ConfidenceLevel.Possible))
        {
            return HealthStatus.Good;
        }

        return HealthStatus.Unknown;
    }

    public static HealthStatus ComputeOverallStatus(IReadOnlyList<HealthStatus> categoryStatuses)
    {
        if (categoryStatuses.Count == 0)
        {
            return HealthStatus.Unknown;
        }

        if (categoryStatuses.Contains(HealthStatus.Critical))
        {
            return HealthStatus.Critical;
        }

        if (categoryStatuses.Contains(HealthStatus.Attention))
        {
            return HealthStatus.Attention;
        }

        // A single Unknown category keeps the overall result from being Good, even when every
        // other category is Good.
        if (!categoryStatuses.Contains(HealthStatus.Unknown))
        {
            return HealthStatus.Good;
        }

        return HealthStatus.Unknown;
    }
}
