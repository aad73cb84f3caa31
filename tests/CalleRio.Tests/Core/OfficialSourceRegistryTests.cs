/*
 * Checks that publisher strings resolve to a manufacturer entry with a support link, with aliases
 * matched only as whole words and regardless of case.
 */
using CalleRio.Core.Rules;

namespace CalleRio.Tests.Core;

public class OfficialSourceRegistryTests
{
    [Fact]
    public void Publisher_aliases_match_whole_words_only()
    {
        // Legal names, hyphenated forms and trademark marks all resolve. "Microsoft (Intel
        // display)" resolves to Microsoft.
        Assert.Equal("AMD", OfficialSourceRegistry.TryResolve("Advanced Micro Devices, Inc.")?.Manufacturer);
        Assert.Equal("Gigabyte", OfficialSourceRegistry.TryResolve("Giga-Byte Technology Co., Ltd.")?.Manufacturer);
        Assert.Equal("HP", OfficialSourceRegistry.TryResolve("Hewlett-Packard")?.Manufacturer);
        Assert.Equal("MSI", OfficialSourceRegistry.TryResolve("Micro-Star International Co., Ltd.")?.Manufacturer);
        Assert.Equal("Intel", OfficialSourceRegistry.TryResolve("Intel(R) Corporation")?.Manufacturer);
        Assert.Equal("Microsoft", OfficialSourceRegistry.TryResolve("Microsoft (Intel display)")?.Manufacturer);
        // Lowercase input still resolves, and the entry carries a SupportUrl as well as the
        // manufacturer name.
        Assert.Equal(new Uri("https://www.dell.com/support/home/"), OfficialSourceRegistry.TryResolve("dell inc.")?.SupportUrl);

        // An alias inside a longer word does not match ("HPE", "Intellimatic"). A string of only
        // punctuation, or null, gives null.
        Assert.Null(OfficialSourceRegistry.TryResolve("Lamda Systems"));
        Assert.Null(OfficialSourceRegistry.TryResolve("HPE Storage"));
        Assert.Null(OfficialSourceRegistry.TryResolve("Intellimatic"));
        Assert.Null(OfficialSourceRegistry.TryResolve("..."));
        Assert.Null(OfficialSourceRegistry.TryResolve(null));
    }
}
