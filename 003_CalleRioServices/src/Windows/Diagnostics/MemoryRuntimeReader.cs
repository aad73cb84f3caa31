using System.Management;

namespace CalleRio.Services.Windows.Diagnostics;

/// <summary>
/// Reads the physical memory that Windows currently reports as installed and available.
/// </summary>
public sealed class MemoryRuntimeReader
{
    private readonly CimQuery _cim;

    public MemoryRuntimeReader(CimQuery cim)
    {
        _cim = cim;
    }

    /// <summary>
    /// <c>Win32_OperatingSystem.TotalVisibleMemorySize</c> and <c>FreePhysicalMemory</c>, both
    /// reported in kilobytes, as bytes. Null when either value cannot be read.
    /// </summary>
    public (long TotalPhysicalBytes, long AvailablePhysicalBytes)? TryReadMemoryStatus()
    {
        ManagementBaseObject? record = _cim
            .TryGetAll("SELECT TotalVisibleMemorySize, FreePhysicalMemory FROM Win32_OperatingSystem")
            .FirstOrDefault();

        if (record is null)
        {
            return null;
        }

        long? totalKb = CimQuery.GetLong(record, "TotalVisibleMemorySize");
        long? freeKb = CimQuery.GetLong(record, "FreePhysicalMemory");

        return totalKb is null || freeKb is null ? null : (totalKb.Value * 1024, freeKb.Value * 1024);
    }
}
