using CalleRio.Core.Models;

namespace CalleRio.Core.Abstractions;

/// <summary>
/// Reads the BIOS, board and firmware security state and evaluates them.
/// </summary>
public interface IBiosInventoryService
{
    Task<BiosIntelligenceResult> GetInformationAsync(CancellationToken cancellationToken = default);
}
