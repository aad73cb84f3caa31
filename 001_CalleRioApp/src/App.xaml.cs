/*
 * Starts the WPF application by applying a light theme, hooking a handler for unhandled UI
 * exceptions and building a validated dependency-injection container. It then runs a connectivity
 * check and activation initialization before choosing which window to show. When activation state
 * is Trial, LicenseInvalid or LicenseExpired, a modal activation window comes first. The main
 * shell opens only if that window's view model raises ActivationCompleted; otherwise the app shuts
 * down. The container is kept in a field so the shell and the exception handler can resolve
 * services later.
 */
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using CalleRio.App.ViewModels;
using CalleRio.App.Views;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;
using CalleRio.Services.DI;
using Wpf.Ui.Appearance;

namespace CalleRio.App;

public partial class App : System.Windows.Application
{
    /// <summary>
    /// Assigned once in OnStartup and null before that, which is why the exception handler reads it
    /// with null-conditional access.
    /// </summary>
    private IServiceProvider? _services;

    /// <summary>
    /// Because this is async void, an exception thrown after an await is raised on the dispatcher,
    /// where OnDispatcherUnhandledException handles it.
    /// </summary>
    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // Make Fluent/WPF-UI default templates use a light theme by default.
        ApplicationThemeManager.Apply(ApplicationTheme.Light, Wpf.Ui.Controls.WindowBackdropType.Mica, updateAccent: true);

        DispatcherUnhandledException += OnDispatcherUnhandledException;

        var services = new ServiceCollection();
        services.AddCalleRioServices();
        RegisterViewModels(services);
        // ValidateOnBuild makes unresolvable registrations fail here instead of on first use, and
        // ValidateScopes rejects resolving scoped services from the root provider.
        _services = services.BuildServiceProvider(new ServiceProviderOptions
        {
            ValidateOnBuild = true,
            ValidateScopes = true
        });

        var logger = _services.GetRequiredService<IAppLogger>();
        logger.Info("Application starting.", ("version", "0.1.0-phase1"));

        // Check connectivity.
        await _services.GetRequiredService<IConnectivityService>().CheckNowAsync();

        var activation = _services.GetRequiredService<IActivationService>();
        await activation.InitializeAsync();

        if (activation.State == ActivationState.Trial
            || activation.State == ActivationState.LicenseInvalid
            || activation.State == ActivationState.LicenseExpired)
        {
            var activationVm = _services.GetRequiredService<ActivationViewModel>();
            var activationWindow = new CalleRio.App.Views.ActivationWindow
            {
                DataContext = activationVm
            };

            // Set only by the ActivationCompleted handler, so it tells completed activation apart
            // from the user simply closing the dialog.
            bool completed = false;
            activationVm.ActivationCompleted += (_, _) =>
            {
                completed = true;
                activationWindow.Close();
            };

            // Closing the activation window must not end the app before the shell opens.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            // ShowDialog blocks until the window closes, so completed is read only after the
            // dialog has ended.
            activationWindow.ShowDialog();

            if (!completed)
            {
                logger.Info("Activation window closed without completing activation. Exiting.");
                Shutdown();
                return;
            }
        }

        ShowShell();
    }

    private void ShowShell()
    {
        var shellVm = _services!.GetRequiredService<ShellViewModel>();
        MainWindow = new CalleRio.App.Views.MainWindow { DataContext = shellVm };
        // Restores normal behaviour after the activation path set OnExplicitShutdown, so closing
        // the shell ends the app.
        ShutdownMode = ShutdownMode.OnMainWindowClose;
        MainWindow.Show();
    }

    /// <summary>
    /// Each view model is a singleton, so every resolution returns the same instance with its
    /// state.
    /// </summary>
    private static void RegisterViewModels(IServiceCollection services)
    {
        services.AddSingleton<ActivationViewModel>();
        services.AddSingleton<ShellViewModel>();
        services.AddSingleton<DashboardViewModel>();
        services.AddSingleton<MyPcViewModel>();
        services.AddSingleton<CheckMyPcViewModel>();
        services.AddSingleton<DeepDiagnosisViewModel>();
        services.AddSingleton<GamingCenterViewModel>();
        services.AddSingleton<GamingReadinessViewModel>();
        services.AddSingleton<WorkloadAnalysisViewModel>();
        services.AddSingleton<BottleneckAnalysisViewModel>();
        services.AddSingleton<PerformanceIntelligenceViewModel>();
        services.AddSingleton<OptimizationViewModel>();
        services.AddSingleton<DriversViewModel>();
        services.AddSingleton<BiosViewModel>();
        services.AddSingleton<TuningViewModel>();
        services.AddSingleton<GpuIntelligenceViewModel>();
        services.AddSingleton<EngineerViewModel>();
        services.AddSingleton<ServiceRequestViewModel>();
        services.AddSingleton<SettingsViewModel>();
    }

    /// <summary>
    /// Logs the error and shows a generic warning. Any failure while logging is swallowed so the
    /// dialog still appears.
    /// </summary>
    private void OnDispatcherUnhandledException(object? sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
    {
        try
        {
            _services?.GetService<IAppLogger>()?.Error(e.Exception, "Unhandled UI exception.");
        }
        catch
        {
            // Never let logging failures cascade.
        }

        System.Windows.MessageBox.Show(
            "Something went wrong. Please try again.",
            "CALLERIO",
            MessageBoxButton.OK,
            MessageBoxImage.Warning);

        // Mark handled so the app stays open after the dialog.
        e.Handled = true;
    }
}
