/*
 * Opens a physical drive by index, sends an ATA IDENTIFY DEVICE request through the ATA
 * pass-through IOCTL, and turns word 76 of the returned 512-byte identify block into a SATA
 * generation. TryGetMaxSupportedSataGeneration builds one unmanaged buffer that holds the
 * pass-through header followed by the data area. It passes that buffer to DeviceIoControl as both
 * input and output, then hands the extracted word to ParseMaxSataGeneration. Each failure path
 * returns null and sets a readable reason, and exceptions are also logged. The buffer and the
 * handle are released in a finally block whichever path is taken.
 */
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;

namespace CalleRio.Services.Windows.Storage;

/// <summary>
/// Queries a SATA/ATA drive's maximum supported interface speed via an ATA
/// IDENTIFY DEVICE command sent through the IOCTL_ATA_PASS_THROUGH_EX IOCTL
/// (<c>kernel32.dll</c>). Requires Administrator privileges (raw disk access);
/// returns null without guessing if the query fails or the drive doesn't respond
/// as expected.
/// </summary>
public sealed class AtaIdentifyReader
{
    private readonly IAppLogger _logger;

    public AtaIdentifyReader(IAppLogger logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Returns the maximum supported SATA generation (e.g. SATA III-6 Gb/s,
    /// SATA II-3 Gb/s, SATA I-1.5 Gb/s), or <see langword="null"/> if unavailable.
    /// </summary>
    public LinkSpeedRating? TryGetMaxSupportedSataGeneration(int physicalDriveIndex, out string? unavailableReason)
    {
        // Stays null on success; each failure branch below sets it before returning null.
        unavailableReason = null;
        // Win32 device namespace path; for example, index 1 gives \\.\PhysicalDrive1.
        var devicePath = $@"\\.\PhysicalDrive{physicalDriveIndex}";
        SafeFileHandle? handle = null;
        nint buffer = IntPtr.Zero;
        try
        {
            // Read and write access are both requested for the pass-through IOCTL; a failed open
            // yields an invalid handle rather than an exception.
            handle = NativeMethods.CreateFile(
                devicePath,
                NativeMethods.GenericRead | NativeMethods.GenericWrite,
                NativeMethods.FileShareRead | NativeMethods.FileShareWrite,
                IntPtr.Zero,
                NativeMethods.OpenExisting,
                0,
                IntPtr.Zero);

            if (handle.IsInvalid)
            {
                unavailableReason = "Could not open the drive for identification (may require Administrator privileges).";
                return null;
            }

            // Buffer layout is the marshaled header followed by 512 bytes for the one-sector
            // identify block; for example, a 48-byte header gives a 560-byte buffer.
            var headerSize = Marshal.SizeOf<NativeMethods.ATA_PASS_THROUGH_EX>();
            var totalSize = headerSize + 512;
            buffer = Marshal.AllocHGlobal(totalSize);

            // Zero the whole buffer first so the 512-byte IDENTIFY data area
            // starts clean before the request.
            for (var i = 0; i < totalSize; i++)
            {
                Marshal.WriteByte(buffer, i, 0);
            }

            // Setting DataBufferOffset to the header size tells the driver the data area sits
            // directly after the header in the same buffer; DataIn marks a device-to-host
            // transfer, TimeOutValue is in seconds, and both task-file arrays must hold exactly 8
            // bytes to marshal.
            var ata = new NativeMethods.ATA_PASS_THROUGH_EX
            {
                Length = (ushort)headerSize,
                AtaFlags = NativeMethods.AtaFlagsDataIn | NativeMethods.AtaFlagsDrdyRequired,
                DataTransferLength = 512,
                TimeOutValue = 3,
                DataBufferOffset = headerSize,
                PreviousTaskFile = new byte[8],
                CurrentTaskFile = new byte[8],
            };
            // CURRENT_TASKFILE_ARRAY: [6] is the Command/Status register, [5] the
            // Device/Head register. 0xEC = IDENTIFY DEVICE. 0xA0 = device 0.
            ata.CurrentTaskFile[5] = 0xA0;
            ata.CurrentTaskFile[6] = NativeMethods.AtaCommandIdentifyDevice;

            // Copies the header into the start of the zeroed buffer; fDeleteOld is false because
            // this memory holds no previously marshaled structure.
            Marshal.StructureToPtr(ata, buffer, false);

            // The same buffer serves as input and output, so on return the identify data occupies
            // the bytes after the header.
            var ok = NativeMethods.DeviceIoControl(
                handle,
                NativeMethods.IoctlAtaPassThrough,
                buffer,
                (uint)totalSize,
                buffer,
                (uint)totalSize,
                out _,
                IntPtr.Zero);

            if (!ok)
            {
                unavailableReason = "This drive did not respond to an ATA IDENTIFY request (it may not be a SATA/ATA device on this controller).";
                return null;
            }

            // Identify data is an array of 16-bit words, so word 76 starts 152 bytes into the data
            // area; ReadInt16 is signed, and the ushort cast keeps the bit pattern, so -1 becomes
            // 0xFFFF.
            var word76 = (ushort)Marshal.ReadInt16(buffer, headerSize + (76 * 2));
            return ParseMaxSataGeneration(word76);
        }
        catch (Exception ex)
        {
            _logger.Warning("ATA IDENTIFY pass-through failed.", ("drive", devicePath), ("error", ex.Message));
            unavailableReason = "Unable to determine — an error occurred while querying the drive.";
            return null;
        }
        finally
        {
            // The buffer stays unallocated when the open fails and returns early, so it is freed
            // only if AllocHGlobal ran.
            if (buffer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(buffer);
            }

            // Null-conditional because CreateFile may throw before the handle is assigned; an
            // invalid handle is still disposed.
            handle?.Dispose();
        }
    }

    /// <summary>Parses IDENTIFY DEVICE word 76's SATA capability bits.</summary>
    public static LinkSpeedRating? ParseMaxSataGeneration(ushort word76)
    {
        // An all-zero or all-one word means the drive did not fill in the field, so no generation
        // is inferred.
        if (word76 is 0 or 0xFFFF)
        {
            return null;
        }

        // Bits are checked from the highest generation down, so the fastest supported bit wins:
        // 0x000E has bits 1–3 set and yields SataIII, while 0x0006 yields SataII.
        if ((word76 & (1 << 3)) != 0)
        {
            return LinkSpeedRating.SataIII;
        }

        if ((word76 & (1 << 2)) != 0)
        {
            return LinkSpeedRating.SataII;
        }

        if ((word76 & (1 << 1)) != 0)
        {
            return LinkSpeedRating.SataI;
        }

        // A non-empty word with none of bits 1–3 set, such as 0x0001, also gives null.
        return null;
    }

    private static class NativeMethods
    {
        public const uint GenericRead = 0x80000000;
        public const uint GenericWrite = 0x40000000;
        public const uint FileShareRead = 0x00000001;
        public const uint FileShareWrite = 0x00000002;
        public const uint OpenExisting = 3;
        public const uint IoctlAtaPassThrough = 0x0004D02C;

        public const ushort AtaFlagsDataIn = 0x0002;
        public const ushort AtaFlagsDrdyRequired = 0x0001;
        public const byte AtaCommandIdentifyDevice = 0xEC;

        /// <summary>
        /// Field order and sizes define the native layout written by StructureToPtr; reordering or
        /// resizing a field changes the header size and every offset derived from it.
        /// </summary>
        public struct ATA_PASS_THROUGH_EX
        {
            public ushort Length;
            public ushort AtaFlags;
            public byte PathId;
            public byte TargetId;
            public byte Lun;
            public byte ReservedAsUchar;
            public uint DataTransferLength;
            public uint TimeOutValue;
            public uint ReservedAsUlong;
            public nint DataBufferOffset;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] PreviousTaskFile;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] CurrentTaskFile;
        }

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern SafeFileHandle CreateFile(
            string lpFileName,
            uint dwDesiredAccess,
            uint dwShareMode,
            nint lpSecurityAttributes,
            uint dwCreationDisposition,
            uint dwFlagsAndAttributes,
            nint hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool DeviceIoControl(
            SafeFileHandle hDevice,
            uint dwIoControlCode,
            nint lpInBuffer,
            uint nInBufferSize,
            nint lpOutBuffer,
            uint nOutBufferSize,
            out uint lpBytesReturned,
            nint lpOverlapped);
    }
}
