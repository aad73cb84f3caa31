/*
 * Builds the app's dependency graph: every implementation is registered as a singleton on the
 * given IServiceCollection, which is then returned so calls can chain. The backend address is
 * decided once, at registration. A named HttpClient is configured with it, and
 * ApiActivationService is built from a client of that name and then exposed through three
 * interfaces. Diagnostic modules and GPU vendor providers are gathered into ordered read-only
 * lists, each registered as a single service. Factory lambdas run only when their service is first
 * resolved, not here.
 */
using Microsoft.Extensions.DependencyInjection;
using CalleRio.Core.Abstractions;
using CalleRio.Services.Local;
using CalleRio.Services.Logging;
using CalleRio.Services.Remote;
using CalleRio.Services.Windows;
using CalleRio.Services.Windows.Diagnostics;
using CalleRio.Services.Windows.Optimization;
using CalleRio.Services.Windows.Storage;
using CalleRio.Services.Windows.Vendor;

namespace CalleRio.Services.DI;

/// <summary>
/// Registers the real implementations of the Core contracts: the Windows readers and services,
/// the local stores and the backend client.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// The name DeviceSyncService and SyncQueueDrainService ask the HttpClient factory for.
    /// </summary>
    private const string ApiClientName = "PccareApi";

    /// <summary>
    /// Every service is a singleton, so one instance of each serves the whole app. The backend
    /// address is <see cref="ApiClientOptions.BaseAddress"/>, replaced by the environment variable
    /// <c>CALLERIO_API_BASE_ADDRESS</c> when it is set.
    /// </summary>
    public static IServiceCollection AddCalleRioServices(this IServiceCollection services)
    {
        // An unset, empty or whitespace-only value falls back to the default options. Any other
        // value must be an absolute URI, because new Uri throws on a relative string such as
        // "api/v1", and that would fail this registration call.
        var configuredAddress = Environment.GetEnvironmentVariable("CALLERIO_API_BASE_ADDRESS");
        var apiOptions = string.IsNullOrWhiteSpace(configuredAddress)
            ? new ApiClientOptions()
            : new ApiClientOptions { BaseAddress = new Uri(configuredAddress) };
        // The options instance itself is registered, so anything that resolves ApiClientOptions
        // receives the same object whose BaseAddress the named client uses.
        services.AddSingleton(apiOptions);
        // The lambda captures apiOptions, so every client created under ApiClientName gets this
        // same base address.
        services.AddHttpClient(ApiClientName, client => client.BaseAddress = apiOptions.BaseAddress);

        // Local state and stores.
        services.AddSingleton<IAppLogger, SerilogAppLogger>();
        // Registered by its concrete type with no interface, so it is injected only into
        // constructors that ask for LocalStateStore itself.
        services.AddSingleton<LocalStateStore>();
        services.AddSingleton<IConsentService, LocalConsentService>();
        services.AddSingleton<IFeatureFlagService, LocalFeatureFlagService>();
        services.AddSingleton<IConnectivityService, LocalConnectivityService>();
        services.AddSingleton<ISyncQueueStore, SyncQueueStore>();
        services.AddSingleton<IDiagnosticRunCache, DiagnosticRunCache>();
        services.AddSingleton<IOptimizationHistoryStore, OptimizationHistoryStore>();
        services.AddSingleton<IPerformanceHistoryStore, PerformanceHistoryStore>();

        // Backend: activation, customer context and branding are one service.
        services.AddSingleton<ISyncQueueDrainService, SyncQueueDrainService>();
        services.AddSingleton<IDeviceSyncService, DeviceSyncService>();
        // ActivatorUtilities fills the constructor from the container and supplies the named
        // HttpClient as an explicit argument. The service is registered under its concrete type so
        // that the three interface registrations below can forward to it.
        services.AddSingleton(sp => ActivatorUtilities.CreateInstance<ApiActivationService>(
            sp, sp.GetRequiredService<IHttpClientFactory>().CreateClient(ApiClientName)));
        // Each interface forwards to the one concrete singleton, so activation, customer context
        // and branding share a single object and its state. Registering
        // AddSingleton<IActivationService, ApiActivationService>() instead would give each
        // interface a separate instance.
        services.AddSingleton<IActivationService>(sp => sp.GetRequiredService<ApiActivationService>());
        services.AddSingleton<ICustomerContext>(sp => sp.GetRequiredService<ApiActivationService>());
        services.AddSingleton<IBrandingProvider>(sp => sp.GetRequiredService<ApiActivationService>());

        // Windows readers.
        services.AddSingleton<CimQuery>();
        // Order within this block does not affect resolution; the container builds each reader on
        // first request and constructs its dependencies, such as CimQuery, first.
        services.AddSingleton<ComputerSystemReader>();
        services.AddSingleton<CpuInventoryReader>();
        services.AddSingleton<RamInventoryReader>();
        services.AddSingleton<GpuVramRegistryReader>();
        services.AddSingleton<GpuInventoryReader>();
        services.AddSingleton<MotherboardInventoryReader>();
        services.AddSingleton<MonitorInventoryReader>();
        services.AddSingleton<WindowsInventoryReader>();
        services.AddSingleton<NetworkInventoryReader>();
        services.AddSingleton<TpmInventoryReader>();
        services.AddSingleton<FirmwareEnvironmentReader>();
        services.AddSingleton<SystemChassisReader>();
        services.AddSingleton<CpuRuntimeReader>();
        services.AddSingleton<CpuUtilizationSampler>();
        services.AddSingleton<GpuRuntimeReader>();
        services.AddSingleton<GpuUtilizationReader>();
        services.AddSingleton<GpuVramUsageReader>();
        services.AddSingleton<MemoryRuntimeReader>();
        services.AddSingleton<PagingActivityReader>();
        services.AddSingleton<StorageActivityReader>();
        services.AddSingleton<DisplayCapabilityReader>();
        services.AddSingleton<WindowsUpdateReader>();
        services.AddSingleton<HardwareErrorLogReader>();
        services.AddSingleton<PnpProblemDeviceReader>();
        services.AddSingleton<PnpSignedDriverReader>();
        services.AddSingleton<AtaIdentifyReader>();
        services.AddSingleton<StorageTemperatureReader>();
        services.AddSingleton<StorageBackgroundLoadReader>();
        services.AddSingleton<IStorageInventoryProvider, WindowsStorageInventoryProvider>();
        services.AddSingleton<IStoragePerformanceTestService, StoragePerformanceTestService>();
        services.AddSingleton<IDeviceSnapshotProvider, WindowsDeviceSnapshotProvider>();

        // Diagnosis: the modules run in this order.
        services.AddSingleton<ProcessorDiagnosticModule>();
        services.AddSingleton<MemoryDiagnosticModule>();
        services.AddSingleton<GraphicsDiagnosticModule>();
        services.AddSingleton<DisplayDiagnosticModule>();
        services.AddSingleton<StorageDiagnosticModule>();
        services.AddSingleton<NetworkDiagnosticModule>();
        services.AddSingleton<DriverDiagnosticModule>();
        services.AddSingleton<WindowsHealthDiagnosticModule>();
        // The list keeps the order written here. Its entries are resolved from the modules' own
        // singleton registrations above, so the list and any direct resolution share instances. A
        // new module needs both a registration and an entry in this list.
        services.AddSingleton<IReadOnlyList<IDiagnosticModule>>(sp =>
        [
            sp.GetRequiredService<ProcessorDiagnosticModule>(),
            sp.GetRequiredService<MemoryDiagnosticModule>(),
            sp.GetRequiredService<GraphicsDiagnosticModule>(),
            sp.GetRequiredService<DisplayDiagnosticModule>(),
            sp.GetRequiredService<StorageDiagnosticModule>(),
            sp.GetRequiredService<NetworkDiagnosticModule>(),
            sp.GetRequiredService<DriverDiagnosticModule>(),
            sp.GetRequiredService<WindowsHealthDiagnosticModule>()
        ]);
        services.AddSingleton<IDiagnosticProvider, WindowsDiagnosticProvider>();
        services.AddSingleton<IDeepDiagnosisService, DeepDiagnosisService>();

        // GPU vendors: the Unknown provider is the fallback for an unrecognised vendor.
        services.AddSingleton<NvmlReader>();
        services.AddSingleton<WindowsGpuTelemetryFallback>();
        // The providers are created inside the factory and are not registered on their own, so
        // they exist only as entries of this list, in this order, with the Unknown provider last.
        services.AddSingleton<IReadOnlyList<IGpuVendorProvider>>(sp =>
        [
            ActivatorUtilities.CreateInstance<NvidiaGpuVendorProvider>(sp),
            ActivatorUtilities.CreateInstance<AmdGpuVendorProvider>(sp),
            ActivatorUtilities.CreateInstance<IntelGpuVendorProvider>(sp),
            ActivatorUtilities.CreateInstance<UnknownGpuVendorProvider>(sp)
        ]);
        services.AddSingleton<ICudaCapabilityService, CudaCapabilityService>();
        services.AddSingleton<IRocmCapabilityService, RocmCapabilityService>();
        services.AddSingleton<IGpuVendorIntelligenceService, GpuVendorIntelligenceService>();

        // Inventories, analyses and tuning.
        services.AddSingleton<IBiosInventoryService, BiosInventoryService>();
        services.AddSingleton<IDriverInventoryService, DriverInventoryService>();
        services.AddSingleton<IGamingReadinessService, GamingReadinessService>();
        services.AddSingleton<IBottleneckAnalysisService, BottleneckAnalysisService>();
        services.AddSingleton<IPerformanceIntelligenceService, PerformanceIntelligenceService>();
        services.AddSingleton<IWorkloadObservationService, WorkloadObservationService>();
        services.AddSingleton<ITuningCapabilityProvider, TuningCapabilityService>();
        services.AddSingleton<ITuningRecommendationService, TuningRecommendationService>();

        // Optimization.
        services.AddSingleton<IStartupOptimizationService, StartupOptimizationService>();
        services.AddSingleton<ITempCleanupService, TempCleanupService>();
        services.AddSingleton<IOptimizationDiscoveryService, OptimizationDiscoveryService>();

        // The same collection that was passed in is returned, so registrations can be chained.
        return services;
    }
}
