/*
 * Tests the customer name and Indian mobile checks. Each Try method returns success and sets a
 * normalized value and an error message through out parameters.
 */
using CalleRio.Core.Validation;

namespace CalleRio.Tests.Core;

public class CustomerInputValidationTests
{
    [Fact]
    public void Name_is_trimmed_and_must_hold_one_to_100_characters()
    {
        // Spaces are trimmed before the length check, so 100 characters with padding on each side
        // pass.
        Assert.True(CustomerInputValidation.TryValidateName("  Asha Rao ", out var name, out var error));
        Assert.Equal("Asha Rao", name);
        Assert.Null(error);
        Assert.True(CustomerInputValidation.TryValidateName(" " + new string('a', 100) + " ", out name, out _));
        Assert.Equal(100, name.Length);

        // A 101-character name fails and leaves the name empty. A blank name gets the "please
        // enter" message, and null fails too.
        Assert.False(CustomerInputValidation.TryValidateName(new string('a', 101), out name, out error));
        Assert.Equal(("", "Name must be 100 characters or fewer."), (name, error));
        Assert.False(CustomerInputValidation.TryValidateName("   ", out _, out error));
        Assert.Equal("Please enter your name.", error);
        Assert.False(CustomerInputValidation.TryValidateName(null, out _, out _));
    }

    [Fact]
    public void Mobile_drops_a_91_or_0_prefix_and_must_be_ten_digits_starting_6_to_9()
    {
        // Separators are dropped, and a +91, 91 or 0 prefix is stripped. "9198765432" is already
        // ten digits starting with 9, so it is kept whole.
        foreach (var (raw, expected) in new[]
        {
            ("9876543210", "9876543210"),
            ("+91 98765-43210", "9876543210"),
            ("098765 43210", "9876543210"),
            ("91 6000012345", "6000012345"),
            ("9198765432", "9198765432"),
        })
        {
            Assert.True(CustomerInputValidation.TryNormalizeIndianMobile(raw, out var mobile, out var error), raw);
            Assert.Equal(expected, mobile);
            Assert.Null(error);
        }

        // These fail for a leading 5, nine remaining digits, or the 0091 double prefix, and each
        // one sets the mobile to empty with the same message.
        foreach (var raw in new[] { "5876543210", "+91 58765 43210", "987654321", "91987654321", "0987654321", "0091 98765 43210" })
        {
            Assert.False(CustomerInputValidation.TryNormalizeIndianMobile(raw, out var mobile, out var error), raw);
            Assert.Equal(("", "Please enter a valid 10-digit mobile number."), (mobile, error));
        }

        // Input with no digits at all gets the blank-number message instead.
        Assert.False(CustomerInputValidation.TryNormalizeIndianMobile(" - ", out _, out var blank));
        Assert.Equal("Please enter your mobile number.", blank);
    }
}
