using System.Linq;
using CalleRio.Core.Models;

namespace CalleRio.Services.Windows;

/// <summary>
/// Whether a TPM (Trusted Platform Module) is present, its enabled state and its spec version.
/// </summary>
public sealed record TpmInfo(TpmPresence Presence, bool? Enabled, string? SpecVersion);

/// <summary>
/// Reads TPM inventory from WMI: <c>Win32_Tpm</c> on namespace
/// <c>root\cimv2\Security\MicrosoftTpm</c>. Wrapped by <see cref="CimQuery"/>, so when no
/// row is returned the result is <see cref="TpmPresence.NotPresent"/>.
/// </summary>
public sealed class TpmInventoryReader
{
    private readonly CimQuery cim;

    public TpmInventoryReader(CimQuery cim)
    {
        this.cim = cim;
    }

    /// <summary>
    /// Detects the TPM via <c>Win32_Tpm</c> and returns its presence/enabled state and
    /// TPM spec version.
    /// </summary>
    public TpmInfo Read()
    {
        var row = cim.TryGetAll(
            "SELECT IsEnabled_InitialValue, SpecVersion FROM Win32_Tpm",
            "root\\cimv2\\Security\\MicrosoftTpm").FirstOrDefault();
        // No row means the class returned nothing on this namespace, which is reported as absent
        // rather than unknown.
        if (row is null)
        {
            return new TpmInfo(TpmPresence.NotPresent, Enabled: null, SpecVersion: null);
        }

        bool? enabled;
        try
        {
            // The indexer can throw when the property is missing from the row; that case and a
            // non-bool value both leave Enabled null.
            enabled = row["IsEnabled_InitialValue"] as bool?;
        }
        catch
        {
            enabled = null;
        }

        // Presence rests on the row alone, so a TPM whose enabled state cannot be read is still
        // Present.
        return new TpmInfo(TpmPresence.Present, enabled, CimQuery.GetString(row, "SpecVersion"));
    }
}
