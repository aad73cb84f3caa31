/*
 * Rates gaming readiness from the last diagnostic run as Attention, Unknown or Ready. It attaches
 * a per-category hardware profile plus the caller's display mode. Evaluate builds the profile
 * first, so every outcome carries it, then filters the run to its own category list. Warning or
 * Critical findings decide Attention before unknown categories are looked at. Ready is reached
 * only when neither exists.
 */
using CalleRio.Core.Models;

namespace CalleRio.Core.Rules;

public static class GamingReadinessRules
{
    /// <summary>
    /// Drivers is left out, so driver findings never change the readiness state here. BuildProfile
    /// names the same seven categories directly.
    /// </summary>
    private static readonly DiagnosticCategory[] RelevantCategories =
    {
        DiagnosticCategory.Processor,
        DiagnosticCategory.Memory,
        DiagnosticCategory.Storage,
        DiagnosticCategory.Graphics,
        DiagnosticCategory.Display,
        DiagnosticCategory.Windows,
        DiagnosticCategory.Network
    };

    public static GamingReadinessResult Evaluate(
        DiagnosticRunResult? lastRun,
        (int? Width, int? Height, int? RefreshHz) display,
        DateTimeOffset now)
    {
        // Built before the null check, so even the no-data result carries the display width,
        // height and refresh rate, with every status null.
        var profile = BuildProfile(lastRun, display);

        if (lastRun is null)
        {
            return new GamingReadinessResult
            {
                OverallState = GamingReadinessState.Unknown,
                Reasons = new[] { "No diagnostic data is available yet." },
                HardwareProfile = profile,
                RelevantFindings = Array.Empty<DiagnosticFinding>(),
                Unknowns = new[] { "Run Check My PC or Deep Diagnosis first to evaluate gaming readiness." },
                Recommendations = Array.Empty<string>(),
                EvaluatedAt = now
            };
        }

        var relevantCategories = lastRun.Categories
            .Where(c => RelevantCategories.Contains(c.Category))
            .ToList();

        var findings = relevantCategories
            .SelectMany(c => c.Findings)
            .Where(f => f.Severity is FindingSeverity.Critical or FindingSeverity.Warning)
            .ToList();
        // Names come from the enum's ToString, for example "Graphics", and are reported as the
        // list of undetermined areas.
        var unknowns = relevantCategories
            .Where(c => c.Status == HealthStatus.Unknown)
            .Select(c => c.Category.ToString())
            .ToList();

        // Findings, not category status, trigger Attention. Reasons are the distinct finding
        // descriptions, and recommendations drop nulls and duplicates, so one recommendation
        // shared by two findings appears once. Unknown categories are still reported alongside.
        if (findings.Count > 0)
        {
            return new GamingReadinessResult
            {
                OverallState = GamingReadinessState.Attention,
                Reasons = findings.Select(f => f.Description).Distinct().ToList(),
                HardwareProfile = profile,
                RelevantFindings = findings,
                Unknowns = unknowns,
                Recommendations = findings.Select(f => f.Recommendation).Where(r => r is not null).Cast<string>().Distinct().ToList(),
                EvaluatedAt = now
            };
        }

        // Reached only when no Warning or Critical finding exists. For example, Network with
        // Unknown status and every other category healthy gives Unknown, with Unknowns containing
        // "Network".
        if (unknowns.Count > 0)
        {
            return new GamingReadinessResult
            {
                OverallState = GamingReadinessState.Unknown,
                Reasons = new[] { "Gaming readiness could not be fully evaluated because key hardware information is unavailable." },
                HardwareProfile = profile,
                RelevantFindings = Array.Empty<DiagnosticFinding>(),
                Unknowns = unknowns,
                Recommendations = Array.Empty<string>(),
                EvaluatedAt = now
            };
        }

        return new GamingReadinessResult
        {
            OverallState = GamingReadinessState.Ready,
            Reasons = new[] { "No significant diagnostic issues were detected." },
            HardwareProfile = profile,
            RelevantFindings = Array.Empty<DiagnosticFinding>(),
            Unknowns = Array.Empty<string>(),
            Recommendations = Array.Empty<string>(),
            EvaluatedAt = now
        };
    }

    private static GamingHardwareProfile BuildProfile(DiagnosticRunResult? lastRun, (int? Width, int? Height, int? RefreshHz) display)
    {
        return new GamingHardwareProfile
        {
            ProcessorStatus = StatusOf(lastRun, DiagnosticCategory.Processor),
            MemoryStatus = StatusOf(lastRun, DiagnosticCategory.Memory),
            StorageStatus = StatusOf(lastRun, DiagnosticCategory.Storage),
            GraphicsStatus = StatusOf(lastRun, DiagnosticCategory.Graphics),
            DisplayStatus = StatusOf(lastRun, DiagnosticCategory.Display),
            WindowsStatus = StatusOf(lastRun, DiagnosticCategory.Windows),
            NetworkStatus = StatusOf(lastRun, DiagnosticCategory.Network),
            DisplayWidth = display.Width,
            DisplayHeight = display.Height,
            DisplayRefreshHz = display.RefreshHz
        };
    }

    /// <summary>
    /// Returns null for a missing run or a category absent from the run. Otherwise it returns the
    /// status of the first matching entry.
    /// </summary>
    private static HealthStatus? StatusOf(DiagnosticRunResult? run, DiagnosticCategory category)
    {
        if (run is null) return null;
        return run.Categories.FirstOrDefault(c => c.Category == category)?.Status;
    }
}
