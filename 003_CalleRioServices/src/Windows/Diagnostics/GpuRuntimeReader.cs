/*
 * Lists video controllers from a Win32_VideoController query and turns each row that has a name
 * into an adapter record. Each record gets VRAM from the registry reader and a classification
 * derived from the name and that VRAM. Rows without a Name are dropped before the VRAM read. An
 * adapter counts as active when its current horizontal resolution is positive.
 */
using System.Globalization;
using CalleRio.Core.Models;
using CalleRio.Core.Rules;

namespace CalleRio.Services.Windows.Diagnostics;

public sealed class GpuRuntimeReader(CimQuery cim, GpuVramRegistryReader vramReader)
{
    public IReadOnlyList<GpuAdapterInfo> ReadAdapters()
    {
        var rows = cim.TryGetAll(
            "SELECT Name, Status, CurrentHorizontalResolution, DriverVersion, DriverDate FROM Win32_VideoController");

        var list = new List<GpuAdapterInfo>();
        list.AddRange(rows
            .Select(r => (
                Name: CimQuery.GetString(r, "Name"),
                Status: CimQuery.GetString(r, "Status"),
                CurrentHorizontalResolution: CimQuery.GetUInt(r, "CurrentHorizontalResolution"),
                DriverVersion: CimQuery.GetString(r, "DriverVersion"),
                DriverDate: CimQuery.GetString(r, "DriverDate")))
            .Where(r => r.Name is not null)
            .Select(r =>
            {
                // Called once per named row; the null-forgiving operators here rely on the Where
                // filter above.
                var accurateVramBytes = vramReader.TryReadAccurateVramBytes(r.Name!);
                return new GpuAdapterInfo
                {
                    Name = r.Name!,
                    Classification = GraphicsDiagnosticRules.ClassifyGpu(r.Name!, accurateVramBytes),
                    IsActive = r.CurrentHorizontalResolution is > 0,
                    DriverStatus = r.Status,
                    DriverVersion = r.DriverVersion,
                    DriverDate = FormatDriverDate(r.DriverDate),
                    VramBytes = accurateVramBytes,
                };
            }));

        return list.AsReadOnly();
    }

    /// <summary>
    /// Only the first eight characters, read as year, month and day digits, are parsed and
    /// rewritten as dash-separated year-month-day. Any time or offset suffix is ignored. Null
    /// input, strings shorter than eight characters, or digits that do not form a valid date all
    /// give null.
    /// </summary>
    private static string? FormatDriverDate(string? wmiDriverDate)
    {
        if (wmiDriverDate is null || wmiDriverDate.Length < 8)
            return null;

        if (!DateTime.TryParseExact(wmiDriverDate[..8], "yyyyMMdd", null, DateTimeStyles.None, out var date))
            return null;

        return date.ToString("yyyy-MM-dd");
    }
}
