using System.Collections.Generic;
using CalleRio.Core.Models;

namespace CalleRio.Core.Rules;

/// <summary>
/// Pure, UI-independent lifecycle enforcement for <see cref="TuningAction"/>. Valid edges are
/// derived directly from the declared lifecycle: Available→ReviewRequired→Confirmed→Executing→
/// Verification→(Succeeded|Failed)→RollbackAvailable→RolledBack, with Cancelled/Unsupported
/// reachable from earlier stages. No implicit path may execute an action without
/// confirmation, or present a completed result without verification evidence.
/// </summary>
public static class TuningActionStateMachine
{
    /// <summary>
    /// Every status must be a key. IsTerminal returns false for a missing key, so leaving a status
    /// out would make it look non-terminal while it allows no transitions.
    /// </summary>
    private static readonly IReadOnlyDictionary<TuningActionStatus, TuningActionStatus[]> Edges =
        new Dictionary<TuningActionStatus, TuningActionStatus[]>
        {
            [TuningActionStatus.Available] = [TuningActionStatus.ReviewRequired, TuningActionStatus.Unsupported, TuningActionStatus.Cancelled],
            [TuningActionStatus.ReviewRequired] = [TuningActionStatus.Confirmed, TuningActionStatus.Cancelled],
            [TuningActionStatus.Confirmed] = [TuningActionStatus.Executing, TuningActionStatus.Cancelled],
            [TuningActionStatus.Executing] = [TuningActionStatus.Verification, TuningActionStatus.Failed],
            [TuningActionStatus.Verification] = [TuningActionStatus.Succeeded, TuningActionStatus.Failed],
            [TuningActionStatus.Succeeded] = [TuningActionStatus.RollbackAvailable],
            [TuningActionStatus.Failed] = [TuningActionStatus.RollbackAvailable],
            [TuningActionStatus.RollbackAvailable] = [TuningActionStatus.RolledBack],
            [TuningActionStatus.RolledBack] = [],
            [TuningActionStatus.Unsupported] = [],
            [TuningActionStatus.Cancelled] = [],
        };

    /// <summary>
    /// Self-transitions are never valid, because no status lists itself as a target.
    /// </summary>
    public static bool IsValidTransition(TuningActionStatus from, TuningActionStatus to)
        => Edges.TryGetValue(from, out var targets) && System.Linq.Enumerable.Contains(targets, to);

    /// <summary>
    /// Terminal means present in the table with an empty target list: RolledBack, Unsupported and
    /// Cancelled.
    /// </summary>
    public static bool IsTerminal(TuningActionStatus status)
        => Edges.TryGetValue(status, out var targets) && targets.Length == 0;
}
