/*
 * Rebuilds a GPU vendor intelligence result with session context added. The supplied driver health
 * replaces the compute readiness driver health. Optimization opportunities and unknowns are
 * recomputed from the result's telemetry, CUDA and ROCm data, together with the performance
 * limitation and driver health. All other fields are copied from the input into new objects, so
 * the input instance is not reassigned.
 */
using CalleRio.Core.Models;

namespace CalleRio.Core.Rules;

public static class GpuVendorIntelligenceRules
{
    public static GpuVendorIntelligenceResult ApplySessionContext(
        GpuVendorIntelligenceResult result,
        PerformanceLimitation? performanceContext,
        DriverHealthStatus? gpuDriverHealth)
    {
        // Copies every readiness field except DriverHealth, which takes the supplied value even
        // when it is null.
        var computeReadiness = new ComputeReadiness
        {
            Vendor = result.ComputeReadiness.Vendor,
            Architecture = result.ComputeReadiness.Architecture,
            VramTotalBytes = result.ComputeReadiness.VramTotalBytes,
            CudaAvailable = result.ComputeReadiness.CudaAvailable,
            RocmAvailable = result.ComputeReadiness.RocmAvailable,
            DriverHealth = gpuDriverHealth,
            Summary = result.ComputeReadiness.Summary,
        };

        // Both returned lists replace the input's Opportunities and Unknowns. The input's
        // EvaluatedAt is passed as the evaluation time rather than a fresh clock reading.
        var (opportunities, unknowns) = OptimizationOpportunityRules.Evaluate(
            result.Telemetry,
            performanceContext,
            result.Cuda,
            result.Rocm,
            gpuDriverHealth,
            result.EvaluatedAt);

        return new GpuVendorIntelligenceResult
        {
            Vendor = result.Vendor,
            Telemetry = result.Telemetry,
            Cuda = result.Cuda,
            Rocm = result.Rocm,
            ControlCapabilities = result.ControlCapabilities,
            ComputeReadiness = computeReadiness,
            Opportunities = opportunities,
            Unknowns = unknowns,
            OfficialSoftwareSource = result.OfficialSoftwareSource,
            EvaluatedAt = result.EvaluatedAt,
        };
    }
}
