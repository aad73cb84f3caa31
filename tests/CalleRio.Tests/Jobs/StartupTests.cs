/*
 * Builds the full container the way startup does and makes the first calls of a launch. A second
 * test checks that the logger writes a rolling file under the test's data folder.
 */
using CalleRio.App.ViewModels;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;
using CalleRio.Services.Logging;

namespace CalleRio.Tests.Jobs;

public class StartupTests
{
    [Fact]
    public async Task Startup_builds_the_container_and_an_unactivated_device_gets_the_activation_window()
    {
        using var host = new TestHost();

        host.Get<IAppLogger>().Info("Application starting.");
        await host.Get<IConnectivityService>().CheckNowAsync();
        var activation = host.Get<IActivationService>();
        await activation.InitializeAsync();

        Assert.Equal(ActivationState.NotActivated, activation.State);
        // App.OnStartup shows the activation window for this state.
        Assert.Equal(ActivationState.Trial, activation.State);
        // The activation service is also registered as the customer context, so both resolve to
        // the same singleton.
        Assert.Same(activation, host.Get<ICustomerContext>());
        Assert.NotNull(host.Get<ShellViewModel>());
    }

    [Fact]
    public void Logger_writes_a_rolling_file_under_the_local_data_folder()
    {
        using var host = new TestHost();
        var logger = (SerilogAppLogger)host.Get<IAppLogger>();

        logger.Warning("Disk check failed.", ("drive", "C:"));
        logger.Dispose();

        // The log goes to CalleRio/logs under the redirected XDG_DATA_HOME folder. Exactly one
        // app-*.log file must exist, and it must contain the warning.
        var file = Assert.Single(Directory.GetFiles(Path.Combine(host.DataFolder, "CalleRio", "logs"), "app-*.log"));
        Assert.Contains("Disk check failed.", File.ReadAllText(file));
    }
}
