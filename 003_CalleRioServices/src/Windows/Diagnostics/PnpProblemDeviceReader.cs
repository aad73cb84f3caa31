/*
 * Queries every Win32_PnPEntity row through CimQuery and returns the names of devices whose
 * ConfigManagerErrorCode is above zero. It skips rows without a name and rows matching
 * excludeDeviceName, compared case-insensitively.
 */
using System.Management;

namespace CalleRio.Services.Windows.Diagnostics;

public sealed class PnpProblemDeviceReader
{
    private readonly CimQuery _cim;

    public PnpProblemDeviceReader(CimQuery cim)
    {
        _cim = cim;
    }

    public IReadOnlyList<string> GetProblemDeviceNames(string excludeDeviceName)
    {
        var rows = _cim.TryGetAll("SELECT Name, ConfigManagerErrorCode FROM Win32_PnPEntity");
        var names = new List<string>();
        names.AddRange(rows
            .Where(r => CimQuery.GetUInt(r, "ConfigManagerErrorCode") is > 0)
            .Select(r => CimQuery.GetString(r, "Name"))
            .Where(name => name is not null && !string.Equals(name, excludeDeviceName, StringComparison.OrdinalIgnoreCase))
            .Cast<string>());

        return names.AsReadOnly();
    }
}
