/*
 * Drives the activation, shell, engineer, service request and settings view models through a
 * TestHost that wires the app's services and records outgoing backend requests. The host can also
 * be told which status and body the backend answers with. Each test resolves objects from the
 * host, sets properties as the form would, and runs commands. It then checks CanExecute, the
 * persisted local state and the captured requests. Navigation goes through the default
 * WeakReferenceMessenger, so the shell reacts to messages sent from anywhere in the process.
 */
using System.Net;
using CalleRio.App.Messages;
using CalleRio.App.ViewModels;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;
using CalleRio.Services.Local;
using CommunityToolkit.Mvvm.Messaging;

namespace CalleRio.Tests.Jobs;

public class AccountAndShellTests
{
    [Fact]
    public async Task Activation_with_a_key_is_refused_by_the_licence_server_and_its_message_shown()
    {
        // The backend refuses with 403 and a JSON error, and the view model is expected to show
        // that server text verbatim.
        using var host = new TestHost(backendStatus: HttpStatusCode.Forbidden,
            backendBody: """{"error":"The licence for this activation key could not be verified."}""");
        var vm = host.Get<ActivationViewModel>();
        var completed = false;
        // Flag flipped by ActivationCompleted; it must stay false when the server refuses.
        vm.ActivationCompleted += (_, _) => completed = true;
        vm.ActivationKey = "KEY-1234";
        vm.CustomerName = "Asha Rao";
        vm.CustomerMobile = "98765 43210";
        vm.ConsentAccepted = true;

        await vm.ActivateCommand.ExecuteAsync(null);

        Assert.False(completed);
        Assert.Equal("The licence for this activation key could not be verified.", vm.ErrorMessage);
        // The refusal maps to LicenseInvalid. Exactly one request reaches the activation endpoint
        // carrying the key, and the saved state stays not activated.
        Assert.Equal(ActivationState.LicenseInvalid, host.Get<IActivationService>().State);
        var request = Assert.Single(host.Requests);
        Assert.Equal("/api/v1/activation", request.Path);
        Assert.Contains("\"KEY-1234\"", request.Body);
        Assert.False(host.Get<LocalStateStore>().Load().IsActivated);
    }

    [Fact]
    public async Task Activation_form_rejects_a_blank_key_and_an_invalid_mobile_before_any_request()
    {
        using var host = new TestHost();
        var vm = host.Get<ActivationViewModel>();
        vm.CustomerName = "Asha Rao";
        vm.CustomerMobile = "12345";
        vm.ConsentAccepted = true;

        // With the key blank the command cannot run at all. Once a key is set the command runs,
        // but the five-digit mobile fails validation, an error is shown and no request is sent.
        Assert.False(vm.ActivateCommand.CanExecute(null));
        vm.ActivationKey = "KEY-1234";
        await vm.ActivateCommand.ExecuteAsync(null);

        Assert.False(string.IsNullOrEmpty(vm.ErrorMessage));
        Assert.Empty(host.Requests);
    }

    [Fact]
    public async Task Offline_registration_saves_offline_mode_and_completes_activation()
    {
        using var host = new TestHost();
        var vm = host.Get<ActivationViewModel>();
        var completed = false;
        vm.ActivationCompleted += (_, _) => completed = true;
        // Offline mode uses a separate form, and its command stays disabled until a name is
        // entered.
        vm.SwitchToOfflineCommand.Execute(null);

        Assert.False(vm.RegisterOfflineCommand.CanExecute(null));
        vm.OfflineName = "Asha Rao";
        vm.OfflineMobile = "123";
        // A three-digit mobile lets the command run, but registration neither completes nor saves
        // anything.
        await vm.RegisterOfflineCommand.ExecuteAsync(null);
        Assert.False(completed);
        Assert.False(host.Get<LocalStateStore>().Load().IsActivated);

        // A number with a country code and spaces is accepted. Registration then completes, sets
        // OfflineMode and stores the customer in both the saved state and ICustomerContext.
        vm.OfflineMobile = "+91 98765 43210";
        await vm.RegisterOfflineCommand.ExecuteAsync(null);

        Assert.True(completed);
        Assert.Equal(ActivationState.OfflineMode, host.Get<IActivationService>().State);
        var saved = host.Get<LocalStateStore>().Load();
        Assert.True(saved.IsActivated);
        Assert.Equal("Asha Rao", saved.Customer?.Name);
        Assert.Equal("Asha Rao", host.Get<ICustomerContext>().Customer?.Name);
    }

    [Fact]
    public void Shell_lists_the_enabled_pages_in_order_and_switches_on_a_navigate_request()
    {
        using var host = new TestHost();
        var shell = host.Get<ShellViewModel>();

        // Navigation keys must appear in exactly this order. The dashboard is the initial page,
        // and the offline banner follows the connectivity state.
        Assert.Equal(
            ["Dashboard", "MyPc", "CheckMyPc", "DeepDiagnosis", "GamingCenter", "GamingReadiness", "WorkloadAnalysis",
             "BottleneckAnalysis", "PerformanceIntelligence", "Tuning", "GpuIntelligence", "DisplayDoctor", "GraphicsDoctor",
             "StorageHealth", "MemoryHealth", "WindowsDoctor", "NetworkDoctor", "Optimization", "Drivers", "Bios", "Engineer",
             "ServiceRequest", "Settings"],
            shell.NavItems.Select(n => n.Key));
        Assert.Same(host.Get<DashboardViewModel>(), shell.CurrentViewModel);
        Assert.Equal(shell.Connectivity == ConnectivityState.Offline, shell.ShowOfflineBanner);

        WeakReferenceMessenger.Default.Send(new NavigateRequestMessage("Engineer"));
        Assert.Same(host.Get<EngineerViewModel>(), shell.CurrentViewModel);

        // An unknown key is ignored and the current page is kept.
        WeakReferenceMessenger.Default.Send(new NavigateRequestMessage("NoSuchPage"));
        Assert.Same(host.Get<EngineerViewModel>(), shell.CurrentViewModel);
    }

    [Fact]
    public async Task My_engineer_offers_call_and_whatsapp_only_with_numbers_and_leads_to_request_service()
    {
        using var host = new TestHost();
        var shell = host.Get<ShellViewModel>();
        var vm = host.Get<EngineerViewModel>();
        // Call and WhatsApp start disabled. The CanExecuteChanged handlers capture the value after
        // each change, so the test proves the commands raised the event and did not just change
        // state silently.
        Assert.False(vm.CallCommand.CanExecute(null));
        Assert.False(vm.WhatsAppCommand.CanExecute(null));
        bool callShown = false, whatsAppShown = false;
        vm.CallCommand.CanExecuteChanged += (_, _) => callShown = vm.CallCommand.CanExecute(null);
        vm.WhatsAppCommand.CanExecuteChanged += (_, _) => whatsAppShown = vm.WhatsAppCommand.CanExecute(null);

        // Activating against the backend loads the engineer, which enables both contact commands.
        await host.ActivateWithBackendAsync();

        Assert.Equal("Ravi", vm.Engineer.Name);
        Assert.True(vm.CallCommand.CanExecute(null));
        Assert.True(vm.WhatsAppCommand.CanExecute(null));
        Assert.True(callShown && whatsAppShown);
        // Request service switches the shell to the service request page.
        vm.RequestServiceCommand.Execute(null);
        Assert.Same(host.Get<ServiceRequestViewModel>(), shell.CurrentViewModel);
    }

    [Fact]
    public async Task Service_request_confirms_with_a_local_reference_and_sends_the_request()
    {
        using var host = new TestHost();
        await host.ActivateWithBackendAsync();
        await host.Get<IConnectivityService>().CheckNowAsync();
        var vm = host.Get<ServiceRequestViewModel>();
        Assert.False(vm.SubmitCommand.CanExecute(null));
        var submitShown = false;
        vm.SubmitCommand.CanExecuteChanged += (_, _) => submitShown = vm.SubmitCommand.CanExecute(null);

        // Setting a description enables submit. Execute then disables it again, and the handler
        // records that as false.
        vm.Description = "The screen flickers after waking up.";
        Assert.True(submitShown);
        vm.SubmitCommand.Execute(null);
        Assert.False(submitShown);

        // The confirmation carries a local reference of eight digits, a dash and six digits, given
        // before any upload completes. The request itself is sent in the background, hence the
        // wait that follows.
        Assert.Matches(@"^Request saved as LOCAL-\d{8}-\d{6}\. Your engineer has been notified\.$", vm.ConfirmationMessage);
        Assert.False(vm.SubmitCommand.CanExecute(null));
        await TestHost.WaitUntil(() => host.Requests.Count > 0);
        var request = Assert.Single(host.Requests);
        Assert.Equal("/api/v1/service-requests", request.Path);
        Assert.Contains("The screen flickers after waking up.", request.Body);
    }

    [Fact]
    public async Task Settings_shows_version_device_state_and_flags()
    {
        using var host = new TestHost();
        var vm = host.Get<SettingsViewModel>();

        await host.ActivateWithBackendAsync();

        // The version is three dot-separated numbers. Remote support shows as off and optimization
        // as on after backend activation.
        Assert.Matches(@"^\d+\.\d+\.\d+$", vm.AppVersion);
        Assert.Equal("PC", vm.Device.ComputerName);
        Assert.Equal(host.Get<IActivationService>().State, vm.ActivationState);
        Assert.Contains(new FlagRow(FeatureFlagKeys.RemoteSupport, false), vm.Flags);
        Assert.Contains(new FlagRow(FeatureFlagKeys.Optimization, true), vm.Flags);
    }
}
