using Microsoft.Win32;
using CalleRio.Core.Abstractions;

namespace CalleRio.Services.Windows.Diagnostics;

/// <summary>
/// Passive read-only Windows Update inspection: the wuauserv service start type and the two
/// standard reboot-pending registry markers. Returns null when the signal can't be read — callers
/// treat null as "unknown", never as healthy or broken. Never starts the service, installs updates,
/// or modifies anything.
/// </summary>
public sealed class WindowsUpdateReader(CimQuery cim, IAppLogger logger)
{
    /// <summary>
    /// True when the Windows Update service (wuauserv) start type is Disabled; false when not; null
    /// when it can't be read (e.g. WMI unavailable on some SKUs). Read-only — the service is never
    /// started or changed.
    /// </summary>
    public bool? TryGetServiceDisabled()
    {
        // No matching service row returns null (unknown) rather than false.
        var service = cim.TryGetAll("SELECT StartMode FROM Win32_Service WHERE Name='wuauserv'").FirstOrDefault();
        if (service is null) return null;
        // A StartMode that is missing or anything other than "Disabled", compared
        // case-insensitively, yields false.
        return string.Equals(CimQuery.GetString(service, "StartMode"), "Disabled", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// True when either standard Windows Update reboot-pending registry marker exists; false when
    /// neither does; null if the registry can't be read. Read-only — nothing is created, written, or
    /// deleted.
    /// </summary>
    public bool? TryGetRebootPending()
    {
        try
        {
            // Opening a key read-only is enough; only its existence matters and no values are
            // read.
            using var cbsKey = Registry.LocalMachine.OpenSubKey(
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing\RebootPending");
            // The first marker found short-circuits, so the second key is opened only when the
            // first is absent.
            if (cbsKey is not null) return true;

            using var updateKey = Registry.LocalMachine.OpenSubKey(
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update\RebootRequired");
            return updateKey is not null;
        }
        catch (Exception ex)
        {
            logger.Warning("Could not check Windows Update reboot-pending registry markers.", ("error", ex.Message));
            return null;
        }
    }

    /// <summary>
    /// Best-effort recency of the last installed Windows update, derived passively from
    /// Win32_QuickFixEngineering.InstalledOn — the latest date across installed
    /// hotfixes. Returns null when the rows carry no parsable InstalledOn date (or none at all).
    /// Read-only — nothing is installed, updated, or changed.
    /// </summary>
    public DateTime? TryGetLastInstalledUpdateDate()
    {
        DateTime? latest = null;
        // No rows, or only rows without InstalledOn, leave latest null.
        foreach (var record in cim.TryGetAll("SELECT InstalledOn FROM Win32_QuickFixEngineering"))
        {
            var installedOn = CimQuery.GetString(record, "InstalledOn");
            if (installedOn is null) continue;

            // Invariant culture is tried first and the current culture only as a fallback; the
            // same out variable receives whichever parse succeeds.
            if (DateTime.TryParse(installedOn, System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None, out var parsed)
                || DateTime.TryParse(installedOn, System.Globalization.CultureInfo.CurrentCulture,
                    System.Globalization.DateTimeStyles.None, out parsed))
            {
                // Keeps the maximum across rows, so row order does not matter and duplicate dates
                // change nothing.
                if (latest is null || parsed > latest.Value)
                    latest = parsed;
            }
        }

        return latest;
    }
}
