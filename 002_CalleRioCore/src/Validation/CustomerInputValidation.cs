namespace CalleRio.Core.Validation;

/// <summary>
/// Validation helpers for customer-entered names and Indian mobile numbers.
/// </summary>
public static class CustomerInputValidation
{
    /// <summary>Maximum accepted length for a customer name.</summary>
    public const int MaxNameLength = 100;

    /// <summary>
    /// Validates a customer name. Whitespace is trimmed; empty or overlong
    /// names are rejected.
    /// </summary>
    /// <param name="rawName">The raw name value from the request body.</param>
    /// <param name="normalizedName">The trimmed name, when validation passes.</param>
    /// <param name="error">A customer-friendly error message, when validation fails.</param>
    public static bool TryValidateName(string? rawName, out string normalizedName, out string? error)
    {
        // A null name is treated like an empty one, and trimming happens before the length limit,
        // so padding never counts toward the 100 characters.
        var trimmed = (rawName ?? string.Empty).Trim();
        if (trimmed.Length == 0)
        {
            normalizedName = string.Empty;
            error = "Please enter your name.";
            return false;
        }
        // Length is counted in UTF-16 code units, so names with characters outside the basic plane
        // reach the limit sooner.
        if (trimmed.Length > MaxNameLength)
        {
            normalizedName = string.Empty;
            error = $"Name must be {MaxNameLength} characters or fewer.";
            return false;
        }
        normalizedName = trimmed;
        error = null;
        return true;
    }

    /// <summary>
    /// Normalizes an Indian mobile number to its 10-digit form. Accepts the
    /// 10-digit number itself, or the same number prefixed with the country
    /// code 91 or a national trunk 0 (common on forms). Other digit groupings
    /// are rejected. The 10-digit form must start with 6-9.
    /// </summary>
    /// <param name="rawMobile">The raw mobile value from the request body.</param>
    /// <param name="normalizedMobile">The 10-digit number, when validation passes.</param>
    /// <param name="error">A customer-friendly error message, when validation fails.</param>
    public static bool TryNormalizeIndianMobile(string? rawMobile, out string normalizedMobile, out string? error)
    {
        // Spaces, dashes, plus signs and brackets are all discarded, so "+91 98765-43210" reduces
        // to "919876543210" before the prefix rules run.
        var digits = new string((rawMobile ?? string.Empty).Where(char.IsDigit).ToArray());
        if (digits.Length == 0)
        {
            normalizedMobile = string.Empty;
            error = "Please enter your mobile number.";
            return false;
        }
        // Only exactly 12 digits starting 91 lose the country code, so an 11-digit value starting
        // 91 is left alone and later fails the length check.
        if (digits.Length == 12 && digits.StartsWith("91", StringComparison.Ordinal))
        {
            digits = digits[2..];
        }
        else if (digits.Length == 11 && digits.StartsWith("0", StringComparison.Ordinal))
        {
            digits = digits[1..];
        }
        // This check runs after prefix stripping, so the leading digit tested is that of the
        // national number, not of 91 or 0.
        if (digits.Length != 10 || digits[0] < '6' || digits[0] > '9')
        {
            normalizedMobile = string.Empty;
            error = "Please enter a valid 10-digit mobile number.";
            return false;
        }
        normalizedMobile = digits;
        error = null;
        return true;
    }
}
