using UserVerify;

namespace PhotolabQC.Tests;

/// <summary>
/// The local licence-key check refuses what is not a valid key; no valid key is made here.
/// </summary>
public class VerifyCodeTests
{
    [Theory]
    [InlineData("ABC-2345-6789-ABCD")]      // 15 characters once separators go
    [InlineData("ABC 23456789ABCDEFG")]     // 17 characters, the check part does not fit
    [InlineData("AB2C-23456789ABCDEF")]     // 18 characters, the check part does not fit
    public void VerifyUserRefusesTheKey(string key)
    {
        Assert.False(VerifyCode.VerifyUser(key, out _, out _));
    }

    [Fact]
    public void AnEmptyKeyIsRefusedWithNoExpiryAndNoLabs()
    {
        Assert.False(VerifyCode.VerifyUser("", out var expiry, out var count));
        Assert.Equal((DateOnly.MaxValue, (byte)0), (expiry, count));
    }
}
