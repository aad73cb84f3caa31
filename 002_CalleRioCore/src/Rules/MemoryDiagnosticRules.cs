/*
 * Produces memory DiagnosticFinding records: installed capacity, current pressure from available
 * versus total bytes, module speed consistency with per-module descriptions, a fixed channel-mode
 * notice, and a hardware error log count. Each method builds its finding from its arguments and
 * the supplied timestamp. Each uses a fixed FindingId per topic, the Memory category, and this
 * class's name as Source. Severity rises to Attention only for under 10% available memory, more
 * than one distinct known module speed, or a positive error count.
 */
using CalleRio.Core.Models;

namespace CalleRio.Core.Rules;

public static class MemoryDiagnosticRules
{
    private const string Source = nameof(MemoryDiagnosticRules);
    /// <summary>
    /// Compared with a strict less-than, so exactly 10% available counts as normal.
    /// </summary>
    private const double LowAvailableFraction = 0.10;

    /// <summary>
    /// Bytes are converted to GiB with at most one decimal: 17,179,869,184 bytes gives "16 GB".
    /// moduleCount is reported as given and is not checked against totalBytes.
    /// </summary>
    public static DiagnosticFinding EvaluateCapacity(long totalBytes, int moduleCount, DateTimeOffset now)
    {
        var gb = totalBytes / (1024.0 * 1024 * 1024);
        return new DiagnosticFinding
        {
            FindingId = "memory-capacity",
            Category = DiagnosticCategory.Memory,
            Title = "Memory Capacity",
            Description = $"{gb:0.#} GB of memory is installed across {moduleCount} module(s).",
            Evidence = $"Installed: {gb:0.#} GB ({moduleCount} module(s)).",
            Confidence = ConfidenceLevel.Certain,
            Severity = FindingSeverity.Informational,
            RequiresConfirmation = false,
            Timestamp = now,
            Source = Source,
        };
    }

    public static DiagnosticFinding EvaluatePressure(long totalBytes, long availableBytes, DateTimeOffset now)
    {
        const string findingId = "memory-pressure";

        // This guard prevents dividing by zero or a negative total in the fraction below.
        if (totalBytes <= 0)
        {
            return new DiagnosticFinding
            {
                FindingId = findingId,
                Category = DiagnosticCategory.Memory,
                Title = "Memory Usage",
                Description = "Unable to determine current memory usage.",
                Evidence = "Windows did not report usable memory totals.",
                Confidence = ConfidenceLevel.Possible,
                Severity = FindingSeverity.Informational,
                RequiresConfirmation = false,
                Timestamp = now,
                Source = Source,
            };
        }

        // With 16 GiB total, 1.2 GiB available gives 0.075, below 0.10, so the finding is
        // Attention. 2 GiB available gives 0.125, which is normal. Available bytes above the total
        // are not clamped.
        var availableFraction = (double)availableBytes / totalBytes;
        var totalGb = totalBytes / (1024.0 * 1024 * 1024);
        var availableGb = availableBytes / (1024.0 * 1024 * 1024);

        if (availableFraction < LowAvailableFraction)
        {
            return new DiagnosticFinding
            {
                FindingId = findingId,
                Category = DiagnosticCategory.Memory,
                Title = "Memory Usage",
                Description = "Memory usage is currently high.",
                Evidence = $"Installed: {totalGb:0.#} GB. Available: {availableGb:0.#} GB.",
                Confidence = ConfidenceLevel.Certain,
                Severity = FindingSeverity.Attention,
                Recommendation = "High memory usage may affect multitasking performance. This is commonly caused by open applications using memory, not a hardware problem.",
                RequiresConfirmation = false,
                Timestamp = now,
                Source = Source,
            };
        }

        return new DiagnosticFinding
        {
            FindingId = findingId,
            Category = DiagnosticCategory.Memory,
            Title = "Memory Usage",
            Description = "Memory usage is at a normal level.",
            Evidence = $"Installed: {totalGb:0.#} GB. Available: {availableGb:0.#} GB.",
            Confidence = ConfidenceLevel.Certain,
            Severity = FindingSeverity.Informational,
            RequiresConfirmation = false,
            Timestamp = now,
            Source = Source,
        };
    }

    /// <summary>
    /// An empty list gives a Possible "no details" finding. Otherwise only positive configured
    /// speeds are compared, after de-duplication. Speeds 3200, 3200, 2666 give two distinct values
    /// and Attention. Speeds 3200 plus one unknown give a single value and the consistent finding.
    /// </summary>
    public static DiagnosticFinding EvaluateModuleConfiguration(IReadOnlyList<RamModuleInfo> modules, DateTimeOffset now)
    {
        const string findingId = "memory-module-configuration";

        if (modules.Count == 0)
        {
            return new DiagnosticFinding
            {
                FindingId = findingId,
                Category = DiagnosticCategory.Memory,
                Title = "Memory Module Configuration",
                Description = "No module details were reported.",
                Evidence = "Windows did not report individual memory module information.",
                Confidence = ConfidenceLevel.Possible,
                Severity = FindingSeverity.Informational,
                RequiresConfirmation = false,
                Timestamp = now,
                Source = Source,
            };
        }

        var speeds = modules
            .Where(m => m.ConfiguredSpeedMTs is > 0)
            .Select(m => m.ConfiguredSpeedMTs!.Value)
            .Distinct()
            .ToList();

        // Descriptions cover every module, including those left out of the speed comparison.
        var moduleDescriptions = modules.Select(Describe).ToList();

        if (speeds.Count > 1)
        {
            return new DiagnosticFinding
            {
                FindingId = findingId,
                Category = DiagnosticCategory.Memory,
                Title = "Memory Module Configuration",
                Description = "Memory modules are operating with different reported speeds.",
                Evidence = "Modules: " + string.Join("; ", moduleDescriptions) + ".",
                Confidence = ConfidenceLevel.Possible,
                Severity = FindingSeverity.Attention,
                Recommendation = "Mixed module speeds are not necessarily a problem — the platform runs all modules at the slowest module's speed — but matching modules is recommended for best performance.",
                RequiresConfirmation = false,
                Timestamp = now,
                Source = Source,
            };
        }

        return new DiagnosticFinding
        {
            FindingId = findingId,
            Category = DiagnosticCategory.Memory,
            Title = "Memory Module Configuration",
            Description = $"{modules.Count} memory module(s) detected, all reporting a consistent speed.",
            Evidence = "Modules: " + string.Join("; ", moduleDescriptions) + ".",
            Confidence = ConfidenceLevel.Certain,
            Severity = FindingSeverity.Informational,
            RequiresConfirmation = false,
            Timestamp = now,
            Source = Source,
        };
    }

    /// <summary>
    /// Formats one module as "slot: capacity @ speed", for example "DIMM 1: 8 GB @ 3200 MT/s". A
    /// missing locator, a non-positive capacity or a non-positive speed is replaced by an "unknown"
    /// placeholder.
    /// </summary>
    private static string Describe(RamModuleInfo m)
    {
        var capacity = m.CapacityBytes is > 0
            ? $"{m.CapacityBytes.Value / (1024.0 * 1024 * 1024):0.#} GB"
            : "unknown capacity";

        var speed = m.ConfiguredSpeedMTs is > 0
            ? $"{m.ConfiguredSpeedMTs} MT/s"
            : "unknown speed";

        var slot = m.DeviceLocator ?? "unknown slot";

        return $"{slot}: {capacity} @ {speed}";
    }

    /// <summary>
    /// Always returns the same Possible, Informational finding. Only the timestamp varies.
    /// </summary>
    public static DiagnosticFinding EvaluateChannelMode(DateTimeOffset now)
    {
        return new DiagnosticFinding
        {
            FindingId = "memory-channel-mode",
            Category = DiagnosticCategory.Memory,
            Title = "Memory Channel Mode",
            Description = "Memory channel mode unavailable.",
            Evidence = "Windows does not expose a documented API for actual memory channel/interleave configuration; module count alone is not sufficient evidence to claim dual-channel operation.",
            Confidence = ConfidenceLevel.Possible,
            Severity = FindingSeverity.Informational,
            RequiresConfirmation = false,
            Timestamp = now,
            Source = Source,
        };
    }

    /// <summary>
    /// A null count means the log could not be read, and gives a Possible finding. A positive count
    /// gives Attention with a recommendation. The 30-day wording is fixed text, and this method
    /// does not check the window the count covers.
    /// </summary>
    public static DiagnosticFinding EvaluateHardwareErrorLog(int? recentWheaEventCount, DateTimeOffset now)
    {
        const string findingId = "memory-hardware-error-log";

        if (recentWheaEventCount is null)
        {
            return new DiagnosticFinding
            {
                FindingId = findingId,
                Category = DiagnosticCategory.Memory,
                Title = "Hardware Error Log",
                Description = "Hardware error log information could not be read.",
                Evidence = "The Windows System event log (Microsoft-Windows-WHEA-Logger) could not be queried.",
                Confidence = ConfidenceLevel.Possible,
                Severity = FindingSeverity.Informational,
                RequiresConfirmation = false,
                Timestamp = now,
                Source = Source,
            };
        }

        // Zero, and any negative count, fall through to the "no events" finding, which is rated
        // Likely rather than Certain.
        if (recentWheaEventCount.Value > 0)
        {
            return new DiagnosticFinding
            {
                FindingId = findingId,
                Category = DiagnosticCategory.Memory,
                Title = "Hardware Error Log",
                Description = $"Windows logged {recentWheaEventCount.Value} hardware error event(s) in the last 30 days.",
                Evidence = "Source: Windows System event log, provider Microsoft-Windows-WHEA-Logger. These events can originate from memory, CPU, or platform hardware — Windows does not identify the specific component in this log alone.",
                Confidence = ConfidenceLevel.Certain,
                Severity = FindingSeverity.Attention,
                Recommendation = "Have this system's hardware inspected — repeated hardware error log entries can indicate a memory, CPU, or platform issue.",
                RequiresConfirmation = false,
                Timestamp = now,
                Source = Source,
            };
        }

        return new DiagnosticFinding
        {
            FindingId = findingId,
            Category = DiagnosticCategory.Memory,
            Title = "Hardware Error Log",
            Description = "No hardware error events were found in the last 30 days.",
            Evidence = "Source: Windows System event log, provider Microsoft-Windows-WHEA-Logger.",
            Confidence = ConfidenceLevel.Likely,
            Severity = FindingSeverity.Informational,
            RequiresConfirmation = false,
            Timestamp = now,
            Source = Source,
        };
    }
}
