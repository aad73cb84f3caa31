/*
 * Checks how a driver device record gets its health status and reasons, how a batch of devices is
 * counted by status, and how a Windows device class plus a device name map to a device class and a
 * dashboard group. Health depends on the error code first and on version and date data second.
 */
using CalleRio.Core.Models;
using CalleRio.Core.Rules;

namespace CalleRio.Tests.Core;

public class DriverInventoryRulesTests
{
    /// <summary>
    /// Every field except the error code, version and date is fixed. The defaults supply both a
    /// version and a date, so health depends only on the code unless a case removes them.
    /// </summary>
    private static DriverDeviceInfo Device(uint? errorCode, string? version = "31.0.15.5222", string? date = "2024-03-15") =>
        DriverInventoryRules.BuildDeviceInfo("Device", "Contoso", "Contoso", version, date, "Display", null, true, errorCode);

    [Fact]
    public void Health_comes_from_the_error_code_before_missing_version_data()
    {
        // Codes 22, 48 and 43 each produce exactly one reason: disabled, missing and error.
        Assert.Equal((DriverHealthStatus.Attention, "Device disabled"), (Device(22).Health, Device(22).HealthReasons.Single()));
        Assert.Equal("Driver missing", Device(48).HealthReasons.Single());
        Assert.Equal("Driver error", Device(43).HealthReasons.Single());

        // Code 10 with no version or date is still Attention and marks a Windows-reported problem,
        // so the error code outranks missing data.
        var failingWithoutVersion = Device(10, version: null, date: null);
        Assert.Equal((DriverHealthStatus.Attention, true), (failingWithoutVersion.Health, failingWithoutVersion.HasWindowsReportedProblem));
        // Code 0 with a blank version and no date gives Unknown. A null code with no version but
        // the default date gives Healthy.
        Assert.Equal(DriverHealthStatus.Unknown, Device(0, version: " ", date: null).Health);
        Assert.Equal(DriverHealthStatus.Healthy, Device(null, version: null).Health);

        // One device lands in each bucket: code 22 is Attention, code 0 with the defaults is
        // Healthy, and a null code with no version or date is Unknown.
        var summary = DriverInventoryRules.Summarize([Device(22), Device(0), Device(null, null, null)], DateTimeOffset.Now);
        Assert.Equal((1, 1, 1), (summary.HealthyCount, summary.AttentionCount, summary.UnknownCount));
    }

    [Fact]
    public void Device_class_comes_from_the_windows_class_and_name_and_sets_the_dashboard_group()
    {
        // Chains classification into grouping, so these cases check the combined mapping.
        string Group(string? wmiClass, string name) => DriverInventoryRules.GroupForDashboard(DriverInventoryRules.ClassifyDeviceClass(wmiClass, name));

        // Class names match regardless of case and surrounding spaces ("NET", " display "). The
        // Net class is split into WiFi or Network by the device name.
        Assert.Equal(DriverDeviceClass.WiFi, DriverInventoryRules.ClassifyDeviceClass("Net", "Intel(R) Wi-Fi 6 AX201 160MHz"));
        Assert.Equal(DriverDeviceClass.Network, DriverInventoryRules.ClassifyDeviceClass("NET", "Realtek PCIe GbE Family Controller"));
        Assert.Equal(DriverDeviceClass.Chipset, DriverInventoryRules.ClassifyDeviceClass("System", "Intel(R) 600 Series Chipset Family LPC"));
        Assert.Equal(DriverDeviceClass.Graphics, DriverInventoryRules.ClassifyDeviceClass(" display ", "NVIDIA GeForce RTX 4060"));

        // Wi-Fi and wired adapters share the Network group. The System class becomes Chipset only
        // when the name says so; a root port stays in Other Devices. SCSIAdapter and HDC both map
        // to Storage, and MEDIA maps to Audio.
        Assert.Equal("Network", Group("Net", "Intel(R) Wireless-AC 9560"));
        Assert.Equal("Chipset", Group("System", "AMD Chipset Device"));
        Assert.Equal("Other Devices", Group("System", "PCI Express Root Port"));
        Assert.Equal("Storage", Group("SCSIAdapter", "Standard NVM Express Controller"));
        Assert.Equal("Storage", Group("HDC", "Standard SATA AHCI Controller"));
        Assert.Equal("Audio", Group("MEDIA", "Realtek High Definition Audio"));
        // Monitors and a null class fall through to Other Devices.
        Assert.Equal("Other Devices", Group("Monitor", "Generic PnP Monitor"));
        Assert.Equal("Other Devices", Group(null, "Unknown device"));
    }
}
