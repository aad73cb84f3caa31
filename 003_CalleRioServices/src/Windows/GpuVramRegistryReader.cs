using Microsoft.Win32;
using CalleRio.Core.Abstractions;

namespace CalleRio.Services.Windows;

/// <summary>
/// Reads the display adapter's true dedicated VRAM size from the display-class driver
/// registry key (<c>{4d36e968-...}</c>). Win32_VideoController.AdapterRAM is a 32-bit
/// field and cannot report 4 GB or more of VRAM, so this registry value - which the
/// driver reports directly - is the authoritative source.
/// </summary>
public sealed class GpuVramRegistryReader
{
    private readonly IAppLogger _logger;

    private const string DisplayClassRegistryPath = @"SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}";

    public GpuVramRegistryReader(IAppLogger logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Returns the VRAM size in bytes for the adapter whose <c>DriverDesc</c> matches
    /// <paramref name="adapterName"/>, or <c>null</c> if it cannot be determined.
    /// </summary>
    public long? TryReadAccurateVramBytes(string? adapterName)
    {
        if (string.IsNullOrWhiteSpace(adapterName))
        {
            return null;
        }

        try
        {
            using RegistryKey? classKey = Registry.LocalMachine.OpenSubKey(DisplayClassRegistryPath);
            if (classKey is null)
            {
                return null;
            }

            // Subkeys without DriverDesc, such as the non-numeric Properties key, are skipped by
            // the null check.
            foreach (string subKeyName in classKey.GetSubKeyNames())
            {
                using RegistryKey? adapterKey = classKey.OpenSubKey(subKeyName);
                string? driverDesc = adapterKey?.GetValue("DriverDesc") as string;
                // Matching is by display name only, so with two identical adapters the first match
                // that has a size is used.
                if (driverDesc is null || !string.Equals(driverDesc, adapterName, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // The size is read only as a QWORD (boxed long); a REG_BINARY or DWORD value is
                // skipped and the search goes on.
                object? raw = adapterKey!.GetValue("HardwareInformation.qwMemorySize");
                if (raw is long bytes && bytes > 0)
                {
                    return bytes;
                }
            }
        }
        catch (Exception ex)
        {
            // A registry failure logs and falls through to null, so the caller falls back to the
            // WMI value.
            _logger.Warning("Could not read accurate VRAM size from registry.", new (string, object)[] { ("error", ex.Message) });
        }

        return null;
    }
}
