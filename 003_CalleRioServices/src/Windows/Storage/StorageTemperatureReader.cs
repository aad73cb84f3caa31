using System.Linq;
using CalleRio.Core.Models;

namespace CalleRio.Services.Windows.Storage;

/// <summary>
/// Reads drive temperature from <c>MSFT_StorageReliabilityCounter</c>, correlated
/// by device index with the physical drive inventory. Returns null with an
/// "Unavailable" marker when no reading exists, never a guessed or placeholder
/// value.
/// </summary>
public sealed class StorageTemperatureReader
{
    private readonly CimQuery _cim;

    public StorageTemperatureReader(CimQuery cim)
    {
        _cim = cim;
    }

    public (double? Celsius, DetectionMethod Method) TryGetTemperatureCelsius(int physicalDriveIndex)
    {
        var rows = _cim.TryGetAll("SELECT DeviceId, Temperature FROM MSFT_StorageReliabilityCounter", @"root\Microsoft\Windows\Storage");
        // DeviceId is compared as a string with the drive index, so "0" matches PhysicalDrive0.
        var row = rows.FirstOrDefault(r => CimQuery.GetString(r, "DeviceId") == physicalDriveIndex.ToString());
        if (row is null)
        {
            return (null, DetectionMethod.Unavailable);
        }

        var celsius = CimQuery.GetUInt(row, "Temperature");
        // A reading of zero is treated as no reading, not as 0 °C.
        if (celsius is null || celsius == 0)
        {
            return (null, DetectionMethod.Unavailable);
        }

        return (celsius, DetectionMethod.Observed);
    }
}
