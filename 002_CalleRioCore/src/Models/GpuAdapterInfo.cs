/*
 * Immutable description of one graphics adapter. Name, classification and the active flag are
 * required, while driver details and VRAM size stay null when not supplied.
 */
namespace CalleRio.Core.Models;

/// <summary>One graphics adapter with its classification and driver details.</summary>
public sealed class GpuAdapterInfo
{
    public required string Name { get; init; }
    public required GpuClassification Classification { get; init; }
    public required bool IsActive { get; init; }
    public string? DriverStatus { get; init; }
    public string? DriverVersion { get; init; }
    public string? DriverDate { get; init; }
    public long? VramBytes { get; init; }
}
