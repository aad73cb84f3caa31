/*
 * Reports the boot firmware mode through the kernel32 GetFirmwareType call and the Secure Boot
 * state from a registry value. The two methods are independent and keep no state apart from the
 * logger. Every failure path resolves to an Unknown value instead of throwing; exceptions are also
 * logged.
 */
using System.Runtime.InteropServices;
using Microsoft.Win32;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;

namespace CalleRio.Services.Windows;

/// <summary>
/// Reads firmware-environment state - legacy BIOS vs UEFI, and Secure Boot.
/// </summary>
public sealed class FirmwareEnvironmentReader
{
    private readonly IAppLogger _logger;

    public FirmwareEnvironmentReader(IAppLogger logger)
    {
        _logger = logger;
    }

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool GetFirmwareType(out NativeFirmwareType firmwareType);

    /// <summary>
    /// Values match the native firmware-type codes the call writes out; any other code falls to
    /// Unknown in the switch below.
    /// </summary>
    private enum NativeFirmwareType
    {
        Unknown = 0,
        Bios = 1,
        Uefi = 2
    }

    public FirmwareMode ReadFirmwareMode()
    {
        try
        {
            bool success = GetFirmwareType(out NativeFirmwareType nativeType);
            // A false return means the call failed; the last error is not read, and the caller
            // simply gets Unknown.
            if (!success)
            {
                return FirmwareMode.Unknown;
            }

            return nativeType switch
            {
                NativeFirmwareType.Uefi => FirmwareMode.Uefi,
                NativeFirmwareType.Bios => FirmwareMode.LegacyBios,
                _ => FirmwareMode.Unknown
            };
        }
        catch (Exception ex)
        {
            // Exceptions such as a missing entry point in kernel32 end up here and are logged, not
            // thrown.
            _logger.Warning("Could not read firmware type.", new (string, object)[]
            {
                ("error", ex.Message)
            });
            return FirmwareMode.Unknown;
        }
    }

    /// <summary>
    /// Secure Boot state lives at
    /// <c>HKLM:\SYSTEM\CurrentControlSet\Control\SecureBoot\State\UEFISecureBootEnabled</c>.
    /// A missing key or value (legacy BIOS, or platform that doesn't implement Secure
    /// Boot) resolves to <see cref="SecureBootState.Unknown"/>, never a silent "off".
    /// </summary>
    public SecureBootState ReadSecureBootState()
    {
        try
        {
            using RegistryKey? key = Registry.LocalMachine.OpenSubKey(
                @"SYSTEM\CurrentControlSet\Control\SecureBoot\State");

            // A missing key leaves raw null through the null-conditional, which falls through to
            // Unknown.
            object? raw = key?.GetValue("UEFISecureBootEnabled");
            // Only an integer (DWORD) value counts: 1 is On and any other integer is Off, while a
            // value of another type yields Unknown.
            if (raw is int value)
            {
                return value == 1 ? SecureBootState.On : SecureBootState.Off;
            }

            return SecureBootState.Unknown;
        }
        catch (Exception ex)
        {
            _logger.Warning("Could not read Secure Boot state.", new (string, object)[]
            {
                ("error", ex.Message)
            });
            return SecureBootState.Unknown;
        }
    }
}
