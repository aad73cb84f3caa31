/*
 * Checks how a gaming readiness evaluation turns a diagnostic run and the current display mode
 * into an overall state, reasons, recommendations, unknown areas and a hardware profile. Findings
 * and categories come from the GamingCenterRulesTests helpers.
 */
using CalleRio.Core.Models;
using CalleRio.Core.Rules;
using static CalleRio.Tests.Core.GamingCenterRulesTests;

namespace CalleRio.Tests.Core;

public class GamingReadinessRulesTests
{
    /// <summary>
    /// The display tuple (1920, 1080, 144) is the source of DisplayRefreshHz in the profile.
    /// </summary>
    private static GamingReadinessResult Evaluate(params DiagnosticCategoryResult[] categories) => GamingReadinessRules.Evaluate(
        new DiagnosticRunResult { OverallStatus = HealthStatus.Unknown, Categories = categories, CompletedAt = Now }, (1920, 1080, 144), Now);

    [Fact]
    public void Warnings_decide_attention_unknown_areas_hold_back_ready_and_driver_findings_are_left_out()
    {
        // A Critical driver category does not stop Ready, and the processor's Good status is
        // copied into the profile.
        var driversOnly = Evaluate(
            Category(DiagnosticCategory.Processor, HealthStatus.Good, Finding(FindingSeverity.Informational, "ok")),
            Category(DiagnosticCategory.Drivers, HealthStatus.Critical, Finding(FindingSeverity.Critical, "driver missing", "Install it.")));
        Assert.Equal(GamingReadinessState.Ready, driversOnly.OverallState);
        Assert.Equal((HealthStatus?)HealthStatus.Good, driversOnly.HardwareProfile.ProcessorStatus);
        Assert.Equal(144, driversOnly.HardwareProfile.DisplayRefreshHz);

        // One Unknown area turns the state Unknown and is named in Unknowns.
        var unknownNetwork = Evaluate(
            Category(DiagnosticCategory.Processor, HealthStatus.Good),
            Category(DiagnosticCategory.Network, HealthStatus.Unknown));
        Assert.Equal(GamingReadinessState.Unknown, unknownNetwork.OverallState);
        Assert.Equal(["Network"], unknownNetwork.Unknowns);

        // A Warning finding makes the state Attention even with Network unknown. Only that
        // warning's description and recommendation are carried over; the Informational finding
        // adds neither.
        var attention = Evaluate(
            Category(DiagnosticCategory.Storage, HealthStatus.Attention,
                Finding(FindingSeverity.Warning, "drive warning", "Back up."),
                Finding(FindingSeverity.Informational, "capacity fine")),
            Category(DiagnosticCategory.Network, HealthStatus.Unknown));
        Assert.Equal(GamingReadinessState.Attention, attention.OverallState);
        Assert.Equal(["drive warning"], attention.Reasons);
        Assert.Equal(["Back up."], attention.Recommendations);
        Assert.Equal(["Network"], attention.Unknowns);

        // With no run, the state is Unknown and the profile statuses stay null.
        var noRun = GamingReadinessRules.Evaluate(null, (null, null, null), Now);
        Assert.Equal(GamingReadinessState.Unknown, noRun.OverallState);
        Assert.Null(noRun.HardwareProfile.StorageStatus);
    }
}
