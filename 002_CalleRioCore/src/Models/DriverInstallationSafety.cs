namespace CalleRio.Core.Models;

/// <summary>
/// Inputs to the driver-installation safety preflight check.
/// </summary>
public sealed class DriverInstallationCandidate
{
    /// <summary>
    /// All fields except the package path are required, so a preflight check always has source,
    /// target OS and architecture to compare.
    /// </summary>
    public required string DeviceName { get; init; }
    public required string CurrentVersion { get; init; }
    public required string ProposedVersion { get; init; }
    public required OfficialSource Source { get; init; }
    public required string TargetOperatingSystem { get; init; }
    public required string TargetArchitecture { get; init; }
    public required InstallationRiskLevel Risk { get; init; }
    public required bool RestartMayBeRequired { get; init; }
    public string? PackageFilePath { get; init; }
}

/// <summary>
/// The preflight verdict. BlockReasons lists why approval was refused; each boolean records one
/// check separately.
/// </summary>
public sealed class DriverInstallationSafetyResult
{
    public required bool Approved { get; init; }
    public required IReadOnlyList<string> BlockReasons { get; init; }
    public required bool SourceVerified { get; init; }
    public required bool OperatingSystemMatches { get; init; }
    public required bool ArchitectureMatches { get; init; }
    public required bool PackageIdentityPresent { get; init; }

    /// <summary>
    /// Null when no signature verification was run against a package, so
    /// "not evaluated" is kept distinct from "failed".
    /// </summary>
    public bool? SignatureVerified { get; init; }
}
