/*
 * Produces a "Motherboard" entry from the first Win32_BaseBoard and Win32_BIOS rows in root\cimv2.
 * Read and ReadRaw run the same two queries. Read formats the values through Map, while ReadRaw
 * returns the unformatted strings as a BaseboardBiosRawInfo so a caller can inspect them or pass
 * them to Map later. A missing row turns all of its fields into null, and Map replaces nulls with
 * fallbacks.
 */
using System.Globalization;

using CalleRio.Core.Models;

namespace CalleRio.Services.Windows;

/// <summary>
/// BiosReleaseDateRaw keeps the CIM datetime text unparsed; only Map converts it.
/// </summary>
public sealed record BaseboardBiosRawInfo(string? BoardManufacturer, string? BoardProduct, string? BiosVendor, string? BiosVersion, string? BiosReleaseDateRaw);

public sealed class MotherboardInventoryReader
{
    private readonly CimQuery cim;

    public MotherboardInventoryReader(CimQuery cim) => this.cim = cim;

    public ComponentInfo? Read()
    {
        // Only the first row of each class is used. A null row means the query returned nothing.
        var board = cim.TryGetAll("SELECT Manufacturer, Product FROM Win32_BaseBoard", @"root\cimv2").FirstOrDefault();
        var bios = cim.TryGetAll("SELECT Manufacturer, SMBIOSBIOSVersion, ReleaseDate FROM Win32_BIOS", @"root\cimv2").FirstOrDefault();

        return Map(
            board is null ? null : CimQuery.GetString(board, "Manufacturer"),
            board is null ? null : CimQuery.GetString(board, "Product"),
            bios is null ? null : CimQuery.GetString(bios, "Manufacturer"),
            bios is null ? null : CimQuery.GetString(bios, "SMBIOSBIOSVersion"),
            bios is null ? null : CimQuery.GetString(bios, "ReleaseDate"));
    }

    public BaseboardBiosRawInfo ReadRaw()
    {
        var board = cim.TryGetAll("SELECT Manufacturer, Product FROM Win32_BaseBoard", @"root\cimv2").FirstOrDefault();
        var bios = cim.TryGetAll("SELECT Manufacturer, SMBIOSBIOSVersion, ReleaseDate FROM Win32_BIOS", @"root\cimv2").FirstOrDefault();
        return new BaseboardBiosRawInfo(
            board is null ? null : CimQuery.GetString(board, "Manufacturer"),
            board is null ? null : CimQuery.GetString(board, "Product"),
            bios is null ? null : CimQuery.GetString(bios, "Manufacturer"),
            bios is null ? null : CimQuery.GetString(bios, "SMBIOSBIOSVersion"),
            bios is null ? null : CimQuery.GetString(bios, "ReleaseDate"));
    }

    public static ComponentInfo Map(string? boardManufacturer, string? boardProduct, string? biosVendor, string? biosVersion, string? biosReleaseDate)
    {
        // The board name falls back to the product alone, then to the manufacturer alone, then to
        // "Unable to determine". Blank strings are not treated as missing.
        string boardName = boardManufacturer is null
            ? boardProduct ?? "Unable to determine"
            : boardProduct is null ? boardManufacturer : $"{boardManufacturer} {boardProduct}";

        // Detail parts are joined by spaces in the order vendor, version, date. For example,
        // vendor "V", version "2.1" and an unparseable date give "BIOS: V 2.1".
        var extra = new List<string>();
        if (biosVendor is not null) extra.Add($"BIOS: {biosVendor}");
        if (biosVersion is not null) extra.Add(biosVersion);
        // A date shorter than eight characters or one that fails to parse is dropped silently
        // rather than shown raw.
        if (biosReleaseDate is not null && TryParseCimDate(biosReleaseDate, out var releaseDate))
        {
            extra.Add($"({releaseDate:yyyy-MM-dd})");
        }

        return new ComponentInfo
        {
            Label = "Motherboard",
            Value = boardName,
            Detail = extra.Count > 0 ? string.Join(" ", extra) : null,
        };
    }

    /// <summary>
    /// The text's first eight characters are parsed as yyyyMMdd, and everything after them is
    /// ignored, so a longer CIM datetime still yields its calendar date.
    /// </summary>
    private static bool TryParseCimDate(string cimDate, out DateTime parsed)
    {
        parsed = default;
        if (cimDate.Length < 8)
        {
            return false;
        }

        return DateTime.TryParseExact(cimDate[..8], "yyyyMMdd", null, DateTimeStyles.None, out parsed);
    }
}
