/*
 * Runs the performance screens against synthetic Windows host data. HostData builds one
 * JSON-serializable object holding root\cimv2 WMI rows and performance-counter samples, and each
 * TestHost writes it to host.json for its services to read. The base shape, with CPU at 95 and GPU
 * at 10, drives the workload, bottleneck and history tests. Extra WMI classes describe a laptop or
 * a discrete adapter for the tuning and GPU tests. The history test rewrites host.json between two
 * runs so the second run sees CPU at 40 and the comparison has two runs to diff.
 */
using System.Text.Json;
using CalleRio.App.ViewModels;
using CalleRio.Core.Models;

namespace CalleRio.Tests.Jobs;

public class PerformanceJobsTests
{
    /// <summary>
    /// Counter instance for the 3D engine. The GPU Adapter Memory instance below is this string's
    /// luid and phys prefix, so both counters describe the same adapter.
    /// </summary>
    private const string Engine3D = "pid_1200_luid_0x00000000_0x0000D1A2_phys_0_eng_0_engtype_3D";
    /// <summary>
    /// 3 × 1024³ = 3,221,225,472 bytes, reported as dedicated VRAM in use and compared exactly in
    /// the GPU test.
    /// </summary>
    private const long VramUsedBytes = 3L * 1024 * 1024 * 1024;

    /// <summary>
    /// 16 GiB of memory with half free, CPU and 3D-engine samples (the first of each is the
    /// discarded prime), 3 GiB of dedicated VRAM in use, plus any extra root\cimv2 classes.
    /// </summary>
    private static object HostData(double cpu, double gpu, Dictionary<string, object[]>? cimv2 = null)
    {
        // 8,388,608 free of 16,777,216 total is exactly half. That is why the workload test
        // expects MemoryAvailable 50 and the bottleneck test expects the "50% of installed
        // capacity" evidence.
        var classes = new Dictionary<string, object[]>
        {
            ["Win32_OperatingSystem"] = [new { TotalVisibleMemorySize = 16777216, FreePhysicalMemory = 8388608 }],
        };
        // Extra classes are copied in after the default row, so a caller passing
        // Win32_OperatingSystem replaces the default memory figures.
        foreach (var (name, rows) in cimv2 ?? [])
        {
            classes[name] = rows;
        }

        // CPU and GPU each get two samples, 0 then the given value. With the first sample
        // discarded, the observed average equals that value: cpu 95 gives a CPU average of 95.
        return new
        {
            wmi = new Dictionary<string, object> { ["root\\cimv2"] = classes },
            counters = new Dictionary<string, object>
            {
                ["Processor Information"] = Counter("% Processor Utility", "_Total", 0, cpu),
                ["GPU Engine"] = Counter("Utilization Percentage", Engine3D, 0, gpu),
                ["GPU Adapter Memory"] = Counter("Dedicated Usage", "luid_0x00000000_0x0000D1A2_phys_0", VramUsedBytes),
            },
        };
    }

    /// <summary>
    /// Nests one counter's samples under its counter name and instance name, the shape each counter
    /// set holds in the counters dictionary.
    /// </summary>
    private static Dictionary<string, Dictionary<string, double[]>> Counter(string counter, string instance, params double[] samples) =>
        new() { [counter] = new() { [instance] = samples } };

    /// <summary>
    /// A video controller row in which only the adapter name varies. The tuning and GPU tests use
    /// that name to present integrated or vendor hardware.
    /// </summary>
    private static object VideoController(string name) =>
        new { Name = name, Status = "OK", CurrentHorizontalResolution = 1920, DriverVersion = "32.0.15.6094", DriverDate = "20240801000000.000000-000" };

    [Fact]
    public async Task Workload_analysis_observes_the_sampled_cpu_gpu_and_memory_and_reports_a_cpu_limited_shape()
    {
        using var host = new TestHost(HostData(cpu: 95, gpu: 10));
        var vm = host.Get<WorkloadAnalysisViewModel>();
        vm.SelectedDurationSeconds = 1;

        await vm.RunCommand.ExecuteAsync(null);

        var session = vm.Session!;
        Assert.Equal(WorkloadObservationState.Completed, session.State);
        Assert.Equal(95, session.CpuUtilization!.Value);
        Assert.Equal(10, session.GpuUtilization!.Value);
        Assert.Equal(50, session.MemoryAvailable!.Value);
        Assert.Contains(session.Findings, f => f.Description == "Possible CPU-limited workload." && f.Evidence.StartsWith("CPU average: 95%. GPU average: 10%."));
        Assert.Contains(session.Findings, f => f.Description == "Memory pressure was normal during the observation window.");
    }

    // Bottleneck Analysis cancels through the same view-model and service shape, so this one test covers both.
    [Fact]
    public async Task Workload_analysis_cancelled_mid_run_ends_cancelled_without_findings()
    {
        using var host = new TestHost(HostData(cpu: 95, gpu: 10));
        var vm = host.Get<WorkloadAnalysisViewModel>();

        // The run is started without being awaited, so the test can see that Run is disabled while
        // it is in progress and can cancel it mid-run.
        var run = vm.RunCommand.ExecuteAsync(null);
        Assert.False(vm.RunCommand.CanExecute(null));
        vm.CancelCommand.Execute(null);
        // Awaiting after the cancel lets the run finish its cancellation handling before the state
        // and the command availability are asserted.
        await run;

        Assert.Equal(WorkloadObservationState.Cancelled, vm.Session!.State);
        Assert.Empty(vm.Session.Findings);
        Assert.True(vm.RunCommand.CanExecute(null));
        Assert.False(vm.CancelCommand.CanExecute(null));
    }

    [Fact]
    public async Task Bottleneck_analysis_with_busy_cpu_and_idle_gpu_reports_possible_cpu_limited()
    {
        using var host = new TestHost(HostData(cpu: 95, gpu: 10));
        var vm = host.Get<BottleneckAnalysisViewModel>();
        vm.SelectedDurationSeconds = 1;

        await vm.RunCommand.ExecuteAsync(null);

        var result = vm.Session!.Result!;
        Assert.Equal(BottleneckType.PossibleCpuLimited, result.PrimaryLimitation);
        Assert.Equal(BottleneckOverallState.PossibleLimitation, result.OverallState);
        Assert.Contains(result.Findings, f => f.FindingId == "bottleneck-cpu-gpu" && f.Description == "Possible CPU-limited workload.");
        Assert.Contains(result.Findings, f => f.FindingId == "bottleneck-memory" && f.Evidence == "Available memory was 50% of installed capacity.");
    }

    [Fact]
    public async Task Advanced_performance_keeps_history_and_compares_the_second_run_with_the_first()
    {
        using var host = new TestHost(HostData(cpu: 95, gpu: 10));
        var vm = host.Get<PerformanceIntelligenceViewModel>();
        vm.SelectedDurationSeconds = 1;

        await vm.RunCommand.ExecuteAsync(null);
        Assert.Equal(PerformanceLimitation.PossibleCpuPressure, vm.Session!.Result!.PrimaryLimitation);
        Assert.Single(vm.History);
        // With only one run in history there is nothing to compare against, so Comparison stays
        // null.
        Assert.Null(vm.Comparison);

        // Rewriting host.json changes what the next run samples without rebuilding the host. The
        // second run then reads CPU 40, drops to no limitation, and is compared with the first.
        File.WriteAllText(Path.Combine(host.DataFolder, "host.json"), JsonSerializer.Serialize(HostData(cpu: 40, gpu: 10)));
        await vm.RunCommand.ExecuteAsync(null);

        Assert.Equal(PerformanceLimitation.None, vm.Session!.Result!.PrimaryLimitation);
        Assert.Equal(2, vm.History.Count);
        Assert.Contains("CPU average decreased from 95% to 40%.", vm.Comparison!.Differences);
        Assert.Contains("Interpretation changed from PossibleCpuPressure to None.", vm.Comparison.Differences);
    }

    [Fact]
    public async Task Advanced_tuning_on_a_laptop_with_integrated_graphics_rules_out_gpu_tuning()
    {
        // The Win32_Battery row makes the profile a laptop, and the controller row names an
        // integrated adapter.
        using var host = new TestHost(HostData(cpu: 20, gpu: 10, new()
        {
            ["Win32_Battery"] = [new { DeviceID = "BAT0" }],
            ["Win32_VideoController"] = [VideoController("Intel(R) UHD Graphics 620")],
        }));
        var vm = host.Get<TuningViewModel>();

        await vm.CheckTuningCapabilityCommand.ExecuteAsync(null);

        Assert.Equal(SystemFormFactor.Laptop, vm.Result!.Profile.FormFactor);
        // Exactly five GPU capabilities are expected, and each must be unavailable and not
        // recommended on this hardware.
        Assert.Equal(5, vm.GpuCapabilities.Count());
        Assert.All(vm.GpuCapabilities, c =>
        {
            Assert.Equal(TuningCapabilityStatus.Unavailable, c.Status);
            Assert.Equal(TuningRiskLevel.NotRecommended, c.RiskLevel);
        });
        Assert.Contains("Advanced hardware tuning is not recommended on this laptop unless a reliable vendor-supported tool confirms otherwise.", vm.Result.Recommendations);
    }

    [Fact]
    public async Task Gpu_intelligence_for_nvidia_without_its_library_falls_back_to_windows_telemetry()
    {
        // GPU utilization 42 comes from the GPU Engine counter. The PnP rows pair a display
        // adapter with error code 43 and a monitor with code 0, matched to the driver rows by
        // DeviceID.
        using var host = new TestHost(HostData(cpu: 20, gpu: 42, new()
        {
            ["Win32_VideoController"] = [VideoController("NVIDIA GeForce RTX 4070")],
            ["Win32_PnPSignedDriver"] =
            [
                new { DeviceName = "NVIDIA GeForce RTX 4070", Manufacturer = "NVIDIA", DriverProviderName = "NVIDIA", DriverVersion = "32.0.15.6094", DriverDate = "20240801000000.000000-000", DeviceClass = "DISPLAY", HardWareID = "PCI\\VEN_10DE&DEV_2786", IsSigned = true, DeviceID = "PCI\\VEN_10DE&DEV_2786\\4&1" },
                new { DeviceName = "Generic PnP Monitor", Manufacturer = "(Standard monitor types)", DriverProviderName = "Microsoft", DriverVersion = "10.0.22621.1", DriverDate = "20060621000000.000000-000", DeviceClass = "MONITOR", HardWareID = "MONITOR\\GSM5B7F", IsSigned = true, DeviceID = "DISPLAY\\GSM5B7F\\5&1" },
            ],
            ["Win32_PnPEntity"] =
            [
                new { DeviceID = "PCI\\VEN_10DE&DEV_2786\\4&1", ConfigManagerErrorCode = 43 },
                new { DeviceID = "DISPLAY\\GSM5B7F\\5&1", ConfigManagerErrorCode = 0 },
            ],
        }));
        // Driver status is checked before GPU intelligence runs. The GPU result's driver health is
        // then asserted against these rows.
        await host.Get<DriversViewModel>().CheckDriverStatusCommand.ExecuteAsync(null);
        var vm = host.Get<GpuIntelligenceViewModel>();

        await vm.CheckGpuIntelligenceCommand.ExecuteAsync(null);

        var result = vm.Result!;
        Assert.Equal(GpuVendor.Nvidia, result.Vendor.Vendor);
        Assert.Equal(42, result.Telemetry.GpuUtilizationPercent.Value);
        Assert.Equal("Windows GPU Engine performance counters", result.Telemetry.GpuUtilizationPercent.Source);
        Assert.Equal(VramUsedBytes, result.Telemetry.VramUsedBytes.Value);
        Assert.Equal(TelemetryAvailability.Unavailable, result.Telemetry.TemperatureCelsius.Availability);
        // With no vendor compute library present, CUDA reports unavailable and utilization comes
        // from the Windows counters named in Source. Temperature has no source at all.
        Assert.False(result.Cuda!.Available);
        Assert.False(result.ComputeReadiness.CudaAvailable);
        Assert.Equal(new Uri("https://www.nvidia.com/Download/index.aspx"), result.OfficialSoftwareSource!.SupportUrl);
        // The graphics driver's own health (code 43), not the monitor's.
        Assert.Equal(DriverHealthStatus.Attention, result.ComputeReadiness.DriverHealth);
    }
}
