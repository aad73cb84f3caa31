using System.Linq;
using System.Runtime.InteropServices;
using CalleRio.Core.Models;

namespace CalleRio.Services.Windows;

/// <summary>
/// Reads operating system identity from WMI (Win32_OperatingSystem). Mapping is pure; reads
/// are wrapped by <see cref="CimQuery"/> for graceful degradation.
/// </summary>
public sealed class WindowsInventoryReader
{
    private readonly CimQuery cim;

    public WindowsInventoryReader(CimQuery cim)
    {
        this.cim = cim;
    }

    /// <summary>Reads the OS edition/version/build. Returns "unable to determine" when unavailable.</summary>
    public ComponentInfo Read()
    {
        var row = cim.TryGetAll(
                "SELECT Caption, Version, BuildNumber, OSArchitecture FROM Win32_OperatingSystem",
                "root\\cimv2")
            .FirstOrDefault();

        // A missing row passes nulls for every field, so Map still produces a component whose
        // Value is "Unable to determine".
        return Map(
            caption: row is null ? null : CimQuery.GetString(row, "Caption"),
            version: row is null ? null : CimQuery.GetString(row, "Version"),
            buildNumber: row is null ? null : CimQuery.GetString(row, "BuildNumber"),
            osArchitecture: row is null ? null : CimQuery.GetString(row, "OSArchitecture"),
            processArchitecture: RuntimeInformation.ProcessArchitecture.ToString());
    }

    /// <summary>Pure mapping of OS identity strings to a component.</summary>
    public static ComponentInfo Map(string? caption, string? version, string? buildNumber,
        string? osArchitecture, string processArchitecture)
    {
        var detailParts = new System.Collections.Generic.List<string>();
        if (version is not null)
        {
            detailParts.Add(version);
        }

        if (buildNumber is not null)
        {
            detailParts.Add("Build " + buildNumber);
        }

        // The architecture is always appended; when WMI gives none, the process architecture such
        // as "X64" stands in, which may differ from the OS's.
        detailParts.Add(osArchitecture ?? processArchitecture);

        return new ComponentInfo
        {
            Label = "Windows",
            Value = string.IsNullOrWhiteSpace(caption) ? "Unable to determine" : caption.Replace("Microsoft ", string.Empty),
            Detail = string.Join(", ", detailParts),
        };
    }
}
