/*
 * Turns raw device properties (a WMI device class, a name, driver fields and a Windows problem
 * code) into DriverDeviceInfo records, then counts those records by health. BuildDeviceInfo calls
 * ClassifyDeviceClass to pick the category. When the problem code is nonzero, it also calls
 * DescribeConfigManagerError for the reason text. GroupForDashboard folds categories into
 * dashboard groups, and Summarize tallies a finished list. Every method is static and none keeps
 * state, so they can be called in any order.
 */
using CalleRio.Core.Models;

namespace CalleRio.Core.Rules;

public static class DriverInventoryRules
{
    /// <summary>
    /// The WMI class decides the category. The name only splits NET into WiFi or Network, and
    /// SYSTEM into Chipset or System. A null or unrecognised class gives Other. For example, class
    /// " net " with name "Intel Wi-Fi 6" trims and upper-cases to NET, and the name contains WI-FI,
    /// so the result is WiFi. deviceName must not be null, because ToUpperInvariant is called on it
    /// directly.
    /// </summary>
    public static DriverDeviceClass ClassifyDeviceClass(string? wmiDeviceClass, string deviceName)
    {
        var upperName = deviceName.ToUpperInvariant();
        var isWiFiByName = upperName.Contains("WIRELESS") || upperName.Contains("WI-FI") || upperName.Contains("WIFI") || upperName.Contains("802.11");

        return wmiDeviceClass?.Trim().ToUpperInvariant() switch
        {
            "DISPLAY" => DriverDeviceClass.Graphics,
            "MONITOR" => DriverDeviceClass.Display,
            "NET" => isWiFiByName ? DriverDeviceClass.WiFi : DriverDeviceClass.Network,
            "BLUETOOTH" => DriverDeviceClass.Bluetooth,
            "MEDIA" => DriverDeviceClass.Audio,
            "HDC" or "SCSIADAPTER" => DriverDeviceClass.StorageController,
            "USB" => DriverDeviceClass.Usb,
            // The System class mixes generic platform drivers (ACPI, PCI, LPC, UEFI) with chipset-relevant ones.
            "SYSTEM" => upperName.Contains("CHIPSET") ? DriverDeviceClass.Chipset : DriverDeviceClass.System,
            _ => DriverDeviceClass.Other
        };
    }

    /// <summary>
    /// Codes 24, 28, 39 and 48 all give the same text, so several codes share one reason string.
    /// Any code not listed falls back to the generic "Driver error".
    /// </summary>
    private static string DescribeConfigManagerError(uint code)
    {
        return code switch
        {
            22 => "Device disabled",
            24 or 28 or 39 or 48 => "Driver missing",
            _ => "Driver error"
        };
    }

    public static DriverDeviceInfo BuildDeviceInfo(
        string deviceName,
        string? manufacturer,
        string? driverProvider,
        string? driverVersion,
        string? driverDate,
        string? wmiDeviceClass,
        string? hardwareId,
        bool? isSigned,
        uint? configManagerErrorCode,
        bool? networkIsConnected = null,
        long? networkLinkSpeedBps = null)
    {
        var deviceClass = ClassifyDeviceClass(wmiDeviceClass, deviceName);
        var reasons = new List<string>();
        var health = DriverHealthStatus.Healthy;
        // The `is > 0` pattern is false for null, so both a null code and 0 count as no
        // Windows-reported problem.
        var hasProblem = configManagerErrorCode is > 0;
        string? evidence = null;

        // A reported problem takes priority over missing driver data. A device with both gets
        // Attention and only the problem reason.
        if (hasProblem)
        {
            health = DriverHealthStatus.Attention;
            reasons.Add(DescribeConfigManagerError(configManagerErrorCode!.Value));
            evidence = $"Windows reports a problem with this device (ConfigManagerErrorCode: {configManagerErrorCode.Value}).";
        }
        else if (string.IsNullOrWhiteSpace(driverVersion) && string.IsNullOrWhiteSpace(driverDate))
        {
            health = DriverHealthStatus.Unknown;
            reasons.Add("Driver date/version information unavailable");
        }

        return new DriverDeviceInfo
        {
            DeviceName = deviceName,
            Manufacturer = manufacturer,
            DriverProvider = driverProvider,
            DriverVersion = driverVersion,
            DriverDate = driverDate,
            DeviceClass = deviceClass,
            HardwareId = hardwareId,
            IsSigned = isSigned,
            Health = health,
            HealthReasons = reasons,
            HasWindowsReportedProblem = hasProblem,
            WindowsProblemEvidence = evidence,
            NetworkIsConnected = networkIsConnected,
            NetworkLinkSpeedBps = networkLinkSpeedBps
        };
    }

    /// <summary>
    /// WiFi and Network share the "Network" group. Display, Bluetooth, Usb, System and Other all
    /// land in "Other Devices".
    /// </summary>
    public static string GroupForDashboard(DriverDeviceClass deviceClass)
    {
        return deviceClass switch
        {
            DriverDeviceClass.Graphics => "Graphics",
            DriverDeviceClass.Chipset => "Chipset",
            DriverDeviceClass.Network or DriverDeviceClass.WiFi => "Network",
            DriverDeviceClass.Audio => "Audio",
            DriverDeviceClass.StorageController => "Storage",
            _ => "Other Devices"
        };
    }

    /// <summary>
    /// Each count walks the whole list, so the list is enumerated three times. An empty list gives
    /// zero for all three counts.
    /// </summary>
    public static DriverInventoryResult Summarize(IReadOnlyList<DriverDeviceInfo> devices, DateTimeOffset now)
    {
        return new DriverInventoryResult
        {
            Devices = devices,
            HealthyCount = devices.Count(d => d.Health == DriverHealthStatus.Healthy),
            AttentionCount = devices.Count(d => d.Health == DriverHealthStatus.Attention),
            UnknownCount = devices.Count(d => d.Health == DriverHealthStatus.Unknown),
            CapturedAt = now
        };
    }
}
