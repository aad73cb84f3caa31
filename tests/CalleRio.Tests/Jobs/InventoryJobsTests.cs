/*
 * Tests the driver and BIOS pages against a TestHost fed only the WMI classes each page reads,
 * with no counter data. Each page first runs a local read and only then enables a second command
 * that attaches official support sources. The tests therefore check that the second command is
 * disabled before the read and enabled after it. Driver rows and Win32_PnPEntity rows share device
 * ids, and the entity's error code decides each device's health. The BIOS result combines
 * firmware, board, system and TPM classes.
 */
using CalleRio.App.ViewModels;
using CalleRio.Core.Models;

namespace CalleRio.Tests.Jobs;

public class InventoryJobsTests
{
    /// <summary>
    /// Wraps the given WMI namespaces with an empty counter set, so only WMI readers receive data.
    /// </summary>
    private static object HostData(Dictionary<string, object> namespaces) => new { wmi = namespaces, counters = new { } };

    /// <summary>
    /// Every driver shares the same version, date and signed flag, so only name, vendor, class and
    /// id tell devices apart. The id fills both HardWareID and DeviceID.
    /// </summary>
    private static object Driver(string name, string manufacturer, string deviceClass, string deviceId) => new
    {
        DeviceName = name,
        Manufacturer = manufacturer,
        DriverProviderName = manufacturer,
        DriverVersion = "1.0.0.1",
        DriverDate = "20240115000000.000000-000",
        DeviceClass = deviceClass,
        HardWareID = deviceId,
        IsSigned = true,
        DeviceID = deviceId,
    };

    [Fact]
    public async Task Drivers_status_groups_devices_with_health_then_sources_add_the_official_page()
    {
        using var host = new TestHost(HostData(new()
        {
            ["root\\cimv2"] = new Dictionary<string, object[]>
            {
                ["Win32_PnPSignedDriver"] =
                [
                    Driver("NVIDIA GeForce RTX 4070", "NVIDIA", "DISPLAY", "PCI\\VEN_10DE&DEV_2786\\1"),
                    Driver("Realtek PCIe GbE Family Controller", "Realtek", "NET", "PCI\\VEN_10EC&DEV_8168\\1"),
                ],
                ["Win32_PnPEntity"] =
                [
                    new { DeviceID = "PCI\\VEN_10DE&DEV_2786\\1", ConfigManagerErrorCode = 0 },
                    new { DeviceID = "PCI\\VEN_10EC&DEV_8168\\1", ConfigManagerErrorCode = 28 },
                ],
            },
        }));
        var vm = host.Get<DriversViewModel>();
        // Sources cannot be checked until a status check has produced an inventory.
        Assert.False(vm.CheckOfficialSourcesCommand.CanExecute(null));

        await vm.CheckDriverStatusCommand.ExecuteAsync(null);

        // Devices are grouped by class into named categories, here graphics before network.
        Assert.Equal(new[] { "Graphics", "Network" }, vm.Categories.Select(c => c.Name));
        var gpu = Assert.Single(vm.Categories[0].Devices);
        var nic = Assert.Single(vm.Categories[1].Devices);
        Assert.Equal(DriverHealthStatus.Healthy, gpu.Health);
        Assert.Equal(DriverHealthStatus.Attention, nic.Health);
        // The network device's entity row carries error code 28, which the rules report as
        // Attention with the single reason shown, while error code 0 stays Healthy.
        Assert.Equal("Driver missing", Assert.Single(nic.HealthReasons));
        Assert.Equal((1, 1), (vm.Inventory!.HealthyCount, vm.Inventory.AttentionCount));

        Assert.True(vm.CheckOfficialSourcesCommand.CanExecute(null));
        // The source check marks every device as having an official source and attaches each
        // vendor's support page.
        vm.CheckOfficialSourcesCommand.Execute(null);

        Assert.True(vm.SourcesChecked);
        Assert.All(vm.Inventory.Devices, d => Assert.Equal(SourceVerificationState.OfficialSourceAvailable, d.SourceVerification));
        Assert.Equal(new Uri("https://www.nvidia.com/Download/index.aspx"), vm.Categories[0].Devices[0].OfficialSource!.SupportUrl);
        Assert.Equal(new Uri("https://www.realtek.com/en/downloads"), vm.Categories[1].Devices[0].OfficialSource!.SupportUrl);
    }

    [Fact]
    public async Task Bios_check_reads_firmware_and_board_then_source_check_finds_the_official_page()
    {
        using var host = new TestHost(HostData(new()
        {
            ["root\\cimv2"] = new Dictionary<string, object[]>
            {
                ["Win32_BaseBoard"] = [new { Manufacturer = "ASUSTeK COMPUTER INC.", Product = "ROG STRIX B550-F GAMING" }],
                ["Win32_BIOS"] = [new { Manufacturer = "American Megatrends Inc.", SMBIOSBIOSVersion = "3607", ReleaseDate = "20231114000000.000000+000" }],
                ["Win32_ComputerSystem"] = [new { Manufacturer = "ASUS", Model = "System Product Name" }],
            },
            ["root\\cimv2\\Security\\MicrosoftTpm"] = new Dictionary<string, object[]>
            {
                ["Win32_Tpm"] = [new { IsEnabled_InitialValue = true, SpecVersion = "2.0, 0, 1.59" }],
            },
        }));
        var vm = host.Get<BiosViewModel>();
        // Support cannot be checked until the BIOS information has been read.
        Assert.False(vm.CheckOfficialSupportCommand.CanExecute(null));

        await vm.CheckBiosInformationCommand.ExecuteAsync(null);

        var result = vm.Result!;
        Assert.Equal("3607", result.Snapshot.BiosVersionRaw);
        // The version stays the raw SMBIOS string, while the release date is parsed from the
        // leading digits of the WMI datetime text.
        Assert.Equal(new DateTime(2023, 11, 14), result.Snapshot.BiosReleaseDate);
        Assert.Equal("ROG STRIX B550-F GAMING", result.Snapshot.BaseboardModel);
        Assert.Equal((TpmPresence.Present, true), (result.Snapshot.TpmPresence, result.Snapshot.TpmEnabled));
        // No chassis data is supplied, yet the form factor reads Desktop. The system manufacturer
        // is Confirmed and the board model counts as matched.
        Assert.Equal(SystemFormFactor.Desktop, result.Snapshot.FormFactor);
        Assert.Equal(("ASUS", ConfidenceLevel.Confirmed), (result.Manufacturer.Manufacturer, result.Manufacturer.Confidence));
        Assert.True(result.ModelMatched);
        Assert.Equal(BiosHealthStatus.Good, result.Health);
        Assert.Equal(BiosUpdateVerificationState.CurrentBiosKnown, result.UpdateState);

        Assert.True(vm.CheckOfficialSupportCommand.CanExecute(null));
        // The support check moves UpdateState from CurrentBiosKnown to OfficialSourceAvailable and
        // records the vendor support page.
        vm.CheckOfficialSupportCommand.Execute(null);

        Assert.Equal(SourceVerificationState.OfficialSourceAvailable, vm.Result!.SourceVerification);
        Assert.Equal(new Uri("https://www.asus.com/support/"), vm.Result.OfficialSource.SupportUrl);
        Assert.Equal(BiosUpdateVerificationState.OfficialSourceAvailable, vm.Result.UpdateState);
    }
}
