/*
 * Checks three storage rules: the interface link compared with the expected link, free capacity,
 * and sequential read speed judged against the link, drive health, free space and background load.
 * The helpers fix the drive identifiers and timestamp, and the defaults give a healthy drive that
 * is half free with no background activity.
 */
using CalleRio.Core.Models;
using CalleRio.Core.Rules;

namespace CalleRio.Tests.Core;

public class StorageDiagnosticRulesTests
{
    private static readonly DateTimeOffset Now = new(2025, 6, 1, 12, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// The expected link is always read Directly. Only the current link's detection varies, to test
    /// the unread case.
    /// </summary>
    private static DiagnosticFinding Connection(StorageBusType bus, LinkSpeedRating expected, LinkSpeedRating current, DetectionMethod currentDetection = DetectionMethod.Direct) =>
        StorageDiagnosticRules.EvaluateConnection("1", "Disk", new StorageLinkInfo
        {
            BusType = bus,
            ExpectedLink = expected,
            CurrentLink = current,
            ExpectedLinkDetection = DetectionMethod.Direct,
            CurrentLinkDetection = currentDetection
        }, Now);

    /// <summary>
    /// A null read speed passes no performance result. The other defaults are Good health, 50% free
    /// and background load false.
    /// </summary>
    private static DiagnosticFinding Performance(double? readMbps, LinkSpeedRating? link, DetectionMethod linkDetection, StorageBusType bus,
        HealthStatus? health = HealthStatus.Good, double? freePercent = 50, bool? backgroundLoad = false) =>
        StorageDiagnosticRules.EvaluatePerformance("1", "Disk",
            readMbps is { } mbps ? new StoragePerformanceResult { DriveLetter = "C:", SequentialReadMegabytesPerSecond = mbps } : null,
            link, linkDetection, bus, health, freePercent, backgroundLoad, Now);

    [Fact]
    public void Connection_below_the_expected_link_gets_bus_specific_advice_and_an_unread_link_is_not_judged()
    {
        // A slower SATA link gets SATA wording and cable or port advice. A slower NVMe link gets
        // PCIe wording and M.2 slot advice.
        var sata = Connection(StorageBusType.Sata, LinkSpeedRating.Sata_6Gbps, LinkSpeedRating.Sata_3Gbps);
        Assert.Equal((FindingSeverity.Attention, "The drive appears to be operating below its expected SATA interface speed."), (sata.Severity, sata.Description));
        Assert.Equal("Check SATA cable, motherboard SATA port and controller configuration.", sata.Recommendation);

        var nvme = Connection(StorageBusType.Nvme, LinkSpeedRating.PcieGen4, LinkSpeedRating.PcieGen3);
        Assert.Equal((FindingSeverity.Attention, "The drive appears to be operating below its expected PCIe interface speed."), (nvme.Severity, nvme.Description));
        Assert.StartsWith("Check the M.2 slot used", nvme.Recommendation);

        // A link faster than expected, or equal to it, is not flagged.
        Assert.Equal(FindingSeverity.Informational, Connection(StorageBusType.Nvme, LinkSpeedRating.PcieGen3, LinkSpeedRating.PcieGen4).Severity);
        Assert.Equal(FindingSeverity.Informational, Connection(StorageBusType.Sata, LinkSpeedRating.Sata_6Gbps, LinkSpeedRating.Sata_6Gbps).Severity);

        // When the current link's detection is Unknown, even 1.5 against 6 Gbps is not judged; the
        // result is Informational with Possible confidence.
        var unread = Connection(StorageBusType.Sata, LinkSpeedRating.Sata_6Gbps, LinkSpeedRating.Sata_1_5Gbps, DetectionMethod.Unknown);
        Assert.Equal((FindingSeverity.Informational, ConfidenceLevel.Possible), (unread.Severity, unread.Confidence));
        Assert.Equal("Unable to determine the drive's current interface link speed.", unread.Description);
    }

    [Fact]
    public void Capacity_is_low_only_below_ten_percent_free()
    {
        // 49 GB free of 500 GB is 9.8%, below 10%, so the result is Attention with a
        // recommendation. The evidence uses decimal GB.
        var low = StorageDiagnosticRules.EvaluateCapacity("1", "Disk", "C:", 500_000_000_000, 49_000_000_000, Now);
        Assert.Equal((FindingSeverity.Attention, "This drive is nearly full."), (low.Severity, low.Description));
        Assert.Equal("49 GB free (9.8% of capacity).", low.Evidence);
        Assert.NotNull(low.Recommendation);

        // Exactly 10% free is Informational with no recommendation.
        var tenPercent = StorageDiagnosticRules.EvaluateCapacity("1", "Disk", "C:", 500_000_000_000, 50_000_000_000, Now);
        Assert.Equal((FindingSeverity.Informational, (string?)null), (tenPercent.Severity, tenPercent.Recommendation));

        // Zero capacity cannot give a percentage, so confidence drops to Possible.
        var noCapacity = StorageDiagnosticRules.EvaluateCapacity("1", "Disk", "C:", 0, 0, Now);
        Assert.Equal((FindingSeverity.Informational, ConfidenceLevel.Possible), (noCapacity.Severity, noCapacity.Confidence));
    }

    [Fact]
    public void Read_speed_below_the_link_range_is_flagged_unless_background_activity_explains_it()
    {
        // No result reads "Not tested yet." 350 MB/s on a 6 Gbps SATA link is normal while 340 is
        // flagged, so the threshold lies between them.
        Assert.Equal("Not tested yet.", Performance(null, LinkSpeedRating.Sata_6Gbps, DetectionMethod.Direct, StorageBusType.Sata).Description);
        Assert.Equal(FindingSeverity.Informational, Performance(350, LinkSpeedRating.Sata_6Gbps, DetectionMethod.Direct, StorageBusType.Sata).Severity);

        // The explanations are built from the inputs: the health warning, 5% free, and the unknown
        // (null) background load. Thermal throttling and controller or cable/port limitations
        // follow them.
        var slow = Performance(340, LinkSpeedRating.Sata_6Gbps, DetectionMethod.Direct, StorageBusType.Sata,
            health: HealthStatus.Attention, freePercent: 5, backgroundLoad: null);
        Assert.Equal((FindingSeverity.Attention, "Observed read performance is lower than expected for this drive's interface."), (slow.Severity, slow.Description));
        Assert.Equal("Possible explanations include the drive is reporting a health warning, the drive has very little free space, "
            + "background disk activity during the test, thermal throttling, controller or cable/port limitations. This does not identify a single cause.", slow.Recommendation);
        // 140 MB/s on a 3 Gbps link mentions the slower SATA generation.
        Assert.Contains("slower SATA generation", Performance(140, LinkSpeedRating.Sata_3Gbps, DetectionMethod.Direct, StorageBusType.Sata).Recommendation);

        // A known background load turns the same 340 MB/s into an Informational note.
        var busy = Performance(340, LinkSpeedRating.Sata_6Gbps, DetectionMethod.Direct, StorageBusType.Sata, backgroundLoad: true);
        Assert.Equal((FindingSeverity.Informational, "Background disk activity may have affected this performance measurement."), (busy.Severity, busy.Description));

        // With the link unread, 50 MB/s is Attention on SATA but Informational on NVMe.
        var unknownSataLink = Performance(50, null, DetectionMethod.Unknown, StorageBusType.Sata);
        Assert.Equal((FindingSeverity.Attention, "Possible storage connection/performance issue."), (unknownSataLink.Severity, unknownSataLink.Description));
        Assert.Equal(FindingSeverity.Informational, Performance(50, null, DetectionMethod.Unknown, StorageBusType.Nvme).Severity);
    }
}
