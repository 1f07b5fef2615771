using Lanlavik.PV.Core.Mobility;
using Xunit;

namespace Lanlavik.PV.Core.Server.Tests;

/// <summary>
/// Mobile sync data in an older PC format is brought up to the current one, step by step down the chain.
/// </summary>
public class PCFormatConverterTests
{
    [Theory]
    [InlineData("3.10.0", true, "data")]
    [InlineData("4.00.0", true, "data")]
    [InlineData("5.10.0", false, "data")]
    [InlineData("6.0.0", false, null)]
    public void TryConvert_converts_older_data_keeps_current_data_and_refuses_newer_data(string version, bool converted, string expected)
    {
        var result = new PCFormatConverter510().TryConvert(version, "data", null, out var isConverted);

        Assert.True(result.IsSuccess);
        Assert.Equal(converted, isConverted);
        Assert.Equal(expected, result.Value);
    }
}
