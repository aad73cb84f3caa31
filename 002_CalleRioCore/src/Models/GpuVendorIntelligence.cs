/*
 * Immutable types for GPU vendor analysis. GpuVendorIntelligenceResult gathers a vendor
 * identification, a telemetry snapshot built entirely from TelemetryValue readings, optional CUDA
 * and ROCm capability data, vendor control capabilities, compute readiness, optimization
 * opportunities and unknowns. TelemetryValue's two factories keep Value and Availability in step,
 * so a missing reading carries null and Unavailable rather than a zero. Most types pair their
 * verdict with Evidence, Confidence and Source.
 */
namespace CalleRio.Core.Models;

/// <summary>
/// Evidence is required, so every vendor verdict carries the text that supports it.
/// </summary>
public sealed class GpuVendorIdentification
{
    public required GpuVendor Vendor { get; init; }
    public required ConfidenceLevel Confidence { get; init; }
    public required string Evidence { get; init; }
}

/// <summary>
/// One telemetry reading. <see cref="Value"/> is null when the reading is
/// not available.
/// </summary>
public sealed class TelemetryValue
{
    public double? Value { get; init; }
    public required TelemetryAvailability Availability { get; init; }
    public required ConfidenceLevel Confidence { get; init; }
    public required string Source { get; init; }

    /// <summary>
    /// Builds a missing reading with Value null, Availability Unavailable and Confidence fixed at
    /// Possible; only the source comes from the caller.
    /// </summary>
    public static TelemetryValue NotAvailable(string source) => new()
    {
        Value = null,
        Availability = TelemetryAvailability.Unavailable,
        Confidence = ConfidenceLevel.Possible,
        Source = source,
    };

    /// <summary>
    /// Wraps a measured number as Available with a confidence the caller chooses. No range check is
    /// made, so a zero or negative value is stored unchanged.
    /// </summary>
    public static TelemetryValue Detected(double value, ConfidenceLevel confidence, string source) => new()
    {
        Value = value,
        Availability = TelemetryAvailability.Available,
        Confidence = confidence,
        Source = source,
    };
}

/// <summary>
/// All nine readings are required, so a snapshot must state availability for every metric, using
/// NotAvailable for any metric it could not read.
/// </summary>
public sealed class GpuTelemetrySnapshot
{
    public required DateTimeOffset Timestamp { get; init; }
    public required TelemetryValue GpuUtilizationPercent { get; init; }
    public required TelemetryValue VramUsedBytes { get; init; }
    public required TelemetryValue VramTotalBytes { get; init; }
    public required TelemetryValue TemperatureCelsius { get; init; }
    public required TelemetryValue CoreClockMHz { get; init; }
    public required TelemetryValue MemoryClockMHz { get; init; }
    public required TelemetryValue PowerUsageWatts { get; init; }
    public required TelemetryValue PowerLimitWatts { get; init; }
    public required TelemetryValue PerformanceState { get; init; }
}

public sealed class CudaCapabilityInfo
{
    /// <summary>
    /// Available is stored separately from DriverDetected and RuntimeDetected, and none of these
    /// values is derived from the others, so callers set all three.
    /// </summary>
    public required bool Available { get; init; }
    public required bool DriverDetected { get; init; }
    public required bool RuntimeDetected { get; init; }
    public string? ComputeCapability { get; init; }
    public required string Evidence { get; init; }
    public required ConfidenceLevel Confidence { get; init; }
    public required string Source { get; init; }
}

public sealed class RocmCapabilityInfo
{
    public required bool Available { get; init; }
    public required bool RuntimeDetected { get; init; }
    public string? SupportedArchitecture { get; init; }
    public required string Evidence { get; init; }
    public required ConfidenceLevel Confidence { get; init; }
    public required string Source { get; init; }
}

/// <summary>
/// Describes one vendor tuning control together with what it needs (vendor software, admin rights),
/// its risk and the evidence for its status.
/// </summary>
public sealed class VendorControlCapability
{
    public required GpuVendor Vendor { get; init; }
    public required VendorControlType ControlType { get; init; }
    public required TuningCapabilityStatus Status { get; init; }
    public required string Evidence { get; init; }
    public required string Source { get; init; }
    public required bool RequiresVendorSoftware { get; init; }
    public required bool RequiresAdmin { get; init; }
    public required TuningRiskLevel Risk { get; init; }
    /// <summary>
    /// Null when reversibility is not known for this capability.
    /// </summary>
    public bool? Reversible { get; init; }
    public required ConfidenceLevel Confidence { get; init; }
}

/// <summary>
/// Pairs an observation with its recommendation and states the risk and confidence, so a suggestion
/// always comes with both.
/// </summary>
public sealed class OptimizationOpportunity
{
    public required OptimizationArea Area { get; init; }
    public required string Observation { get; init; }
    public required string Evidence { get; init; }
    public required ConfidenceLevel Confidence { get; init; }
    public required TuningRiskLevel Risk { get; init; }
    public required string Recommendation { get; init; }

    /// <summary>The vendor/source this observation came from.</summary>
    public required string Source { get; init; }
}

public sealed class ComputeReadiness
{
    public required GpuVendor Vendor { get; init; }

    /// <summary>GPU architecture family when known (e.g. "Ampere", "RDNA2", "Intel Arc") — null when unknown.</summary>
    public string? Architecture { get; init; }

    /// <summary>Total VRAM in bytes, or null when not reported.</summary>
    public long? VramTotalBytes { get; init; }

    /// <summary>Whether CUDA capability was detected.</summary>
    public required bool CudaAvailable { get; init; }

    /// <summary>Whether ROCm/HIP capability was detected.</summary>
    public required bool RocmAvailable { get; init; }

    /// <summary>
    /// Null when driver health is not known or not supplied.
    /// </summary>
    public DriverHealthStatus? DriverHealth { get; init; }

    /// <summary>Plain-English summary of this machine's compute readiness.</summary>
    public required string Summary { get; init; }
}

/// <summary>
/// Cuda and Rocm can be null while ComputeReadiness.CudaAvailable and RocmAvailable are plain
/// bools, so a false there does not by itself show that detection ran.
/// </summary>
public sealed class GpuVendorIntelligenceResult
{
    public required GpuVendorIdentification Vendor { get; init; }
    public required GpuTelemetrySnapshot Telemetry { get; init; }

    /// <summary>Null when CUDA capability detection has not run.</summary>
    public CudaCapabilityInfo? Cuda { get; init; }

    /// <summary>Null when ROCm/HIP capability detection has not run.</summary>
    public RocmCapabilityInfo? Rocm { get; init; }

    public required IReadOnlyList<VendorControlCapability> ControlCapabilities { get; init; }
    public required ComputeReadiness ComputeReadiness { get; init; }
    public required IReadOnlyList<OptimizationOpportunity> Opportunities { get; init; }
    public required IReadOnlyList<string> Unknowns { get; init; }
    public OfficialSource? OfficialSoftwareSource { get; init; }
    public required DateTimeOffset EvaluatedAt { get; init; }
}
