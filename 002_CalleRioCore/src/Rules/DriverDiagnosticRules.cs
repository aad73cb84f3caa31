/*
 * Turns a caller-supplied list of device names that Device Manager flags with a problem into one
 * Drivers finding. An empty list gives a Certain, Informational result; otherwise the finding is
 * Likely, carries Attention severity and quotes up to five names.
 */
using CalleRio.Core.Models;
namespace CalleRio.Core.Rules;
public static class DriverDiagnosticRules
{
    private const string Source = "DriverDiagnosticRules";

    public static DiagnosticFinding EvaluateProblemDevices(IReadOnlyList<string> problemDeviceNames, DateTimeOffset now)
    {
        // An empty list is stated as no problems with Certain confidence, so the caller must pass
        // an empty list, not a partial one, only when the probe actually succeeded.
        if (problemDeviceNames.Count == 0)
        {
            return new DiagnosticFinding
            {
                FindingId = "drivers-problem-devices",
                Category = DiagnosticCategory.Drivers,
                Title = "Device Drivers",
                Description = "No driver problems were detected in Device Manager.",
                Evidence = "No devices reported a Device Manager error code.",
                Confidence = ConfidenceLevel.Certain,
                Severity = FindingSeverity.Informational,
                RequiresConfirmation = false,
                Timestamp = now,
                Source = Source
            };
        }

        // Names are shown in list order and capped at five. With 8 names, the evidence lists the
        // first five followed by " and 3 more". Duplicates are not removed, and the count in
        // Description includes them.
        var names = string.Join(", ", problemDeviceNames.Take(5));
        var extra = problemDeviceNames.Count > 5 ? $" and {problemDeviceNames.Count - 5} more" : string.Empty;
        return new DiagnosticFinding
        {
            FindingId = "drivers-problem-devices",
            Category = DiagnosticCategory.Drivers,
            Title = "Device Drivers",
            Description = problemDeviceNames.Count == 1
                ? "One device may have a driver problem."
                : $"{problemDeviceNames.Count} devices may have driver problems.",
            Evidence = $"Device Manager reports a problem for: {names}{extra}.",
            Confidence = ConfidenceLevel.Likely,
            Severity = FindingSeverity.Attention,
            Recommendation = "Check the device manufacturer's official driver.",
            RequiresConfirmation = false,
            Timestamp = now,
            Source = Source
        };
    }
}
