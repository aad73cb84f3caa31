using CalleRio.Core.Models;

namespace CalleRio.Core.Abstractions;

/// <summary>
/// Evaluates how ready this device is for gaming.
/// </summary>
public interface IGamingReadinessService
{
    Task<GamingReadinessResult> EvaluateAsync(CancellationToken cancellationToken = default);
}
