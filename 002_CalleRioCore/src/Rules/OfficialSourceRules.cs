using System.Collections.Generic;
using System.Linq;
using CalleRio.Core.Models;

namespace CalleRio.Core.Rules;

/// <summary>
/// Deterministic rules for the installed-driver review: resolves each device's
/// publisher against the offline official-source registry
/// (<see cref="OfficialSourceRegistry"/>) — whole-word alias match only, never a
/// guessed URL — and recomputes the version comparison against any known official version.
/// </summary>
public static class OfficialSourceRules
{
    /// <summary>
    /// Re-resolves every device's manufacturer against the registry and recomputes the
    /// verification summary on top of the collected inventory.
    /// </summary>
    public static DriverInventoryResult ApplyVerification(DriverInventoryResult inventory)
    {
        // Each device is rebuilt rather than mutated, and the summary is recomputed from the
        // rebuilt list, so counts always reflect the new verification state.
        var verified = new List<DriverDeviceInfo>();
        verified.AddRange(inventory.Devices.Select(ApplyVerification));

        // Keeps the original CapturedAt, because re-verification does not re-collect the
        // inventory.
        return DriverInventoryRules.Summarize(verified, inventory.CapturedAt);
    }

    public static DriverDeviceInfo ApplyVerification(DriverDeviceInfo device)
    {
        // A null or blank Manufacturer resolves to null, so the device is marked
        // InstalledMetadataOnly rather than failing.
        var official = OfficialSourceRegistry.TryResolve(device.Manufacturer);

        // Any property added to DriverDeviceInfo must also be copied here, or it will silently be
        // reset to its default on re-verification.
        return new DriverDeviceInfo
        {
            DeviceName = device.DeviceName,
            Manufacturer = device.Manufacturer,
            DriverProvider = device.DriverProvider,
            DriverVersion = device.DriverVersion,
            DriverDate = device.DriverDate,
            DeviceClass = device.DeviceClass,
            HardwareId = device.HardwareId,
            IsSigned = device.IsSigned,
            Health = device.Health,
            HealthReasons = device.HealthReasons,
            HasWindowsReportedProblem = device.HasWindowsReportedProblem,
            WindowsProblemEvidence = device.WindowsProblemEvidence,
            NetworkIsConnected = device.NetworkIsConnected,
            NetworkLinkSpeedBps = device.NetworkLinkSpeedBps,
            SourceVerification = official is null ? SourceVerificationState.InstalledMetadataOnly : SourceVerificationState.OfficialSourceAvailable,
            OfficialSource = official,
            VersionComparison = DriverVersionComparisonRules.Compare(device.DriverVersion, device.OfficialVersion),
            OfficialVersion = device.OfficialVersion,
        };
    }
}
