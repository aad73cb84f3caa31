namespace CalleRio.Services.Remote;

/// <summary>
/// Configuration for the backend API client.
/// </summary>
public sealed class ApiClientOptions
{
    /// <summary>The default backend base address.</summary>
    public static readonly Uri DefaultBaseAddress = new("https://pccare.example/");

    /// <summary>
    /// Used when no address is configured; init-only, so it is fixed once the options object is
    /// built.
    /// </summary>
    public Uri BaseAddress { get; init; } = DefaultBaseAddress;
}
