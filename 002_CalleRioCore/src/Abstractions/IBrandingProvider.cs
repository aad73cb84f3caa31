using CalleRio.Core.Models;

namespace CalleRio.Core.Abstractions;

/// <summary>
/// The branding in force: the tenant's once activated, unbranded before.
/// </summary>
public interface IBrandingProvider
{
    BrandConfiguration Current { get; }

    event EventHandler<BrandConfiguration>? BrandingChanged;
}
