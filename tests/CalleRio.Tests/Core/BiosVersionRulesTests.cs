/*
 * Tests BIOS version comparison through a helper that normalizes both strings before comparing
 * them.
 */
using CalleRio.Core.Models;
using CalleRio.Core.Rules;

namespace CalleRio.Tests.Core;

public class BiosVersionRulesTests
{
    private static BiosVersionComparisonResult Compare(string a, string b) =>
        BiosVersionRules.Compare(BiosVersionRules.Normalize(a), BiosVersionRules.Normalize(b));

    [Fact]
    public void Versions_compare_numerically_by_segment_within_one_prefix()
    {
        // Segments compare as numbers (10 > 9), and a missing segment acts as zero. Letter
        // prefixes ignore case, and a leading space or a dot after the prefix is dropped.
        Assert.Equal(BiosVersionComparisonResult.FirstIsNewer, Compare("1.10", "1.9"));
        Assert.Equal(BiosVersionComparisonResult.FirstIsOlder, Compare("1.2", "1.2.1"));
        Assert.Equal(BiosVersionComparisonResult.Equal, Compare("1.2", "1.2.0"));
        Assert.Equal(BiosVersionComparisonResult.FirstIsOlder, Compare("F9", "f12"));
        Assert.Equal(BiosVersionComparisonResult.Equal, Compare(" A.10", "a10"));

        // The result is Unknown for differing prefixes, letters after digits, an empty segment or
        // an empty string.
        Assert.Equal(BiosVersionComparisonResult.Unknown, Compare("A10", "B10"));
        Assert.Equal(BiosVersionComparisonResult.Unknown, Compare("1.2a", "1.2"));
        Assert.Equal(BiosVersionComparisonResult.Unknown, Compare("1..2", "1.2"));
        Assert.Equal(BiosVersionComparisonResult.Unknown, Compare("", "1.2"));
    }
}
