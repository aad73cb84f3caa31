using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;
using CalleRio.Core.Rules;

namespace CalleRio.Services.Windows.Diagnostics;

/// <summary>
/// Network diagnostic module. Reads the physical network adapters (Win32_NetworkAdapter) and
/// routes them through the pure <see cref="NetworkDiagnosticRules"/> decision table: one adapter
/// presence finding, then a link speed finding per enabled, connected adapter. It reports the
/// negotiated link speed only; it never measures throughput. A failing read is logged and treated
/// as no adapters, so the module never crashes.
/// </summary>
public sealed class NetworkDiagnosticModule : IDiagnosticModule
{
    private readonly NetworkInventoryReader _networkReader;
    private readonly IAppLogger _logger;

    /// <summary>Initializes the module.</summary>
    public NetworkDiagnosticModule(NetworkInventoryReader networkReader, IAppLogger logger)
    {
        _networkReader = networkReader;
        _logger = logger;
    }

    /// <summary>Network diagnostic category identity.</summary>
    public DiagnosticCategory Category => DiagnosticCategory.Network;

    /// <summary>
    /// Evaluates adapter presence and each adapter's link speed, and returns the findings with a
    /// worst-severity rolled-up category status.
    /// </summary>
    public Task<DiagnosticCategoryResult> RunAsync(CancellationToken cancellationToken = default)
    {
        var now = DateTimeOffset.Now;

        IReadOnlyList<NetworkAdapterInfo> adapters;
        try
        {
            adapters = _networkReader.GetAdapters();
        }
        catch (Exception ex)
        {
            _logger.Warning("Network diagnostic could not read network adapters.", ("error", ex.Message));
            adapters = Array.Empty<NetworkAdapterInfo>();
        }

        var findings = new List<DiagnosticFinding>
        {
            NetworkDiagnosticRules.EvaluateAdapterPresence(adapters, now),
        };

        // Disabled or unconnected adapters give no link speed finding (null).
        for (var i = 0; i < adapters.Count; i++)
        {
            var linkSpeed = NetworkDiagnosticRules.EvaluateLinkSpeed(adapters[i], i, now);
            if (linkSpeed is not null)
            {
                findings.Add(linkSpeed);
            }
        }

        // The work is synchronous; the token is not observed.
        return Task.FromResult(new DiagnosticCategoryResult
        {
            Category = Category,
            Status = DiagnosticRollup.ComputeCategoryStatus(findings),
            Findings = findings,
        });
    }
}
