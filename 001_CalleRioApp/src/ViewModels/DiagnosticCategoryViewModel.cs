/*
 * Shows the result of one diagnostic category, taken from a run cache shared with other panels.
 * The constructor subscribes to the cache's Changed event and reads the cache once right away.
 * RunAsync runs the whole provider, stores the result in the cache, and then re-reads it.
 * ApplyFromCache picks out this panel's category from the latest run. IsRunning blocks the run
 * command while a run is in progress.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;

namespace CalleRio.App.ViewModels;

public partial class DiagnosticCategoryViewModel : ObservableObject
{
    private readonly DiagnosticCategory _category;
    private readonly IDiagnosticProvider _diagnosticProvider;
    private readonly IDiagnosticRunCache _runCache;
    private readonly IAppLogger _logger;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasNoFindings))]
    private DiagnosticCategoryResult? categoryResult;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(RunCommand))]
    private bool isRunning;

    [ObservableProperty]
    private bool hasRunOnce;

    public DiagnosticCategoryViewModel(
        DiagnosticCategory category,
        string title,
        string description,
        IDiagnosticProvider diagnosticProvider,
        IDiagnosticRunCache runCache,
        IAppLogger logger)
    {
        _category = category;
        _diagnosticProvider = diagnosticProvider;
        _runCache = runCache;
        _logger = logger;
        Title = title;
        Description = description;

        // A run started from any panel that updates the cache also refreshes this one; the
        // immediate call shows a run that finished before this panel was created.
        runCache.Changed += (_, _) => ApplyFromCache();
        ApplyFromCache();
    }

    public string Title { get; }

    public string Description { get; }

    /// <summary>
    /// True only when a result exists and it has zero findings, so a null result (never run, or
    /// category absent) reads as false rather than as clean.
    /// </summary>
    public bool HasNoFindings => CategoryResult is { Findings.Count: 0 };

    private void ApplyFromCache()
    {
        var last = _runCache.Last;
        // With no run cached yet, CategoryResult and HasRunOnce keep their current values.
        if (last is null)
        {
            return;
        }

        // Null if the cached run has no entry for this category; HasRunOnce still becomes true.
        CategoryResult = last.Categories.FirstOrDefault(c => c.Category == _category);
        HasRunOnce = true;
    }

    // The result goes into the shared run cache, which also refreshes this
    // panel via the Changed subscription.
    [RelayCommand(CanExecute = nameof(CanRun))]
    private async Task RunAsync()
    {
        IsRunning = true;
        try
        {
            var result = await _diagnosticProvider.RunAsync().ConfigureAwait(true);
            _runCache.Set(result);
            ApplyFromCache();
        }
        catch (Exception ex)
        {
            // On failure the previous CategoryResult stays in place; the finally block clears
            // IsRunning, which re-enables RunCommand.
            _logger.Error(ex, "Category diagnostic run failed.", ("category", _category));
        }
        finally
        {
            IsRunning = false;
        }
    }

    private bool CanRun() => !IsRunning;
}
