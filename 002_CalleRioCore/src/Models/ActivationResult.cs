/*
 * Reports an activation attempt's success, with optional error text, device and customer.
 */
namespace CalleRio.Core.Models;

public sealed class ActivationResult
{
    public required bool Succeeded { get; init; }
    public string? ErrorMessage { get; init; }
    public DeviceIdentity? Device { get; init; }
    public CustomerProfile? Customer { get; init; }
}
