/*
 * Checks network link-speed and adapter-presence findings. The adapter helper defaults to
 * connected and enabled, so each case changes only the field under test.
 */
using CalleRio.Core.Models;
using CalleRio.Core.Rules;

namespace CalleRio.Tests.Core;

public class NetworkDiagnosticRulesTests
{
    private static readonly DateTimeOffset Now = new(2025, 6, 1, 12, 0, 0, TimeSpan.Zero);

    private static NetworkAdapterInfo Adapter(string name, NetworkAdapterKind kind, long? speedBps, bool? connected = true, bool enabled = true) =>
        new() { Name = name, Kind = kind, SpeedBps = speedBps, IsConnected = connected, IsEnabled = enabled };

    [Fact]
    public void Only_a_connected_ethernet_link_at_100_Mbps_or_less_is_flagged()
    {
        // A connected Ethernet link at 10 Mbps is Attention. The index argument 0 appears in the
        // FindingId.
        var slowEthernet = NetworkDiagnosticRules.EvaluateLinkSpeed(Adapter("LAN", NetworkAdapterKind.Ethernet, 10_000_000), 0, Now)!;
        Assert.Equal((FindingSeverity.Attention, "The Ethernet adapter is currently connected at 10 Mbps."), (slowEthernet.Severity, slowEthernet.Description));
        Assert.Equal("network-0-link-speed", slowEthernet.FindingId);

        // 1,000,000,000 bps is written as 1 Gbps and is not flagged.
        var gigabit = NetworkDiagnosticRules.EvaluateLinkSpeed(Adapter("LAN", NetworkAdapterKind.Ethernet, 1_000_000_000), 1, Now)!;
        Assert.Equal((FindingSeverity.Informational, "Current link speed is 1 Gbps."), (gigabit.Severity, gigabit.Description));

        // Wi-Fi at 54 Mbps is not flagged. The evidence gives the name, the kind label and the
        // speed in Mbps.
        var slowWifi = NetworkDiagnosticRules.EvaluateLinkSpeed(Adapter("WLAN", NetworkAdapterKind.WiFi, 54_000_000), 2, Now)!;
        Assert.Equal(FindingSeverity.Informational, slowWifi.Severity);
        Assert.Equal("Adapter: WLAN (Wi-Fi). Current negotiated link speed: 54 Mbps.", slowWifi.Evidence);

        // An Other kind adapter at 10 Mbps is not flagged. A speed of 0 lowers confidence to
        // Possible.
        Assert.Equal(FindingSeverity.Informational, NetworkDiagnosticRules.EvaluateLinkSpeed(Adapter("VPN", NetworkAdapterKind.Other, 10_000_000), 3, Now)!.Severity);
        Assert.Equal(ConfidenceLevel.Possible, NetworkDiagnosticRules.EvaluateLinkSpeed(Adapter("LAN", NetworkAdapterKind.Ethernet, 0), 4, Now)!.Confidence);
        // An unknown connection state or a disabled adapter produces no finding at all.
        Assert.Null(NetworkDiagnosticRules.EvaluateLinkSpeed(Adapter("LAN", NetworkAdapterKind.Ethernet, 10_000_000, connected: null), 5, Now));
        Assert.Null(NetworkDiagnosticRules.EvaluateLinkSpeed(Adapter("LAN", NetworkAdapterKind.Ethernet, 10_000_000, enabled: false), 6, Now));
    }

    [Fact]
    public void Presence_needs_at_least_one_enabled_adapter()
    {
        // An empty list is Attention.
        var none = NetworkDiagnosticRules.EvaluateAdapterPresence([], Now);
        Assert.Equal((FindingSeverity.Attention, "No network adapter was detected."), (none.Severity, none.Description));

        // When every adapter is disabled, the result is Attention and the evidence lists the
        // disabled names in input order, separated by commas.
        var disabled = NetworkDiagnosticRules.EvaluateAdapterPresence(
            [Adapter("LAN", NetworkAdapterKind.Ethernet, null, enabled: false), Adapter("WLAN", NetworkAdapterKind.WiFi, null, enabled: false)], Now);
        Assert.Equal((FindingSeverity.Attention, "Detected but disabled: LAN, WLAN."), (disabled.Severity, disabled.Evidence));

        // One enabled adapter is enough. The count and the evidence name only enabled adapters.
        var oneEnabled = NetworkDiagnosticRules.EvaluateAdapterPresence(
            [Adapter("LAN", NetworkAdapterKind.Ethernet, null, enabled: false), Adapter("WLAN", NetworkAdapterKind.WiFi, null)], Now);
        Assert.Equal((FindingSeverity.Informational, "1 active network adapter(s) detected.", "Enabled: WLAN."), (oneEnabled.Severity, oneEnabled.Description, oneEnabled.Evidence));
    }
}
