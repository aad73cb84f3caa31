/*
 * Records whether the user accepted the current consent policy version, keeping it in a JSON file
 * under local application data or under a supplied directory. The constructor loads the file once;
 * RecordAcceptanceAsync replaces Current and writes it back. Read and write failures are logged
 * instead of thrown, so a bad file only means consent is not yet accepted.
 */
using System.Text.Json;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;

namespace CalleRio.Services.Local;

/// <summary>
/// File-backed <see cref="IConsentService"/>. The current policy version is a hardcoded constant.
/// </summary>
public sealed class LocalConsentService : IConsentService
{
    private readonly string _filePath;
    private readonly IAppLogger _logger;

    public LocalConsentService(IAppLogger logger, string? directoryOverride = null)
    {
        _logger = logger;
        var dir = directoryOverride ?? Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CalleRio");
        _filePath = Path.Combine(dir, "consent-state.json");
        // This runs after the property initializer, so Current ends up holding the loaded value or
        // a fresh not-accepted one.
        Current = Load();
    }

    public string CurrentPolicyVersion => "2026.1";

    public ConsentAcceptance Current { get; private set; } = new();

    /// <summary>
    /// This is false when nothing was saved, when the file failed to load, or when the saved
    /// PolicyVersion differs from CurrentPolicyVersion; changing that constant makes it false
    /// again.
    /// </summary>
    public bool HasAcceptedCurrentVersion =>
        Current.Accepted && Current.PolicyVersion == CurrentPolicyVersion;

    public Task RecordAcceptanceAsync(CancellationToken cancellationToken = default)
    {
        Current = new ConsentAcceptance
        {
            Accepted = true,
            ConsentVersion = CurrentPolicyVersion,
            PolicyVersion = CurrentPolicyVersion,
            AcceptedAt = DateTimeOffset.UtcNow,
        };
        // Current is replaced before saving, so a failed write still counts as accepted for the
        // rest of this run.
        Save(Current);
        _logger.Info("Consent recorded.", ("policyVersion", CurrentPolicyVersion));
        return Task.CompletedTask;
    }

    private ConsentAcceptance Load()
    {
        try
        {
            if (!File.Exists(_filePath))
                return new ConsentAcceptance();
            // A file that contains JSON null deserializes to null and also falls back to not
            // accepted.
            return JsonSerializer.Deserialize<ConsentAcceptance>(File.ReadAllText(_filePath)) ?? new ConsentAcceptance();
        }
        catch (Exception ex)
        {
            _logger.Warning("Failed to load local consent state; treating as not yet accepted.", ("error", ex.Message));
            return new ConsentAcceptance();
        }
    }

    private void Save(ConsentAcceptance acceptance)
    {
        try
        {
            // The directory is created on the first save, because Load does not need it to exist.
            Directory.CreateDirectory(Path.GetDirectoryName(_filePath)!);
            var json = JsonSerializer.Serialize(acceptance, new JsonSerializerOptions { WriteIndented = true });
            File.WriteAllText(_filePath, json);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Failed to persist local consent state.");
        }
    }
}
