/*
 * Activates the device against the backend, restores a saved activation at startup, or registers
 * offline without a backend, and exposes the resulting customer, device, engineer and branding.
 * Each path works through the shared LocalStateStore, then raises BrandingChanged, ContextChanged
 * and StateChanged so listeners pick up the new values. InitializeAsync restores cached values and
 * uses a connectivity check to choose between Active and OfflineMode. ActivateAsync validates its
 * input and posts a request built from a hardware snapshot and the consent version. It then maps
 * the reply, saves it with the access token and starts a hardware sync.
 */
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;
using CalleRio.Services.Local;

namespace CalleRio.Services.Remote;

/// <summary>
/// Activation, tenant context and branding — all driven by the backend tenant the activation key belongs to,
/// never by a build-time constant. Talks to <c>POST /api/v1/activation</c>.
/// </summary>
public sealed class ApiActivationService : IActivationService, ICustomerContext, IBrandingProvider
{
    private readonly HttpClient _http;
    private readonly LocalStateStore _store;
    private readonly IConnectivityService _connectivity;
    private readonly IDeviceSnapshotProvider _snapshotProvider;
    private readonly IConsentService _consent;
    private readonly IDeviceSyncService _syncService;
    private readonly IAppLogger _logger;

    /// <summary>
    /// Starts unbranded until InitializeAsync restores cached branding or an activation or offline
    /// registration replaces it; SetBranding is the only writer.
    /// </summary>
    public BrandConfiguration Current { get; private set; } = BrandConfiguration.Unbranded;

    public ApiActivationService(
        HttpClient http,
        LocalStateStore store,
        IConnectivityService connectivity,
        IDeviceSnapshotProvider snapshotProvider,
        IConsentService consent,
        IDeviceSyncService syncService,
        IAppLogger logger)
    {
        _http = http;
        _store = store;
        _connectivity = connectivity;
        _snapshotProvider = snapshotProvider;
        _consent = consent;
        _syncService = syncService;
        _logger = logger;
    }

    /// <summary>
    /// Changed only through SetState, which ignores repeat values, so StateChanged fires once per
    /// real transition.
    /// </summary>
    public ActivationState State { get; private set; }
    public CustomerProfile? Customer { get; private set; }
    public DeviceIdentity? Device { get; private set; }
    public EngineerInfo? Engineer { get; private set; }

    public event EventHandler<ActivationState>? StateChanged;
    public event EventHandler? ContextChanged;

    /// <inheritdoc cref="IBrandingProvider.BrandingChanged" />
    public event EventHandler<BrandConfiguration>? BrandingChanged;

    public async Task InitializeAsync(CancellationToken cancellationToken = default)
    {
        var persisted = _store.Load();
        EnsureInstallationId(persisted);
        // EnsureInstallationId may just have saved a new id, so the state is loaded again to work
        // from the saved copy rather than the stale one.
        persisted = _store.Load();

        // Without a stored activation, the customer, device, engineer and branding properties are
        // left as they are and only the state is reported.
        if (!persisted.IsActivated)
        {
            SetState(ActivationState.NotActivated);
            return;
        }

        Customer = persisted.Customer;
        Device = persisted.Device;
        Engineer = persisted.Engineer;
        // A cached activation sticks to whatever branding the server itself sent back.
        SetBranding(persisted.Branding ?? BrandConfiguration.Unbranded);
        // Raised after the customer, device, engineer and branding are all set, so handlers read a
        // consistent context.
        ContextChanged?.Invoke(this, EventArgs.Empty);

        // The cached activation is kept either way; connectivity only picks the state, and any
        // result other than Online gives OfflineMode.
        var network = await _connectivity.CheckNowAsync(cancellationToken).ConfigureAwait(false);
        SetState(network == ConnectivityState.Online ? ActivationState.Active : ActivationState.OfflineMode);
    }

    /// <summary>
    /// Registers this device against the backend using an engineer-issued activation key
    /// (<c>POST /api/v1/activation</c>).
    /// </summary>
    public async Task<ActivationResult> ActivateAsync(
        string activationKey,
        CustomerProfile? customer = null,
        CancellationToken cancellationToken = default)
    {
        // Checks run in order (key, then name and mobile, then consent); each failure sets
        // ActivationFailed and returns a message before any network call or snapshot.
        if (string.IsNullOrWhiteSpace(activationKey))
        {
            SetState(ActivationState.ActivationFailed);
            return new ActivationResult { Succeeded = false, ErrorMessage = "Enter the activation key provided by your engineer." };
        }

        if (customer is null || string.IsNullOrWhiteSpace(customer.Name) || string.IsNullOrWhiteSpace(customer.Mobile))
        {
            SetState(ActivationState.ActivationFailed);
            return new ActivationResult { Succeeded = false, ErrorMessage = "Enter your name and mobile number before activating." };
        }

        if (!_consent.HasAcceptedCurrentVersion)
        {
            // The UI normally guards this, but the activation endpoint requires explicit consent.
            SetState(ActivationState.ActivationFailed);
            return new ActivationResult { Succeeded = false, ErrorMessage = "Please review and accept the privacy notice before activating." };
        }

        // Activating is reported only once the local checks have passed.
        SetState(ActivationState.Activating);

        var network = await _connectivity.CheckNowAsync(cancellationToken).ConfigureAwait(false);
        // Only an explicit Offline result stops here; any other value goes on to the request, and
        // a transport failure there is caught below.
        if (network == ConnectivityState.Offline)
        {
            SetState(ActivationState.ActivationFailed);
            return new ActivationResult { Succeeded = false, ErrorMessage = "Activation requires an internet connection. Try again when online, or register offline instead." };
        }

        // The id is obtained before the try so that both the request and the saved state use it;
        // if none exists, one is generated and saved now.
        var persisted = _store.Load();
        var installationId = EnsureInstallationId(persisted);

        try
        {
            var snapshot = await _snapshotProvider.GetSnapshotAsync(cancellationToken).ConfigureAwait(false);

            var request = new ActivationRequestDto
            {
                ActivationKey = activationKey,
                InstallationId = installationId,
                ComputerName = snapshot.OperatingSystem.Value,
                HardwareFingerprintHash = ComputeHardwareFingerprintHash(snapshot),
                Customer = new CustomerRegistrationDto
                {
                    Name = customer.Name,
                    Mobile = customer.Mobile,
                    Email = customer.Email,
                    PurchaseDate = customer.PurchaseDate,
                    InvoiceReference = customer.InvoiceReference
                },
                Consent = new ConsentDto
                {
                    ConsentVersion = _consent.CurrentPolicyVersion,
                    PolicyVersion = _consent.CurrentPolicyVersion
                }
            };

            // The relative path resolves against the HttpClient's BaseAddress; the using disposes
            // the response when the method returns.
            using var response = await _http.PostAsJsonAsync("api/v1/activation", request, cancellationToken).ConfigureAwait(false);
            // Any non-success status is treated as a rejection. The error envelope's message is
            // shown when it can be read, otherwise a generic one.
            if (!response.IsSuccessStatusCode)
            {
                var error = await TryReadErrorAsync(response, cancellationToken).ConfigureAwait(false);
                SetState(ActivationState.Rejected);
                return new ActivationResult { Succeeded = false, ErrorMessage = error ?? "Activation failed. Please check the key and try again." };
            }

            // A JSON null body throws InvalidOperationException. The catch below does not handle
            // it, so it reaches the caller with State still at Activating.
            var result = await response.Content.ReadFromJsonAsync<ActivationResponseDto>(cancellationToken).ConfigureAwait(false)
                ?? throw new InvalidOperationException("Activation response was empty.");

            // The server returns only name and mobile, so the stored profile holds just those two
            // fields, not the email, purchase date or invoice reference that were sent.
            Customer = new CustomerProfile { Name = result.Customer.Name, Mobile = result.Customer.Mobile };
            Device = new DeviceIdentity
            {
                DeviceId = result.DeviceId.ToString(),
                ComputerName = request.ComputerName,
                InstallationId = installationId,
                // The device's own id is recorded as the backend device id.
                BackendDeviceId = result.DeviceId.ToString()
            };
            // A reply without an engineer clears any earlier engineer instead of keeping it.
            Engineer = result.Engineer is null
                ? null
                : new EngineerInfo
                {
                    Name = result.Engineer.Name,
                    Phone = result.Engineer.Mobile,
                    WhatsAppNumber = result.Engineer.WhatsApp
                };
            // Listeners hear about branding and context before the state is saved and before State
            // becomes Active.
            SetBranding(MapBranding(result.Tenant, result.Branding));
            ContextChanged?.Invoke(this, EventArgs.Empty);

            // persisted is the copy loaded before the request, so the with-expression keeps its
            // other fields and replaces only these. PendingSync is cleared here, whereas offline
            // registration sets it.
            _store.Save(persisted with
            {
                IsActivated = true,
                TenantId = result.Tenant.TenantId.ToString(),
                Customer = Customer,
                Device = Device,
                InstallationId = installationId,
                AccessToken = result.AccessToken,
                TokenExpiresAt = result.ExpiresAt,
                Branding = Current,
                Engineer = Engineer,
                PendingSync = false
            });
            SetState(ActivationState.Active);

            _logger.Info("Device activated via backend.", ("deviceId", Device.DeviceId));

            // The activation response carries no hardware rows — push the captured snapshot
            // so the backend record matches this device.
            _ = _syncService.SyncHardwareSnapshotAsync(snapshot, cancellationToken);

            // The sync task is discarded, so success is returned without waiting for the hardware
            // upload.
            return new ActivationResult { Succeeded = true, Device = Device, Customer = Customer };
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            // Only transport failures and cancellation or timeout (TaskCanceledException) land
            // here. JSON or snapshot errors propagate to the caller.
            _logger.Warning("Activation network call failed.", ("error", ex.Message));
            SetState(ActivationState.ActivationFailed);
            return new ActivationResult { Succeeded = false, ErrorMessage = "Could not reach the activation server. Please check your connection and try again." };
        }
    }

    /// <summary>
    /// Registers the device without a backend tenant.
    /// </summary>
    public Task<ActivationResult> RegisterOfflineAsync(
        CustomerProfile customer,
        CancellationToken cancellationToken = default)
    {
        // Runs synchronously and returns a completed task. It makes no network call and does no
        // consent check, and the installation id also serves as the device id.
        var persisted = _store.Load();
        var installationId = EnsureInstallationId(persisted);

        Customer = customer;
        Device = new DeviceIdentity
        {
            DeviceId = installationId,
            ComputerName = "This PC",
            InstallationId = installationId
        };
        Engineer = null;
        SetBranding(BrandConfiguration.Unbranded);
        ContextChanged?.Invoke(this, EventArgs.Empty);

        // TenantId comes from the unbranded configuration and PendingSync is set. No access token
        // is written, so the with-expression keeps whatever token persisted already holds.
        _store.Save(persisted with
        {
            IsActivated = true,
            TenantId = BrandConfiguration.Unbranded.TenantId,
            Customer = Customer,
            Device = Device,
            InstallationId = installationId,
            Branding = Current,
            Engineer = Engineer,
            PendingSync = true
        });
        SetState(ActivationState.OfflineMode);

        _logger.Info("Device registered offline; no backend tenant to sync to yet.", ("deviceId", Device.DeviceId));

        return Task.FromResult(new ActivationResult { Succeeded = true, Device = Device, Customer = Customer });
    }

    /// <summary>
    /// Returns the stored id when present; otherwise it creates a GUID string, saves it at once and
    /// returns it. The caller's persisted object is not updated, so a later save must pass the
    /// returned id explicitly, as ActivateAsync and RegisterOfflineAsync do.
    /// </summary>
    private string EnsureInstallationId(PersistedAppState persisted)
    {
        if (persisted.InstallationId != null)
        {
            return persisted.InstallationId;
        }

        var installationId = Guid.NewGuid().ToString();
        _store.Save(persisted with { InstallationId = installationId });
        return installationId;
    }

    /// <summary>
    /// Joins the processor, motherboard, storage and OS values with '|' in that fixed order, hashes
    /// the UTF-8 bytes with SHA-256 and returns 64 uppercase hex characters. Changing the order or
    /// the separator changes every fingerprint.
    /// </summary>
    private static string ComputeHardwareFingerprintHash(DeviceSnapshot snapshot)
    {
        var raw = $"{snapshot.Processor.Value}|{snapshot.Motherboard.Value}|{snapshot.Storage.Value}|{snapshot.OperatingSystem.Value}";
        var bytes = System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(raw));
        return Convert.ToHexString(bytes);
    }

    /// <summary>
    /// Tenant id and name come from the tenant object, and a missing tagline falls back to a fixed
    /// default. A logo URL that is null or relative gives a null LogoUri; for example,
    /// "/img/logo.png" fails the absolute parse.
    /// </summary>
    private static BrandConfiguration MapBranding(TenantSummaryDto tenant, BrandConfigurationDto branding)
    {
        return new BrandConfiguration
        {
            TenantId = tenant.TenantId.ToString(),
            TenantName = tenant.Name,
            DisplayTagline = branding.Tagline ?? "Personal PC Care Assistant",
            LogoUri = Uri.TryCreate(branding.LogoUrl, UriKind.Absolute, out var logo) ? logo : null,
            AccentColorHex = branding.AccentColor,
            SupportPhone = branding.SupportPhone,
            WhatsAppNumber = branding.WhatsApp,
            Website = branding.Website,
            SupportEmail = branding.SupportEmail
        };
    }

    /// <summary>
    /// Any failure while reading or parsing the body, such as a non-JSON error page, yields null,
    /// as does a null envelope, so the caller falls back to its generic message.
    /// </summary>
    private static async Task<string?> TryReadErrorAsync(HttpResponseMessage response, CancellationToken cancellationToken)
    {
        try
        {
            var error = await response.Content.ReadFromJsonAsync<ErrorResponseDto>(cancellationToken).ConfigureAwait(false);
            return error?.Error;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Example: two validation failures in a row both request ActivationFailed, but only the first
    /// raises StateChanged.
    /// </summary>
    private void SetState(ActivationState state)
    {
        if (state == State)
        {
            return;
        }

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
