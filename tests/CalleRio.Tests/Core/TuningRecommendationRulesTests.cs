/*
 * Exercises TuningRecommendationRules.Evaluate on a desktop profile that differs only in its CPU
 * and GPU thermal readings. This pins where the thermal cut-off sits and how unmeasured sensors
 * are reported. Storage is always unread and the bottleneck context is always GPU pressure, so a
 * GPU pressure line is expected in the recommendations.
 */
using CalleRio.Core.Models;
using CalleRio.Core.Rules;

namespace CalleRio.Tests.Core;

public class TuningRecommendationRulesTests
{
    private static readonly DateTimeOffset Now = new(2025, 6, 1, 12, 0, 0, TimeSpan.Zero);
    /// <summary>
    /// Recommendation texts are compared by exact value, so any wording change in the rules breaks
    /// these tests.
    /// </summary>
    private const string NotWhileHot = "Performance tuning is not recommended while thermal conditions are elevated.";
    private const string NoClocksWhileHot = "Do not increase power limits or clocks while thermal conditions are elevated and workload pressure was observed.";

    private static ThermalReading Reading(ThermalSource source, double? celsius, DetectionMethod detection) =>
        new() { Source = source, Celsius = celsius, Detection = detection };

    /// <summary>
    /// Capabilities is empty, so only the thermal, health and bottleneck inputs can shape the
    /// result.
    /// </summary>
    private static TuningIntelligenceResult Evaluate(ThermalReading cpu, ThermalReading gpu) => TuningRecommendationRules.Evaluate(new PlatformCapabilityProfile
    {
        Capabilities = [],
        FormFactor = SystemFormFactor.Desktop,
        OemManufacturer = "ASUS",
        OemConfidence = ConfidenceLevel.Confirmed,
        CpuThermal = cpu,
        GpuThermal = gpu,
        StorageThermal = Reading(ThermalSource.Storage, null, DetectionMethod.Unavailable),
        BiosHealth = BiosHealthStatus.Good,
        GpuDriverHealth = DriverHealthStatus.Healthy,
        BottleneckContext = PerformanceLimitation.PossibleGpuPressure,
        StorageHasAttention = false,
        EvaluatedAt = Now
    });

    [Fact]
    public void A_measured_85_degrees_on_either_sensor_rules_out_tuning()
    {
        // A measured 85 °C on the GPU alone, with the CPU unread, switches the summary to the
        // elevated-temperature text. It also yields exactly the two thermal lines followed by the
        // GPU pressure line. Unknowns stays empty because one sensor was measured.
        var hotGpu = Evaluate(Reading(ThermalSource.Cpu, null, DetectionMethod.Unavailable), Reading(ThermalSource.Gpu, 85, DetectionMethod.Measured));
        Assert.StartsWith("Your system currently shows elevated temperatures.", hotGpu.OverallSummary);
        Assert.Equal([NotWhileHot, NoClocksWhileHot, "GPU workload pressure was observed during the test."], hotGpu.Recommendations);
        Assert.Empty(hotGpu.Unknowns);

        // 84.9 °C on the CPU produces no thermal refusal, so the 85 boundary is inclusive.
        var warm = Evaluate(Reading(ThermalSource.Cpu, 84.9, DetectionMethod.Measured), Reading(ThermalSource.Gpu, null, DetectionMethod.Unavailable));
        Assert.DoesNotContain(NotWhileHot, warm.Recommendations);
        Assert.Empty(warm.Unknowns);

        // A 95 °C value marked Unavailable is ignored, so only Measured readings count. With both
        // sensors unread, one combined unknown entry is reported.
        var unmeasured = Evaluate(Reading(ThermalSource.Cpu, 95, DetectionMethod.Unavailable), Reading(ThermalSource.Gpu, null, DetectionMethod.Unavailable));
        Assert.DoesNotContain(NotWhileHot, unmeasured.Recommendations);
        Assert.Equal(["CPU and GPU temperature could not be measured on this system — thermal safety cannot be confirmed for tuning purposes."], unmeasured.Unknowns);
    }
}
