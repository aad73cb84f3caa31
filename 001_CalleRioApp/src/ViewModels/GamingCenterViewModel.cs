/*
 * Builds the Gaming Center page from seven child card view models and the latest cached diagnostic
 * run, and loads a device snapshot in the background. Derived properties are computed on each
 * read, either from a card's result or from LastRun through GamingCenterRules. None of them store
 * state, so this class raises their change notifications itself. It watches specific properties on
 * the cards and re-raises a fixed list whenever LastRun changes. Navigation commands send a
 * NavigateRequestMessage with a target key over the default weak-reference messenger and leave the
 * page switch to its receiver.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CalleRio.App.Messages;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;
using CalleRio.Core.Rules;

namespace CalleRio.App.ViewModels;

public partial class GamingCenterViewModel : ObservableObject
{
    private readonly IDeviceSnapshotProvider _snapshotProvider;
    private readonly IAppLogger _logger;

    public GamingCenterViewModel(
        IDeviceSnapshotProvider snapshotProvider,
        IDiagnosticRunCache runCache,
        GamingReadinessViewModel readinessCard,
        WorkloadAnalysisViewModel workloadCard,
        BottleneckAnalysisViewModel bottleneckCard,
        DriversViewModel driversCard,
        BiosViewModel biosCard,
        TuningViewModel tuningCard,
        GpuIntelligenceViewModel gpuIntelligenceCard,
        IAppLogger logger)
    {
        _snapshotProvider = snapshotProvider;
        _logger = logger;
        ReadinessCard = readinessCard;
        WorkloadCard = workloadCard;
        BottleneckCard = bottleneckCard;
        DriversCard = driversCard;
        BiosCard = biosCard;
        TuningCard = tuningCard;
        GpuIntelligenceCard = gpuIntelligenceCard;

        // The handler is attached before the first read, so a run cached between the two steps is
        // still picked up.
        runCache.Changed += (_, _) => LastRun = runCache.Last;
        LastRun = runCache.Last;
        // The forwarded properties below have no backing field or notification of their own. Each
        // card subscription raises one of them when the card's matching source property changes.
        DriversCard.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(DriversViewModel.Inventory)) OnPropertyChanged(nameof(GraphicsDriverInfo)); };
        BiosCard.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(BiosViewModel.Result)) OnPropertyChanged(nameof(BiosStatus)); };
        TuningCard.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(TuningViewModel.Result)) OnPropertyChanged(nameof(TuningSummary)); };
        GpuIntelligenceCard.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(GpuIntelligenceViewModel.Result)) OnPropertyChanged(nameof(GpuVendorSummary)); };

        // The task is discarded, so the constructor returns before the snapshot arrives and
        // Snapshot stays null until then. LoadSnapshotAsync catches its own exceptions for that
        // reason.
        _ = LoadSnapshotAsync();
    }

    public GamingReadinessViewModel ReadinessCard { get; }
    public WorkloadAnalysisViewModel WorkloadCard { get; }
    public BottleneckAnalysisViewModel BottleneckCard { get; }
    public DriversViewModel DriversCard { get; }
    public BiosViewModel BiosCard { get; }
    public TuningViewModel TuningCard { get; }
    public GpuIntelligenceViewModel GpuIntelligenceCard { get; }

    /// <summary>
    /// Only the first Graphics-class device is used, so on a machine with several display adapters
    /// the others are not shown. The result is null until the driver inventory loads.
    /// </summary>
    public DriverDeviceInfo? GraphicsDriverInfo =>
        DriversCard.Inventory?.Devices.FirstOrDefault(d => d.DeviceClass == DriverDeviceClass.Graphics);

    /// <summary>
    /// Each is null while its card has no Result. Refresh comes from the card subscriptions in the
    /// constructor.
    /// </summary>
    public BiosHealthStatus? BiosStatus => BiosCard.Result?.Health;
    public string? TuningSummary => TuningCard.Result?.OverallSummary;
    public string? GpuVendorSummary => GpuIntelligenceCard.Result?.ComputeReadiness.Summary;

    [ObservableProperty]
    private DeviceSnapshot? snapshot;

    [ObservableProperty]
    private bool isLoadingSnapshot;

    [ObservableProperty]
    private DiagnosticRunResult? lastRun;

    /// <summary>
    /// Every LastRun-derived property must be listed here. One left out would never refresh in
    /// bound UI after a new run.
    /// </summary>
    partial void OnLastRunChanged(DiagnosticRunResult? value)
    {
        OnPropertyChanged(nameof(GraphicsStatus));
        OnPropertyChanged(nameof(DisplayStatus));
        OnPropertyChanged(nameof(ProcessorStatus));
        OnPropertyChanged(nameof(MemoryStatus));
        OnPropertyChanged(nameof(StorageStatus));
        OnPropertyChanged(nameof(DriversStatus));
        OnPropertyChanged(nameof(WindowsStatus));
        OnPropertyChanged(nameof(NetworkStatus));
        OnPropertyChanged(nameof(GraphicsTopFinding));
        OnPropertyChanged(nameof(DisplayTopFinding));
        OnPropertyChanged(nameof(ProcessorTopFinding));
        OnPropertyChanged(nameof(MemoryTopFinding));
        OnPropertyChanged(nameof(StorageTopFinding));
        OnPropertyChanged(nameof(DiagnosticRecommendations));
        OnPropertyChanged(nameof(CurrentConditionSummary));
    }

    /// <summary>
    /// Recomputed on each read from the current LastRun. Only the category argument differs between
    /// these eight.
    /// </summary>
    public HealthStatus? GraphicsStatus => GamingCenterRules.StatusFor(LastRun, DiagnosticCategory.Graphics);
    public HealthStatus? DisplayStatus => GamingCenterRules.StatusFor(LastRun, DiagnosticCategory.Display);
    public HealthStatus? ProcessorStatus => GamingCenterRules.StatusFor(LastRun, DiagnosticCategory.Processor);
    public HealthStatus? MemoryStatus => GamingCenterRules.StatusFor(LastRun, DiagnosticCategory.Memory);
    public HealthStatus? StorageStatus => GamingCenterRules.StatusFor(LastRun, DiagnosticCategory.Storage);
    public HealthStatus? DriversStatus => GamingCenterRules.StatusFor(LastRun, DiagnosticCategory.Drivers);
    public HealthStatus? WindowsStatus => GamingCenterRules.StatusFor(LastRun, DiagnosticCategory.Windows);
    public HealthStatus? NetworkStatus => GamingCenterRules.StatusFor(LastRun, DiagnosticCategory.Network);

    /// <summary>
    /// Top findings are exposed for five categories. Drivers, Windows and Network have a status
    /// only.
    /// </summary>
    public DiagnosticFinding? GraphicsTopFinding => GamingCenterRules.TopFindingFor(LastRun, DiagnosticCategory.Graphics);
    public DiagnosticFinding? DisplayTopFinding => GamingCenterRules.TopFindingFor(LastRun, DiagnosticCategory.Display);
    public DiagnosticFinding? ProcessorTopFinding => GamingCenterRules.TopFindingFor(LastRun, DiagnosticCategory.Processor);
    public DiagnosticFinding? MemoryTopFinding => GamingCenterRules.TopFindingFor(LastRun, DiagnosticCategory.Memory);
    public DiagnosticFinding? StorageTopFinding => GamingCenterRules.TopFindingFor(LastRun, DiagnosticCategory.Storage);

    /// <summary>
    /// A new list is built on every read, so bindings should read it once per change notification.
    /// </summary>
    public IReadOnlyList<string> DiagnosticRecommendations => GamingCenterRules.BuildRecommendations(LastRun);
    public string CurrentConditionSummary => GamingCenterRules.DescribeCurrentCondition(LastRun);

    private async Task LoadSnapshotAsync()
    {
        IsLoadingSnapshot = true;
        try
        {
            // ConfigureAwait(true) resumes on the captured context. That way the Snapshot change
            // notification is raised there, which is the UI thread when construction happened on
            // it.
            Snapshot = await _snapshotProvider.GetSnapshotAsync().ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            // On failure Snapshot keeps its previous value, and the page simply has no snapshot.
            _logger.Error(ex, "Failed to load device snapshot for Gaming Center.");
        }
        finally
        {
            // The loading flag is cleared whether the load succeeded or threw.
            IsLoadingSnapshot = false;
        }
    }

    [RelayCommand]
    private void GoToWorkloadAnalysis() =>
        WeakReferenceMessenger.Default.Send(new NavigateRequestMessage("WorkloadAnalysis"));

    [RelayCommand]
    private void GoToBottleneckAnalysis() =>
        WeakReferenceMessenger.Default.Send(new NavigateRequestMessage("BottleneckAnalysis"));

    [RelayCommand]
    private void GoToTuning() =>
        WeakReferenceMessenger.Default.Send(new NavigateRequestMessage("Tuning"));

    [RelayCommand]
    private void GoToGpuIntelligence() =>
        WeakReferenceMessenger.Default.Send(new NavigateRequestMessage("GpuIntelligence"));

    [RelayCommand]
    private void GoToOptimization() =>
        WeakReferenceMessenger.Default.Send(new NavigateRequestMessage("Optimization"));

    [RelayCommand]
    private void GoToMyPc() =>
        WeakReferenceMessenger.Default.Send(new NavigateRequestMessage("MyPc"));

    /// <summary>
    /// Unlike the fixed-key commands above, the target key comes from the command parameter set in
    /// the view.
    /// </summary>
    [RelayCommand]
    private void GoToCategory(string? targetKey) =>
        WeakReferenceMessenger.Default.Send(new NavigateRequestMessage(targetKey!));
}
