/*
 * Turns storage readings that have already been collected for one physical disk into
 * DiagnosticFinding records, one per check: connection link, health, temperature, per-volume free
 * space, and measured read speed. Each public Evaluate method builds its finding id from
 * "storage-{diskId}-…" and its title from a label, normally the one made by BuildDriveLabel. When
 * the input is missing or was not detected directly, it returns a Possible-confidence,
 * Informational finding; otherwise it picks severity and confidence from the value. The class
 * keeps no mutable state, only constants and private lookup helpers for rank, display text and
 * expected MB/s ranges. EvaluatePerformance takes link, health, free-space and background-load
 * context as parameters, so callers feed it what the other checks used.
 */
using System;
using System.Collections.Generic;
using CalleRio.Core.Models;

namespace CalleRio.Core.Rules;

/// <summary>
/// Pure evaluation of storage (connection link speed, health) for one specific drive — no WMI, no
/// Windows services — so every decision is independently unit-testable and traceable to exactly the
/// required evidence contract. Always attributes findings to the physical DISK (by its real
/// identifier, e.g. diskId/serial/friendly name), never a file extension, drive letter, or
/// arbitrary parse index, since multiple drives of the same type commonly share nearly identical WMI
/// properties, and drive letters/partitions are not a stable identity for a physical drive.
/// </summary>
public static class StorageDiagnosticRules
{
    /// <summary>
    /// Written into the Source field of every finding this class returns, so findings can be traced
    /// back to these rules.
    /// </summary>
    private const string Source = "StorageDiagnosticRules";
    /// <summary>
    /// MB/s floor used only when no expected range exists for the reported link and the bus is SATA
    /// with a link that was not directly detected. It equals the low bound of the SATA 1.5 Gb/s
    /// range below.
    /// </summary>
    private const double SataSanityFloorMegabytesPerSecond = 60d;

    /// <summary>
    /// Full differentiator for this user-reported disk model — model/interface names alone are
    /// suggestive but never sufficient to identify one drive among several similar ones (for example
    /// multiple Samsung 870 drives). <paramref name="diskId"/> is whatever real unique identifier
    /// the caller has available (a stable platform id, disk number, or hardware serial) — never a
    /// model name, serial alone, drive letter, or partition for this purpose.
    /// </summary>
    public static string BuildDriveLabel(string friendlyName, string diskId)
        => $"{friendlyName} (Disk {diskId})";

    /// <summary>
    /// Evaluate the current negotiated link against the drive's expected interface speed (SATA link
    /// downgrade, NVMe PCIe link speed). Returns an unable-to-determine finding — never a guessed
    /// speed — when either value is unavailable or was not detected directly.
    /// </summary>
    public static DiagnosticFinding EvaluateConnection(
        string diskId,
        string driveLabel,
        StorageLinkInfo link,
        DateTimeOffset now)
    {
        // Stable per-disk id, e.g. diskId "2" gives "storage-2-connection"; the other checks use
        // different suffixes, so one disk's findings never share an id.
        string findingId = $"storage-{diskId}-connection";
        // With a label from BuildDriveLabel, e.g. friendly name "Data SSD" and id "2", this reads
        // "Storage Connection — Data SSD (Disk 2)".
        string title = $"Storage Connection — {driveLabel}";

        // Both ends of the comparison must be present and both must have been detected directly;
        // one estimated or missing value is enough to refuse a verdict.
        bool determinable = link.ExpectedLinkDetection == DetectionMethod.Direct
                            && link.CurrentLinkDetection == DetectionMethod.Direct
                            && link.ExpectedLink is not null
                            && link.CurrentLink is not null;

        // Returning early here is what makes the null-forgiving unwraps below valid.
        if (!determinable)
        {
            return UnableToDetermineConnection(findingId, title, link, now);
        }

        // Safe to unwrap because the determinable check above already rejected null values.
        var expected = link.ExpectedLink!.Value;
        var current = link.CurrentLink!.Value;

        // The comparison uses generation ranks, not raw enum values. Expected Sata_6Gbps (rank 3)
        // against current Sata_3Gbps (rank 2) fails and falls through to the downgrade finding. A
        // current link equal to or faster than expected passes. An expected rating that is not in
        // the rank table ranks 0 and therefore always passes.
        if (RatingRank(expected) <= RatingRank(current))
        {
            // Certain confidence because both link values were read directly and agree.
            return new DiagnosticFinding
            {
                FindingId = findingId,
                Category = DiagnosticCategory.Storage,
                Title = title,
                Description = "The drive is operating at its expected interface speed.",
                Evidence = $"Drive reports {Describe(expected)} capability; current link reports {Describe(current)}.",
                Confidence = ConfidenceLevel.Certain,
                Severity = FindingSeverity.Informational,
                RequiresConfirmation = false,
                Timestamp = now,
                Source = Source,
            };
        }

        // Only the recommendation text is used by the finding below; the causes text is built for
        // each bus type but not placed into any field. Bus types other than SATA and NVMe get
        // generic cabling and controller advice.
        var (specificRecommendation, specificCausesText) = link.BusType switch
        {
            StorageBusType.Sata => (
                "Check SATA cable, motherboard SATA port and controller configuration.",
                "SATA cable, motherboard SATA port, controller configuration, BIOS configuration, or driver/controller limitation"),
            StorageBusType.Nvme => (
                "Check the M.2 slot used, motherboard/CPU PCIe lane allocation, and BIOS configuration.",
                "M.2 slot limitation, motherboard limitation, CPU/platform limitation, BIOS configuration, PCIe lane sharing, or firmware/driver limitations"),
            _ => (
                "Check the physical connection and controller configuration for this drive.",
                "cabling, controller configuration, or driver/firmware limitations"),
        };

        // A downgrade is Likely rather than Certain and raises severity to Attention. The
        // description names the PCIe or SATA interface only for those two bus types.
        return new DiagnosticFinding
        {
            FindingId = findingId,
            Category = DiagnosticCategory.Storage,
            Title = title,
            Description = $"The drive appears to be operating below its expected {link.BusType switch { StorageBusType.Nvme => "PCIe ", StorageBusType.Sata => "SATA ", _ => "" }}interface speed.",
            Evidence = $"Drive reports {Describe(expected)} capability; current link reports {Describe(current)}.",
            Confidence = ConfidenceLevel.Likely,
            Severity = FindingSeverity.Attention,
            Recommendation = specificRecommendation,
            RequiresConfirmation = false,
            Timestamp = now,
            Source = Source,
        };
    }

    /// <summary>
    /// Shared fallback for EvaluateConnection when either link value is missing or was not directly
    /// detected. The collector's reason is carried into the evidence field.
    /// </summary>
    private static DiagnosticFinding UnableToDetermineConnection(
        string id,
        string title,
        StorageLinkInfo link,
        DateTimeOffset now)
    {
        // A generic reason is used only when the collector gave none, so the evidence field is
        // never null.
        string reason = link.UnavailableReason ?? "Windows did not report this value on this system.";

        return new DiagnosticFinding
        {
            FindingId = id,
            Category = DiagnosticCategory.Storage,
            Title = title,
            Description = "Unable to determine the drive's current interface link speed.",
            Evidence = reason,
            Confidence = ConfidenceLevel.Possible,
            Severity = FindingSeverity.Informational,
            RequiresConfirmation = false,
            Timestamp = now,
            Source = Source,
        };
    }

    /// <summary>
    /// Ranks are only meaningful within one bus family: SATA runs 1–3 and PCIe runs 1–5. Any
    /// unlisted rating maps to 0, the lowest rank.
    /// </summary>
    private static int RatingRank(LinkSpeedRating rating) => rating switch
    {
        LinkSpeedRating.Sata_1_5Gbps => 1,
        LinkSpeedRating.Sata_3Gbps => 2,
        LinkSpeedRating.Sata_6Gbps => 3,
        LinkSpeedRating.PcieGen1 => 1,
        LinkSpeedRating.PcieGen2 => 2,
        LinkSpeedRating.PcieGen3 => 3,
        LinkSpeedRating.PcieGen4 => 4,
        LinkSpeedRating.PcieGen5 => 5,
        _ => 0,
    };

    /// <summary>
    /// Human-readable text for the evidence strings. An unlisted rating gets a neutral phrase
    /// instead of a guessed speed.
    /// </summary>
    private static string Describe(LinkSpeedRating rating) => rating switch
    {
        LinkSpeedRating.Sata_1_5Gbps => "SATA I (1.5 Gb/s)",
        LinkSpeedRating.Sata_3Gbps => "SATA II (3 Gb/s)",
        LinkSpeedRating.Sata_6Gbps => "SATA III (6 Gb/s)",
        LinkSpeedRating.PcieGen1 => "PCIe Gen1",
        LinkSpeedRating.PcieGen2 => "PCIe Gen2",
        LinkSpeedRating.PcieGen3 => "PCIe Gen3",
        LinkSpeedRating.PcieGen4 => "PCIe Gen4",
        LinkSpeedRating.PcieGen5 => "PCIe Gen5",
        _ => "an unknown interface speed",
    };

    /// <summary>
    /// Evaluate the SMART-derived <see cref="HealthStatus"/> for this disk. A null status (no live
    /// value, truthful detection gap) returns <c>UnableToDetermine</c>, never a fabricated "healthy".
    /// </summary>
    public static DiagnosticFinding EvaluateHealth(
        string diskId,
        string driveLabel,
        HealthStatus? health,
        DetectionMethod detection,
        DateTimeOffset now)
    {
        // Suffix "health" keeps this id separate from the connection, temperature, capacity and
        // performance findings of the same disk.
        string findingId = $"storage-{diskId}-health";
        string title = $"Storage Health — {driveLabel}";

        // A value that was inferred rather than read directly is treated the same as no value: the
        // finding reports that health is unknown, not Good.
        if (detection != DetectionMethod.Direct || health is null)
        {
            // Possible confidence and Informational severity mark this as a detection gap, not a
            // drive problem.
            return new DiagnosticFinding
            {
                FindingId = findingId,
                Category = DiagnosticCategory.Storage,
                Title = title,
                Description = "Unable to determine drive health from this system.",
                Evidence = "The operating system did not report a health status for this drive.",
                Confidence = ConfidenceLevel.Possible,
                Severity = FindingSeverity.Informational,
                RequiresConfirmation = false,
                Timestamp = now,
                Source = Source,
            };
        }

        // Good is Informational and Certain, and Attention is an Attention-severity warning. Every
        // other value, including Unhealthy, falls to the discard arm, which reports Critical with
        // a backup recommendation.
        return health.Value switch
        {
            HealthStatus.Good => new DiagnosticFinding
            {
                FindingId = findingId,
                Category = DiagnosticCategory.Storage,
                Title = title,
                Description = "Drive health is reporting normally.",
                Evidence = "Operating system storage health status: Healthy.",
                Confidence = ConfidenceLevel.Certain,
                Severity = FindingSeverity.Informational,
                RequiresConfirmation = false,
                Timestamp = now,
                Source = Source,
            },
            HealthStatus.Attention => new DiagnosticFinding
            {
                FindingId = findingId,
                Category = DiagnosticCategory.Storage,
                Title = title,
                Description = "The drive is reporting a health warning.",
                Evidence = "Operating system storage health status: Warning.",
                Confidence = ConfidenceLevel.Likely,
                Severity = FindingSeverity.Attention,
                Recommendation = "Back up important data and monitor this drive's health going forward.",
                RequiresConfirmation = false,
                Timestamp = now,
                Source = Source,
            },
            _ => new DiagnosticFinding
            {
                FindingId = findingId,
                Category = DiagnosticCategory.Storage,
                Title = title,
                Description = "The drive is reporting an unhealthy status.",
                Evidence = "Operating system storage health status: Unhealthy.",
                Confidence = ConfidenceLevel.Likely,
                Severity = FindingSeverity.Critical,
                Recommendation = "Back up important data promptly and consider having this drive inspected or replaced.",
                RequiresConfirmation = false,
                Timestamp = now,
                Source = Source,
            },
        };
    }

    /// <summary>
    /// Evaluate a SMART-derived temperature reading for this disk. A null reading returns
    /// <c>UnableToDetermine</c> — never a fabricated temperature, never a read/write-load estimate
    /// (realtime I/O rates are intentionally not collected at all).
    /// </summary>
    public static DiagnosticFinding EvaluateTemperature(
        string diskId,
        string driveLabel,
        double? celsius,
        DetectionMethod detection,
        DateTimeOffset now)
    {
        // Temperature has its own id suffix, so it can be reported alongside health for the same
        // disk.
        string findingId = $"storage-{diskId}-temperature";
        string title = $"Storage Temperature — {driveLabel}";

        // Same gate as the health check: a reading that was not detected directly is reported as
        // unavailable, not shown as a number.
        if (detection != DetectionMethod.Direct || celsius is null)
        {
            // The evidence names the WMI reliability counter class the temperature is expected to
            // come from.
            return new DiagnosticFinding
            {
                FindingId = findingId,
                Category = DiagnosticCategory.Storage,
                Title = title,
                Description = "Temperature information unavailable.",
                Evidence = "SMART-derived drive temperature (MSFT_StorageReliabilityCounter) was not available on this system.",
                Confidence = ConfidenceLevel.Possible,
                Severity = FindingSeverity.Informational,
                RequiresConfirmation = false,
                Timestamp = now,
                Source = Source,
            };
        }

        // No thresholds are applied, so any temperature is Informational. The "0" format rounds to
        // whole degrees, e.g. 41.6 shows as "42°C".
        return new DiagnosticFinding
        {
            FindingId = findingId,
            Category = DiagnosticCategory.Storage,
            Title = title,
            Description = $"Drive temperature was {celsius.Value:0}°C at the moment of this check.",
            Evidence = $"Source: SMART-derived reliability counter. Reported temperature: {celsius.Value:0}°C.",
            Confidence = ConfidenceLevel.Likely,
            Severity = FindingSeverity.Informational,
            RequiresConfirmation = false,
            Timestamp = now,
            Source = Source,
        };
    }

    /// <summary>
    /// Free-space judgement for a volume already mapped to this exact disk.
    /// Volumes with no drive letter are still attributed to this disk by the caller, but never have
    /// one manufactured for the finding's title/description. Per-volume, unlike the per-disk checks
    /// above, because free space genuinely is a per-volume concept.
    /// </summary>
    public static DiagnosticFinding EvaluateCapacity(
        string diskId,
        string driveLabel,
        string driveLetter,
        long totalBytes,
        long freeBytes,
        DateTimeOffset now)
    {
        // Includes the drive letter so that several volumes on the same disk get distinct ids,
        // provided their letters differ.
        string findingId = $"storage-{diskId}-{driveLetter}-capacity";
        // The title shows the volume letter exactly as passed in, followed by the disk label.
        string title = $"Storage Capacity — {driveLetter} on {driveLabel}";

        // Guards the division below: zero or negative capacity would give infinity or NaN
        // percentages, so it is reported as unknown instead.
        if (totalBytes <= 0)
        {
            // No usable capacity means no percentage can be computed, so the finding carries
            // Possible confidence only.
            return new DiagnosticFinding
            {
                FindingId = findingId,
                Category = DiagnosticCategory.Storage,
                Title = title,
                Description = "Unable to determine free space for this drive.",
                Evidence = "No usable capacity was reported for this volume.",
                Confidence = ConfidenceLevel.Possible,
                Severity = FindingSeverity.Informational,
                RequiresConfirmation = false,
                Timestamp = now,
                Source = Source,
            };
        }

        // Casting to double before dividing avoids integer division, e.g. 40,000,000,000 free of
        // 500,000,000,000 total gives 8.0.
        double freePercent = (double)freeBytes / totalBytes * 100.0;
        // Decimal gigabytes (10^9 bytes), so 40,000,000,000 bytes shows as "40 GB" rather than a
        // binary GiB figure.
        double freeGigabytes = freeBytes / 1_000_000_000.0;

        // Strictly below 10% counts as low; exactly 10.0% is still reported as healthy.
        bool low = freePercent < 10.0;
        // With 8% free this yields Attention, "40 GB free (8% of capacity)." and a recommendation.
        // At or above 10% it is Informational with no recommendation.
        return new DiagnosticFinding
        {
            FindingId = findingId,
            Category = DiagnosticCategory.Storage,
            Title = title,
            Description = low ? "This drive is nearly full." : "Free space on this drive is at a healthy level.",
            Evidence = $"{freeGigabytes:0.#} GB free ({freePercent:0.#}% of capacity).",
            Confidence = ConfidenceLevel.Certain,
            Severity = low ? FindingSeverity.Attention : FindingSeverity.Informational,
            Recommendation = low ? "Free up space — low free space can also reduce SSD performance over time." : null,
            RequiresConfirmation = false,
            Timestamp = now,
            Source = Source,
        };
    }

    /// <summary>
    /// Storage performance for the disk measured by the user-started, read-only test. A null
    /// <paramref name="result"/> (test not run) returns <c>Possible</c>/informational, never a
    /// fabricated speed. A model name alone is never used for identity here —
    /// <paramref name="driveLabel"/> already carries the real disk id.
    /// </summary>
    public static DiagnosticFinding EvaluatePerformance(
        string diskId,
        string driveLabel,
        StoragePerformanceResult? result,
        LinkSpeedRating? currentLink,
        DetectionMethod currentLinkDetection,
        StorageBusType busType,
        HealthStatus? health,
        double? freePercent,
        bool? backgroundLoadDetected,
        DateTimeOffset now)
    {
        // Performance is keyed per disk, not per volume, like the connection and health checks.
        string findingId = $"storage-{diskId}-performance";
        string title = $"Storage Performance — {driveLabel}";

        // A null result means the user has not run the test yet, which is different from a test
        // that ran and measured a low speed.
        if (result is null)
        {
            // Points the user to the separate, user-started test rather than estimating a speed.
            return new DiagnosticFinding
            {
                FindingId = findingId,
                Category = DiagnosticCategory.Storage,
                Title = title,
                Description = "Not tested yet.",
                Evidence = "Storage performance testing is a separate, user-started check and has not been run.",
                Confidence = ConfidenceLevel.Possible,
                Severity = FindingSeverity.Informational,
                Recommendation = "Run the storage performance test from the Storage screen to measure real read speed.",
                RequiresConfirmation = false,
                Timestamp = now,
                Source = Source,
            };
        }

        // A generous expected-range floor for the drive's specific link, used only to decide whether
        // an *unexplained* low speed is worth flagging — never a hard pass/fail threshold.
        var (expectedLow, expectedHigh) = ExpectedRangeMegabytesPerSecond(currentLink);

        // Only the sequential read figure is judged. The expected-range upper bound is never used
        // as a limit and appears only in evidence text.
        double readMegabytesPerSecond = result.SequentialReadMegabytesPerSecond;

        // Fast enough given whatever link was actually reported — never flagged regardless of other
        // contextual warnings.
        bool droppedFar = expectedLow.HasValue
            ? readMegabytesPerSecond < expectedLow.Value
            : (busType == StorageBusType.Sata && currentLinkDetection != DetectionMethod.Direct &&
               readMegabytesPerSecond < SataSanityFloorMegabytesPerSecond);

        // Worked cases: a Sata_6Gbps link gives 350–560 MB/s, so 400 MB/s passes and 200 MB/s
        // continues below. A null or unlisted link on NVMe has no range and no fallback, so any
        // speed passes. For SATA, passing also depends on the link detection method.
        if (!droppedFar)
        {
            return new DiagnosticFinding
            {
                FindingId = findingId,
                Category = DiagnosticCategory.Storage,
                Title = title,
                Description = "Read performance is within the expected range for this drive's interface.",
                Evidence = $"Observed sequential read: {readMegabytesPerSecond:0} MB/s.",
                Confidence = ConfidenceLevel.Likely,
                Severity = FindingSeverity.Informational,
                RequiresConfirmation = false,
                Timestamp = now,
                Source = Source,
            };
        }

        // When background load was detected, a low reading is blamed on that load and the finding
        // stays Informational, not raised to Attention. This check runs before any hardware
        // explanation is offered.
        if (backgroundLoadDetected == true)
        {
            // Likely confidence because the load was actually observed just before the test
            // started.
            return new DiagnosticFinding
            {
                FindingId = findingId,
                Category = DiagnosticCategory.Storage,
                Title = title,
                Description = "Background disk activity may have affected this performance measurement.",
                Evidence = $"Observed sequential read: {readMegabytesPerSecond:0} MB/s. Background disk activity was detected on this drive immediately before the test began.",
                Confidence = ConfidenceLevel.Likely,
                Severity = FindingSeverity.Informational,
                Recommendation = "Consider re-running the test when the drive is otherwise idle for a cleaner measurement.",
                RequiresConfirmation = false,
                Timestamp = now,
                Source = Source,
            };
        }

        // Reached only when the speed is low and background load was not confirmed. A healthy SATA
        // drive whose link could not be read directly points to the cable or port. This branch
        // also applies when a link value exists but was not detected directly.
        if (busType == StorageBusType.Sata && health == HealthStatus.Good && currentLinkDetection != DetectionMethod.Direct)
        {
            // The evidence spells out each piece of context used, so the user can see why the
            // cable and port are suspected.
            return new DiagnosticFinding
            {
                FindingId = findingId,
                Category = DiagnosticCategory.Storage,
                Title = title,
                Description = "Possible storage connection/performance issue.",
                Evidence = $"Drive health: Good. Bus: SATA. Observed sequential read: {readMegabytesPerSecond:0} MB/s (below the expected range for this interface). Current negotiated SATA link speed could not be determined.",
                Confidence = ConfidenceLevel.Possible,
                Severity = FindingSeverity.Attention,
                Recommendation = "Check the SATA data cable, motherboard port and storage connection.",
                RequiresConfirmation = false,
                Timestamp = now,
                Source = Source,
            };
        }

        // The list is built in a fixed order: conditional causes first, then the two general
        // causes that are always added.
        var unexplainedCauses = new List<string>();
        // Only the two slower SATA generations trigger this cause; PCIe generations never add it.
        if (currentLink is LinkSpeedRating.Sata_1_5Gbps or LinkSpeedRating.Sata_3Gbps)
        {
            unexplainedCauses.Add("the drive is currently linked at a slower SATA generation than its interface supports");
        }

        // A null health value adds nothing here; only an actual warning or unhealthy status
        // counts.
        if (health is HealthStatus.Attention or HealthStatus.Unhealthy)
        {
            unexplainedCauses.Add("the drive is reporting a health warning");
        }

        // Uses the same strict below-10% threshold as EvaluateCapacity, so both checks agree on
        // what counts as low free space.
        if (freePercent is not null && freePercent < 10.0)
        {
            unexplainedCauses.Add("the drive has very little free space");
        }

        // Null means background activity was not checked. False adds nothing, and true never
        // reaches this point because it returned earlier.
        if (backgroundLoadDetected is null)
        {
            unexplainedCauses.Add("background disk activity during the test");
        }

        // These two are appended every time, so the recommendation always offers at least two
        // explanations.
        unexplainedCauses.Add("thermal throttling");
        unexplainedCauses.Add("controller or cable/port limitations");

        // Example: a Sata_3Gbps link, 100 MB/s, Good health, 5% free and background false gives
        // evidence "100 MB/s; expected range for SATA II (3 Gb/s): 150–280 MB/s" and lists the
        // slower-SATA, free-space, thermal and controller causes.
        return new DiagnosticFinding
        {
            FindingId = findingId,
            Category = DiagnosticCategory.Storage,
            Title = title,
            Description = "Observed read performance is lower than expected for this drive's interface.",
            Evidence = expectedLow.HasValue
                ? $"Observed sequential read: {readMegabytesPerSecond:0} MB/s; expected range for {DescribeOrUnknown(currentLink)}: {expectedLow:0}–{expectedHigh:0} MB/s."
                : $"Observed sequential read: {readMegabytesPerSecond:0} MB/s (below the expected range for this interface). Current negotiated SATA link speed could not be determined.",
            Confidence = ConfidenceLevel.Possible,
            Severity = FindingSeverity.Attention,
            Recommendation = "Possible explanations include " + string.Join(", ", unexplainedCauses) + ". This does not identify a single cause.",
            RequiresConfirmation = false,
            Timestamp = now,
            Source = Source,
        };
    }

    /// <summary>
    /// Null falls back to a neutral phrase so the evidence never shows an empty link name.
    /// </summary>
    private static string DescribeOrUnknown(LinkSpeedRating? rating) => rating is null ? "this interface" : Describe(rating.Value);

    /// <summary>
    /// The ranges are in MB/s and are looked up by the reported link only, not the bus type. A null
    /// or unlisted link returns (null, null), which turns off the range comparison in
    /// EvaluatePerformance.
    /// </summary>
    private static (double? Low, double? High) ExpectedRangeMegabytesPerSecond(LinkSpeedRating? link)
        => link switch
        {
            LinkSpeedRating.Sata_1_5Gbps => (60, 150),
            LinkSpeedRating.Sata_3Gbps => (150, 280),
            LinkSpeedRating.Sata_6Gbps => (350, 560),
            LinkSpeedRating.PcieGen1 => (150, 800),
            LinkSpeedRating.PcieGen2 => (400, 1800),
            LinkSpeedRating.PcieGen3 => (1200, 3500),
            LinkSpeedRating.PcieGen4 => (2500, 7000),
            LinkSpeedRating.PcieGen5 => (5000, 12000),
            _ => (null, null),
        };
}
