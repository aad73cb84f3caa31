namespace CalleRio.App.Messages;

/// <summary>
/// Asks the shell to show the navigation item whose key is <paramref name="TargetKey"/>.
/// </summary>
public sealed record NavigateRequestMessage(string TargetKey);
