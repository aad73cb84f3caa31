/*
 * Condenses GPU vendor identification, adapter details and CUDA or ROCm probe results into one
 * ComputeReadiness record with a summary sentence. Only the vendor chooses the summary branch. The
 * CUDA flag matters only for NVIDIA and the ROCm flag only for AMD, yet both flags are copied into
 * the result whatever the vendor.
 */
using CalleRio.Core.Models;

namespace CalleRio.Core.Rules;

public static class GpuComputeReadinessRules
{
    public static ComputeReadiness Build(
        GpuVendorIdentification vendor,
        GpuAdapterInfo? adapter,
        CudaCapabilityInfo? cuda,
        RocmCapabilityInfo? rocm,
        DriverHealthStatus? driverHealth)
    {
        // A null probe and a probe whose Available is false or null all collapse to false.
        var cudaAvailable = cuda?.Available == true;
        var rocmAvailable = rocm?.Available == true;

        var summary = vendor.Vendor switch
        {
            GpuVendor.Nvidia => cudaAvailable
                ? "This system has an NVIDIA GPU with CUDA ecosystem support detected. This does not guarantee every CUDA application will run — compatibility depends on the specific application's own requirements."
                : "This system has an NVIDIA GPU. CUDA ecosystem support was not detected — this does not indicate a GPU problem.",
            GpuVendor.Amd => rocmAvailable
                ? "This system has an AMD GPU with ROCm ecosystem support detected. This does not guarantee every ROCm/AI application will run — compatibility depends on the specific application's own requirements."
                : "This system has an AMD GPU. ROCm ecosystem support was not detected — this does not indicate an AMD problem.",
            GpuVendor.Intel => "This system has an Intel GPU. A dedicated compute ecosystem (CUDA/ROCm) does not apply to this vendor.",
            _ => "GPU vendor could not be confidently identified, so compute ecosystem readiness cannot be summarized."
        };

        // Architecture is taken from the adapter's name. Both it and VRAM stay null when no
        // adapter is given, and driver health passes through unchanged.
        return new ComputeReadiness
        {
            Vendor = vendor.Vendor,
            Architecture = adapter?.Name,
            VramTotalBytes = adapter?.VramBytes,
            CudaAvailable = cudaAvailable,
            RocmAvailable = rocmAvailable,
            DriverHealth = driverHealth,
            Summary = summary
        };
    }
}
