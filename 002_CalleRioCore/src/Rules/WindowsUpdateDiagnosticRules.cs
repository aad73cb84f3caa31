/*
 * Reduces Windows Update readings to two findings, each with a fixed id so every call yields
 * exactly one finding for its topic. EvaluateStatus checks a pending restart, then a disabled
 * service, then whether both readings are missing, and returns on the first match.
 * EvaluateLastInstalledUpdate reports the most recent recorded installation date or that none was
 * found. Nothing is read here: callers pass in values already gathered, plus the timestamp to
 * stamp on the finding.
 */
using CalleRio.Core.Models;

namespace CalleRio.Core.Rules;

/// <summary>
/// Interprets Windows Update status and last-installed-update date. This product does not
/// download, install, or reapply updates and does not provide real-time vulnerability
/// awareness — findings here reflect only the state Windows reports at scan time.
/// </summary>
public static class WindowsUpdateDiagnosticRules
{
    /// <summary>
    /// Tag written to each finding's Source, taken from the class name so a rename keeps it in
    /// step.
    /// </summary>
    private const string Source = nameof(WindowsUpdateDiagnosticRules);

    public static DiagnosticFinding EvaluateStatus(bool? serviceDisabled, bool? rebootPending, DateTimeOffset now)
    {
        // Checked before the service state, so when a restart is pending and the service is also
        // disabled, only the restart finding is returned.
        if (rebootPending == true)
        {
            return new DiagnosticFinding
            {
                FindingId = "windows-update-status",
                Category = DiagnosticCategory.Windows,
                Title = "Windows Update",
                Description = "Windows reports updates that require a restart.",
                Evidence = "A pending-restart marker was found (Component Based Servicing or Windows Update Auto Update registry key).",
                Confidence = ConfidenceLevel.Certain,
                Severity = FindingSeverity.Attention,
                Recommendation = "Restart Windows when convenient to finish applying updates.",
                RequiresConfirmation = false,
                Timestamp = now,
                Source = Source,
            };
        }

        // Only reached without a pending restart; this and the restart branch are the only
        // Attention results.
        if (serviceDisabled == true)
        {
            return new DiagnosticFinding
            {
                FindingId = "windows-update-status",
                Category = DiagnosticCategory.Windows,
                Title = "Windows Update",
                Description = "The Windows Update service is disabled.",
                Evidence = "Windows Update service (wuauserv) start mode is Disabled.",
                Confidence = ConfidenceLevel.Certain,
                Severity = FindingSeverity.Attention,
                Recommendation = "Enable the Windows Update service if you want Windows to manage updates automatically.",
                RequiresConfirmation = false,
                Timestamp = now,
                Source = Source,
            };
        }

        // Only the case where both readings are null counts as undetermined; a single unknown
        // value with the other false falls through to the no-problem finding below.
        if (serviceDisabled is null && rebootPending is null)
        {
            return new DiagnosticFinding
            {
                FindingId = "windows-update-status",
                Category = DiagnosticCategory.Windows,
                Title = "Windows Update",
                Description = "Windows Update status could not be determined.",
                Evidence = "The Windows Update service state and pending-restart registry markers could not be read.",
                Confidence = ConfidenceLevel.Possible,
                Severity = FindingSeverity.Informational,
                RequiresConfirmation = false,
                Timestamp = now,
                Source = Source,
            };
        }

        // Reached when neither flag is true and at least one was read, e.g. serviceDisabled false
        // with rebootPending null; confidence here is Likely, not Certain.
        return new DiagnosticFinding
        {
            FindingId = "windows-update-status",
            Category = DiagnosticCategory.Windows,
            Title = "Windows Update",
            Description = "Windows Update reports no current problems.",
            Evidence = "No pending-restart marker was found, and the Windows Update service is not disabled.",
            Confidence = ConfidenceLevel.Likely,
            Severity = FindingSeverity.Informational,
            RequiresConfirmation = false,
            Timestamp = now,
            Source = Source,
        };
    }

    public static DiagnosticFinding EvaluateLastInstalledUpdate(DateTime? lastInstalledOn, DateTimeOffset now)
    {
        // A null date yields an informational finding with Possible confidence instead of a date.
        if (lastInstalledOn is null)
        {
            return new DiagnosticFinding
            {
                FindingId = "windows-update-last-installed",
                Category = DiagnosticCategory.Windows,
                Title = "Last Installed Update",
                Description = "The date of the most recently installed update could not be determined.",
                Evidence = "No usable record was found in Windows' local hotfix history.",
                Confidence = ConfidenceLevel.Possible,
                Severity = FindingSeverity.Informational,
                RequiresConfirmation = false,
                Timestamp = now,
                Source = Source,
            };
        }

        // The date is printed with the yyyy-MM-dd pattern from the value as passed, with no
        // time-zone conversion and the time of day dropped.
        return new DiagnosticFinding
        {
            FindingId = "windows-update-last-installed",
            Category = DiagnosticCategory.Windows,
            Title = "Last Installed Update",
            Description = $"The most recently recorded update was installed on {lastInstalledOn.Value:yyyy-MM-dd}.",
            Evidence = "Source: Windows' local hotfix history (Win32_QuickFixEngineering), which is known to not include every modern cumulative update.",
            Confidence = ConfidenceLevel.Likely,
            Severity = FindingSeverity.Informational,
            RequiresConfirmation = false,
            Timestamp = now,
            Source = Source,
        };
    }
}
