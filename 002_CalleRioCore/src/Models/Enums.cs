/*
 * Defines the value sets shared by app and core: activation and connectivity states, diagnostic
 * categories and health grades, hardware descriptions, stages and outcomes of timed sessions,
 * tuning and optimization options, and sync queue kinds and statuses. Every explicit assignment is
 * an alias, so each enum counts up from 0 in declaration order. Aliased names share one value, so
 * they cannot both be switch case labels, and Enum.ToString on such a value may return either
 * name.
 */
namespace CalleRio.Core.Models;

// Where one state is known under two names (the name a reader sets and the name a rule reads),
// the second name is an alias of the first, so both compare equal.

public enum ActivationState
{
    /// <summary>
    /// Activating is 1, Active 2, OfflineMode 3, ActivationFailed 4, Rejected 5 and Expired 6: an
    /// alias repeats its target's value and the next member continues from there.
    /// </summary>
    NotActivated,
    /// <summary>Never activated: the activation window is shown.</summary>
    Trial = NotActivated,
    Activating,
    Active,
    Activated = Active,
    OfflineMode,
    ActivatedOffline = OfflineMode,
    ActivationFailed,
    Failed = ActivationFailed,
    /// <summary>The licence server refused the key.</summary>
    Rejected,
    LicenseInvalid = Rejected,
    Expired,
    LicenseExpired = Expired
}

public enum ConnectivityState
{
    Offline,
    Online,
    /// <summary>
    /// Shares 1 with Online; a field left at its default reads Offline.
    /// </summary>
    RelayConfigured = Online
}

public enum DiagnosticCategory
{
    /// <summary>
    /// Nine distinct values, Processor 0 through RecentHardwareEvents 8; the seven aliases add no
    /// categories.
    /// </summary>
    Processor,
    Cpu = Processor,
    Memory,
    Graphics,
    Display,
    Storage,
    DiskStorage = Storage,
    StorageHealth = Storage,
    Network,
    Drivers,
    Driver = Drivers,
    DriverHealth = Drivers,
    Windows,
    WindowsHealth = Windows,
    WindowsUpdateHealth = Windows,
    RecentHardwareEvents
}

public enum HealthStatus
{
    /// <summary>
    /// Good 1, Attention 2, Critical 3, so past Unknown at 0 a larger value is a worse grade;
    /// Warning and Unhealthy are the same values as Attention and Critical.
    /// </summary>
    Unknown,
    Good,
    Healthy = Good,
    Attention,
    Warning = Attention,
    Critical,
    Unhealthy = Critical
}

/// <summary>
/// Ordered by weight, so ordering findings by severity puts the most serious last.
/// </summary>
public enum FindingSeverity
{
    /// <summary>
    /// Values 0, 1 and 2; Warning equals Attention, so findings set with either name sort together.
    /// </summary>
    Informational,
    Attention,
    Warning = Attention,
    Critical
}

public enum ConfidenceLevel
{
    /// <summary>
    /// Possible 1, Likely 2, Certain 3; Low and Medium name the first two, and High, Confirmed,
    /// Measured and Real all equal Certain.
    /// </summary>
    Unknown,
    /// <summary>Could not be determined firmly; a category made only of these stays Unknown.</summary>
    Possible,
    Low = Possible,
    Likely,
    Medium = Likely,
    Certain,
    High = Certain,
    Confirmed = Certain,
    Measured = Certain,
    Real = Certain
}

/// <summary>
/// How a value was obtained: read directly from the hardware or Windows, or not at all.
/// </summary>
public enum DetectionMethod
{
    /// <summary>
    /// Only two values exist: every name from here to Preferred is 0 and every name from Direct on
    /// is 1, so a stored value can only tell Unknown from Direct.
    /// </summary>
    Unknown,
    Unavailable = Unknown,
    Undetected = Unknown,
    SourceUnavailable = Unknown,
    Preferred = Unknown,
    Direct,
    Exact = Direct,
    Measured = Direct,
    Real = Direct,
    Detected = Direct,
    Observed = Direct,
    SmartAttribute = Direct,
    HardwareSensor = Direct
}

public enum GpuClassification
{
    /// <summary>
    /// Dedicated is 2; Discrete, DiscreteLikely and DedicatedHardwareGpu are the same value, so
    /// they cannot be told apart once stored.
    /// </summary>
    Unknown,
    Integrated,
    Dedicated,
    Discrete = Dedicated,
    DiscreteLikely = Dedicated,
    DedicatedHardwareGpu = Dedicated
}

public enum GpuVendor
{
    Unknown,
    Nvidia,
    Amd,
    Intel
}

public enum StorageBusType
{
    Unknown,
    Sata,
    Nvme,
    Usb
}

public enum StorageMediaKind
{
    Unknown,
    Hdd,
    Ssd
}

public enum LinkSpeedRating
{
    /// <summary>
    /// No Unknown member: a zero-initialized value reads as Sata_1_5Gbps. Numeric order puts the
    /// three SATA ratings (0 to 2) below PcieGen1 to PcieGen5 (3 to 7).
    /// </summary>
    Sata_1_5Gbps,
    SataI = Sata_1_5Gbps,
    Sata_3Gbps,
    SataII = Sata_3Gbps,
    Sata_6Gbps,
    SataIII = Sata_6Gbps,
    PcieGen1,
    PcieGen2,
    PcieGen3,
    PcieGen4,
    PcieGen5
}

public enum NetworkAdapterKind
{
    Other,
    Ethernet,
    Wired = Ethernet,
    WiFi,
    Wireless = WiFi
}

public enum ThermalSource
{
    Cpu,
    CpuTemp = Cpu,
    Gpu,
    Storage
}

public enum HardwareComponentType
{
    Processor,
    Memory,
    Graphics,
    Storage,
    Motherboard,
    Monitor,
    OperatingSystem
}

public enum SystemFormFactor
{
    Unknown,
    Desktop,
    Laptop
}

public enum TpmPresence
{
    NotPresent,
    Present
}

public enum SecureBootState
{
    Unknown,
    On,
    Off
}

public enum FirmwareMode
{
    Unknown,
    Uefi,
    LegacyBios
}

public enum DriverDeviceClass
{
    Other,
    Graphics,
    /// <summary>
    /// Gpu equals Graphics at 1; Display is a separate value, 2.
    /// </summary>
    Gpu = Graphics,
    Display,
    Network,
    WiFi,
    Bluetooth,
    Audio,
    StorageController,
    Usb,
    Chipset,
    System
}

public enum DriverHealthStatus
{
    /// <summary>
    /// Attention is 2 and NeedsAttention, Outdated and UpdateAvailable share it, so these cannot be
    /// told apart once stored; Critical is 3.
    /// </summary>
    Unknown,
    Healthy,
    Attention,
    NeedsAttention = Attention,
    Outdated = Attention,
    UpdateAvailable = Attention,
    Critical
}

public enum DriverVersionComparisonState
{
    Unknown,
    InstalledVersionKnown,
    OfficialVersionVerified,
    UpdatePotentiallyAvailable
}

public enum SourceVerificationState
{
    Unverified,
    InstalledMetadataOnly,
    OfficialSourceAvailable
}

public enum InstallationRiskLevel
{
    Unknown
}

public enum RollbackAvailability
{
    NotAvailable,
    Available,
    DependsOnWindowsAndDriver
}

public enum BiosHealthStatus
{
    Unknown,
    Good,
    Current = Good,
    Attention
}

public enum BiosUpdateVerificationState
{
    Unknown,
    CurrentBiosKnown,
    OfficialSourceAvailable,
    OfficialVersionVerified,
    PotentialUpdateAvailable,
    NoUpdateEvidence
}

public enum BiosVersionComparisonResult
{
    Unknown,
    Equal,
    FirstIsOlder,
    FirstIsNewer
}

public enum GamingReadinessState
{
    Unknown,
    Ready,
    Attention
}

public enum BottleneckType
{
    Unknown,
    None,
    PossibleCpuLimited,
    PossibleGpuLimited,
    PossibleMemoryLimited,
    PossibleVramPressure,
    PossibleStorageLimited,
    PossibleThermalLimited,
    Mixed
}

public enum BottleneckOverallState
{
    Unknown,
    NoClearLimitation,
    PossibleLimitation
}

public enum BottleneckAnalysisStage
{
    Starting,
    Sampling,
    Analyzing,
    Completed
}

public enum BottleneckAnalysisState
{
    /// <summary>
    /// Completed is 0 here and in the other three session state enums, so a default value of any of
    /// them reads as Completed.
    /// </summary>
    Completed,
    Cancelled,
    Failed
}

public enum PerformanceLimitation
{
    Unknown,
    None,
    PossibleCpuPressure,
    PossibleGpuPressure,
    PossibleMemoryPressure,
    PossibleVramPressure,
    PossibleStoragePressure,
    PossibleThermalLimitation,
    PossibleDisplayContextLimitation,
    Mixed
}

public enum PerformanceSessionStage
{
    Preparing,
    Sampling,
    Finalizing,
    Completed
}

public enum PerformanceSessionState
{
    Completed,
    Cancelled,
    Failed
}

public enum WorkloadObservationStage
{
    Starting,
    SamplingActivity,
    Summarizing,
    Completed
}

public enum WorkloadObservationState
{
    Completed,
    Cancelled,
    Failed
}

public enum DeepDiagnosisStage
{
    Preparing,
    HardwareDiagnostics,
    StoragePerformanceTest,
    CpuDiagnostics,
    GpuDiagnostics,
    BuildingReport,
    Completed
}

public enum DiagnosisSessionState
{
    Completed,
    Cancelled,
    Failed
}

public enum TelemetryAvailability
{
    Unavailable,
    Available
}

public enum VendorControlType
{
    /// <summary>
    /// Default is CoreClockMHz; each shorter alias names the same value as the unit-suffixed member
    /// before it.
    /// </summary>
    CoreClockMHz,
    CoreClock = CoreClockMHz,
    MemoryClockMHz,
    MemoryClock = MemoryClockMHz,
    VoltageMv,
    Voltage = VoltageMv,
    PowerLimitPercent,
    PowerLimit = PowerLimitPercent,
    FanPercent,
    FanControl = FanPercent
}

public enum TuningCapabilityType
{
    /// <summary>
    /// CpuMultiplier 0 through Undervolting 16; MemoryXmp is 10 and MemoryExpo 11 because their
    /// aliases add no values.
    /// </summary>
    CpuMultiplier,
    CpuBaseClock,
    CpuVoltage,
    CpuPowerLimit,
    GpuCoreClock,
    GpuMemoryClock,
    GpuVoltage,
    GpuPowerLimit,
    GpuFanCurve,
    MemoryFrequency,
    MemoryXmp,
    MemoryXmpProfile = MemoryXmp,
    MemoryExpo,
    MemoryExpoProfile = MemoryExpo,
    MemoryVoltage,
    CpuFanControl,
    GpuFanControl,
    SystemFanControl,
    Undervolting,
    Undervolt = Undervolting
}

public enum TuningComponentCategory
{
    Cpu,
    Gpu,
    Memory,
    Fan,
    Fans = Fan,
    Undervolt
}

public enum TuningCapabilityStatus
{
    Unknown,
    Unavailable,
    Limited
}

/// <summary>
/// Ordered from least to most risky.
/// </summary>
public enum TuningRiskLevel
{
    /// <summary>
    /// Safe 0, Caution 1, Advanced 2, HighRisk 3, NotRecommended 4; Low, Medium, High and Extreme
    /// reuse 1 to 4, so Low is one step above Safe.
    /// </summary>
    Safe,
    Caution,
    Low = Caution,
    Advanced,
    Medium = Advanced,
    HighRisk,
    High = HighRisk,
    NotRecommended,
    Extreme = NotRecommended
}

public enum TuningRollbackAvailability
{
    Unknown
}

public enum TuningVerificationState
{
    Unknown
}

public enum TuningActionStatus
{
    Available,
    Unsupported,
    ReviewRequired,
    Confirmed,
    Executing,
    Verification,
    Succeeded,
    Failed,
    RollbackAvailable,
    RolledBack,
    Cancelled
}

public enum OptimizationCategory
{
    CleanUp,
    Startup,
    DriversUpdates,
    ServicesRuntime,
    MemoryApps,
    Storage,
    Maintenance,
    Gaming
}

public enum OptimizationArea
{
    Cpu,
    Gpu,
    Vram,
    Memory,
    Storage,
    Display,
    Thermal,
    Driver,
    Compute
}

public enum OptimizationSafetyLevel
{
    Safe,
    Caution
}

public enum OptimizationResultStatus
{
    /// <summary>
    /// Success equals Completed at 0, so an unset result status reads as a success.
    /// </summary>
    Completed,
    Success = Completed,
    Failed,
    RolledBack,
    RollbackFailed
}

public enum OptimizationVerificationStatus
{
    Unknown,
    /// <summary>
    /// Succeeded equals Verified at 1; NotVerified is 2 and Failed 3.
    /// </summary>
    Verified,
    Succeeded = Verified,
    NotVerified,
    Failed
}

public enum StartupEntrySource
{
    RegistryRunKey,
    MachineRunKey,
    UserStartupFolder,
    AllUsersStartupFolder
}

public enum StartupItemState
{
    Enabled,
    Disabled
}

public enum StartupItemClassification
{
    Unknown,
    Essential,
    Recommended,
    Optional
}

public enum SyncItemType
{
    /// <summary>
    /// HardwareSnapshot 0 through ServiceRequest 6; inserting a member before the end renumbers
    /// every member after it.
    /// </summary>
    HardwareSnapshot,
    DiagnosticRun,
    PerformanceSession,
    OptimizationHistory,
    DriverHistory,
    BiosHistory,
    ServiceRequest
}

public enum SyncItemStatus
{
    Pending,
    Failed
}
