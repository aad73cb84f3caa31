using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;
using CalleRio.Core.Rules;

namespace CalleRio.App.ViewModels
{
    /// <summary>
    /// Drives the Advanced Tuning page. It owns no new discovery mechanisms: it reads the already-resolved Diagnostic Session card
    /// view models (BIOS, Drivers, Performance Intelligence) purely to enrich capability metadata, then presents the read-only
    /// discovery result and recommendation cards. It performs no writes to firmware, drivers, or overclocking controls.
    /// </summary>
    public partial class TuningViewModel : ObservableObject
    {
        private readonly ITuningCapabilityProvider _capabilityProvider;
        private readonly ITuningRecommendationService _recommendationService;
        private readonly IAppLogger _logger;

        public TuningViewModel(
            ITuningCapabilityProvider capabilityProvider,
            ITuningRecommendationService recommendationService,
            BiosViewModel biosCard,
            DriversViewModel driversCard,
            PerformanceIntelligenceViewModel performanceCard,
            IAppLogger logger)
        {
            _capabilityProvider = capabilityProvider;
            _recommendationService = recommendationService;
            _logger = logger;
            BiosCard = biosCard;
            DriversCard = driversCard;
            PerformanceCard = performanceCard;
        }

        /// <summary>The already-resolved BIOS card view model, reused here as the session-context enrichment source.</summary>
        public BiosViewModel BiosCard { get; }

        /// <summary>The already-resolved Drivers card view model, reused here as the session-context enrichment source.</summary>
        public DriversViewModel DriversCard { get; }

        /// <summary>The already-resolved Performance Intelligence card view model, reused here as the session-context enrichment source.</summary>
        public PerformanceIntelligenceViewModel PerformanceCard { get; }

        /// <summary>
        /// Each category list is computed from Result on read, so these notifications are what make
        /// the grouped lists refresh when a new result arrives.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CpuCapabilities), nameof(GpuCapabilities), nameof(MemoryCapabilities), nameof(FanCapabilities), nameof(UndervoltCapabilities))]
        private TuningIntelligenceResult? result;

        /// <summary>
        /// Disables the check command while a check is running, which prevents overlapping checks.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(CheckTuningCapabilityCommand))]
        private bool isChecking;

        public IEnumerable<TuningCapability> CpuCapabilities => CapabilitiesIn(TuningComponentCategory.Cpu);

        public IEnumerable<TuningCapability> GpuCapabilities => CapabilitiesIn(TuningComponentCategory.Gpu);

        public IEnumerable<TuningCapability> MemoryCapabilities => CapabilitiesIn(TuningComponentCategory.Memory);

        public IEnumerable<TuningCapability> FanCapabilities => CapabilitiesIn(TuningComponentCategory.Fans);

        public IEnumerable<TuningCapability> UndervoltCapabilities => CapabilitiesIn(TuningComponentCategory.Undervolt);

        /// <summary>
        /// Returns an empty sequence before the first check, so the category lists bind to nothing
        /// rather than null.
        /// </summary>
        private IEnumerable<TuningCapability> CapabilitiesIn(TuningComponentCategory category) =>
            Result?.Profile.Capabilities.Where(c => TuningCapabilityRules.CategoryFor(c.CapabilityType) == category) ?? Array.Empty<TuningCapability>();

        [RelayCommand(CanExecute = nameof(CanCheck))]
        private async Task CheckTuningCapabilityAsync()
        {
            IsChecking = true;
            try
            {
                // ConfigureAwait(true) keeps the continuation on the UI thread, so setting Result
                // and IsChecking afterwards raises change notifications where WPF bindings expect
                // them.
                var profile = await _capabilityProvider.GetProfileAsync().ConfigureAwait(true);
                // Each context value may be null when its card has not run yet, and only the first
                // GPU-class driver device is consulted even if several exist.
                var enriched = TuningCapabilityRules.ApplySessionContext(
                    profile,
                    BiosCard.Result?.Health,
                    DriversCard.Inventory?.Devices.FirstOrDefault(d => d.DeviceClass == DriverDeviceClass.Gpu)?.Health,
                    PerformanceCard.Session?.Result?.PrimaryLimitation);
                Result = _recommendationService.Evaluate(enriched);
            }
            catch (Exception ex)
            {
                // A failed check is logged but leaves the previous Result in place, so the page
                // keeps showing the last successful discovery rather than clearing it.
                _logger.Error(ex, "Advanced Tuning capability check failed unexpectedly.");
            }
            finally
            {
                // Cleared in finally so the command is re-enabled after both success and failure;
                // otherwise one exception would leave the check button disabled for the rest of
                // the session.
                IsChecking = false;
            }
        }

        private bool CanCheck() => !IsChecking;
    }
}
