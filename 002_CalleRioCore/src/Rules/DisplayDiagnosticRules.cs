/*
 * Takes the current mode and the monitor's preferred mode and returns one display-resolution
 * finding in every case. It first requires Exact detection and both preferred dimensions. A
 * matching resolution is then either confirmed or flagged for a lower refresh rate, and a mismatch
 * is flagged with wording chosen by comparing pixel counts. Hz values are optional throughout and
 * are left out of the evidence when null or not positive.
 */
using CalleRio.Core.Models;
namespace CalleRio.Core.Rules;

/// <summary>
/// Compares the current Windows display setting against the monitor's reported preferred mode.
/// Pure rule evaluation only — takes already-probed facts, does no device I/O of its own.
/// </summary>
public static class DisplayDiagnosticRules
{
    private const string Source = "DisplayDiagnosticRules";

    public static DiagnosticFinding EvaluateResolution(
        int currentWidth,
        int currentHeight,
        int? currentHz,
        int? preferredWidth,
        int? preferredHeight,
        int? preferredHz,
        DetectionMethod preferredDetection,
        DateTimeOffset now)
    {
        // Cannot verify a match — never guess.
        if (preferredDetection != DetectionMethod.Exact || preferredWidth is null || preferredHeight is null)
        {
            // The current mode is still echoed in the evidence. The refresh suffix appears only
            // for a positive rate: "1920 × 1080 @ 60Hz", or plain "1920 × 1080" when Hz is null.
            return new DiagnosticFinding
            {
                FindingId = "display-resolution",
                Category = DiagnosticCategory.Display,
                Title = "Display Configuration",
                Description = "Unable to verify the monitor's preferred resolution.",
                Evidence = $"Current setting: {currentWidth} × {currentHeight}{(currentHz is > 0 ? $" @ {currentHz}Hz" : string.Empty)}. Monitor capability was not reliably reported.",
                Confidence = ConfidenceLevel.Possible,
                Severity = FindingSeverity.Informational,
                RequiresConfirmation = false,
                Timestamp = now,
                Source = Source
            };
        }

        // Comparing int to int? is true only when the nullable holds that value; the guard above
        // already ensures both preferred dimensions are non-null here.
        var resolutionMatches = currentWidth == preferredWidth && currentHeight == preferredHeight;
        if (resolutionMatches)
        {
            // Only a lower current rate is flagged, and only when both rates are known and
            // positive. A current 60Hz against a preferred 144Hz gives Attention, while a higher
            // or unknown current rate falls through to the matching finding.
            if (preferredHz is > 0 && currentHz is > 0 && currentHz < preferredHz)
            {
                return new DiagnosticFinding
                {
                    FindingId = "display-resolution",
                    Category = DiagnosticCategory.Display,
                    Title = "Display Configuration",
                    Description = "The monitor may be capable of a higher refresh rate than the current Windows setting.",
                    Evidence = $"Current: {currentWidth} × {currentHeight} @ {currentHz}Hz. Monitor capability: {preferredWidth} × {preferredHeight} @ {preferredHz}Hz.",
                    Confidence = ConfidenceLevel.Likely,
                    Severity = FindingSeverity.Attention,
                    Recommendation = "Check Windows display settings if you want to use the monitor's higher refresh rate.",
                    RequiresConfirmation = false,
                    Timestamp = now,
                    Source = Source
                };
            }

            // Reached when the refresh rate matches, exceeds the preferred rate, or cannot be
            // compared.
            return new DiagnosticFinding
            {
                FindingId = "display-resolution",
                Category = DiagnosticCategory.Display,
                Title = "Display Configuration",
                Description = "The current display setting matches the monitor's reported capability.",
                Evidence = $"Current: {currentWidth} × {currentHeight}{(currentHz is > 0 ? $" @ {currentHz}Hz" : string.Empty)}. Monitor capability: {preferredWidth} × {preferredHeight}{(preferredHz is > 0 ? $" @ {preferredHz}Hz" : string.Empty)}.",
                Confidence = ConfidenceLevel.Certain,
                Severity = FindingSeverity.Informational,
                RequiresConfirmation = false,
                Timestamp = now,
                Source = Source
            };
        }

        // The products are computed in long so that large dimensions cannot overflow int. Example:
        // 3840 × 2160 (8,294,400 pixels) against a preferred 2560 × 1440 (3,686,400) is larger and
        // gets the out-of-range wording, while 1280 × 720 gets the plain mismatch wording. Equal
        // pixel counts with a different shape also get the plain wording.
        var signalMayBeUnsupported = (long)currentWidth * currentHeight > (long)preferredWidth.Value * preferredHeight.Value;
        return new DiagnosticFinding
        {
            FindingId = "display-resolution",
            Category = DiagnosticCategory.Display,
            Title = "Display Configuration",
            Description = signalMayBeUnsupported
                ? "Display signal may be outside the monitor's supported range."
                : "The current display setting does not match the monitor's reported preferred resolution.",
            Evidence = $"Current: {currentWidth} × {currentHeight}{(currentHz is > 0 ? $" @ {currentHz}Hz" : string.Empty)}. Monitor capability: {preferredWidth} × {preferredHeight}{(preferredHz is > 0 ? $" @ {preferredHz}Hz" : string.Empty)}.",
            Confidence = ConfidenceLevel.Likely,
            Severity = FindingSeverity.Attention,
            Recommendation = signalMayBeUnsupported
                ? "This can happen for a few different reasons: an unsupported resolution or refresh rate for this monitor, the display cable connected to the wrong output, a cable or adapter issue, or the wrong GPU output selected on a system with more than one graphics output. Try a resolution and refresh rate the monitor is known to support."
                : "Try a resolution and refresh rate the monitor is known to support.",
            RequiresConfirmation = false,
            Timestamp = now,
            Source = Source
        };
    }
}
