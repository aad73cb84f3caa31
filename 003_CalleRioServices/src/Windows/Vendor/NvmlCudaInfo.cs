/*
 * Carries an optional CUDA driver version and compute capability string.
 */
namespace CalleRio.Services.Windows.Vendor;

public sealed record NvmlCudaInfo(
    int? CudaDriverVersion,
    string? ComputeCapability);
