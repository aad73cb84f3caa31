/*
 * Checks memory pressure computed from total and available bytes, and whether installed modules
 * report matching configured speeds. GiB sizes and a fixed timestamp keep the numbers exact.
 */
using CalleRio.Core.Models;
using CalleRio.Core.Rules;

namespace CalleRio.Tests.Core;

public class MemoryDiagnosticRulesTests
{
    private static readonly DateTimeOffset Now = new(2025, 6, 1, 12, 0, 0, TimeSpan.Zero);
    private const long GiB = 1024L * 1024 * 1024;

    [Fact]
    public void Usage_is_high_only_below_ten_percent_available()
    {
        // 1.5 GiB free of 16 GiB is 9.375%, below 10%, so the result is Attention.
        var high = MemoryDiagnosticRules.EvaluatePressure(16 * GiB, 3 * GiB / 2, Now);
        Assert.Equal((FindingSeverity.Attention, "Memory usage is currently high."), (high.Severity, high.Description));

        // Exactly 10% available (1 of 10 GiB) is still normal, so the boundary is strictly below
        // 10%.
        var tenPercent = MemoryDiagnosticRules.EvaluatePressure(10 * GiB, GiB, Now);
        Assert.Equal((FindingSeverity.Informational, "Memory usage is at a normal level."), (tenPercent.Severity, tenPercent.Description));

        // A zero total cannot give a ratio, so the result is Informational with Possible
        // confidence.
        var noTotal = MemoryDiagnosticRules.EvaluatePressure(0, GiB, Now);
        Assert.Equal((FindingSeverity.Informational, ConfidenceLevel.Possible), (noTotal.Severity, noTotal.Confidence));
    }

    [Fact]
    public void Modules_with_different_known_speeds_need_attention_and_unknown_speeds_are_ignored()
    {
        // 3200 against 2666 MT/s differ, so the result is Attention. The evidence lists each
        // module as locator, size in GB and speed, in input order.
        var mixed = MemoryDiagnosticRules.EvaluateModuleConfiguration(
        [
            new RamModuleInfo { CapacityBytes = 8 * GiB, ConfiguredSpeedMTs = 3200, DeviceLocator = "DIMM1" },
            new RamModuleInfo { CapacityBytes = 8 * GiB, ConfiguredSpeedMTs = 2666, DeviceLocator = "DIMM2" },
        ], Now);
        Assert.Equal(FindingSeverity.Attention, mixed.Severity);
        Assert.Equal("Modules: DIMM1: 8 GB @ 3200 MT/s; DIMM2: 8 GB @ 2666 MT/s.", mixed.Evidence);

        // A speed of 0 and an unset speed are both ignored, leaving one known speed, which counts
        // as consistent. The module count still includes all 3.
        var oneKnown = MemoryDiagnosticRules.EvaluateModuleConfiguration(
        [
            new RamModuleInfo { ConfiguredSpeedMTs = 3200 },
            new RamModuleInfo { ConfiguredSpeedMTs = 0 },
            new RamModuleInfo(),
        ], Now);
        Assert.Equal((FindingSeverity.Informational, "3 memory module(s) detected, all reporting a consistent speed."), (oneKnown.Severity, oneKnown.Description));

        // An empty module list yields Possible confidence.
        Assert.Equal(ConfidenceLevel.Possible, MemoryDiagnosticRules.EvaluateModuleConfiguration([], Now).Confidence);
    }
}
