/*
 * Drives the main window's navigation. The constructor resolves one view model per screen, builds
 * six diagnostic category view models directly, and keeps only the entries whose feature flag is
 * absent or enabled. Choosing a nav item, either from the UI or through a NavigateRequestMessage
 * matched by key, sets SelectedNavItem. Its change hook then swaps CurrentViewModel to that item's
 * Target. Branding, activation and connectivity are mirrored from their services' change events,
 * and connectivity also drives the computed offline-banner flag.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using CalleRio.App.Messages;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;
using Wpf.Ui.Controls;

namespace CalleRio.App.ViewModels;

public partial class ShellViewModel : ObservableObject, IRecipient<NavigateRequestMessage>
{
    [ObservableProperty]
    private BrandConfiguration branding;

    [ObservableProperty]
    private ActivationState activationState;

    [ObservableProperty]
    private ConnectivityState connectivity;

    [ObservableProperty]
    private NavItemViewModel selectedNavItem;

    [ObservableProperty]
    private object currentViewModel;

    /// <summary>
    /// The constructor writes selectedNavItem and currentViewModel directly. This skips the
    /// generated change hooks, so OnSelectedNavItemChanged does not run during construction and
    /// both fields are kept consistent by hand.
    /// </summary>
    [SuppressMessage("CommunityToolkit.Mvvm.SourceGenerators.ObservablePropertyGenerator", "MVVMTK0034:Direct field reference to [ObservableProperty] backing field",
        Justification = "Initial selection and view are assigned directly to the backing fields so no change notifications are raised during construction.")]
    public ShellViewModel(IServiceProvider services, IBrandingProvider brandingProvider, IActivationService activationService, IConnectivityService connectivityService, IFeatureFlagService featureFlags)
    {
        Branding = brandingProvider.Current;
        brandingProvider.BrandingChanged += (_, b) => Branding = b;

        ActivationState = activationService.State;
        activationService.StateChanged += (_, s) => ActivationState = s;

        Connectivity = connectivityService.State;
        connectivityService.StateChanged += (_, s) => Connectivity = s;

        // These three services are resolved once and shared by all six diagnostic category view
        // models below.
        var diagnostics = services.GetRequiredService<IDiagnosticProvider>();
        var diagnosticRunCache = services.GetRequiredService<IDiagnosticRunCache>();
        var appLogger = services.GetRequiredService<IAppLogger>();
        // Category view models are created here rather than resolved from the container. Each gets
        // its category, title and description, and all are built even if their nav entry is later
        // filtered out.
        var displayDoctor = new DiagnosticCategoryViewModel(DiagnosticCategory.Display, "Display Doctor", "Checks your screen resolution and refresh rate against what your monitor supports.", diagnostics, diagnosticRunCache, appLogger);
        var graphicsDoctor = new DiagnosticCategoryViewModel(DiagnosticCategory.Graphics, "Graphics", "Checks your graphics card and how your display is connected to it.", diagnostics, diagnosticRunCache, appLogger);
        var storageDoctor = new DiagnosticCategoryViewModel(DiagnosticCategory.Storage, "Storage", "Checks your drive's capacity and health indicators.", diagnostics, diagnosticRunCache, appLogger);
        var memoryDoctor = new DiagnosticCategoryViewModel(DiagnosticCategory.Memory, "Memory", "Checks your installed memory and current usage.", diagnostics, diagnosticRunCache, appLogger);
        var windowsDoctor = new DiagnosticCategoryViewModel(DiagnosticCategory.Windows, "Windows", "Checks your Windows version and Windows Update status.", diagnostics, diagnosticRunCache, appLogger);
        var networkDoctor = new DiagnosticCategoryViewModel(DiagnosticCategory.Network, "Network", "Checks your network adapter and current link speed.", diagnostics, diagnosticRunCache, appLogger);

        // Each entry pairs an item with an optional flag name, and null means always shown. Flag
        // names do not always equal item keys; for example, "Drivers" is gated by "DriverCenter"
        // and "Bios" by "BIOSAssistant". Every Target resolved with GetRequiredService throws if
        // that type is not registered, which fails the whole shell's construction.
        var candidates = new (NavItemViewModel item, string? featureFlag)[]
        {
            (new NavItemViewModel { Key = "Dashboard", Label = "Dashboard", Group = "", Target = services.GetRequiredService<DashboardViewModel>(), Icon = SymbolRegular.Home24, IconColorKey = "BrushAccent" }, null),
            (new NavItemViewModel { Key = "MyPc", Label = "My PC", Group = "", Target = services.GetRequiredService<MyPcViewModel>(), Icon = (SymbolRegular)62660, IconColorKey = "BrushAccent" }, null),
            (new NavItemViewModel { Key = "CheckMyPc", Label = "Check My PC", Group = "Diagnostics", Target = services.GetRequiredService<CheckMyPcViewModel>(), Icon = (SymbolRegular)62105, IconColorKey = "BrushGood" }, null),
            (new NavItemViewModel { Key = "DeepDiagnosis", Label = "Deep Diagnosis", Group = "Diagnostics", Target = services.GetRequiredService<DeepDiagnosisViewModel>(), Icon = (SymbolRegular)59873, IconColorKey = "BrushCyan" }, null),
            (new NavItemViewModel { Key = "GamingCenter", Label = "Gaming Center", Group = "Gaming", Target = services.GetRequiredService<GamingCenterViewModel>(), Icon = (SymbolRegular)61113, IconColorKey = "BrushAccent" }, null),
            (new NavItemViewModel { Key = "GamingReadiness", Label = "Gaming Readiness", Group = "Gaming", Target = services.GetRequiredService<GamingReadinessViewModel>(), Icon = (SymbolRegular)63543, IconColorKey = "BrushGood" }, null),
            (new NavItemViewModel { Key = "WorkloadAnalysis", Label = "Workload Analysis", Group = "Gaming", Target = services.GetRequiredService<WorkloadAnalysisViewModel>(), Icon = (SymbolRegular)63537, IconColorKey = "BrushCyan" }, null),
            (new NavItemViewModel { Key = "BottleneckAnalysis", Label = "Bottleneck Analysis", Group = "Gaming", Target = services.GetRequiredService<BottleneckAnalysisViewModel>(), Icon = (SymbolRegular)57629, IconColorKey = "BrushAccent" }, null),
            (new NavItemViewModel { Key = "PerformanceIntelligence", Label = "Advanced Performance", Group = "Gaming", Target = services.GetRequiredService<PerformanceIntelligenceViewModel>(), Icon = (SymbolRegular)58462, IconColorKey = "BrushCyan" }, null),
            (new NavItemViewModel { Key = "Tuning", Label = "Advanced Tuning", Group = "Gaming", Target = services.GetRequiredService<TuningViewModel>(), Icon = (SymbolRegular)984293, IconColorKey = "BrushAccent" }, null),
            (new NavItemViewModel { Key = "GpuIntelligence", Label = "GPU Intelligence", Group = "Gaming", Target = services.GetRequiredService<GpuIntelligenceViewModel>(), Icon = (SymbolRegular)58905, IconColorKey = "BrushCyan" }, null),
            (new NavItemViewModel { Key = "DisplayDoctor", Label = "Display Doctor", Group = "Diagnostics", Target = displayDoctor, Icon = (SymbolRegular)60873, IconColorKey = "BrushAccent" }, "DisplayDoctor"),
            (new NavItemViewModel { Key = "GraphicsDoctor", Label = "Graphics", Group = "Diagnostics", Target = graphicsDoctor, Icon = (SymbolRegular)62545, IconColorKey = "BrushCyan" }, "GraphicsDoctor"),
            (new NavItemViewModel { Key = "StorageHealth", Label = "Storage", Group = "Diagnostics", Target = storageDoctor, Icon = (SymbolRegular)63276, IconColorKey = "BrushAccent" }, "StorageHealth"),
            (new NavItemViewModel { Key = "MemoryHealth", Label = "Memory", Group = "Diagnostics", Target = memoryDoctor, Icon = (SymbolRegular)61680, IconColorKey = "BrushCyan" }, "MemoryHealth"),
            (new NavItemViewModel { Key = "WindowsDoctor", Label = "Windows", Group = "Diagnostics", Target = windowsDoctor, Icon = (SymbolRegular)63680, IconColorKey = "BrushAccent" }, null),
            (new NavItemViewModel { Key = "NetworkDoctor", Label = "Network", Group = "Diagnostics", Target = networkDoctor, Icon = (SymbolRegular)62818, IconColorKey = "BrushCyan" }, null),
            (new NavItemViewModel { Key = "Optimization", Label = "PC Optimization", Group = "Optimization", Target = services.GetRequiredService<OptimizationViewModel>(), Icon = (SymbolRegular)62664, IconColorKey = "BrushCyan" }, "Optimization"),
            (new NavItemViewModel { Key = "Drivers", Label = "Drivers", Group = "Updates", Target = services.GetRequiredService<DriversViewModel>(), Icon = (SymbolRegular)61057, IconColorKey = "BrushAccent" }, "DriverCenter"),
            (new NavItemViewModel { Key = "Bios", Label = "BIOS", Group = "Updates", Target = services.GetRequiredService<BiosViewModel>(), Icon = (SymbolRegular)62300, IconColorKey = "BrushAccent" }, "BIOSAssistant"),
            (new NavItemViewModel { Key = "Engineer", Label = "My Engineer", Group = "Support", Target = services.GetRequiredService<EngineerViewModel>(), Icon = (SymbolRegular)62938, IconColorKey = "BrushGood" }, null),
            (new NavItemViewModel { Key = "ServiceRequest", Label = "Request Service", Group = "Support", Target = services.GetRequiredService<ServiceRequestViewModel>(), Icon = (SymbolRegular)58206, IconColorKey = "BrushGood" }, "ServiceRequests"),
            (new NavItemViewModel { Key = "Settings", Label = "Settings", Group = "", Target = services.GetRequiredService<SettingsViewModel>(), Icon = SymbolRegular.Settings24, IconColorKey = "BrushInkSoft" }, null),
        };

        // The candidate order is preserved, so this array order is the menu order. An item with a
        // flag is kept only when IsEnabled returns true for that flag name.
        NavItems = new ObservableCollection<NavItemViewModel>(
            candidates.Where(c => c.featureFlag is null || featureFlags.IsEnabled(c.featureFlag)).Select(c => c.item));

        // First() cannot throw here, because Dashboard has no flag, always survives the filter and
        // is always first. The app therefore opens on the Dashboard.
        selectedNavItem = NavItems.First();
        currentViewModel = selectedNavItem.Target;

        // This registers the Receive handler for NavigateRequestMessage on the default
        // weak-reference messenger, so the registration does not keep the shell alive.
        WeakReferenceMessenger.Default.RegisterAll(this);
    }

    public ObservableCollection<NavItemViewModel> NavItems { get; }

    /// <summary>
    /// This is computed rather than stored, so it needs the explicit notification raised in
    /// OnConnectivityChanged.
    /// </summary>
    public bool ShowOfflineBanner => Connectivity == ConnectivityState.Offline;

    public void Receive(NavigateRequestMessage message)
    {
        // Keys are compared with exact, case-sensitive string equality. A key for an item removed
        // by its flag, such as "Bios" while "BIOSAssistant" is off, finds nothing and the request
        // is ignored.
        var match = NavItems.FirstOrDefault(n => n.Key == message.TargetKey);
        if (match is not null)
        {
            // Going through the property runs OnSelectedNavItemChanged, which switches the
            // displayed view model. Re-selecting the current item raises nothing.
            SelectedNavItem = match;
        }
    }

    /// <summary>
    /// Without this, bindings to ShowOfflineBanner would never learn that the connectivity state
    /// changed.
    /// </summary>
    partial void OnConnectivityChanged(ConnectivityState value) => OnPropertyChanged(nameof(ShowOfflineBanner));

    /// <summary>
    /// Each selection change swaps the page content to the item's pre-built Target instance, so
    /// screens keep their state between visits.
    /// </summary>
    partial void OnSelectedNavItemChanged(NavItemViewModel value) => CurrentViewModel = value.Target;
}
