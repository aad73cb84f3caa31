/*
 * Assembles a vendor-specific report for one GPU: the first discrete adapter with nonzero known
 * VRAM, otherwise the first adapter listed. It identifies that adapter's vendor and routes
 * telemetry and control-capability queries through the matching provider. Chassis detection
 * supplies the form factor for the control query, and CUDA or ROCm detection runs only for NVIDIA
 * or AMD adapters. The results feed the compute-readiness and optimization-opportunity rules, with
 * driver health and performance context passed as null. An inventory failure returns null, while
 * chassis and capability failures are logged and leave their values null.
 */
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;
using CalleRio.Core.Rules;

namespace CalleRio.Services.Windows.Diagnostics;

public sealed class GpuVendorIntelligenceService(
    GpuRuntimeReader gpuRuntimeReader,
    SystemChassisReader chassisReader,
    IReadOnlyList<IGpuVendorProvider> providers,
    ICudaCapabilityService cudaService,
    IRocmCapabilityService rocmService,
    IAppLogger logger) : IGpuVendorIntelligenceService
{
    public async Task<GpuVendorIntelligenceResult?> GetIntelligenceAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        GpuAdapterInfo? adapter = null;
        try
        {
            var adapters = gpuRuntimeReader.ReadAdapters();
            // Because unknown VRAM counts as zero, a discrete adapter with null VRAM is chosen
            // only when it happens to be first in the list.
            adapter = adapters.FirstOrDefault(a => a.Classification == GpuClassification.Discrete && (a.VramBytes ?? 0) > 0)
                ?? adapters.FirstOrDefault();
        }
        catch (Exception ex)
        {
            logger.Warning("Vendor GPU Intelligence could not read GPU inventory.", ("error", ex.Message));
        }

        // Null means either the inventory read failed or no adapter with a name was returned.
        if (adapter is null)
            return null;

        var vendor = GpuVendorRules.Identify(adapter);

        // Pick the provider registered for this vendor; the provider registered
        // for unknown vendors is the fallback when no match exists.
        var provider = providers.FirstOrDefault(p => p.Vendor == vendor.Vendor)
            ?? providers.First(p => p.Vendor == GpuVendor.Unknown);

        // The provider call is not wrapped, so its exceptions and cancellation propagate;
        // cancellation is checked again before further work.
        var telemetry = await provider.GetTelemetryAsync(adapter, cancellationToken).ConfigureAwait(false);
        cancellationToken.ThrowIfCancellationRequested();

        bool? isLaptop = null;
        try { isLaptop = chassisReader.IsLikelyLaptop(); }
        catch (Exception ex)
        {
            logger.Warning("Vendor GPU Intelligence could not determine chassis type.", ("error", ex.Message));
        }

        // isLaptop may still be null here, and it is handed to the form-factor rules unchanged.
        var formFactor = BiosIntelligenceRules.ClassifyFormFactor(isLaptop);
        var controls = provider.GetControlCapabilities(adapter, formFactor);

        CudaCapabilityInfo? cuda = null;
        if (vendor.Vendor == GpuVendor.Nvidia)
        {
            try { cuda = cudaService.Detect(); }
            catch (Exception ex) { logger.Warning("CUDA capability detection failed.", ("error", ex.Message)); }
        }

        RocmCapabilityInfo? rocm = null;
        if (vendor.Vendor == GpuVendor.Amd)
        {
            try { rocm = rocmService.Detect(); }
            catch (Exception ex) { logger.Warning("ROCm capability detection failed.", ("error", ex.Message)); }
        }

        // OfficialSourceRegistry.TryResolve takes a vendor name.
        var vendorName = vendor.Vendor switch
        {
            GpuVendor.Nvidia => "NVIDIA",
            GpuVendor.Amd => "AMD",
            GpuVendor.Intel => "Intel",
            _ => (string?)null
        };
        // Vendors outside the three mapped names pass null to the registry.
        var officialSource = OfficialSourceRegistry.TryResolve(vendorName);

        // Taken after all detection steps, so the opportunity evaluation and the result share one
        // timestamp.
        var evaluatedAt = DateTimeOffset.Now;
        var compute = GpuComputeReadinessRules.Build(vendor, adapter, cuda, rocm, driverHealth: null);
        var (opportunities, unknowns) = OptimizationOpportunityRules.Evaluate(
            telemetry, performanceContext: null, cuda, rocm, gpuDriverHealth: null, now: evaluatedAt);

        return new GpuVendorIntelligenceResult
        {
            Vendor = vendor,
            Telemetry = telemetry,
            Cuda = cuda,
            Rocm = rocm,
            ControlCapabilities = controls,
            ComputeReadiness = compute,
            Opportunities = opportunities,
            Unknowns = unknowns,
            OfficialSoftwareSource = officialSource,
            EvaluatedAt = evaluatedAt,
        };
    }
}
