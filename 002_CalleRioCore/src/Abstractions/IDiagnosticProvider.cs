using CalleRio.Core.Models;

namespace CalleRio.Core.Abstractions;

/// <summary>
/// Runs a full diagnosis over every diagnostic category.
/// </summary>
public interface IDiagnosticProvider
{
    Task<DiagnosticRunResult> RunAsync(CancellationToken cancellationToken = default);
}
