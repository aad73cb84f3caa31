namespace CalleRio.Core.Models;

/// <summary>
/// A BIOS version string normalized into comparable segments where possible. Formats vary
/// wildly between vendors, so segments the normalizer cannot make sense of stay null rather
/// than producing a misleading comparison.
/// </summary>
public sealed class NormalizedBiosVersion
{
    /// <summary>Original string as reported by Windows.</summary>
    public required string Raw { get; init; }

    /// <summary>Alphabetic prefix, if any (e.g. "T.41" -> "T"). Null if absent.</summary>
    public string? Prefix { get; init; }

    /// <summary>Numeric segments in order (e.g. "2.50" -> [2, 50]). Null if not parseable.</summary>
    public IReadOnlyList<int>? NumericSegments { get; init; }

    /// <summary>
    /// Comparable only once numeric segments parsed; a prefix alone does not make two versions
    /// comparable.
    /// </summary>
    public bool IsComparable => NumericSegments is not null;
}

public sealed class ManufacturerIdentification
{
    /// <summary>Normalized manufacturer name when known; null when not confidently identified.</summary>
    public string? Manufacturer { get; init; }
    public required ConfidenceLevel Confidence { get; init; }

    /// <summary>Which raw Windows value(s) this identification came from.</summary>
    public required string Evidence { get; init; }
}

/// <summary>
/// Raw values read from Windows, before any judgement. Collected by <c>BiosInventoryService</c>
/// and consumed pure by <c>BiosIntelligenceRules</c>, so the rules can be unit-tested with
/// constructed snapshots instead of real WMI/firmware reads.
/// </summary>
public sealed class BiosSnapshot
{
    /// <summary>
    /// All nullable: each field stays null when Windows did not report it.
    /// </summary>
    public string? BiosVendor { get; init; }
    public string? BiosVersionRaw { get; init; }
    public DateTime? BiosReleaseDate { get; init; }
    public string? BaseboardManufacturer { get; init; }
    public string? BaseboardModel { get; init; }
    public string? SystemManufacturer { get; init; }
    public string? SystemModel { get; init; }
    public string? WindowsVersionDetail { get; init; }
    public string? Architecture { get; init; }
    /// <summary>
    /// Enum fields default to their zero value when not set.
    /// </summary>
    public FirmwareMode FirmwareMode { get; init; }
    public SecureBootState SecureBootState { get; init; }
    public TpmPresence TpmPresence { get; init; }
    public bool? TpmEnabled { get; init; }
    public string? TpmSpecVersion { get; init; }
    public SystemFormFactor FormFactor { get; init; }
    public required DateTimeOffset CapturedAt { get; init; }
}

public sealed class BiosIntelligenceResult
{
    public required BiosSnapshot Snapshot { get; init; }
    public required ManufacturerIdentification Manufacturer { get; init; }
    public required BiosHealthStatus Health { get; init; }

    /// <summary>Each reason names its signal and explains why it counts — no opaque score.</summary>
    public required IReadOnlyList<string> HealthReasons { get; init; }
    /// <summary>
    /// Health comes with reasons; an empty reason list gives no explanation for the status.
    /// </summary>
    public required string AgeDescription { get; init; }
    public required bool ModelMatched { get; init; }
    public required string ModelMatchEvidence { get; init; }

    /// <summary>
    /// Defaults to <see cref="SourceVerificationState.Unverified"/> unless set explicitly.
    /// </summary>
    public SourceVerificationState SourceVerification { get; init; } = SourceVerificationState.Unverified;
    /// <summary>
    /// These default to their enum zero values unless set.
    /// </summary>
    public OfficialSource OfficialSource { get; init; }
    public BiosUpdateVerificationState UpdateState { get; init; }
    public string? OfficialVersionRaw { get; init; }
    public required DateTimeOffset EvaluatedAt { get; init; }
}
