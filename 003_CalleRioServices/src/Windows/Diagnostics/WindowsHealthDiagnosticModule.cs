using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;
using CalleRio.Core.Rules;

namespace CalleRio.Services.Windows.Diagnostics;

/// <summary>
/// Read-only Windows diagnostic over OS version/build and Windows Update state. It assesses update
/// service + reboot-pending health and the last-installed recency (Win32_QuickFixEngineering), then
/// rolls up into a categorized <see cref="DiagnosticCategoryResult"/>. The last-installed read is
/// best-effort: when it can't be read it is passed on as null (never fabricated) and the rest
/// still run. It never runs updates or changes OS settings — it only reports.
/// </summary>
public sealed class WindowsHealthDiagnosticModule : IDiagnosticModule
{
    private readonly CimQuery _cim;
    private readonly WindowsUpdateReader _updateReader;
    private readonly IAppLogger _logger;

    public WindowsHealthDiagnosticModule(CimQuery cim, WindowsUpdateReader updateReader, IAppLogger logger)
    {
        _cim = cim;
        _updateReader = updateReader;
        _logger = logger;
    }

    public DiagnosticCategory Category => DiagnosticCategory.WindowsHealth;

    public Task<DiagnosticCategoryResult> RunAsync(CancellationToken cancellationToken = default)
    {
        var now = DateTimeOffset.Now;
        var findings = new List<DiagnosticFinding>();

        try
        {
            // Only the first returned row is used; no row means no version finding is added at
            // all.
            var os = _cim
                .TryGetAll("SELECT Caption, Version, BuildNumber FROM Win32_OperatingSystem")
                .FirstOrDefault();
            if (os is not null)
            {
                // A missing Caption falls back to "Windows"; Version and BuildNumber are passed
                // through even when null.
                var caption = CimQuery.GetString(os, "Caption")?.Replace("Microsoft ", string.Empty) ?? "Windows";
                findings.Add(WindowsDiagnosticRules.EvaluateVersion(
                    caption, CimQuery.GetString(os, "Version"), CimQuery.GetString(os, "BuildNumber"), now));
            }
        }
        catch (Exception ex)
        {
            _logger.Warning("Windows diagnostic could not read OS state.", ("error", ex.Message));
        }

        // Separate from the OS block so an update-state failure still keeps the version finding.
        try
        {
            // null = could not read (WMI unavailable on some SKUs) → honest Unknown, never fabricated.
            var serviceDisabled = _updateReader.TryGetServiceDisabled();
            var rebootPending = _updateReader.TryGetRebootPending();
            // The status finding is added before the recency read, so if
            // TryGetLastInstalledUpdateDate throws, the status finding stays and only recency is
            // lost.
            findings.Add(WindowsUpdateDiagnosticRules.EvaluateStatus(serviceDisabled, rebootPending, now));

            // Update recency reuses the passive Win32_QuickFixEngineering reader (null = no parsable date).
            var lastInstalled = _updateReader.TryGetLastInstalledUpdateDate();
            findings.Add(WindowsUpdateDiagnosticRules.EvaluateLastInstalledUpdate(lastInstalled, now));
        }
        catch (Exception ex)
        {
            _logger.Warning("Windows diagnostic could not read Windows Update state.", ("error", ex.Message));
        }

        // The status rolls up whatever findings were added, which may be none if both blocks
        // failed.
        return Task.FromResult(new DiagnosticCategoryResult
        {
            Category = DiagnosticCategory.WindowsHealth,
            Status = DiagnosticRollup.ComputeCategoryStatus(findings),
            Findings = findings
        });
    }
}
