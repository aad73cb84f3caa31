using CalleRio.Core.Models;

namespace CalleRio.Core.Abstractions;

/// <summary>
/// The most recent diagnosis result, shared by the pages that show it.
/// </summary>
public interface IDiagnosticRunCache
{
    DiagnosticRunResult? Last { get; }

    event EventHandler? Changed;

    void Set(DiagnosticRunResult result);
}
