/*
 * Gives tests a real dependency container plus a local HTTP backend that records every request.
 * The constructor sets the three environment variables before the container is built. Tests then
 * resolve services with Get, steer answers through BackendStatus and BackendBody, and inspect
 * Requests. Because those variables are process-wide, parallel test runs are turned off for the
 * assembly.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using CalleRio.App.ViewModels;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;
using CalleRio.Services.Local;
using CalleRio.Services.DI;
using Microsoft.Extensions.DependencyInjection;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalleRio.Tests;

/// <summary>
/// The program's container, built as App.OnStartup builds it, over a temporary data folder
/// (XDG_DATA_HOME), the test's own Windows host data (CALLERIO_HOST_DATA) and a backend on
/// 127.0.0.1 that records what it is sent (CALLERIO_API_BASE_ADDRESS).
/// </summary>
public sealed class TestHost : IDisposable
{
    /// <summary>
    /// Listens on BaseAddress from the constructor until Dispose closes it.
    /// </summary>
    private readonly HttpListener _listener = new();

    public TestHost(object? hostData = null, HttpStatusCode backendStatus = HttpStatusCode.OK, string backendBody = "{}")
    {
        DataFolder = Directory.CreateTempSubdirectory("callerio-test-").FullName;
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
        var hostDataFile = Path.Combine(DataFolder, "host.json");
        // With no host data given, empty wmi and counters sections are written.
        File.WriteAllText(hostDataFile, JsonSerializer.Serialize(hostData ?? new { wmi = new { }, counters = new { } }));
        Environment.SetEnvironmentVariable("CALLERIO_HOST_DATA", hostDataFile);

        // Binding port 0 lets the OS pick a free port, which is read and then released so the HTTP
        // listener can claim it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        BaseAddress = $"http://127.0.0.1:{port}/";
        _listener.Prefixes.Add(BaseAddress);
        _listener.Start();
        BackendStatus = backendStatus;
        BackendBody = backendBody;
        // The serve loop runs in the background without being awaited, and it ends when the
        // listener is closed.
        _ = ServeAsync();
        Environment.SetEnvironmentVariable("CALLERIO_API_BASE_ADDRESS", BaseAddress);

        var services = new ServiceCollection();
        services.AddCalleRioServices();
        RegisterViewModels(services);
        // ValidateOnBuild makes the build fail if any registered service cannot be constructed.
        // ValidateScopes rejects scoped services resolved from the root provider.
        Services = services.BuildServiceProvider(new ServiceProviderOptions { ValidateOnBuild = true, ValidateScopes = true });
    }

    public string DataFolder { get; }
    public string BaseAddress { get; }
    public ServiceProvider Services { get; }

    /// <summary>What the backend answers from now on.</summary>
    public HttpStatusCode BackendStatus { get; set; }
    public string BackendBody { get; set; }

    /// <summary>Requests the backend received: path, headers and body.</summary>
    public List<(string Path, string? Authorization, string? IdempotencyKey, string Body)> Requests { get; } = [];

    /// <summary>
    /// Throws if T is not registered.
    /// </summary>
    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    /// <summary>The same registrations as App.RegisterViewModels.</summary>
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
    /// Handles one request at a time. It reads the whole body, records it, then answers with the
    /// current BackendStatus and BackendBody, so values changed mid-test apply from the next
    /// request on.
    /// </summary>
    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) { return; }
            using var reader = new StreamReader(context.Request.InputStream);
            var requestBody = await reader.ReadToEndAsync();
            // Requests is locked because this loop runs on a thread-pool thread while tests read
            // the list.
            lock (Requests)
            {
                Requests.Add((context.Request.Url!.AbsolutePath, context.Request.Headers["Authorization"], context.Request.Headers["Idempotency-Key"], requestBody));
            }
            context.Response.StatusCode = (int)BackendStatus;
            context.Response.ContentType = "application/json";
            var bytes = Encoding.UTF8.GetBytes(BackendBody);
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
        }
    }

    /// <summary>
    /// Writes the state an activation with the backend leaves: a token and the backend's device id.
    /// </summary>
    public async Task ActivateWithBackendAsync()
    {
        var store = Get<LocalStateStore>();
        // The loaded state is copied with `with`, so other fields stay and only activation, token,
        // customer, device and engineer are replaced. The device gets a new backend id on each
        // call.
        store.Save(store.Load() with
        {
            IsActivated = true,
            AccessToken = "test-token",
            Customer = new CustomerProfile { Name = "Asha Rao", Mobile = "9876543210" },
            Device = new DeviceIdentity { DeviceId = "d1", ComputerName = "PC", InstallationId = "i1", BackendDeviceId = Guid.NewGuid().ToString() },
            Engineer = new EngineerInfo { Name = "Ravi", Phone = "+91 98765 43210", WhatsAppNumber = "+91 98765 43210" }
        });
        // Re-initializing makes the activation service pick up the saved state.
        await Get<IActivationService>().InitializeAsync();
    }

    /// <summary>Waits for a fire-and-forget call to finish, up to five seconds.</summary>
    public static async Task WaitUntil(Func<bool> condition)
    {
        // At most 100 polls of 50 ms each. If the condition never holds, the method returns
        // silently and the caller's next assertion reports the failure.
        for (var i = 0; i < 100 && !condition(); i++)
        {
            await Task.Delay(50);
        }
    }

    public void Dispose()
    {
        // The container is disposed before the listener closes. A folder delete that fails with an
        // IOException is ignored.
        Services.Dispose();
        _listener.Close();
        try { Directory.Delete(DataFolder, recursive: true); } catch (IOException) { }
    }
}
