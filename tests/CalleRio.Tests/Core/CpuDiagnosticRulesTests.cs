/*
 * Tests how CpuDiagnosticRules turns the processor's reported status text and a sampled
 * utilization into findings, using a fixed timestamp.
 */
using CalleRio.Core.Models;
using CalleRio.Core.Rules;

namespace CalleRio.Tests.Core;

public class CpuDiagnosticRulesTests
{
    private static readonly DateTimeOffset Now = new(2025, 6, 1, 12, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// Every sample covers 10 readings over 10 seconds, so only the average and the peak vary.
    /// </summary>
    private static SampledMetric Sample(double average, double peak) =>
        new() { Average = average, Peak = peak, SampleCount = 10, Duration = TimeSpan.FromSeconds(10) };

    [Fact]
    public void Any_status_but_OK_is_critical_and_a_missing_one_is_undetermined()
    {
        // A lower-case "ok" still counts as OK and gives an informational finding at Certain
        // confidence.
        var ok = CpuDiagnosticRules.EvaluateStatus("ok", Now);
        Assert.Equal((FindingSeverity.Informational, ConfidenceLevel.Certain), (ok.Severity, ok.Confidence));

        // Any other reported status, such as Degraded, is critical and tells the user to contact
        // an engineer.
        var degraded = CpuDiagnosticRules.EvaluateStatus("Degraded", Now);
        Assert.Equal((FindingSeverity.Critical, "The processor is reporting a problem status."), (degraded.Severity, degraded.Description));
        Assert.Equal("Contact your computer engineer.", degraded.Recommendation);

        // A null, blank or UNKNOWN status cannot be judged, so confidence falls to Possible.
        Assert.All(new[] { null, " ", "UNKNOWN" }, status =>
            Assert.Equal(ConfidenceLevel.Possible, CpuDiagnosticRules.EvaluateStatus(status, Now).Confidence));
    }

    [Fact]
    public void Sampled_load_is_high_from_a_90_percent_average_whatever_the_peak()
    {
        // An average of 90 is high even with a modest peak of 92.
        var high = CpuDiagnosticRules.EvaluateSampledUtilization(Sample(90, 92), Now);
        Assert.Equal((FindingSeverity.Attention, "CPU usage was very high during the diagnostic window."), (high.Severity, high.Description));

        // An average of 89.4 stays informational despite a peak of 100, and the description rounds
        // it to 89%.
        var spiky = CpuDiagnosticRules.EvaluateSampledUtilization(Sample(89.4, 100), Now);
        Assert.Equal((FindingSeverity.Informational, "Average CPU utilization during the diagnostic window was 89%."), (spiky.Severity, spiky.Description));
    }
}
