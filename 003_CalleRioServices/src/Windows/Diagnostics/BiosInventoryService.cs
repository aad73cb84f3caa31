using System.Management;
using System.Security.Cryptography;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;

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

    /// <summary>
    /// Every reader is supplied by injection. This type holds them together with the logger and
    /// creates none of them itself.
    /// </summary>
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
}
