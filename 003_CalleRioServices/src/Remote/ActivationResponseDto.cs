/*
 * Defines the shapes read from a successful activation reply and from the shared error envelope.
 * Nested objects and strings default to empty instances, so a reply that omits them still
 * deserializes to non-null values, which ApiActivationService dereferences without checks.
 * Engineer alone stays nullable and is mapped only when the server sends it.
 */
namespace CalleRio.Services.Remote;

/// <summary>API-boundary DTO for the <c>200</c> response of <c>POST /api/v1/activation</c>.</summary>
public sealed class ActivationResponseDto
{
    public Guid DeviceId { get; init; }
    public string AccessToken { get; init; } = string.Empty;
    public DateTimeOffset ExpiresAt { get; init; }
    public TenantSummaryDto Tenant { get; init; } = new();
    public BrandConfigurationDto Branding { get; init; } = new();
    public CustomerSummaryDto Customer { get; init; } = new();
    public EngineerSummaryDto? Engineer { get; init; }
}

public sealed class TenantSummaryDto
{
    public Guid TenantId { get; init; }
    public string Name { get; init; } = string.Empty;
}

public sealed class EngineerSummaryDto
{
    public string Name { get; init; } = string.Empty;
    public string? Mobile { get; init; }
    public string? WhatsApp { get; init; }
}

public sealed class BrandConfigurationDto
{
    public string? LogoUrl { get; init; }
    public string? AccentColor { get; init; }
    public string? SecondaryColor { get; init; }
    public string? Tagline { get; init; }
    public string? SupportPhone { get; init; }
    public string? WhatsApp { get; init; }
    public string? Website { get; init; }
    public string? SupportEmail { get; init; }
}

public sealed class CustomerSummaryDto
{
    public Guid CustomerId { get; init; }
    public string Name { get; init; } = string.Empty;
    public string Mobile { get; init; } = string.Empty;
}

/// <summary>API-boundary DTO for the shared error envelope.</summary>
public sealed class ErrorResponseDto
{
    /// <summary>
    /// Error holds the message shown to the user when activation is rejected; ApiActivationService
    /// does not read RequestId.
    /// </summary>
    public string? Error { get; init; }
    public string? RequestId { get; init; }
}
