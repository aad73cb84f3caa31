using System.Management;
using CalleRio.Core.Abstractions;

namespace CalleRio.Services.Windows;

/// <summary>
/// Runs a CIM/WMI query, swallowing and logging any failure so a single unavailable
/// class never aborts a whole scan.
/// </summary>
public sealed class CimQuery
{
    private readonly IAppLogger _logger;

    public CimQuery(IAppLogger logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Runs the <paramref name="wmiQuery"/> in the given CIMV2 namespace, returning every
    /// result object, or an empty list if the query fails or returns nothing.
    /// </summary>
    public IReadOnlyList<ManagementBaseObject> TryGetAll(string wmiQuery, string ns = @"root\cimv2")
    {
        // A failed query and a query with no matches both come back as an empty list, so callers
        // cannot tell the two apart.
        try
        {
            using var searcher = new ManagementObjectSearcher(ns, wmiQuery);
            using ManagementObjectCollection results = searcher.Get();

            var list = new List<ManagementBaseObject>();
            // The results are copied into a list so the caller can enumerate them more than once.
            foreach (ManagementBaseObject obj in results)
            {
                list.Add(obj);
            }

            return list;
        }
        catch (Exception ex)
        {
            _logger.Warning("WMI query failed; continuing without this data.", new (string, object)[]
            {
                ("namespace", ns),
                ("query", wmiQuery),
                ("error", ex.Message)
            });
            // Returning an empty list rather than throwing lets callers use FirstOrDefault and get
            // null for "no data".
            return Array.Empty<ManagementBaseObject>();
        }
    }

    /// <summary>
    /// Reads a string WMI property, or <c>null</c> if it is absent or empty.
    /// </summary>
    public static string? GetString(ManagementBaseObject obj, string property)
    {
        // An indexer lookup on a property that was not selected or does not exist throws; that
        // becomes null here.
        try
        {
            object? raw = obj[property];
            string? value = raw?.ToString()?.Trim();
            // Whitespace-only values are trimmed to empty and then reported as null, so callers
            // see a single "absent" state.
            return string.IsNullOrEmpty(value) ? null : value;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Reads a numeric WMI property, or <c>null</c> if it is absent.
    /// </summary>
    public static long? GetLong(ManagementBaseObject obj, string property)
    {
        try
        {
            object? raw = obj[property];
            // A value that cannot be converted to Int64 (overflow, non-numeric) also yields null
            // through the catch.
            return raw is null ? null : Convert.ToInt64(raw);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Reads an unsigned numeric WMI property, or <c>null</c> if it is absent.
    /// </summary>
    public static uint? GetUInt(ManagementBaseObject obj, string property)
    {
        try
        {
            object? raw = obj[property];
            // Negative or oversized values fail Convert.ToUInt32 and come back as null rather than
            // wrapping.
            return raw is null ? null : Convert.ToUInt32(raw);
        }
        catch
        {
            return null;
        }
    }
}
