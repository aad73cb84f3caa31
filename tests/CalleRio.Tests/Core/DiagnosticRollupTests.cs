/*
 * Tests how DiagnosticRollup reduces findings to a category status and category statuses to an
 * overall status.
 */
using CalleRio.Core.Models;
using CalleRio.Core.Rules;

namespace CalleRio.Tests.Core;

public class DiagnosticRollupTests
{
    /// <summary>
    /// Only severity and confidence vary between findings, and confidence defaults to Certain.
    /// </summary>
    private static DiagnosticFinding Finding(FindingSeverity severity, ConfidenceLevel confidence = ConfidenceLevel.Certain) => new()
    {
        FindingId = "f",
        Category = DiagnosticCategory.Processor,
        Title = "t",
        Description = "d",
        Evidence = "e",
        Confidence = confidence,
        Severity = severity,
        Timestamp = DateTimeOffset.Now,
        Source = "test"
    };

    [Fact]
    public void Category_status_takes_the_most_serious_finding_and_needs_a_firm_one_for_good()
    {
        // An empty list gives Unknown, and the worst severity wins, with Warning mapping to
        // Attention. An informational finding gives Good at Likely or Certain confidence but
        // Unknown at Possible.
        Assert.Equal(HealthStatus.Unknown, DiagnosticRollup.ComputeCategoryStatus([]));
        Assert.Equal(HealthStatus.Critical, DiagnosticRollup.ComputeCategoryStatus([Finding(FindingSeverity.Attention), Finding(FindingSeverity.Critical)]));
        Assert.Equal(HealthStatus.Attention, DiagnosticRollup.ComputeCategoryStatus([Finding(FindingSeverity.Informational), Finding(FindingSeverity.Warning)]));
        Assert.Equal(HealthStatus.Good, DiagnosticRollup.ComputeCategoryStatus([Finding(FindingSeverity.Informational, ConfidenceLevel.Likely)]));
        Assert.Equal(HealthStatus.Unknown, DiagnosticRollup.ComputeCategoryStatus([Finding(FindingSeverity.Informational, ConfidenceLevel.Possible)]));
    }

    [Fact]
    public void Overall_status_is_good_only_when_every_category_is_good()
    {
        // An empty list gives Unknown, and Healthy counts as good. A single Unknown blocks Good, a
        // problem outranks Unknown, and Critical outranks Attention.
        Assert.Equal(HealthStatus.Unknown, DiagnosticRollup.ComputeOverallStatus([]));
        Assert.Equal(HealthStatus.Good, DiagnosticRollup.ComputeOverallStatus([HealthStatus.Good, HealthStatus.Healthy]));
        Assert.Equal(HealthStatus.Unknown, DiagnosticRollup.ComputeOverallStatus([HealthStatus.Good, HealthStatus.Unknown]));
        Assert.Equal(HealthStatus.Attention, DiagnosticRollup.ComputeOverallStatus([HealthStatus.Unknown, HealthStatus.Warning]));
        Assert.Equal(HealthStatus.Critical, DiagnosticRollup.ComputeOverallStatus([HealthStatus.Attention, HealthStatus.Critical]));
    }
}
