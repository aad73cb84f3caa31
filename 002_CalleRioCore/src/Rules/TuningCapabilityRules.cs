/*
 * Turns gathered hardware evidence into a read-only profile of tuning capabilities. Each
 * capability is rated Unknown, Unavailable or Limited, with a confidence, risk level, source and
 * plain-language evidence text. BuildProfile derives laptop and desktop flags from the form
 * factor, runs the evaluators, and copies the evidence's thermal, health and OEM fields into the
 * profile. ApplySessionContext later returns a copy in which only the BIOS, GPU driver and
 * bottleneck fields are replaced. Each evaluator tests its cases in a fixed order and returns on
 * the first match, and all results go through the shared Build helper, so every capability reports
 * RequiresAdmin true and an unknown rollback availability.
 */
using CalleRio.Core.Models;

namespace CalleRio.Core.Rules;

/// <summary>
/// Conservative per-capability rules for <see cref="PlatformCapabilityProfile"/>. Deliberately
/// does NOT check whether any tuning action currently exists; this layer is read-only, so it
/// can report capabilities that cannot yet be actioned.
/// </summary>
public static class TuningCapabilityRules
{
    /// <summary>
    /// The catch-all <see cref="TuningComponentCategory.Undervolt"/> bucket also holds
    /// Undervolting (no CPU-specific capability type).
    /// </summary>
    public static TuningComponentCategory CategoryFor(TuningCapabilityType type) => type switch
    {
        TuningCapabilityType.CpuMultiplier
            or TuningCapabilityType.CpuBaseClock
            or TuningCapabilityType.CpuVoltage
            or TuningCapabilityType.CpuPowerLimit
            => TuningComponentCategory.Cpu,

        TuningCapabilityType.GpuCoreClock
            or TuningCapabilityType.GpuMemoryClock
            or TuningCapabilityType.GpuVoltage
            or TuningCapabilityType.GpuPowerLimit
            or TuningCapabilityType.GpuFanCurve
            => TuningComponentCategory.Gpu,

        TuningCapabilityType.MemoryFrequency
            or TuningCapabilityType.MemoryXmp
            or TuningCapabilityType.MemoryExpo
            or TuningCapabilityType.MemoryVoltage
            => TuningComponentCategory.Memory,

        TuningCapabilityType.CpuFanControl
            or TuningCapabilityType.GpuFanControl
            or TuningCapabilityType.SystemFanControl
            => TuningComponentCategory.Fan,

        _ => TuningComponentCategory.Undervolt,
    };

    /// <summary>
    /// Builds the full <see cref="PlatformCapabilityProfile"/> from gathered
    /// <see cref="TuningEvidence"/>. <see cref="ApplySessionContext"/> can replace the
    /// session-context fields afterward.
    /// </summary>
    public static PlatformCapabilityProfile BuildProfile(TuningEvidence evidence, DateTimeOffset now)
    {
        // When the form factor is neither laptop nor desktop, both flags are false and the
        // form-factor branches are skipped, so most evaluators reach their closing Unknown result;
        // checks keyed only on an integrated GPU still apply.
        var isLaptop = evidence.FormFactor == SystemFormFactor.Laptop;
        var isDesktop = evidence.FormFactor == SystemFormFactor.Desktop;
        var gpu = evidence.GpuClassification;
        // EvaluateMemoryProfiles runs once here because a single pass over the modules yields both
        // the XMP and the EXPO entry, which are then placed into the memory group of the list
        // below.
        var (xmp, expo) = EvaluateMemoryProfiles(evidence.RamModules);

        // Holds 17 entries, grouped CPU, GPU, memory, fan, undervolt, matching the groups
        // CategoryFor returns. GpuFanCurve and GpuFanControl both come from EvaluateGpuFan, so for
        // any input they get the same status and text; CpuFanControl and SystemFanControl likewise
        // share EvaluateSystemFan.
        var capabilities = new List<TuningCapability>
        {
            EvaluateCpuMultiplier(evidence.CpuName, isLaptop, isDesktop),
            EvaluateCpuBaseClock(isLaptop),
            EvaluateCpuVoltage(evidence.CpuName, isLaptop, isDesktop),
            EvaluateCpuPowerLimit(isLaptop, isDesktop),

            EvaluateGpuClock(TuningCapabilityType.GpuCoreClock, gpu, isLaptop, isDesktop),
            EvaluateGpuClock(TuningCapabilityType.GpuMemoryClock, gpu, isLaptop, isDesktop),
            EvaluateGpuVoltage(gpu, isLaptop, isDesktop),
            EvaluateGpuPowerLimit(gpu, isLaptop, isDesktop),
            EvaluateGpuFan(TuningCapabilityType.GpuFanCurve, gpu, isLaptop, isDesktop),

            EvaluateMemoryFrequency(evidence.RamModules, isLaptop, isDesktop),
            xmp,
            expo,
            EvaluateMemoryVoltage(isLaptop),

            EvaluateSystemFan(TuningCapabilityType.CpuFanControl, isLaptop, isDesktop),
            EvaluateGpuFan(TuningCapabilityType.GpuFanControl, gpu, isLaptop, isDesktop),
            EvaluateSystemFan(TuningCapabilityType.SystemFanControl, isLaptop, isDesktop),

            EvaluateUndervolting(),
        };

        // Only Capabilities and EvaluatedAt are computed here; every other field is copied
        // straight from the evidence, with the OEM name and confidence taken from the nested
        // Manufacturer result.
        return new PlatformCapabilityProfile
        {
            Capabilities = capabilities,
            FormFactor = evidence.FormFactor,
            OemManufacturer = evidence.Manufacturer.Manufacturer,
            OemConfidence = evidence.Manufacturer.Confidence,
            CpuThermal = evidence.CpuThermal,
            GpuThermal = evidence.GpuThermal,
            StorageThermal = evidence.StorageThermal,
            BiosHealth = evidence.BiosHealth,
            GpuDriverHealth = evidence.GpuDriverHealth,
            BottleneckContext = evidence.BottleneckContext,
            StorageHasAttention = evidence.StorageHasAttention,
            EvaluatedAt = now,
        };
    }

    /// <summary>
    /// Builds a new profile instead of rerunning BuildProfile, so capabilities are not re-evaluated
    /// and EvaluatedAt keeps the original build time. The three session fields are taken exactly as
    /// passed, so a null argument clears a value the earlier profile held; all other fields are
    /// carried over from the input profile.
    /// </summary>
    public static PlatformCapabilityProfile ApplySessionContext(
        PlatformCapabilityProfile profile,
        BiosHealthStatus? biosHealth,
        DriverHealthStatus? gpuDriverHealth,
        PerformanceLimitation? bottleneckContext)
        => new()
        {
            Capabilities = profile.Capabilities,
            FormFactor = profile.FormFactor,
            OemManufacturer = profile.OemManufacturer,
            OemConfidence = profile.OemConfidence,
            CpuThermal = profile.CpuThermal,
            GpuThermal = profile.GpuThermal,
            StorageThermal = profile.StorageThermal,
            BiosHealth = biosHealth,
            GpuDriverHealth = gpuDriverHealth,
            BottleneckContext = bottleneckContext,
            StorageHasAttention = profile.StorageHasAttention,
            EvaluatedAt = profile.EvaluatedAt,
        };

    /// <summary>
    /// True when a token of the CPU name contains a digit and ends with one of the known
    /// unlocked/enthusiast SKU suffixes, wherever the model number stands in the name.
    /// </summary>
    public static bool HasEnthusiastSuffix(string? cpuName)
    {
        // Null, empty or whitespace-only names return false before any splitting, so callers may
        // pass a name that was never read.
        if (string.IsNullOrWhiteSpace(cpuName))
        {
            return false;
        }
        // Only the space character separates tokens; tabs or other whitespace are not split on, so
        // a name that uses them is tested as longer tokens.
        var tokens = cpuName.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // The digit check keeps a bare word like "X" or "KF" from counting as a SKU suffix. For
        // "AMD Ryzen 7 5800X3D 8-Core Processor" the token "5800X3D" passes, and "Intel(R)
        // Core(TM) i9-13900K CPU @ 3.00GHz" yields "i9-13900K", which passes; the trailing words
        // and the clock speed match no suffix.
        // The match is Ordinal, so it is case-sensitive: "5800x3d" or "13900k" returns false. A
        // token of "K" alone is rejected by the digit check, not by this match.
        return tokens.Any(token => token.Any(char.IsDigit)
            && UnlockedCpuSuffixes.Any(suffix => token.EndsWith(suffix, StringComparison.Ordinal)));
    }

    /// <summary>
    /// Order matters: entries are tested with EndsWith in array order, so the first match wins.
    /// Every entry ends with "D", "S", "F", "K", "T" or "X", so any token ending in "X3D" or "KS"
    /// still returns true. Only the true/false result is used, though, so reordering changes
    /// nothing today.
    /// </summary>
    private static readonly string[] UnlockedCpuSuffixes = { "X3D", "KS", "KF", "K", "XT", "X" };

    // --- CPU ---

    private static TuningCapability EvaluateCpuMultiplier(string cpuName, bool isLaptop, bool isDesktop)
    {
        // Laptop is tested first, so a laptop whose name carries an enthusiast suffix still gets
        // Unavailable with HighRisk; the name is never consulted.
        if (isLaptop)
        {
            return Unavailable(TuningCapabilityType.CpuMultiplier,
                "This system was detected as a laptop. CPU multiplier control is virtually never exposed on laptop firmware.",
                "Chassis/battery detection", TuningRiskLevel.HighRisk);
        }

        // isDesktop is also required: a name such as "Ryzen 7 5800X3D" on a system whose form
        // factor was not determined falls through to the Unknown result below, not to Limited.
        if (isDesktop && HasEnthusiastSuffix(cpuName))
        {
            // The CPU name is placed into the evidence text exactly as read, inside quotes.
            return Limited(TuningCapabilityType.CpuMultiplier,
                $"CPU name (\"{cpuName}\") suggests an unlocked/enthusiast SKU, which commonly allows multiplier adjustment on a matching motherboard. This does not confirm your specific board exposes this control — Windows cannot read or set CPU multiplier state.",
                "Win32_Processor.Name pattern", TuningRiskLevel.Advanced, requiresVendorSoftware: false);
        }

        // Reached for desktops without a matching suffix and for undetermined form factors. Unlike
        // the Limited branch, it flags HighRisk rather than Advanced and requires BIOS access.
        return Unknown(TuningCapabilityType.CpuMultiplier,
            "CPU multiplier lock state cannot be determined by Windows without BIOS-level access.",
            "Win32_Processor", TuningRiskLevel.HighRisk, requiresBios: true, requiresVendorSoftware: false);
    }

    /// <summary>
    /// Only the laptop flag is taken, so desktops and undetermined form factors share the same
    /// Unknown result; no CPU name check applies to base clock.
    /// </summary>
    private static TuningCapability EvaluateCpuBaseClock(bool isLaptop)
    {
        if (!isLaptop)
        {
            return Unknown(TuningCapabilityType.CpuBaseClock,
                "Windows exposes no signal indicating whether this motherboard supports independent base clock adjustment.",
                "No available signal", TuningRiskLevel.HighRisk, requiresBios: true, requiresVendorSoftware: false);
        }

        return Unavailable(TuningCapabilityType.CpuBaseClock,
            "Base clock (BCLK) adjustment is not exposed on laptop firmware.",
            "Chassis/battery detection", TuningRiskLevel.HighRisk);
    }

    private static TuningCapability EvaluateCpuVoltage(string cpuName, bool isLaptop, bool isDesktop)
    {
        // Same decision order as EvaluateCpuMultiplier, but the risk levels differ: a laptop
        // yields NotRecommended, and even the enthusiast-desktop Limited result is HighRisk.
        if (isLaptop)
        {
            return Unavailable(TuningCapabilityType.CpuVoltage,
                "Laptop firmware does not expose CPU voltage control to the operating system.",
                "Chassis/battery detection", TuningRiskLevel.NotRecommended);
        }

        if (isDesktop && HasEnthusiastSuffix(cpuName))
        {
            return Limited(TuningCapabilityType.CpuVoltage,
                $"CPU name (\"{cpuName}\") suggests an unlocked/enthusiast SKU. Voltage adjustment is commonly exposed on matching motherboards, but this cannot be confirmed or read by Windows.",
                "Win32_Processor.Name pattern", TuningRiskLevel.HighRisk, requiresVendorSoftware: false);
        }

        return Unknown(TuningCapabilityType.CpuVoltage,
            "CPU voltage control availability cannot be determined without BIOS-level access.",
            "Win32_Processor", TuningRiskLevel.HighRisk, requiresBios: true, requiresVendorSoftware: false);
    }

    private static TuningCapability EvaluateCpuPowerLimit(bool isLaptop, bool isDesktop)
    {
        // Both known form factors get Limited here, unlike the other CPU evaluators. The laptop
        // result needs vendor software and is NotRecommended, while the desktop result is Advanced
        // and needs no vendor software.
        if (isLaptop)
        {
            return Limited(TuningCapabilityType.CpuPowerLimit,
                "Laptop CPU power limits (PL1/PL2) are typically set by the OEM and, if adjustable at all, usually require vendor-specific software.",
                "Chassis/battery detection", TuningRiskLevel.NotRecommended, requiresVendorSoftware: true);
        }

        if (isDesktop)
        {
            return Limited(TuningCapabilityType.CpuPowerLimit,
                "CPU power limits are commonly BIOS-adjustable on desktop motherboards regardless of SKU lock status, but exact support varies by motherboard vendor and cannot be confirmed by Windows.",
                "Motherboard class (desktop)", TuningRiskLevel.Advanced, requiresVendorSoftware: false);
        }

        // Reached only when neither form-factor flag is set.
        return Unknown(TuningCapabilityType.CpuPowerLimit,
            "System form factor could not be determined, so CPU power limit adjustability cannot be estimated.",
            "Chassis/battery detection", TuningRiskLevel.Advanced, requiresBios: true, requiresVendorSoftware: false);
    }

    // --- GPU ---

    public static TuningCapability EvaluateGpuClock(
        TuningCapabilityType type, GpuClassification gpu, bool isLaptop, bool isDesktop)
    {
        // Integrated is checked before form factor, so an integrated GPU is Unavailable on
        // laptops, desktops and undetermined systems alike. The type is passed through unchanged,
        // so GpuCoreClock and GpuMemoryClock always receive identical status and text.
        if (gpu == GpuClassification.Integrated)
        {
            return Unavailable(type,
                "Integrated graphics clocks are tied to CPU package power management and are not independently controllable through this product.",
                "GPU classification (integrated)", TuningRiskLevel.NotRecommended);
        }

        // A dedicated GPU on a system that is neither laptop nor desktop matches neither dedicated
        // branch and falls to Unknown, as does any classification other than Integrated or
        // Dedicated.
        if (gpu == GpuClassification.Dedicated && isLaptop)
        {
            return Limited(type,
                "A dedicated laptop GPU was detected, but laptop GPU clocks are frequently locked or managed by OEM power profiles.",
                "GPU classification (dedicated) + chassis detection", TuningRiskLevel.NotRecommended, requiresVendorSoftware: true);
        }

        if (gpu == GpuClassification.Dedicated && isDesktop)
        {
            return Limited(type,
                "A dedicated desktop GPU was detected. Clock adjustment is commonly supported via vendor utilities, but requires vendor software this product does not install or automate.",
                "GPU classification (dedicated)", TuningRiskLevel.Advanced, requiresVendorSoftware: true);
        }

        // This Unknown sets both requiresBios and requiresVendorSoftware true, whereas the CPU
        // Unknown results pass requiresVendorSoftware false.
        return Unknown(type,
            "GPU type could not be reliably classified, so clock adjustability cannot be estimated.",
            "Win32_VideoController", TuningRiskLevel.Advanced, requiresBios: true, requiresVendorSoftware: true);
    }

    public static TuningCapability EvaluateGpuVoltage(GpuClassification gpu, bool isLaptop, bool isDesktop)
    {
        // Here the laptop check comes before the GPU classification, so a laptop with integrated
        // graphics also gets this laptop Unavailable result rather than the integrated one below.
        if (isLaptop)
        {
            return Unavailable(TuningCapabilityType.GpuVoltage,
                "Laptop dedicated GPUs almost never expose voltage control, even through vendor utilities.",
                "Chassis/battery detection", TuningRiskLevel.NotRecommended);
        }

        if (gpu == GpuClassification.Integrated)
        {
            return Unavailable(TuningCapabilityType.GpuVoltage,
                "Integrated graphics voltage is tied to the CPU package and is not independently controllable through this product.",
                "GPU classification (integrated)", TuningRiskLevel.NotRecommended);
        }

        // Dedicated on desktop is the only Limited path. It carries HighRisk, whereas the desktop
        // Limited results for GPU clocks and power limits use Advanced.
        if (gpu == GpuClassification.Dedicated && isDesktop)
        {
            return Limited(TuningCapabilityType.GpuVoltage,
                "A dedicated desktop GPU was detected. Voltage adjustment is sometimes exposed via vendor utilities, but this cannot be confirmed by Windows.",
                "GPU classification (dedicated)", TuningRiskLevel.HighRisk, requiresVendorSoftware: true);
        }

        // Reached by a dedicated GPU when the form factor is undetermined, or by an unclassified
        // GPU on any system that is not a laptop.
        return Unknown(TuningCapabilityType.GpuVoltage,
            "GPU type could not be reliably classified, so voltage adjustability cannot be estimated.",
            "Win32_VideoController", TuningRiskLevel.HighRisk, requiresBios: true, requiresVendorSoftware: true);
    }

    public static TuningCapability EvaluateGpuPowerLimit(GpuClassification gpu, bool isLaptop, bool isDesktop)
    {
        // Decision order matches EvaluateGpuClock: integrated first, then dedicated on laptop,
        // then dedicated on desktop, with anything else Unknown.
        if (gpu == GpuClassification.Integrated)
        {
            return Unavailable(TuningCapabilityType.GpuPowerLimit,
                "Integrated graphics power is shared with the CPU power budget and is not an independently adjustable GPU-only limit.",
                "GPU classification (integrated)", TuningRiskLevel.NotRecommended);
        }

        if (gpu == GpuClassification.Dedicated && isLaptop)
        {
            return Limited(TuningCapabilityType.GpuPowerLimit,
                "A dedicated laptop GPU was detected. Some gaming laptops expose a GPU power-limit slider via vendor software, but this cannot be confirmed here.",
                "GPU classification (dedicated) + chassis detection", TuningRiskLevel.NotRecommended, requiresVendorSoftware: true);
        }

        if (gpu == GpuClassification.Dedicated && isDesktop)
        {
            return Limited(TuningCapabilityType.GpuPowerLimit,
                "A dedicated desktop GPU was detected. Power limit adjustment is commonly supported via vendor utilities, but requires vendor software this product does not install or automate.",
                "GPU classification (dedicated)", TuningRiskLevel.Advanced, requiresVendorSoftware: true);
        }

        return Unknown(TuningCapabilityType.GpuPowerLimit,
            "GPU type could not be reliably classified, so power-limit adjustability cannot be estimated.",
            "Win32_VideoController", TuningRiskLevel.Advanced, requiresBios: true, requiresVendorSoftware: true);
    }

    public static TuningCapability EvaluateGpuFan(
        TuningCapabilityType type, GpuClassification gpu, bool isLaptop, bool isDesktop)
    {
        // Serves both GpuFanCurve and GpuFanControl. Laptops are rejected before the GPU
        // classification is examined.
        if (isLaptop)
        {
            return Unavailable(type,
                "Laptop cooling is managed as a shared system by the embedded controller (EC); an independent GPU-only fan curve is not exposed.",
                "Chassis/battery detection", TuningRiskLevel.NotRecommended);
        }

        if (gpu == GpuClassification.Dedicated && isDesktop)
        {
            return Limited(type,
                "A dedicated desktop GPU was detected. Fan behavior is commonly adjustable via vendor utilities, but requires vendor software this product does not install or automate.",
                "GPU classification (dedicated)", TuningRiskLevel.Caution, requiresVendorSoftware: true);
        }

        // Every remaining case returns Unavailable rather than Unknown: an integrated or
        // unclassified GPU on a desktop, and any GPU when the form factor is undetermined. This is
        // the only GPU evaluator with no Unknown result.
        return Unavailable(type,
            "No dedicated GPU with an independent fan was reliably detected.",
            "Win32_VideoController", TuningRiskLevel.Caution);
    }

    // --- Fans ---

    private static TuningCapability EvaluateSystemFan(TuningCapabilityType type, bool isLaptop, bool isDesktop)
    {
        // Serves CpuFanControl and SystemFanControl, so those two always match each other; GPU
        // classification plays no part.
        if (isLaptop)
        {
            return Unavailable(type,
                "Laptop fan behavior is controlled by the embedded controller (EC) and OEM firmware, not independently exposed to the operating system.",
                "Chassis/battery detection", TuningRiskLevel.NotRecommended);
        }

        if (isDesktop)
        {
            return Limited(type,
                "Desktop motherboards commonly expose fan curve control via BIOS or a vendor utility, but exact support varies by board and cannot be confirmed by Windows.",
                "Motherboard class (desktop)", TuningRiskLevel.Caution, requiresVendorSoftware: true);
        }

        // An undetermined form factor is the only Unknown case, and it is flagged as needing both
        // BIOS and vendor software.
        return Unknown(type,
            "System form factor could not be determined, so fan control adjustability cannot be estimated.",
            "Chassis/battery detection", TuningRiskLevel.Caution, requiresBios: true, requiresVendorSoftware: true);
    }

    // --- Memory ---

    /// <summary>
    /// Written deliberately: when a module's configured speed is already at its rated speed,
    /// Windows genuinely cannot distinguish "XMP/EXPO not available on this board" from
    /// "XMP/EXPO available and already active". That case reports Unknown with the honest
    /// reason, never Unavailable. When a module's configured speed is measurably below its
    /// rated speed, a faster performance profile may exist, activation still requires a
    /// BIOS/UEFI change this product does not automate, and the product cannot determine
    /// whether XMP versus EXPO applies — both XMP and EXPO map to Limited here, never a
    /// confident supported claim.
    /// </summary>
    private static (TuningCapability Xmp, TuningCapability Expo) EvaluateMemoryProfiles(
        IReadOnlyList<RamModuleInfo> modules)
    {
        // The empty check must come first. With no modules, the headroom Any below would return
        // false and produce the "already matches rated speed" text, which would misdescribe a
        // system with no module data.
        if (modules.Count == 0)
        {
            var unknownXmp = Unknown(TuningCapabilityType.MemoryXmp,
                "No memory module information was available.",
                "Win32_PhysicalMemory", TuningRiskLevel.Advanced, requiresBios: true, requiresVendorSoftware: false);
            var unknownExpo = Unknown(TuningCapabilityType.MemoryExpo,
                "No memory module information was available.",
                "Win32_PhysicalMemory", TuningRiskLevel.Advanced, requiresBios: true, requiresVendorSoftware: false);
            return (unknownXmp, unknownExpo);
        }

        // One module with a missing or zero rated or configured speed makes both results Unknown,
        // even if another module shows headroom; for example, modules at 3200/2133 and 3200/null
        // give Unknown. Passing this check also guarantees the comparison below sees only
        // non-null, non-zero values.
        if (modules.Any(m => m.RatedSpeedMTs is null or 0 || m.ConfiguredSpeedMTs is null or 0))
        {
            var unknownXmp = Unknown(TuningCapabilityType.MemoryXmp,
                "Rated or configured speed could not be read for at least one installed module.",
                "Win32_PhysicalMemory", TuningRiskLevel.Advanced, requiresBios: true, requiresVendorSoftware: false);
            var unknownExpo = Unknown(TuningCapabilityType.MemoryExpo,
                "Rated or configured speed could not be read for at least one installed module.",
                "Win32_PhysicalMemory", TuningRiskLevel.Advanced, requiresBios: true, requiresVendorSoftware: false);
            return (unknownXmp, unknownExpo);
        }

        // Headroom needs just one module rated above its configured speed. For example, 3600 rated
        // with 2400 configured counts as headroom; 3200/3200 does not. A module configured above
        // its rating, such as 3600 configured on a 3200 rating, also does not count and takes the
        // Unknown branch.
        var anyHeadroom = modules.Any(m => m.RatedSpeedMTs > m.ConfiguredSpeedMTs);
        if (!anyHeadroom)
        {
            var unknownXmp = Unknown(TuningCapabilityType.MemoryXmp,
                "Configured memory speed already matches the module's rated speed. Whether a separate XMP/EXPO profile exists cannot be confirmed either way.",
                "Win32_PhysicalMemory (Speed vs ConfiguredClockSpeed)", TuningRiskLevel.Advanced, requiresBios: true, requiresVendorSoftware: false);
            var unknownExpo = Unknown(TuningCapabilityType.MemoryExpo,
                "Configured memory speed already matches the module's rated speed. Whether a separate XMP/EXPO profile exists cannot be confirmed either way.",
                "Win32_PhysicalMemory (Speed vs ConfiguredClockSpeed)", TuningRiskLevel.Advanced, requiresBios: true, requiresVendorSoftware: false);
            return (unknownXmp, unknownExpo);
        }

        // Both results share Advanced risk and no vendor-software requirement; Limited also fixes
        // RequiresBios and Reversible to true for each.
        var xmp = Limited(TuningCapabilityType.MemoryXmp,
            "At least one module's configured speed is lower than its rated speed, suggesting a faster memory performance profile may exist on the module. Activation requires a BIOS/UEFI change; this product cannot verify BIOS support or which profile family (XMP or EXPO) applies.",
            "Win32_PhysicalMemory (Speed vs ConfiguredClockSpeed)", TuningRiskLevel.Advanced, requiresVendorSoftware: false);
        var expo = Limited(TuningCapabilityType.MemoryExpo,
            "At least one module's configured speed is lower than its rated speed, suggesting a faster memory performance profile may exist on the module. Activation requires a BIOS/UEFI change; this product cannot verify BIOS support or which profile family (XMP or EXPO) applies.",
            "Win32_PhysicalMemory (Speed vs ConfiguredClockSpeed)", TuningRiskLevel.Advanced, requiresVendorSoftware: false);
        return (xmp, expo);
    }

    private static TuningCapability EvaluateMemoryFrequency(
        IReadOnlyList<RamModuleInfo> modules, bool isLaptop, bool isDesktop)
    {
        // Empty module data takes precedence over form factor, so even a known desktop reports
        // Unknown here. Apart from this count, module speeds are not inspected; the rest of the
        // outcome depends only on form factor.
        if (modules.Count == 0)
        {
            return Unknown(TuningCapabilityType.MemoryFrequency,
                "No memory module information was available.",
                "Win32_PhysicalMemory", TuningRiskLevel.Advanced, requiresBios: true, requiresVendorSoftware: false);
        }

        if (isLaptop)
        {
            return Unknown(TuningCapabilityType.MemoryFrequency,
                "This system was detected as a laptop. Windows cannot determine whether memory is soldered (fixed frequency) or socketed (potentially adjustable).",
                "Chassis/battery detection", TuningRiskLevel.Advanced, requiresBios: true, requiresVendorSoftware: false);
        }

        // A desktop alone earns Limited; the speed comparison used for XMP/EXPO has no effect on
        // this result.
        if (isDesktop)
        {
            return Limited(TuningCapabilityType.MemoryFrequency,
                "Desktop motherboards commonly allow manual memory frequency configuration in BIOS, but exact support varies by board and cannot be confirmed by Windows.",
                "Motherboard class (desktop)", TuningRiskLevel.Advanced, requiresVendorSoftware: false);
        }

        return Unknown(TuningCapabilityType.MemoryFrequency,
            "System form factor could not be determined, so memory frequency adjustability cannot be estimated.",
            "Chassis/battery detection", TuningRiskLevel.Advanced, requiresBios: true, requiresVendorSoftware: false);
    }

    /// <summary>
    /// Only the laptop flag is used. Desktops and undetermined form factors share the HighRisk
    /// Unknown result, so memory voltage never comes out Limited.
    /// </summary>
    private static TuningCapability EvaluateMemoryVoltage(bool isLaptop)
    {
        if (isLaptop)
        {
            return Unavailable(TuningCapabilityType.MemoryVoltage,
                "Laptop firmware does not expose memory voltage control to the operating system.",
                "Chassis/battery detection", TuningRiskLevel.NotRecommended);
        }

        return Unknown(TuningCapabilityType.MemoryVoltage,
            "Memory voltage control availability cannot be determined without BIOS-level access.",
            "No available signal", TuningRiskLevel.HighRisk, requiresBios: true, requiresVendorSoftware: false);
    }

    // --- Undervolt ---

    private static TuningCapability EvaluateUndervolting()
        => Unknown(TuningCapabilityType.Undervolting,
            "Undervolting support depends on CPU microcode and BIOS mitigations that vary significantly by system and cannot be confirmed by Windows.",
            "No available signal", TuningRiskLevel.Advanced, requiresBios: true, requiresVendorSoftware: false);

    // --- Builders ---

    private static TuningCapability Build(
        TuningCapabilityType type,
        TuningCapabilityStatus status,
        ConfidenceLevel confidence,
        string evidence,
        string source,
        TuningRiskLevel risk,
        bool requiresAdmin,
        bool requiresBios,
        bool requiresVendorSoftware,
        bool? reversible) => new()
        {
            CapabilityType = type,
            Status = status,
            Confidence = confidence,
            Evidence = evidence,
            Source = source,
            RiskLevel = risk,
            RequiresAdmin = requiresAdmin,
            RequiresBios = requiresBios,
            RequiresVendorSoftware = requiresVendorSoftware,
            Reversible = reversible,
            RollbackAvailability = TuningRollbackAvailability.Unknown,
        };

    /// <summary>
    /// Unknown results use Possible confidence and leave Reversible null. requiresAdmin is fixed
    /// true here and in the other two builders, so every capability reports RequiresAdmin true, and
    /// Build sets RollbackAvailability to Unknown for all of them. The optional defaults are never
    /// relied on in this class, because every caller passes both flags.
    /// </summary>
    private static TuningCapability Unknown(
        TuningCapabilityType type, string evidence, string source, TuningRiskLevel risk,
        bool requiresBios = true, bool requiresVendorSoftware = false)
        => Build(type, TuningCapabilityStatus.Unknown, ConfidenceLevel.Possible, evidence, source, risk,
            requiresAdmin: true, requiresBios: requiresBios, requiresVendorSoftware: requiresVendorSoftware, reversible: null);

    /// <summary>
    /// Unavailable takes no flags: it always sets RequiresBios true and RequiresVendorSoftware
    /// false, and it uses Likely confidence where Unknown and Limited use Possible.
    /// </summary>
    private static TuningCapability Unavailable(
        TuningCapabilityType type, string evidence, string source, TuningRiskLevel risk)
        => Build(type, TuningCapabilityStatus.Unavailable, ConfidenceLevel.Likely, evidence, source, risk,
            requiresAdmin: true, requiresBios: true, requiresVendorSoftware: false, reversible: null);

    /// <summary>
    /// Limited is the only builder that sets Reversible to true. RequiresBios is always true here,
    /// even for GPU results that otherwise point to vendor software.
    /// </summary>
    private static TuningCapability Limited(
        TuningCapabilityType type, string evidence, string source, TuningRiskLevel risk,
        bool requiresVendorSoftware = false)
        => Build(type, TuningCapabilityStatus.Limited, ConfidenceLevel.Possible, evidence, source, risk,
            requiresAdmin: true, requiresBios: true, requiresVendorSoftware: requiresVendorSoftware, reversible: true);
}
