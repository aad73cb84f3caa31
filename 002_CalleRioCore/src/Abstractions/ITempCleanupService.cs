using CalleRio.Core.Models;

namespace CalleRio.Core.Abstractions;

/// <summary>
/// Previews and removes temporary files.
/// </summary>
public interface ITempCleanupService
{
    Task<TempCleanupPreview> PreviewAsync(CancellationToken cancellationToken = default);

    Task<TempCleanupResult> CleanUpAsync(CancellationToken cancellationToken = default);
}
