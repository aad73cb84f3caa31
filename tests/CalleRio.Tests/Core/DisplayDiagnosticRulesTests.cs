/*
 * Checks how the display rules compare the current resolution and refresh rate with the monitor's
 * preferred mode. Every case runs through one helper that fixes the timestamp and the detection
 * method, so only the numbers change between cases.
 */
using CalleRio.Core.Models;
using CalleRio.Core.Rules;

namespace CalleRio.Tests.Core;

public class DisplayDiagnosticRulesTests
{
    private static readonly DateTimeOffset Now = new(2025, 6, 1, 12, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// Detection defaults to Exact, so the preferred mode counts as reliably read unless a case
    /// passes another method.
    /// </summary>
    private static DiagnosticFinding Evaluate(int width, int height, int? hz, int preferredWidth, int preferredHeight, int? preferredHz,
        DetectionMethod detection = DetectionMethod.Exact) =>
        DisplayDiagnosticRules.EvaluateResolution(width, height, hz, preferredWidth, preferredHeight, preferredHz, detection, Now);

    [Fact]
    public void Setting_is_compared_with_an_exactly_read_preferred_mode()
    {
        // A setting below the preferred refresh rate is flagged (60 Hz against 144 Hz). A setting
        // above it (144 Hz against 60 Hz), or an unknown current rate, stays Informational.
        var lowRefresh = Evaluate(1920, 1080, 60, 1920, 1080, 144);
        Assert.Equal((FindingSeverity.Attention, "The monitor may be capable of a higher refresh rate than the current Windows setting."), (lowRefresh.Severity, lowRefresh.Description));
        Assert.Equal(FindingSeverity.Informational, Evaluate(1920, 1080, 144, 1920, 1080, 60).Severity);
        Assert.Equal(FindingSeverity.Informational, Evaluate(1920, 1080, null, 1920, 1080, 144).Severity);

        // Both larger and smaller resolutions are Attention, but the wording differs: 3840x2160
        // against 2560x1440 reads as out of range, and 1280x720 against 1920x1080 reads as a
        // mismatch.
        var tooLarge = Evaluate(3840, 2160, 60, 2560, 1440, 60);
        Assert.Equal((FindingSeverity.Attention, "Display signal may be outside the monitor's supported range."), (tooLarge.Severity, tooLarge.Description));
        var smaller = Evaluate(1280, 720, 60, 1920, 1080, 60);
        Assert.Equal((FindingSeverity.Attention, "The current display setting does not match the monitor's reported preferred resolution."), (smaller.Severity, smaller.Description));

        // With Unknown detection, even a large mismatch is reported only as unverifiable and
        // Informational.
        var unverified = Evaluate(3840, 2160, 60, 1920, 1080, 60, DetectionMethod.Unknown);
        Assert.Equal((FindingSeverity.Informational, "Unable to verify the monitor's preferred resolution."), (unverified.Severity, unverified.Description));
    }
}
