using System.Text;
using Lanlavik.PV.Common.SIEX;
using Xunit;

namespace Lanlavik.PV.Common.Server.Tests;

// The JSON sent to the SIEX services goes without the UTF-8 byte order mark.
public class SIEXIEAPIClientTests
{
    [Fact]
    public void TheByteOrderMarkIsRemovedAndOnlyIt()
    {
        byte[] json = Encoding.UTF8.GetBytes("{}");
        byte[] withBom = new UTF8Encoding(true).GetPreamble().Concat(json).ToArray();

        Assert.Equal(json, SIEXIEAPIClient.RemoveUTF8BOM(withBom));
        Assert.Equal(json, SIEXIEAPIClient.RemoveUTF8BOM(json));
    }
}
