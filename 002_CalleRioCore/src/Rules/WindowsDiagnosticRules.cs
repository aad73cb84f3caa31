/*
 * Builds the Windows version finding from caller-supplied caption, version and build, always
 * informational with Certain confidence.
 */
using CalleRio.Core.Models;

namespace CalleRio.Core.Rules;

public static class WindowsDiagnosticRules
{
    private const string Source = nameof(WindowsDiagnosticRules);

    /// <summary>
    /// A null version or build shows as unknown in the evidence; a null caption simply leaves a gap
    /// in the description.
    /// </summary>
    public static DiagnosticFinding EvaluateVersion(string caption, string version, string buildNumber, DateTimeOffset now) => new()
    {
        FindingId = "windows-version",
        Category = DiagnosticCategory.Windows,
        Title = "Windows Version",
        Description = $"Running {caption}.",
        Evidence = $"Version {version ?? "unknown"}, build {buildNumber ?? "unknown"}.",
        Confidence = ConfidenceLevel.Certain,
        Severity = FindingSeverity.Informational,
        RequiresConfirmation = false,
        Timestamp = now,
        Source = Source,
    };
}
