/*
 * Loads NVML on demand and reads either telemetry or CUDA details for GPU index 0. Each public
 * read pairs TryInitAndGetHandle with TryShutdown in a finally block, so NVML is initialized and
 * shut down once per call rather than kept open between calls. Within a read, each NVML call is
 * checked on its own: a non-success status leaves just that field null, while an exception
 * discards the whole result and returns null. A missing nvml.dll or entry point surfaces as an
 * exception from the first P/Invoke, which is logged rather than propagated.
 */
using System.Runtime.InteropServices;
using CalleRio.Core.Abstractions;

namespace CalleRio.Services.Windows.Vendor;

/// <summary>
/// Reads NVIDIA-specific telemetry through NVML (<c>nvml.dll</c>, shipped with the
/// NVIDIA driver). All reads are defensive: if <c>nvml.dll</c> is missing, the
/// entry point is unavailable, or a call returns a non-success status, the value
/// stays unavailable instead of being guessed. Nothing here overclocks or writes
/// any GPU control.
/// </summary>
public sealed class NvmlReader
{
    private readonly IAppLogger _logger;

    public NvmlReader(IAppLogger logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Reads utilization, VRAM used/total, temperature, clocks, power use, the
    /// currently enforced power limit, and the current performance state for device
    /// 0 (primary NVIDIA GPU). Returns <see langword="null"/> if NVML cannot be
    /// initialized at all.
    /// </summary>
    public NvmlTelemetrySnapshot? TryReadTelemetry()
    {
        // Returns before the try block, so TryShutdown is not reached when initialization or the
        // handle lookup fails.
        if (!TryInitAndGetHandle(out var device))
        {
            return null;
        }

        try
        {
            double? utilizationPercent = null;
            if (NativeMethods.nvmlDeviceGetUtilizationRates(device, out var utilization) == NativeMethods.NvmlSuccess)
            {
                // Only the Gpu percentage is used; the Memory field of the same struct is ignored.
                utilizationPercent = utilization.Gpu;
            }

            ulong? vramUsed = null;
            ulong? vramTotal = null;
            // Used and total come from one call, so both are set together or both stay null.
            if (NativeMethods.nvmlDeviceGetMemoryInfo(device, out var memory) == NativeMethods.NvmlSuccess)
            {
                vramUsed = memory.Used;
                vramTotal = memory.Total;
            }

            double? temperatureCelsius = null;
            if (NativeMethods.nvmlDeviceGetTemperature(device, NativeMethods.TemperatureGpu, out var temperature) == NativeMethods.NvmlSuccess)
            {
                temperatureCelsius = temperature;
            }

            double? coreClockMHz = null;
            if (NativeMethods.nvmlDeviceGetClockInfo(device, NativeMethods.ClockGraphics, out var coreClock) == NativeMethods.NvmlSuccess)
            {
                coreClockMHz = coreClock;
            }

            double? memoryClockMHz = null;
            if (NativeMethods.nvmlDeviceGetClockInfo(device, NativeMethods.ClockMemory, out var memClock) == NativeMethods.NvmlSuccess)
            {
                memoryClockMHz = memClock;
            }

            double? powerUsageWatts = null;
            if (NativeMethods.nvmlDeviceGetPowerUsage(device, out var milliwatts) == NativeMethods.NvmlSuccess)
            {
                // NVML reports milliwatts; for example, 185000 becomes 185.0 W.
                powerUsageWatts = milliwatts / 1000.0;
            }

            double? powerLimitWatts = null;
            if (NativeMethods.nvmlDeviceGetEnforcedPowerLimit(device, out var limitMilliwatts) == NativeMethods.NvmlSuccess)
            {
                // Same milliwatt conversion; for example, 250000 becomes 250.0 W.
                powerLimitWatts = limitMilliwatts / 1000.0;
            }

            int? pState = null;
            if (NativeMethods.nvmlDeviceGetPerformanceState(device, out var performanceState) == NativeMethods.NvmlSuccess)
            {
                // Passed through as the raw integer NVML returns, with no mapping.
                pState = performanceState;
            }

            return new NvmlTelemetrySnapshot(
                utilizationPercent, vramUsed, vramTotal, temperatureCelsius,
                coreClockMHz, memoryClockMHz, powerUsageWatts, powerLimitWatts, pState);
        }
        catch (Exception ex)
        {
            // An exception drops every field already read and returns null rather than a partial
            // snapshot.
            _logger.Warning("NVML telemetry read failed.", ("error", ex.Message));
            return null;
        }
        finally
        {
            // Runs after both the normal return and the catch, and is only reached after
            // initialization succeeded.
            TryShutdown();
        }
    }

    /// <summary>
    /// Reads NVML-reported CUDA driver version and device compute capability.
    /// Returns <see langword="null"/> if NVML cannot be initialized at all.
    /// </summary>
    public NvmlCudaInfo? TryReadCudaInfo()
    {
        if (!TryInitAndGetHandle(out var device))
        {
            return null;
        }

        try
        {
            int? cudaDriverVersion = null;
            if (NativeMethods.nvmlSystemGetCudaDriverVersion_v2(out var version) == NativeMethods.NvmlSuccess)
            {
                // Kept as NVML's single encoded integer, without being split into major and minor
                // parts.
                cudaDriverVersion = version;
            }

            string? computeCapability = null;
            if (NativeMethods.nvmlDeviceGetCudaComputeCapability(device, out var major, out var minor) == NativeMethods.NvmlSuccess)
            {
                // For example, major 8 and minor 6 give "8.6".
                computeCapability = $"{major}.{minor}";
            }

            return new NvmlCudaInfo(cudaDriverVersion, computeCapability);
        }
        catch (Exception ex)
        {
            _logger.Warning("NVML CUDA info read failed.", ("error", ex.Message));
            return null;
        }
        finally
        {
            TryShutdown();
        }
    }

    /// <summary>
    /// Leaves device as IntPtr.Zero unless the handle lookup sets it; callers use it only when this
    /// method returns true.
    /// </summary>
    private bool TryInitAndGetHandle(out IntPtr device)
    {
        device = IntPtr.Zero;
        try
        {
            // When nvml.dll or the entry point cannot be loaded, this first call throws and the
            // catch below reports NVML as unavailable.
            if (NativeMethods.nvmlInit_v2() != NativeMethods.NvmlSuccess)
            {
                return false;
            }

            // Only index 0 is ever queried, so on a multi-GPU system the reads cover just that
            // device.
            return NativeMethods.nvmlDeviceGetHandleByIndex_v2(0, out device) == NativeMethods.NvmlSuccess;
        }
        catch (Exception ex)
        {
            _logger.Warning("NVML is unavailable on this system.", ("error", ex.Message));
            return false;
        }
    }

    /// <summary>
    /// Exceptions are caught and logged so that a failure during shutdown, called from a finally
    /// block, cannot replace the result the caller already computed.
    /// </summary>
    private void TryShutdown()
    {
        try
        {
            NativeMethods.nvmlShutdown();
        }
        catch (Exception ex)
        {
            _logger.Warning("NVML shutdown failed.", ("error", ex.Message));
        }
    }

    private static class NativeMethods
    {
        public const int NvmlSuccess = 0;

        /// <summary>
        /// Plain structs marshal with sequential layout, so field order must match NVML's structure
        /// for out parameters to fill correctly; NvmlMemory reads Total, Free and Used in that
        /// order.
        /// </summary>
        public struct NvmlUtilization
        {
            public uint Gpu;
            public uint Memory;
        }

        public struct NvmlMemory
        {
            public ulong Total;
            public ulong Free;
            public ulong Used;
        }

        /// <summary>
        /// Selector values passed to NVML; TemperatureGpu and ClockGraphics share the value 0 but
        /// are arguments to different functions.
        /// </summary>
        public const int TemperatureGpu = 0;
        public const int ClockGraphics = 0;
        public const int ClockMemory = 2;

        /// <summary>
        /// Each import returns an NVML status code, which callers compare against NvmlSuccess
        /// before reading any out value.
        /// </summary>
        [DllImport("nvml.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "nvmlInit_v2")]
        public static extern int nvmlInit_v2();

        [DllImport("nvml.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "nvmlShutdown")]
        public static extern int nvmlShutdown();

        [DllImport("nvml.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "nvmlDeviceGetHandleByIndex_v2")]
        public static extern int nvmlDeviceGetHandleByIndex_v2(uint index, out IntPtr device);

        [DllImport("nvml.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "nvmlDeviceGetUtilizationRates")]
        public static extern int nvmlDeviceGetUtilizationRates(IntPtr device, out NvmlUtilization utilization);

        [DllImport("nvml.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "nvmlDeviceGetMemoryInfo")]
        public static extern int nvmlDeviceGetMemoryInfo(IntPtr device, out NvmlMemory memory);

        [DllImport("nvml.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "nvmlDeviceGetTemperature")]
        public static extern int nvmlDeviceGetTemperature(IntPtr device, int sensorType, out uint temperatureCelsius);

        [DllImport("nvml.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "nvmlDeviceGetPowerUsage")]
        public static extern int nvmlDeviceGetPowerUsage(IntPtr device, out uint milliwatts);

        [DllImport("nvml.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "nvmlDeviceGetEnforcedPowerLimit")]
        public static extern int nvmlDeviceGetEnforcedPowerLimit(IntPtr device, out uint milliwatts);

        [DllImport("nvml.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "nvmlDeviceGetClockInfo")]
        public static extern int nvmlDeviceGetClockInfo(IntPtr device, int clockType, out uint clockMHz);

        [DllImport("nvml.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "nvmlDeviceGetPerformanceState")]
        public static extern int nvmlDeviceGetPerformanceState(IntPtr device, out int pState);

        [DllImport("nvml.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "nvmlDeviceGetCudaComputeCapability")]
        public static extern int nvmlDeviceGetCudaComputeCapability(IntPtr device, out int major, out int minor);

        [DllImport("nvml.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "nvmlSystemGetCudaDriverVersion_v2")]
        public static extern int nvmlSystemGetCudaDriverVersion_v2(out int cudaDriverVersion);
    }
}
