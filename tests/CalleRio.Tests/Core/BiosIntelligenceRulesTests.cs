/*
 * Tests the BIOS rules that pick a manufacturer from three text signals, describe a release date's
 * age against a given moment, and choose an update-verification state. Each test calls a static
 * rule with fixed inputs and checks the returned fields or text.
 */
using CalleRio.Core.Models;
using CalleRio.Core.Rules;

namespace CalleRio.Tests.Core;

public class BiosIntelligenceRulesTests
{
    [Fact]
    public void Manufacturer_is_confirmed_by_two_agreeing_signals_and_left_out_when_they_conflict()
    {
        // The first two strings agree on MSI, so the result is Confirmed. The third string is
        // counted as an available signal but does not add to the agreement, which gives "2 of 3".
        var msi = BiosIntelligenceRules.IdentifyManufacturer("Micro-Star International Co., Ltd.", "MSI", "American Megatrends International, LLC.");
        Assert.Equal(("MSI", ConfidenceLevel.Confirmed), (msi.Manufacturer, msi.Confidence));
        Assert.Equal("Resolved from 2 of 3 available manufacturer signal(s).", msi.Evidence);

        // Only the first string names a known maker; the placeholder and the firmware vendor do
        // not. One signal is therefore left at Possible.
        var single = BiosIntelligenceRules.IdentifyManufacturer("ASUSTeK COMPUTER INC.", "To Be Filled By O.E.M.", "American Megatrends Inc.");
        Assert.Equal(("ASUS", ConfidenceLevel.Possible), (single.Manufacturer, single.Confidence));

        // Two signals that name different makers give no manufacturer. The evidence names both of
        // them in argument order.
        var conflict = BiosIntelligenceRules.IdentifyManufacturer("Dell Inc.", "HP", null);
        Assert.Null(conflict.Manufacturer);
        Assert.Equal("Conflicting manufacturer information: Dell vs. HP.", conflict.Evidence);

        // A non-empty name that is not recognised becomes "Other", while null, empty or blank
        // signals alone give no manufacturer.
        Assert.Equal("Other", BiosIntelligenceRules.IdentifyManufacturer("Contoso", null, " ").Manufacturer);
        Assert.Null(BiosIntelligenceRules.IdentifyManufacturer(null, "", null).Manufacturer);
    }

    [Fact]
    public void Age_counts_whole_months_up_to_two_years_then_whole_years()
    {
        var released = new DateTime(2023, 1, 15);
        // Fixes the release at 15 Jan 2023 and measures the age at noon UTC on the given day.
        string Age(int year, int month, int day) => BiosIntelligenceRules.DescribeAge(released, new DateTimeOffset(year, month, day, 12, 0, 0, TimeSpan.Zero));

        // Only whole months count. 14 Feb is one day short, so it reads "this month"; 15 Feb makes
        // exactly one month.
        Assert.Equal("Released this month", Age(2023, 2, 14));
        Assert.Equal("Released 1 month ago", Age(2023, 2, 15));
        // 14 Jan 2025 is 23 whole months. 15 Jan 2025 reaches 24 months and switches to years, and
        // it stays "2 year(s)" through 31 Dec 2025.
        Assert.Equal("Released 23 months ago", Age(2025, 1, 14));
        Assert.Equal("Released 2 year(s) ago", Age(2025, 1, 15));
        Assert.Equal("Released 2 year(s) ago", Age(2025, 12, 31));
        // A moment before the release date also reads "this month", never a negative age.
        Assert.Equal("Released this month", Age(2022, 6, 1));
        Assert.Equal("Unknown / Manufacturer-reported date unavailable", BiosIntelligenceRules.DescribeAge(null, DateTimeOffset.Now));
    }

    [Fact]
    public void Update_state_needs_the_installed_version_then_an_official_source_then_its_version()
    {
        // The update-state cases below rely on ASUS resolving to an official source.
        var source = OfficialSourceRegistry.TryResolve("ASUS");

        // The checks run in this order: a blank installed version gives Unknown even with a
        // source, no source gives CurrentBiosKnown, and no official version gives
        // OfficialSourceAvailable.
        Assert.Equal(BiosUpdateVerificationState.Unknown, BiosIntelligenceRules.EvaluateUpdateState(" ", source, "1.2"));
        Assert.Equal(BiosUpdateVerificationState.CurrentBiosKnown, BiosIntelligenceRules.EvaluateUpdateState("1.2", null, "1.3"));
        Assert.Equal(BiosUpdateVerificationState.OfficialSourceAvailable, BiosIntelligenceRules.EvaluateUpdateState("1.2", source, null));
        // 1.10 is newer than 1.9 by number, so an official version above the installed one is a
        // potential update. Installed versions at or above the official one are verified, and
        // different letter prefixes give no evidence.
        Assert.Equal(BiosUpdateVerificationState.PotentialUpdateAvailable, BiosIntelligenceRules.EvaluateUpdateState("1.9", source, "1.10"));
        Assert.Equal(BiosUpdateVerificationState.OfficialVersionVerified, BiosIntelligenceRules.EvaluateUpdateState("1.10", source, "1.9"));
        Assert.Equal(BiosUpdateVerificationState.OfficialVersionVerified, BiosIntelligenceRules.EvaluateUpdateState("3607", source, "3607"));
        Assert.Equal(BiosUpdateVerificationState.NoUpdateEvidence, BiosIntelligenceRules.EvaluateUpdateState("A10", source, "B11"));
    }
}
