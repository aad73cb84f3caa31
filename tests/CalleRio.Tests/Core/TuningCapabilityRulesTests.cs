/*
 * Checks how TuningCapabilityRules.BuildProfile rates the CPU multiplier and memory profile
 * capabilities from hardware evidence. Capability builds one full evidence record in which only
 * the form factor, CPU name and memory modules vary, and it marks every thermal reading
 * unavailable. It then returns the profile entry of the requested type. The tests compare that
 * entry's Status, and for a laptop its RiskLevel, against the expected outcome.
 */
using CalleRio.Core.Models;
using CalleRio.Core.Rules;

namespace CalleRio.Tests.Core;

public class TuningCapabilityRulesTests
{
    /// <summary>
    /// Fixed evaluation instant handed to BuildProfile, so every call works against the same clock.
    /// </summary>
    private static readonly DateTimeOffset Now = new(2025, 6, 1, 12, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// cpuName defaults to a name without an unlocked suffix, so memory tests never pick up a
    /// Limited multiplier. Because modules is a params array, leaving it out gives an empty module
    /// list.
    /// </summary>
    private static TuningCapability Capability(TuningCapabilityType type, SystemFormFactor formFactor, string cpuName = "Intel Core i5-13400",
        params RamModuleInfo[] modules)
    {
        // One shared unread reading is used for CPU, GPU and storage, which keeps thermal data
        // from influencing any capability.
        var unread = new ThermalReading { Source = ThermalSource.Cpu, Detection = DetectionMethod.Unavailable };
        var profile = TuningCapabilityRules.BuildProfile(new TuningEvidence
        {
            CpuName = cpuName,
            GpuClassification = GpuClassification.Dedicated,
            RamModules = modules,
            FormFactor = formFactor,
            Manufacturer = new ManufacturerIdentification { Manufacturer = "ASUS", Confidence = ConfidenceLevel.Confirmed, Evidence = "e" },
            CpuThermal = unread,
            GpuThermal = unread,
            StorageThermal = unread,
            StorageHasAttention = false
        }, Now);
        // The null-forgiving operator assumes the profile holds an entry of every requested type.
        // A missing one would surface as a NullReferenceException at the Status access rather than
        // as a failed assertion.
        return profile.Find(type)!;
    }

    /// <summary>
    /// Either speed may be null to model a module whose value could not be read.
    /// </summary>
    private static RamModuleInfo Module(uint? rated, uint? configured) => new() { RatedSpeedMTs = rated, ConfiguredSpeedMTs = configured };

    [Fact]
    public void Cpu_multiplier_is_limited_only_for_an_unlocked_name_on_a_desktop()
    {
        // A desktop with an unlocked name gives Limited, and the full branded string with (R),
        // (TM) and a clock suffix must still match.
        Assert.Equal(TuningCapabilityStatus.Limited, Capability(TuningCapabilityType.CpuMultiplier, SystemFormFactor.Desktop, "Intel Core i9-13900K").Status);
        Assert.Equal(TuningCapabilityStatus.Limited, Capability(TuningCapabilityType.CpuMultiplier, SystemFormFactor.Desktop, "AMD Ryzen 7 5800X3D").Status);
        Assert.Equal(TuningCapabilityStatus.Limited, Capability(TuningCapabilityType.CpuMultiplier, SystemFormFactor.Desktop, "Intel(R) Core(TM) i9-13900K CPU @ 3.00GHz").Status);
        // A locked name on a desktop, or an unlocked name on an unknown form factor, both stay
        // Unknown.
        Assert.Equal(TuningCapabilityStatus.Unknown, Capability(TuningCapabilityType.CpuMultiplier, SystemFormFactor.Desktop, "Intel Core i5-13400").Status);
        Assert.Equal(TuningCapabilityStatus.Unknown, Capability(TuningCapabilityType.CpuMultiplier, SystemFormFactor.Unknown, "Intel Core i9-13900K").Status);

        // On a laptop the multiplier is Unavailable and HighRisk, even for this high-end mobile
        // part.
        var laptop = Capability(TuningCapabilityType.CpuMultiplier, SystemFormFactor.Laptop, "Intel Core i9-13980HX");
        Assert.Equal((TuningCapabilityStatus.Unavailable, TuningRiskLevel.HighRisk), (laptop.Status, laptop.RiskLevel));
    }

    [Fact]
    public void Memory_profile_is_limited_only_when_a_module_runs_below_its_rated_speed()
    {
        // One module below its rating (here 2133 against 3200) is enough even when another module
        // runs at full speed. The same rule drives both the XMP and EXPO entries.
        Assert.Equal(TuningCapabilityStatus.Limited,
            Capability(TuningCapabilityType.MemoryXmp, SystemFormFactor.Desktop, modules: [Module(3200, 2133), Module(3200, 3200)]).Status);
        Assert.Equal(TuningCapabilityStatus.Limited,
            Capability(TuningCapabilityType.MemoryExpo, SystemFormFactor.Desktop, modules: [Module(6000, 4800)]).Status);

        // Matching rated and configured speeds give Unknown, since there is nothing to gain.
        Assert.Equal(TuningCapabilityStatus.Unknown, Capability(TuningCapabilityType.MemoryXmp, SystemFormFactor.Desktop, modules: [Module(3200, 3200)]).Status);
        // The first module is slow here, yet the second module's unread configured speed turns the
        // result Unknown. An unread speed on any module therefore outweighs a detected shortfall.
        // With no modules at all the status is also Unknown.
        Assert.Equal(TuningCapabilityStatus.Unknown, Capability(TuningCapabilityType.MemoryXmp, SystemFormFactor.Desktop, modules: [Module(3200, 2133), Module(3200, null)]).Status);
        Assert.Equal(TuningCapabilityStatus.Unknown, Capability(TuningCapabilityType.MemoryXmp, SystemFormFactor.Desktop).Status);
    }
}
