using CalleRio.Core.Models;

namespace CalleRio.Core.Abstractions;

/// <summary>
/// Checks one diagnostic category.
/// </summary>
public interface IDiagnosticModule
{
    DiagnosticCategory Category { get; }

    Task<DiagnosticCategoryResult> RunAsync(CancellationToken cancellationToken = default);
}
