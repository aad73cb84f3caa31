/*
 * Checks the Gaming Center rules that read a diagnostic run: the top finding and status per
 * category, the merged recommendation list, and the one-line condition summary. Now, Finding and
 * Category are internal so GamingReadinessRulesTests can import them with using static. Runs are
 * built only from categories, so each case states exactly which areas and severities exist.
 */
using CalleRio.Core.Models;
using CalleRio.Core.Rules;

namespace CalleRio.Tests.Core;

public class GamingCenterRulesTests
{
    /// <summary>
    /// Fixed instant, so timestamps on findings are repeatable across both test classes.
    /// </summary>
    internal static readonly DateTimeOffset Now = new(2025, 6, 1, 12, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// The description doubles as FindingId, so cases pick out findings by description. Category,
    /// title, evidence, confidence and source are fixed and play no part in the assertions.
    /// </summary>
    internal static DiagnosticFinding Finding(FindingSeverity severity, string description, string? recommendation = null) => new()
    {
        FindingId = description,
        Category = DiagnosticCategory.Processor,
        Title = "t",
        Description = description,
        Recommendation = recommendation,
        Evidence = "e",
        Confidence = ConfidenceLevel.Certain,
        Severity = severity,
        Timestamp = Now,
        Source = "test"
    };

    /// <summary>
    /// Accepts any number of findings, including none, which the condition cases use to judge
    /// status alone.
    /// </summary>
    internal static DiagnosticCategoryResult Category(DiagnosticCategory category, HealthStatus status, params DiagnosticFinding[] findings) =>
        new() { Category = category, Status = status, Findings = findings };

    /// <summary>
    /// OverallStatus is always Unknown here, so the assertions rest only on the categories passed
    /// in.
    /// </summary>
    private static DiagnosticRunResult Run(params DiagnosticCategoryResult[] categories) =>
        new() { OverallStatus = HealthStatus.Unknown, Categories = categories, CompletedAt = Now };

    [Fact]
    public void Top_finding_is_the_most_severe_warning_of_the_category()
    {
        var run = Run(
            Category(DiagnosticCategory.Storage, HealthStatus.Critical,
                Finding(FindingSeverity.Informational, "fine"),
                Finding(FindingSeverity.Warning, "warm"),
                Finding(FindingSeverity.Critical, "failing"),
                Finding(FindingSeverity.Critical, "also failing")),
            Category(DiagnosticCategory.Memory, HealthStatus.Good, Finding(FindingSeverity.Informational, "ok")));

        // With two Critical findings, the first in list order is returned. A category with only
        // Informational findings, or one that is absent, yields null.
        Assert.Equal("failing", GamingCenterRules.TopFindingFor(run, DiagnosticCategory.Storage)?.Description);
        Assert.Null(GamingCenterRules.TopFindingFor(run, DiagnosticCategory.Memory));
        Assert.Null(GamingCenterRules.TopFindingFor(run, DiagnosticCategory.Network));
        // Status comes straight from the category; an absent category or a null run yields null.
        Assert.Equal(HealthStatus.Critical, GamingCenterRules.StatusFor(run, DiagnosticCategory.Storage));
        Assert.Null(GamingCenterRules.StatusFor(run, DiagnosticCategory.Network));
        Assert.Null(GamingCenterRules.TopFindingFor(null, DiagnosticCategory.Storage));
    }

    [Fact]
    public void Recommendations_come_once_each_from_warnings_in_gaming_relevant_areas_including_drivers()
    {
        var run = Run(
            Category(DiagnosticCategory.Storage, HealthStatus.Critical,
                Finding(FindingSeverity.Critical, "a", "Back up your data."),
                Finding(FindingSeverity.Warning, "b", "Back up your data."),
                Finding(FindingSeverity.Warning, "c"),
                Finding(FindingSeverity.Informational, "d", "Nothing to do.")),
            Category(DiagnosticCategory.RecentHardwareEvents, HealthStatus.Critical, Finding(FindingSeverity.Critical, "e", "Check the event log.")),
            Category(DiagnosticCategory.Drivers, HealthStatus.Attention, Finding(FindingSeverity.Attention, "f", "Update the graphics driver.")));

        // The duplicate "Back up your data." appears once. A Warning without a recommendation and
        // an Informational one add nothing. RecentHardwareEvents is left out while Drivers is
        // included. A null run gives an empty list.
        Assert.Equal(["Back up your data.", "Update the graphics driver."], GamingCenterRules.BuildRecommendations(run));
        Assert.Empty(GamingCenterRules.BuildRecommendations(null));
    }

    [Fact]
    public void Condition_counts_areas_needing_attention_and_mentions_unknown_areas_only_otherwise()
    {
        // Critical and Warning areas count, giving 2. Unknown Display and Critical
        // RecentHardwareEvents are not counted.
        Assert.Equal("2 gaming-relevant areas need attention.", GamingCenterRules.DescribeCurrentCondition(Run(
            Category(DiagnosticCategory.Storage, HealthStatus.Critical),
            Category(DiagnosticCategory.Memory, HealthStatus.Warning),
            Category(DiagnosticCategory.Display, HealthStatus.Unknown),
            Category(DiagnosticCategory.RecentHardwareEvents, HealthStatus.Critical))));
        // A single Attention area uses the singular wording.
        Assert.Equal("1 gaming-relevant area needs attention.", GamingCenterRules.DescribeCurrentCondition(Run(
            Category(DiagnosticCategory.Drivers, HealthStatus.Attention))));
        // The unknown-information sentence appears only when no area needs attention.
        Assert.Equal("Most gaming-relevant areas look fine; some information could not be determined.", GamingCenterRules.DescribeCurrentCondition(Run(
            Category(DiagnosticCategory.Processor, HealthStatus.Good),
            Category(DiagnosticCategory.Graphics, HealthStatus.Unknown))));
        // A Critical RecentHardwareEvents area alone still reads as no issues.
        Assert.Equal("No gaming-relevant issues were found in your last check.", GamingCenterRules.DescribeCurrentCondition(Run(
            Category(DiagnosticCategory.Processor, HealthStatus.Good),
            Category(DiagnosticCategory.RecentHardwareEvents, HealthStatus.Critical))));
    }
}
