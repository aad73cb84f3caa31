/*
 * Exposes the settings page's data. Branding, activation state, connectivity and device identity
 * are copied from the injected services at construction, and each one is replaced whenever its
 * service raises a change event. Feature flags and the app version are computed once, and the
 * notice texts are fixed strings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CommunityToolkit.Mvvm.ComponentModel;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;

namespace CalleRio.App.ViewModels;

public partial class SettingsViewModel : ObservableObject
{
    [ObservableProperty]
    private BrandConfiguration branding;

    [ObservableProperty]
    private ActivationState activationState;

    [ObservableProperty]
    private ConnectivityState connectivity;

    [ObservableProperty]
    private DeviceIdentity device;

    public SettingsViewModel(IBrandingProvider branding, IActivationService activation, IConnectivityService connectivity, IFeatureFlagService featureFlags, ICustomerContext customerContext)
    {
        Branding = branding.Current;
        // Assigning through the generated property raises PropertyChanged, so bound views refresh
        // when the brand changes.
        branding.BrandingChanged += (_, b) => Branding = b;

        ActivationState = activation.State;
        activation.StateChanged += (_, s) => ActivationState = s;

        Connectivity = connectivity.State;
        connectivity.StateChanged += (_, s) => Connectivity = s;

        Device = customerContext.Device;
        // The event arguments are ignored; the device is re-read from the context on every change.
        customerContext.ContextChanged += (_, _) => Device = customerContext.Device;

        // A one-time snapshot that later flag changes do not update, sorted by key with the
        // default string comparer.
        Flags = featureFlags.GetAll().Select(kv => new FlagRow(kv.Key, kv.Value)).OrderBy(f => f.Key).ToList();

        var version = Assembly.GetExecutingAssembly().GetName().Version;
        AppVersion = version is null ? "0.1.0" : $"{version.Major}.{version.Minor}.{version.Build}";
    }

    public string AppVersion { get; }

    public IReadOnlyList<FlagRow> Flags { get; }

    public string DiagnosticPolicyNotice =>
        "CALLERIO never scans automatically — every check starts only when you choose \"Check My PC\" or another diagnostic screen. Results reflect real hardware and system readings taken at that moment.";

    public string PrivacyNotice =>
        "CALLERIO reads basic hardware and system information only when you run a check. It does not read your files, browser history, or passwords, and does not run in the background.";

    public string UpdateStateNotice => "Update checking is not yet available in this build.";
}
