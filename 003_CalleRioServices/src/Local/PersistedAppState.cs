/*
 * Immutable snapshot of what LocalStateStore writes to disk, covering activation, tenant,
 * customer, device, installation, token, branding and engineer details, plus a pending-sync flag.
 * When left unset, every member is false or null.
 */
using CalleRio.Core.Models;

namespace CalleRio.Services.Local;

public sealed record PersistedAppState
{
    public bool IsActivated { get; init; }
    public string? TenantId { get; init; }
    public CustomerProfile? Customer { get; init; }
    public DeviceIdentity? Device { get; init; }
    public string? InstallationId { get; init; }
    public string? AccessToken { get; init; }
    public DateTimeOffset? TokenExpiresAt { get; init; }
    public BrandConfiguration? Branding { get; init; }
    public EngineerInfo? Engineer { get; init; }
    public bool PendingSync { get; init; }
}
