/*
 * Reports ROCm as present when either the HIP_PATH environment variable holds a non-blank value or
 * the fixed install directory exists. It builds an evidence string naming whichever signals were
 * found. An exception during the checks is logged, and any signal not yet checked counts as
 * absent.
 */
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;

namespace CalleRio.Services.Windows.Vendor;

/// <summary>
/// Detects whether the AMD ROCm runtime (HIP SDK) appears to be installed. The
/// standard installation path and the <c>HIP_PATH</c> environment variable are
/// checked; nothing else is assumed.
/// </summary>
public sealed class RocmCapabilityService : IRocmCapabilityService
{
    private const string StandardInstallPath = @"C:\Program Files\AMD\ROCm";
    private const string Source = "Environment variable / standard install directory check";

    private readonly IAppLogger _logger;

    public RocmCapabilityService(IAppLogger logger)
    {
        _logger = logger;
    }

    public RocmCapabilityInfo Detect()
    {
        string? hipPath = null;
        var installDetected = false;
        // If reading HIP_PATH throws, the directory check is skipped and both signals stay absent.
        try
        {
            hipPath = Environment.GetEnvironmentVariable("HIP_PATH");
            installDetected = Directory.Exists(StandardInstallPath);
        }
        catch (Exception ex)
        {
            _logger.Warning("ROCm capability detection failed.", ("error", ex.Message));
        }

        // A value made only of whitespace counts as unset.
        var runtimeDetected = !string.IsNullOrWhiteSpace(hipPath);

        // When neither signal is found, the result reports ROCm as unavailable with high
        // confidence.
        if (!runtimeDetected && !installDetected)
        {
            return new RocmCapabilityInfo
            {
                Available = false,
                RuntimeDetected = false,
                SupportedArchitecture = null,
                Evidence = @"No ROCm installation was found at the standard installation locations (HIP_PATH environment variable, C:\Program Files\AMD\ROCm). This does not indicate an AMD problem.",
                Confidence = ConfidenceLevel.High,
                Source = Source,
            };
        }

        var parts = new List<string>();
        if (runtimeDetected)
        {
            parts.Add($"HIP_PATH is set ({hipPath}).");
        }

        if (installDetected)
        {
            parts.Add($@"Standard ROCm install directory found ({StandardInstallPath}).");
        }

        // Either signal alone reaches this branch, and RuntimeDetected is true here whichever one
        // was found; the evidence holds one or two sentences joined by a space.
        return new RocmCapabilityInfo
        {
            Available = true,
            RuntimeDetected = true,
            SupportedArchitecture = null,
            Evidence = string.Join(" ", parts),
            Confidence = ConfidenceLevel.High,
            Source = Source,
        };
    }
}
