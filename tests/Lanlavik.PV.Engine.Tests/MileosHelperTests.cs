/*
 * Checks the formatting helpers of MileosHelper: the error text built from the JSON messages of a
 * failed HTTP reply, and the way dates, plot ids, farmer codes and year bounds are written.
 */
using System.Net;
using System.Text;
using Lanlavik.PV.Engine.Mileos;
using Xunit;

namespace Lanlavik.PV.Engine.Tests;

/// <summary>
/// What the engine sends to and reads from the Mileos service: its dates, plot and farmer codes, the year bounds of
/// plot advisors, and the error text built from a failed reply.
/// </summary>
public class MileosHelperTests
{
    [Fact]
    public void A_failed_reply_gives_one_line_per_message()
    {
        var response = new HttpResponseMessage(HttpStatusCode.BadRequest)
        {
            Content = new StringContent("{\"messages\":[{\"type\":\"error\",\"code\":\"E1\",\"description\":\"bad plot\"},{\"type\":\"warning\",\"code\":\"W2\",\"description\":\"late\"}]}", Encoding.UTF8, "application/json")
        };

        // Each message becomes one "Type - Code - Description" line ending with
        // Environment.NewLine, kept in reply order.
        string error = MileosHelper.BuildApiError(response);

        Assert.Equal(
            "Type:error - Code:E1 - Description:bad plot" + Environment.NewLine + "Type:warning - Code:W2 - Description:late" + Environment.NewLine,
            error);
    }

    [Fact]
    public void A_failed_reply_without_messages_gives_an_empty_error()
    {
        // An empty messages array gives an empty string, not null.
        var response = new HttpResponseMessage(HttpStatusCode.BadRequest) { Content = new StringContent("{\"messages\":[]}") };

        Assert.Equal(string.Empty, MileosHelper.BuildApiError(response));
    }

    [Fact]
    public void Values_are_written_in_the_Mileos_formats()
    {
        var plotId = Guid.Parse("0f8fad5b-d9cb-469f-a165-70867728950e");

        // Only the date part is kept, written year-month-day; a null date gives null.
        Assert.Equal("2025-06-03", MileosHelper.FormatMileosDate(new DateTime(2025, 6, 3, 17, 45, 0)));
        Assert.Null(MileosHelper.FormatMileosDate(null));
        // The plot id is written in upper case with its hyphens.
        Assert.Equal("0F8FAD5B-D9CB-469F-A165-70867728950E", MileosHelper.FormatPlotCode(plotId));
        Assert.Equal("FR123 - Ferme du Bois", MileosHelper.FormatFarmerCode("FR123", "Ferme du Bois"));
        // With no code, the farmer is written by name alone, without the separator.
        Assert.Equal("Ferme du Bois", MileosHelper.FormatFarmerCode(null, "Ferme du Bois"));
        // The year bounds are UTC midnights of 1 January and 31 December of the given year.
        Assert.Equal(new DateTime(2025, 1, 1, 0, 0, 0, DateTimeKind.Utc), MileosHelper.BeginDateForPlotAdvisor(2025));
        Assert.Equal(new DateTime(2025, 12, 31, 0, 0, 0, DateTimeKind.Utc), MileosHelper.EndDateForPlotAdvisor(2025));
    }
}
