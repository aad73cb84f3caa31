/*
 * Produces a mock diagnostic run by running eight canned modules one after another and combining
 * their results. Each module waits briefly and returns a fixed category result. RunAsync collects
 * these in list order, takes the overall status from the worst one, maps that status to a health
 * score and marks the result as mock data. Two of the categories, graphics and driver health,
 * carry warnings, so every run comes back as Warning.
 */
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;

namespace CalleRio.Services.Mock;

/// <summary>
/// A mock, module-driven <see cref="IDiagnosticProvider"/>. Composes eight independent mock modules.
/// None of the findings correspond to real hardware on the machine running the app.
/// </summary>
public sealed class MockDiagnosticProvider : IDiagnosticProvider
{
    private const string MockSource = "MockDiagnosticProvider (Phase 1 — no real hardware access)";
    /// <summary>
    /// Captured once when the type is initialized, so every finding carries that same timestamp on
    /// every run, while CompletedAt uses the time each run finishes.
    /// </summary>
    private static readonly DateTimeOffset Now = DateTimeOffset.Now;

    /// <summary>
    /// Static and shared by all instances; each module returns the same result object on every run.
    /// </summary>
    private static readonly IReadOnlyList<IDiagnosticModule> Modules =
    [
        new MockDiagnosticModule(new DiagnosticCategoryResult
        {
            Category = DiagnosticCategory.Cpu,
            Status = HealthStatus.Healthy,
            Findings = Array.Empty<DiagnosticFinding>(),
        }),
        new MockDiagnosticModule(new DiagnosticCategoryResult
        {
            Category = DiagnosticCategory.Memory,
            Status = HealthStatus.Healthy,
            Findings = Array.Empty<DiagnosticFinding>(),
        }),
        new MockDiagnosticModule(new DiagnosticCategoryResult
        {
            Category = DiagnosticCategory.Storage,
            Status = HealthStatus.Healthy,
            Findings = Array.Empty<DiagnosticFinding>(),
        }),
        new MockDiagnosticModule(new DiagnosticCategoryResult
        {
            Category = DiagnosticCategory.Graphics,
            Status = HealthStatus.Warning,
            Findings =
            [
                new DiagnosticFinding
                {
                    // Finding identifiers are fixed strings, so a given finding keeps the same
                    // identifier across runs.
                    FindingId = "mock-graphics-connection",
                    Category = DiagnosticCategory.Graphics,
                    Title = "Possible GPU connection issue",
                    Description = "A dedicated graphics card is installed, but Windows cannot reliably verify which port the display cable is connected to.",
                    Evidence = "Sample evidence — a dedicated GPU is present in this demo hardware profile.",
                    Confidence = ConfidenceLevel.Medium,
                    Severity = FindingSeverity.Warning,
                    Recommendation = "Check that the monitor cable is connected to the graphics card, not the motherboard video output.",
                    Timestamp = Now,
                    Source = MockSource,
                },
            ],
        }),
        new MockDiagnosticModule(new DiagnosticCategoryResult
        {
            Category = DiagnosticCategory.Network,
            Status = HealthStatus.Healthy,
            Findings = Array.Empty<DiagnosticFinding>(),
        }),
        new MockDiagnosticModule(new DiagnosticCategoryResult
        {
            Category = DiagnosticCategory.DriverHealth,
            Status = HealthStatus.Warning,
            Findings =
            [
                new DiagnosticFinding
                {
                    FindingId = "mock-driver-update",
                    Category = DiagnosticCategory.DriverHealth,
                    Title = "Graphics driver update available",
                    Description = "A newer graphics driver may be available from the manufacturer.",
                    Evidence = "Sample evidence — installed driver date is older than this demo's reference date.",
                    Confidence = ConfidenceLevel.Low,
                    Severity = FindingSeverity.Warning,
                    Recommendation = "Check official manufacturer support page.",
                    Timestamp = Now,
                    Source = MockSource,
                },
            ],
        }),
        new MockDiagnosticModule(new DiagnosticCategoryResult
        {
            Category = DiagnosticCategory.WindowsHealth,
            Status = HealthStatus.Healthy,
            Findings = Array.Empty<DiagnosticFinding>(),
        }),
        new MockDiagnosticModule(new DiagnosticCategoryResult
        {
            Category = DiagnosticCategory.RecentHardwareEvents,
            Status = HealthStatus.Healthy,
            Findings = Array.Empty<DiagnosticFinding>(),
        }),
    ];

    public async Task<DiagnosticRunResult> RunAsync(CancellationToken cancellationToken = default)
    {
        // Sized to the module count, and results keep the order of the modules.
        var results = new List<DiagnosticCategoryResult>(Modules.Count);
        foreach (var module in Modules)
        {
            // Modules run one at a time, so with each mock module waiting 220 ms a full run takes
            // about 8 × 220 = 1760 ms; a cancellation stops at the current module and throws.
            results.Add(await module.RunAsync(cancellationToken).ConfigureAwait(false));
        }

        // The worst status wins: any Critical gives Critical, otherwise any Warning gives Warning,
        // otherwise Healthy.
        var overall = results.Any(r => r.Status == HealthStatus.Critical)
            ? HealthStatus.Critical
            : results.Any(r => r.Status == HealthStatus.Warning)
                ? HealthStatus.Warning
                : HealthStatus.Healthy;

        // HealthScore is 96 only for Healthy; Warning and Critical both give 82, so the score does
        // not tell them apart.
        return new DiagnosticRunResult
        {
            OverallStatus = overall,
            HealthScore = overall == HealthStatus.Healthy ? 96 : 82,
            Categories = results,
            CompletedAt = DateTimeOffset.Now,
            IsMockData = true,
        };
    }
}
