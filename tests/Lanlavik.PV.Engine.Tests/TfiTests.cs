/*
 * Replaces MinistryWebService's private static HttpClient with one whose handler answers in
 * process, runs UpdateTfiAsync on twelve treatments, and checks which treatments come back and
 * what was copied onto them. The handler counts calls and builds each answer from the query
 * string, and a crop code of FAIL or SLOW makes that one call fail. Each test sets the field back
 * to null in finally, so later tests do not keep the fake client.
 */
using System.Globalization;
using System.Net;
using System.Reflection;
using System.Web;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Tfi;
using Lanlavik.PV.Engine.Tfi;
using Xunit;

namespace Lanlavik.PV.Engine.Tests;

/// <summary>
/// TFI of treatments: each treatment's query goes to the ministry service (answered here by a handler in the test,
/// nothing leaves the machine) and the signed TFI it returns is copied onto the treatment.
/// </summary>
public class TfiTests
{
    /// <summary>Answers a signed TFI of dose / reference dose 2; a crop "FAIL" gets a server error, a crop "SLOW" a cancelled call, which HttpClient reports as a timeout.</summary>
    private sealed class MinistryHandler : HttpMessageHandler
    {
        /// <summary>
        /// Incremented with Interlocked so that concurrent calls are each counted.
        /// </summary>
        public int Calls;

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Interlocked.Increment(ref Calls);
            var query = HttpUtility.ParseQueryString(request.RequestUri!.Query);
            if (query["cultureIdMetier"] == "FAIL")
                return Task.FromResult(new HttpResponseMessage(HttpStatusCode.InternalServerError));
            if (query["cultureIdMetier"] == "SLOW")
                return Task.FromCanceled<HttpResponseMessage>(new CancellationToken(true));
            // The answered TFI is dose / 2 with a reference dose of 2, so treatment i gets i / 2.
            var dose = decimal.Parse(query["dose"]!, CultureInfo.InvariantCulture);
            var json = $"{{\"Id\":\"tfi-{query["numeroAmmIdMetier"]}\",\"DigitalSignature\":\"signed\",\"MinistryTfiTreatment\":{{\"Tfi\":{(dose / 2).ToString(CultureInfo.InvariantCulture)},\"ReferenceDose\":2,\"Segment\":{{\"Id\":\"{query["typeTraitementIdMetier"]}\"}}}}}}";
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(json) });
        }
    }

    /// <summary>
    /// Treatment i has supply code AMM followed by i and a dose of i, so each answer can be traced
    /// back to its treatment.
    /// </summary>
    private static GlobalTfi Treatment(int i, string crop = "BLE") => new()
    {
        MinistryWebTfiParam = new MinistryWebTfiParam { YearId = 2025, CropCode = crop, SupplyKindId = 17, SupplyCode = "AMM" + i, TargetCode = "T", Dose = i },
        ActionSupportSupplyTfi = new ActionSupportSupplyTfi { Id = Guid.NewGuid() },
    };

    [Fact]
    public void Signed_TFIs_are_fetched_in_batches_and_copied_onto_the_treatments_a_failed_call_being_left_out()
    {
        var field = typeof(MinistryWebService).GetField("_httpClient", BindingFlags.NonPublic | BindingFlags.Static)!;
        var handler = new MinistryHandler();
        field.SetValue(null, new HttpClient(handler));
        try
        {
            // Eleven treatments that succeed and a twelfth whose crop makes the handler fail.
            var treatments = Enumerable.Range(1, 11).Select(i => Treatment(i)).Append(Treatment(12, "FAIL")).ToList();

            // The call returns the updated ActionSupportSupplyTfi records, and the treatments
            // themselves are changed in place.
            var results = MinistryWebService.UpdateTfiAsync(treatments);

            // Every treatment is sent, the failing one included.
            Assert.Equal(12, handler.Calls);
            Assert.Equal(11, results.Count);
            var third = treatments[2].ActionSupportSupplyTfi;
            Assert.Contains(third, results);
            // Treatment 3 gets the id tfi-AMM3 from its supply code, a TFI of 3 / 2 = 1.5, a
            // reference dose of 2, the segment and signature from the answer, and computed state
            // 3.
            Assert.Equal(("tfi-AMM3", 1.5m, 2m, "T23", "signed", 3), (third.TfiId, third.ComputedValue, third.ReferentialDose, third.SegmentCode, third.DigitalSignature, third.TfiComputedStateId));
            // The failed treatment is left out of the results and gets no computed value.
            Assert.Null(treatments[11].ActionSupportSupplyTfi.ComputedValue);
        }
        finally
        {
            field.SetValue(null, null);
        }
    }

    [Fact]
    public void A_signing_call_that_times_out_is_left_out_and_the_other_treatments_are_still_signed()
    {
        var field = typeof(MinistryWebService).GetField("_httpClient", BindingFlags.NonPublic | BindingFlags.Static)!;
        field.SetValue(null, new HttpClient(new MinistryHandler()));
        try
        {
            var treatments = Enumerable.Range(1, 11).Select(i => Treatment(i)).Append(Treatment(12, "SLOW")).ToList();

            var results = MinistryWebService.UpdateTfiAsync(treatments);

            Assert.Equal(11, results.Count);
            Assert.DoesNotContain(treatments[11].ActionSupportSupplyTfi, results);
            // Treatment 11 is still signed despite the cancelled call: 11 / 2 = 5.5.
            Assert.Equal(5.5m, treatments[10].ActionSupportSupplyTfi.ComputedValue);
        }
        finally
        {
            field.SetValue(null, null);
        }
    }
}
