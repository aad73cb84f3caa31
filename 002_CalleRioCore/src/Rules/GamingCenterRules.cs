/*
 * Derives gaming dashboard text from the last diagnostic run. BuildRecommendations and
 * DescribeCurrentCondition look only at the categories in RelevantCategories. TopFindingFor and
 * StatusFor look up any single category, whether or not it is in that list. Each method treats a
 * null run as no data and returns an empty list, a prompt message or null.
 */
using CalleRio.Core.Models;

namespace CalleRio.Core.Rules;

public static class GamingCenterRules
{
    /// <summary>
    /// This list includes Drivers, unlike the list GamingReadinessRules filters by.
    /// </summary>
    public static readonly IReadOnlyList<DiagnosticCategory> RelevantCategories = new[]
    {
        DiagnosticCategory.Processor, DiagnosticCategory.Memory, DiagnosticCategory.Storage,
        DiagnosticCategory.Graphics, DiagnosticCategory.Display, DiagnosticCategory.Drivers,
        DiagnosticCategory.Windows, DiagnosticCategory.Network
    };

    public static IReadOnlyList<string> BuildRecommendations(DiagnosticRunResult? lastRun)
    {
        if (lastRun is null) return Array.Empty<string>();

        var recommendations = new List<string>();
        // Order follows the run's categories and then their findings. Info-level findings and
        // findings without a recommendation are skipped, and Distinct keeps the first copy of
        // repeated recommendation text.
        recommendations.AddRange(lastRun.Categories
            .Where(c => RelevantCategories.Contains(c.Category))
            .SelectMany(c => c.Findings)
            .Where(f => f.Severity is FindingSeverity.Critical or FindingSeverity.Warning && f.Recommendation is not null)
            .Select(f => f.Recommendation!)
            .Distinct());

        return recommendations;
    }

    public static string DescribeCurrentCondition(DiagnosticRunResult? lastRun)
    {
        if (lastRun is null)
            return "Run Check My PC or Gaming Readiness to see your current gaming condition.";

        var gamingCategories = lastRun.Categories.Where(c => RelevantCategories.Contains(c.Category)).ToList();
        // Counts categories, not findings, so a category with three warnings counts once.
        var needAttention = gamingCategories.Count(c => c.Status is HealthStatus.Warning or HealthStatus.Critical);
        var unknown = gamingCategories.Count(c => c.Status == HealthStatus.Unknown);

        // Attention outranks unknowns. For example, one Warning category plus two Unknown ones
        // yields the singular "1 gaming-relevant area needs attention."
        if (needAttention > 0)
            return needAttention == 1 ? "1 gaming-relevant area needs attention." : $"{needAttention} gaming-relevant areas need attention.";
        if (unknown > 0)
            return "Most gaming-relevant areas look fine; some information could not be determined.";
        return "No gaming-relevant issues were found in your last check.";
    }

    /// <summary>
    /// Only the first entry for the category is examined. Null comes back when the category is
    /// absent or has no Warning or Critical finding. Ordering uses the severity enum's values, and
    /// equal severities keep their original order because OrderByDescending is stable.
    /// </summary>
    public static DiagnosticFinding? TopFindingFor(DiagnosticRunResult? lastRun, DiagnosticCategory category)
    {
        if (lastRun is null) return null;

        var categoryResult = lastRun.Categories.FirstOrDefault(c => c.Category == category);
        return categoryResult?.Findings
            .Where(f => f.Severity is FindingSeverity.Critical or FindingSeverity.Warning)
            .OrderByDescending(f => f.Severity)
            .FirstOrDefault();
    }

    /// <summary>
    /// Null means either there is no run or the run has no entry for that category.
    /// </summary>
    public static HealthStatus? StatusFor(DiagnosticRunResult? lastRun, DiagnosticCategory category)
    {
        if (lastRun is null) return null;
        return lastRun.Categories.FirstOrDefault(c => c.Category == category)?.Status;
    }
}
