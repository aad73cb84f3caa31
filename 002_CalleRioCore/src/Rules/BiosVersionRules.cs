/*
 * Turns raw BIOS version strings into an upper-cased letter prefix plus a list of integer
 * segments, then compares two such results segment by segment. Both strings must go through
 * Normalize before Compare, and any input that normalizes without segments makes Compare return
 * Unknown.
 */
using System.Globalization;
using CalleRio.Core.Models;

namespace CalleRio.Core.Rules;

/// <summary>
/// Deterministic, case-insensitive BIOS version normalization and comparison.
/// Versions with differing letter prefixes or non-numeric segments compare as
/// Unknown; letter suffixes are never compared.
/// </summary>
public static class BiosVersionRules
{
    public static NormalizedBiosVersion Normalize(string raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
        {
            return new NormalizedBiosVersion { Raw = raw ?? string.Empty, Prefix = null, NumericSegments = null };
        }

        var trimmed = raw.Trim();

        var prefixLength = 0;
        while (prefixLength < trimmed.Length && char.IsLetter(trimmed[prefixLength])) prefixLength++;
        string? prefix = prefixLength > 0 ? trimmed[..prefixLength].ToUpperInvariant() : null;

        var remainder = trimmed[prefixLength..];
        // A single dot after the prefix is dropped, so "A.12" and "A12" normalize to the same
        // prefix and segments.
        if (remainder.StartsWith('.')) remainder = remainder[1..];

        if (remainder.Length == 0)
        {
            return new NormalizedBiosVersion { Raw = raw, Prefix = prefix, NumericSegments = null };
        }

        var segments = new List<int>();
        foreach (var seg in remainder.Split('.'))
        {
            // NumberStyles.None rejects signs, spaces and letters, so "1.2b", the empty segment in
            // "1..2" or a value too large for int leaves the segments null.
            if (!int.TryParse(seg, NumberStyles.None, CultureInfo.InvariantCulture, out var value))
            {
                return new NormalizedBiosVersion { Raw = raw, Prefix = prefix, NumericSegments = null };
            }
            segments.Add(value);
        }

        return new NormalizedBiosVersion { Raw = raw, Prefix = prefix, NumericSegments = segments };
    }

    public static BiosVersionComparisonResult Compare(NormalizedBiosVersion a, NormalizedBiosVersion b)
    {
        if (a.NumericSegments is null || b.NumericSegments is null) return BiosVersionComparisonResult.Unknown;

        // A missing prefix counts as empty, so two versions without letters can still be compared.
        var prefixA = a.Prefix ?? string.Empty;
        var prefixB = b.Prefix ?? string.Empty;
        if (!string.Equals(prefixA, prefixB, StringComparison.OrdinalIgnoreCase))
        {
            return BiosVersionComparisonResult.Unknown;
        }

        // Missing trailing segments count as zero, so 1.2 versus 1.2.0 is Equal and 1.2 versus
        // 1.2.1 is FirstIsOlder.
        var segCount = Math.Max(a.NumericSegments.Count, b.NumericSegments.Count);
        for (var i = 0; i < segCount; i++)
        {
            var segA = i < a.NumericSegments.Count ? a.NumericSegments[i] : 0;
            var segB = i < b.NumericSegments.Count ? b.NumericSegments[i] : 0;
            if (segA == segB) continue;
            return segA > segB ? BiosVersionComparisonResult.FirstIsNewer : BiosVersionComparisonResult.FirstIsOlder;
        }

        return BiosVersionComparisonResult.Equal;
    }
}
