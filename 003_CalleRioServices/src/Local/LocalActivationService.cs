/*
 * Tracks device activation and exposes the resulting customer, device, engineer and branding from
 * one object. InitializeAsync restores a saved activation from LocalStateStore at startup, while
 * ActivateAsync and RegisterOfflineAsync create one and save it. Each path fills the context
 * properties and branding before it changes State, so StateChanged listeners find them already
 * set. Connectivity decides between the online and offline activated states.
 */
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;
using CalleRio.Services.Mock;

namespace CalleRio.Services.Local;

/// <summary>
/// Local/mock implementation of <see cref="IActivationService"/> + <see cref="ICustomerContext"/>
/// + <see cref="IBrandingProvider"/>. There is no backend in this build;
/// this resolves every activation key to the same demo tenant/customer/device/branding
/// (<see cref="DemoTenantData"/>) so the full activate → work → report loop is exercisable
/// end to end without a server.
/// </summary>
public sealed class LocalActivationService : IActivationService, ICustomerContext, IBrandingProvider
{
    private readonly LocalStateStore _store;
    private readonly IConnectivityService _connectivity;
    private readonly IAppLogger _logger;

    /// <summary>
    /// Stays unbranded until one of the activation paths calls SetBranding.
    /// </summary>
    public BrandConfiguration Current { get; private set; } = BrandConfiguration.Unbranded;

    public LocalActivationService(LocalStateStore store, IConnectivityService connectivity, IAppLogger logger)
    {
        _store = store;
        _connectivity = connectivity;
        _logger = logger;
    }

    public ActivationState State { get; private set; }
    public CustomerProfile? Customer { get; private set; }
    public DeviceIdentity? Device { get; private set; }
    public EngineerInfo? Engineer { get; private set; }

    public event EventHandler<ActivationState>? StateChanged;
    public event EventHandler? ContextChanged;
    public event EventHandler<BrandConfiguration>? BrandingChanged;

    /// <summary>
    /// Until this method or an activation call runs, State holds the enum's default value and
    /// Customer and Device are null.
    /// </summary>
    public async Task InitializeAsync(CancellationToken cancellationToken = default)
    {
        var persisted = _store.Load();
        // If nothing is saved, or the saved state is not activated, the method reports
        // NotActivated and leaves the context empty.
        if (!persisted.IsActivated)
        {
            SetState(ActivationState.NotActivated);
            return;
        }

        Customer = persisted.Customer;
        Device = persisted.Device;
        // Only Customer and Device come from the saved state; Engineer and branding are read from
        // DemoTenantData again on each start.
        Engineer = DemoTenantData.Branding.PrimaryEngineer;
        SetBranding(DemoTenantData.Branding);
        ContextChanged?.Invoke(this, EventArgs.Empty);

        // A saved activation is kept even when offline; the connectivity check only picks
        // Activated or ActivatedOffline.
        var connectivity = await _connectivity.CheckNowAsync(cancellationToken).ConfigureAwait(false);
        SetState(connectivity == ConnectivityState.Online
            ? ActivationState.Activated
            : ActivationState.ActivatedOffline);
    }

    public async Task<ActivationResult> ActivateAsync(
        string activationKey,
        CustomerProfile? customer = null,
        CancellationToken cancellationToken = default)
    {
        // A null, empty or whitespace-only key fails at once, without checking the network or
        // touching saved state.
        if (string.IsNullOrWhiteSpace(activationKey))
        {
            SetState(ActivationState.Failed);
            return new ActivationResult { Succeeded = false, ErrorMessage = "Enter the activation key provided by your engineer." };
        }

        SetState(ActivationState.Activating);

        var connectivity = await _connectivity.CheckNowAsync(cancellationToken).ConfigureAwait(false);
        // Only an Offline result stops activation; any other connectivity state goes ahead.
        if (connectivity == ConnectivityState.Offline)
        {
            SetState(ActivationState.Failed);
            return new ActivationResult
            {
                Succeeded = false,
                ErrorMessage = "Activation requires an internet connection. Try again when online, or register offline instead.",
            };
        }

        // Simulate the round trip a real backend call would take.
        await Task.Delay(TimeSpan.FromMilliseconds(500), cancellationToken).ConfigureAwait(false);

        // This is reached only if the delay was not cancelled; a cancellation throws before any
        // context is assigned or saved.
        Customer = DemoTenantData.Customer;
        Device = DemoTenantData.Device;
        Engineer = DemoTenantData.Branding.PrimaryEngineer;
        SetBranding(DemoTenantData.Branding);
        ContextChanged?.Invoke(this, EventArgs.Empty);
        // The activation is saved before the state change, so a restart after this point restores
        // it through InitializeAsync.
        _store.Save(new PersistedAppState
        {
            IsActivated = true,
            TenantId = DemoTenantData.Branding.TenantId,
            Customer = Customer,
            Device = Device,
        });
        // The state changes last, after the context, branding and saved state are all in place.
        SetState(ActivationState.Activated);
        _logger.Info("Device activated.", ("deviceId", Device?.DeviceId));

        return new ActivationResult { Succeeded = true, Device = Device, Customer = Customer };
    }

    /// <summary>
    /// Registers without any network check. The caller's customer is kept, but the device, engineer
    /// and branding come from DemoTenantData. The method finishes synchronously and returns a
    /// completed Task.
    /// </summary>
    public Task<ActivationResult> RegisterOfflineAsync(
        CustomerProfile customer,
        CancellationToken cancellationToken = default)
    {
        Customer = customer;
        Device = DemoTenantData.Device;
        Engineer = DemoTenantData.Branding.PrimaryEngineer;
        SetBranding(DemoTenantData.Branding);
        ContextChanged?.Invoke(this, EventArgs.Empty);
        _store.Save(new PersistedAppState
        {
            IsActivated = true,
            TenantId = DemoTenantData.Branding.TenantId,
            Customer = Customer,
            Device = Device,
        });
        // The state is always ActivatedOffline here, even when online; a later InitializeAsync can
        // report Activated if its check finds a network.
        SetState(ActivationState.ActivatedOffline);
        _logger.Info("Device registered offline; pending sync.", ("deviceId", Device?.DeviceId));

        return Task.FromResult(new ActivationResult { Succeeded = true, Device = Device, Customer = Customer });
    }

    /// <summary>
    /// StateChanged is raised only on a real change, so two blank-key attempts in a row notify only
    /// once.
    /// </summary>
    private void SetState(ActivationState state)
    {
        if (state == State)
            return;
        State = state;
        StateChanged?.Invoke(this, State);
    }

    /// <summary>
    /// Unlike SetState, this always raises BrandingChanged, even when the same configuration is set
    /// again.
    /// </summary>
    private void SetBranding(BrandConfiguration branding)
    {
        Current = branding;
        BrandingChanged?.Invoke(this, Current);
    }
}
