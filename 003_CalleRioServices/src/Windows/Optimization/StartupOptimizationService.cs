/*
 * Lists Windows startup entries from three Run registry keys and two Startup folders, and
 * classifies each one by where its executable lives and who published it. Optional per-user
 * entries can be disabled and later restored. Disabling first writes a JSON backup record under
 * the backup root, then deletes the registry value or moves the folder file into a per-entry
 * backup subfolder. Restoring reads that record back, recreates the value or moves the file home,
 * and then deletes the record. Listing merges live entries with any leftover records so disabled
 * items still show, and disable and restore each add a history entry and start an unawaited sync
 * call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;
using CalleRio.Services.Remote;

namespace CalleRio.Services.Windows.Optimization;

/// <summary>
/// Startup agent — lists startup items (the Run registry keys and the Startup
/// folders) and conservatively disables optional per-user ones. Disabling keeps a backup
/// record of the original entry (registry value name/kind/data, or the shortcut moved into a
/// backup folder) so restoring it only ever has to put it back exactly.
/// </summary>
/// <remarks>
/// Scope: the current user (HKCU Run + Startup folder) only — HKLM Run and the
/// All-Users Startup folder are enumerated for display, but toggling them needs admin
/// elevation, which is out of scope. Only items classified as optional are
/// disableable (CanDisable is false for everything else).
///
/// This agent takes an injectable registry path and backup directory (constructor
/// overrides) so testing can use a sandboxed HKCU subkey.
/// All overrides default to the real production paths.
/// </remarks>
public sealed class StartupOptimizationService : IStartupOptimizationService
{
    /// <summary>
    /// Relative to HKEY_CURRENT_USER; the constructor can swap it for another subkey, and every
    /// HKCU read, write and delete in this class goes through the chosen path.
    /// </summary>
    private const string DefaultHkcuRunPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
    /// <summary>
    /// Same relative path as the HKCU default but opened under HKEY_LOCAL_MACHINE; the machine keys
    /// are only read here, never written.
    /// </summary>
    private const string HklmRunPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
    /// <summary>
    /// The 32-bit view of the machine Run key; its entries get the same MachineRunKey source as the
    /// 64-bit key, so both are listed as machine items and neither can be disabled.
    /// </summary>
    private const string HklmRunWow6432Path = @"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Run";

    /// <summary>
    /// Holds one hashed-id JSON record per disabled item and, for folder items, a hashed subfolder
    /// holding the moved file.
    /// </summary>
    private static readonly string DefaultBackupRoot = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "CalleRio", "DisabledStartupItems");

    /// <summary>
    /// Receives one entry per successful disable or restore.
    /// </summary>
    private readonly IOptimizationHistoryStore _historyStore;
    /// <summary>
    /// Called without awaiting after each change; the task is discarded, so its outcome never
    /// reaches the returned result.
    /// </summary>
    private readonly IDeviceSyncService _syncService;
    private readonly IAppLogger _logger;
    /// <summary>
    /// Both paths are set once in the constructor and read by listing, disabling, restoring and the
    /// record store, so all of them see the same sandbox or production location.
    /// </summary>
    private readonly string _hkcuRunPath;
    private readonly string _backupRoot;

    /// <summary>
    /// Production constructor: passing null for both overrides makes the other constructor fall
    /// back to the default Run path and backup root.
    /// </summary>
    public StartupOptimizationService(
        IOptimizationHistoryStore historyStore,
        IDeviceSyncService syncService,
        IAppLogger logger)
        : this(historyStore, syncService, logger, null, null)
    {
    }

    /// <summary>
    /// Test-friendly constructor — the HKCU Run subkey path and backup directory can be
    /// redirected to a sandboxed location so tests never touch a real startup entry.
    /// </summary>
    public StartupOptimizationService(
        IOptimizationHistoryStore historyStore,
        IDeviceSyncService syncService,
        IAppLogger logger,
        string? hkcuRunPathOverride,
        string? backupRootOverride)
    {
        _historyStore = historyStore;
        _syncService = syncService;
        _logger = logger;
        // A null override selects the default; any non-null value replaces it for the lifetime of
        // the instance.
        _hkcuRunPath = hkcuRunPathOverride ?? DefaultHkcuRunPath;
        _backupRoot = backupRootOverride ?? DefaultBackupRoot;
    }

    // ------------------------------------------------------------------ listing
    /// <summary>
    /// Enumerates HKCU\...\Run, HKLM\...\Run (+ Wow6432Node), the per-user Startup folder
    /// and the all-users Startup folder. Any not-yet-restored record from a prior disable
    /// is also included as a Disabled pseudo-item so the dashboard can offer a restore.
    /// </summary>
    public Task<IReadOnlyList<StartupItemInfo>> GetStartupItemsAsync(CancellationToken cancellationToken = default)
    {
        // Live sources are gathered first so their ids can be used below to hide backup records
        // whose entries exist again.
        var items = new List<StartupItemInfo>();

        // Only this HKCU source can yield items with CanDisable true, and only when they are
        // classified Optional.
        items.AddRange(EnumerateRun(Registry.CurrentUser, _hkcuRunPath, StartupEntrySource.RegistryRunKey));
        items.AddRange(EnumerateRun(Registry.LocalMachine, HklmRunPath, StartupEntrySource.MachineRunKey));
        items.AddRange(EnumerateRun(Registry.LocalMachine, HklmRunWow6432Path, StartupEntrySource.MachineRunKey));
        items.AddRange(EnumerateStartupFolder(Environment.SpecialFolder.Startup,
            StartupEntrySource.UserStartupFolder));
        items.AddRange(EnumerateStartupFolder(Environment.SpecialFolder.CommonStartup,
            StartupEntrySource.AllUsersStartupFolder));

        // Ids are "Source|value name" for registry items and "Source|full file path" for folder
        // items, so a record whose live entry has come back is not listed a second time.
        var liveIds = items.Select(i => i.Id).ToHashSet();
        items.AddRange(EnumerateDisabledRecords()
            .Where(r => !liveIds.Contains(r.Id))
            .Select(ToDisabledInfo));

        // All work here is synchronous; the returned task is already complete and the cancellation
        // token is not consulted.
        return Task.FromResult<IReadOnlyList<StartupItemInfo>>(items);
    }

    /// <summary>
    /// Iterator method: nothing runs, including opening the key, until the caller enumerates. The
    /// key is disposed when enumeration finishes or is abandoned.
    /// </summary>
    private IEnumerable<StartupItemInfo> EnumerateRun(
        RegistryKey root, string path, StartupEntrySource source)
    {
        RegistryKey? key = null;
        // Opening the key sits in its own try because a yield return cannot appear inside a try
        // block that has a catch clause; a failure is logged and produces no items.
        try
        {
            key = root.OpenSubKey(path, writable: false);
        }
        catch (Exception ex)
        {
            _logger.Warning("Could not open a Run registry key.", ("path", path), ("error", ex.Message));
        }

        // A missing key, for which OpenSubKey returns null, and a failed open both end here with
        // an empty sequence.
        if (key is null)
        {
            yield break;
        }

        using (key)
        {
            foreach (var name in key.GetValueNames())
            {
                // Skips the unnamed default value, whose name is empty.
                if (string.IsNullOrEmpty(name))
                {
                    continue;
                }

                // Non-string data such as binary becomes null, which ResolveCommand turns into no
                // path and Classify into Unknown.
                var command = key.GetValue(name) as string;
                // Arguments are dropped; only the executable path drives classification and the
                // publisher lookup.
                var (resolvedPath, _) = ResolveCommand(command);
                var classification = Classify(resolvedPath);
                // Machine-key entries are listed but are never disableable, whatever their
                // classification.
                var canDisable = source == StartupEntrySource.RegistryRunKey
                    && classification == StartupItemClassification.Optional;

                yield return new StartupItemInfo
                {
                    Id = BuildId(source, name),
                    Name = name,
                    PublisherOrCompany = TryReadCompany(resolvedPath),
                    Command = command,
                    ResolvedExecutablePath = resolvedPath,
                    Source = source,
                    Classification = classification,
                    State = StartupItemState.Enabled,
                    CanDisable = canDisable,
                };
            }
        }
    }

    /// <summary>
    /// As in EnumerateRun, each fallible setup step has its own try so the iterator can still
    /// yield; a failure there logs a warning and yields nothing.
    /// </summary>
    private IEnumerable<StartupItemInfo> EnumerateStartupFolder(
        Environment.SpecialFolder folder, StartupEntrySource source)
    {
        string? folderPath;
        try
        {
            folderPath = Environment.GetFolderPath(folder);
        }
        catch (Exception ex)
        {
            _logger.Warning("Could not resolve a startup folder path.", ("folder", folder), ("error", ex.Message));
            yield break;
        }

        IEnumerable<string> files;
        try
        {
            // A missing folder yields no files. desktop.ini is excluded by name,
            // case-insensitively, so the folder's shell settings file is never listed as a startup
            // item.
            files = Directory.Exists(folderPath)
                ? Directory.EnumerateFiles(folderPath).Where(f =>
                    !string.Equals(Path.GetFileName(f), "desktop.ini", StringComparison.OrdinalIgnoreCase))
                : Array.Empty<string>();
        }
        catch (Exception ex)
        {
            _logger.Warning("Could not enumerate a startup folder.", ("folder", folderPath), ("error", ex.Message));
            yield break;
        }

        foreach (var file in files)
        {
            var name = Path.GetFileNameWithoutExtension(file);
            // Only .lnk files are resolved through the shell; any other file placed in the folder
            // is treated as its own executable.
            var isLink = string.Equals(Path.GetExtension(file), ".lnk", StringComparison.OrdinalIgnoreCase);
            // A shortcut that cannot be resolved gives null, so it is classified Unknown and
            // cannot be disabled.
            var resolvedPath = isLink ? TryResolveShortcutTarget(file) : file;
            var classification = Classify(resolvedPath);
            var canDisable = source == StartupEntrySource.UserStartupFolder
                && classification == StartupItemClassification.Optional;

            yield return new StartupItemInfo
            {
                Id = BuildId(source, file),
                Name = name,
                PublisherOrCompany = TryReadCompany(resolvedPath),
                Command = file,
                ResolvedExecutablePath = resolvedPath,
                Source = source,
                Classification = classification,
                State = StartupItemState.Enabled,
                CanDisable = canDisable,
            };
        }
    }

    // ------------------------------------------------------------------ disable
    public async Task<OptimizationResult> DisableAsync(string itemId, CancellationToken cancellationToken = default)
    {
        // One timestamp is shared by the history entry, the sync call and the result, including
        // failure results.
        var now = DateTimeOffset.Now;
        // Re-lists everything instead of trusting an item the caller holds, so eligibility is
        // checked against the current registry and folders. An id that matches only a Disabled
        // pseudo-item fails, because those carry CanDisable false.
        var items = await GetStartupItemsAsync(cancellationToken).ConfigureAwait(false);
        var item = items.FirstOrDefault(i => i.Id == itemId);
        // An unknown id, a non-optional or machine-wide item and an already disabled item all get
        // this same rejection.
        if (item is null || !item.CanDisable || item.State != StartupItemState.Enabled)
        {
            return Failed(itemId, now, "This startup item cannot be disabled from here — it may require administrator permission, or it is not classified as optional.");
        }

        try
        {
            // CanDisable already limits items to these two sources; the null arm returns the
            // unsupported-source failure for any other value.
            DisabledStartupRecord? record = item.Source switch
            {
                StartupEntrySource.RegistryRunKey => DisableRegistryEntry(item, now),
                StartupEntrySource.UserStartupFolder => DisableFolderEntry(item, now),
                _ => null,
            };

            if (record is null)
            {
                return Failed(itemId, now, "This startup item's source is not supported for disabling.");
            }

            // Verification reads the live state after the change. A false result undoes nothing,
            // and the action is still reported as Completed, only marked NotVerified.
            var verification = VerifyDisabled(item);

            // The history entry is recorded as Completed whether or not verification passed.
            _historyStore.Append(new OptimizationHistoryEntry
            {
                Timestamp = now,
                ActionId = itemId,
                Title = "Startup item disabled: " + item.Name,
                BeforeState = "Enabled",
                AfterState = "Disabled",
                Status = OptimizationResultStatus.Completed,
                RollbackAvailable = true,
            });
            // The returned task is discarded, so a slow or failing sync neither delays nor changes
            // this result; the final true matches RollbackAvailable in the history entry.
            _ = _syncService.SyncOptimizationHistoryAsync(
                "Startup item disabled: " + item.Name, now, "Enabled", "Disabled",
                verification ? "Verified" : "Not verified", true);

            // RollbackReference is the item id, which is also the key RestoreAsync hashes to find
            // the backup record.
            return new OptimizationResult
            {
                ActionId = itemId,
                Status = OptimizationResultStatus.Completed,
                BeforeState = "Enabled",
                AfterState = "Disabled",
                Verification = verification ? OptimizationVerificationStatus.Verified : OptimizationVerificationStatus.NotVerified,
                Changed = true,
                RollbackAvailable = true,
                RollbackReference = itemId,
                Timestamp = now,
            };
        }
        catch (Exception ex)
        {
            // Exceptions from opening the key, writing the record, deleting the value or moving
            // the file land here. A record written before a later failure stays on disk, and
            // listing hides it while the live entry still has the same id.
            _logger.Error(ex, "Failed to disable a startup item.", ("itemId", itemId));
            return Failed(itemId, now, "Windows denied access or the change could not be completed.");
        }
    }

    /// <summary>
    /// Records an HKCU Run registry value's name, original registry kind and data, then
    /// removes the live value — so restoring is just recreating it from the record.
    /// </summary>
    private DisabledStartupRecord DisableRegistryEntry(StartupItemInfo item, DateTimeOffset now)
    {
        // Opens the possibly overridden HKCU path for writing; a missing key throws here, before
        // any record is written.
        using var key = Registry.CurrentUser.OpenSubKey(_hkcuRunPath, writable: true)
            ?? throw new InvalidOperationException("The current user's Run key could not be opened for writing.");

        // Reads kind and data under the same name the listing used, so the record can recreate the
        // value as it was.
        var kind = key.GetValueKind(item.Name);
        // DoNotExpandEnvironmentNames keeps %VAR% placeholders in ExpandString data unexpanded, so
        // the restored value still expands at logon instead of holding an already expanded path.
        var data = key.GetValue(item.Name, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
        // String kinds are stored as they are; every other kind is stored as its ToString text.
        var serializedData = SerializeValueData(kind, data);

        var record = new DisabledStartupRecord
        {
            Id = item.Id,
            Name = item.Name,
            Source = item.Source,
            OriginalClassification = item.Classification,
            RegistryValueName = item.Name,
            RegistryValueKind = kind.ToString(),
            RegistryValueData = serializedData,
            DisabledAt = now,
        };

        // The record is written before the value goes, so a failed write leaves the entry in place.
        WriteDisabledRecord(record);
        // Delete the live value outright rather than leaving a "name$mpdDisabled" stub behind
        // in the registry — the record above keeps the exact original name/kind/data/path, so
        // nothing of user data is lost, and the startup area no longer exposes a
        // never-launching entry. Restore recreates the live value from the record.
        key.DeleteValue(item.Name, throwOnMissingValue: false);

        return record;
    }

    /// <summary>Moves a startup-folder file (or shortcut) into the per-user backup folder.</summary>
    private DisabledStartupRecord DisableFolderEntry(StartupItemInfo item, DateTimeOffset now)
    {
        // For folder items Command holds the full file path set at listing time, so it is not null
        // for this source.
        var originalPath = item.Command!;
        // The file may have been removed between listing and now; the throw is caught by
        // DisableAsync and reported as a failure before any record exists.
        if (!File.Exists(originalPath))
        {
            throw new FileNotFoundException("The startup shortcut file no longer exists.", originalPath);
        }

        // Each item gets its own subfolder named by its hashed id, so backups of different items
        // never share a folder.
        var perEntryDir = Path.Combine(_backupRoot, HashId(item.Id));
        Directory.CreateDirectory(perEntryDir);
        var backupPath = Path.Combine(perEntryDir, Path.GetFileName(originalPath));

        var record = new DisabledStartupRecord
        {
            Id = item.Id,
            Name = item.Name,
            Source = item.Source,
            OriginalClassification = item.Classification,
            OriginalFolderPath = originalPath,
            BackupFilePath = backupPath,
            DisabledAt = now,
        };
        // The record is written before the file moves, so a failed write leaves the entry in place.
        WriteDisabledRecord(record);
        // overwrite: true replaces a stale copy left in the subfolder by an earlier disable of the
        // same item.
        File.Move(originalPath, backupPath, overwrite: true);
        return record;
    }

    // ------------------------------------------------------------------ restore
    public Task<OptimizationResult> RestoreAsync(string itemId, CancellationToken cancellationToken = default)
        => Task.FromResult(RestoreCore(itemId));

    private OptimizationResult RestoreCore(string itemId)
    {
        // One timestamp serves the history entry, the sync call and the result.
        var now = DateTimeOffset.Now;
        // The record file is found by hashing the id; an unreadable or corrupt record is treated
        // the same as a missing one.
        var record = ReadDisabledRecord(itemId);
        if (record is null)
        {
            return Failed(itemId, now, "No disabled record was found for this startup item — it may have already been restored.");
        }

        try
        {
            bool verification;
            if (record.Source == StartupEntrySource.RegistryRunKey)
            {
                using var key = Registry.CurrentUser.OpenSubKey(_hkcuRunPath, writable: true)
                    ?? throw new InvalidOperationException("The current user's Run key could not be opened for writing.");

                // The record's kind name is parsed back into the enum, and the data comes back as
                // the stored string.
                var (kind, data) = DeserializeValueData(record.RegistryValueKind!, record.RegistryValueData!);

                // Recreate the live value from the record — mirrors how DisableRegistryEntry
                // deletes the live value rather than renaming it, so disabling leaves no dead
                // "$mpdDisabled" value in the startup registry.
                key.SetValue(record.RegistryValueName!, data, kind);

                // Reads back without expansion, matching how the data was captured, and compares
                // it with the data just written.
                verification = Equals(key.GetValue(record.RegistryValueName!, null, RegistryValueOptions.DoNotExpandEnvironmentNames), data);
            }
            else if (record.Source == StartupEntrySource.UserStartupFolder)
            {
                // Both paths must be in the record and the backup file must still exist; otherwise
                // the throw below is reported as a restore failure and the record is kept.
                if (record.BackupFilePath is null || record.OriginalFolderPath is null
                    || !File.Exists(record.BackupFilePath))
                {
                    throw new FileNotFoundException(
                        "The backed-up startup shortcut file could not be found.", record.BackupFilePath);
                }

                // Recreates the Startup folder if it has since been removed, so the move has a
                // target directory.
                Directory.CreateDirectory(Path.GetDirectoryName(record.OriginalFolderPath)!);
                // overwrite: true lets the backup replace a file that has reappeared at the
                // original path.
                File.Move(record.BackupFilePath, record.OriginalFolderPath, overwrite: true);
                verification = File.Exists(record.OriginalFolderPath);
            }
            else
            {
                // Returns before the record is deleted, so the record stays on disk.
                return Failed(itemId, now, "This startup item's source is not supported for restoring.");
            }

            // The record is deleted only after the entry is back. A failed delete is only logged,
            // and the leftover record is then hidden from listing by the matching live id.
            DeleteDisabledRecord(itemId);

            // History marks the action RolledBack regardless of verification, while the result
            // below uses RollbackFailed when verification fails.
            _historyStore.Append(new OptimizationHistoryEntry
            {
                Timestamp = now,
                ActionId = itemId,
                Title = "Startup item restored: " + record.Name,
                BeforeState = "Disabled",
                AfterState = "Enabled",
                Status = OptimizationResultStatus.RolledBack,
                RollbackAvailable = false,
            });
            _ = _syncService.SyncOptimizationHistoryAsync(
                "Startup item restored: " + record.Name, now, "Disabled", "Enabled",
                verification ? "Verified" : "Not verified", false);

            return new OptimizationResult
            {
                ActionId = itemId,
                Status = verification ? OptimizationResultStatus.RolledBack : OptimizationResultStatus.RollbackFailed,
                BeforeState = "Disabled",
                AfterState = "Enabled",
                Verification = verification ? OptimizationVerificationStatus.Verified : OptimizationVerificationStatus.NotVerified,
                Changed = true,
                RollbackAvailable = false,
                Timestamp = now,
            };
        }
        catch (Exception ex)
        {
            // An exception thrown before DeleteDisabledRecord leaves the record in place, so the
            // item still lists as Disabled and restore can be tried again.
            _logger.Error(ex, "Failed to restore a startup item.", ("itemId", itemId));
            return Failed(itemId, now, "Windows denied access or the original startup entry could not be restored.");
        }
    }

    /// <summary>
    /// Builds a Failed <see cref="OptimizationResult"/> carrying an explicit <paramref name="error"/> string.
    /// Every Failed path in this agent deliberately sets Error — both this agent's catch blocks and its
    /// business-logic rejections (not found / not eligible / unsupported source / restore found nothing)
    /// carry their own specific user-facing message.
    /// </summary>
    private static OptimizationResult Failed(string itemId, DateTimeOffset now, string error) => new()
    {
        ActionId = itemId,
        Status = OptimizationResultStatus.Failed,
        Verification = OptimizationVerificationStatus.Failed,
        Changed = false,
        RollbackAvailable = false,
        Error = error,
        Timestamp = now,
    };

    // ------------------------------------------------------------------ verification helpers
    private bool VerifyDisabled(StartupItemInfo item)
    {
        // Registry items count as disabled when the value is gone or the key cannot be opened;
        // folder items count as disabled when the original file no longer exists. Any error counts
        // as not verified instead of failing the disable.
        try
        {
            if (item.Source == StartupEntrySource.RegistryRunKey)
            {
                using var key = Registry.CurrentUser.OpenSubKey(_hkcuRunPath, writable: false);
                return key?.GetValue(item.Name) is null;
            }

            // For folder items Command is the original file path captured at listing time.
            return (item.Command is not null) && !File.Exists(item.Command);
        }
        catch (Exception ex)
        {
            _logger.Warning("Could not verify a startup item's disabled state.",
                ("itemId", item.Id), ("error", ex.Message));
            return false;
        }
    }

    // ------------------------------------------------------------------ backup record store
    private void WriteDisabledRecord(DisabledStartupRecord record)
    {
        // Creates the root on first use. There is one file per id, so writing again for the same
        // id replaces the earlier record.
        Directory.CreateDirectory(_backupRoot);
        // HashId takes the first 24 uppercase hex characters of the SHA-256 of the UTF-8 id, so
        // any id, even one holding path separators, becomes a valid file name.
        var filePath = Path.Combine(_backupRoot, HashId(record.Id) + ".json");
        // Indented output keeps the record readable on disk; both readers below use default
        // deserializer settings, which match the default property names written here.
        var json = JsonSerializer.Serialize(record, new JsonSerializerOptions { WriteIndented = true });
        File.WriteAllText(filePath, json);
    }

    private DisabledStartupRecord? ReadDisabledRecord(string itemId)
    {
        // Must build the same path as WriteDisabledRecord: the hashed id plus .json under the
        // backup root.
        var filePath = Path.Combine(_backupRoot, HashId(itemId) + ".json");
        if (!File.Exists(filePath))
        {
            return null;
        }

        try
        {
            return JsonSerializer.Deserialize<DisabledStartupRecord>(File.ReadAllText(filePath));
        }
        catch (Exception ex)
        {
            _logger.Warning("Could not read a disabled-startup-item backup record.",
                ("itemId", itemId), ("error", ex.Message));
            return null;
        }
    }

    /// <summary>
    /// Deletion failures are only logged, so they cannot turn a completed restore into an error.
    /// </summary>
    private void DeleteDisabledRecord(string itemId)
    {
        var filePath = Path.Combine(_backupRoot, HashId(itemId) + ".json");
        try
        {
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }
        catch (Exception ex)
        {
            _logger.Warning("Could not delete a disabled-startup-item backup record after restore.",
                ("itemId", itemId), ("error", ex.Message));
        }
    }

    /// <summary>
    /// Reads every .json file directly in the backup root; the per-entry subfolders holding moved
    /// files are not searched. Unreadable files are logged and skipped, so one bad record does not
    /// hide the rest.
    /// </summary>
    private IEnumerable<DisabledStartupRecord> EnumerateDisabledRecords()
    {
        if (!Directory.Exists(_backupRoot))
        {
            yield break;
        }

        foreach (var file in Directory.EnumerateFiles(_backupRoot, "*.json"))
        {
            // The parse result is held in a variable and yielded after the try, since yield return
            // is not allowed inside a try block that has a catch clause.
            DisabledStartupRecord? record = null;
            try
            {
                record = JsonSerializer.Deserialize<DisabledStartupRecord>(File.ReadAllText(file));
            }
            catch (Exception ex)
            {
                _logger.Warning("Could not read a disabled-startup-item backup record during enumeration.",
                    ("file", file), ("error", ex.Message));
            }

            if (record is not null)
            {
                yield return record;
            }
        }
    }

    /// <summary>
    /// Builds the listing entry for a record whose live entry is gone: Disabled, not disableable,
    /// with no publisher or executable path. Command holds the original file path for folder items
    /// and is null for registry items.
    /// </summary>
    private static StartupItemInfo ToDisabledInfo(DisabledStartupRecord record) => new()
    {
        Id = record.Id,
        Name = record.Name,
        PublisherOrCompany = null,
        Command = record.OriginalFolderPath,
        ResolvedExecutablePath = null,
        Source = record.Source,
        Classification = record.OriginalClassification,
        State = StartupItemState.Disabled,
        CanDisable = false,
    };

    // ------------------------------------------------------------------ classification / path helpers
    /// <summary>
    /// OS-owned items (System32 / SysWOW64) → <see cref="StartupItemClassification.Essential"/>;
    /// Microsoft-published items → <see cref="StartupItemClassification.Recommended"/>;
    /// anything else with a known publisher → <see cref="StartupItemClassification.Optional"/>;
    /// missing files or unknown publishers → <see cref="StartupItemClassification.Unknown"/>.
    /// </summary>
    private static StartupItemClassification Classify(string? resolvedPath)
    {
        // A missing or unresolvable executable is Unknown and therefore never disableable.
        if (resolvedPath is null || !File.Exists(resolvedPath))
        {
            return StartupItemClassification.Unknown;
        }

        try
        {
            // Example: with Windows at C:\Windows, C:\Windows\System32\svc.exe starts with
            // C:\Windows\System32, case-insensitively, and is classified Essential.
            var windowsDir = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            if (resolvedPath.StartsWith(Path.Combine(windowsDir, "System32"), StringComparison.OrdinalIgnoreCase)
                || resolvedPath.StartsWith(Path.Combine(windowsDir, "SysWOW64"), StringComparison.OrdinalIgnoreCase))
            {
                return StartupItemClassification.Essential;
            }
        }
        catch
        {
            // Folder lookup failed; fall through to the vendor check below.
        }

        // No readable company name means Unknown, which also blocks disabling.
        var company = TryReadCompany(resolvedPath);
        if (string.IsNullOrWhiteSpace(company))
        {
            return StartupItemClassification.Unknown;
        }

        // Any company name containing Microsoft, in any letter case, is Recommended; every other
        // named publisher is Optional, the only class that can be disabled.
        return company.Contains("Microsoft", StringComparison.OrdinalIgnoreCase)
            ? StartupItemClassification.Recommended
            : StartupItemClassification.Optional;
    }

    private static string? TryReadCompany(string? path)
    {
        // Returns null for a missing file, a blank company name or any error reading version info,
        // so callers only ever see a non-blank name or null.
        if (path is null || !File.Exists(path))
        {
            return null;
        }

        try
        {
            var info = System.Diagnostics.FileVersionInfo.GetVersionInfo(path);
            return string.IsNullOrWhiteSpace(info.CompanyName) ? null : info.CompanyName;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Splits a raw Run-key command line/path into (executablePath, arguments). Handles a
    /// quoted path (<c>"C:\path\app.exe" /arg</c>); otherwise tries successively longer
    /// space-separated prefixes until one names a real file.
    /// </summary>
    private static (string? ExecutablePath, string Arguments) ResolveCommand(string? command)
    {
        if (string.IsNullOrWhiteSpace(command))
        {
            return (null, string.Empty);
        }

        command = command.Trim();

        // Quoted form: the text up to the next quote is the path and whatever follows is the
        // arguments. Example: "C:\Apps\x.exe" /min gives the path C:\Apps\x.exe and the arguments
        // /min; the path is not checked for existence.
        if (command[0] == '"')
        {
            var closing = command.IndexOf('"', 1);
            // An opening quote with no closing one falls through to the space-split search, with
            // the quote kept in the first part.
            if (closing > 0)
            {
                var path = command.Substring(1, closing - 1);
                var args = command[(closing + 1)..].Trim();
                return (path, args);
            }
        }

        // Unquoted form tries prefixes of one word, then two, and so on. Example: C:\Program
        // Files\App\app.exe -s is checked as C:\Program, then C:\Program Files\App\app.exe, which
        // exists, leaving -s as the arguments.
        var parts = command.Split(' ');
        for (var i = 1; i <= parts.Length; i++)
        {
            var candidate = string.Join(' ', parts[..i]);
            if (File.Exists(candidate))
            {
                return (candidate, string.Join(' ', parts[i..]));
            }
        }

        // When no prefix names an existing file, for example a bare program name, the path is null
        // and the whole command is kept as arguments.
        return (null, command);
    }

    /// <summary>
    /// Reads a .lnk's target path via late-bound COM (<c>WScript.Shell</c>) — avoids a
    /// hand-rolled COM interop binding for a narrow need.
    /// </summary>
    private static string? TryResolveShortcutTarget(string lnkPath)
    {
        // Every failure, whether the ProgID is not registered, the instance is not created or a
        // COM or binding error occurs, returns null, and the caller then classifies the item as
        // Unknown.
        try
        {
            var shellType = Type.GetTypeFromProgID("WScript.Shell");
            if (shellType is null)
            {
                return null;
            }

            var shell = Activator.CreateInstance(shellType);
            if (shell is null)
            {
                return null;
            }

            // dynamic defers member lookup to run time through COM; CreateShortcut on an existing
            // .lnk loads it, and nothing is saved because Save is never called.
            dynamic link = ((dynamic)shell).CreateShortcut(lnkPath);
            string? target = link.TargetPath;
            return string.IsNullOrWhiteSpace(target) ? null : target;
        }
        catch
        {
            return null;
        }
    }

    // ------------------------------------------------------------------ id / value helpers
    private static string BuildId(StartupEntrySource source, string name) => $"{source}|{name}";

    /// <summary>Filesystem-safe id form for per-entry backup filenames.</summary>
    private static string HashId(string id)
        => Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(id)))[..24];

    /// <summary>
    /// Only the data text is kept, and the kind is stored separately as its enum name. String and
    /// ExpandString data is kept unchanged; all other kinds store their ToString output.
    /// </summary>
    private static string? SerializeValueData(RegistryValueKind kind, object? data) =>
        kind switch
        {
            RegistryValueKind.String or RegistryValueKind.ExpandString => data as string,
            RegistryValueKind.DWord or RegistryValueKind.QWord => data?.ToString(),
            _ => data?.ToString(),
        };

    /// <summary>
    /// Parses the kind by enum name and throws for an unrecognized name, which RestoreCore catches
    /// as a restore failure; the data is returned as the stored string for every kind.
    /// </summary>
    private static (RegistryValueKind Kind, object Data) DeserializeValueData(string kindText, string data)
    {
        var kind = Enum.Parse<RegistryValueKind>(kindText);
        return (kind, data);
    }

    // ------------------------------------------------------------------ record
    private sealed record DisabledStartupRecord
    {
        /// <summary>
        /// Same id as the listing item; its hash names the record file and, for folder items, the
        /// backup subfolder.
        /// </summary>
        public required string Id { get; init; }
        public required string Name { get; init; }
        public required StartupEntrySource Source { get; init; }
        /// <summary>
        /// Carried back into the listing so a disabled item keeps the classification it had when it
        /// was disabled.
        /// </summary>
        public required StartupItemClassification OriginalClassification { get; init; }
        /// <summary>
        /// The three registry fields are filled only for HKCU Run items.
        /// </summary>
        public string? RegistryValueName { get; init; }
        public string? RegistryValueKind { get; init; }
        public string? RegistryValueData { get; init; }
        /// <summary>
        /// These two paths are filled only for Startup folder items: where the file lived and where
        /// it was moved to.
        /// </summary>
        public string? OriginalFolderPath { get; init; }
        public string? BackupFilePath { get; init; }
        /// <summary>
        /// Written into the record, but no code here reads it back.
        /// </summary>
        public required DateTimeOffset DisabledAt { get; init; }
    }
}
