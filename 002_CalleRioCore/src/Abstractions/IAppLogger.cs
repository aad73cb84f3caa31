namespace CalleRio.Core.Abstractions;

/// <summary>
/// Structured application log; each entry carries optional key/value context.
/// </summary>
public interface IAppLogger
{
    void Info(string message, params (string Key, object? Value)[] context);

    void Warning(string message, params (string Key, object? Value)[] context);

    void Error(Exception exception, string message, params (string Key, object? Value)[] context);
}
