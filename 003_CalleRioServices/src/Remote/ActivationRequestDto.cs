namespace CalleRio.Services.Remote;

/// <summary>API-boundary DTO for <c>POST /api/v1/activation</c>.</summary>
public sealed class ActivationRequestDto
{
    /// <summary>
    /// Required members must be set when the object is created, or the C# compiler rejects it.
    /// </summary>
    public required string ActivationKey { get; init; }
    public required string InstallationId { get; init; }
    public required string ComputerName { get; init; }
    /// <summary>
    /// Manufacturer, Model and OperatingSystem are optional; ApiActivationService leaves them null.
    /// </summary>
    public string? Manufacturer { get; init; }
    public string? Model { get; init; }
    public string? OperatingSystem { get; init; }
    public required string HardwareFingerprintHash { get; init; }

    // Registration always registers a customer and records consent.
    public required CustomerRegistrationDto Customer { get; init; }
    public required ConsentDto Consent { get; init; }
}

/// <summary>API-boundary DTO mirroring the <c>customer</c> object of the activation request.</summary>
public sealed class CustomerRegistrationDto
{
    public required string Name { get; init; }

    // Required by the backend (a customer always owns a mobile), so non-nullable here.
    public required string Mobile { get; init; }
    public string? Email { get; init; }
    public DateOnly? PurchaseDate { get; init; }
    public string? InvoiceReference { get; init; }
}

/// <summary>API-boundary DTO mirroring the <c>consent</c> object of the activation request.</summary>
public sealed class ConsentDto
{
    /// <summary>
    /// ApiActivationService fills both versions from the same current policy version.
    /// </summary>
    public required string ConsentVersion { get; init; }
    public required string PolicyVersion { get; init; }
}
