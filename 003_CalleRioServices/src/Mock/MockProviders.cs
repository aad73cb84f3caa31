/*
 * Supplies a fixed set of demo branding, customer, device and hardware values as static get-only
 * properties, plus a snapshot provider that hands the demo hardware snapshot to anything asking
 * for a device snapshot. Each property is built once, when the class is first used, and every read
 * returns that same instance.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;

namespace CalleRio.Services.Mock;

/// <summary>
/// All demo data lives here. Every value is fictional and serves as a design-time stand-in;
/// no real customer, device, serial or network identifier is embedded in the product code.
/// </summary>
public static class DemoTenantData
{
    /// <summary>
    /// Branding for the demo tenant, including support contacts and a primary engineer; all readers
    /// share this one object.
    /// </summary>
    public static BrandConfiguration Branding { get; } = new()
    {
        TenantId = "demo-tenant",
        TenantName = "Brightline PC Care",
        DisplayTagline = "Personal PC Care Assistant",
        SupportPhone = "+91 00000 00000",
        WhatsAppNumber = "+91 00000 00000",
        SupportEmail = "support@brightline.example",
        PrimaryEngineer = new EngineerInfo
        {
            Name = "Arjun Mehta",
            Title = "Computer Engineer",
            Phone = "+91 00000 00001",
            WhatsAppNumber = "+91 00000 00001",
        },
    };

    public static CustomerProfile Customer { get; } = new()
    {
        Name = "Vikram Rao",
        Mobile = "+91 00000 00002",
        PurchaseDate = new DateOnly(2026, 8, 15),
        InvoiceReference = "INV-2026-004821",
    };

    public static DeviceIdentity Device { get; } = new()
    {
        DeviceId = "PCD-RAI-0001842",
        ComputerName = "Custom Desktop",
        Manufacturer = "Custom Build",
        Model = "Brightline PC Care Custom Desktop",
        InstallDate = new DateOnly(2026, 8, 15),
    };

    /// <summary>
    /// CapturedAt is read from the local clock once, when the class is first initialized, not on
    /// each read. It therefore stays the same for the life of the process however often the
    /// snapshot is fetched. IsMockData flags the snapshot as demo data for whatever displays it.
    /// </summary>
    public static DeviceSnapshot Snapshot { get; } = new()
    {
        Processor = new ComponentInfo { Label = "Processor", Value = "Intel Core i5-14400", Detail = "10 cores / 16 threads" },
        Memory = new ComponentInfo { Label = "Memory", Value = "16 GB DDR5", Detail = "2 x 8 GB @ 5200 MT/s" },
        Graphics = new ComponentInfo { Label = "Graphics", Value = "NVIDIA GeForce RTX 4060", Detail = "8 GB VRAM" },
        Storage = new ComponentInfo { Label = "Storage", Value = "1 TB NVMe SSD", Detail = "612 GB free" },
        Motherboard = new ComponentInfo { Label = "Motherboard", Value = "ASUS PRIME B760M-A", Detail = "BIOS 1421 (2026-05-02)" },
        Monitor = new ComponentInfo { Label = "Monitor", Value = "1920 × 1080 @ 60Hz", Detail = "HDMI" },
        OperatingSystem = new ComponentInfo { Label = "Windows", Value = "Windows 11 Pro", Detail = "23H2, Build 22631" },
        IsMockData = true,
        CapturedAt = DateTimeOffset.Now,
    };
}

public sealed class MockDeviceSnapshotProvider : IDeviceSnapshotProvider
{
    /// <summary>
    /// Returns an already-completed task holding the shared static snapshot, so every call yields
    /// the same object with the same capture time and no hardware is read.
    /// </summary>
    public Task<DeviceSnapshot> GetSnapshotAsync(CancellationToken cancellationToken = default)
        => Task.FromResult(DemoTenantData.Snapshot);
}
