using System;
using System.Diagnostics.CodeAnalysis;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;

namespace CalleRio.Services.Windows.Vendor;

/// <summary>
/// Reports whether NVIDIA CUDA appears available on this system, based on NVML evidence:
/// a CUDA driver version reported by NVML is the definitive signal, and the CUDA_PATH
/// environment variable is a secondary hint that a CUDA Toolkit is installed. A failed NVML
/// read is logged and resolves to "not installed", which is distinct from any GPU or system
/// health issue.
/// </summary>
public sealed class CudaCapabilityService : ICudaCapabilityService
{
    private readonly NvmlReader nvml;
    private readonly IAppLogger logger;

    private const string Source = "NVIDIA Management Library (NVML)";

    public CudaCapabilityService(NvmlReader nvml, IAppLogger logger)
    {
        this.nvml = nvml;
        this.logger = logger;
    }

    public CudaCapabilityInfo Detect()
    {
        // An exception from NVML is logged and treated the same as NVML reporting no CUDA driver.
        NvmlCudaInfo? info = null;
        try
        {
            info = nvml.TryReadCudaInfo();
        }
        catch (Exception ex)
        {
            logger.Warning("CUDA capability detection failed.", ("error", ex.Message));
        }

        // CUDA_PATH is the conventional CUDA Toolkit install location.
        bool toolkitInstalled = !string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("CUDA_PATH"));

        // Without a driver version CUDA is unavailable even if CUDA_PATH is set; the toolkit hint
        // is still reported as RuntimeDetected.
        if (info?.CudaDriverVersion is not { } rawDriverVersion)
        {
            return new CudaCapabilityInfo
            {
                Available = false,
                DriverDetected = false,
                RuntimeDetected = toolkitInstalled,
                ComputeCapability = null,
                Evidence = "CUDA is not installed or no NVIDIA driver with CUDA support was detected. This does not indicate a GPU problem.",
                Confidence = ConfidenceLevel.Unknown,
                Source = Source,
            };
        }

        // The version alone decides availability; the compute capability is passed through as NVML
        // gave it and may be null.
        string versionText = FormatVersion(rawDriverVersion);
        string evidence = $"NVIDIA driver reports CUDA driver version {versionText}.";
        if (toolkitInstalled)
        {
            evidence += " A CUDA Toolkit installation was also detected.";
        }

        return new CudaCapabilityInfo
        {
            Available = true,
            DriverDetected = true,
            RuntimeDetected = toolkitInstalled,
            ComputeCapability = info.ComputeCapability,
            Evidence = evidence,
            Confidence = ConfidenceLevel.High,
            Source = Source,
        };
    }

    /// <summary>
    /// Formats NVML's packed CUDA driver version (e.g. 13020 -> "13.2") as "major.minor".
    /// </summary>
    private static string FormatVersion(int raw)
    {
        // Major is thousands and minor is the hundreds and tens; the last digit is dropped, so
        // 12040 gives "12.4" and 12045 also gives "12.4".
        int major = raw / 1000;
        int minor = (raw % 1000) / 10;
        return $"{major}.{minor}";
    }
}
