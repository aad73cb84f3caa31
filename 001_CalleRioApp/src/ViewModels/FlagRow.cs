namespace CalleRio.App.ViewModels;

/// <summary>One feature flag: its key and whether it is enabled.</summary>
public sealed record FlagRow(string Key, bool Enabled);
