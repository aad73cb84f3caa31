/*
 * Reads processor state from WMI through the injected CimQuery: status and load, rated and current
 * clock, and a thermal-zone temperature. Each method takes only the first record the query
 * returns. Each gives nulls when there is no record or a property comes back null. The temperature
 * comes from the root\wmi namespace, and its raw value is converted from tenths of a kelvin to
 * Celsius.
 */
using System.Management;

namespace CalleRio.Services.Windows.Diagnostics;

/// <summary>
/// Reads runtime CPU state — status, load, clock speeds and temperature.
/// </summary>
public sealed class CpuRuntimeReader
{
    private readonly CimQuery _cim;

    public CpuRuntimeReader(CimQuery cim)
    {
        _cim = cim;
    }

    public (string? Status, int? LoadPercentage) ReadStatusAndLoad()
    {
        // Only the first Win32_Processor instance is read, so on a machine reporting several
        // processors the others are ignored.
        ManagementBaseObject? record = _cim
            .TryGetAll("SELECT Status, LoadPercentage FROM Win32_Processor")
            .FirstOrDefault();

        if (record is null)
        {
            return (null, null);
        }

        string? status = CimQuery.GetString(record, "Status");
        uint? load = CimQuery.GetUInt(record, "LoadPercentage");

        // WMI reports LoadPercentage as an unsigned value; it is cast to int, and a null stays
        // null.
        return (status, load is null ? null : (int)load.Value);
    }

    /// <summary>
    /// <c>Win32_Processor.MaxClockSpeed</c> (rated, stock, megahertz) and
    /// <c>Win32_Processor.CurrentClockSpeed</c> (the clock maintained while
    /// this query runs) — both plain megahertz, so no unit ambiguity.
    /// </summary>
    public (int? MaxClockMhz, int? CurrentClockMhz) ReadClockSpeeds()
    {
        ManagementBaseObject? record = _cim
            .TryGetAll("SELECT MaxClockSpeed, CurrentClockSpeed FROM Win32_Processor")
            .FirstOrDefault();

        if (record is null)
        {
            return (null, null);
        }

        uint? max = CimQuery.GetUInt(record, "MaxClockSpeed");
        uint? current = CimQuery.GetUInt(record, "CurrentClockSpeed");

        // Each clock is cast from uint to int independently, so one can be null while the other
        // has a value.
        return (max is null ? null : (int)max.Value, current is null ? null : (int)current.Value);
    }

    public double? TryReadTemperatureCelsius()
    {
        // Only the first thermal-zone record returned is used.
        ManagementBaseObject? record = _cim
            .TryGetAll("SELECT CurrentTemperature FROM MSAcpi_ThermalZoneTemperature", "root\\wmi")
            .FirstOrDefault();

        if (record is null)
        {
            return null;
        }

        uint? tenthsKelvin = CimQuery.GetUInt(record, "CurrentTemperature");
        // The raw value is in tenths of a kelvin. Example: 3232 becomes 323.2 K, minus 273.15,
        // which gives 50.05 °C.
        return tenthsKelvin is null ? null : (tenthsKelvin.Value / 10.0) - 273.15;
    }
}
