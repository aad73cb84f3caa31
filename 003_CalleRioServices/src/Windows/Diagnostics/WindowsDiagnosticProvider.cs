using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;
using CalleRio.Core.Rules;

namespace CalleRio.Services.Windows.Diagnostics;

/// <summary>
/// Runs the injected <see cref="IDiagnosticModule"/> plugins in order as
/// one diagnostic, producing a rolled-up categorized <see cref="DiagnosticRunResult"/>.
/// </summary>
public sealed class WindowsDiagnosticProvider : IDiagnosticProvider
{
    private readonly IReadOnlyList<IDiagnosticModule> _modules;
    private readonly IAppLogger _logger;

    public WindowsDiagnosticProvider(IReadOnlyList<IDiagnosticModule> modules, IAppLogger logger)
    {
        _modules = modules;
        _logger = logger;
    }

    public async Task<DiagnosticRunResult> RunAsync(CancellationToken cancellationToken = default)
    {
        var categories = new List<DiagnosticCategoryResult>();

        // Modules run one after another in list order, so category order in the result follows
        // registration order.
        foreach (var module in _modules)
        {
            // Cancellation is checked only between modules; a running module sees the token
            // through its own RunAsync.
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                // A module that throws is logged and left out, so the rollup covers only the
                // categories that completed. The caller's cancellation propagates instead.
                categories.Add(await module.RunAsync(cancellationToken).ConfigureAwait(false));
            }
            catch (Exception ex) when (ex is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
            {
                _logger.Error(ex, $"Diagnostic module for {module.Category} failed; omitting it from this run.");
            }
        }

        return new DiagnosticRunResult
        {
            OverallStatus = DiagnosticRollup.ComputeOverallStatus(categories.Select(c => c.Status).ToList()),
            Categories = categories,
            CompletedAt = DateTimeOffset.Now,
            IsMockData = false
        };
    }
}
