using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;
using CalleRio.Core.Rules;
using CalleRio.Services.Windows.Storage;

namespace CalleRio.Services.Windows.Diagnostics;

/// <summary>
/// Windows implementation of <see cref="ITuningCapabilityProvider"/>. It gathers hardware evidence
/// through the existing WMI readers and assembles a <see cref="PlatformCapabilityProfile"/> via the pure
/// <see cref="TuningCapabilityRules"/>. Each signal is read defensively here and simply omitted (null)
/// when the platform can't report it — callers must treat unknown signals as missing evidence, never
/// as faults. This is read-only and never changes the PC.
/// </summary>
public sealed class TuningCapabilityService : ITuningCapabilityProvider
{
    private readonly CpuInventoryReader _cpuReader;
    private readonly CpuRuntimeReader _cpuRuntimeReader;
    private readonly GpuRuntimeReader _gpuRuntimeReader;
    private readonly RamInventoryReader _ramReader;
    private readonly SystemChassisReader _chassisReader;
    private readonly MotherboardInventoryReader _motherboardReader;
    private readonly ComputerSystemReader _computerSystemReader;
    private readonly StorageTemperatureReader _storageTemperatureReader;
    private readonly IDiagnosticRunCache _runCache;
    private readonly IAppLogger _logger;

    // Read-only passive hardware readers.
    public TuningCapabilityService(CpuInventoryReader cpuReader, CpuRuntimeReader cpuRuntimeReader,
        GpuRuntimeReader gpuRuntimeReader, RamInventoryReader ramReader, SystemChassisReader chassisReader,
        MotherboardInventoryReader motherboardReader, ComputerSystemReader computerSystemReader,
        StorageTemperatureReader storageTemperatureReader, IDiagnosticRunCache runCache, IAppLogger logger)
    {
        _cpuReader = cpuReader;
        _cpuRuntimeReader = cpuRuntimeReader;
        _gpuRuntimeReader = gpuRuntimeReader;
        _ramReader = ramReader;
        _chassisReader = chassisReader;
        _motherboardReader = motherboardReader;
        _computerSystemReader = computerSystemReader;
        _storageTemperatureReader = storageTemperatureReader;
        _runCache = runCache;
        _logger = logger;
    }

    public Task<PlatformCapabilityProfile> GetProfileAsync(CancellationToken cancellationToken = default)
    {
        // Checked before the WMI reads start and again before the profile is built, so a cancelled
        // request neither starts the reads nor returns a profile.
        cancellationToken.ThrowIfCancellationRequested();
        // Evidence is gathered before the profile is built. Never synthesized — null when unknown.
        var evidence = GatherEvidence();
        cancellationToken.ThrowIfCancellationRequested();
        // Completes synchronously; the reads block the calling thread and the profile is stamped
        // with the local time after gathering ends.
        return Task.FromResult(TuningCapabilityRules.BuildProfile(evidence, DateTimeOffset.Now));
    }

    // Gathers raw hardware signals defensively: each capability is attempted independently and simply
    // omitted / left unknown when its source is unavailable.
    private TuningEvidence GatherEvidence()
    {
        string? cpuName = null;
        uint? cpuMaxMhz = null;
        // Each block below catches independently, so one failing reader only blanks its own signal
        // and the others still fill in.
        try
        {
            var cpu = _cpuReader.ReadRaw();
            cpuName = cpu.Name;
            cpuMaxMhz = cpu.MaxClockMHz;
        }
        catch (Exception ex) { _logger.Warning("Advanced Tuning could not read CPU inventory.", ("error", ex.Message)); }

        string? gpuName = null;
        var gpuClassification = GpuClassification.Unknown;
        try
        {
            var adapters = _gpuRuntimeReader.ReadAdapters();
            // A discrete-likely adapter with reported VRAM above zero wins; otherwise the first
            // adapter is used, and an empty list leaves name null and classification Unknown.
            var primary = adapters.FirstOrDefault(a => a.Classification == GpuClassification.DiscreteLikely && a.VramBytes is > 0)
                          ?? adapters.FirstOrDefault();
            if (primary is not null)
            {
                gpuName = primary.Name;
                gpuClassification = primary.Classification;
            }
        }
        catch (Exception ex) { _logger.Warning("Advanced Tuning could not read GPU inventory.", ("error", ex.Message)); }

        // Starts as an empty list rather than null, so the rules always receive a collection even
        // when the read throws.
        IReadOnlyList<RamModuleInfo> ramModules = [];
        try { ramModules = _ramReader.GetModuleDetails(); }
        catch (Exception ex) { _logger.Warning("Advanced Tuning could not read memory module details.", ("error", ex.Message)); }

        bool? isLaptop = null;
        try { isLaptop = _chassisReader.IsLikelyLaptop(); }
        catch (Exception ex) { _logger.Warning("Advanced Tuning could not determine chassis type.", ("error", ex.Message)); }
        // Runs outside the try so a form factor is always produced; a null isLaptop is passed
        // through to the rules as unknown.
        var formFactor = BiosIntelligenceRules.ClassifyFormFactor(isLaptop);

        // The manufacturer signals are computed together so confidence stays honest, separate from
        // formFactor.
        var manufacturer = new ManufacturerIdentification { Manufacturer = null, Confidence = ConfidenceLevel.Low, Evidence = "Manufacturer signals could not be read." };
        // Board, system and BIOS vendor are read in one block, so a failure in any of them keeps
        // the Low-confidence default for all three.
        try
        {
            var raw = _motherboardReader.ReadRaw();
            var computerManufacturer = _computerSystemReader.Read().Manufacturer;
            manufacturer = BiosIntelligenceRules.IdentifyManufacturer(raw.BoardManufacturer, computerManufacturer, raw.BiosVendor);
        }
        catch (Exception ex) { _logger.Warning("Advanced Tuning could not identify system manufacturer.", ("error", ex.Message)); }

        // CPU thermal headroom; a missing reading is recorded as Unknown.
        var cpuThermal = new ThermalReading { Source = ThermalSource.Cpu, Celsius = null, Detection = DetectionMethod.Unknown };
        try
        {
            var temp = _cpuRuntimeReader.TryReadTemperatureCelsius();
            // A null reading without an exception still counts as Unknown; HardwareSensor is
            // recorded only when a value came back.
            cpuThermal = new ThermalReading { Source = ThermalSource.Cpu, Celsius = temp, Detection = temp is null ? DetectionMethod.Unknown : DetectionMethod.HardwareSensor };
        }
        catch (Exception ex) { _logger.Warning("Advanced Tuning could not read CPU temperature.", ("error", ex.Message)); }

        // GPU thermal has no raw reader yet — honestly report Unknown (never faked).
        var gpuThermal = new ThermalReading { Source = ThermalSource.Gpu, Celsius = null, Detection = DetectionMethod.Unknown };
        var storageThermal = new ThermalReading { Source = ThermalSource.Storage, Celsius = null, Detection = DetectionMethod.Unknown };
        try
        {
            // The reader reports its own detection method, which is kept as given rather than
            // inferred from whether a value exists.
            var (storageTemp, storageMethod) = _storageTemperatureReader.TryGetTemperatureCelsius(physicalDriveIndex: 0);
            storageThermal = new ThermalReading { Source = ThermalSource.Storage, Celsius = storageTemp, Detection = storageMethod };
        }
        catch (Exception ex) { _logger.Warning("Advanced Tuning could not read storage temperature.", ("error", ex.Message)); }

        // Prior diagnostic context (never a blocker, false when not evaluated). BIOS/driver/bottleneck
        // are left unset; the last run's storage status is used when available.
        var lastRun = _runCache.Last;
        // False when there is no cached run, no DiskStorage category, or no Critical or Warning
        // finding; the comparison with true folds the null chain into false.
        bool storageHasAttention = lastRun?.Categories.FirstOrDefault(c => c.Category == DiagnosticCategory.DiskStorage)
            ?.Findings.Any(f => f.Severity is FindingSeverity.Critical or FindingSeverity.Warning) == true;

        return new TuningEvidence
        {
            CpuName = cpuName,
            CpuMaxClockMHz = cpuMaxMhz,
            GpuName = gpuName,
            GpuClassification = gpuClassification,
            RamModules = ramModules,
            FormFactor = formFactor,
            Manufacturer = manufacturer,
            CpuThermal = cpuThermal,
            GpuThermal = gpuThermal,
            StorageThermal = storageThermal,
            BiosHealth = null,
            GpuDriverHealth = null,
            BottleneckContext = null,
            StorageHasAttention = storageHasAttention
        };
    }
}
