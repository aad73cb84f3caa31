/*
 * Runs a gaming readiness evaluation on demand and exposes its result and progress for binding.
 * The generated EvaluateCommand calls the service, stores the result and marks that one evaluation
 * has succeeded, while IsEvaluating disables the command until the run finishes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;

namespace CalleRio.App.ViewModels;

public partial class GamingReadinessViewModel : ObservableObject
{
    private readonly IGamingReadinessService _gamingReadinessService;
    private readonly IAppLogger _logger;

    [ObservableProperty]
    private bool isEvaluating;

    [ObservableProperty]
    private GamingReadinessResult? result;

    [ObservableProperty]
    private bool hasEvaluatedOnce;

    public GamingReadinessViewModel(
        IGamingReadinessService gamingReadinessService,
        IAppLogger logger)
    {
        _gamingReadinessService = gamingReadinessService;
        _logger = logger;
    }

    [RelayCommand(CanExecute = nameof(CanEvaluate))]
    private async Task EvaluateAsync()
    {
        IsEvaluating = true;
        try
        {
            // Resumes on the captured context so Result and HasEvaluatedOnce change where the UI
            // observes them; if the service throws, both keep their earlier values.
            Result = await _gamingReadinessService.EvaluateAsync().ConfigureAwait(true);
            HasEvaluatedOnce = true;
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Gaming Readiness evaluation failed.");
        }
        finally
        {
            IsEvaluating = false;
        }
    }

    private bool CanEvaluate() => !IsEvaluating;

    partial void OnIsEvaluatingChanged(bool value) => EvaluateCommand.NotifyCanExecuteChanged();
}
