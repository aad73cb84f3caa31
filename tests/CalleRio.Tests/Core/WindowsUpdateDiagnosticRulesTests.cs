/*
 * Checks WindowsUpdateDiagnosticRules.EvaluateStatus over combinations of two nullable flags,
 * where null means the value could not be read.
 */
using CalleRio.Core.Models;
using CalleRio.Core.Rules;

namespace CalleRio.Tests.Core;

public class WindowsUpdateDiagnosticRulesTests
{
    private static readonly DateTimeOffset Now = new(2025, 6, 1, 12, 0, 0, TimeSpan.Zero);

    [Fact]
    public void Pending_restart_comes_before_a_disabled_service_and_only_two_unread_values_are_undetermined()
    {
        // Local helper fixes the clock and keeps only the description text.
        string Describe(bool? serviceDisabled, bool? rebootPending) =>
            WindowsUpdateDiagnosticRules.EvaluateStatus(serviceDisabled, rebootPending, Now).Description;

        // A pending restart wins over a disabled service, and a disabled service wins over an
        // unread restart flag. The status is undetermined only when both values are null; an
        // unread service flag with no pending restart counts as no problem.
        Assert.Equal("Windows reports updates that require a restart.", Describe(true, true));
        Assert.Equal("The Windows Update service is disabled.", Describe(true, false));
        Assert.Equal("The Windows Update service is disabled.", Describe(true, null));
        Assert.Equal("Windows Update status could not be determined.", Describe(null, null));
        Assert.Equal("Windows Update reports no current problems.", Describe(null, false));

        var fine = WindowsUpdateDiagnosticRules.EvaluateStatus(false, false, Now);
        // A clean result is Informational at Likely confidence, while a pending restart alone
        // raises Attention.
        Assert.Equal((FindingSeverity.Informational, ConfidenceLevel.Likely), (fine.Severity, fine.Confidence));
        Assert.Equal(FindingSeverity.Attention, WindowsUpdateDiagnosticRules.EvaluateStatus(false, true, Now).Severity);
    }
}
