/*
 * One tuning capability as a local adapter reports it, with its evidence, source, confidence,
 * risk, admin, BIOS and vendor-software needs, and rollback details; PlatformCapabilityProfile
 * keeps these in a list.
 */
namespace CalleRio.Core.Models;

/// <summary>
/// One observed or unavailable tuning capability/metadata from a local adapter.
/// </summary>
public sealed class TuningCapability
{
    public required TuningCapabilityType CapabilityType { get; init; }
    public required TuningCapabilityStatus Status { get; init; }
    public required ConfidenceLevel Confidence { get; init; }
    public required string Evidence { get; init; }
    public required string Source { get; init; }
    public required TuningRiskLevel RiskLevel { get; init; }
    public required bool RequiresAdmin { get; init; }
    public required bool RequiresBios { get; init; }
    public required bool RequiresVendorSoftware { get; init; }
    public bool? Reversible { get; init; }
    public required TuningRollbackAvailability RollbackAvailability { get; init; }
}
