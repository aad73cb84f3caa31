namespace CalleRio.Core.Models;

/// <summary>
/// An official support source for a manufacturer.
/// </summary>
public sealed class OfficialSource
{
    /// <summary>
    /// Manufacturer paired with its support page; both are required.
    /// </summary>
    public required string Manufacturer { get; init; }
    public required Uri SupportUrl { get; init; }
}

/// <summary>
/// One device's driver posture. <see cref="HealthReasons"/> lists the
/// reasons behind <see cref="Health"/>.
/// </summary>
public sealed class DriverDeviceInfo
{
    /// <summary>
    /// Only the device name, class, health and reasons are required; driver details are null when
    /// not read.
    /// </summary>
    public required string DeviceName { get; init; }
    public string? Manufacturer { get; init; }
    public string? DriverProvider { get; init; }
    public string? DriverVersion { get; init; }
    public string? DriverDate { get; init; }
    public required DriverDeviceClass DeviceClass { get; init; }
    public string? HardwareId { get; init; }
    /// <summary>
    /// Null means the signature state is unknown, not unsigned.
    /// </summary>
    public bool? IsSigned { get; init; }
    public required DriverHealthStatus Health { get; init; }
    /// <summary>
    /// Should explain Health; an empty list gives the user no reason for the status.
    /// </summary>
    public required IReadOnlyList<string> HealthReasons { get; init; }

    /// <summary>
    /// True when Windows itself reports a problem on this device. False means
    /// no problem was reported through this signal — it is <b>not</b> proof
    /// of a healthy driver.
    /// </summary>
    public bool HasWindowsReportedProblem { get; init; }

    /// <summary>The Windows-reported error description when <see cref="HasWindowsReportedProblem"/> is true, otherwise null.</summary>
    public string? WindowsProblemEvidence { get; init; }

    /// <summary>
    /// For a network adapter: whether it is connected. Null for non-network
    /// devices. This is adapter/link evidence only, not internet reachability.
    /// </summary>
    public bool? NetworkIsConnected { get; init; }

    /// <summary>
    /// For a network adapter: link speed in bits/s, or null when
    /// unknown/not applicable.
    /// </summary>
    public long? NetworkLinkSpeedBps { get; init; }

    public OfficialSource? OfficialSource { get; init; }
    /// <summary>
    /// No initializer, so this takes the enum's default value unless set.
    /// </summary>
    public DriverVersionComparisonState VersionComparison { get; init; }
    /// <summary>
    /// The official version to compare against; null when no official version was found.
    /// </summary>
    public string? OfficialVersion { get; init; }

    /// <summary>
    /// Verification state of the official source; defaults to
    /// <see cref="SourceVerificationState.Unverified"/>.
    /// </summary>
    public SourceVerificationState SourceVerification { get; init; } = SourceVerificationState.Unverified;
}

/// <summary>
/// Device list with the counts per health bucket; the counts are stored, not derived from Devices
/// here.
/// </summary>
public sealed class DriverInventoryResult
{
    public required IReadOnlyList<DriverDeviceInfo> Devices { get; init; }
    public required int HealthyCount { get; init; }
    public required int AttentionCount { get; init; }
    public required int UnknownCount { get; init; }
    public required DateTimeOffset CapturedAt { get; init; }
}
