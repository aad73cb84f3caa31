/*
 * Describes one guarded tuning change: its capability and risk, the state before, requested and
 * after, verification and rollback standing, admin and confirmation requirements, and current
 * status.
 */
namespace CalleRio.Core.Models;

/// <summary>
/// Guarded action descriptor with explicit validation and rollback semantics.
/// </summary>
public sealed class TuningAction
{
    public required TuningCapabilityType CapabilityType { get; init; }
    public required TuningRiskLevel RiskLevel { get; init; }
    public string? BeforeState { get; init; }
    public string? RequestedState { get; init; }
    public string? AfterState { get; init; }
    public required TuningVerificationState Verification { get; init; }
    public required TuningRollbackAvailability RollbackAvailability { get; init; }
    public required bool RequiresAdmin { get; init; }
    public required bool RequiresConfirmation { get; init; }
    public required TuningActionStatus Status { get; init; }
}
