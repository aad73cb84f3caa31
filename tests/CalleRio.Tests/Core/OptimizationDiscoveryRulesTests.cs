/*
 * Checks which optimization action cards are discovered from a last run, a temp clean-up preview
 * and startup items, plus their order and wording. In every case shown, gaming-review is present
 * and comes last.
 */
using CalleRio.Core.Models;
using CalleRio.Core.Rules;

namespace CalleRio.Tests.Core;

public class OptimizationDiscoveryRulesTests
{
    private static readonly DateTimeOffset Now = new(2025, 6, 1, 12, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// The fourth argument to Discover is always null here, so only the run, the preview and the
    /// startup items vary.
    /// </summary>
    private static IReadOnlyList<OptimizationAction> Discover(DiagnosticRunResult? lastRun = null, TempCleanupPreview? preview = null, params StartupItemInfo[] startup) =>
        OptimizationDiscoveryRules.Discover(lastRun, preview, startup, null);

    /// <summary>
    /// Free space defaults to 40%, which adds no low-space sentence, and every preview lists a
    /// single location.
    /// </summary>
    private static TempCleanupPreview Preview(long bytes, int files, double? freePercent = 40) =>
        new() { PotentiallyRemovableBytes = bytes, FileCount = files, Locations = ["%TEMP%"], SystemDriveFreePercent = freePercent };

    /// <summary>
    /// The Id joins classification and state, so each item in a case is distinct.
    /// </summary>
    private static StartupItemInfo Startup(StartupItemClassification classification, StartupItemState state) => new()
    {
        Id = classification + "-" + state,
        Name = "App",
        Source = StartupEntrySource.RegistryRunKey,
        Classification = classification,
        State = state,
        CanDisable = true
    };

    /// <summary>
    /// Wraps one finding in an Attention Windows category, which is where discovery reads restart
    /// evidence.
    /// </summary>
    private static DiagnosticRunResult WindowsRun(DiagnosticFinding finding) => new()
    {
        OverallStatus = HealthStatus.Attention,
        Categories = [new DiagnosticCategoryResult { Category = DiagnosticCategory.Windows, Status = HealthStatus.Attention, Findings = [finding] }],
        CompletedAt = Now
    };

    [Fact]
    public void Temp_clean_up_is_offered_from_50_MB_in_at_least_one_file()
    {
        // 50,000,000 bytes in 3 files is offered. 9.5% free adds the low-space sentence with the
        // percentage. One file uses the singular wording.
        var offered = Discover(preview: Preview(50_000_000, 3, freePercent: 9.5))[0];
        Assert.Equal("temp-cleanup", offered.Id);
        Assert.Equal("3 temporary files were found in approved temporary locations. Free space on the system drive was also low (9.5%).", offered.Reason);
        Assert.Equal("1 temporary file was found in approved temporary locations.", Discover(preview: Preview(60_000_000, 1))[0].Reason);

        // 49,999,999 bytes, 0 files, or no preview at all leaves only gaming-review, so both the
        // byte threshold and a file count of at least one are needed.
        Assert.Equal(["gaming-review"], Discover(preview: Preview(49_999_999, 3)).Select(a => a.Id));
        Assert.Equal(["gaming-review"], Discover(preview: Preview(60_000_000, 0)).Select(a => a.Id));
        Assert.Equal(["gaming-review"], Discover().Select(a => a.Id));
    }

    [Fact]
    public void Restart_and_startup_cards_appear_only_with_their_evidence()
    {
        // The finding comes from the real Windows Update rule with a pending reboot, which is what
        // triggers the restart card.
        var pendingRestart = WindowsRun(WindowsUpdateDiagnosticRules.EvaluateStatus(serviceDisabled: false, rebootPending: true, Now));
        var actions = Discover(pendingRestart, null,
            Startup(StartupItemClassification.Optional, StartupItemState.Enabled),
            Startup(StartupItemClassification.Optional, StartupItemState.Disabled),
            Startup(StartupItemClassification.Essential, StartupItemState.Enabled));

        // The order is startup, restart, then gaming. Only the enabled optional item is counted,
        // giving 1.
        Assert.Equal(["startup-review", "windows-restart-recommended", "gaming-review"], actions.Select(a => a.Id));
        Assert.Equal("1 optional application starts automatically with Windows.", actions[0].Description);

        // A disabled service without a pending reboot adds no restart card, and a disabled
        // optional item adds no startup card.
        var serviceDisabled = WindowsRun(WindowsUpdateDiagnosticRules.EvaluateStatus(serviceDisabled: true, rebootPending: false, Now));
        Assert.Equal(["gaming-review"], Discover(serviceDisabled, null, Startup(StartupItemClassification.Optional, StartupItemState.Disabled)).Select(a => a.Id));
    }
}
