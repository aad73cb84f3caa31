using System.Collections.Generic;
using System.Linq;
using CalleRio.Core.Models;

namespace CalleRio.Services.Windows;

/// <summary>
/// Reads physical memory inventory from WMI (Win32_PhysicalMemory) and builds a memory display.
/// Mapping is pure; reads are wrapped by <see cref="CimQuery"/> for graceful degradation.
/// </summary>
public sealed class RamInventoryReader
{
    private readonly CimQuery cim;

    /// <summary>One physical DIMM's data.</summary>
    public sealed record RamModule(long? CapacityBytes, uint? SpeedMTs, string? Manufacturer, string? PartNumber);

    public RamInventoryReader(CimQuery cim)
    {
        this.cim = cim;
    }

    /// <summary>Reads module inventory. Returns an "unable to determine" component when no module is found.</summary>
    public ComponentInfo Read()
    {
        // DeviceLocator is selected but not carried into RamModule, so the summary never shows
        // slot names.
        var modules = cim.TryGetAll(
                "SELECT Capacity, Speed, Manufacturer, PartNumber, DeviceLocator FROM Win32_PhysicalMemory",
                "root\\cimv2")
            .Select(r => new RamModule(
                CimQuery.GetLong(r, "Capacity"),
                CimQuery.GetUInt(r, "Speed"),
                CimQuery.GetString(r, "Manufacturer"),
                CimQuery.GetString(r, "PartNumber")))
            .ToList();
        // An empty list, whether from no modules or a failed query, maps to the "Unable to
        // determine" component.
        return Map(modules);
    }

    /// <summary>Number of physical memory modules installed (0 when it can't be determined).</summary>
    public int GetModuleCount()
        => cim.TryGetAll("SELECT Capacity FROM Win32_PhysicalMemory", "root\\cimv2").Count;

    /// <summary>
    /// Per-module detail for every physical memory module — capacity, rated and configured speed,
    /// manufacturer, part number, and slot — in WMI enumeration order.
    /// </summary>
    public IReadOnlyList<RamModuleInfo> GetModuleDetails()
    {
        var rows = cim.TryGetAll(
            "SELECT Capacity, Speed, ConfiguredClockSpeed, Manufacturer, PartNumber, DeviceLocator " +
            "FROM Win32_PhysicalMemory",
            "root\\cimv2");

        var modules = new List<RamModuleInfo>();
        modules.AddRange(rows.Select(r => new RamModuleInfo
        {
            CapacityBytes = CimQuery.GetLong(r, "Capacity"),
            RatedSpeedMTs = CimQuery.GetUInt(r, "Speed"),
            ConfiguredSpeedMTs = CimQuery.GetUInt(r, "ConfiguredClockSpeed"),
            Manufacturer = CimQuery.GetString(r, "Manufacturer"),
            PartNumber = CimQuery.GetString(r, "PartNumber"),
            DeviceLocator = CimQuery.GetString(r, "DeviceLocator"),
        }));
        return modules;
    }

    /// <summary>Pure: combines module inventory into a summary (total GB, speed(s), module detail).</summary>
    public static ComponentInfo Map(IReadOnlyList<RamModule> modules)
    {
        if (modules.Count == 0)
        {
            return new ComponentInfo { Label = "Memory", Value = "Unable to determine" };
        }

        // Modules with no reported capacity count as zero, so the total can understate memory; 2 ×
        // 8589934592 bytes gives 16 GB.
        double totalGb = modules.Sum(m => m.CapacityBytes ?? 0) / (1024d * 1024 * 1024);
        // A speed of 0 is treated as unknown and dropped, so it neither shows as a speed nor makes
        // the set look mixed.
        var speeds = modules.Where(m => m.SpeedMTs is not null && m.SpeedMTs != 0)
            .Select(m => m.SpeedMTs!.Value).Distinct().ToList();
        var manufacturers = modules.Where(m => m.Manufacturer is not null)
            .Select(m => m.Manufacturer!).Distinct().ToList();

        var detailParts = new List<string> { modules.Count == 1 ? "1 module" : $"{modules.Count} modules" };
        // No usable speed adds nothing; two distinct speeds such as 3200 and 2666 are reported as
        // mixed rather than picking one.
        if (speeds.Count == 1)
        {
            detailParts.Add($"{speeds[0]} MT/s");
        }
        else if (speeds.Count > 1)
        {
            detailParts.Add("mixed speeds — unable to determine a single rated speed");
        }

        // The manufacturer is shown only when every module that reports one agrees; mixed vendors
        // are left out.
        if (manufacturers.Count == 1)
        {
            detailParts.Add(manufacturers[0]);
        }

        // With "0.#", 15.87 GB prints as "15.9 GB" and 16.0 prints as "16 GB".
        return new ComponentInfo
        {
            Label = "Memory",
            Value = $"{totalGb:0.#} GB",
            Detail = string.Join(" · ", detailParts),
        };
    }
}
