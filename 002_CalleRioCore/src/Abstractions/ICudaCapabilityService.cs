using CalleRio.Core.Models;

namespace CalleRio.Core.Abstractions;

/// <summary>
/// Whether CUDA compute is available on this device.
/// </summary>
public interface ICudaCapabilityService
{
    CudaCapabilityInfo Detect();
}
