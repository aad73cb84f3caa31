using System.Management;

namespace CalleRio.Services.Windows;

/// <summary>
/// The manufacturer/model of the PC itself (Dell, HP, Lenovo...). <c>Win32_ComputerSystem</c>
/// is the standard WMI class for this.
/// </summary>
public sealed record ComputerSystemInfo(string? Manufacturer, string? Model);

public sealed class ComputerSystemReader
{
    private readonly CimQuery _cim;

    public ComputerSystemReader(CimQuery cim)
    {
        _cim = cim;
    }

    public ComputerSystemInfo Read()
    {
        // Only the first row is used; on multi-row results the others are ignored.
        ManagementBaseObject? cs = _cim.TryGetAll("SELECT Manufacturer, Model FROM Win32_ComputerSystem")
            .FirstOrDefault();

        // With no row at all, both fields are null instead of throwing, matching the per-field
        // null contract.
        if (cs is null)
        {
            return new ComputerSystemInfo(null, null);
        }

        return new ComputerSystemInfo(
            CimQuery.GetString(cs, "Manufacturer"),
            CimQuery.GetString(cs, "Model"));
    }
}
