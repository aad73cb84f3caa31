using System.Linq;
using System.Management;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;

namespace CalleRio.Services.Windows.Storage;

/// <summary>
/// Builds the physical disk inventory from the Windows storage management classes
/// (<c>MSFT_PhysicalDisk</c>, <c>MSFT_Partition</c>, <c>MSFT_Volume</c>), the SATA
/// IDENTIFY data and the reliability-counter temperature. Anything Windows does not
/// report stays null with an unavailable detection method; nothing is guessed.
/// </summary>
public sealed class WindowsStorageInventoryProvider : IStorageInventoryProvider
{
    private const string StorageNamespace = @"root\Microsoft\Windows\Storage";

    private readonly CimQuery _cim;
    private readonly AtaIdentifyReader _ataIdentify;
    private readonly StorageTemperatureReader _temperature;

    public WindowsStorageInventoryProvider(CimQuery cim, AtaIdentifyReader ataIdentify, StorageTemperatureReader temperature)
    {
        _cim = cim;
        _ataIdentify = ataIdentify;
        _temperature = temperature;
    }

    public Task<IReadOnlyList<PhysicalDiskInfo>> GetDisksAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var diskRows = _cim.TryGetAll(
            "SELECT DeviceId, FriendlyName, Manufacturer, BusType, MediaType, Size, HealthStatus FROM MSFT_PhysicalDisk",
            StorageNamespace);
        var partitionRows = _cim.TryGetAll("SELECT DiskNumber, DriveLetter FROM MSFT_Partition", StorageNamespace);
        var volumeRows = _cim.TryGetAll("SELECT DriveLetter, Size, SizeRemaining FROM MSFT_Volume", StorageNamespace);

        // Only lettered volumes are listed: a letterless volume (EFI, recovery) cannot be matched
        // to its partition through these queries.
        var volumesByLetter = new Dictionary<string, StorageVolumeInfo>(StringComparer.OrdinalIgnoreCase);
        foreach (var row in volumeRows)
        {
            var letter = ReadDriveLetter(row);
            var size = CimQuery.GetLong(row, "Size");
            var free = CimQuery.GetLong(row, "SizeRemaining");
            if (letter is not null && size is not null && free is not null)
            {
                volumesByLetter[letter] = new StorageVolumeInfo { DriveLetter = letter, TotalBytes = size.Value, FreeBytes = free.Value };
            }
        }

        var disks = new List<PhysicalDiskInfo>();
        foreach (var row in diskRows)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // DeviceId is the disk number (the N of \\.\PhysicalDriveN); a row without one cannot be
            // matched to partitions, temperature or the IDENTIFY data, so it is left out.
            var deviceId = CimQuery.GetString(row, "DeviceId");
            if (deviceId is null || !int.TryParse(deviceId, out var index))
            {
                continue;
            }

            var busType = CimQuery.GetUInt(row, "BusType") switch
            {
                7 => StorageBusType.Usb,
                11 => StorageBusType.Sata,
                17 => StorageBusType.Nvme,
                _ => StorageBusType.Unknown,
            };
            var mediaKind = CimQuery.GetUInt(row, "MediaType") switch
            {
                3 => StorageMediaKind.Hdd,
                4 => StorageMediaKind.Ssd,
                _ => StorageMediaKind.Unknown,
            };
            // 5 (Unknown) and a missing value both leave health unread.
            HealthStatus? health = CimQuery.GetUInt(row, "HealthStatus") switch
            {
                0 => HealthStatus.Good,
                1 => HealthStatus.Attention,
                2 => HealthStatus.Critical,
                _ => null,
            };

            var volumes = partitionRows
                .Where(p => CimQuery.GetString(p, "DiskNumber") == deviceId)
                .Select(ReadDriveLetter)
                .Where(letter => letter is not null && volumesByLetter.ContainsKey(letter))
                .Select(letter => volumesByLetter[letter!])
                .ToList();

            disks.Add(new PhysicalDiskInfo
            {
                DeviceId = deviceId,
                FriendlyName = CimQuery.GetString(row, "FriendlyName") ?? "Unknown drive",
                Manufacturer = CimQuery.GetString(row, "Manufacturer"),
                BusType = busType,
                MediaKind = mediaKind,
                CapacityBytes = CimQuery.GetLong(row, "Size") ?? 0,
                Link = ReadLink(busType, index),
                Health = health,
                HealthDetection = health is null ? DetectionMethod.Unavailable : DetectionMethod.Direct,
                TemperatureCelsius = _temperature.TryGetTemperatureCelsius(index).Celsius,
                Volumes = volumes,
            });
        }

        return Task.FromResult<IReadOnlyList<PhysicalDiskInfo>>(disks);
    }

    /// <summary>
    /// A SATA drive's supported generation comes from its IDENTIFY data; the negotiated (current)
    /// link and any NVMe PCIe link are not reported through these sources.
    /// </summary>
    private StorageLinkInfo ReadLink(StorageBusType busType, int index)
    {
        if (busType != StorageBusType.Sata)
        {
            return new StorageLinkInfo
            {
                BusType = busType,
                ExpectedLinkDetection = DetectionMethod.Unavailable,
                CurrentLinkDetection = DetectionMethod.Unavailable,
                UnavailableReason = busType == StorageBusType.Nvme
                    ? "The PCIe link speed of NVMe drives is not reported on this system."
                    : "The link speed is not reported for this type of connection.",
            };
        }

        var supported = _ataIdentify.TryGetMaxSupportedSataGeneration(index, out var reason);
        return new StorageLinkInfo
        {
            BusType = busType,
            ExpectedLink = supported,
            ExpectedLinkDetection = supported is null ? DetectionMethod.Unavailable : DetectionMethod.Direct,
            CurrentLinkDetection = DetectionMethod.Unavailable,
            UnavailableReason = reason ?? "The current negotiated SATA link speed is not reported on this system.",
        };
    }

    /// <summary>
    /// The drive letter as "C:", or null when there is none (Windows reports the character 0).
    /// </summary>
    private static string? ReadDriveLetter(ManagementBaseObject row)
    {
        var value = CimQuery.GetString(row, "DriveLetter")?.Trim('\0');
        return value is { Length: 1 } && char.IsAsciiLetter(value[0]) ? $"{char.ToUpperInvariant(value[0])}:" : null;
    }
}
