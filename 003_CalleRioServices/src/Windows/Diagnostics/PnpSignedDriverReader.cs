using System.Management;
using System.Runtime.Versioning;

namespace CalleRio.Services.Windows.Diagnostics;

/// <summary>
/// One normalized row from the Win32_PnPSignedDriver inventory that the
/// drivers diagnostic module consumes after merging in per-device
/// ConfigManagerErrorCode data from Win32_PnPEntity. Pure, unit-testable
/// shape kept independent of <see cref="ManagementBaseObject"/> so the
/// rule layer never sees a CIM lifetime concern.
/// </summary>
/// <param name="DeviceName">Win32_PnPSignedDriver.DeviceName.</param>
/// <param name="Manufacturer">Win32_PnPSignedDriver.Manufacturer.</param>
/// <param name="DriverProviderName">Win32_PnPSignedDriver.DriverProviderName.</param>
/// <param name="DriverVersion">Win32_PnPSignedDriver.DriverVersion.</param>
/// <param name="DriverDate">Win32_PnPSignedDriver.DriverDate, pre-formatted as yyyy-MM-dd (the raw value when it cannot be parsed).</param>
/// <param name="DeviceClass">Win32_PnPSignedDriver.DeviceClass.</param>
/// <param name="HardwareId">Win32_PnPSignedDriver.HardWareID.</param>
/// <param name="IsSigned">Win32_PnPSignedDriver.IsSigned.</param>
/// <param name="DeviceId">Win32_PnPSignedDriver.DeviceID.</param>
/// <param name="ConfigManagerErrorCode">Win32_PnPEntity.ConfigManagerErrorCode for the same device, or null when the entity was absent.</param>
public sealed record PnpSignedDriverRow(
    string? DeviceName,
    string? Manufacturer,
    string? DriverProviderName,
    string? DriverVersion,
    string? DriverDate,
    string? DeviceClass,
    string? HardwareId,
    bool? IsSigned,
    string? DeviceId,
    uint? ConfigManagerErrorCode);

/// <summary>
/// Reads the driver inventory through <c>root\cimv2</c> CIM only (Win32_PnPSignedDriver plus
/// a batched Win32_PnPEntity join for <c>ConfigManagerErrorCode</c>). Every query routes through
/// <see cref="CimQuery.TryGetAll"/>, so a CIM failure degrades to an empty inventory rather than
/// throwing. Posture is reporting-only.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class PnpSignedDriverReader
{
    private readonly CimQuery _cim;

    /// <summary>Initializes the reader.</summary>
    public PnpSignedDriverReader(CimQuery cim)
    {
        _cim = cim;
    }

    /// <summary>
    /// Reads the full driver inventory as a snapshot, merging each Win32_PnPSignedDriver row with
    /// the matching Win32_PnPEntity's <c>ConfigManagerErrorCode</c> by device. Order matches the
    /// CIM query order; rows with no <c>DeviceName</c> are dropped (cannot be reported usefully).
    /// Returns an empty list (no throw) when the CIM namespace is unavailable.
    /// </summary>
    public IReadOnlyList<PnpSignedDriverRow> ReadAll()
    {
        // One small join query, turned into a dictionary so the per-device lookup below
        // does not re-enumerate the entity rows.
        var errorCodesByDeviceId = _cim.TryGetAll("SELECT DeviceID, ConfigManagerErrorCode FROM Win32_PnPEntity")
            .Select(r => (DeviceId: CimQuery.GetString(r, "DeviceID"), Error: CimQuery.GetUInt(r, "ConfigManagerErrorCode")))
            .Where(r => r.DeviceId is not null)
            .GroupBy(r => r.DeviceId!, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(
                g => g.Key,
                g => g.First().Error,
                StringComparer.OrdinalIgnoreCase);

        // Rows are appended in CIM enumeration order, and nothing after this re-sorts them.
        var drivers = new List<PnpSignedDriverRow>();
        foreach (var row in _cim.TryGetAll("SELECT DeviceName, Manufacturer, DriverProviderName, DriverVersion, DriverDate, DeviceClass, HardWareID, IsSigned, DeviceID FROM Win32_PnPSignedDriver"))
        {
            var deviceName = CimQuery.GetString(row, "DeviceName");
            // A row with no DeviceName is dropped here, before any lookup, so it never reaches the
            // rule layer.
            if (deviceName is null)
            {
                continue;
            }

            // Lookup is case-insensitive, matching the dictionary built above. A null DeviceID, or
            // one with no matching entity, leaves the error code null rather than zero, so "no
            // entity" stays distinguishable from a healthy code.
            var deviceId = CimQuery.GetString(row, "DeviceID");
            // When duplicate DeviceIDs differ only in case, the first entity's code wins, because
            // of the GroupBy/First above.
            uint? configError = deviceId is not null && errorCodesByDeviceId.TryGetValue(deviceId, out var code) ? code : null;

            drivers.Add(new PnpSignedDriverRow(
                deviceName,
                CimQuery.GetString(row, "Manufacturer"),
                CimQuery.GetString(row, "DriverProviderName"),
                CimQuery.GetString(row, "DriverVersion"),
                FormatDriverDate(CimQuery.GetString(row, "DriverDate")),
                CimQuery.GetString(row, "DeviceClass"),
                CimQuery.GetString(row, "HardWareID"),
                TryGetBool(row, "IsSigned"),
                deviceId,
                configError));
        }

        return drivers;
    }

    /// <summary>
    /// Returns null, blank or unparseable input unchanged, so a malformed date is still shown
    /// instead of being lost. Example: "20230415000000.000000-000" becomes "2023-04-15".
    /// </summary>
    private static string? FormatDriverDate(string? cimDateTime)
    {
        if (string.IsNullOrWhiteSpace(cimDateTime))
        {
            return cimDateTime;
        }

        // CIM_DateTime "yyyymmddHHMMSS.ffffff±UUU". A DriverDate value is typically midnight
        // and this codebase reports calendar dates, so parse the leading yyyymmdd only.
        if (cimDateTime.Length < 8)
        {
            // Too short to hold yyyymmdd, so the raw text is passed through instead of being
            // parsed.
            return cimDateTime;
        }

        var span = cimDateTime.AsSpan(0, 8);
        // A null provider means the current culture, which only matters for calendar rules; the
        // digits-only pattern keeps this fixed-format.
        return System.DateTime.TryParseExact(span, "yyyyMMdd", null, System.Globalization.DateTimeStyles.None, out var parsed)
            ? parsed.ToString("yyyy-MM-dd")
            : cimDateTime;
    }

    /// <summary>
    /// Any read failure, or a value that is not a bool, maps to null ("unknown") instead of false,
    /// so an unreadable signing state is never reported as unsigned.
    /// </summary>
    private static bool? TryGetBool(ManagementBaseObject obj, string property)
    {
        try
        {
            return obj[property] as bool?;
        }
        catch
        {
            return null;
        }
    }
}
