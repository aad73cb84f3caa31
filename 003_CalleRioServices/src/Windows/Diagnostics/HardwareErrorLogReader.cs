/*
 * Counts WHEA-Logger hardware-error events in the Windows System event log over the last 30 days.
 * The count is capped at 50. It returns null when the log cannot be queried, and that failure is
 * logged.
 */
using System.Diagnostics.Eventing.Reader;
using CalleRio.Core.Abstractions;

namespace CalleRio.Services.Windows.Diagnostics;

/// <summary>
/// Light reader for WHEA hardware-error events. Not a bluescreen replacement.
/// </summary>
public sealed class HardwareErrorLogReader
{
    private const int LookbackDays = 30;
    private const int MaxEventsToCount = 50;

    private readonly IAppLogger _logger;

    public HardwareErrorLogReader(IAppLogger logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Counts recent WHEA-Logger events when readable; null when unavailable.
    /// </summary>
    public int? TryGetRecentWheaEventCount()
    {
        try
        {
            // The result is 30 × 24 × 3,600,000 = 2,592,000,000 ms, which is above int.MaxValue,
            // so the 24L and 3600000L literals keep the arithmetic in long.
            const long lookbackMilliseconds = LookbackDays * 24L * 3600000L;
            var queryText =
                $"*[System[Provider[@Name='Microsoft-Windows-WHEA-Logger'] and TimeCreated[timediff(@SystemTime) <= {lookbackMilliseconds}]]]";

            var query = new EventLogQuery("System", PathType.LogName, queryText);
            using var reader = new EventLogReader(query);

            var count = 0;
            while (true)
            {
                // A null record marks the end of the matching events; each record is disposed
                // before the next read.
                using var record = reader.ReadEvent();
                if (record is null)
                {
                    break;
                }

                count++;
                // Counting stops at 50, so a result of 50 means "50 or more".
                if (count >= MaxEventsToCount)
                {
                    break;
                }
            }

            return count;
        }
        catch (Exception ex)
        {
            _logger.Warning("Could not read WHEA-Logger hardware error events.", ("error", ex.Message));
            // Null lets callers tell an unreadable log apart from zero events.
            return null;
        }
    }
}
