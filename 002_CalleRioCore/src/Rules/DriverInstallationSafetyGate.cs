using CalleRio.Core.Models;
namespace CalleRio.Core.Rules;

/// <summary>Pure decision logic for driver installation safety. Takes only already-verified booleans,
/// performs no I/O itself and makes no assumption about who supplied the inputs — keeps this testable
/// exhaustively without touching the filesystem, processes, or Device Manager.</summary>
public static class DriverInstallationSafetyGate
{
    public static DriverInstallationSafetyResult Evaluate(
        bool sourceVerified,
        bool operatingSystemMatches,
        bool architectureMatches,
        bool packageIdentityPresent,
        bool? signatureVerified)
    {
        // Every failed check adds its own reason, so all reasons are collected instead of stopping
        // at the first; approval means the list is empty.
        var reasons = new List<string>();
        if (!sourceVerified)
        {
            reasons.Add("The driver source could not be verified as an official manufacturer source.");
        }
        if (!operatingSystemMatches)
        {
            reasons.Add("This driver package is not confirmed compatible with this version of Windows.");
        }
        if (!architectureMatches)
        {
            reasons.Add("This driver package is not confirmed compatible with this system's processor architecture.");
        }
        if (!packageIdentityPresent)
        {
            reasons.Add("No verified installer package is available for this driver.");
        }
        // Only an explicit true passes; a null (signature not checked) blocks installation just
        // like false.
        if (signatureVerified != true)
        {
            reasons.Add("The installer package's digital signature could not be verified.");
        }

        // Inputs are echoed back alongside the reasons so callers can show each check's outcome,
        // including a null signature state.
        return new DriverInstallationSafetyResult
        {
            Approved = reasons.Count == 0,
            BlockReasons = reasons,
            SourceVerified = sourceVerified,
            OperatingSystemMatches = operatingSystemMatches,
            ArchitectureMatches = architectureMatches,
            PackageIdentityPresent = packageIdentityPresent,
            SignatureVerified = signatureVerified
        };
    }

    /// <summary>Reports rollback as available only when the caller has itself confirmed a reliable
    /// Windows rollback; without any confirmation the outcome depends on Windows and the driver.</summary>
    public static RollbackAvailability EvaluateRollback(bool? reliableWindowsRollbackConfirmed)
    {
        // Null maps to a distinct "depends" outcome rather than being treated as either available
        // or not.
        return reliableWindowsRollbackConfirmed switch
        {
            true => RollbackAvailability.Available,
            false => RollbackAvailability.NotAvailable,
            _ => RollbackAvailability.DependsOnWindowsAndDriver
        };
    }
}
