namespace CalleRio.Core.Models;

/// <summary>
/// Customer and device details used for service/support forms.
/// </summary>
public sealed class CustomerProfile
{
    /// <summary>
    /// Name is the only required field; contact, purchase and invoice details may all be missing.
    /// </summary>
    public required string Name { get; init; }
    public string? Mobile { get; init; }
    public string? Email { get; init; }
    public DateOnly? PurchaseDate { get; init; }
    public string? InvoiceReference { get; init; }
}
