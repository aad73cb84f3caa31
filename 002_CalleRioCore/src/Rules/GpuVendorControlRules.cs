/*
 * Builds a fixed list of five vendor control capabilities for one GPU: core clock, memory clock,
 * voltage, power limit and fan control. Each entry starts from a TuningCapabilityRules evaluation
 * that uses the same GPU classification and laptop and desktop flags. Project then copies that
 * result onto a VendorControlCapability tagged with the vendor and control type.
 */
using CalleRio.Core.Models;

namespace CalleRio.Core.Rules;

public static class GpuVendorControlRules
{
    public static IReadOnlyList<VendorControlCapability> BuildControlCapabilities(
        GpuVendor vendor,
        GpuClassification gpu,
        bool isLaptop,
        bool isDesktop)
    {
        // List order is the order callers receive. The fan control entry is evaluated with the
        // fan-curve capability type.
        return
        [
            Project(TuningCapabilityRules.EvaluateGpuClock(TuningCapabilityType.GpuCoreClock, gpu, isLaptop, isDesktop), vendor, VendorControlType.CoreClock),
            Project(TuningCapabilityRules.EvaluateGpuClock(TuningCapabilityType.GpuMemoryClock, gpu, isLaptop, isDesktop), vendor, VendorControlType.MemoryClock),
            Project(TuningCapabilityRules.EvaluateGpuVoltage(gpu, isLaptop, isDesktop), vendor, VendorControlType.Voltage),
            Project(TuningCapabilityRules.EvaluateGpuPowerLimit(gpu, isLaptop, isDesktop), vendor, VendorControlType.PowerLimit),
            Project(TuningCapabilityRules.EvaluateGpuFan(TuningCapabilityType.GpuFanCurve, gpu, isLaptop, isDesktop), vendor, VendorControlType.FanControl),
        ];
    }

    /// <summary>
    /// Every field is carried over unchanged from the tuning result, except that RiskLevel is
    /// stored as Risk.
    /// </summary>
    private static VendorControlCapability Project(TuningCapability source, GpuVendor vendor, VendorControlType controlType)
        => new()
        {
            Vendor = vendor,
            ControlType = controlType,
            Status = source.Status,
            Evidence = source.Evidence,
            Source = source.Source,
            RequiresVendorSoftware = source.RequiresVendorSoftware,
            RequiresAdmin = source.RequiresAdmin,
            Risk = source.RiskLevel,
            Reversible = source.Reversible,
            Confidence = source.Confidence,
        };
}
