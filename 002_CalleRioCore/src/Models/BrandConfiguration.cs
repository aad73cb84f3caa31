namespace CalleRio.Core.Models;

/// <summary>
/// Tenant branding and contact details; only the tenant id and name must be set, every other field
/// may be absent.
/// </summary>
public sealed class BrandConfiguration
{
    public required string TenantId { get; init; }
    public required string TenantName { get; init; }
    public Uri? LogoUri { get; init; }

    /// <summary>
    /// Tagline shown with the tenant name.
    /// Defaults to "Personal PC Care Assistant".
    /// </summary>
    public string DisplayTagline { get; init; } = "Personal PC Care Assistant";

    /// <summary>
    /// Accent color as a 7-character hex string, e.g. "#0078D4". Unset in
    /// the unbranded baseline.
    /// </summary>
    public string? AccentColorHex { get; init; }
    /// <summary>
    /// Contact fields are optional strings; an empty or null value means no such contact is shown.
    /// </summary>
    public string? SupportPhone { get; init; }
    public string? WhatsAppNumber { get; init; }
    public string? Website { get; init; }
    public string? Address { get; init; }
    public string? SupportEmail { get; init; }
    /// <summary>
    /// Null when no named engineer is configured for the tenant.
    /// </summary>
    public EngineerInfo? PrimaryEngineer { get; init; }

    /// <summary>
    /// The unbranded baseline: name and defaults only — no logo, colour, or
    /// contact details.
    /// </summary>
    public static BrandConfiguration Unbranded { get; } = new()
    {
        TenantId = "unbranded",
        TenantName = "CALLERIO",
        DisplayTagline = "Personal PC Care Assistant",
    };
}

/// <summary>
/// A support engineer's contact card; the title falls back to "Computer Engineer" when not given.
/// </summary>
public sealed class EngineerInfo
{
    public required string Name { get; init; }
    public string Title { get; init; } = "Computer Engineer";
    public string? Phone { get; init; }
    public string? WhatsAppNumber { get; init; }
    public Uri? AvatarUri { get; init; }

    /// <summary>
    /// Whitespace-only numbers count as absent, so an entered-but-blank field hides the contact
    /// option.
    /// </summary>
    public bool HasPhone => !string.IsNullOrWhiteSpace(Phone);
    public bool HasWhatsApp => !string.IsNullOrWhiteSpace(WhatsAppNumber);
}
