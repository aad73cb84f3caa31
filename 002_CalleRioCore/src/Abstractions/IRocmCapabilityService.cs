using CalleRio.Core.Models;

namespace CalleRio.Core.Abstractions;

/// <summary>
/// Whether ROCm compute is available on this device.
/// </summary>
public interface IRocmCapabilityService
{
    RocmCapabilityInfo Detect();
}
