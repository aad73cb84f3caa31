/*
 * Immutable device identity: DeviceId and ComputerName must be set on creation, while
 * manufacturer, model, install date and the other identifiers may be null.
 */
namespace CalleRio.Core.Models;

public sealed class DeviceIdentity
{
    public required string DeviceId { get; init; }
    public required string ComputerName { get; init; }
    public string? Manufacturer { get; init; }
    public string? Model { get; init; }
    public DateOnly? InstallDate { get; init; }
    public string? InstallationId { get; init; }
    public string? BackendDeviceId { get; init; }
}
