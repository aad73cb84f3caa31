/*
 * Runs the diagnostic pages against a TestHost loaded with fake WMI classes and performance
 * counter samples, so every reader sees the hardware described in HostData. A Check My PC run
 * reaches the dashboard, gaming center and gaming readiness through the shared
 * IDiagnosticRunCache. Running one category page also fills the other category pages reached
 * through the shell's navigation items. Deep diagnosis samples processor utilization over time,
 * which lets a test cancel it mid-run. Page switches are checked by comparing
 * ShellViewModel.CurrentViewModel by reference.
 */
using System.Net.NetworkInformation;
using CalleRio.App.ViewModels;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;
using CalleRio.Services.Local;

namespace CalleRio.Tests.Jobs;

public class DiagnosisJobsTests
{
    [Fact]
    public async Task Dashboard_greets_the_customer_shows_snapshot_and_last_run_and_its_buttons_switch_the_page()
    {
        using var host = new TestHost(HostData());
        var dashboard = host.Get<DashboardViewModel>();
        // Before any customer exists, the greeting falls back to a generic word.
        Assert.Equal("there", dashboard.WelcomeName);
        var changed = new List<string?>();
        dashboard.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

        // Offline registration supplies the customer. Only the first word of the name is greeted,
        // and a PropertyChanged for WelcomeName must be raised.
        await host.Get<IActivationService>().RegisterOfflineAsync(new CustomerProfile { Name = "Ann Lee" });
        var check = host.Get<CheckMyPcViewModel>();
        await check.RunCommand.ExecuteAsync(null);
        // The dashboard snapshot loads asynchronously, so the test polls for it instead of
        // asserting at once.
        await TestHost.WaitUntil(() => dashboard.Snapshot is not null);

        Assert.Equal("Ann", dashboard.WelcomeName);
        Assert.Contains(nameof(dashboard.WelcomeName), changed);
        Assert.Equal("This PC", dashboard.Device?.ComputerName);
        Assert.Equal("Contoso Z9 7950", dashboard.Snapshot?.Processor.Value);
        // LastRun is the very object produced by Check My PC.
        Assert.Same(check.Result, dashboard.LastRun);

        var shell = host.Get<ShellViewModel>();
        dashboard.GoToCheckMyPcCommand.Execute(null);
        Assert.Same(check, shell.CurrentViewModel);
        // The quick-check command takes a navigation key as its parameter and switches to that
        // page.
        dashboard.GoToQuickCheckCommand.Execute("MemoryHealth");
        Assert.Same(Page(shell, "MemoryHealth"), shell.CurrentViewModel);
    }

    [Fact]
    public async Task My_pc_lists_each_component_from_the_host_and_a_failing_reader_leaves_its_line_unknown()
    {
        using var host = new TestHost(HostData());
        var myPc = host.Get<MyPcViewModel>();

        // My PC loads its snapshot by itself after construction; no command is run.
        await TestHost.WaitUntil(() => myPc.Snapshot is not null);

        var snapshot = Assert.IsType<DeviceSnapshot>(myPc.Snapshot);
        // Each row pairs a value with a detail line built from several WMI properties. For
        // example, Capacity 8589934592 bytes gives 8 GB, one row gives 1 module, and AdapterRAM
        // 2147483648 gives 2 GB VRAM.
        Assert.Equal(("Contoso Z9 7950", "8 cores / 16 threads · 3.60 GHz base · x64"), (snapshot.Processor.Value, snapshot.Processor.Detail));
        Assert.Equal(("8 GB", "1 module · 3200 MT/s · Fabrikam"), (snapshot.Memory.Value, snapshot.Memory.Detail));
        Assert.Equal(("Contoso Graphics 4060", "2 GB VRAM · driver 31.0.15.5222 · (2024-03-15)"), (snapshot.Graphics.Value, snapshot.Graphics.Detail));
        // Disk size 1000000000000 and volume SizeRemaining 400000000000 give 1000 GB and 400 GB
        // free, so decimal gigabytes are used here. The OS caption loses its vendor prefix.
        Assert.Equal(("1000 GB SATA HDD", "Fabrikam HDD · 400 GB free"), (snapshot.Storage.Value, snapshot.Storage.Detail));
        Assert.Equal(("Fabrikam B550M", "BIOS: Fabrikam BIOS 2803 (2022-04-27)"), (snapshot.Motherboard.Value, snapshot.Motherboard.Detail));
        Assert.Equal(("Windows 11 Pro", "10.0.22631, Build 22631, 64-bit"), (snapshot.OperatingSystem.Value, snapshot.OperatingSystem.Detail));
        // The network value is this machine's own Ethernet adapter description, because HostData
        // names its adapter after it.
        Assert.Equal(EthernetAdapterName(), snapshot.Network?.Value);
        // The monitor row lacks ManufacturerName, so its reader throws.
        Assert.Equal(("Monitor", "Unable to determine"), (snapshot.Monitor.Label, snapshot.Monitor.Value));
    }

    [Fact]
    public async Task Check_my_pc_runs_every_module_caches_the_result_and_uploads_it_as_a_quick_check()
    {
        using var host = new TestHost(HostData());
        // A random backend device id, saved with an activated state and a token, fixes the upload
        // path checked below.
        var backendDeviceId = Guid.NewGuid();
        host.Get<LocalStateStore>().Save(new PersistedAppState
        {
            IsActivated = true,
            AccessToken = "token",
            Device = new DeviceIdentity { DeviceId = "device", ComputerName = "PC", BackendDeviceId = backendDeviceId.ToString() },
        });
        var check = host.Get<CheckMyPcViewModel>();

        await check.RunCommand.ExecuteAsync(null);

        var result = Assert.IsType<DiagnosticRunResult>(check.Result);
        // Categories come back in this fixed order.
        Assert.Equal(
            [DiagnosticCategory.Processor, DiagnosticCategory.Memory, DiagnosticCategory.Graphics, DiagnosticCategory.Display,
             DiagnosticCategory.Storage, DiagnosticCategory.Network, DiagnosticCategory.Drivers, DiagnosticCategory.Windows],
            result.Categories.Select(c => c.Category));
        // Processor findings quote MaxClockSpeed and CurrentClockSpeed directly in MHz.
        Assert.Contains(result.Categories[0].Findings, f => f.Description == "Reported base clock: 3600 MHz. Reported current clock: 2800 MHz.");
        Assert.Equal(HealthStatus.Attention, result.Categories.Single(c => c.Category == DiagnosticCategory.Storage).Status);
        // With storage among the categories in Attention, the overall status is Attention as well.
        Assert.Equal(HealthStatus.Attention, result.OverallStatus);
        // The run is cached by reference for the other pages to read.
        Assert.Same(result, host.Get<IDiagnosticRunCache>().Last);

        var path = $"/api/v1/devices/{backendDeviceId}/diagnostics";
        // The upload happens in the background. Requests is read under a lock because the upload
        // may add to it at the same time.
        await TestHost.WaitUntil(() => { lock (host.Requests) { return host.Requests.Any(r => r.Path == path); } });
        var upload = Assert.Single(host.Requests, r => r.Path == path);
        // The uploaded body identifies the run as a QuickCheck.
        Assert.Contains("\"QuickCheck\"", upload.Body);
    }

    [Fact]
    public async Task Memory_network_and_storage_pages_each_show_their_own_category_from_the_host()
    {
        using var host = new TestHost(HostData());
        var shell = host.Get<ShellViewModel>();
        var memory = Page(shell, "MemoryHealth");
        var network = Page(shell, "NetworkDoctor");
        var storage = Page(shell, "StorageHealth");

        // Only the memory page is run, yet the network and storage pages have results afterwards.
        await memory.RunCommand.ExecuteAsync(null);

        Assert.Equal(HealthStatus.Attention, memory.CategoryResult?.Status);
        Assert.Contains(memory.CategoryResult!.Findings, f => f.Description == "8 GB of memory is installed across 1 module(s).");
        // FreePhysicalMemory 524288 KB is 0.5 GB and TotalVisibleMemorySize 8388608 KB is 8 GB,
        // and that little free memory is rated Attention.
        Assert.Contains(memory.CategoryResult.Findings, f => f.Evidence == "Installed: 8 GB. Available: 0.5 GB." && f.Severity == FindingSeverity.Attention);
        Assert.Equal(HealthStatus.Attention, network.CategoryResult?.Status);
        // A link Speed of 100000000 bits per second is reported as 100 Mbps and rated Attention.
        Assert.Contains(network.CategoryResult!.Findings, f => f.Description == "The Ethernet adapter is currently connected at 100 Mbps.");
        Assert.Equal(HealthStatus.Attention, storage.CategoryResult?.Status);
        Assert.Contains(storage.CategoryResult!.Findings, f => f.Description == "The drive is reporting a health warning.");
        // 400000000000 free of 1000000000000 bytes gives 400 GB and 40%.
        Assert.Contains(storage.CategoryResult.Findings, f => f.Evidence == "400 GB free (40% of capacity).");
    }

    [Fact]
    public async Task Deep_diagnosis_completes_a_session_with_the_sampled_processor_load()
    {
        using var host = new TestHost(HostData());
        var deep = host.Get<DeepDiagnosisViewModel>();

        await deep.RunCommand.ExecuteAsync(null);

        var session = Assert.IsType<DeepDiagnosisSession>(deep.Session);
        Assert.Equal(DiagnosisSessionState.Completed, session.State);
        var processor = session.Result!.Categories.Single(c => c.Category == DiagnosticCategory.Processor);
        // 45% is the mean of 30, 40, 50 and 60, so the leading 0 sample does not enter the
        // average.
        Assert.Contains(processor.Findings, f => f.Description == "Average CPU utilization during the diagnostic window was 45%.");
        // A completed deep session's result replaces the cached run, just as a quick check does.
        Assert.Same(session.Result, host.Get<IDiagnosticRunCache>().Last);
    }

    [Fact]
    public async Task Deep_diagnosis_cancelled_mid_run_records_a_cancelled_session_and_caches_nothing()
    {
        using var host = new TestHost(HostData());
        var deep = host.Get<DeepDiagnosisViewModel>();

        // The command is started without awaiting, so the test can cancel it once the progress
        // text shows processor sampling.
        var run = deep.RunCommand.ExecuteAsync(null);
        await TestHost.WaitUntil(() => deep.ProgressDescription == "Sampling processor utilization…");
        deep.CancelCommand.Execute(null);
        await run;

        // Cancelling leaves a Cancelled session with no result, an empty cache and IsRunning
        // cleared.
        Assert.Equal(DiagnosisSessionState.Cancelled, deep.Session?.State);
        Assert.Null(deep.Session!.Result);
        Assert.Null(host.Get<IDiagnosticRunCache>().Last);
        Assert.False(deep.IsRunning);
    }

    [Fact]
    public async Task Gaming_center_sums_up_the_last_check_and_its_buttons_switch_the_page()
    {
        using var host = new TestHost(HostData());
        var gaming = host.Get<GamingCenterViewModel>();
        // Before any run there is no storage status and the summary prompts for a check.
        Assert.Null(gaming.StorageStatus);
        Assert.Equal("Run Check My PC or Gaming Readiness to see your current gaming condition.", gaming.CurrentConditionSummary);

        // The gaming center updates from the run cached by Check My PC without running anything
        // itself.
        await host.Get<CheckMyPcViewModel>().RunCommand.ExecuteAsync(null);

        Assert.Equal(HealthStatus.Attention, gaming.StorageStatus);
        Assert.Equal("The drive is reporting a health warning.", gaming.StorageTopFinding?.Description);
        Assert.Equal("Memory usage is currently high.", gaming.MemoryTopFinding?.Description);
        Assert.Contains("Back up important data and monitor this drive's health going forward.", gaming.DiagnosticRecommendations);
        Assert.Equal("3 gaming-relevant areas need attention.", gaming.CurrentConditionSummary);

        var shell = host.Get<ShellViewModel>();
        gaming.GoToCategoryCommand.Execute("StorageHealth");
        Assert.Same(Page(shell, "StorageHealth"), shell.CurrentViewModel);
    }

    [Fact]
    public async Task Gaming_readiness_reports_attention_with_the_reasons_from_the_last_check()
    {
        using var host = new TestHost(HostData());
        var readiness = host.Get<GamingReadinessViewModel>();
        await host.Get<CheckMyPcViewModel>().RunCommand.ExecuteAsync(null);

        // Readiness reads the cached check, so the slow network link appears among its reasons and
        // storage keeps its Attention status.
        await readiness.EvaluateCommand.ExecuteAsync(null);

        var result = Assert.IsType<GamingReadinessResult>(readiness.Result);
        Assert.Equal(GamingReadinessState.Attention, result.OverallState);
        Assert.Contains("The Ethernet adapter is currently connected at 100 Mbps.", result.Reasons);
        Assert.Equal(HealthStatus.Attention, result.HardwareProfile.StorageStatus);
    }

    /// <summary>
    /// Category pages are DiagnosticCategoryViewModel instances reached through the shell's
    /// navigation items; the cast throws if a key maps to another type.
    /// </summary>
    private static DiagnosticCategoryViewModel Page(ShellViewModel shell, string key)
        => (DiagnosticCategoryViewModel)shell.NavItems.Single(n => n.Key == key).Target;

    /// <summary>
    /// The network reader tells wired from Wi-Fi by matching the adapter name against this
    /// machine's own interfaces, so the adapter is named after one of them.
    /// </summary>
    private static string EthernetAdapterName()
        => NetworkInterface.GetAllNetworkInterfaces().First(i => i.NetworkInterfaceType == NetworkInterfaceType.Ethernet).Description;

    /// <summary>
    /// One 8 GB module with 0.5 GB free, a SATA HDD reporting Warning health, one Ethernet adapter
    /// linked at 100 Mb/s, a monitor row without ManufacturerName and a CPU load of 30–60 %.
    /// </summary>
    private static Dictionary<string, object> HostData() => new()
    {
        ["wmi"] = new Dictionary<string, object>
        {
            [@"root\cimv2"] = new Dictionary<string, object>
            {
                ["Win32_Processor"] = new[] { new { Name = "Contoso Z9 7950", Manufacturer = "Contoso", NumberOfCores = 8, NumberOfLogicalProcessors = 16, MaxClockSpeed = 3600, CurrentClockSpeed = 2800, Architecture = 9, Status = "OK", LoadPercentage = 12 } },
                ["Win32_PhysicalMemory"] = new[] { new { Capacity = 8589934592L, Speed = 3200, ConfiguredClockSpeed = 3200, Manufacturer = "Fabrikam", PartNumber = "FB8G", DeviceLocator = "DIMM A1" } },
                ["Win32_OperatingSystem"] = new[] { new { Caption = "Microsoft Windows 11 Pro", Version = "10.0.22631", BuildNumber = "22631", OSArchitecture = "64-bit", TotalVisibleMemorySize = 8388608, FreePhysicalMemory = 524288 } },
                ["Win32_VideoController"] = new[] { new { Name = "Contoso Graphics 4060", AdapterRAM = 2147483648L, DriverVersion = "31.0.15.5222", DriverDate = "20240315000000.000000-000", Status = "OK", CurrentHorizontalResolution = 1920 } },
                ["Win32_BaseBoard"] = new[] { new { Manufacturer = "Fabrikam", Product = "B550M" } },
                ["Win32_BIOS"] = new[] { new { Manufacturer = "Fabrikam BIOS", SMBIOSBIOSVersion = "2803", ReleaseDate = "20220427000000.000000+000" } },
                ["Win32_NetworkAdapter"] = new[] { new { Name = EthernetAdapterName(), AdapterTypeId = 0, PhysicalAdapter = true, NetEnabled = true, NetConnectionStatus = 2, Speed = 100000000L } },
            },
            [@"root\wmi"] = new Dictionary<string, object>
            {
                ["WmiMonitorID"] = new[] { new { UserFriendlyName = new[] { 80, 49 } } },
            },
            [@"root\Microsoft\Windows\Storage"] = new Dictionary<string, object>
            {
                ["MSFT_PhysicalDisk"] = new[] { new { DeviceId = "0", FriendlyName = "Fabrikam HDD", Manufacturer = "Fabrikam", BusType = 11, MediaType = 3, Size = 1000000000000L, HealthStatus = 1 } },
                ["MSFT_Partition"] = new[] { new { DiskNumber = 0, DriveLetter = "C" } },
                ["MSFT_Volume"] = new[] { new { DriveLetter = "C", Size = 1000000000000L, SizeRemaining = 400000000000L } },
            },
        },
        ["counters"] = new Dictionary<string, object>
        {
            ["Processor Information"] = new Dictionary<string, object>
            {
                ["% Processor Utility"] = new Dictionary<string, object> { ["_Total"] = new[] { 0, 30, 40, 50, 60 } },
            },
        },
    };
}
