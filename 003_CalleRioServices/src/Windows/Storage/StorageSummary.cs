/*
 * Reduces the disk inventory to one overview line. The largest drive supplies the headline
 * capacity, bus and media type, plus the free space on its own volumes, while the remaining drives
 * are only counted.
 */
using System.Linq;
using CalleRio.Core.Models;

namespace CalleRio.Services.Windows.Storage;

/// <summary>Compact, system-level storage summary for the hardware overview.</summary>
public static class StorageSummary
{
    public static ComponentInfo Build(IReadOnlyList<PhysicalDiskInfo> disks)
    {
        if (disks.Count == 0)
        {
            return new ComponentInfo { Label = "Storage", Value = "Unable to determine" };
        }

        // OrderByDescending is stable, so among disks of equal capacity the first one in the input
        // list is chosen.
        var primary = disks.OrderByDescending(d => d.CapacityBytes).First();
        // Uses decimal gigabytes; for example, 512110190592 bytes prints as 512.1 with the 0.#
        // format below.
        var capacityGb = primary.CapacityBytes / 1_000_000_000.0;
        var kind = primary.MediaKind switch
        {
            StorageMediaKind.Hdd => "HDD",
            StorageMediaKind.Ssd => "SSD",
            _ => "drive",
        };
        var typeName = primary.BusType switch
        {
            StorageBusType.Nvme => "NVMe",
            StorageBusType.Sata => "SATA",
            StorageBusType.Usb => "USB",
            _ => null,
        };

        // An unrecognized bus type is omitted, giving "512.1 GB SSD" instead of "512.1 GB NVMe
        // SSD".
        var value = typeName is null
            ? $"{capacityGb:0.#} GB {kind}"
            : $"{capacityGb:0.#} GB {typeName} {kind}";

        var freeGb = primary.Volumes.Sum(v => v.FreeBytes) / 1_000_000_000.0;
        var details = new List<string> { primary.FriendlyName };
        // Zero free space, which includes a disk with no volumes, is left out of the detail.
        if (freeGb > 0)
        {
            details.Add($"{freeGb:0.#} GB free");
        }

        if (disks.Count > 1)
        {
            details.Add($"+{disks.Count - 1} more drive(s)");
        }

        return new ComponentInfo
        {
            Label = "Storage",
            Value = value,
            Detail = string.Join(" · ", details),
        };
    }
}
