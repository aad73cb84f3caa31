using Microsoft.Extensions.DependencyInjection;
using CalleRio.Core.Abstractions;

namespace CalleRio.Services.Mock.DI;

/// <summary>
/// Registers the <b>mock</b> implementations of the hardware-facing Core contracts —
/// <see cref="IDeviceSnapshotProvider"/> and <see cref="IDiagnosticProvider"/>.
/// </summary>
public static class MockServiceCollectionExtensions
{
    /// <summary>
    /// Both are singletons, so one provider instance and its static modules serve the whole app.
    /// </summary>
    public static IServiceCollection AddCalleRioMockDiagnostics(this IServiceCollection services)
    {
        services.AddSingleton<IDeviceSnapshotProvider, MockDeviceSnapshotProvider>();
        services.AddSingleton<IDiagnosticProvider, MockDiagnosticProvider>();
        return services;
    }
}
