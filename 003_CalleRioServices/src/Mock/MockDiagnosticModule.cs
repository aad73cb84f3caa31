using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;

namespace CalleRio.Services.Mock;

/// <summary>
/// A mock diagnostic module that returns a canned result after a short delay.
/// </summary>
public sealed class MockDiagnosticModule : IDiagnosticModule
{
    private readonly DiagnosticCategoryResult _cannedResult;

    public MockDiagnosticModule(DiagnosticCategoryResult cannedResult)
    {
        // The canned result is returned as is on every run, so Category always matches the
        // category inside it.
        _cannedResult = cannedResult;
        Category = _cannedResult.Category;
    }

    public DiagnosticCategory Category { get; }

    public async Task<DiagnosticCategoryResult> RunAsync(CancellationToken cancellationToken = default)
    {
        // The delay honours cancellation, so a cancelled token throws instead of returning the
        // canned result.
        await Task.Delay(TimeSpan.FromMilliseconds(220), cancellationToken).ConfigureAwait(false);
        return _cannedResult;
    }
}
