using System;
using System.Linq;
using System.Text;
using CalleRio.Core.Models;

namespace CalleRio.Core.Rules;

/// <summary>
/// Resolves a driver publisher (its INF "Mfg" value) to the manufacturer's well-known,
/// *generic public* official support entry point — a static registry of plain public
/// support-portal URLs for major, well-known brands (Microsoft, Intel, AMD, NVIDIA,
/// Dell, HP, Lenovo, ASUS, ASRock, Acer, MSI, Gigabyte, Realtek, Qualcomm, Broadcom).
/// Deliberately *not* a per-driver-update feed or version lookup — no live source, no
/// product/model-specific URL: a single generic support landing page per brand is
/// something that remains reachable today without needing to know a specific product
/// ID, and falling back to such a page is never a fabricated update claim.
///
/// Matching is deliberately conservative/offline — names only ever come from the INF's
/// own publisher string, compared (case-insensitively, as a whole-word/substring match)
/// against well-known aliases — no `HttpClient`, no DNS, no live verification at all.
/// </summary>
public static class OfficialSourceRegistry
{
    // ORDER MATTERS: the first matching entry wins. "MICROSOFT" is listed first because
    // Microsoft's own INFs also publish a lot of Windows built-in drivers, and those
    // are far more accurately attributed to Microsoft's support page than to an
    // unrelated chipset/GPU brand. Otherwise neutral.
    private static readonly (string[] Aliases, string Manufacturer, string Url)[] Entries =
    {
        (new[] { "MICROSOFT" }, "Microsoft", "https://support.microsoft.com/"),
        (new[] { "INTEL" }, "Intel", "https://www.intel.com/content/www/us/en/support.html"),
        (new[] { "AMD", "ADVANCED MICRO DEVICES" }, "AMD", "https://www.amd.com/en/support"),
        (new[] { "NVIDIA" }, "NVIDIA", "https://www.nvidia.com/Download/index.aspx"),
        (new[] { "DELL" }, "Dell", "https://www.dell.com/support/home/"),
        (new[] { "HEWLETT PACKARD", "HP" }, "HP", "https://support.hp.com/"),
        (new[] { "LENOVO" }, "Lenovo", "https://pcsupport.lenovo.com/"),
        (new[] { "ASUSTEK", "ASUS" }, "ASUS", "https://www.asus.com/support/"),
        (new[] { "ASROCK" }, "ASRock", "https://www.asrock.com/support/index.asp"),
        (new[] { "ACER" }, "Acer", "https://www.acer.com/support"),
        (new[] { "MICRO STAR", "MSI" }, "MSI", "https://www.msi.com/support"),
        (new[] { "GIGA BYTE", "GIGABYTE" }, "Gigabyte", "https://www.gigabyte.com/Support"),
        (new[] { "REALTEK" }, "Realtek", "https://www.realtek.com/en/downloads"),
        (new[] { "QUALCOMM" }, "Qualcomm", "https://www.qualcomm.com/support"),
        (new[] { "BROADCOM" }, "Broadcom", "https://www.broadcom.com/support"),
    };

    /// <returns>The matching official source, or <c>null</c> when no registry entry
    /// matches — never a guessed/fabricated URL.</returns>
    public static OfficialSource? TryResolve(string? manufacturer)
    {
        if (string.IsNullOrWhiteSpace(manufacturer))
        {
            return null;
        }

        // Normalize to uppercase with every non-alphanumeric character (spaces,
        // punctuation) collapsed to a single delimiter, and pad with a leading/trailing
        // space so *every* alias is matched as a *whole word* — e.g. "AMD" can never
        // false-positive on a longer word merely containing those letters (the space
        // delimiters bound the match exactly). Deliberately strict: no bare
        // punctuation-only alias means a value like "..." can never match anything.
        var normalized = Normalize(manufacturer);

        // Entries are walked in declared order and the first hit returns. Inserting a new entry
        // ahead of an existing one can change the result for publisher strings that match both.
        foreach (var (aliases, manufacturerName, url) in Entries)
        {
            // Aliases are normalized the same way as the input, so a multi-word alias such as
            // "ADVANCED MICRO DEVICES" becomes " ADVANCED MICRO DEVICES " and only matches as a
            // whole sequence of words.
            if (aliases.Any(alias => normalized.Contains(Normalize(alias), StringComparison.Ordinal)))
            {
                // Every URL in Entries is an absolute literal, so this Uri constructor is only
                // ever fed fixed registry text, never input.
                return new OfficialSource
                {
                    Manufacturer = manufacturerName,
                    SupportUrl = new Uri(url),
                };
            }
        }

        // No match means no source at all, and callers record that as metadata-only.
        return null;
    }

    /// <summary>
    /// Worked example: "Giga-Byte Technology, Inc." becomes " GIGA BYTE TECHNOLOGY INC ". Starting
    /// with lastWasDelimiter = true stops a doubled leading space when the input begins with
    /// punctuation.
    /// </summary>
    private static string Normalize(string value)
    {
        var sb = new StringBuilder(" ");
        bool lastWasDelimiter = true;
        var upper = value.ToUpperInvariant();

        foreach (var ch in upper)
        {
            if (char.IsLetterOrDigit(ch))
            {
                sb.Append(ch);
                lastWasDelimiter = false;
            }
            else if (!lastWasDelimiter)
            {
                sb.Append(' ');
                lastWasDelimiter = true;
            }
        }

        // Input that has no letters or digits yields just " ", which is why this check compares
        // against the last character instead of appending blindly. The guaranteed trailing space
        // is what bounds the last word.
        if (sb[sb.Length - 1] != ' ')
        {
            sb.Append(' ');
        }

        return sb.ToString();
    }
}
