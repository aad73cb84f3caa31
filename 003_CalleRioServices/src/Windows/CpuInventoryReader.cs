/*
 * Reads the first Win32_Processor row through CimQuery and turns it into either a display-ready
 * ComponentInfo (Read, which formats through Map) or a set of raw fields (ReadRaw). Both methods
 * issue the same query, and each copes with a failed or empty query: Read reports "Unable to
 * determine" and ReadRaw returns all nulls. Map is public and static, so it can format values from
 * any source. ArchitectureName is shared by both paths, so they name architectures the same way.
 */
using System.Management;
using CalleRio.Core.Models;

namespace CalleRio.Services.Windows;

/// <summary>
/// The raw, un-humanized processor fields read from <c>Win32_Processor</c>.
/// </summary>
public sealed record CpuRawInfo(
    string? Name,
    string? Manufacturer,
    uint? NumberOfCores,
    uint? NumberOfLogicalProcessors,
    uint? MaxClockMHz,
    string? Architecture);

/// <summary>
/// Reads the processor/CPU from WMI (<c>Win32_Processor</c>).
/// </summary>
public sealed class CpuInventoryReader
{
    private readonly CimQuery _cim;

    // WMI Win32_Processor.Architecture values.
    private const uint ArchX86 = 0;
    private const uint ArchArm = 5;
    private const uint ArchX64 = 9;
    private const uint ArchArm64 = 12;

    public CpuInventoryReader(CimQuery cim)
    {
        _cim = cim;
    }

    public ComponentInfo Read()
    {
        // Only the first processor row is used. TryGetAll returns an empty list when the query
        // fails, so a null here covers both a failure and a machine with no rows.
        ManagementBaseObject? cpu = _cim.TryGetAll(
            "SELECT Name, Manufacturer, NumberOfCores, NumberOfLogicalProcessors, MaxClockSpeed, Architecture FROM Win32_Processor")
            .FirstOrDefault();

        if (cpu is null)
        {
            return new ComponentInfo { Label = "Processor", Value = "Unable to determine" };
        }

        return Map(
            CimQuery.GetString(cpu, "Name"),
            CimQuery.GetUInt(cpu, "NumberOfCores"),
            CimQuery.GetUInt(cpu, "NumberOfLogicalProcessors"),
            CimQuery.GetUInt(cpu, "MaxClockSpeed"),
            CimQuery.GetUInt(cpu, "Architecture"));
    }

    /// <summary>
    /// Reads the raw, un-humanized processor fields, including the base clock in MHz.
    /// </summary>
    public CpuRawInfo ReadRaw()
    {
        ManagementBaseObject? cpu = _cim.TryGetAll(
            "SELECT Name, Manufacturer, NumberOfCores, NumberOfLogicalProcessors, MaxClockSpeed, Architecture FROM Win32_Processor")
            .FirstOrDefault();

        if (cpu is null)
        {
            return new CpuRawInfo(null, null, null, null, null, null);
        }

        // The numeric code is turned into a name here, so raw consumers get "x64" and the like, or
        // null for an unlisted code.
        uint? architecture = CimQuery.GetUInt(cpu, "Architecture");
        return new CpuRawInfo(
            CimQuery.GetString(cpu, "Name"),
            CimQuery.GetString(cpu, "Manufacturer"),
            CimQuery.GetUInt(cpu, "NumberOfCores"),
            CimQuery.GetUInt(cpu, "NumberOfLogicalProcessors"),
            CimQuery.GetUInt(cpu, "MaxClockSpeed"),
            ArchitectureName(architecture));
    }

    public static ComponentInfo Map(
        string? name,
        uint? cores,
        uint? logicalProcessors,
        uint? maxClockMhz,
        uint? architecture)
    {
        var details = new List<string>();

        // A thread count is shown only together with a core count; logical processors alone are
        // dropped.
        if (cores.HasValue && logicalProcessors.HasValue)
        {
            details.Add($"{cores} cores / {logicalProcessors} threads");
        }
        else if (cores.HasValue)
        {
            details.Add($"{cores} cores");
        }

        if (maxClockMhz.HasValue && maxClockMhz.Value > 0)
        {
            // MaxClockSpeed is in MHz, so 3600 becomes "3.60 GHz base"; a missing or zero clock is
            // left out.
            details.Add($"{maxClockMhz.Value / 1000.0:0.00} GHz base");
        }

        string? archName = ArchitectureName(architecture);
        if (archName is not null)
        {
            details.Add(archName);
        }

        // Parts are joined with " · ", for example "8 cores / 16 threads · 3.60 GHz base · x64";
        // Detail stays null when no part was known.
        return new ComponentInfo
        {
            Label = "Processor",
            Value = string.IsNullOrWhiteSpace(name) ? "Unable to determine" : name,
            Detail = details.Count > 0 ? string.Join(" · ", details) : null
        };
    }

    /// <summary>
    /// A null code or any code outside the four constants maps to null, and callers then omit the
    /// architecture.
    /// </summary>
    private static string? ArchitectureName(uint? architecture) => architecture switch
    {
        ArchX86 => "x86",
        ArchArm => "ARM",
        ArchX64 => "x64",
        ArchArm64 => "ARM64",
        _ => null
    };
}
