using CalleRio.Core.Models;

namespace CalleRio.Core.Abstractions;

/// <summary>
/// The customer, device and engineer this installation belongs to, once known.
/// </summary>
public interface ICustomerContext
{
    CustomerProfile? Customer { get; }

    DeviceIdentity? Device { get; }

    EngineerInfo? Engineer { get; }

    event EventHandler? ContextChanged;
}
