namespace CalleRio.Core.Models;

/// <summary>
/// One enumerated Windows startup entry, with its source, classification,
/// state and whether it can be disabled.
/// </summary>
public sealed class StartupItemInfo
{
    /// <summary>
    /// Stable identifier for the startup entry.
    /// </summary>
    public required string Id { get; init; }
    public required string Name { get; init; }
    public string? PublisherOrCompany { get; init; }
    public string? Command { get; init; }
    public string? ResolvedExecutablePath { get; init; }
    public required StartupEntrySource Source { get; init; }
    public required StartupItemClassification Classification { get; init; }
    public required StartupItemState State { get; init; }
    /// <summary>
    /// Required, so every entry states whether disabling it is offered.
    /// </summary>
    public required bool CanDisable { get; init; }
}
