/*
 * Builds network findings from adapter records gathered elsewhere. It produces one presence
 * finding for the whole adapter list and, for each adapter, an optional link-speed finding.
 * EvaluateAdapterPresence sorts the list into three cases: empty, all disabled, or some enabled.
 * EvaluateLinkSpeed skips adapters that are not usable, then separates unknown speed, low Ethernet
 * speed and ordinary speed. FormatSpeed supplies the Mbps/Gbps text, and every finding carries the
 * caller's timestamp and the class name as its source.
 */
using System;
using System.Collections.Generic;
using CalleRio.Core.Models;

namespace CalleRio.Core.Rules;

/// <summary>
/// Turns already-collected network-adapter data into plain-language findings. Pure
/// functions — no I/O, no registry/PnP/event access, no physical measurement of any
/// kind. This never measures real throughput, latency, jitter or packet loss: a target
/// system reports the adapter's *configured/negotiated* link speed, which is
/// a factual diagnostic observation — not an internet-speed test. A genuinely low value
/// (for example a 100 Mbps Ethernet link) is reported as a *possible* support concern,
/// clearly worded as uncertain — never an assertion that the cable/adapter/hardware is
/// definitely faulty (many systems genuinely negotiate 100 Mbps).
/// </summary>
public static class NetworkDiagnosticRules
{
    /// <summary>
    /// Every finding from this class uses the class name as its Source, so renaming the class
    /// changes that value on all of them.
    /// </summary>
    private const string Source = nameof(NetworkDiagnosticRules);
    /// <summary>
    /// The comparison below uses &lt;=, so exactly 100_000_000 bps counts as low and gets an
    /// Attention finding, while 1 Gbps does not.
    /// </summary>
    private const long LowEthernetSpeedBps = 100_000_000; // 100 Mbps

    /// <summary>
    /// All three branches share the FindingId "network-adapter", so callers get exactly one
    /// presence finding whatever the outcome; adapters must not be null.
    /// </summary>
    public static DiagnosticFinding EvaluateAdapterPresence(IReadOnlyList<NetworkAdapterInfo> adapters, DateTimeOffset now)
    {
        if (adapters.Count == 0)
        {
            return new DiagnosticFinding
            {
                FindingId = "network-adapter",
                Category = DiagnosticCategory.Network,
                Title = "Network Adapter",
                Description = "No network adapter was detected.",
                Evidence = "No physical network adapter was reported by Windows.",
                Confidence = ConfidenceLevel.Certain,
                Severity = FindingSeverity.Attention,
                Recommendation = "Check that a network adapter is installed and enabled.",
                RequiresConfirmation = false,
                Timestamp = now,
                Source = Source
            };
        }

        // Keeps the input order, so the names in Evidence appear in the order the adapters were
        // supplied.
        var enabled = new List<NetworkAdapterInfo>();
        foreach (var adapter in adapters) if (adapter.IsEnabled) enabled.Add(adapter);

        if (enabled.Count == 0)
        {
            // Every adapter is disabled at this point, so the whole list is named; duplicate names
            // are repeated as they are.
            var names = new List<string>();
            foreach (var adapter in adapters) names.Add(adapter.Name);

            return new DiagnosticFinding
            {
                FindingId = "network-adapter",
                Category = DiagnosticCategory.Network,
                Title = "Network Adapter",
                Description = "No network adapter is currently enabled.",
                Evidence = "Detected but disabled: " + string.Join(", ", names) + ".",
                Confidence = ConfidenceLevel.Certain,
                Severity = FindingSeverity.Attention,
                Recommendation = "Enable a network adapter in Windows if you need network connectivity.",
                RequiresConfirmation = false,
                Timestamp = now,
                Source = Source
            };
        }

        var enabledNames = new List<string>();
        foreach (var adapter in enabled) enabledNames.Add(adapter.Name);

        // Unlike the two Attention cases, this informational result sets no Recommendation.
        return new DiagnosticFinding
        {
            FindingId = "network-adapter",
            Category = DiagnosticCategory.Network,
            Title = "Network Adapter",
            Description = $"{enabled.Count} active network adapter(s) detected.",
            Evidence = "Enabled: " + string.Join(", ", enabledNames) + ".",
            Confidence = ConfidenceLevel.Certain,
            Severity = FindingSeverity.Informational,
            RequiresConfirmation = false,
            Timestamp = now,
            Source = Source
        };
    }

    /// <summary>
    /// adapterIndex goes into the FindingId, so callers must pass a distinct index per adapter to
    /// keep the IDs unique.
    /// </summary>
    public static DiagnosticFinding? EvaluateLinkSpeed(NetworkAdapterInfo adapter, int adapterIndex, DateTimeOffset now)
    {
        // IsConnected is tri-state here: null (unknown) is treated the same as false, and no
        // finding is returned.
        if (!adapter.IsEnabled || adapter.IsConnected != true)
        {
            return null;
        }

        var findingId = $"network-{adapterIndex}-link-speed";

        // "is not > 0" matches null, zero and negative values, and all three are reported as an
        // undetermined speed.
        if (adapter.SpeedBps is not > 0)
        {
            return new DiagnosticFinding
            {
                FindingId = findingId,
                Category = DiagnosticCategory.Network,
                Title = "Network Link Speed",
                Description = "The current link speed could not be determined.",
                Evidence = $"Adapter: {adapter.Name}. Windows did not report a current link speed.",
                Confidence = ConfidenceLevel.Possible,
                Severity = FindingSeverity.Informational,
                RequiresConfirmation = false,
                Timestamp = now,
                Source = Source
            };
        }

        var speedText = FormatSpeed(adapter.SpeedBps.Value);

        // Only Ethernet is checked against the threshold; a Wi-Fi adapter at any speed falls
        // through to the informational result.
        if (adapter.Kind == NetworkAdapterKind.Ethernet && adapter.SpeedBps.Value <= LowEthernetSpeedBps)
        {
            return new DiagnosticFinding
            {
                FindingId = findingId,
                Category = DiagnosticCategory.Network,
                Title = "Possible Network Link Speed Limitation",
                Description = $"The Ethernet adapter is currently connected at {speedText}.",
                Evidence = $"Adapter: {adapter.Name}. Current negotiated link speed: {speedText}.",
                Confidence = ConfidenceLevel.Possible,
                Severity = FindingSeverity.Attention,
                Recommendation = "Check the Ethernet cable, router/switch port and adapter configuration if you expected a higher link speed.",
                RequiresConfirmation = false,
                Timestamp = now,
                Source = Source
            };
        }

        // The Evidence text labels any kind other than WiFi as "Ethernet".
        return new DiagnosticFinding
        {
            FindingId = findingId,
            Category = DiagnosticCategory.Network,
            Title = "Network Link Speed",
            Description = $"Current link speed is {speedText}.",
            Evidence = $"Adapter: {adapter.Name} ({(adapter.Kind == NetworkAdapterKind.WiFi ? "Wi-Fi" : "Ethernet")}). Current negotiated link speed: {speedText}.",
            Confidence = ConfidenceLevel.Certain,
            Severity = FindingSeverity.Informational,
            RequiresConfirmation = false,
            Timestamp = now,
            Source = Source
        };
    }

    /// <summary>
    /// Values are decimal and rounded to at most one decimal place. For example, 2_500_000_000
    /// gives "2.5 Gbps", 866_700_000 gives "866.7 Mbps", and 10_000 gives "0 Mbps".
    /// </summary>
    private static string FormatSpeed(long bps)
    {
        if (bps >= 1_000_000_000)
        {
            return $"{bps / 1_000_000_000.0:0.#} Gbps";
        }

        return $"{bps / 1_000_000.0:0.#} Mbps";
    }
}
