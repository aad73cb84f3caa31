using System.Globalization;
using CalleRio.Core.Models;

namespace CalleRio.Core.Rules;

/// <summary>
/// Deterministic, fully-testable rules for the official BIOS Intelligence screen.
/// Every routine here is pure (no I/O, no event log, no clock except the injected
/// "now") and operates only on plain-data inputs and outputs so unit tests can
/// exercise them without Windows or PowerShell.
/// </summary>
public static class BiosIntelligenceRules
{
    /// <summary>
    /// Parses the yyyyMMdd prefix of a WMI SMBIOS release-date string (for example
    /// "20231114000000.000000+000") into a calendar date. Anything unparseable
    /// returns null; callers render that as "Unknown / Manufacturer-reported date
    /// unavailable" rather than guessing.
    /// </summary>
    public static DateTime? ParseReleaseDate(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw) || raw.Length < 8) return null;
        var datePart = raw[..8];
        return DateTime.TryParseExact(
            datePart,
            "yyyyMMdd",
            CultureInfo.InvariantCulture,
            DateTimeStyles.None,
            out var parsed)
            ? parsed
            : null;
    }

    /// <summary>
    /// Resolves the manufacturer brand from three common SMBIOS signals: the
    /// motherboard maker, the system (OEM) maker, and the BIOS vendor. It picks
    /// whichever signals agree on a brand the official source registry knows about.
    /// When multiple registry brands conflict, no manufacturer is reported and the
    /// result is capped at Possible, never Confirmed.
    /// </summary>
    public static ManufacturerIdentification IdentifyManufacturer(string? baseboardManufacturer, string? systemManufacturer, string? biosVendor)
    {
        var signals = new[] { baseboardManufacturer, systemManufacturer, biosVendor };
        var nonEmptyCount = signals.Count(s => !string.IsNullOrWhiteSpace(s));
        var resolvedBrands = signals
            .Where(s => !string.IsNullOrWhiteSpace(s))
            .Select(s => OfficialSourceRegistry.TryResolve(s!))
            .Where(source => source is not null)
            .Select(source => source!.Manufacturer)
            .ToList();
        var distinctBrands = resolvedBrands.Distinct(StringComparer.OrdinalIgnoreCase).ToList();

        // Signals the registry does not recognise are ignored here, so one known brand plus
        // unknown text still resolves to that brand.
        if (distinctBrands.Count == 1)
        {
            var brand = distinctBrands[0];
            // Counts matches against every resolved signal, not distinct values, so two signals
            // naming the same brand give Confirmed while a lone recognised signal stays Possible.
            var agreeingSignals = resolvedBrands.Count(r => string.Equals(r, brand, StringComparison.OrdinalIgnoreCase));
            return new ManufacturerIdentification
            {
                Manufacturer = brand,
                Confidence = agreeingSignals >= 2 ? ConfidenceLevel.Confirmed : ConfidenceLevel.Possible,
                Evidence = $"Resolved from {agreeingSignals} of {nonEmptyCount} available manufacturer signal(s)."
            };
        }
        if (distinctBrands.Count > 1)
        {
            return new ManufacturerIdentification
            {
                Manufacturer = null,
                Confidence = ConfidenceLevel.Possible,
                Evidence = "Conflicting manufacturer information: " + string.Join(" vs. ", distinctBrands) + "."
            };
        }

        // Reached only when no signal resolved; the first non-blank raw value is quoted as "Other"
        // so the evidence shows what was reported.
        var anySignal = signals.FirstOrDefault(s => !string.IsNullOrWhiteSpace(s));
        if (anySignal is null)
        {
            return new ManufacturerIdentification
            {
                Manufacturer = null,
                Confidence = ConfidenceLevel.Possible,
                Evidence = "No manufacturer information was available."
            };
        }
        return new ManufacturerIdentification
        {
            Manufacturer = "Other",
            Confidence = ConfidenceLevel.Possible,
            Evidence = $"Manufacturer reported as \"{anySignal}\", not in the official source registry."
        };
    }

    /// <summary>
    /// Classifies desktop vs. laptop from the presence of a system battery. No
    /// guessing: if Win32_Battery returned nothing, the form factor is Unknown.
    /// </summary>
    public static SystemFormFactor ClassifyFormFactor(bool? hasBattery)
    {
        if (hasBattery is null) return SystemFormFactor.Unknown;
        return hasBattery.Value ? SystemFormFactor.Laptop : SystemFormFactor.Desktop;
    }

    /// <summary>
    /// Human-readable age of the BIOS release relative to "now", for example
    /// "Released 11 months ago" or "Released 2 year(s) ago". Returns a fixed
    /// string when the manufacturer-reported date is unavailable.
    /// </summary>
    public static string DescribeAge(DateTime? releaseDate, DateTimeOffset now)
    {
        if (releaseDate is null) return "Unknown / Manufacturer-reported date unavailable";
        var months = (now.Year - releaseDate.Value.Year) * 12 + now.Month - releaseDate.Value.Month;
        // A month is counted only once the day of month is reached: released 15 Jan, now 14 Mar
        // gives 2 - 1 = 1 month.
        if (now.Day < releaseDate.Value.Day) months--;
        // A release date later than now is clamped to "this month" rather than producing a
        // negative age.
        if (months < 0) months = 0;
        if (months < 24)
        {
            return months switch
            {
                0 => "Released this month",
                1 => "Released 1 month ago",
                _ => $"Released {months} months ago"
            };
        }
        // Integer division rounds down, so 35 months shows as 2 year(s).
        return $"Released {months / 12} year(s) ago";
    }

    /// <summary>
    /// Whether the manufacturer was identified with sufficient confidence
    /// and a system model is known. A weak identification deliberately returns
    /// false rather than guessing.
    /// </summary>
    public static (bool Matched, string Reason) EvaluateModelMatch(ManufacturerIdentification manufacturer, string? baseboardModel, string? systemModel)
    {
        // A baseboard model that is empty but not null is taken over the system model and then
        // fails the blank check.
        var model = baseboardModel ?? systemModel;
        // Manufacturer null (conflict or no signals) or "Other" counts as weak even at Possible
        // confidence, so only registry brands can match.
        var weakIdentification = manufacturer.Confidence is not (ConfidenceLevel.Confirmed or ConfidenceLevel.Possible)
            || manufacturer.Manufacturer is null or "Other";

        if (weakIdentification || string.IsNullOrWhiteSpace(model))
        {
            return (false, "Your system model could not be matched confidently. Check the manufacturer's official support page.");
        }
        return (true, $"Manufacturer \"{manufacturer.Manufacturer}\" and model \"{model}\" were both identified.");
    }

    /// <summary>
    /// Derives the update state from the installed version, the official
    /// source, and the official version. An update is only ever "available" when
    /// the official version data confidently shows the installed version is older.
    /// </summary>
    public static BiosUpdateVerificationState EvaluateUpdateState(
        string? installedVersionRaw,
        OfficialSource? officialSource,
        string? officialVersionRaw)
    {
        if (string.IsNullOrWhiteSpace(installedVersionRaw)) return BiosUpdateVerificationState.Unknown;
        // The order matters: without an installed version nothing is known, and without an
        // official source the official version is never looked at.
        if (officialSource is null) return BiosUpdateVerificationState.CurrentBiosKnown;
        if (string.IsNullOrWhiteSpace(officialVersionRaw)) return BiosUpdateVerificationState.OfficialSourceAvailable;

        var comparison = BiosVersionRules.Compare(
            BiosVersionRules.Normalize(installedVersionRaw),
            BiosVersionRules.Normalize(officialVersionRaw));

        return comparison switch
        {
            BiosVersionComparisonResult.Equal => BiosUpdateVerificationState.OfficialVersionVerified,
            BiosVersionComparisonResult.FirstIsOlder => BiosUpdateVerificationState.PotentialUpdateAvailable,
            BiosVersionComparisonResult.FirstIsNewer => BiosUpdateVerificationState.OfficialVersionVerified,
            _ => BiosUpdateVerificationState.NoUpdateEvidence
        };
    }

    /// <summary>
    /// Derives the overall BIOS health from version presence, model match, and
    /// update state. Never returns an elevated/warning state purely because a
    /// newer version could not be verified.
    /// </summary>
    public static (BiosHealthStatus Status, IReadOnlyList<string> Reasons) EvaluateHealth(
        bool hasVersionInfo,
        bool modelMatched,
        BiosUpdateVerificationState updateState)
    {
        if (!hasVersionInfo)
        {
            // Missing version data overrides every other reason, so model match and update state
            // are not reported.
            return (BiosHealthStatus.Unknown, new[] { "BIOS version or date information is unavailable." });
        }

        var reasons = new List<string>();
        if (!modelMatched) reasons.Add("BIOS information could not be matched to the system model.");
        if (updateState == BiosUpdateVerificationState.PotentialUpdateAvailable)
        {
            reasons.Add("Official source indicates a verified update is available.");
        }

        // The list is empty when Good, so callers always receive a non-null list.
        return reasons.Count > 0
            ? (BiosHealthStatus.Attention, reasons)
            : (BiosHealthStatus.Good, reasons);
    }

    /// <summary>
    /// True when Windows reported the BIOS version or its release date.
    /// </summary>
    public static bool HasVersionInfo(BiosSnapshot snapshot) =>
        !string.IsNullOrWhiteSpace(snapshot.BiosVersionRaw) || snapshot.BiosReleaseDate is not null;

    /// <summary>
    /// The user-started official source check: resolves the identified manufacturer against the
    /// offline registry and recomputes the update state and health on top of the collected result.
    /// </summary>
    public static BiosIntelligenceResult ApplySourceVerification(BiosIntelligenceResult result)
    {
        var official = OfficialSourceRegistry.TryResolve(result.Manufacturer.Manufacturer);
        var updateState = EvaluateUpdateState(result.Snapshot.BiosVersionRaw, official, result.OfficialVersionRaw);
        var (health, reasons) = EvaluateHealth(HasVersionInfo(result.Snapshot), result.ModelMatched, updateState);

        return new BiosIntelligenceResult
        {
            Snapshot = result.Snapshot,
            Manufacturer = result.Manufacturer,
            Health = health,
            HealthReasons = reasons,
            AgeDescription = result.AgeDescription,
            ModelMatched = result.ModelMatched,
            ModelMatchEvidence = result.ModelMatchEvidence,
            SourceVerification = official is null ? SourceVerificationState.InstalledMetadataOnly : SourceVerificationState.OfficialSourceAvailable,
            OfficialSource = official!,
            UpdateState = updateState,
            OfficialVersionRaw = result.OfficialVersionRaw,
            EvaluatedAt = result.EvaluatedAt
        };
    }
}
