/*
 * Builds a "Monitor" entry from the first WmiMonitorID row in root\wmi and the current display
 * mode from user32's EnumDisplaySettings. Read decodes the EDID manufacturer and friendly-name
 * arrays, gets width, height and refresh rate, then passes them all to the static Map, which can
 * also be called directly with known values. A failed display-settings call is logged as a warning
 * and becomes nulls, which Map formats as a fallback text.
 */
using System.Runtime.InteropServices;

using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;

namespace CalleRio.Services.Windows;

public sealed class MonitorInventoryReader
{
    private readonly CimQuery cim;
    private readonly IAppLogger logger;

    public MonitorInventoryReader(CimQuery cim, IAppLogger logger)
    {
        this.cim = cim;
        this.logger = logger;
    }

    public ComponentInfo? Read()
    {
        // Only the first monitor row is used. With no row, both names stay null.
        var row = cim.TryGetAll(
            "SELECT ManufacturerName, UserFriendlyName FROM WmiMonitorID",
            @"root\wmi").FirstOrDefault();

        string? manufacturer = null;
        string? friendlyName = null;
        if (row is not null)
        {
            // If a property is not a ushort array, the `as` cast yields null and the decoder
            // returns null.
            manufacturer = DecodeEdidString(row["ManufacturerName"] as ushort[]);
            friendlyName = DecodeEdidString(row["UserFriendlyName"] as ushort[]);
        }

        // The display mode is read even when no WmiMonitorID row exists, so a resolution can still
        // appear without a name.
        var (width, height, hz) = TryGetCurrentDisplaySettings();
        return Map(manufacturer, friendlyName, width, height, hz);
    }

    public static ComponentInfo Map(string? manufacturer, string? friendlyName, int? width, int? height, int? hz)
    {
        // Precedence is the friendly name, then "<manufacturer> display", then null. For example,
        // a blank friendly name with manufacturer "ABC" gives "ABC display".
        string? displayName = !string.IsNullOrWhiteSpace(friendlyName)
            ? friendlyName
            : !string.IsNullOrWhiteSpace(manufacturer) ? $"{manufacturer} display" : null;

        // Both dimensions must be positive. For example, 1920, 1080 and 60 give "1920 × 1080 @
        // 60Hz"; an hz of 0 or null drops the suffix.
        string resolution = width is > 0 && height is > 0 ? $"{width} × {height}" : "Unable to determine";
        string? hzSuffix = hz is > 0 ? $"@ {hz}Hz" : null;

        return new ComponentInfo
        {
            Label = "Monitor",
            Value = hzSuffix is null ? resolution : $"{resolution} {hzSuffix}",
            Detail = displayName,
        };
    }

    /// <summary>
    /// Each ushort is taken as one UTF-16 code unit. Reading stops at the first zero, which pads
    /// the EDID field, and the result is trimmed.
    /// </summary>
    private static string? DecodeEdidString(ushort[]? codes)
    {
        if (codes is null || codes.Length == 0)
        {
            return null;
        }

        char[] chars = [.. codes.TakeWhile(c => c != 0).Select(c => (char)c)];
        // Returns null when the array starts with zero. A field of only spaces trims to an empty
        // string, which Map treats as blank.
        return chars.Length == 0 ? null : new string(chars).Trim();
    }

    // The current resolution and refresh rate come from EnumDisplaySettings (user32.dll) rather than a CIM query.
    public (int? Width, int? Height, int? Hz) TryGetCurrentDisplaySettings()
    {
        try
        {
            // dmSize must hold the marshalled struct size before the call so the API knows how
            // large a DEVMODE it was given.
            var settings = new NativeMethods.DEVMODE { dmSize = (short)Marshal.SizeOf<NativeMethods.DEVMODE>() };
            if (NativeMethods.EnumDisplaySettings(null!, NativeMethods.ENUM_CURRENT_SETTINGS, ref settings))
            {
                return (settings.dmPelsWidth, settings.dmPelsHeight, settings.dmDisplayFrequency);
            }
        }
        catch (Exception ex)
        {
            logger.Warning("Could not read current display settings.", ("error", ex.Message));
        }

        // Reached when the call returns false or throws. Null values make Map show "Unable to
        // determine" with no Hz suffix.
        return (null, null, null);
    }

    private static class NativeMethods
    {
        public const int ENUM_CURRENT_SETTINGS = -1;

        /// <summary>
        /// The struct is marshalled by position, so field order and the two 32-character inline
        /// strings fix where dmPelsWidth and the fields after it are read from.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct DEVMODE
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmDeviceName;

            public short dmSpecVersion, dmDriverVersion, dmSize, dmDriverExtra;
            public int dmFields;
            public int dmPositionX, dmPositionY, dmDisplayOrientation, dmDisplayFixedOutput;
            public short dmColor, dmDuplex, dmYResolution, dmTTOption, dmCollate;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmFormName;

            public short dmLogPixels;
            public int dmBitsPerPel, dmPelsWidth, dmPelsHeight, dmDisplayFlags, dmDisplayFrequency, dmICMMethod, dmICMIntent, dmMediaType, dmDitherType, dmReserved1, dmReserved2, dmPanningWidth, dmPanningHeight;
        }

        [DllImport("user32.dll", EntryPoint = "EnumDisplaySettings", CharSet = CharSet.Ansi)]
        public static extern bool EnumDisplaySettings(string? deviceName, int modeNum, ref DEVMODE devMode);
    }
}
