/*
 * Returns an Attention finding only when an exactly detected temperature of at least 85°C
 * coincides with utilization of at least 80 percent, and null otherwise. The reading's source
 * picks the finding's label, id and category.
 */
using CalleRio.Core.Models;
namespace CalleRio.Core.Rules;

/// <summary>Correlates an observed temperature with performance. Only reports the high-temperature combination;
/// does not attempt to confirm or rule out hardware damage.</summary>
public static class ThermalCorrelationRules
{
    private const string Source = "ThermalCorrelationRules";
    private const double HighTemperatureCelsius = 85.0;
    private const double HighUtilizationPercent = 80.0;

    public static DiagnosticFinding? EvaluateCorrelation(ThermalReading reading, double? utilizationPercent, DateTimeOffset now)
    {
        // Anything but Exact detection is rejected, even when a Celsius value is present.
        if (reading.Detection != DetectionMethod.Exact || reading.Celsius is not { } temperature || temperature < HighTemperatureCelsius)
        {
            return null;
        }
        // Example: 90°C at 85% utilization yields a finding, while 90°C with utilization null or
        // 79.9 returns null.
        if (utilizationPercent is not { } utilization || utilization < HighUtilizationPercent)
        {
            return null;
        }

        var sourceName = reading.Source switch
        {
            ThermalSource.Cpu => "CPU",
            ThermalSource.Gpu => "GPU",
            _ => "component"
        };

        // The id embeds the lowercased enum name, for example correlation-thermal-gpu, so each
        // source gets its own id. Every source other than Gpu is filed under Processor.
        return new DiagnosticFinding
        {
            FindingId = $"correlation-thermal-{reading.Source.ToString().ToLowerInvariant()}",
            Category = reading.Source == ThermalSource.Gpu ? DiagnosticCategory.Graphics : DiagnosticCategory.Processor,
            Title = $"{sourceName} Thermal Correlation",
            Description = $"{sourceName} performance may be affected by thermal conditions.",
            Evidence = $"Temperature: {temperature:0}°C while utilization was {utilization:0}%.",
            Confidence = ConfidenceLevel.Likely,
            Severity = FindingSeverity.Attention,
            Recommendation = "Check that airflow/fans/vents are unobstructed and dust-free.",
            RequiresConfirmation = false,
            Timestamp = now,
            Source = Source
        };
    }
}
