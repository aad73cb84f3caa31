/*
 * Collects BIOS, board, system model, chassis, firmware mode, Secure Boot and TPM readings into
 * one BiosSnapshot. It then runs the snapshot through BiosIntelligenceRules to get the
 * manufacturer, model match, update state, health and age text. Each reader call has its own
 * try/catch around a preset fallback value, so a failure is logged as a warning and only that
 * reading keeps its default. The update state is evaluated without an official version, so the
 * result rests only on locally read values. No state is kept between calls, and the result is
 * returned as an already completed task.
 */
using System.Management;
using System.Security.Cryptography;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;
using CalleRio.Core.Rules;

namespace CalleRio.Services.Windows.Diagnostics;

/// <summary>
/// Read-only BIOS / Motherboard / Firmware inventory — see
/// <see cref="IBiosInventoryService"/>.
/// </summary>
public sealed class BiosInventoryService : IBiosInventoryService
{
    private readonly MotherboardInventoryReader _motherboardReader;
    private readonly ComputerSystemReader _computerSystemReader;
    private readonly SystemChassisReader _chassisReader;
    private readonly FirmwareEnvironmentReader _firmwareEnvironmentReader;
    private readonly TpmInventoryReader _tpmReader;
    private readonly IAppLogger _logger;

    public BiosInventoryService(
        MotherboardInventoryReader motherboardReader,
        ComputerSystemReader computerSystemReader,
        SystemChassisReader chassisReader,
        FirmwareEnvironmentReader firmwareEnvironmentReader,
        TpmInventoryReader tpmReader,
        IAppLogger logger)
    {
        _motherboardReader = motherboardReader;
        _computerSystemReader = computerSystemReader;
        _chassisReader = chassisReader;
        _firmwareEnvironmentReader = firmwareEnvironmentReader;
        _tpmReader = tpmReader;
        _logger = logger;
    }

    /// <summary>
    /// Reads each signal on its own, so one failed reader leaves only its own fields unknown, then
    /// evaluates the snapshot with <see cref="BiosIntelligenceRules"/>. The official source is not
    /// looked up here; that is a separate, user-started check.
    /// </summary>
    public Task<BiosIntelligenceResult> GetInformationAsync(CancellationToken cancellationToken = default)
    {
        // All-null fallback: if ReadRaw throws, the BIOS vendor, version and release date and the
        // board manufacturer and product all stay null in the snapshot.
        var raw = new BaseboardBiosRawInfo(null, null, null, null, null);
        try { raw = _motherboardReader.ReadRaw(); }
        catch (Exception ex) { _logger.Warning("BIOS check could not read board and BIOS information.", ("error", ex.Message)); }

        var system = new ComputerSystemInfo(null, null);
        try { system = _computerSystemReader.Read(); }
        catch (Exception ex) { _logger.Warning("BIOS check could not read the system model.", ("error", ex.Message)); }

        bool? isLaptop = null;
        try { isLaptop = _chassisReader.IsLikelyLaptop(); }
        catch (Exception ex) { _logger.Warning("BIOS check could not determine chassis type.", ("error", ex.Message)); }

        // Both firmware readings share one try. If ReadFirmwareMode throws, ReadSecureBootState is
        // never attempted and both stay Unknown. If only the second call throws, the firmware mode
        // keeps its read value.
        var firmwareMode = FirmwareMode.Unknown;
        var secureBoot = SecureBootState.Unknown;
        try
        {
            firmwareMode = _firmwareEnvironmentReader.ReadFirmwareMode();
            secureBoot = _firmwareEnvironmentReader.ReadSecureBootState();
        }
        catch (Exception ex) { _logger.Warning("BIOS check could not read the firmware environment.", ("error", ex.Message)); }

        // If the TPM read throws, presence stays NotPresent, and enabled and spec version stay
        // null.
        var tpm = new TpmInfo(TpmPresence.NotPresent, null, null);
        try { tpm = _tpmReader.Read(); }
        catch (Exception ex) { _logger.Warning("BIOS check could not read the TPM.", ("error", ex.Message)); }

        // One timestamp serves as CapturedAt, as the reference point for the age description and
        // as EvaluatedAt, so the three agree exactly.
        var now = DateTimeOffset.Now;
        var snapshot = new BiosSnapshot
        {
            BiosVendor = raw.BiosVendor,
            BiosVersionRaw = raw.BiosVersion,
            BiosReleaseDate = BiosIntelligenceRules.ParseReleaseDate(raw.BiosReleaseDateRaw),
            BaseboardManufacturer = raw.BoardManufacturer,
            BaseboardModel = raw.BoardProduct,
            SystemManufacturer = system.Manufacturer,
            SystemModel = system.Model,
            FirmwareMode = firmwareMode,
            SecureBootState = secureBoot,
            TpmPresence = tpm.Presence,
            TpmEnabled = tpm.Enabled,
            TpmSpecVersion = tpm.SpecVersion,
            FormFactor = BiosIntelligenceRules.ClassifyFormFactor(isLaptop),
            CapturedAt = now
        };

        // The manufacturer is identified first because the model match below takes it as input,
        // with the board manufacturer, system manufacturer and BIOS vendor passed in that order.
        var manufacturer = BiosIntelligenceRules.IdentifyManufacturer(snapshot.BaseboardManufacturer, snapshot.SystemManufacturer, snapshot.BiosVendor);
        var (matched, matchEvidence) = BiosIntelligenceRules.EvaluateModelMatch(manufacturer, snapshot.BaseboardModel, snapshot.SystemModel);
        // No official source or version is passed here, so the update state is worked out from the
        // installed version string alone.
        var updateState = BiosIntelligenceRules.EvaluateUpdateState(snapshot.BiosVersionRaw, officialSource: null, officialVersionRaw: null);
        // Health is evaluated last because it consumes whether version info exists, the
        // model-match outcome and the update state computed just above.
        var (health, reasons) = BiosIntelligenceRules.EvaluateHealth(BiosIntelligenceRules.HasVersionInfo(snapshot), matched, updateState);

        // The work above runs synchronously and the cancellation token is not consulted, so the
        // returned task is already complete.
        return Task.FromResult(new BiosIntelligenceResult
        {
            Snapshot = snapshot,
            Manufacturer = manufacturer,
            Health = health,
            HealthReasons = reasons,
            AgeDescription = BiosIntelligenceRules.DescribeAge(snapshot.BiosReleaseDate, now),
            ModelMatched = matched,
            ModelMatchEvidence = matchEvidence,
            UpdateState = updateState,
            EvaluatedAt = now
        });
    }
}
