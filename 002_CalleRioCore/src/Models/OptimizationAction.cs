namespace CalleRio.Core.Models;

/// <summary>
/// One optimization candidate. <see cref="SafetyLevel"/> and
/// <see cref="RiskDescription"/> declare its risk.
/// </summary>
public sealed class OptimizationAction
{
    /// <summary>
    /// Id links this action to OptimizationResult.ActionId and the history entry.
    /// </summary>
    public required string Id { get; init; }
    public required string Title { get; init; }
    public required string Description { get; init; }
    public required string Reason { get; init; }
    public required OptimizationCategory Category { get; init; }
    public required OptimizationSafetyLevel SafetyLevel { get; init; }

    /// <summary>
    /// Whether the action needs administrator rights.
    /// </summary>
    public bool RequiresElevation { get; init; }

    /// <summary>
    /// Defaults to true, so an action asks for confirmation unless it explicitly opts out.
    /// </summary>
    public bool RequiresConfirmation { get; init; } = true;
    public IReadOnlyList<string> Prerequisites { get; init; } = [];
    /// <summary>
    /// False by default; RollbackDescription is meaningful only when this is true.
    /// </summary>
    public bool CanRollback { get; init; }
    public string? RollbackDescription { get; init; }
    public required string EstimatedImpact { get; init; }
    public required string RiskDescription { get; init; }
    public required string Evidence { get; init; }
}

/// <summary>Result of applying (or refusing to apply) one <see cref="OptimizationAction"/>.</summary>
public sealed class OptimizationResult
{
    /// <summary>
    /// Matches the Id of the action applied or refused.
    /// </summary>
    public required string ActionId { get; init; }
    public required OptimizationResultStatus Status { get; init; }
    public string? BeforeState { get; init; }
    public string? AfterState { get; init; }
    /// <summary>
    /// Changed is set apart from Status, so a run can finish without altering anything.
    /// </summary>
    public bool Changed { get; init; }
    public bool RollbackAvailable { get; init; }
    public string? RollbackReference { get; init; }
    public string? Error { get; init; }
    public required DateTimeOffset Timestamp { get; init; }

    /// <summary>
    /// Verification outcome of the change; defaults to
    /// <see cref="OptimizationVerificationStatus.Unknown"/>.
    /// </summary>
    public OptimizationVerificationStatus Verification { get; init; }
            = OptimizationVerificationStatus.Unknown;
}
