using System.Runtime.Versioning;

namespace CalleRio.Services.Windows.Diagnostics;

/// <summary>
/// Gates the battery module's applicability on local CIM evidence: a machine that reports at
/// least one Win32_Battery instance is treated as a laptop. A batteryless machine, or one whose
/// battery cannot be read through CIM, is treated as not applicable.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class SystemChassisReader
{
    private readonly CimQuery _cim;

    /// <summary>Initializes the reader.</summary>
    public SystemChassisReader(CimQuery cim)
    {
        _cim = cim;
    }

    /// <summary>
    /// Whether the current machine is a laptop, judged from local CIM evidence only. Battery
    /// presence is the single detection signal: no battery → not applicable; ≥ 1 battery → applicable.
    /// Returns <c>false</c> when CIM returns no batteries.
    /// </summary>
    public bool IsLikelyLaptop()
    {
        // A CIM failure is handled like an empty result here, so an unreadable battery also
        // answers false.
        var batteries = _cim.TryGetAll("SELECT DeviceID FROM Win32_Battery");
        // Any battery count of one or more counts as a laptop; the DeviceID values themselves are
        // never inspected.
        return batteries.Count > 0;
    }
}
