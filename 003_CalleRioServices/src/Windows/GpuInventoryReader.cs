/*
 * Chooses one adapter from Win32_VideoController, asks GpuVramRegistryReader for a registry VRAM
 * size matched by the adapter's name, and formats everything through the static Map. Map prefers
 * the registry figure and falls back to WMI AdapterRAM only when that value is plausible. The
 * Detail always carries a VRAM entry, even when the size is unknown.
 */
using System.Globalization;
using System.Management;
using CalleRio.Core.Models;

namespace CalleRio.Services.Windows;

/// <summary>
/// Reads the graphics adapter(s) from WMI (<c>Win32_VideoController</c>) and, where
/// available, the accurate VRAM size from the display-class driver registry key.
/// </summary>
public sealed class GpuInventoryReader
{
    private readonly CimQuery _cim;
    private readonly GpuVramRegistryReader _vramReader;

    public GpuInventoryReader(CimQuery cim, GpuVramRegistryReader vramReader)
    {
        _cim = cim;
        _vramReader = vramReader;
    }

    public ComponentInfo Read()
    {
        IReadOnlyList<ManagementBaseObject> adapters = _cim.TryGetAll(
            "SELECT Name, AdapterRAM, DriverVersion, DriverDate FROM Win32_VideoController");

        // Software/virtual adapters (RDP, Hyper-V video) report no dedicated VRAM - prefer
        // an adapter that actually reports some, falling back to whatever is listed first.
        ManagementBaseObject? primary = adapters.FirstOrDefault(r => (CimQuery.GetLong(r, "AdapterRAM") ?? 0) > 0)
            ?? adapters.FirstOrDefault();

        // Null only when the adapter list is empty, which happens when the query failed or no
        // adapters exist.
        if (primary is null)
        {
            return new ComponentInfo { Label = "Graphics", Value = "Unable to determine" };
        }

        string? name = CimQuery.GetString(primary, "Name");
        long? wmiRam = CimQuery.GetLong(primary, "AdapterRAM");
        // The registry lookup is keyed by the WMI adapter name; a null or blank name returns null
        // without touching the registry.
        long? registryRam = _vramReader.TryReadAccurateVramBytes(name);
        string? driverVersion = CimQuery.GetString(primary, "DriverVersion");
        string? driverDate = CimQuery.GetString(primary, "DriverDate");

        return Map(name, wmiRam, registryRam, driverVersion, driverDate);
    }

    public static ComponentInfo Map(
        string? name,
        long? wmiAdapterRamBytes,
        long? registryVramBytes,
        string? driverVersion,
        string? driverDate)
    {
        // Example: with no registry value, a WMI figure of 64 MiB is rejected, giving "VRAM:
        // unable to determine"; a registry value is used as is.
        long? vramBytes = registryVramBytes ?? (IsPlausibleVram(wmiAdapterRamBytes) ? wmiAdapterRamBytes : null);

        var details = new List<string>();
        // Bytes are divided by 2^30 with one optional decimal: 8589934592 bytes gives "8 GB", and
        // 1.5 GiB gives "1.5 GB".
        details.Add(vramBytes is > 0
            ? $"{vramBytes.Value / 1073741824.0:0.#} GB VRAM"
            : "VRAM: unable to determine");

        if (driverVersion is not null)
        {
            details.Add("driver " + driverVersion);
        }

        // Only the first eight characters are parsed as yyyyMMdd, the date part of the WMI
        // datetime string; a shorter or malformed date is silently skipped.
        if (driverDate is not null && driverDate.Length >= 8 &&
            DateTime.TryParseExact(driverDate[..8], "yyyyMMdd", null, DateTimeStyles.None, out DateTime parsedDate))
        {
            details.Add($"({parsedDate:yyyy-MM-dd})");
        }

        // Detail is never null here, because the VRAM entry is always added.
        return new ComponentInfo
        {
            Label = "Graphics",
            Value = string.IsNullOrWhiteSpace(name) ? "Unable to determine" : name,
            Detail = string.Join(" · ", details)
        };
    }

    /// <summary>
    /// The value must be strictly above 128 MiB (134217728 bytes); a null value is not plausible.
    /// </summary>
    private static bool IsPlausibleVram(long? bytes) => bytes is > 128L * 1024 * 1024;
}
