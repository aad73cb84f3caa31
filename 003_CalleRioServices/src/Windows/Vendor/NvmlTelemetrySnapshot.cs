/*
 * Raw NVML readings with every metric nullable; the NVIDIA provider substitutes Windows values for
 * null fields.
 */
namespace CalleRio.Services.Windows.Vendor;

public sealed record NvmlTelemetrySnapshot(
    double? GpuUtilizationPercent,
    ulong? VramUsedBytes,
    ulong? VramTotalBytes,
    double? TemperatureCelsius,
    double? CoreClockMHz,
    double? MemoryClockMHz,
    double? PowerUsageWatts,
    double? PowerLimitWatts,
    int? PerformanceState);
