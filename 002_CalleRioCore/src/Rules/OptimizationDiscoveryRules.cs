/*
 * Assembles candidate optimization cards from results other components already produced, and
 * changes nothing itself. Discover calls four builders in a fixed order: temp cleanup, startup
 * review, restart recommendation, gaming review. Each of the first three may return null and is
 * then left out, so the list holds one to four cards in that order. The gaming review card is
 * always present, with fallback wording when there is no gaming data or no findings. The constants
 * hold the temp-size and low-free-space thresholds, and FormatBytes renders sizes in decimal
 * units.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalleRio.Core.Models;

namespace CalleRio.Core.Rules;

/// <summary>
/// Deterministically discovers a small set of polished candidate optimization actions
/// from already-collected facts (latest diagnostic run, temp-file preview, startup
/// items, gaming readiness) — creates <see cref="OptimizationAction"/> candidates only;
/// performs no change of its own. Every candidate carries honest, action-specific risk
/// and reversibility wording — never a blanket claim.
/// </summary>
public static class OptimizationDiscoveryRules
{
    /// <summary>
    /// Decimal units (50_000_000 bytes, not 50 MiB). A preview below this produces no card even
    /// when files exist, and exactly 50 MB passes because the check is &lt;.
    /// </summary>
    private const long TempCleanupMinimumBytes = 50 * 1000 * 1000; // 50 MB
    /// <summary>
    /// Measured in percentage points. It only adds a sentence to the temp card's Reason and never
    /// decides whether the card exists; 9.5 adds the sentence, exactly 10 does not.
    /// </summary>
    private const double LowFreeSpacePercent = 10;

    /// <summary>
    /// startupItems must be non-null, while the other inputs may be null. The order of the returned
    /// list follows the order of the builder calls below.
    /// </summary>
    public static IReadOnlyList<OptimizationAction> Discover(
        DiagnosticRunResult? lastRun,
        TempCleanupPreview? tempPreview,
        IReadOnlyList<StartupItemInfo> startupItems,
        GamingReadinessResult? gamingReadiness)
    {
        var actions = new List<OptimizationAction>();

        var tempCleanup = BuildTempCleanupAction(tempPreview);
        if (tempCleanup is not null)
        {
            actions.Add(tempCleanup);
        }

        var startupReview = BuildStartupReviewAction(startupItems);
        if (startupReview is not null)
        {
            actions.Add(startupReview);
        }

        var restart = BuildRestartRecommendation(lastRun);
        if (restart is not null)
        {
            actions.Add(restart);
        }

        // Added unconditionally, so the result always contains at least the gaming review card.
        actions.Add(BuildGamingReviewAction(gamingReadiness));

        return actions;
    }

    private static OptimizationAction? BuildTempCleanupAction(TempCleanupPreview? preview)
    {
        // Three gates, each of which drops the card: no preview, zero files, or fewer removable
        // bytes than the minimum. For example, 120 files totalling 40 MB gives null.
        if (preview is null || preview.FileCount == 0 || preview.PotentiallyRemovableBytes < TempCleanupMinimumBytes)
        {
            return null;
        }

        // The pattern matches only when the nullable percentage has a value, so an unknown free
        // space adds nothing. For example, 8.46 renders as "(8.5%)".
        var extra = preview.SystemDriveFreePercent is double freePercent && freePercent < LowFreeSpacePercent
            ? $" Free space on the system drive was also low ({freePercent:0.#}%)."
            : string.Empty;
        // Singular and plural wording. N0 adds group separators in the current culture, for
        // example 1234 becomes "1,234" under en-US.
        var reason = preview.FileCount == 1
            ? $"1 temporary file was found in approved temporary locations."
            : $"{preview.FileCount:N0} temporary files were found in approved temporary locations.";

        return new OptimizationAction
        {
            Id = "temp-cleanup",
            Title = "Temporary File Cleanup",
            Description = "Remove files from approved temporary folders that Windows and applications no longer need.",
            Reason = reason + extra,
            Category = OptimizationCategory.Storage,
            SafetyLevel = OptimizationSafetyLevel.Safe,
            RequiresElevation = false,
            RequiresConfirmation = true,
            CanRollback = false,
            RollbackDescription = "Not applicable — deleted temporary files cannot be restored.",
            EstimatedImpact = "May help free storage space and maintain normal Windows operation when the system drive is nearly full.",
            RiskDescription = "Low. Only files in approved temporary locations are considered — no personal files, downloads, or application data are touched.",
            Evidence = $"Potentially removable: {FormatBytes(preview.PotentiallyRemovableBytes)} across {preview.FileCount:N0} files in {string.Join(", ", preview.Locations)}.",
        };
    }

    private static OptimizationAction? BuildStartupReviewAction(IReadOnlyList<StartupItemInfo> startupItems)
    {
        // Counts only entries that are both Optional and Enabled. The Evidence compares this count
        // with the total number of entries of every classification.
        var optional = startupItems.Count(i =>
            i.Classification == StartupItemClassification.Optional
            && i.State == StartupItemState.Enabled);
        if (optional == 0)
        {
            return null;
        }

        return new OptimizationAction
        {
            Id = "startup-review",
            Title = "Startup Item Review",
            Description = optional == 1
                ? "1 optional application starts automatically with Windows."
                : $"{optional} optional applications start automatically with Windows.",
            Reason = "These applications were classified as optional based on their publisher information — none are Windows or security components.",
            Category = OptimizationCategory.Startup,
            SafetyLevel = OptimizationSafetyLevel.Caution,
            RequiresElevation = false,
            RequiresConfirmation = false,
            CanRollback = false,
            RollbackDescription = "See the Startup section below — each entry can be individually disabled and restored.",
            EstimatedImpact = "May reduce unnecessary startup activity. The affected application can still be opened normally at any time.",
            RiskDescription = "Low for entries classified Optional. Essential and Recommended entries are never offered a one-click disable, and Unknown entries require manual review first.",
            Evidence = $"{optional} of {startupItems.Count} detected startup entries are currently enabled and classified Optional.",
        };
    }

    /// <summary>
    /// Detection is text-based: the first Windows-category finding whose Description contains
    /// "restart" (any case) and whose severity is not Informational. A null run or a missing
    /// Windows category yields null through the ?. chain, and rewording that finding elsewhere
    /// would stop this card appearing.
    /// </summary>
    private static OptimizationAction? BuildRestartRecommendation(DiagnosticRunResult? lastRun)
    {
        var windows = lastRun?.Categories.FirstOrDefault(c => c.Category == DiagnosticCategory.Windows);
        var pending = windows?.Findings.FirstOrDefault(f =>
            f.Description.Contains("restart", StringComparison.OrdinalIgnoreCase)
            && f.Severity != FindingSeverity.Informational);

        if (pending is null)
        {
            return null;
        }

        // Reason and Evidence copy the matched finding's own text verbatim.
        return new OptimizationAction
        {
            Id = "windows-restart-recommended",
            Title = "Windows Restart Recommended",
            Description = "Windows reports updates that require a restart to finish applying.",
            Reason = pending.Description,
            Category = OptimizationCategory.Maintenance,
            SafetyLevel = OptimizationSafetyLevel.Safe,
            RequiresElevation = false,
            RequiresConfirmation = false,
            CanRollback = false,
            RollbackDescription = "Not applicable — this is a recommendation only; CalleRio never restarts Windows automatically.",
            EstimatedImpact = "Restarting when convenient lets Windows finish applying updates that are already downloaded.",
            RiskDescription = "None — no automatic restart occurs. This card only recommends restarting when convenient.",
            Evidence = pending.Evidence,
        };
    }

    private static OptimizationAction BuildGamingReviewAction(GamingReadinessResult? gamingReadiness)
    {
        // A missing result and an empty findings list both produce the fallback card; only its
        // Reason text tells the two apart.
        if (gamingReadiness is null || gamingReadiness.RelevantFindings.Count == 0)
        {
            return new OptimizationAction
            {
                Id = "gaming-review",
                Title = "Gaming Optimization Review",
                Description = "No major safe optimization actions were detected for gaming.",
                Reason = gamingReadiness is null
                    ? "Run Gaming Readiness or Check My PC first for a fuller review."
                    : "Gaming Readiness did not find any Attention-level issues to review.",
                Category = OptimizationCategory.Gaming,
                SafetyLevel = OptimizationSafetyLevel.Safe,
                RequiresElevation = false,
                RequiresConfirmation = false,
                CanRollback = false,
                RollbackDescription = "Not applicable — this is a review, not a change.",
                EstimatedImpact = "No action needed right now.",
                RiskDescription = "None — this section only summarizes existing diagnostic results.",
                Evidence = "Based on the most recent Gaming Readiness evaluation.",
            };
        }

        // Only the first three descriptions, joined by spaces, go into Reason, while Description
        // counts them all. For example, five findings give "found 5 item(s)" with three
        // descriptions shown.
        var topFindings = string.Join(" ", gamingReadiness.RelevantFindings.Take(3).Select(f => f.Description));

        return new OptimizationAction
        {
            Id = "gaming-review",
            Title = "Gaming Optimization Review",
            Description = $"Gaming Readiness found {gamingReadiness.RelevantFindings.Count} item(s) worth reviewing.",
            Reason = topFindings,
            Category = OptimizationCategory.Gaming,
            SafetyLevel = OptimizationSafetyLevel.Safe,
            RequiresElevation = false,
            RequiresConfirmation = false,
            CanRollback = false,
            RollbackDescription = "Not applicable — this is a review, not a change.",
            EstimatedImpact = "Reviewing these items may help before testing gaming performance again.",
            RiskDescription = "None — no setting is changed by this review. Follow the linked category page's own recommendation for each item.",
            Evidence = "Based on the most recent Gaming Readiness evaluation, drawing on Graphics/Processor/Memory/Storage/Display/Drivers/Windows findings.",
        };
    }

    /// <summary>
    /// Decimal thresholds with at most one decimal place: 52_400_000 gives "52.4 MB" and
    /// 1_500_000_000 gives "1.5 GB". The only caller here has already passed the 50 MB gate, so it
    /// never reaches the KB branch.
    /// </summary>
    private static string FormatBytes(long bytes) =>
        bytes switch
        {
            >= 1_000_000_000 => $"{bytes / 1_000_000_000.0:0.#} GB",
            >= 1_000_000 => $"{bytes / 1_000_000.0:0.#} MB",
            _ => $"{bytes / 1000.0:0.#} KB",
        };
}
