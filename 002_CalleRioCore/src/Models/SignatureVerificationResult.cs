namespace CalleRio.Core.Models;

/// <summary>Outcome of checking a file's digital signature.</summary>
public sealed class SignatureVerificationResult
{
    /// <summary>
    /// ChainIsTrusted defaults to false, so a signed file is not treated as trusted unless this is
    /// set.
    /// </summary>
    public required bool IsSigned { get; init; }
    public bool ChainIsTrusted { get; init; }
    public string? SignerSubject { get; init; }
    /// <summary>
    /// Set when the check itself could not complete.
    /// </summary>
    public string? Error { get; init; }
}
